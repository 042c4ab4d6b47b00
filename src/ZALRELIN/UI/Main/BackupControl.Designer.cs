namespace ZALRELIN.UI.Main
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using ZALRELIN.UI.Connection;

    [ToolboxItem(false)]
    internal class BackupControl : BaseConnectControl
    {
        private static readonly ZALRELIN.Device.IMobileDevice defaultBackupDevice;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private DORLAVIO.Ctrls.GImage imgPC;
        private DORLAVIO.Ctrls.GLabel lbPhoneName;

        static BackupControl()
        {
            // 生成一个临时的设备，这样无论外部做出什么操作都不会影响原始的备份设备
            defaultBackupDevice = ZALRELIN.Device.Backup.Archive.BackupFileManager.CreateDevice("TempBackup");
        }

        public BackupControl ()
        {
            InitializeComponent();
            this.PlatformFilter = ZALRELIN.Device.MobilePlatformID.Backup;
            this.Device = defaultBackupDevice;
        }

        protected override void LoadTitles()
        {
            base.LoadTitles();
            this.Title = DORLAVIO.Localization.ML.GetText("INF_BackupTitleInfo", "computer:");
            this.SkinHighlight = false;
        }

        public override string Title
        {
            get { return this.lbPhoneName.Text; }
            set { this.lbPhoneName.Text = value; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.imgPC = new DORLAVIO.Ctrls.GImage();
            this.lbPhoneName = new DORLAVIO.Ctrls.GLabel();
            ((System.ComponentModel.ISupportInitialize)(this.imgPC)).BeginInit();
            this.SuspendLayout();
            // 
            // imgPC
            // 
            this.imgPC.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.imgPC.BackColor = System.Drawing.Color.White;
            this.imgPC.Location = new System.Drawing.Point(30, 193);
            this.imgPC.Name = "imgPC";
            this.imgPC.Size = new System.Drawing.Size(240, 138);
            this.imgPC.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgPC.SkinName = "imgPCConnect";
            this.imgPC.TabIndex = 32;
            // 
            // lbPhoneName
            // 
            this.lbPhoneName.AutoEllipsis = true;
            this.lbPhoneName.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbPhoneName.DockWithMargin = true;
            this.lbPhoneName.Location = new System.Drawing.Point(0, 0);
            this.lbPhoneName.Margin = new System.Windows.Forms.Padding(0, 0, 32, 0);
            this.lbPhoneName.Name = "lbPhoneName";
            this.lbPhoneName.Padding = new System.Windows.Forms.Padding(18, 0, 0, 0);
            this.lbPhoneName.Size = new System.Drawing.Size(268, 42);
            this.lbPhoneName.TabIndex = 33;
            this.lbPhoneName.Text = "Source:";
            this.lbPhoneName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbPhoneName.WordWrap = false;
            // 
            // BackupControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.GControls.Add(this.imgPC);
            this.GControls.Add(this.lbPhoneName);
            this.Name = "BackupControl";
            ((System.ComponentModel.ISupportInitialize)(this.imgPC)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
