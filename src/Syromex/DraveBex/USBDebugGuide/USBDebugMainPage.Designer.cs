namespace Syromex.DraveBex.USBDebugGuide
{
	partial class USBDebugMainPage
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.wizardControl = new DORLAVIO.Ctrls.GWizardControl();
			this.guidePage = new DORLAVIO.Ctrls.GWizardPage();
			this.pnlGuideBottom = new DORLAVIO.Ctrls.GPanel();
			this.gImage2 = new DORLAVIO.Ctrls.GImage();
			this.lkAndroidRecovery2 = new DORLAVIO.Ctrls.GLinkLabel();
			this.lkConnectFailed2 = new DORLAVIO.Ctrls.GLinkLabel();
			this.btnNext = new DORLAVIO.Ctrls.GButton();
			this.btnPre = new DORLAVIO.Ctrls.GButton();
			this.pnlGuideTop = new DORLAVIO.Ctrls.GPanel();
			this.lbGuideTitle = new DORLAVIO.Ctrls.GLabel();
			this.gImage1 = new DORLAVIO.Ctrls.GImage();
			this.guideShowControl = new GuideShowControl();
			this.brandPage = new DORLAVIO.Ctrls.GWizardPage();
			this.pnlBrandTop = new DORLAVIO.Ctrls.GPanel();
			this.lbBrandTitle = new DORLAVIO.Ctrls.GLabel();
			this.imgLine1 = new DORLAVIO.Ctrls.GImage();
			this.pnlBrandBottom = new DORLAVIO.Ctrls.GPanel();
			this.imgLine2 = new DORLAVIO.Ctrls.GImage();
			this.lkAndroidRecovery1 = new DORLAVIO.Ctrls.GLinkLabel();
			this.lkConnectFailed1 = new DORLAVIO.Ctrls.GLinkLabel();
			this.pnlBrandList = new DORLAVIO.Ctrls.GPanel();
			((System.ComponentModel.ISupportInitialize)(this.wizardControl)).BeginInit();
			this.wizardControl.SuspendLayout();
			this.guidePage.SuspendLayout();
			this.pnlGuideBottom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gImage2)).BeginInit();
			this.pnlGuideTop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gImage1)).BeginInit();
			this.brandPage.SuspendLayout();
			this.pnlBrandTop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imgLine1)).BeginInit();
			this.pnlBrandBottom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imgLine2)).BeginInit();
			this.SuspendLayout();
			// 
			// wizardControl
			// 
			this.wizardControl.ActivePage = this.brandPage;
			this.wizardControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wizardControl.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
			this.wizardControl.Location = new System.Drawing.Point(0, 0);
			this.wizardControl.Name = "wizardControl";
			this.wizardControl.Pages.Add(this.brandPage);
			this.wizardControl.Pages.Add(this.guidePage);
			this.wizardControl.Size = new System.Drawing.Size(1130, 625);
			this.wizardControl.TabStop = true;
			// 
			// guidePage
			// 
			this.guidePage.BackColor = System.Drawing.Color.FromArgb(247, 247, 247);
			this.guidePage.GControls.Add(this.pnlGuideBottom);
			this.guidePage.GControls.Add(this.pnlGuideTop);
			this.guidePage.GControls.Add(this.guideShowControl);
			this.guidePage.Location = new System.Drawing.Point(0, 0);
			this.guidePage.Name = "guidePage";
			this.guidePage.Size = new System.Drawing.Size(1130, 625);
			this.guidePage.TabStop = false;
			// 
			// pnlGuideBottom
			// 
			this.pnlGuideBottom.BackColor = System.Drawing.Color.White;
			this.pnlGuideBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlGuideBottom.GControls.Add(this.gImage2);
			this.pnlGuideBottom.GControls.Add(this.lkAndroidRecovery2);
			this.pnlGuideBottom.GControls.Add(this.lkConnectFailed2);
			this.pnlGuideBottom.GControls.Add(this.btnNext);
			this.pnlGuideBottom.GControls.Add(this.btnPre);
			this.pnlGuideBottom.Location = new System.Drawing.Point(0, 571);
			this.pnlGuideBottom.Name = "pnlGuideBottom";
			this.pnlGuideBottom.Size = new System.Drawing.Size(1130, 54);
			this.pnlGuideBottom.TabIndex = 1;
			// 
			// gImage2
			// 
			this.gImage2.BackColor = System.Drawing.Color.FromArgb(234, 234, 234);
			this.gImage2.Dock = System.Windows.Forms.DockStyle.Top;
			this.gImage2.Location = new System.Drawing.Point(0, 0);
			this.gImage2.Name = "gImage2";
			this.gImage2.Size = new System.Drawing.Size(1130, 1);
			// 
			// lkAndroidRecovery2
			// 
			this.lkAndroidRecovery2.ActiveLinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkAndroidRecovery2.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lkAndroidRecovery2.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lkAndroidRecovery2.LinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkAndroidRecovery2.Location = new System.Drawing.Point(68, 10);
			this.lkAndroidRecovery2.Name = "lkAndroidRecovery2";
			this.lkAndroidRecovery2.Size = new System.Drawing.Size(625, 34);
			this.lkAndroidRecovery2.TabStop = true;
			this.lkAndroidRecovery2.Text = "If connection fails, you can try Restore data from connection failed device, scan it";
			this.lkAndroidRecovery2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lkAndroidRecovery2.VisitedLinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkAndroidRecovery2.LinkClicked += new DORLAVIO.Ctrls.GLinkLabelLinkClickedEventHandler(this.lkAndroidRecovery1_LinkClicked);
			// 
			// lkConnectFailed2
			// 
			this.lkConnectFailed2.ActiveLinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkConnectFailed2.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lkConnectFailed2.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lkConnectFailed2.LinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkConnectFailed2.Location = new System.Drawing.Point(166, 12);
			this.lkConnectFailed2.Name = "lkConnectFailed2";
			this.lkConnectFailed2.Size = new System.Drawing.Size(625, 30);
			this.lkConnectFailed2.TabStop = true;
			this.lkConnectFailed2.Text = "fails to connect?";
			this.lkConnectFailed2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lkConnectFailed2.VisitedLinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkConnectFailed2.LinkClicked += new DORLAVIO.Ctrls.GLinkLabelLinkClickedEventHandler(this.lkConnectFailed1_LinkClicked);
			// 
			// btnNext
			// 
			this.btnNext.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btnNext.AutoSize = true;
			this.btnNext.BackgroundSkin = "UDBottomButton";
			this.btnNext.Location = new System.Drawing.Point(988, 11);
			this.btnNext.MinimumSize = new System.Drawing.Size(120, 32);
			this.btnNext.Name = "btnNext";
			this.btnNext.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.btnNext.Size = new System.Drawing.Size(122, 32);
			this.btnNext.Text = "Opened? Next...";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnPre
			// 
			this.btnPre.BackgroundSkin = "UDBackButton";
			this.btnPre.Location = new System.Drawing.Point(20, 11);
			this.btnPre.Name = "btnPre";
			this.btnPre.Size = new System.Drawing.Size(32, 32);
			this.btnPre.Click += new System.EventHandler(this.btnPre_Click);
			// 
			// pnlGuideTop
			// 
			this.pnlGuideTop.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.pnlGuideTop.GControls.Add(this.lbGuideTitle);
			this.pnlGuideTop.GControls.Add(this.gImage1);
			this.pnlGuideTop.Location = new System.Drawing.Point(100, 0);
			this.pnlGuideTop.Name = "pnlGuideTop";
			this.pnlGuideTop.Size = new System.Drawing.Size(930, 50);
			this.pnlGuideTop.TabIndex = 2;
			// 
			// lbGuideTitle
			// 
			this.lbGuideTitle.Font = new System.Drawing.Font("Tahoma", 10.5F);
			this.lbGuideTitle.Location = new System.Drawing.Point(0, 5);
			this.lbGuideTitle.Name = "lbGuideTitle";
			this.lbGuideTitle.Size = new System.Drawing.Size(700, 40);
			this.lbGuideTitle.Text = "Please follow the steps to enable USB debugging to continue.";
			this.lbGuideTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// gImage1
			// 
			this.gImage1.BackColor = System.Drawing.Color.FromArgb(222, 222, 222);
			this.gImage1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.gImage1.Location = new System.Drawing.Point(0, 49);
			this.gImage1.Name = "gImage1";
			this.gImage1.Size = new System.Drawing.Size(930, 1);
			// 
			// guideShowControl
			// 
			this.guideShowControl.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.guideShowControl.Location = new System.Drawing.Point(40, 70);
			this.guideShowControl.Name = "guideShowControl";
			this.guideShowControl.Size = new System.Drawing.Size(1050, 495);
			this.guideShowControl.TabStop = true;
			this.guideShowControl.ViewGeneralSettingClick += new System.EventHandler(this.guideShowControl_ViewGeneralSettingClick);
			// 
			// brandPage
			// 
			this.brandPage.BackColor = System.Drawing.Color.FromArgb(247, 247, 247);
			this.brandPage.GControls.Add(this.pnlBrandTop);
			this.brandPage.GControls.Add(this.pnlBrandBottom);
			this.brandPage.GControls.Add(this.pnlBrandList);
			this.brandPage.Location = new System.Drawing.Point(0, 0);
			this.brandPage.Name = "brandPage";
			this.brandPage.Size = new System.Drawing.Size(1130, 625);
			this.brandPage.TabStop = false;
			// 
			// pnlBrandTop
			// 
			this.pnlBrandTop.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.pnlBrandTop.GControls.Add(this.lbBrandTitle);
			this.pnlBrandTop.GControls.Add(this.imgLine1);
			this.pnlBrandTop.Location = new System.Drawing.Point(100, 0);
			this.pnlBrandTop.Name = "pnlBrandTop";
			this.pnlBrandTop.Size = new System.Drawing.Size(930, 50);
			// 
			// lbBrandTitle
			// 
			this.lbBrandTitle.Font = new System.Drawing.Font("Tahoma", 10.5F);
			this.lbBrandTitle.Location = new System.Drawing.Point(0, 5);
			this.lbBrandTitle.Name = "lbBrandTitle";
			this.lbBrandTitle.Size = new System.Drawing.Size(700, 40);
			this.lbBrandTitle.Text = "请根据手机品牌点击查看引导，手机品牌不存在，点击More按钮。";
			this.lbBrandTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// imgLine1
			// 
			this.imgLine1.BackColor = System.Drawing.Color.FromArgb(222, 222, 222);
			this.imgLine1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.imgLine1.Location = new System.Drawing.Point(0, 49);
			this.imgLine1.Name = "imgLine1";
			this.imgLine1.Size = new System.Drawing.Size(930, 1);
			// 
			// pnlBrandBottom
			// 
			this.pnlBrandBottom.BackColor = System.Drawing.Color.White;
			this.pnlBrandBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBrandBottom.GControls.Add(this.imgLine2);
			this.pnlBrandBottom.GControls.Add(this.lkAndroidRecovery1);
			this.pnlBrandBottom.GControls.Add(this.lkConnectFailed1);
			this.pnlBrandBottom.Location = new System.Drawing.Point(0, 571);
			this.pnlBrandBottom.Name = "pnlBrandBottom";
			this.pnlBrandBottom.Size = new System.Drawing.Size(1130, 54);
			// 
			// imgLine2
			// 
			this.imgLine2.BackColor = System.Drawing.Color.FromArgb(234, 234, 234);
			this.imgLine2.Dock = System.Windows.Forms.DockStyle.Top;
			this.imgLine2.Location = new System.Drawing.Point(0, 0);
			this.imgLine2.Name = "imgLine2";
			this.imgLine2.Size = new System.Drawing.Size(1130, 1);
			// 
			// lkAndroidRecovery1
			// 
			this.lkAndroidRecovery1.ActiveLinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkAndroidRecovery1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lkAndroidRecovery1.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lkAndroidRecovery1.LinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkAndroidRecovery1.Location = new System.Drawing.Point(175, 10);
			this.lkAndroidRecovery1.Name = "lkAndroidRecovery1";
			this.lkAndroidRecovery1.Size = new System.Drawing.Size(625, 34);
			this.lkAndroidRecovery1.TabStop = true;
			this.lkAndroidRecovery1.Text = "If connection fails, you can try Restore data from connection failed device, scan it";
			this.lkAndroidRecovery1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lkAndroidRecovery1.VisitedLinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkAndroidRecovery1.LinkClicked += new DORLAVIO.Ctrls.GLinkLabelLinkClickedEventHandler(this.lkAndroidRecovery1_LinkClicked);
			// 
			// lkConnectFailed1
			// 
			this.lkConnectFailed1.ActiveLinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkConnectFailed1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lkConnectFailed1.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lkConnectFailed1.LinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkConnectFailed1.Location = new System.Drawing.Point(100, 12);
			this.lkConnectFailed1.Name = "lkConnectFailed1";
			this.lkConnectFailed1.Size = new System.Drawing.Size(625, 30);
			this.lkConnectFailed1.TabStop = true;
			this.lkConnectFailed1.Text = "fails to connect?";
			this.lkConnectFailed1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lkConnectFailed1.VisitedLinkColor = System.Drawing.Color.FromArgb(13, 162, 234);
			this.lkConnectFailed1.LinkClicked += new DORLAVIO.Ctrls.GLinkLabelLinkClickedEventHandler(this.lkConnectFailed1_LinkClicked);
			// 
			// pnlBrandList
			// 
			this.pnlBrandList.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.pnlBrandList.Location = new System.Drawing.Point(100, 100);
			this.pnlBrandList.Name = "pnlBrandList";
			this.pnlBrandList.Size = new System.Drawing.Size(930, 410);
			// 
			// USBDebugMainPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.GControls.Add(this.wizardControl);
			this.Name = "USBDebugMainPage";
			this.Size = new System.Drawing.Size(1130, 625);
			((System.ComponentModel.ISupportInitialize)(this.wizardControl)).EndInit();
			this.wizardControl.ResumeLayout(false);
			this.guidePage.ResumeLayout(false);
			this.pnlGuideBottom.ResumeLayout(false);
			this.pnlGuideBottom.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gImage2)).EndInit();
			this.pnlGuideTop.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gImage1)).EndInit();
			this.brandPage.ResumeLayout(false);
			this.pnlBrandTop.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.imgLine1)).EndInit();
			this.pnlBrandBottom.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.imgLine2)).EndInit();
			this.ResumeLayout(false);
		}

		private DORLAVIO.Ctrls.GWizardControl wizardControl;
		private DORLAVIO.Ctrls.GWizardPage brandPage;
		private DORLAVIO.Ctrls.GWizardPage guidePage;
		private DORLAVIO.Ctrls.GPanel pnlBrandTop;
		private DORLAVIO.Ctrls.GLabel lbBrandTitle;
		private DORLAVIO.Ctrls.GImage imgLine1;
		private DORLAVIO.Ctrls.GPanel pnlBrandBottom;
		private DORLAVIO.Ctrls.GImage imgLine2;
		private DORLAVIO.Ctrls.GPanel pnlBrandList;
		private DORLAVIO.Ctrls.GLinkLabel lkConnectFailed1;
		private DORLAVIO.Ctrls.GPanel pnlGuideBottom;
		private DORLAVIO.Ctrls.GImage gImage2;
		private DORLAVIO.Ctrls.GLinkLabel lkConnectFailed2;
		private DORLAVIO.Ctrls.GPanel pnlGuideTop;
		private DORLAVIO.Ctrls.GLabel lbGuideTitle;
		private DORLAVIO.Ctrls.GImage gImage1;
		private GuideShowControl guideShowControl;
		private DORLAVIO.Ctrls.GButton btnNext;
		private DORLAVIO.Ctrls.GLinkLabel lkAndroidRecovery2;
		private DORLAVIO.Ctrls.GButton btnPre;
		private DORLAVIO.Ctrls.GLinkLabel lkAndroidRecovery1;
	}
}
