namespace ZALRELIN.UI.Main
{
    partial class NavigaterControl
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
            this.components = new System.ComponentModel.Container();
            this.PhoneToPhonePanel = new DORLAVIO.Ctrls.GPanel();
            this.PhoneToPhonePanel2 = new DORLAVIO.Ctrls.GPanel();
            this.lbPhoneToPhone1 = new DORLAVIO.Ctrls.GLabel();
            this.lbPhoneToPhoneIntroduce = new DORLAVIO.Ctrls.GLabel();
            this.btnPhoneToPhone = new DORLAVIO.Ctrls.GButton();
            this.lbPhoneToPhoneOne = new DORLAVIO.Ctrls.GLabel();
            this.imgPhoneToPhoneIcon = new DORLAVIO.Ctrls.GImage();
            this.PhoneToPhoneTimer = new System.Windows.Forms.Timer(this.components);
            this.RestorePanel1 = new DORLAVIO.Ctrls.GPanel();
            this.lbRestore = new DORLAVIO.Ctrls.GLabel();
            this.BackupPanel1 = new DORLAVIO.Ctrls.GPanel();
            this.lbBackup = new DORLAVIO.Ctrls.GLabel();
            this.SEPanel1 = new DORLAVIO.Ctrls.GPanel();
            this.lbSE = new DORLAVIO.Ctrls.GLabel();
            this.lbSelectMode = new DORLAVIO.Ctrls.GLabel();
            this.SEPanel2 = new DORLAVIO.Ctrls.GPanel();
            this.lbSE2 = new DORLAVIO.Ctrls.GLabel();
            this.lbSEIntroduce = new DORLAVIO.Ctrls.GLabel();
            this.btnSE = new DORLAVIO.Ctrls.GButton();
            this.SETimer = new System.Windows.Forms.Timer(this.components);
            this.BackupTimer = new System.Windows.Forms.Timer(this.components);
            this.BackupPanel2 = new DORLAVIO.Ctrls.GPanel();
            this.btnBackup = new DORLAVIO.Ctrls.GButton();
            this.lbBackupIntroduce = new DORLAVIO.Ctrls.GLabel();
            this.lbBackup2 = new DORLAVIO.Ctrls.GLabel();
            this.RestorePanel2 = new DORLAVIO.Ctrls.GPanel();
            this.lbRestore2 = new DORLAVIO.Ctrls.GLabel();
            this.lbRestoreIntroduce = new DORLAVIO.Ctrls.GLabel();
            this.btnRestore = new DORLAVIO.Ctrls.GButton();
            this.RestoreButtonsPanel = new DORLAVIO.Ctrls.GFlowLayoutPanel();
            this.RestoreTimer = new System.Windows.Forms.Timer(this.components);
            this.BackupParentPanel = new DORLAVIO.Ctrls.GPanel();
            this.BackupPanel3 = new DORLAVIO.Ctrls.GPanel();
            this.SEParentPanel = new DORLAVIO.Ctrls.GPanel();
            this.SEPanel3 = new DORLAVIO.Ctrls.GPanel();
            this.RestoreParentPanel = new DORLAVIO.Ctrls.GPanel();
            this.RestorePanel3 = new DORLAVIO.Ctrls.GPanel();
            this.lbTimes = new DORLAVIO.Ctrls.GLinkLabel();
            this.navigateButton1 = new ZALRELIN.UI.Main.NavigateButton();
            this.navigateButton2 = new ZALRELIN.UI.Main.NavigateButton();
            this.navigateButton3 = new ZALRELIN.UI.Main.NavigateButton();
            this.navigateButton5 = new ZALRELIN.UI.Main.NavigateButton();
            this.navigateButton6 = new ZALRELIN.UI.Main.NavigateButton();
            this.navigateButton7 = new ZALRELIN.UI.Main.NavigateButton();
            this.PhoneToPhonePanel.SuspendLayout();
            this.PhoneToPhonePanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgPhoneToPhoneIcon)).BeginInit();
            this.RestorePanel1.SuspendLayout();
            this.BackupPanel1.SuspendLayout();
            this.SEPanel1.SuspendLayout();
            this.SEPanel2.SuspendLayout();
            this.BackupPanel2.SuspendLayout();
            this.RestorePanel2.SuspendLayout();
            this.RestoreButtonsPanel.SuspendLayout();
            this.BackupParentPanel.SuspendLayout();
            this.SEParentPanel.SuspendLayout();
            this.RestoreParentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // PhoneToPhonePanel
            // 
            this.PhoneToPhonePanel.BackgroundSkin = "ImgNewPhoneToPhone1";
            this.PhoneToPhonePanel.GControls.Add(this.PhoneToPhonePanel2);
            this.PhoneToPhonePanel.GControls.Add(this.lbPhoneToPhoneOne);
            this.PhoneToPhonePanel.GControls.Add(this.imgPhoneToPhoneIcon);
            this.PhoneToPhonePanel.Location = new System.Drawing.Point(65, 119);
            this.PhoneToPhonePanel.Name = "PhoneToPhonePanel";
            this.PhoneToPhonePanel.Size = new System.Drawing.Size(392, 392);
            this.PhoneToPhonePanel.Click += new System.EventHandler(this.btnPhoneTrans_Click);
            this.PhoneToPhonePanel.MouseEnter += new System.EventHandler(this.PhoneToPhonePanel_MouseEnter);
            this.PhoneToPhonePanel.MouseLeave += new System.EventHandler(this.PhoneToPhonePanel_MouseLeave);
            // 
            // PhoneToPhonePanel2
            // 
            this.PhoneToPhonePanel2.BackgroundSkin = "ImgNewPhoneToPhone4";
            this.PhoneToPhonePanel2.GControls.Add(this.lbPhoneToPhone1);
            this.PhoneToPhonePanel2.GControls.Add(this.lbPhoneToPhoneIntroduce);
            this.PhoneToPhonePanel2.GControls.Add(this.btnPhoneToPhone);
            this.PhoneToPhonePanel2.Location = new System.Drawing.Point(8, 338);
            this.PhoneToPhonePanel2.Name = "PhoneToPhonePanel2";
            this.PhoneToPhonePanel2.Size = new System.Drawing.Size(376, 112);
            this.PhoneToPhonePanel2.Visible = false;
            this.PhoneToPhonePanel2.Click += new System.EventHandler(this.btnPhoneTrans_Click);
            // 
            // lbPhoneToPhone1
            // 
            this.lbPhoneToPhone1.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbPhoneToPhone1.Location = new System.Drawing.Point(8, 4);
            this.lbPhoneToPhone1.Name = "lbPhoneToPhone1";
            this.lbPhoneToPhone1.Size = new System.Drawing.Size(370, 27);
            this.lbPhoneToPhone1.Text = "Phone To Phone Transfer";
            this.lbPhoneToPhone1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbPhoneToPhone1.Click += new System.EventHandler(this.btnPhoneTrans_Click);
            this.lbPhoneToPhone1.MouseEnter += new System.EventHandler(this.PhoneToPhonePanel_MouseEnter);
            // 
            // lbPhoneToPhoneIntroduce
            // 
            this.lbPhoneToPhoneIntroduce.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbPhoneToPhoneIntroduce.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.lbPhoneToPhoneIntroduce.Location = new System.Drawing.Point(8, 32);
            this.lbPhoneToPhoneIntroduce.Name = "lbPhoneToPhoneIntroduce";
            this.lbPhoneToPhoneIntroduce.Size = new System.Drawing.Size(370, 36);
            this.lbPhoneToPhoneIntroduce.Text = "Transfer data directly from one phone to another by one click";
            this.lbPhoneToPhoneIntroduce.Click += new System.EventHandler(this.btnPhoneTrans_Click);
            // 
            // btnPhoneToPhone
            // 
            this.btnPhoneToPhone.BackgroundSkin = "BtnNewPhoneToPhone";
            this.btnPhoneToPhone.ContentLayout = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPhoneToPhone.ForeColor = System.Drawing.Color.White;
            this.btnPhoneToPhone.GlyphSkin = "BtnNewHome";
            this.btnPhoneToPhone.Location = new System.Drawing.Point(10, 70);
            this.btnPhoneToPhone.Name = "btnPhoneToPhone";
            this.btnPhoneToPhone.Size = new System.Drawing.Size(355, 31);
            this.btnPhoneToPhone.Text = "Start";
            this.btnPhoneToPhone.Click += new System.EventHandler(this.btnPhoneTrans_Click);
            // 
            // lbPhoneToPhoneOne
            // 
            this.lbPhoneToPhoneOne.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(243)))), ((int)(((byte)(254)))));
            this.lbPhoneToPhoneOne.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbPhoneToPhoneOne.Location = new System.Drawing.Point(11, 338);
            this.lbPhoneToPhoneOne.Name = "lbPhoneToPhoneOne";
            this.lbPhoneToPhoneOne.Size = new System.Drawing.Size(370, 40);
            this.lbPhoneToPhoneOne.Text = "Phone To Phone Transfer";
            this.lbPhoneToPhoneOne.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbPhoneToPhoneOne.Click += new System.EventHandler(this.btnPhoneTrans_Click);
            // 
            // imgPhoneToPhoneIcon
            // 
            this.imgPhoneToPhoneIcon.Location = new System.Drawing.Point(117, 100);
            this.imgPhoneToPhoneIcon.Name = "imgPhoneToPhoneIcon";
            this.imgPhoneToPhoneIcon.Size = new System.Drawing.Size(160, 160);
            this.imgPhoneToPhoneIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.imgPhoneToPhoneIcon.SkinName = "ImgPhoneToPhoneIcon";
            this.imgPhoneToPhoneIcon.Click += new System.EventHandler(this.btnPhoneTrans_Click);
            // 
            // PhoneToPhoneTimer
            // 
            this.PhoneToPhoneTimer.Interval = 20;
            this.PhoneToPhoneTimer.Tick += new System.EventHandler(this.PhoneToPhoneTimer_Tick);
            // 
            // RestorePanel1
            // 
            this.RestorePanel1.BackgroundSkin = "ImgNewRestore";
            this.RestorePanel1.GControls.Add(this.lbRestore);
            this.RestorePanel1.Location = new System.Drawing.Point(0, 0);
            this.RestorePanel1.Name = "RestorePanel1";
            this.RestorePanel1.Size = new System.Drawing.Size(392, 196);
            this.RestorePanel1.Click += new System.EventHandler(this.btnRestore_Click);
            this.RestorePanel1.MouseEnter += new System.EventHandler(this.RestorePanel1_MouseEnter);
            // 
            // lbRestore
            // 
            this.lbRestore.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbRestore.Location = new System.Drawing.Point(11, 141);
            this.lbRestore.Name = "lbRestore";
            this.lbRestore.Size = new System.Drawing.Size(371, 45);
            this.lbRestore.Text = "Restore";
            this.lbRestore.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // BackupPanel1
            // 
            this.BackupPanel1.BackgroundSkin = "ImgNewBackup";
            this.BackupPanel1.GControls.Add(this.lbBackup);
            this.BackupPanel1.Location = new System.Drawing.Point(0, 0);
            this.BackupPanel1.Name = "BackupPanel1";
            this.BackupPanel1.Size = new System.Drawing.Size(196, 196);
            this.BackupPanel1.Click += new System.EventHandler(this.btnBackup_Click);
            this.BackupPanel1.MouseEnter += new System.EventHandler(this.BackupPanel1_MouseEnter);
            // 
            // lbBackup
            // 
            this.lbBackup.AutoEllipsis = true;
            this.lbBackup.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbBackup.Location = new System.Drawing.Point(12, 143);
            this.lbBackup.Name = "lbBackup";
            this.lbBackup.Size = new System.Drawing.Size(175, 45);
            this.lbBackup.Text = "Backup";
            this.lbBackup.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbBackup.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // SEPanel1
            // 
            this.SEPanel1.BackgroundSkin = "ImgNewSE";
            this.SEPanel1.GControls.Add(this.lbSE);
            this.SEPanel1.Location = new System.Drawing.Point(0, 0);
            this.SEPanel1.Name = "SEPanel1";
            this.SEPanel1.Size = new System.Drawing.Size(196, 196);
            this.SEPanel1.Click += new System.EventHandler(this.btnSE_Click);
            this.SEPanel1.MouseEnter += new System.EventHandler(this.SEPanel1_MouseEnter);
            // 
            // lbSE
            // 
            this.lbSE.AutoEllipsis = true;
            this.lbSE.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbSE.Location = new System.Drawing.Point(11, 143);
            this.lbSE.Name = "lbSE";
            this.lbSE.Size = new System.Drawing.Size(175, 45);
            this.lbSE.Text = "Erase your phone";
            this.lbSE.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbSE.Click += new System.EventHandler(this.btnSE_Click);
            // 
            // lbSelectMode
            // 
            this.lbSelectMode.AutoSize = true;
            this.lbSelectMode.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lbSelectMode.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(69)))), ((int)(((byte)(69)))));
            this.lbSelectMode.Location = new System.Drawing.Point(66, 56);
            this.lbSelectMode.Name = "lbSelectMode";
            this.lbSelectMode.Size = new System.Drawing.Size(174, 22);
            this.lbSelectMode.TabIndex = 1;
            this.lbSelectMode.Text = "Please select a mode";
            // 
            // SEPanel2
            // 
            this.SEPanel2.GControls.Add(this.lbSE2);
            this.SEPanel2.GControls.Add(this.lbSEIntroduce);
            this.SEPanel2.GControls.Add(this.btnSE);
            this.SEPanel2.Location = new System.Drawing.Point(0, 40);
            this.SEPanel2.Name = "SEPanel2";
            this.SEPanel2.Size = new System.Drawing.Size(196, 196);
            this.SEPanel2.Visible = false;
            this.SEPanel2.Click += new System.EventHandler(this.btnSE_Click);
            this.SEPanel2.MouseLeave += new System.EventHandler(this.SEPanel2_MouseLeave);
            // 
            // lbSE2
            // 
            this.lbSE2.AutoEllipsis = true;
            this.lbSE2.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbSE2.Location = new System.Drawing.Point(18, 14);
            this.lbSE2.Name = "lbSE2";
            this.lbSE2.Size = new System.Drawing.Size(178, 36);
            this.lbSE2.Text = "Erase your old phone";
            this.lbSE2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbSE2.Click += new System.EventHandler(this.btnSE_Click);
            // 
            // lbSEIntroduce
            // 
            this.lbSEIntroduce.AutoEllipsis = true;
            this.lbSEIntroduce.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbSEIntroduce.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.lbSEIntroduce.Location = new System.Drawing.Point(18, 56);
            this.lbSEIntroduce.Name = "lbSEIntroduce";
            this.lbSEIntroduce.Size = new System.Drawing.Size(160, 90);
            this.lbSEIntroduce.Text = "Protect your personal data with our professional data destroyer.";
            this.lbSEIntroduce.Click += new System.EventHandler(this.btnSE_Click);
            // 
            // btnSE
            // 
            this.btnSE.AutoEllipsis = true;
            this.btnSE.BackgroundSkin = "BtnNewPhoneToPhone";
            this.btnSE.ContentLayout = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSE.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnSE.ForeColor = System.Drawing.Color.White;
            this.btnSE.GlyphSkin = "BtnNewHome";
            this.btnSE.Location = new System.Drawing.Point(18, 155);
            this.btnSE.Name = "btnSE";
            this.btnSE.Size = new System.Drawing.Size(160, 23);
            this.btnSE.Text = "Erase";
            this.btnSE.Click += new System.EventHandler(this.btnSE_Click);
            // 
            // SETimer
            // 
            this.SETimer.Interval = 20;
            this.SETimer.Tick += new System.EventHandler(this.SETimer_Tick);
            // 
            // BackupTimer
            // 
            this.BackupTimer.Interval = 20;
            this.BackupTimer.Tick += new System.EventHandler(this.BackupTimer_Tick);
            // 
            // BackupPanel2
            // 
            this.BackupPanel2.GControls.Add(this.btnBackup);
            this.BackupPanel2.GControls.Add(this.lbBackupIntroduce);
            this.BackupPanel2.GControls.Add(this.lbBackup2);
            this.BackupPanel2.Location = new System.Drawing.Point(0, 40);
            this.BackupPanel2.Name = "BackupPanel2";
            this.BackupPanel2.Size = new System.Drawing.Size(196, 196);
            this.BackupPanel2.Visible = false;
            this.BackupPanel2.Click += new System.EventHandler(this.btnBackup_Click);
            this.BackupPanel2.MouseLeave += new System.EventHandler(this.BackupPanel2_MouseLeave);
            // 
            // btnBackup
            // 
            this.btnBackup.AutoEllipsis = true;
            this.btnBackup.BackgroundSkin = "BtnNewPhoneToPhone";
            this.btnBackup.ContentLayout = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnBackup.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnBackup.ForeColor = System.Drawing.Color.White;
            this.btnBackup.GlyphSkin = "BtnNewHome";
            this.btnBackup.Location = new System.Drawing.Point(18, 155);
            this.btnBackup.Name = "btnBackup";
            this.btnBackup.Size = new System.Drawing.Size(160, 23);
            this.btnBackup.TabIndex = 1;
            this.btnBackup.Text = "Bakup";
            this.btnBackup.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // lbBackupIntroduce
            // 
            this.lbBackupIntroduce.AutoEllipsis = true;
            this.lbBackupIntroduce.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbBackupIntroduce.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.lbBackupIntroduce.Location = new System.Drawing.Point(18, 58);
            this.lbBackupIntroduce.Name = "lbBackupIntroduce";
            this.lbBackupIntroduce.Size = new System.Drawing.Size(160, 90);
            this.lbBackupIntroduce.TabIndex = 2;
            this.lbBackupIntroduce.Text = "Transfer data directly from one phone to another by one click.";
            this.lbBackupIntroduce.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // lbBackup2
            // 
            this.lbBackup2.AutoEllipsis = true;
            this.lbBackup2.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbBackup2.Location = new System.Drawing.Point(18, 16);
            this.lbBackup2.Name = "lbBackup2";
            this.lbBackup2.Size = new System.Drawing.Size(160, 36);
            this.lbBackup2.TabIndex = 3;
            this.lbBackup2.Text = "Back up";
            this.lbBackup2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbBackup2.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // RestorePanel2
            // 
            this.RestorePanel2.GControls.Add(this.lbRestore2);
            this.RestorePanel2.GControls.Add(this.lbRestoreIntroduce);
            this.RestorePanel2.GControls.Add(this.btnRestore);
            this.RestorePanel2.GControls.Add(this.RestoreButtonsPanel);
            this.RestorePanel2.Location = new System.Drawing.Point(0, 40);
            this.RestorePanel2.Name = "RestorePanel2";
            this.RestorePanel2.Size = new System.Drawing.Size(392, 196);
            this.RestorePanel2.Visible = false;
            this.RestorePanel2.MouseLeave += new System.EventHandler(this.RestorePanel2_MouseLeave);
            // 
            // lbRestore2
            // 
            this.lbRestore2.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbRestore2.Location = new System.Drawing.Point(17, 16);
            this.lbRestore2.Name = "lbRestore2";
            this.lbRestore2.Size = new System.Drawing.Size(360, 36);
            this.lbRestore2.TabIndex = 1;
            this.lbRestore2.Text = "Restore from backups";
            this.lbRestore2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbRestore2.Click += new System.EventHandler(this.btnRestore_Click);
            // 
            // lbRestoreIntroduce
            // 
            this.lbRestoreIntroduce.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbRestoreIntroduce.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.lbRestoreIntroduce.Location = new System.Drawing.Point(17, 58);
            this.lbRestoreIntroduce.Name = "lbRestoreIntroduce";
            this.lbRestoreIntroduce.Size = new System.Drawing.Size(360, 90);
            this.lbRestoreIntroduce.TabIndex = 2;
            this.lbRestoreIntroduce.Text = "Transfer saved backups to your new phone.\r\nSupported backups created by other mob" +
                "ile managers, like iTunes, BlackBerry, MobileGo, and etc.";
            this.lbRestoreIntroduce.Click += new System.EventHandler(this.btnRestore_Click);
            // 
            // btnRestore
            // 
            this.btnRestore.BackColor = System.Drawing.Color.Transparent;
            this.btnRestore.BackgroundSkin = "BtnNewPhoneToPhone";
            this.btnRestore.ContentLayout = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRestore.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnRestore.ForeColor = System.Drawing.Color.White;
            this.btnRestore.GlyphSkin = "BtnNewHome";
            this.btnRestore.Location = new System.Drawing.Point(18, 155);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.Size = new System.Drawing.Size(355, 23);
            this.btnRestore.TabIndex = 3;
            this.btnRestore.Text = "Restore";
            this.btnRestore.Click += new System.EventHandler(this.btnRestore_Click);
            // 
            // RestoreButtonsPanel
            // 
            this.RestoreButtonsPanel.AutoScrollMinSize = new System.Drawing.Size(0, 180);
            this.RestoreButtonsPanel.GControls.Add(this.navigateButton1);
            this.RestoreButtonsPanel.GControls.Add(this.navigateButton2);
            this.RestoreButtonsPanel.GControls.Add(this.navigateButton3);
            this.RestoreButtonsPanel.GControls.Add(this.navigateButton5);
            this.RestoreButtonsPanel.GControls.Add(this.navigateButton6);
            this.RestoreButtonsPanel.GControls.Add(this.navigateButton7);
            this.RestoreButtonsPanel.Location = new System.Drawing.Point(0, 172);
            this.RestoreButtonsPanel.Name = "RestoreButtonsPanel";
            this.RestoreButtonsPanel.Padding = new System.Windows.Forms.Padding(30, 16, 30, 10);
            this.RestoreButtonsPanel.ScrollBars = DORLAVIO.Ctrls.GScrollBars.None;
            this.RestoreButtonsPanel.Size = new System.Drawing.Size(392, 196);
            this.RestoreButtonsPanel.Visible = false;
            // 
            // RestoreTimer
            // 
            this.RestoreTimer.Interval = 20;
            this.RestoreTimer.Tick += new System.EventHandler(this.RestoreTimer_Tick);
            // 
            // BackupParentPanel
            // 
            this.BackupParentPanel.GControls.Add(this.BackupPanel2);
            this.BackupParentPanel.GControls.Add(this.BackupPanel1);
            this.BackupParentPanel.GControls.Add(this.BackupPanel3);
            this.BackupParentPanel.Location = new System.Drawing.Point(457, 314);
            this.BackupParentPanel.Name = "BackupParentPanel";
            this.BackupParentPanel.Size = new System.Drawing.Size(196, 196);
            this.BackupParentPanel.Click += new System.EventHandler(this.btnBackup_Click);
            this.BackupParentPanel.MouseLeave += new System.EventHandler(this.BackupPanel2_MouseLeave);
            // 
            // BackupPanel3
            // 
            this.BackupPanel3.BackgroundSkin = "ImgMask";
            this.BackupPanel3.Location = new System.Drawing.Point(0, 0);
            this.BackupPanel3.Name = "BackupPanel3";
            this.BackupPanel3.Size = new System.Drawing.Size(196, 196);
            this.BackupPanel3.TabIndex = 1;
            this.BackupPanel3.Visible = false;
            this.BackupPanel3.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // SEParentPanel
            // 
            this.SEParentPanel.GControls.Add(this.SEPanel1);
            this.SEParentPanel.GControls.Add(this.SEPanel2);
            this.SEParentPanel.GControls.Add(this.SEPanel3);
            this.SEParentPanel.Location = new System.Drawing.Point(653, 314);
            this.SEParentPanel.Name = "SEParentPanel";
            this.SEParentPanel.Size = new System.Drawing.Size(196, 196);
            this.SEParentPanel.MouseLeave += new System.EventHandler(this.SEPanel2_MouseLeave);
            // 
            // SEPanel3
            // 
            this.SEPanel3.BackgroundSkin = "ImgMask";
            this.SEPanel3.Location = new System.Drawing.Point(0, 0);
            this.SEPanel3.Name = "SEPanel3";
            this.SEPanel3.Size = new System.Drawing.Size(196, 196);
            this.SEPanel3.Visible = false;
            this.SEPanel3.Click += new System.EventHandler(this.btnSE_Click);
            // 
            // RestoreParentPanel
            // 
            this.RestoreParentPanel.GControls.Add(this.RestorePanel1);
            this.RestoreParentPanel.GControls.Add(this.RestorePanel2);
            this.RestoreParentPanel.GControls.Add(this.RestorePanel3);
            this.RestoreParentPanel.Location = new System.Drawing.Point(457, 119);
            this.RestoreParentPanel.Name = "RestoreParentPanel";
            this.RestoreParentPanel.Size = new System.Drawing.Size(392, 196);
            this.RestoreParentPanel.MouseLeave += new System.EventHandler(this.RestorePanel2_MouseLeave);
            // 
            // RestorePanel3
            // 
            this.RestorePanel3.BackgroundSkin = "ImgRestoreMask";
            this.RestorePanel3.Location = new System.Drawing.Point(0, 0);
            this.RestorePanel3.Name = "RestorePanel3";
            this.RestorePanel3.Size = new System.Drawing.Size(392, 196);
            this.RestorePanel3.Visible = false;
            // 
            // lbTimes
            // 
            this.lbTimes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTimes.AutoSize = true;
            this.lbTimes.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(197)))), ((int)(((byte)(221)))));
            this.lbTimes.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(197)))), ((int)(((byte)(221)))));
            this.lbTimes.Location = new System.Drawing.Point(828, 551);
            this.lbTimes.Name = "lbTimes";
            this.lbTimes.Size = new System.Drawing.Size(83, 13);
            this.lbTimes.TabStop = true;
            this.lbTimes.Text = "可用次数：{0}";
            this.lbTimes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lbTimes.Visible = false;
            // 
            // navigateButton1
            // 
            this.navigateButton1.BackgroundSkin = "";
            this.navigateButton1.BackupType = BackupFileType.SyroMex;
            this.navigateButton1.GlyphSkin = "BtnSyroMexRestore";
            this.navigateButton1.Location = new System.Drawing.Point(30, 16);
            this.navigateButton1.Margin = new System.Windows.Forms.Padding(0, 0, 31, 18);
            this.navigateButton1.Name = "navigateButton1";
            this.navigateButton1.Size = new System.Drawing.Size(90, 72);
            this.navigateButton1.Text = "SyroMex";
            this.navigateButton1.TextGlyphRelation = DORLAVIO.Forms.TextGlyphRelation.GlyphAboveText;
            this.navigateButton1.ToolTip = "SyroMex";
            this.navigateButton1.UseSysBackground = false;
            this.navigateButton1.ClickEvent += new System.EventHandler(this.navigateButton1_ClickEvent);
            // 
            // navigateButton2
            // 
            this.navigateButton2.BackgroundSkin = "";
            this.navigateButton2.BackupType = BackupFileType.iCloud;
            this.navigateButton2.GlyphSkin = "BtniCloudRestore";
            this.navigateButton2.Location = new System.Drawing.Point(151, 16);
            this.navigateButton2.Margin = new System.Windows.Forms.Padding(0, 0, 31, 18);
            this.navigateButton2.Name = "navigateButton2";
            this.navigateButton2.Size = new System.Drawing.Size(90, 72);
            this.navigateButton2.Text = "iCloud";
            this.navigateButton2.TextGlyphRelation = DORLAVIO.Forms.TextGlyphRelation.GlyphAboveText;
            this.navigateButton2.ToolTip = "iCloud";
            this.navigateButton2.UseSysBackground = false;
            this.navigateButton2.ClickEvent += new System.EventHandler(this.navigateButton1_ClickEvent);
            // 
            // navigateButton3
            // 
            this.navigateButton3.BackgroundSkin = "";
            this.navigateButton3.BackupType = BackupFileType.iTunesBackup;
            this.navigateButton3.GlyphSkin = "BtniTunesBackupRestore";
            this.navigateButton3.Location = new System.Drawing.Point(272, 16);
            this.navigateButton3.Margin = new System.Windows.Forms.Padding(0, 0, 31, 18);
            this.navigateButton3.Name = "navigateButton3";
            this.navigateButton3.Size = new System.Drawing.Size(90, 72);
            this.navigateButton3.Text = "iTunesBackup";
            this.navigateButton3.TextGlyphRelation = DORLAVIO.Forms.TextGlyphRelation.GlyphAboveText;
            this.navigateButton3.ToolTip = "iTunesBackup";
            this.navigateButton3.UseSysBackground = false;
            this.navigateButton3.ClickEvent += new System.EventHandler(this.navigateButton1_ClickEvent);
            // 
            // navigateButton5
            // 
            this.navigateButton5.BackgroundSkin = "";
            this.navigateButton5.BackupType = BackupFileType.Kies;
            this.navigateButton5.GlyphSkin = "BtnKiesRestore";
            this.navigateButton5.Location = new System.Drawing.Point(30, 106);
            this.navigateButton5.Margin = new System.Windows.Forms.Padding(0, 0, 31, 18);
            this.navigateButton5.Name = "navigateButton5";
            this.navigateButton5.Size = new System.Drawing.Size(90, 72);
            this.navigateButton5.Text = "Kies";
            this.navigateButton5.TextGlyphRelation = DORLAVIO.Forms.TextGlyphRelation.GlyphAboveText;
            this.navigateButton5.ToolTip = "Kies";
            this.navigateButton5.UseSysBackground = false;
            this.navigateButton5.ClickEvent += new System.EventHandler(this.navigateButton1_ClickEvent);
            // 
            // navigateButton6
            // 
            this.navigateButton6.BackgroundSkin = "";
            this.navigateButton6.BackupType = BackupFileType.BlackBerry;
            this.navigateButton6.GlyphSkin = "BtnBlackBerryRestore";
            this.navigateButton6.Location = new System.Drawing.Point(151, 106);
            this.navigateButton6.Margin = new System.Windows.Forms.Padding(0, 0, 31, 18);
            this.navigateButton6.Name = "navigateButton6";
            this.navigateButton6.Size = new System.Drawing.Size(90, 72);
            this.navigateButton6.Text = "BlackBerry";
            this.navigateButton6.TextGlyphRelation = DORLAVIO.Forms.TextGlyphRelation.GlyphAboveText;
            this.navigateButton6.ToolTip = "BlackBerry";
            this.navigateButton6.UseSysBackground = false;
            this.navigateButton6.ClickEvent += new System.EventHandler(this.navigateButton1_ClickEvent);
            // 
            // navigateButton7
            // 
            this.navigateButton7.BackgroundSkin = "";
            this.navigateButton7.BackupType = BackupFileType.WindowPhone;
            this.navigateButton7.GlyphSkin = "BtnWindowPhoneRestore";
            this.navigateButton7.Location = new System.Drawing.Point(272, 106);
            this.navigateButton7.Margin = new System.Windows.Forms.Padding(0, 0, 31, 18);
            this.navigateButton7.Name = "navigateButton7";
            this.navigateButton7.Size = new System.Drawing.Size(90, 72);
            this.navigateButton7.Text = "WindowPhone";
            this.navigateButton7.TextGlyphRelation = DORLAVIO.Forms.TextGlyphRelation.GlyphAboveText;
            this.navigateButton7.ToolTip = "WindowPhone";
            this.navigateButton7.UseSysBackground = false;
            this.navigateButton7.ClickEvent += new System.EventHandler(this.navigateButton1_ClickEvent);
            // 
            // NavigaterControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.GControls.Add(this.PhoneToPhonePanel);
            this.GControls.Add(this.lbSelectMode);
            this.GControls.Add(this.SEParentPanel);
            this.GControls.Add(this.RestoreParentPanel);
            this.GControls.Add(this.BackupParentPanel);
            this.GControls.Add(this.lbTimes);
            this.Name = "NavigaterControl";
            this.Size = new System.Drawing.Size(916, 570);
            this.PhoneToPhonePanel.ResumeLayout(false);
            this.PhoneToPhonePanel.PerformLayout();
            this.PhoneToPhonePanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imgPhoneToPhoneIcon)).EndInit();
            this.RestorePanel1.ResumeLayout(false);
            this.BackupPanel1.ResumeLayout(false);
            this.SEPanel1.ResumeLayout(false);
            this.SEPanel2.ResumeLayout(false);
            this.BackupPanel2.ResumeLayout(false);
            this.RestorePanel2.ResumeLayout(false);
            this.RestorePanel2.PerformLayout();
            this.RestoreButtonsPanel.ResumeLayout(false);
            this.BackupParentPanel.ResumeLayout(false);
            this.BackupParentPanel.PerformLayout();
            this.SEParentPanel.ResumeLayout(false);
            this.SEParentPanel.PerformLayout();
            this.RestoreParentPanel.ResumeLayout(false);
            this.RestoreParentPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


        private DORLAVIO.Ctrls.GPanel PhoneToPhonePanel;
        private DORLAVIO.Ctrls.GPanel PhoneToPhonePanel2;
        private DORLAVIO.Ctrls.GLabel lbPhoneToPhone1;
        private DORLAVIO.Ctrls.GLabel lbPhoneToPhoneIntroduce;

        private DORLAVIO.Ctrls.GButton btnPhoneToPhone;

        private System.Windows.Forms.Timer PhoneToPhoneTimer;

        private DORLAVIO.Ctrls.GImage imgPhoneToPhoneIcon;
        private DORLAVIO.Ctrls.GLabel lbPhoneToPhoneOne;

        private DORLAVIO.Ctrls.GPanel RestorePanel1;

        private DORLAVIO.Ctrls.GLabel lbRestore;

        private DORLAVIO.Ctrls.GPanel BackupPanel1;

        private DORLAVIO.Ctrls.GLabel lbBackup;

        private DORLAVIO.Ctrls.GPanel SEPanel1;

        private DORLAVIO.Ctrls.GLabel lbSE;
        private DORLAVIO.Ctrls.GLabel lbSelectMode;

        private DORLAVIO.Ctrls.GPanel SEPanel2;

        private DORLAVIO.Ctrls.GLabel lbSE2;
        private DORLAVIO.Ctrls.GLabel lbSEIntroduce;

        private DORLAVIO.Ctrls.GButton btnSE;


        private System.Windows.Forms.Timer SETimer;

        private System.Windows.Forms.Timer BackupTimer;

        private DORLAVIO.Ctrls.GPanel BackupPanel2;

        private DORLAVIO.Ctrls.GButton btnBackup;

        private DORLAVIO.Ctrls.GLabel lbBackupIntroduce;
        private DORLAVIO.Ctrls.GLabel lbBackup2;

        private DORLAVIO.Ctrls.GPanel RestorePanel2;
        private DORLAVIO.Ctrls.GLabel lbRestore2;

        private DORLAVIO.Ctrls.GLabel lbRestoreIntroduce;

        private DORLAVIO.Ctrls.GButton btnRestore;

        private System.Windows.Forms.Timer RestoreTimer;

        private DORLAVIO.Ctrls.GFlowLayoutPanel RestoreButtonsPanel;

        private DORLAVIO.Ctrls.GPanel BackupParentPanel;
        private DORLAVIO.Ctrls.GPanel SEParentPanel;
        private DORLAVIO.Ctrls.GPanel RestoreParentPanel;

        private DORLAVIO.Ctrls.GPanel SEPanel3;
        private DORLAVIO.Ctrls.GPanel RestorePanel3;

        private ZALRELIN.UI.Main.NavigateButton navigateButton1;
        private ZALRELIN.UI.Main.NavigateButton navigateButton2;
        private ZALRELIN.UI.Main.NavigateButton navigateButton3;
        private ZALRELIN.UI.Main.NavigateButton navigateButton5;
        private ZALRELIN.UI.Main.NavigateButton navigateButton6;
        private ZALRELIN.UI.Main.NavigateButton navigateButton7;
        private DORLAVIO.Ctrls.GLinkLabel lbTimes;
        private DORLAVIO.Ctrls.GPanel BackupPanel3;

    }
}
