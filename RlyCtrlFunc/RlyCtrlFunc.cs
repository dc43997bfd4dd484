/*
 * Drives one network relay board from a grid of 34 buttons: 32 relay buttons plus ALL OFF and ALL
 * ON. The host sets address, port, tag and image paths before Load, which builds the grid and
 * configures the HPSocket TCP client. The Connect button opens or closes the connection. While
 * connected, a 2-second timer sends state queries. Each reply is parsed into an RlyMsgPacket, and
 * its state mask repaints the relay buttons and is kept for the next toggle. Clicks build ASCII
 * commands through RlyMsgCmd, and traffic is reported through a static log event and a daily file
 * per board address.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Threading;
using System.IO;

using System.Drawing;
using System.ComponentModel;
using System.Net.NetworkInformation;
using HPSocket;
using HPSocket.Tcp;

namespace RlyCtrlFunc
{
    public partial class RlyCtrlFunc : UserControl
    {
        /// <summary>
        /// Callback for log text raised through the static AddLogEvent, so one subscriber hears
        /// every board on every control.
        /// </summary>
        public delegate void AddLogHandlerDelegate(string log);

        /// <summary>
        /// ClosemeEvent and RemovemeEvent both pass the board as "address:port" text.
        /// </summary>
        public delegate void ClosemeHandlerDelegate(string log);

        public delegate void RemovemeHandlerDelegate(string connection);

        /// <summary>
        /// One parsed reply; type tells which of the other fields ParsePacket filled, and it stays
        /// 0, which is no RlyMsgType member, when the reply was not recognised.
        /// </summary>
        public class RlyMsgPacket
        {
            /// <summary>
            /// 消息类型
            /// </summary>
            public RlyMsgType type { get; set; }
            /// <summary>
            /// Set by ParsePacket from the sender tag minus 100 that OnReceive passes in.
            /// </summary>
            public int tag { get; set; }
            public string rcv_str { get; set; }
            public bool result { get; set; }
            public string read_state { get; set; }
            public byte input_state { get; set; }
            /// <summary>
            /// Bit n-1 is relay n; filled only for STATE replies.
            /// </summary>
            public uint rly_state { get; set; }
        }
        /// <summary>
        /// 自定义的消息体
        /// </summary>
        public static class RlyMsgCmd
        {
            /// <summary>
            /// 控制任一通道
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="onoff"></param>
            /// <returns></returns>
            public static byte[] ControlAnyChannel(byte channel, bool onoff)
            {
                // Builds e.g. "RELAY-SET-255,3,1" for channel 3 on; the bool becomes 1 or 0.
                return Encoding.ASCII.GetBytes(string.Format("RELAY-SET-255,{0},{1}", channel, onoff ? 1 : 0));
            }
            /// <summary>
            /// 查询任一通道
            /// </summary>
            /// <param name="channel"></param>
            /// <returns></returns>
            public static byte[] CheckAnyChannelState(byte channel)
            {
                return Encoding.ASCII.GetBytes(string.Format("RELAY-READ-255,{0}", channel));
            }
            public static byte[] CheckRlyInputsState()
            {
                return Encoding.ASCII.GetBytes("RELAY-GET_INPUT-255");
            }
            /// <summary>
            /// Splits the 32-bit mask into four decimal bytes, most significant first: 0x00000105
            /// gives "RELAY-SET_ALL-255,0,0,1,5".
            /// </summary>
            public static byte[] H32ControlMulitiChannel(uint channel)
            {
                return Encoding.ASCII.GetBytes(string.Format("RELAY-SET_ALL-255,{0},", (byte)((channel >> 24) & 0xFF)) +
                    string.Format("{0},{1},{2}", (byte)((channel & 0xFF0000) >> 16), (byte)((channel & 0xFF00) >> 8), (byte)(channel & 0xFF)));
            }
            /// <summary>
            /// Same format with two bytes, high byte first: 0x0105 gives "RELAY-SET_ALL-255,1,5".
            /// </summary>
            public static byte[] H16ControlMulitiChannel(ushort channel)
            {
                return Encoding.ASCII.GetBytes(string.Format("RELAY-SET_ALL-255,{0},{1}", (byte)((channel & 0xFF00) >> 8), (byte)(channel & 0xFF)));
            }
            public static byte[] H8ControlMulitiChannel(byte channel)
            {
                return Encoding.ASCII.GetBytes(string.Format("RELAY-SET_ALL-255,{0}", channel));
            }
            public static byte[] GetAllRlyState()
            {
                return Encoding.ASCII.GetBytes("RELAY-STATE-255");
            }
            public static byte[] SetAllRlyOn()
            {
                return Encoding.ASCII.GetBytes("RELAY-AON-255,1,1");
            }
            public static byte[] SetAllRlyOff()
            {
                return Encoding.ASCII.GetBytes("RELAY-AOF-255,1,1");
            }
            public static byte[] ToggleAnyRly(byte channel)
            {
                return Encoding.ASCII.GetBytes(string.Format("RELAY-KEY-255,{0},1", channel));
            }
            /// <summary>
            /// 解析接收到的数据包，进行打包处理
            /// </summary>
            /// <param name="data"></param>
            /// <returns></returns>
            public static RlyMsgPacket ParsePacket(byte[] data,int channel)
            {
                // A reply under 20 bytes yields null; OnReceive drops such short data before
                // calling here, so the packet it processes is never null.
                if (data.Length < PacketHeadLength)
                    return null;
                else
                {
                    RlyMsgPacket rcv_packet = new RlyMsgPacket();
                    string rcv_str = Encoding.ASCII.GetString(data);
                    // Fields are comma-separated; the first holds the dash-separated head such as
                    // "RELAY-STATE-255", and the last is compared with "OK".
                    int field_count = rcv_str.Split (new char[]{','}).Length;
                    // With fewer than three fields, the packet is returned with every property at
                    // its default, so OnProcessFullPacket matches no case for it.
                    if (field_count < 3)
                    {
                        //无效数据
                    }
                    else
                    {
                        rcv_packet.rcv_str = rcv_str;
                        rcv_packet.tag = channel;
                        string head_field = rcv_str.Split(new char[] { ',' })[0];
                        int head_part_count = head_field.Split (new char[]{'-'}).Length;
                        if (head_part_count < 3)
                        {
                            //无效数据
                        }
                        else
                        {
                            // The second head part names the command, so "RELAY-KEY-255,5,1,OK"
                            // becomes TOGGLE_ANY_RLY; an unknown word leaves type at 0 while
                            // rcv_str and result are still set.
                            switch (head_field.Split(new char[] { '-' })[1])
                            {
                                case "SET":
                                    rcv_packet.type = RlyMsgType.CONTROL_ANY_CHANNEL;
                                    break;
                                case "READ":
                                    // For "RELAY-READ-255,3,1,OK" this stores "3,1"; the earlier
                                    // check of at least three fields guarantees index 2 exists.
                                    rcv_packet.read_state = rcv_str.Split(new char[] { ',' })[1] +","+ rcv_str.Split(new char[] { ',' })[2];
                                    rcv_packet.type = RlyMsgType.CHECK_ANY_CHANNEL_STATE;
                                    break;
                                case "GET_INPUT":
                                    byte input_val;
                                    // The type is set only when the first value parses as a byte,
                                    // so a non-numeric input reply stays unrecognised.
                                    if (byte.TryParse(rcv_str.Split(new char[] { ',' })[1], out input_val))
                                    {
                                        rcv_packet.input_state = input_val;
                                        rcv_packet.type = RlyMsgType.CHECK_RLY_INPUTS_STATE;
                                    }
                                    break;
                                // Every SET_ALL reply maps to the 32-channel type whatever its
                                // byte count; GetChannelByStr later tells the widths apart by
                                // field count.
                                case "SET_ALL":
                                    rcv_packet.type = RlyMsgType.H32_CONTROL_MULITI;
                                    break;
                                case "STATE":
                                    // Needs the head, four state bytes and at least one more
                                    // field; a shorter or non-numeric reply breaks out with type
                                    // 0, rly_state 0 and rec_relay_status unchanged.
                                    string[] state_arr = rcv_str.Split(new char[] { ',' });
                                    if (state_arr.Length < 5)
                                        break;
                                    byte [] bytArr = new byte [4];
                                    bool state_ok = true;
                                    for (int i = 0; i < 4; i++)
                                    {
                                        if (!byte.TryParse(state_arr[i + 1], out bytArr[i]))
                                        {
                                            state_ok = false;
                                            break;
                                        }
                                    }
                                    if (!state_ok)
                                        break;
                                    // The reply lists the most significant byte first; reversing
                                    // puts it last so BitConverter, on a little-endian machine,
                                    // reads it as the top byte. Example:
                                    // "RELAY-STATE-255,0,0,1,5,OK" gives bytes 5,1,0,0 after
                                    // reversal and a mask of 0x105, so relays 1, 3 and 9 are on.
                                    Array.Reverse (bytArr);
                                    rcv_packet.rly_state = BitConverter.ToUInt32(bytArr, 0);
                                    for (int i = 0; i < 32; i++)
                                    {
                                        // Bit i maps to relay i+1. The result goes into the static
                                        // rec_relay_status; toggle clicks use their own board's
                                        // rly_state instead.
                                        if ((rcv_packet.rly_state & (1 << i)) == 0)
                                            rec_relay_status[i] = false;
                                        else
                                            rec_relay_status[i] = true;
                                    }
                                    rcv_packet.type = RlyMsgType.GET_ALL_RLY_STATE;
                                    break;
                                case "AON":
                                    rcv_packet.type = RlyMsgType.SET_ALL_RLY_ON;
                                    break;
                                case "AOF":
                                    rcv_packet.type = RlyMsgType.SET_ALL_RLY_OFF;
                                    break;
                                case "KEY":
                                    rcv_packet.type = RlyMsgType.TOGGLE_ANY_RLY;
                                    break;
                            }
                            
                        }
                        // result is true only when the last field is exactly "OK", so any extra
                        // characters in that field make it false.
                        rcv_packet.result = rcv_str.Split(new char[] { ',' })[field_count - 1] == "OK";
                    }
                    return rcv_packet;
                }
            }
        }
        /// <summary>
        /// 消息类型
        /// </summary>
        public enum RlyMsgType
        {
            /// <summary>
            /// Values start at 1, so a packet's default 0 matches no member and no case in
            /// OnProcessFullPacket; ParsePacket never produces H16 or H8.
            /// </summary>
            CONTROL_ANY_CHANNEL = 0x01,
            CHECK_ANY_CHANNEL_STATE = 0x02,
            CHECK_RLY_INPUTS_STATE = 0x03,
            H32_CONTROL_MULITI = 0x04,
            H16_CONTROL_MULITI = 0x05,
            H8_CONTROL_MULITI = 0x06,
            GET_ALL_RLY_STATE = 0x07,
            SET_ALL_RLY_ON = 0x08,
            SET_ALL_RLY_OFF = 0x09,
            TOGGLE_ANY_RLY = 0x0A,
        }

        [DllImport("kernel32.dll", EntryPoint = "WinExec")]
        public static extern int WinExec(string exeName, int operType);

        public string pathPicDisplay { get; set; }

        public int pnSize { get; set; }

        public string[] btn_image_path { get; set; }

        public string[] btn_on_image_path { get; set; }

        public string[] btn_off_image_path { get; set; }

        public string[] btn_text_arr { get; set; }

        public string[] relay_work_mode { get; set; }

        /// <summary>
        /// Shared by every instance: ParsePacket writes the last STATE reply from any board here.
        /// </summary>
        public static bool[] rec_relay_status = new bool[32];
        /// <summary>
        /// Three slots that Btn_MouseDown writes as the on image, off image and name of the edited
        /// relay.
        /// </summary>
        public static string[] path_on_off = new string[3];
        public static int[] tmr_intval = new int[32];
        /// <summary>
        /// Static text written to the RLY_MODE key after an icon edit; shared by all instances.
        /// </summary>
        public static string rly_control_mode = "click";
        private string file_path = "";
        /// <summary>
        /// This board's last polled state mask, which toggle clicks use to choose the opposite state.
        /// </summary>
        private uint rly_state { get; set; }

        /// <summary>
        /// Btn_MouseDown writes to its own local Settings path, not to this one.
        /// </summary>
        private static string iniFilePath = Application.StartupPath + "\\cfg.ini";

        /// <summary>
        /// Tick counter for My_tmr_Tick, shared across all instances.
        /// </summary>
        private static int cnt_my_tmr = 0;

        /// <summary>
        /// 自定义的数据包头
        /// </summary>
        private const int PacketHeadLength = 20;

        /// <summary>
        /// 最大数据包尺寸
        /// </summary>
        private const int MaxPacketSize = 4096;

        /// <summary>
        /// The per-relay arrays get 32 null slots before the designer code runs; InitDisp shows
        /// "lightNN" for null text and skips image paths whose files don't exist.
        /// </summary>
        public RlyCtrlFunc()
        {
            btn_image_path = new string[32];
            btn_on_image_path = new string[32];
            btn_off_image_path = new string[32];
            btn_text_arr = new string[32];
            relay_work_mode = new string[32];

            InitializeComponent();
        }

        /// <summary>
        /// One HPSocket client per control; initClient configures it, and ConnectServer opens and
        /// stops it.
        /// </summary>
        private readonly ITcpClient _client = new TcpClient();

        /// <summary>
        /// 接收数据包的缓冲区
        /// </summary>
        private readonly List<byte> _packetData = new List<byte>();

        /// <summary>
        /// 连接状态
        /// </summary>
        public bool isConnectStatus
        {
            get
            {
                // Either signal alone counts as connected; right-click editing and Remove are
                // blocked while this is true.
                return isConnectSocket || _client.HasStarted;
            }
        }


        private void SetBtnBackImage(uint state_mask)
        {
            // Only relay buttons tagged 1 to 32 are repainted; ALL OFF (33) and ALL ON (34) keep
            // their look.
            foreach (Control ctrl in grbCtrl.Controls)
            {
                if (ctrl is Button)
                {
                    if (Convert.ToInt32(ctrl.Tag) < 33)
                    {
                        // Button tag n shows bit n-1 of the state mask. The image it replaces is
                        // disposed, and a missing icon file shows no image.
                        int btn_index = Convert.ToInt32(ctrl.Tag);
                        Image old_image = ctrl.BackgroundImage;
                        string image_path = ((state_mask & (1 << (btn_index - 1))) == 0) ? btn_off_image_path[btn_index - 1] : btn_on_image_path[btn_index - 1];
                        ctrl.BackgroundImage = File.Exists(image_path) ? Bitmap.FromFile(image_path) : null;
                        old_image?.Dispose();
                    }
                }
                
            }
        }
        /// <summary>
        /// 按列数创建继电器按键并排列显示
        /// </summary>
        /// <param name="numCol">列号</param>
        private void InitDisp(int numCol)
        {
            // Buttons are 134 by 120 pixels; 34 are created with tags 1 to 34, so tag n is relay n
            // for n up to 32.
            int btn_width = 134;
            int btn_height = 120;

            // Removes the previous buttons so the grid is rebuilt from scratch.
            grbCtrl.Controls.Clear();

            //创建动态按键
            for (int i = 0; i < 34; i++)
            {
                System.Windows.Forms.Button btn = new System.Windows.Forms.Button();
                //编辑控件的属性
                if (i == 32)
                    btn.Text = "ALL OFF";
                else if (i == 33)
                    btn.Text = "ALL ON";
                else
                {
                    if (string.IsNullOrEmpty(btn_text_arr[i]))
                        btn.Text = string.Format("light{0:D02}", (i + 1));
                    else
                        btn.Text = btn_text_arr[i];
                }

                // MouseDown rather than Click is wired, so both left and right buttons reach
                // Btn_MouseDown.
                btn.MouseDown += new System.Windows.Forms.MouseEventHandler(Btn_MouseDown);
                btn.Size = new System.Drawing.Size(btn_width, btn_height);
                // Buttons fill rows left to right: with 7 columns, the tenth button (i = 9) sits
                // in column 2, row 1, at (278, 140).
                btn.Location = new System.Drawing.Point((10 + (i % numCol) * btn_width), (20 + (i / numCol) * btn_height));
                // The 1-based tag is what every handler reads back to pick the relay or bulk
                // command.
                btn.Tag = i + 1;

                if (i < 32)
                {
                    btn.BackgroundImageLayout = ImageLayout.Center;
                    if (File.Exists(btn_image_path[i]))
                        btn.BackgroundImage = Bitmap.FromFile(btn_image_path[i]);
                    btn.TextAlign = ContentAlignment.BottomCenter;
                }
                btn.Parent = grbCtrl;
            }


            // Rows are 34 divided by the columns, rounded up, times 120 plus a 30 pixel margin: 7
            // columns give 5 rows and a height of 630.
            int height = (34 % numCol == 0) ? (34 / numCol) * btn_height + 30 : (34 / numCol + 1) * btn_height + 30;
            // The group box width is the columns times 134 plus a 20 pixel margin.
            grbCtrl.Size = new System.Drawing.Size(numCol * btn_width + 20, height);
            // The control adds 85 pixels below the grid for the Remove and Connect buttons, so 7
            // columns give 958 by 715.
            this.Size = new System.Drawing.Size(grbCtrl.Width, grbCtrl.Height + 85);

            label1.Text = string.Format("width:{0},height:{1}", Width, Height);
        }
        private void Btn_MouseDown(object sender, MouseEventArgs e)
        {
            // Right-click opens the icon editor for that relay, but only while disconnected.
            if (e.Button == MouseButtons.Right)
            {
                if (isConnectStatus)
                    return;
                ((Button)sender).Select();
                frmIcoEdit frm = new frmIcoEdit();
                frm.client_ip = client_ip;
                frm.cur_tag_index = Convert.ToInt32(((Button)sender).Tag);
                frm.Text = $"RELAY{Convert.ToInt32(((Button)sender).Tag):D02} ICO EDIT:";
                frm.relay_name = $"light{Convert.ToInt32(((Button)sender).Tag):D02}";
                // Settings are written only when Settings\<address>.ini already exists; otherwise
                // the dialog result is dropped without a message.
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    string fileName = string.Format("{0}.ini", client_ip);
                    string iniFilePath = Application.StartupPath + "\\Settings\\" + fileName;
                    if (File.Exists(iniFilePath))
                    {
                        Model.IniHelper.INIWriteValue(iniFilePath, "RLY_ON_IMAGE", $"relay{Convert.ToInt32(((Button)sender).Tag):D02}", path_on_off[0]);
                        Model.IniHelper.INIWriteValue(iniFilePath, "RLY_OFF_IMAGE", $"relay{Convert.ToInt32(((Button)sender).Tag):D02}", path_on_off[1]);
                        Model.IniHelper.INIWriteValue(iniFilePath, "RLY_NAME", $"relay{Convert.ToInt32(((Button)sender).Tag):D02}", path_on_off[2]);
                        Model.IniHelper.INIWriteValue(iniFilePath, "RLY_MODE", $"relay{Convert.ToInt32(((Button)sender).Tag):D02}", rly_control_mode);
                        MessageBox.Show($"Relay{Convert.ToInt32(((Button)sender).Tag):D02} property update success!" + Environment.NewLine + "It will active at next-restart!");
                    }


                }
                frm.Dispose();

            }
            else if (e.Button == MouseButtons.Left)
            {
                // Left-click acts by tag: relays 1 to 32 follow their per-relay mode, 33 sends ALL
                // OFF and 34 sends ALL ON.
                int select_relay_tag = Convert.ToInt32(((Button)sender).Tag);
                if (select_relay_tag <= 32)
                {
                    // "touch" mode pulses the relay on, waits two seconds and turns it off. This
                    // runs on a background task so the UI thread never sleeps. Any other or
                    // missing mode toggles.
                    if (relay_work_mode[select_relay_tag - 1] == "touch")
                    {
                        Task t = new Task(() =>
                        {
                            Send(RlyMsgType.CONTROL_ANY_CHANNEL, RlyMsgCmd.ControlAnyChannel((byte)select_relay_tag, true), client_tag);
                            Thread.Sleep(2000);
                            Send(RlyMsgType.CONTROL_ANY_CHANNEL, RlyMsgCmd.ControlAnyChannel((byte)select_relay_tag, false), client_tag);
                        });
                        t.Start();
                    }
                    else
                    {
                        Task t = new Task(() =>
                        {
                            // The toggle target comes from this board's last polled state. The state
                            // is read again 200 ms later so the button images follow the change.
                            Send(RlyMsgType.CONTROL_ANY_CHANNEL, RlyMsgCmd.ControlAnyChannel((byte)select_relay_tag, (rly_state & (1u << (select_relay_tag - 1))) == 0), client_tag);
                            Thread.Sleep(200);
                            Send(RlyMsgType.GET_ALL_RLY_STATE, RlyMsgCmd.GetAllRlyState(), client_tag);
                        });
                        t.Start();
                    }
                }
                else
                {
                    // Bulk commands are sent straight from the UI thread; their replies are
                    // logged, but the images change only at the next state poll.
                    if (select_relay_tag == 33)
                    {
                        Send(RlyMsgType.SET_ALL_RLY_OFF, RlyMsgCmd.SetAllRlyOff(), client_tag);
                    }
                    else if (select_relay_tag == 34)
                    {
                        Send(RlyMsgType.SET_ALL_RLY_ON, RlyMsgCmd.SetAllRlyOn(), client_tag);
                    }
                }
            }
        }
        /// <summary>
        /// 按键回调事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Click(object sender, EventArgs e)
        {
            // Toggles a relay from the last polled mask: if bit n-1 of rly_state is clear it sends
            // on, else off; tags 33 and 34 send the bulk commands.
            int btn_index = Convert.ToInt32(((Button)sender).Tag);
            if (btn_index <= 32)
            {
                Send(RlyMsgType.CONTROL_ANY_CHANNEL, RlyMsgCmd.ControlAnyChannel((byte)btn_index, (rly_state & (1u << (btn_index - 1))) == 0),client_tag);
            }
            else
            {
                if (btn_index == 33)
                {
                    Send(RlyMsgType.SET_ALL_RLY_OFF, RlyMsgCmd.SetAllRlyOff(),client_tag);
                }
                else if (btn_index == 34)
                {
                    Send(RlyMsgType.SET_ALL_RLY_ON, RlyMsgCmd.SetAllRlyOn(), client_tag);
                }
            }
        }
        private void InitGraphDisp()
        {
            // A width of 0 or above 930 gives 7 columns; otherwise each 130 pixels after a 20
            // pixel margin is one column, so 560 gives 4.
            if (pnSize == 0 || pnSize >930)
                InitDisp(7);
            else
            {
                InitDisp((pnSize - 20) / 130);
            }
        }

        private void RlyCtrlFunc_Load(object sender, EventArgs e)
        {
            InitGraphDisp();
            // This runs on Load, once, so that the address, port and tag set after construction are
            // applied to the client and its handlers are subscribed once.
            initClient();
        }

        /// <summary>
        /// 通讯日志记录事件
        /// </summary>
        public static event AddLogHandlerDelegate AddLogEvent;
        /// <summary>
        /// 设置通讯信息
        /// </summary>
        /// <param name="log"></param>
        private void AddLog(string log)
        {
            // Static event, so one handler receives lines from every control instance; with no
            // subscriber the text is dropped.
            AddLogEvent?.Invoke(log);
        }

        private void LogRecordFile(string log_str)
        {
            // One folder per board address under LogData, and one file per day named Log plus
            // year_month_day.
            string logFileDir = Application.StartupPath + "\\LogData\\" + client_ip + "\\";
            if (!Directory.Exists(logFileDir))
            {
                Directory.CreateDirectory(logFileDir);
            }
            // The file is opened in append mode for each line, so lines accumulate across
            // sessions, each stamped to the millisecond.
            string filePath = logFileDir + "Log" + DateTime.Now.ToString("yyyy_MM_dd") + ".txt";
            using (FileStream fsWrite = new FileStream(filePath, FileMode.Append, FileAccess.Write))
            {
                StreamWriter sw = new StreamWriter(fsWrite);
                sw.WriteLine("[" +DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:fff")+ "]>>>" + log_str);
                sw.Flush();
                sw.Close();
                fsWrite.Close();
            }
        }

        private string client_ip { get; set; }

        private ushort client_port { get; set; }

        public string ClientIp
        {
            set { client_ip = value; }
            get { return client_ip; }
        }
        public string ClientName
        {
            set { client_name = value; }
            get { return client_name; }
        }
        public ushort ClientPort
        {
            set { client_port = value; }
            get { return client_port; }
        }
        private int client_tag { get; set; }

        public int ClientTag
        {
            set { client_tag = value; }
            get { return client_tag; }
        }
        public string ClientFileSavePath
        {
            set { file_path = value; }
            get { return file_path; }
        }
        /// <summary>
        /// 连接状态
        /// </summary>
        private bool isConnectSocket { get; set; }

        private string CmdStr { get; set; }

        private string client_name { get; set; }

        private System.Windows.Forms.Timer client_tmr { get; set; }

        private System.Windows.Forms.Timer my_tmr { get; set; }

        private void initClient()
        {
            // The 4096-byte buffer size comes from MaxPacketSize.
            _client.SocketBufferSize = MaxPacketSize;
            _client.Tag = client_tag;
            _client.Async = true;
            _client.Address = client_ip ==null? "127.0.0.1" : client_ip;
            _client.Port = client_port==0 ? (ushort)4196 : client_port;

            _client.OnPrepareConnect += OnPrepareConnect;
            _client.OnConnect += OnConnect;
            _client.OnReceive += OnReceive;
            _client.OnClose += OnClose;
            // The poll timer is created here; OnConnect enables it and OnClose stops it, so it
            // polls only while connected.
            client_tmr = new System.Windows.Forms.Timer();
            client_tmr.Interval = 2000;
            client_tmr.Tick += Client_tmr_Tick;
            my_tmr = new System.Windows.Forms.Timer();
            my_tmr.Interval = 300;
        }

        /// <summary>
        /// Sends a state query on each tick and switches the timer off after the second, resetting
        /// the static count shared by all controls.
        /// </summary>
        private void My_tmr_Tick(object sender, EventArgs e)
        {
            cnt_my_tmr++;
            if (cnt_my_tmr >= 2)
            {
                cnt_my_tmr = 0;
                my_tmr.Enabled = false;
            }
            Send(RlyMsgType.GET_ALL_RLY_STATE, RlyMsgCmd.GetAllRlyState(), client_tag);
        }

        /// <summary>
        /// Polls every 2 seconds while enabled; the reply repaints the buttons through
        /// OnProcessFullPacket.
        /// </summary>
        private void Client_tmr_Tick(object sender, EventArgs e)
        {
            Send(RlyMsgType.GET_ALL_RLY_STATE, RlyMsgCmd.GetAllRlyState(), client_tag);
        }

        private HandleResult OnPrepareConnect(IClient sender, IntPtr socket)
        {
            // Client tags are offset by 100, so a client tagged 101 is logged as Socket1.
            int sender_tag = Convert.ToInt32 (sender.Tag) - 100;
            AddLog($"Socket{sender_tag} OnPrepareConnect({sender.Address}:{sender.Port}), socket handle: {socket}");
            return HandleResult.Ok;
        }
        private HandleResult OnConnect(IClient sender)
        {
            int sender_tag = Convert.ToInt32(sender.Tag) - 100;
            AddLog($"Socket{sender_tag} OnConnect()");
            // The callback runs off the UI thread, so the timer is enabled through Invoke, which
            // blocks this thread until the UI thread has run it.
            this.Invoke(
                new EventHandler(
                    delegate (object o, EventArgs a)
                    {
                        client_tmr.Enabled = true;
                    }
                    )
                );
            // Starts each connection with an empty receive buffer.
            _packetData.Clear();
            return HandleResult.Ok;
        }
        private HandleResult OnReceive(IClient sender, byte[] data)
        {
            // 1.判断是否收到完整的包
            int sender_tag = Convert.ToInt32(sender.Tag) - 100;
            AddLog($"Socket{sender_tag} OnReceive(), data length: {data.Length},<Display ASCII:{Encoding.ASCII.GetString(data)}>");
            // Every path below clears the buffer, so it never carries bytes into the next call.
            // Each chunk is parsed on its own, and a chunk under 20 bytes is discarded with
            // Ignore.
            _packetData.AddRange(data);
            // 2.数据量不足包头长度时清空接收缓冲区并返回
            if (_packetData.Count < PacketHeadLength)
            {
                _packetData.Clear();
                return HandleResult.Ignore;
            }

            // 3.就收到完整包处理接收数据，后做清理工作
            RlyMsgPacket rcv_packet = RlyMsgCmd.ParsePacket(_packetData.ToArray(), sender_tag);
            HandleResult ret = OnProcessFullPacket(rcv_packet);
            _packetData.Clear();

            //返回ret状态
            return ret;
        }
        private HandleResult OnClose(IClient sender, SocketOperation socketOperation, int errorCode)
        {
            int sender_tag = Convert.ToInt32(sender.Tag) - 100;
            _packetData.Clear();
            AddLog($"Socket{sender_tag} OnClose(), socket operation: {socketOperation}, error code: {errorCode}");

            // Resets the button, the connection flag and both timers on the UI thread, so the next
            // Connect click opens a new connection.
            this.Invoke(
                new EventHandler(
                    delegate (object o, EventArgs a)
                    {
                        isConnectSocket = false;

                        btnConnect.Text = "Connect";
                        btnConnect.BackColor = System.Windows.Forms.Control.DefaultBackColor;

                        client_tmr.Stop();
                        my_tmr.Enabled = false;
                        client_tmr.Enabled = false;
                    }
                    )
                );
            return HandleResult.Ok;
        }

        /// <summary>
        /// 处理完整的数据包
        /// </summary>
        /// <param name="rcv_packet"></param>
        /// <returns></returns>
        private HandleResult OnProcessFullPacket(RlyMsgPacket rcv_packet)
        {
            // Only state replies and the five control replies act; READ, GET_INPUT and
            // unrecognised packets fall through and still return Ok.
            switch (rcv_packet.type)
            {
                case RlyMsgType.GET_ALL_RLY_STATE:
                    AddLog($"OnProcessFullPacket(), Type: {rcv_packet.type}, Content: {rcv_packet.rcv_str}");
                    this.Invoke(
                    new EventHandler(
                        delegate (object o, EventArgs a)
                        {
                            // Mask and images are updated together inside the same Invoke on the
                            // UI thread.
                            rly_state = rcv_packet.rly_state;
                            SetBtnBackImage(rcv_packet.rly_state);
                        }
                        )
                    );
                    break;
                case RlyMsgType.CONTROL_ANY_CHANNEL:
                case RlyMsgType.H32_CONTROL_MULITI:
                case RlyMsgType.SET_ALL_RLY_ON:
                case RlyMsgType.SET_ALL_RLY_OFF:
                case RlyMsgType.TOGGLE_ANY_RLY:
                    AddLog($"OnProcessFullPacket(), Type: {rcv_packet.type}, Content: {rcv_packet.rcv_str}");
                    // The file log is written on the UI thread, and the socket thread waits for it
                    // because Invoke is synchronous.
                    this.Invoke(
                    new EventHandler(
                        delegate (object o, EventArgs a)
                        {
                            string desc_str = "Description:";
                            if (rcv_packet.type == RlyMsgType.TOGGLE_ANY_RLY)
                                desc_str += "TOGGLE RELAY("+rcv_packet.rcv_str.Split(new char[] { ',' })[1] + ").";
                            else if (rcv_packet.type == RlyMsgType.SET_ALL_RLY_ON)
                                desc_str += "SET ALL RELAY ON.";
                            else if (rcv_packet.type == RlyMsgType.SET_ALL_RLY_OFF)
                                desc_str += "SET ALL RELAY OFF.";
                            else if (rcv_packet.type == RlyMsgType.H32_CONTROL_MULITI)
                                desc_str += "SET RELAY (" + GetChannelByStr(rcv_packet.rcv_str) + ") ON, THE OTHERS ARE OFF.";
                            else if (rcv_packet.type == RlyMsgType.CONTROL_ANY_CHANNEL)
                            {
                                // For "RELAY-SET-255,3,1,OK", field 2 is "1", which gives "SET
                                // RELAY(3) ON."; a non-numeric value is shown as received.
                                string onoff_field = rcv_packet.rcv_str.Split(new char[] { ',' })[2];
                                byte onoff_val;
                                string onoff_str = !byte.TryParse(onoff_field, out onoff_val) ? onoff_field : ((onoff_val == 0) ? "OFF" : "ON");
                                desc_str += "SET RELAY(" + rcv_packet.rcv_str.Split (new char[] { ',' })[1] + ") "+ onoff_str +".";
                            }

                            string log_str = $"Type: {rcv_packet.type}, Content: {rcv_packet.rcv_str}, ";
                            LogRecordFile(log_str + desc_str);
                        }
                        )
                    );
                    break;
            }

            return HandleResult.Ok;
        }

        /// <summary>
        /// Turns the byte fields of a SET_ALL reply into relay numbers, each followed by a comma.
        /// Six fields are read as four bytes, four as two and three as one; any other count gives
        /// an empty string.
        /// </summary>
        private string GetChannelByStr (string str)//rcv_packet.rcv_str
        {
            string[] str_arr = str.Split(new char[] { ',' });
            string relayIndex = "";
            byte series_tmp=0;
            // Bytes are walked from the last field back, since that field holds relays 1 to 8.
            // Example: "RELAY-SET_ALL-255,0,0,1,5,OK" reads 5 as relays 1 and 3 and 1 as relay 9,
            // giving "1,3,9,".
            if (str_arr.Length == 6)//32
            {
                for (int i = 4; i > 0; i--)
                {
                    // Non-numeric fields are skipped and add no relay numbers.
                    if (!byte.TryParse(str_arr[i], out series_tmp))
                        continue;
                    // Each set bit adds its relay number, counted from bit 0 of the last byte, and a
                    // comma.
                    for (int j = 0; j < 8; j++)
                    {
                        if ((series_tmp & (1 << j)) != 0)
                        {
                            relayIndex += string.Format("{0},", (4 - i) * 8 + j + 1);
                        }
                    }
                }
                return relayIndex;
            }
            else if (str_arr.Length == 4)//16
            {
                // Two-byte form: "RELAY-SET_ALL-255,1,5,OK" also gives "1,3,9,".
                for (int i = 2; i > 0; i--)
                {
                    if (!byte.TryParse(str_arr[i], out series_tmp))
                        continue;
                    for (int j = 0; j < 8; j++)
                    {
                        if ((series_tmp & (1 << j)) != 0)
                        {
                            relayIndex += string.Format("{0},", (2 - i) * 8 + j + 1);
                        }
                    }
                }
                return relayIndex;
            }
            else if (str_arr.Length == 3)//8
            {
                // One-byte form reads only field 1, so "RELAY-SET_ALL-255,5,OK" gives "1,3,".
                for (int i = 1; i > 0; i--)
                {
                    if (!byte.TryParse(str_arr[i], out series_tmp))
                        continue;
                    for (int j = 0; j < 8; j++)
                    {
                        if ((series_tmp & (1 << j)) != 0)
                        {
                            relayIndex += string.Format("{0},", j + 1);
                        }
                    }
                }
                return relayIndex;
            }
            return relayIndex;
        }
        /// <summary>
        /// 发送自定义消息
        /// </summary>
        /// <param name="type"></param>
        /// <param name="content"></param>
        private void Send(RlyMsgType type, byte[] content, int tag)
        {
            // Nothing is sent, logged or reported while the client has not started; type is used
            // only in the log line.
            if (!_client.HasStarted)
            {
            }
                
            else
            {
                if (!_client.Send(content, content.Length))
                {
                    // A failed send stops the client, ending the connection, and nothing is logged
                    // for it here.
                    _client.Stop();
                }
                else
                {
                    //命令类型，必要时进行转化成名称字符串存储
                    var cmd = $"Send {type}:";
                    //数据包
                        cmd += "<Display ASCII: " + Encoding.ASCII.GetString(content) + ">";
                    AddLog(cmd);
                }
            }
        }

        /// <summary>
        /// Toggles the connection: it connects when the flag is false and stops when it is true.
        /// Dispose reaches it through btnConnect_Click while still connected. Being async void, it
        /// catches every exception itself and reports it through AddLog.
        /// </summary>
        public async void ConnectServer()
        {
            try
            {
                if (!isConnectSocket)
                {
                    // A failed connect becomes an exception carrying HPSocket's error code and
                    // message, so the catch block resets the button.
                    if (!(_client.Connect()))
                    {
                        isConnectSocket = false;

                        btnConnect.Text = "Connected";
                        btnConnect.BackColor = System.Windows.Forms.Control.DefaultBackColor;

                        throw new Exception($"error code: {_client.ErrorCode}, error message: {_client.ErrorMessage}");
                    }
                    isConnectSocket = true;

                    btnConnect.Text = "Close";
                    btnConnect.BackColor = Color.Green;

                    // Control returns to the UI caller at this await while the client keeps
                    // running.
                    await _client.WaitAsync();
                }
                else
                {
                    // The 200 ms pause blocks the UI thread before the asynchronous stop.
                    Thread.Sleep(200);
                    await _client.StopAsync();
                    isConnectSocket = false;
                    btnConnect.Text = "Connect";
                    btnConnect.BackColor = System.Windows.Forms.Control.DefaultBackColor;

                }
            }
            catch (Exception ex)
            {
                isConnectSocket = false;

                btnConnect.Text = "Connect";
                btnConnect.BackColor = System.Windows.Forms.Control.DefaultBackColor;
                AddLog("Connect exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 关闭窗口事件
        /// </summary>
        public event ClosemeHandlerDelegate ClosemeEvent;
        /// <summary>
        /// 关闭处理
        /// </summary>
        /// <param name="connection">当前连接地址</param>
        private void Closeme(string connection)
        {
            ClosemeEvent?.Invoke(connection);
        }


        
        /// <summary>
        /// 建立TCP连接，进行数据传输
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRun_Click(object sender, EventArgs e)
        {
            ConnectServer();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            {
                // Disconnects first, then waits 100 ms before raising the close event for this
                // board.
                if (isConnectStatus)
                    btnRun_Click(null, null);
                System.Threading.Thread.Sleep(100);
                Closeme($"{client_ip}:{client_port}");
            }
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {

            ConnectServer();
        }

        /// <summary>
        /// 移除连接
        /// </summary>
        public event RemovemeHandlerDelegate RemovemeEvent;
        private void Removeme(string connectionIP)
        {
            RemovemeEvent?.Invoke(connectionIP);
        }
        private void btnRemove_Click(object sender, EventArgs e)
        {
            // Removal is refused while connected, so RemovemeEvent is never raised with a socket
            // open.
            if (isConnectStatus)
            {
                MessageBox.Show("Please close socket connection at first!");
                return;
            }
            if (MessageBox.Show("Would you really want to remove the board?", "Remove board info:", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The host receives "address:port"; this control only raises the event.
                Removeme($"{client_ip}:{client_port}");
            }
        }

        private void chkTmr_CheckedChanged(object sender, EventArgs e)
        {
            // Polling runs only when the box is checked and a connection exists; the designer
            // keeps the box hidden.
            client_tmr.Enabled = chkTmr.Checked && isConnectStatus;
        }
    }
}
