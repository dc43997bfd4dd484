/*
 * Checks that IniHelper edits keys in place and adds missing ones in the right spot. The test file
 * has a comment line, a blank line and two sections. Reads are checked too: a key is looked up
 * only within its own section, and an absent key gives the default.
 */
using Model;
using System.IO;
using Xunit;

namespace Tests
{
    public class IniHelperTests
    {
        [Fact]
        public void INIWriteValue_ReplacesOrAddsAndKeepsTheRest()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "; board", "[RLY_NAME]", "relay01=Pump", "", "[RLY_MODE]", "relay01=touch" });

            // relay01 already exists, so its line is replaced in place at index 2.
            IniHelper.INIWriteValue(file, "RLY_NAME", "relay01", "Fan");
            // relay02 is new, so it goes after the last non-blank line of RLY_NAME. That puts it
            // before the blank line, at index 3.
            IniHelper.INIWriteValue(file, "RLY_NAME", "relay02", "Lamp");
            // There is no RLY_ON_IMAGE section, so the header and the entry are appended at the
            // end of the file.
            IniHelper.INIWriteValue(file, "RLY_ON_IMAGE", "relay02", "/icons/on.png");

            Assert.Equal(new[] { "; board", "[RLY_NAME]", "relay01=Fan", "relay02=Lamp", "", "[RLY_MODE]", "relay01=touch",
                "[RLY_ON_IMAGE]", "relay02=/icons/on.png" }, File.ReadAllLines(file));
            Assert.Equal("touch", IniHelper.INIGetStringValue(file, "RLY_MODE", "relay01", "click"));
            // RLY_MODE has no relay02, even though RLY_NAME now does, so the default comes back.
            Assert.Equal("click", IniHelper.INIGetStringValue(file, "RLY_MODE", "relay02", "click"));
            File.Delete(file);
        }
    }
}
