/*
 * Builds a window that holds one relay panel for the board at ip:port, a log box, and three group
 * boxes of labels for analog, temperature and input texts. The constructor fills the panel's 32
 * per-relay arrays from Settings/[ip].ini before the panel is added to the form. Where a key is
 * missing, it falls back to the default icons, an empty name and "click" mode. It then wires the
 * panel's remove event and the static log event, and creates the tagged labels before
 * AdText.SetAdText fills them.
 */
using ADCtrlFunc;
using Model;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Example
{
    /// <summary>
    /// A short host for the library: one relay board panel with its log, and the channel texts of
    /// the board, all read from Settings/[ip].ini at start.
    /// </summary>
    public class frmMain : Form
    {
        private RlyCtrlFunc.RlyCtrlFunc rlyPanel;
        private TextBox tbLog;

        public frmMain(string ip, ushort port)
        {
            Text = $"Relay board {ip}:{port}";
            ClientSize = new Size(1400, 720);

            rlyPanel = new RlyCtrlFunc.RlyCtrlFunc { ClientIp = ip, ClientPort = port, ClientTag = 101 };
            string ini_file = Application.StartupPath + "\\Settings\\" + ip + ".ini";
            // The format "{0:D02}" pads to two digits, so i = 0 gives "relay01" and i = 31 gives
            // "relay32", matching the keys that the panel's right-click editor writes.
            for (int i = 0; i < 32; i++)
            {
                string key = string.Format("relay{0:D02}", i + 1);
                rlyPanel.btn_on_image_path[i] = IniHelper.INIGetStringValue(ini_file, "RLY_ON_IMAGE", key,
                    Path.Combine(Application.StartupPath, "DefaultICO", "default_relay_on.png"));
                rlyPanel.btn_off_image_path[i] = IniHelper.INIGetStringValue(ini_file, "RLY_OFF_IMAGE", key,
                    Path.Combine(Application.StartupPath, "DefaultICO", "default_relay_off.png"));
                rlyPanel.btn_image_path[i] = rlyPanel.btn_off_image_path[i];
                rlyPanel.btn_text_arr[i] = IniHelper.INIGetStringValue(ini_file, "RLY_NAME", key, "");
                // "click" is the default mode; the other mode seen in the tests, "touch", makes
                // one press send an on command followed by an off command.
                rlyPanel.relay_work_mode[i] = IniHelper.INIGetStringValue(ini_file, "RLY_MODE", key, "click");
            }
            // The panel raises this event to ask to be removed, so the form drops it from its
            // controls and disposes it before logging.
            rlyPanel.RemovemeEvent += connection =>
            {
                Controls.Remove(rlyPanel);
                rlyPanel.Dispose();
                AddLog($"Board {connection} removed");
            };
            // AddLogEvent is static, so this form receives log lines from every panel instance;
            // the handler is removed in OnFormClosed so the static event no longer points at a
            // closed form.
            RlyCtrlFunc.RlyCtrlFunc.AddLogEvent += AddLog;

            tbLog = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new Point(965, 5), Size = new Size(430, 330) };
            GroupBox gbAng = new GroupBox { Text = "Analog", Location = new Point(965, 340), Size = new Size(430, 195) };
            GroupBox gbTemp = new GroupBox { Text = "Temperature", Location = new Point(965, 540), Size = new Size(430, 50) };
            GroupBox gbInput = new GroupBox { Text = "Inputs", Location = new Point(965, 595), Size = new Size(430, 110) };
            // The analog labels sit in two columns of eight: i / 8 picks the column (210 px apart)
            // and i % 8 picks the row (21 px apart). Inputs sit in four columns of four, so i = 5
            // gives x = 115, y = 41.
            for (int i = 0; i < 16; i++)
            {
                // Tags as AdText.SetAdText reads them: 41 and up a name, 21 to 39 a unit, 1 to 16 an input.
                AddLabel(gbAng, 41 + i, 10 + (i / 8) * 210, 20 + (i % 8) * 21, 130);
                AddLabel(gbAng, 21 + i, 140 + (i / 8) * 210, 20 + (i % 8) * 21, 60);
                AddLabel(gbInput, 1 + i, 10 + (i % 4) * 105, 20 + (i / 4) * 21, 100);
            }
            // Temperature has five name labels, tagged 41 to 45, and no unit labels.
            for (int i = 0; i < 5; i++)
            {
                AddLabel(gbTemp, 41 + i, 10 + i * 84, 20, 80);
            }
            // This call fills the labels by their Tag, so it must come after every AddLabel call
            // above.
            AdText.SetAdText(ip, gbAng, gbTemp, gbInput);

            Controls.AddRange(new Control[] { rlyPanel, tbLog, gbAng, gbTemp, gbInput });
        }

        private static void AddLabel(GroupBox gb, int tag, int x, int y, int width)
        {
            gb.Controls.Add(new Label { Tag = tag, Location = new Point(x, y), Size = new Size(width, 20) });
        }

        /// <summary>
        /// The panel logs from its socket threads too, so each line is handed to the UI thread.
        /// </summary>
        private void AddLog(string log)
        {
            // BeginInvoke needs a window handle. A line that arrives before the handle exists, or
            // after the box is disposed, is dropped.
            if (tbLog.IsHandleCreated && !tbLog.IsDisposed)
                tbLog.BeginInvoke(new Action(() => tbLog.AppendText(log + Environment.NewLine)));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            RlyCtrlFunc.RlyCtrlFunc.AddLogEvent -= AddLog;
            base.OnFormClosed(e);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            // ushort.Parse throws when the port argument is not a number or is larger than 65535.
            string ip = (args.Length > 0) ? args[0] : "127.0.0.1";
            ushort port = (args.Length > 1) ? ushort.Parse(args[1]) : (ushort)4196;
            Application.Run(new frmMain(ip, port));
        }
    }
}
