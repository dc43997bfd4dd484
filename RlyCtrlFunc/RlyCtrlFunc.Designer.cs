namespace RlyCtrlFunc
{
    partial class RlyCtrlFunc
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (isConnectStatus)
            {
                btnConnect_Click(null, null);
            }
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.grbCtrl = new System.Windows.Forms.GroupBox();
            this.chkTmr = new System.Windows.Forms.CheckBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // grbCtrl
            // 
            this.grbCtrl.Location = new System.Drawing.Point(0, 10);
            this.grbCtrl.Name = "grbCtrl";
            this.grbCtrl.Size = new System.Drawing.Size(944, 348);
            this.grbCtrl.TabIndex = 0;
            this.grbCtrl.TabStop = false;
            this.grbCtrl.Text = "Relays Control";
            // 
            // chkTmr
            // 
            this.chkTmr.AutoSize = true;
            this.chkTmr.Location = new System.Drawing.Point(519, 391);
            this.chkTmr.Name = "chkTmr";
            this.chkTmr.Size = new System.Drawing.Size(117, 19);
            this.chkTmr.TabIndex = 2;
            this.chkTmr.Text = "AutoRefresh";
            this.chkTmr.UseVisualStyleBackColor = true;
            this.chkTmr.Visible = false;
            this.chkTmr.CheckedChanged += new System.EventHandler(this.chkTmr_CheckedChanged);
            // 
            // btnConnect
            // 
            this.btnConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnConnect.Location = new System.Drawing.Point(485, 637);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(473, 70);
            this.btnConnect.TabIndex = 0;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemove.Location = new System.Drawing.Point(10, 637);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(473, 70);
            this.btnRemove.TabIndex = 0;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(213, 372);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 15);
            this.label1.TabIndex = 3;
            this.label1.Text = "label1";
            this.label1.Visible = false;
            // 
            // RlyCtrlFunc
            // 
            this.AutoScroll = true;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.chkTmr);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.grbCtrl);
            this.Name = "RlyCtrlFunc";
            this.Size = new System.Drawing.Size(958, 710);
            this.Load += new System.EventHandler(this.RlyCtrlFunc_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox grbCtrl;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.CheckBox chkTmr;
        private System.Windows.Forms.Label label1;
    }
}
