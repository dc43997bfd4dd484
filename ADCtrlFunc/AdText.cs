/*
 * Loads and holds per-device display settings for 16 analog channels, 5 temperature channels and
 * 16 digital input labels, and turns raw readings into scaled and percentage values. GetAdText
 * builds an instance from an INI file named after the device IP, using built-in defaults for each
 * missing key. SetAdText calls it and copies names and units into labels chosen by their Tag
 * numbers. The static Calc methods take channel numbers counted from 1 and work on readings
 * already stored in the channel objects.
 */
using Model;
using System;
using System.Windows.Forms;

namespace ADCtrlFunc
{
    public class AdText
    {
        public analog_channel_text[] analog_text_arr { get; set; }
        public analog_channel_text[] temp_text_arr { get; set; }
        public string[] input_text_arr { get; set; }

        /// <summary>
        /// Every slot is filled so callers can write fields without null checks; input names start
        /// as empty strings.
        /// </summary>
        public AdText()
        {
            analog_text_arr = new analog_channel_text[16];
            temp_text_arr = new analog_channel_text[5];
            input_text_arr = new string[16];
            for (int i = 0; i < 16; i++)
            {
                analog_text_arr[i] = new analog_channel_text();
            }
            for(int i = 0; i < 16; i++)
            {
                input_text_arr[i] = "";
            }
            for (int i = 0; i < 5; i++)
            {
                temp_text_arr[i] = new analog_channel_text();
            }
        }

        /// <summary>
        /// An input of 5 gives 100 and 2.5 gives 50; channel_num counts from 1, so 0 or 17 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static float CalcAnyChannelAngDisRadio(AdText adtext, int channel_num)
        {
            return adtext.analog_text_arr[channel_num - 1].input_value * 20;
        }
        /// <summary>
        /// Maps a 0 to 5 input linearly onto min..max: with min 0, max 100 and input 2.5 the result
        /// is 2.5/5*100+0 = 50.
        /// </summary>
        public static float CalcAnyChannelAngConvValue(AdText adtext, int channel_num)
        {
            return adtext.analog_text_arr[channel_num - 1].input_value / 5 * (adtext.analog_text_arr[channel_num - 1].channel_max_value -
                adtext.analog_text_arr[channel_num - 1].channel_min_value) + adtext.analog_text_arr[channel_num - 1].channel_min_value;
        }
        /// <summary>
        /// Gives the reading's position within min..max as a percentage, so min 0, max 100 and
        /// input 25 give 25; equal min and max make the divisor zero.
        /// </summary>
        public static float CalcAnyChannelTempDisRadio(AdText adtext, int channel_num)
        {
            return (adtext.temp_text_arr[channel_num - 1].input_value - adtext.temp_text_arr[channel_num - 1].channel_min_value) * 100 /
                (adtext.temp_text_arr[channel_num - 1].channel_max_value - adtext.temp_text_arr[channel_num - 1].channel_min_value);
        }
        /// <summary>
        /// Temperature readings are shown unchanged.
        /// </summary>
        public static float CalcAnyChannelTempConvValue(AdText adtext, int channel_num)
        {
            return adtext.temp_text_arr[channel_num - 1].input_value;
        }

        /// <summary>
        /// Updates the elements in place and picks the formula by array length: 16 means analog, 5
        /// means temperature, and any other length leaves the array untouched.
        /// </summary>
        public static void CalcDisRadio(analog_channel_text[] input_analog)
        {
            if(input_analog.Length == 16)
            {
                for (int i = 0; i < input_analog.Length; i++)
                {
                    // input*100/500 equals input/5, the same scaling as
                    // CalcAnyChannelAngConvValue.
                    input_analog[i].convert_value = input_analog[i].input_value * 100 / 500 * (input_analog[i].channel_max_value -
                        input_analog[i].channel_min_value) + input_analog[i].channel_min_value;
                    // input*10000/500 equals input*20, matching CalcAnyChannelAngDisRadio.
                    input_analog[i].dis_process_value = input_analog[i].input_value * 10000 / 500;
                }
            }
            else if(input_analog.Length == 5)
            {
                for (int i = 0; i < input_analog.Length; i++)
                {
                    input_analog[i].convert_value = input_analog[i].input_value;
                    input_analog[i].dis_process_value = (input_analog[i].input_value - input_analog[i].channel_min_value)*100 
                        / (input_analog[i].channel_max_value - input_analog[i].channel_min_value);
                }
            }
        }

