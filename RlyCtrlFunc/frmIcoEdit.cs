/*
 * A modal dialog edits one relay's display name, its ON and OFF icon files and its control mode.
 * The caller sets client_ip and cur_tag_index before showing it, because the Load handler uses
 * them to find Settings\<client_ip>.ini and the relayNN key for that relay. If that file does not
 * exist, the fields start empty. The Path buttons pick icons through a file dialog and show
 * previews. Save checks both paths, writes the results into the static RlyCtrlFunc.path_on_off
 * array and rly_control_mode, and reports OK, and the caller reads the results from there.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Model;

namespace RlyCtrlFunc
{
    public class frmIcoEdit : Form
    {
        private PictureBox pbRlyOn;
        private PictureBox pbRlyOff;
        private Button btnApply;
        private Label label3;
        private Label label2;
        private Label label4;
        private Label label1;
        private Button btnPathOFF;
        private Button btnPathON;
        private TextBox tbPathOFF;
        private TextBox tbPathON;
        private Button btnCancel;
        private Label label5;
        private TextBox tbRlyName;
        private RadioButton rbTouch;
        private RadioButton rbClick;
        private IContainer components = null;

        /// <summary>
        /// Save uses this as the name when the name box is blank or holds only spaces.
        /// </summary>
        public string relay_name              //继电器名称
        {
            get;
            set;
        }

        /// <summary>
        /// Formatted with at least two digits into the key, so index 3 reads relay03 and index 12
        /// reads relay12.
        /// </summary>
        public int cur_tag_index             //当前要设置的继电器索引
        {
            get;
            set;
        }

        /// <summary>
        /// Names the settings file, Settings\&lt;client_ip&gt;.ini under the startup folder.
        /// </summary>
        public string client_ip              //客户端IP地址
        {
            get;
            set;
        }

        public frmIcoEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the chosen file name, or an empty string when the user cancels, and callers
        /// treat empty as no selection.
        /// </summary>
        private string getFilePath(string title)
        {
            string filePath = "";
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.InitialDirectory = Application.StartupPath;
            openDialog.Title = title;
            openDialog.Filter = "ICO File|*.ico;*.png";
            openDialog.DefaultExt = "*.png";
            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = openDialog.FileName;
            }
            openDialog.Dispose();
            return filePath;
        }

        private void btnPathON_Click(object sender, EventArgs e)
        {
            // A cancelled pick leaves both the path and the preview empty. The old preview is
            // disposed, which releases its file.
            pbRlyOn.Image?.Dispose();
            pbRlyOn.Image = null;
            tbPathON.Text = getFilePath("ICO For Relay ON");
            if (tbPathON.Text != "")
            {
                pbRlyOn.Image = Image.FromFile(tbPathON.Text);
            }
        }

        private void btnPathOFF_Click(object sender, EventArgs e)
        {
            pbRlyOff.Image?.Dispose();
            pbRlyOff.Image = null;
            tbPathOFF.Text = getFilePath("ICO For Relay OFF");
            if (tbPathOFF.Text != "")
            {
                pbRlyOff.Image = Image.FromFile(tbPathOFF.Text);
            }
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // Each rejected case shows a message and leaves the dialog open, since DialogResult is
            // set only on success.
            if (tbPathON.Text == "" || tbPathOFF.Text == "")
            {
                MessageBox.Show("ICO can not be empty!");
            }
            else if (tbPathON.Text == tbPathOFF.Text)
            {
                MessageBox.Show("Do not select the same ICO for ON and OFF state.");
            }
            else
            {
                // Slot 0 holds the ON path, slot 1 the OFF path and slot 2 the name.
                RlyCtrlFunc.path_on_off[0] = tbPathON.Text;
                RlyCtrlFunc.path_on_off[1] = tbPathOFF.Text;
                string relay_name = tbRlyName.Text.Trim();
                RlyCtrlFunc.path_on_off[2] = (string.IsNullOrEmpty(relay_name)) ? this.relay_name : relay_name;

                if (rbTouch.Checked)
                {
                    RlyCtrlFunc.rly_control_mode = "touch";
                }
                else
                {
                    RlyCtrlFunc.rly_control_mode = "click";
                }

                // Setting DialogResult closes the modal dialog and makes ShowDialog return OK.
                this.DialogResult = DialogResult.OK;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel leaves the static results untouched.
            this.DialogResult = DialogResult.Cancel;
        }

        private void rbTouch_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void frmIcoEdit_Load(object sender, EventArgs e)
        {
            string inifile = Application.StartupPath + "\\Settings\\" + this.client_ip + ".ini";
            // Without this file every box stays empty, so Save refuses until both icons are
            // picked.
            if (!File.Exists(inifile)) return;

            // A missing name falls back to lightNN, for example light03 for index 3.
            tbRlyName.Text = IniHelper.INIGetStringValue(inifile, "RLY_NAME", 
                String.Format("relay{0:D02}", this.cur_tag_index), 
                String.Format("light{0:D02}", this.cur_tag_index));
            // Only the exact text touch selects the Touch button, and any other value keeps the
            // Click default set in the designer.
            string mode = IniHelper.INIGetStringValue(inifile, "RLY_MODE", String.Format("relay{0:D02}", this.cur_tag_index), "click");
            if (mode == "touch")
            {
                rbTouch.Checked = true;
            }
            //读取ico图像信息
            tbPathON.Text = IniHelper.INIGetStringValue(inifile, "RLY_ON_IMAGE", 
                String.Format("relay{0:D02}", this.cur_tag_index), Path.Combine(Application.StartupPath, "DefaultICO", "default_relay_on.png"));

            // Missing icon entries fall back to default_relay_on.png and default_relay_off.png in
            // the DefaultICO folder under the startup folder.
            tbPathOFF.Text = IniHelper.INIGetStringValue(inifile, "RLY_OFF_IMAGE", 
                String.Format("relay{0:D02}", this.cur_tag_index), Path.Combine(Application.StartupPath, "DefaultICO", "default_relay_off.png"));

            // An icon file that was moved or deleted leaves its preview empty; its path stays shown.
            if (File.Exists(tbPathON.Text))
                pbRlyOn.Image = Image.FromFile(tbPathON.Text);
            if (File.Exists(tbPathOFF.Text))
                pbRlyOff.Image = Image.FromFile(tbPathOFF.Text);
        }

        /// <summary>
        /// The preview images are disposed here because Image.FromFile keeps each source file
        /// locked while its image lives.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                pbRlyOn.Image?.Dispose();
                pbRlyOff.Image?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both path boxes are read-only, so paths come only from the file dialog or the settings
        /// file.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbRlyOn = new PictureBox();
            this.pbRlyOff = new PictureBox();
            this.btnApply = new Button();
            this.label3 = new Label();
            this.label2 = new Label();
            this.label4 = new Label();
            this.label1 = new Label();
            this.btnPathOFF = new Button();
            this.btnPathON = new Button();
            this.tbPathOFF = new TextBox();
            this.tbPathON = new TextBox();
            this.btnCancel = new Button();
            this.label5 = new Label();
            this.tbRlyName = new TextBox();
            this.rbTouch = new RadioButton();
            this.rbClick = new RadioButton();
            ((ISupportInitialize)(this.pbRlyOn)).BeginInit();
            ((ISupportInitialize)(this.pbRlyOff)).BeginInit();
            this.SuspendLayout();
            // 
            // pbRlyOn
            // 
            this.pbRlyOn.Location = new Point(69, 172);
            this.pbRlyOn.Name = "pbRlyOn";
            this.pbRlyOn.Size = new Size(110, 110);
            this.pbRlyOn.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbRlyOn.TabIndex = 14;
            this.pbRlyOn.TabStop = false;
            // 
            // pbRlyOff
            // 
            this.pbRlyOff.Location = new Point(265, 172);
            this.pbRlyOff.Name = "pbRlyOff";
            this.pbRlyOff.Size = new Size(110, 110);
            this.pbRlyOff.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbRlyOff.TabIndex = 15;
            this.pbRlyOff.TabStop = false;
            // 
            // btnApply
            // 
            this.btnApply.Location = new Point(494, 256);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new Size(99, 45);
            this.btnApply.TabIndex = 13;
            this.btnApply.Text = "Save";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new EventHandler(this.btnApply_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(233, 285);
            this.label3.Name = "label3";
            this.label3.Size = new Size(183, 15);
            this.label3.TabIndex = 9;
            this.label3.Text = "Relay OFF ICO(Preview)";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(13, 129);
            this.label2.Name = "label2";
            this.label2.Size = new Size(111, 15);
            this.label2.TabIndex = 10;
            this.label2.Text = "Relay OFF ICO";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(39, 285);
            this.label4.Name = "label4";
            this.label4.Size = new Size(175, 15);
            this.label4.TabIndex = 11;
            this.label4.Text = "Relay ON ICO(Preview)";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(21, 76);
            this.label1.Name = "label1";
            this.label1.Size = new Size(103, 15);
            this.label1.TabIndex = 12;
            this.label1.Text = "Relay ON ICO";
            // 
            // btnPathOFF
            // 
            this.btnPathOFF.Location = new Point(522, 118);
            this.btnPathOFF.Name = "btnPathOFF";
            this.btnPathOFF.Size = new Size(71, 40);
            this.btnPathOFF.TabIndex = 7;
            this.btnPathOFF.Text = "Path";
            this.btnPathOFF.UseVisualStyleBackColor = true;
            this.btnPathOFF.Click += new EventHandler(this.btnPathOFF_Click);
            // 
            // btnPathON
            // 
            this.btnPathON.Location = new Point(522, 61);
            this.btnPathON.Name = "btnPathON";
            this.btnPathON.Size = new Size(71, 40);
            this.btnPathON.TabIndex = 8;
            this.btnPathON.Text = "Path";
            this.btnPathON.UseVisualStyleBackColor = true;
            this.btnPathON.Click += new EventHandler(this.btnPathON_Click);
            // 
            // tbPathOFF
            // 
            this.tbPathOFF.Location = new Point(131, 125);
            this.tbPathOFF.Name = "tbPathOFF";
            this.tbPathOFF.ReadOnly = true;
            this.tbPathOFF.Size = new Size(373, 25);
            this.tbPathOFF.TabIndex = 5;
            this.tbPathOFF.TextAlign = HorizontalAlignment.Right;
            // 
            // tbPathON
            // 
            this.tbPathON.Location = new Point(131, 70);
            this.tbPathON.Name = "tbPathON";
            this.tbPathON.ReadOnly = true;
            this.tbPathON.Size = new Size(373, 25);
            this.tbPathON.TabIndex = 6;
            this.tbPathON.TextAlign = HorizontalAlignment.Right;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(494, 195);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(99, 45);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(21, 32);
            this.label5.Name = "label5";
            this.label5.Size = new Size(87, 15);
            this.label5.TabIndex = 12;
            this.label5.Text = "Relay Name";
            // 
            // tbRlyName
            // 
            this.tbRlyName.Location = new Point(131, 29);
            this.tbRlyName.Name = "tbRlyName";
            this.tbRlyName.Size = new Size(160, 25);
            this.tbRlyName.TabIndex = 6;
            this.tbRlyName.TextAlign = HorizontalAlignment.Center;
            // 
            // rbTouch
            // 
            this.rbTouch.AutoSize = true;
            this.rbTouch.Location = new Point(414, 29);
            this.rbTouch.Name = "rbTouch";
            this.rbTouch.Size = new Size(68, 19);
            this.rbTouch.TabIndex = 16;
            this.rbTouch.Text = "Touch";
            this.rbTouch.UseVisualStyleBackColor = true;
            this.rbTouch.CheckedChanged += new EventHandler(this.rbTouch_CheckedChanged);
            // 
            // rbClick
            // 
            this.rbClick.AutoSize = true;
            this.rbClick.Checked = true;
            this.rbClick.Location = new Point(330, 29);
            this.rbClick.Name = "rbClick";
            this.rbClick.Size = new Size(68, 19);
            this.rbClick.TabIndex = 16;
            this.rbClick.TabStop = true;
            this.rbClick.Text = "Click";
            this.rbClick.UseVisualStyleBackColor = true;
            // 
            // frmIcoEdit
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(614, 368);
            this.Controls.Add(this.rbClick);
            this.Controls.Add(this.rbTouch);
            this.Controls.Add(this.pbRlyOn);
            this.Controls.Add(this.pbRlyOff);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnPathOFF);
            this.Controls.Add(this.btnPathON);
            this.Controls.Add(this.tbPathOFF);
            this.Controls.Add(this.tbRlyName);
            this.Controls.Add(this.tbPathON);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmIcoEdit";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ICO  EDIT";
            this.Load += new EventHandler(this.frmIcoEdit_Load);
            ((ISupportInitialize)(this.pbRlyOn)).EndInit();
            ((ISupportInitialize)(this.pbRlyOff)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
