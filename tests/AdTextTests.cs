/*
 * Checks AdText against an ini written beside the test executable. GetAdText is expected to read
 * channel names, units, ranges and input names, and to default whatever is missing. SetAdText is
 * expected to fill labels chosen by their Tag, and the Calc methods to derive a converted value
 * and a percentage of range from each input. Parallel runs are turned off for the whole assembly
 * because the tests share files under Application.StartupPath and static members of the panel
 * class.
 */
using ADCtrlFunc;
using Model;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class AdTextTests
    {
        /// <summary>
        /// Writes Settings/[ip].ini beside the test executable, where AdText looks for it.
        /// </summary>
        private static string WriteIni(string ip)
        {
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Settings"));
            // Each test uses its own ip, so the tests never read each other's file. Channel values
            // are "Key:value" pairs separated by ';'. The spaces around '=' in Channel02 check
            // that the key and the value are trimmed.
            File.WriteAllLines(Path.Combine(Application.StartupPath, "Settings", ip + ".ini"), new[]
            {
                "[AnalogyProperity]",
                "Channel02 = MinValue:-1.5;MaxValue:10;UnitStr:bar;Name:Tank level",
                "[TemperatureProp]",
                "DisplayUnit=F",
                "Channel05=MinValue:-20;MaxValue:80;UnitStr:C;Name:Room",
                "[InputProperity]",
                "Input16Name=Door",
            });
            return ip;
        }

        [Fact]
        public void GetAdText_ReadsTheBoardIniAndDefaultsTheRest()
        {
            AdText adtext = AdText.GetAdText(WriteIni("127.0.0.21"));

            // "Channel02" is 1-based in the file and lands at array index 1.
            Assert.Equal("Tank level", adtext.analog_text_arr[1].channel_name);
            Assert.Equal("bar", adtext.analog_text_arr[1].unit_str);
            Assert.Equal(-1.5f, adtext.analog_text_arr[1].channel_min_value);
            Assert.Equal(10f, adtext.analog_text_arr[1].channel_max_value);
            Assert.Equal("Room", adtext.temp_text_arr[4].channel_name);
            Assert.Equal(-20f, adtext.temp_text_arr[4].channel_min_value);
            // DisplayUnit=F overrides every temperature unit, including Channel05's own
            // "UnitStr:C".
            Assert.All(adtext.temp_text_arr, channel => Assert.Equal("F", channel.unit_str));
            Assert.Equal("Door", adtext.input_text_arr[15]);
            // Keys that the file lacks take the defaults.
            Assert.Equal("1", adtext.analog_text_arr[0].channel_name);
            // The defaults are the 1-based channel number as the name, "Pa" as the unit, 100 as
            // the maximum, and "inputNN" for input names.
            Assert.Equal("Pa", adtext.analog_text_arr[0].unit_str);
            Assert.Equal(100f, adtext.analog_text_arr[0].channel_max_value);
            Assert.Equal("input01", adtext.input_text_arr[0]);
        }

        [Fact]
        public void GetAdText_WithoutIniGivesDefaults()
        {
            // No file is written for this ip, so every value comes from defaults; the temperature
            // default unit is "C" and the minimum is 0.
            AdText adtext = AdText.GetAdText("127.0.0.22");

            Assert.Equal("16", adtext.analog_text_arr[15].channel_name);
            Assert.Equal(0f, adtext.analog_text_arr[15].channel_min_value);
            Assert.Equal("5", adtext.temp_text_arr[4].channel_name);
            Assert.Equal("C", adtext.temp_text_arr[4].unit_str);
            Assert.Equal("input16", adtext.input_text_arr[15]);
        }

        [Fact]
        public void SetAdText_FillsLabelsByTag()
        {
            GroupBox gbAng = new GroupBox(), gbTemp = new GroupBox(), gbInput = new GroupBox();
            // Tag 42 is the name and tag 22 the unit of analog channel 2. Tag 40 falls between the
            // unit and name ranges, and a null Tag must not throw.
            Label name2 = AddLabel(gbAng, 42), unit2 = AddLabel(gbAng, 22), tag40 = AddLabel(gbAng, 40), untagged = AddLabel(gbAng, null);
            // In the temperature box, tag 45 is channel 5's name. Tag 21 is not read there,
            // because temperature has no unit labels.
            Label temp5 = AddLabel(gbTemp, 45), temp_unit = AddLabel(gbTemp, 21);
            // Input tags are 1-based, so tag 16 shows input_text_arr[15] and tag 0 matches
            // nothing.
            Label input16 = AddLabel(gbInput, 16), input0 = AddLabel(gbInput, 0);

            AdText.SetAdText(WriteIni("127.0.0.23"), gbAng, gbTemp, gbInput);

            Assert.Equal("Tank level", name2.Text);
            Assert.Equal("bar", unit2.Text);
            Assert.Equal("Room", temp5.Text);
            Assert.Equal("Door", input16.Text);
            // Tag 40, no tag, a temperature unit tag and input tag 0 are left alone.
            Assert.All(new[] { tag40, untagged, temp_unit, input0 }, label => Assert.Equal("x", label.Text));
        }

        private static Label AddLabel(GroupBox gb, object tag)
        {
            Label label = new Label { Tag = tag, Text = "x" };
            gb.Controls.Add(label);
            return label;
        }

        [Fact]
        public void CalcDisRadio_PicksTheFormulaByLength()
        {
            // The array length selects the formula: 16 means analog and 5 means temperature. For
            // temperature, input 30 on the range −20..80 is kept as the converted value, and (30 +
            // 20) / (80 + 20) × 100 = 50 percent.
            analog_channel_text[] analog = Channels(16, 2.5f, 0, 10);
            analog_channel_text[] temp = Channels(5, 30, -20, 80);
            // A length of 3 matches neither formula, so both results keep their default of 0.
            analog_channel_text[] other = Channels(3, 2.5f, 0, 10);

            AdText.CalcDisRadio(analog);
            AdText.CalcDisRadio(temp);
            AdText.CalcDisRadio(other);

            Assert.All(analog, c => { Assert.Equal(5f, c.convert_value, 3); Assert.Equal(50f, c.dis_process_value, 3); });
            Assert.All(temp, c => { Assert.Equal(30f, c.convert_value, 3); Assert.Equal(50f, c.dis_process_value, 3); });
            Assert.All(other, c => { Assert.Equal(0f, c.convert_value); Assert.Equal(0f, c.dis_process_value); });
        }

        [Fact]
        public void CalcAnyChannel_UsesTheOneBasedChannel()
        {
            // Every other channel gets input 0 on the range 0..100, so reading the wrong index
            // would give results different from the expected ones. Channel 3 must read index 2 and
            // temperature channel 5 must read index 4.
            AdText adtext = new AdText();
            adtext.analog_text_arr = Channels(16, 0, 0, 100);
            adtext.analog_text_arr[2] = Channels(1, 2.5f, 0, 10)[0];
            adtext.temp_text_arr = Channels(5, 0, 0, 100);
            adtext.temp_text_arr[4] = Channels(1, 30, -20, 80)[0];

            Assert.Equal(50f, AdText.CalcAnyChannelAngDisRadio(adtext, 3), 3);
            Assert.Equal(5f, AdText.CalcAnyChannelAngConvValue(adtext, 3), 3);
            Assert.Equal(50f, AdText.CalcAnyChannelTempDisRadio(adtext, 5), 3);
            Assert.Equal(30f, AdText.CalcAnyChannelTempConvValue(adtext, 5));
        }

        private static analog_channel_text[] Channels(int count, float input, float min, float max)
        {
            analog_channel_text[] channels = new analog_channel_text[count];
            for (int i = 0; i < count; i++)
                channels[i] = new analog_channel_text { input_value = input, channel_min_value = min, channel_max_value = max };
            return channels;
        }
    }
}
