using System;
using System.Collections.Generic;
using System.IO;

namespace Model
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers of an ini file, in managed code.
    /// </summary>
    public static class IniHelper
    {
        /// <summary>
        /// The trimmed value of key under section, or default_value when the file, the section or the
        /// key is absent.
        /// </summary>
        public static string INIGetStringValue(string file, string section, string key, string default_value)
        {
            if (!File.Exists(file))
                return default_value;
            List<string> lines = new List<string>(File.ReadAllLines(file));
            int insert_at;
            int index = FindKey(lines, section, key, out insert_at);
            return (index < 0) ? default_value : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Sets key under section, adding the key, the section or the file when missing; every other
        /// line stays.
        /// </summary>
        public static void INIWriteValue(string file, string section, string key, string value)
        {
            List<string> lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
            int insert_at;
            int index = FindKey(lines, section, key, out insert_at);
            string entry = key + "=" + value;
            if (index >= 0)
                lines[index] = entry;
            else if (insert_at >= 0)
                lines.Insert(insert_at, entry);
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// The line index of key in the first section named section, or -1. insert_at is the line after
        /// the last non-blank line of that section, or -1 when there is no such section.
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int insert_at)
        {
            insert_at = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (insert_at >= 0)
                        break;
                    if (string.Equals(line.Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase))
                        insert_at = i + 1;
                }
                else if (insert_at >= 0 && line.Length > 0)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return i;
                    insert_at = i + 1;
                }
            }
            return -1;
        }
    }
}