        /// <summary>
        /// Analog labels with Tag above 40 get the name of channel Tag-41, and tags 21 to 39 get
        /// its unit; tags 40 and 20 or lower are skipped. A null Tag converts to 0 and is skipped,
        /// while a non-numeric Tag throws FormatException.
        /// </summary>
        public static void SetAdText(string ip, GroupBox gbAng, GroupBox gbTemp, GroupBox gbInput)
        {
            // Reads the INI file again on every call.
            AdText adtext = GetAdText(ip);

            foreach (Control ctrl in gbAng.Controls)
            {
                if (ctrl is Label)
                {
                    int index = Convert.ToInt32(ctrl.Tag);
                    if (index > 40)
                    {
                        ctrl.Text = adtext.analog_text_arr[index - 41].channel_name;
                    }
                    else if (index < 40 && index > 20)
                    {
                        ctrl.Text = adtext.analog_text_arr[index - 21].unit_str;
                    }
                }
            }

            foreach (Control ctrl in gbTemp.Controls)
            {
                if (ctrl is Label)
                {
                    int index = Convert.ToInt32(ctrl.Tag);
                    if (index > 40)
                    {
                        ctrl.Text = adtext.temp_text_arr[index - 41].channel_name;
                    }
                }
            }

            foreach (Control ctrl in gbInput.Controls)
            {
                if (ctrl is Label)
                {
                    int index = Convert.ToInt32(ctrl.Tag);
                    if (index > 0)
                    {
                        ctrl.Text = adtext.input_text_arr[index-1];
                    }
                }
            }
        }

        public static AdText GetAdText(string ip)
        {
            AdText config = new AdText();
            string file_path = Application.StartupPath + "\\Settings\\" + ip + ".ini";
            string val = "";
            for (int i = 0; i < 16; i++)
            {
                // Values look like the default, for example
                // "MinValue:0;MaxValue:100;UnitStr:Pa;Name:3", which parses to min 0, max 100,
                // unit Pa and name "3". Name takes the rest of the string, so it must come last;
                // each other key must be present and end with a semicolon.
                val = IniHelper.INIGetStringValue(file_path, "AnalogyProperity",
                        string.Format("Channel{0:D02}", i + 1), string.Format("MinValue:0;MaxValue:100;UnitStr:Pa;Name:{0}", i + 1));
                config.analog_text_arr[i].channel_name = val.Substring(val.IndexOf("Name:") + 5);

                string temp_val = val.Substring(val.IndexOf("MaxValue:") + 9);
                temp_val = temp_val.Remove(temp_val.IndexOf(";"));
                // Convert.ToSingle parses using the current culture's number format.
                config.analog_text_arr[i].channel_max_value = Convert.ToSingle(temp_val);

                temp_val = val.Substring(val.IndexOf("MinValue:") + 9);
                temp_val = temp_val.Remove(temp_val.IndexOf(";"));
                config.analog_text_arr[i].channel_min_value = Convert.ToSingle(temp_val);

                temp_val = val.Substring(val.IndexOf("UnitStr:") + 8);
                temp_val = temp_val.Remove(temp_val.IndexOf(";"));
                config.analog_text_arr[i].unit_str = temp_val;
            }

            for (int i = 0; i < 5; i++)
            {
                val = IniHelper.INIGetStringValue(file_path, "TemperatureProp",
                        string.Format("Channel{0:D02}", i + 1), string.Format("MinValue:0;MaxValue:100;UnitStr:C;Name:{0}", i + 1));
                config.temp_text_arr[i].channel_name = val.Substring(val.IndexOf("Name:") + 5);

                string temp_val = val.Substring(val.IndexOf("MaxValue:") + 9);
                temp_val = temp_val.Remove(temp_val.IndexOf(";"));
                config.temp_text_arr[i].channel_max_value = Convert.ToSingle(temp_val);

                temp_val = val.Substring(val.IndexOf("MinValue:") + 9);
                temp_val = temp_val.Remove(temp_val.IndexOf(";"));
                config.temp_text_arr[i].channel_min_value = Convert.ToSingle(temp_val);

                // All five temperature channels share the single DisplayUnit key, so any UnitStr
                // inside a channel value is not read here.
                config.temp_text_arr[i].unit_str = IniHelper.INIGetStringValue(file_path, "TemperatureProp",
                     "DisplayUnit", "C");
            }

            for (int i = 0; i < 16; i++)
            {
                // Keys run Input01Name to Input16Name, and a missing key yields a default such as
                // "input01".
                val = IniHelper.INIGetStringValue(file_path, "InputProperity",
                        string.Format("Input{0:D02}Name", i + 1), string.Format("input{0:D02}", i + 1));
                config.input_text_arr[i] = val;
            }

            return config;
        }
    }
}
