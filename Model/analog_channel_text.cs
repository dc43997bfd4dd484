namespace Model
{
    /// <summary>
    /// One analog or temperature channel: its text from the board's ini, its range and its values.
    /// </summary>
    public class analog_channel_text
    {
        public string channel_name { get; set; }
        public string unit_str { get; set; }
        public float channel_min_value { get; set; }
        public float channel_max_value { get; set; }
        public float input_value { get; set; }
        public float convert_value { get; set; }
        public float dis_process_value { get; set; }
    }
}
