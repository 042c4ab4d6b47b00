using System;
using DORLAVIO.Ctrls;
using DORLAVIO.Core;

namespace Syromex.DraveBex.USBDebugGuide
{
    internal partial class GuideShowControl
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
            this.pnlCenter = new DORLAVIO.Ctrls.GPanel();
            this.pnlLeft = new DORLAVIO.Ctrls.GPanel();
            this.btnLeft = new DORLAVIO.Ctrls.GButton();
            this.pnlRight = new DORLAVIO.Ctrls.GPanel();
            this.btnRight = new DORLAVIO.Ctrls.GButton();
            this.pnlTabContent = new DORLAVIO.Ctrls.GPanel();
            this.imgLogo = new DORLAVIO.Ctrls.GImage();
            this.lkCommonSettings = new DORLAVIO.Ctrls.GLinkLabel();
            this.pnlLeft.SuspendLayout();
            this.pnlRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlCenter
            // 
            this.pnlCenter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlCenter.Location = new System.Drawing.Point(60, 67);
            this.pnlCenter.Name = "pnlCenter";
            this.pnlCenter.Size = new System.Drawing.Size(930, 373);
            // 
            // pnlLeft
            // 
            this.pnlLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.pnlLeft.BackgroundSkin = "UDShadowImage";
            this.pnlLeft.GControls.Add(this.btnLeft);
            this.pnlLeft.Location = new System.Drawing.Point(0, 67);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(160, 373);
            // 
            // btnLeft
            // 
            this.btnLeft.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btnLeft.BackgroundSkin = "UDPrevButton";
            this.btnLeft.Location = new System.Drawing.Point(0, 156);
            this.btnLeft.Name = "btnLeft";
            this.btnLeft.Size = new System.Drawing.Size(60, 60);
            this.btnLeft.Click += new System.EventHandler(this.btnLeft_Click);
            // 
            // pnlRight
            // 
            this.pnlRight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlRight.BackgroundSkin = "UDShadowImage(1)";
            this.pnlRight.GControls.Add(this.btnRight);
            this.pnlRight.Location = new System.Drawing.Point(890, 67);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(160, 373);
            // 
            // btnRight
            // 
            this.btnRight.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btnRight.BackgroundSkin = "UDNextButton";
            this.btnRight.Location = new System.Drawing.Point(100, 156);
            this.btnRight.Name = "btnRight";
            this.btnRight.Size = new System.Drawing.Size(60, 60);
            this.btnRight.Click += new System.EventHandler(this.btnRight_Click);
            // 
            // pnlTabContent
            // 
            this.pnlTabContent.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.pnlTabContent.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.pnlTabContent.Location = new System.Drawing.Point(60, 0);
            this.pnlTabContent.Name = "pnlTabContent";
            this.pnlTabContent.Size = new System.Drawing.Size(930, 40);
            // 
            // imgLogo
            // 
            this.imgLogo.Location = new System.Drawing.Point(60, 0);
            this.imgLogo.Name = "imgLogo";
            this.imgLogo.Size = new System.Drawing.Size(120, 40);
            this.imgLogo.SkinName = "SonyBrandImg";
            // 
            // lkCommonSettings
            // 
            this.lkCommonSettings.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(162)))), ((int)(((byte)(234)))));
            this.lkCommonSettings.Font = new System.Drawing.Font("Tahoma", 8F);
            this.lkCommonSettings.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(74)))), ((int)(((byte)(74)))));
            this.lkCommonSettings.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(162)))), ((int)(((byte)(234)))));
            this.lkCommonSettings.Location = new System.Drawing.Point(765, 2);
            this.lkCommonSettings.Name = "lkCommonSettings";
            this.lkCommonSettings.Size = new System.Drawing.Size(225, 35);
            this.lkCommonSettings.TabStop = true;
            this.lkCommonSettings.Text = "View General Settings";
            this.lkCommonSettings.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lkCommonSettings.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(162)))), ((int)(((byte)(234)))));
            this.lkCommonSettings.LinkClicked += new GLinkLabelLinkClickedEventHandler(this.lkCommonSettings_LinkClicked);
            // 
            // GuideShowControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.GControls.Add(this.pnlTabContent);
            this.GControls.Add(this.pnlCenter);
            this.GControls.Add(this.pnlLeft);
            this.GControls.Add(this.pnlRight);
            this.GControls.Add(this.imgLogo);
            this.GControls.Add(this.lkCommonSettings);
            this.Name = "GuideShowControl";
            this.Size = new System.Drawing.Size(1050, GuideShowControl.MinHeight);
            this.pnlLeft.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imgLogo)).EndInit();
            this.ResumeLayout(false);
        }

        private GPanel pnlCenter;
        private GPanel pnlLeft;
        private GButton btnLeft;
        private GPanel pnlRight;
        private GButton btnRight;
        private GPanel pnlTabContent;
        private GImage imgLogo;
        private GLinkLabel lkCommonSettings;

        public event EventHandler ViewGeneralSettingClick;
    }
}
