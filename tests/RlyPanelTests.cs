/*
 * Drives a relay panel inside a shown form against a loopback TcpListener that the test answers as
 * the board. Each test builds its form through ShowPanel and uses Pump to run the message loop
 * until a condition holds. Buttons are pressed by calling Control.OnMouseDown through reflection.
 * The board side reads the panel's commands with Expect and sends back replies. Log lines come
 * through the static AddLogEvent, which can fire from socket threads, hence the lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Rly = RlyCtrlFunc.RlyCtrlFunc;

namespace Tests
{
    /// <summary>
    /// The panel as a host shows it, under Xvfb, talking to a board that the test plays on loopback.
    /// </summary>
    public class RlyPanelTests : IDisposable
    {
        private readonly List<string> logs = new List<string>();
        /// <summary>
        /// This is captured before any control exists. Creating Windows Forms controls installs
        /// their own synchronization context, and Dispose puts this one back.
        /// </summary>
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        /// <summary>
        /// Port 0 lets the system pick a free port; ShowPanel reads the chosen port from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private static readonly string icon_on = Path.Combine(Application.StartupPath, "DefaultICO", "default_relay_on.png");
        private static readonly string icon_off = Path.Combine(Application.StartupPath, "DefaultICO", "default_relay_off.png");
        private Form frm;
        private Rly panel;

        public RlyPanelTests()
        {
            Rly.AddLogEvent += OnLog;
            listener.Start();
        }

        public void Dispose()
        {
            frm?.Dispose();
            listener.Stop();
            Rly.AddLogEvent -= OnLog;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        private void OnLog(string log)
        {
            lock (logs)
                logs.Add(log);
        }

        private bool Logged(string text)
        {
            lock (logs)
                return logs.Any(log => log.Contains(text));
        }

        private void ShowPanel(int pnSize = 0)
        {
            frm = new Form { ClientSize = new Size(1000, 760) };
            panel = new Rly { pnSize = pnSize, ClientIp = "127.0.0.1", ClientPort = (ushort)((IPEndPoint)listener.LocalEndpoint).Port, ClientTag = 101 };
            for (int i = 0; i < 32; i++)
            {
                panel.btn_image_path[i] = panel.btn_off_image_path[i] = icon_off;
                panel.btn_on_image_path[i] = icon_on;
                panel.relay_work_mode[i] = "click";
            }
            panel.btn_text_arr[4] = "Pump";
            frm.Controls.Add(panel);
            frm.Show();
            // Runs the loop for 100 ms so the panel's load and layout take place before any
            // assertion.
            Pump(() => false, 100);
        }

        /// <summary>
        /// The method returns done() once more after the loop, so a condition met right at the
        /// deadline still counts.
        /// </summary>
        private static bool Pump(Func<bool> done, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        private Button Find(string name)
        {
            return (Button)panel.Controls.Find(name, true)[0];
        }

        private Button Relay(int tag)
        {
            // Buttons in grbCtrl are found by their integer Tag: 1 to 32 are the relays, 33 is ALL
            // OFF and 34 is ALL ON.
            return panel.Controls.Find("grbCtrl", false)[0].Controls.OfType<Button>().Single(b => (int)b.Tag == tag);
        }

        private static void MouseDown(Button button, MouseButtons mouse_button)
        {
            // The panel acts on MouseDown, for both the left and the right button, which Button
            // exposes only as a protected method.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(button, new object[] { new MouseEventArgs(mouse_button, 1, 10, 10, 0) });
        }

        private static bool ShowsIcon(Button button, string icon)
        {
            // Compares one pixel of the shown image with the icon file, so the check relies on the
            // on and off icons differing at (1, 1).
            using (Bitmap expected = new Bitmap(icon))
                return ((Bitmap)button.BackgroundImage).GetPixel(1, 1) == expected.GetPixel(1, 1);
        }

        /// <summary>
        /// Connects the panel and gives the board's side of the connection.
        /// </summary>
        private Socket Connect()
        {
            ShowPanel();
            Find("btnConnect").PerformClick();
            // AcceptSocket blocks until the click's connect arrives. The receive timeout makes
            // Expect fail instead of hanging.
            Socket board = listener.AcceptSocket();
            board.ReceiveTimeout = 5000;
            Assert.True(Pump(() => Find("btnConnect").Text == "Close"));
            return board;
        }

        /// <summary>
        /// Reads what the panel sends until a receive holds expected; state polls may come between.
        /// </summary>
        private static void Expect(Socket board, string expected)
        {
            byte[] buffer = new byte[256];
            string received;
            do
            {
                // A receive of 0 bytes ends the loop with "", which fails the assertion unless
                // expected is "". An empty expected matches the first receive.
                received = Encoding.ASCII.GetString(buffer, 0, board.Receive(buffer));
            } while (received != "" && !received.Contains(expected));
            Assert.Contains(expected, received);
        }

        [Theory]
        [InlineData(560, 4)]
        [InlineData(0, 7)]
        public void Load_LaysOutRelayButtonsInColumnsFromPnSize(int pnSize, int columns)
        {
            ShowPanel(pnSize);

            Control grbCtrl = panel.Controls.Find("grbCtrl", false)[0];
            Assert.Equal(34, grbCtrl.Controls.OfType<Button>().Count());
            // 134 px per column plus 20: pnSize 560 gives 4 columns and 556 px, and pnSize 0 gives
            // 7 columns and 958 px. Relay(columns + 1) is the first button of the second row.
            Assert.Equal(columns * 134 + 20, grbCtrl.Width);
            Assert.Equal(new Point(10, 140), Relay(columns + 1).Location);
            Assert.Equal("Pump", Relay(5).Text);
            // A relay with no name shows "light" followed by its two-digit number.
            Assert.Equal("light06", Relay(6).Text);
            Assert.Equal("ALL OFF", Relay(33).Text);
            Assert.Equal("ALL ON", Relay(34).Text);
            Assert.True(ShowsIcon(Relay(1), icon_off));
        }

        [Fact]
        public void Connect_ClickToggles_StateShowsIcon_ReplyLoggedOnce()
        {
            // Received replies are appended to LogData/[ip]/Log[date].txt. The line count is taken
            // first so that only lines added by this test are checked.
            string log_file = Path.Combine(Application.StartupPath, "LogData", "127.0.0.1", "Log" + DateTime.Now.ToString("yyyy_MM_dd") + ".txt");
            int lines_before = File.Exists(log_file) ? File.ReadAllLines(log_file).Length : 0;
            using (Socket board = Connect())
            {
                MouseDown(Relay(5), MouseButtons.Left);
                Expect(board, "RELAY-SET-255,5,1");
                board.Send(Encoding.ASCII.GetBytes("RELAY-SET-255,5,1,OK"));
                Assert.True(Pump(() => File.Exists(log_file) && File.ReadAllLines(log_file).Length > lines_before));
                Expect(board, "RELAY-STATE-255");
                Image off_image = Relay(5).BackgroundImage;
                // Relay 6's on icon now points to a file that does not exist. The reply's last
                // byte, 48, sets bits 4 and 5, so relays 5 and 6 are on.
                panel.btn_on_image_path[5] = Path.Combine(Application.StartupPath, "moved.png");
                board.Send(Encoding.ASCII.GetBytes("RELAY-STATE-255,0,0,0,48,OK"));

                Assert.True(Pump(() => ShowsIcon(Relay(5), icon_on)));
                // Switching relay 5 to its on icon disposes the old image, so reading its Width
                // throws.
                Assert.Throws<ArgumentException>(() => off_image.Width);
                Assert.True(ShowsIcon(Relay(4), icon_off));
                Assert.Null(Relay(6).BackgroundImage);
                Pump(() => false, 300);
                string[] added = File.ReadAllLines(log_file).Skip(lines_before).ToArray();
                // Only the SET reply is written to the file, exactly once; the STATE reply is not.
                Assert.Single(added);
                Assert.EndsWith("Content: RELAY-SET-255,5,1,OK, Description:SET RELAY(5) ON.", added[0]);
                Assert.True(Logged("Send CONTROL_ANY_CHANNEL:<Display ASCII: RELAY-SET-255,5,1>"));
                Assert.True(Logged("OnReceive(), data length: 27,<Display ASCII:RELAY-STATE-255,0,0,0,48,OK>"));

                // The next click on the relay, now on, switches it off, whatever another board reports.
                Rly.RlyMsgCmd.ParsePacket(Encoding.ASCII.GetBytes("RELAY-STATE-255,0,0,0,0,OK"), 2);
                MouseDown(Relay(5), MouseButtons.Left);
                Expect(board, "RELAY-SET-255,5,0");

                // A second click on the same button closes the connection.
                Find("btnConnect").PerformClick();
                Assert.True(Pump(() => Find("btnConnect").Text == "Connect"));
                Assert.True(Logged("OnClose(), socket operation: Close"));
            }
        }

        [Fact]
        public void RightClick_EditsTheRelayInTheIni_EvenWithAMovedIcon()
        {
            // A right click opens frmIcoEdit as a modal dialog, so MouseDown does not return until
            // every dialog closes. The ini deliberately points relay03's on icon to a file that
            // does not exist.
            string ini_file = Path.Combine(Application.StartupPath, "Settings", "127.0.0.1.ini");
            string moved_icon = Path.Combine(Application.StartupPath, "moved.png");
            Directory.CreateDirectory(Path.GetDirectoryName(ini_file));
            File.WriteAllLines(ini_file, new[] { "[RLY_NAME]", "relay03=Fan", "[RLY_ON_IMAGE]", "relay03=" + moved_icon });
            ShowPanel();
            string shown = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // Plays the user in the dialog, then closes whatever is still open, such as the message
                // that confirms the update.
                timer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(open => open != frm).ToArray())
                    {
                        if (open is RlyCtrlFunc.frmIcoEdit && shown == null)
                        {
                            shown = open.Controls["tbRlyName"].Text + "|" + open.Controls["tbPathON"].Text + "|" + (((PictureBox)open.Controls["pbRlyOff"]).Image != null);
                            ((RadioButton)open.Controls["rbTouch"]).Checked = true;
                            ((Button)open.Controls["btnApply"]).PerformClick();
                        }
                        else if (open.DialogResult == DialogResult.None)
                            open.Close();
                    }
                };
                timer.Start();
                // A Windows Forms timer keeps ticking inside the dialog's own message loop, which
                // is why the handler above can act while this call blocks.
                MouseDown(Relay(3), MouseButtons.Right);
            }

            Assert.Equal("Fan|" + moved_icon + "|True", shown);
            Assert.Equal("Fan", Model.IniHelper.INIGetStringValue(ini_file, "RLY_NAME", "relay03", ""));
            Assert.Equal("touch", Model.IniHelper.INIGetStringValue(ini_file, "RLY_MODE", "relay03", ""));
            Assert.Equal(moved_icon, Model.IniHelper.INIGetStringValue(ini_file, "RLY_ON_IMAGE", "relay03", ""));
            // The dialog writes every relay03 key. The off icon comes from the panel's path set in
            // ShowPanel, because the ini had no RLY_OFF_IMAGE section.
            Assert.Equal(icon_off, Model.IniHelper.INIGetStringValue(ini_file, "RLY_OFF_IMAGE", "relay03", ""));
        }

        [Fact]
        public void AllOnAllOff_AndTouchRelayPulses()
        {
            using (Socket board = Connect())
            {
                MouseDown(Relay(34), MouseButtons.Left);
                Expect(board, "RELAY-AON-255,1,1");
                MouseDown(Relay(33), MouseButtons.Left);
                Expect(board, "RELAY-AOF-255,1,1");

                // Index 1 is relay 2; in touch mode a single press sends on and then off.
                panel.relay_work_mode[1] = "touch";
                MouseDown(Relay(2), MouseButtons.Left);
                Expect(board, "RELAY-SET-255,2,1");
                Expect(board, "RELAY-SET-255,2,0");
            }
        }

        [Fact]
        public void BoardGoingAway_ResetsTheConnectButton()
        {
            // Closing the board's side raises OnClose in the panel, which must put the button back
            // to Connect and clear isConnectStatus.
            Connect().Close();

            Assert.True(Pump(() => Find("btnConnect").Text == "Connect"));
            Assert.False(panel.isConnectStatus);
        }

        [Fact]
        public void RefusedConnect_IsLogged()
        {
            ShowPanel();
            // With the listener stopped, the connect is refused, the error is logged and the
            // button stays as it was.
            listener.Stop();

            Find("btnConnect").PerformClick();

            Assert.True(Pump(() => Logged("Connect exception: error code: ")));
            Assert.True(Logged(", error message: "));
            Assert.Equal("Connect", Find("btnConnect").Text);
        }

        [Fact]
        public void DisposingAConnectedPanel_ClosesTheConnection()
        {
            using (Socket board = Connect())
            {
                // Disposing the form also disposes the panel, which must close its connection.
                frm.Dispose();
                frm = null;

                // The first receive consumes whatever is pending, and the next receive returning 0
                // shows the connection has ended.
                Expect(board, "");
                Assert.Equal(0, board.Receive(new byte[256]));
            }
        }
    }
}
