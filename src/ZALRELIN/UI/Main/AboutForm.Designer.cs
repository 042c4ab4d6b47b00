namespace ZALRELIN.UI.Main
{
    using System;
    using System.Windows.Forms;
    using DORLAVIO.Ctrls;

    /// <summary>
    /// 显示产品信息的窗口
    /// </summary>
    internal class AboutForm : GHostForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private DORLAVIO.Ctrls.GImage imgLogo;
        private DORLAVIO.Ctrls.GLabel labCopyright;
        private DORLAVIO.Ctrls.GLabel labVersion;
        private DORLAVIO.Ctrls.GLinkLabel linkSupport;
        private DORLAVIO.Ctrls.GLinkLabel linkHomepage;
        private DORLAVIO.Ctrls.GImage imgVI;

        private DORLAVIO.Ctrls.GLabel labSupport;
        private DORLAVIO.Ctrls.GLabel labIntro;
        private GPanel pnlBottom;

        public AboutForm()
        {
            this.InitializeComponent();
        }

        protected override void OnLoadLanguage(System.EventArgs e)
        {
            base.OnLoadLanguage (e);

            string vs = ZALRELIN.Common.CommonUtil.GetShortVersion();
            if (Program.IsTrialVersion())
            {
                this.labVersion.Text = string.Format(DORLAVIO.Localization.ML.GetText("INF_Version", "Version: {0}"), vs);
            }
            else
            {
                this.labVersion.Text = string.Format(DORLAVIO.Localization.ML.GetText("INF_ProVersion", "Pro version: {0}"), vs);
            }

            if (DORLAVIO.Localization.ML.ActiveLanguageId.Equals("JPN"))
            { this.imgLogo.SkinName = "imgAboutLogo(1)"; }
            else
            { this.imgLogo.SkinName = "imgAboutLogo(0)"; }
        }

        private void AboutForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.Equals(Keys.Escape))
            {
                this.Close();
            }
        }

        private void linkSupport_LinkClicked(object sender, DORLAVIO.Ctrls.GLinkLabelLinkClickedEventArgs e)
        {
            string url = Syromex.CBS.CustomizeClient.ProductPage;
            if (string.IsNullOrEmpty(url))
            {
                url = string.Format(
                    "http://go.example/go.php?pid={0}&m=dp&vid={1}",
                    Configuration.ZalrelinConfig.AppConfig.System.ProductId, 
                    ZALRELIN.Common.CommonUtil.GetShortVersion());
            }
            ZALRELIN.Common.CommonUtil.OpenUrl(url, false);
        }

        private void linkHomepage_LinkClicked(object sender, DORLAVIO.Ctrls.GLinkLabelLinkClickedEventArgs e)
        {
            string url = Syromex.CBS.CustomizeClient.HomePage;
            if (string.IsNullOrEmpty(url))
            {
                url = string.Format(
                    "http://go.example/go.php?pid={0}&m=dh&vid={1}",
                    Configuration.ZalrelinConfig.AppConfig.System.ProductId,
                    ZALRELIN.Common.CommonUtil.GetShortVersion());
            }
            ZALRELIN.Common.CommonUtil.OpenUrl(url, false);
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.imgLogo = new DORLAVIO.Ctrls.GImage();
            this.labCopyright = new DORLAVIO.Ctrls.GLabel();
            this.labVersion = new DORLAVIO.Ctrls.GLabel();
            this.linkSupport = new DORLAVIO.Ctrls.GLinkLabel();
            this.linkHomepage = new DORLAVIO.Ctrls.GLinkLabel();
            this.imgVI = new DORLAVIO.Ctrls.GImage();
            this.labSupport = new DORLAVIO.Ctrls.GLabel();
            this.labIntro = new DORLAVIO.Ctrls.GLabel();
            this.pnlBottom = new DORLAVIO.Ctrls.GPanel();
            ((System.ComponentModel.ISupportInitialize)(this.imgLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgVI)).BeginInit();
            this.pnlBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // imgLogo
            // 
            this.imgLogo.AutoSize = true;
            this.imgLogo.Location = new System.Drawing.Point(25, 21);
            this.imgLogo.Name = "imgLogo";
            this.imgLogo.Size = new System.Drawing.Size(314, 63);
            this.imgLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgLogo.SkinName = "imgAboutLogo";
            // 
            // labCopyright
            // 
            this.labCopyright.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.labCopyright.AutoSize = true;
            this.labCopyright.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labCopyright.Location = new System.Drawing.Point(72, 307);
            this.labCopyright.Name = "labCopyright";
            this.labCopyright.Size = new System.Drawing.Size(394, 14);
            this.labCopyright.Text = "Copyright © 2012 Syromex Software Co., Ltd. All rights reserved.";
            this.labCopyright.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labVersion
            // 
            this.labVersion.AutoSize = true;
            this.labVersion.Location = new System.Drawing.Point(89, 90);
            this.labVersion.Name = "labVersion";
            this.labVersion.Size = new System.Drawing.Size(90, 13);
            this.labVersion.Text = "Version: {0} Beta";
            // 
            // linkSupport
            // 
            this.linkSupport.AutoSize = true;
            this.linkSupport.Font = new System.Drawing.Font("Tahoma", 9F);
            this.linkSupport.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(197)))), ((int)(((byte)(221)))));
            this.linkSupport.Location = new System.Drawing.Point(26, 284);
            this.linkSupport.Name = "linkSupport";
            this.linkSupport.Size = new System.Drawing.Size(103, 14);
            this.linkSupport.TabStop = true;
            this.linkSupport.Text = "Product overview";
            this.linkSupport.Visible = false;
            this.linkSupport.LinkClicked += new DORLAVIO.Ctrls.GLinkLabelLinkClickedEventHandler(this.linkSupport_LinkClicked);
            // 
            // linkHomepage
            // 
            this.linkHomepage.AutoSize = true;
            this.linkHomepage.Font = new System.Drawing.Font("Tahoma", 9F);
            this.linkHomepage.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(197)))), ((int)(((byte)(221)))));
            this.linkHomepage.Location = new System.Drawing.Point(26, 268);
            this.linkHomepage.Name = "linkHomepage";
            this.linkHomepage.Size = new System.Drawing.Size(143, 14);
            this.linkHomepage.TabIndex = 1;
            this.linkHomepage.TabStop = true;
            this.linkHomepage.Text = "Syromex HomePage";
            this.linkHomepage.LinkClicked += new DORLAVIO.Ctrls.GLinkLabelLinkClickedEventHandler(this.linkHomepage_LinkClicked);
            // 
            // imgVI
            // 
            this.imgVI.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.imgVI.Location = new System.Drawing.Point(379, 9);
            this.imgVI.Name = "imgVI";
            this.imgVI.Size = new System.Drawing.Size(146, 12);
            this.imgVI.SkinName = "VI";
            // 
            // labSupport
            // 
            this.labSupport.AutoHeight = true;
            this.labSupport.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labSupport.Location = new System.Drawing.Point(26, 236);
            this.labSupport.Name = "labSupport";
            this.labSupport.Size = new System.Drawing.Size(490, 14);
            this.labSupport.Text = "To learn more please visit:";
            // 
            // labIntro
            // 
            this.labIntro.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labIntro.Location = new System.Drawing.Point(26, 114);
            this.labIntro.Name = "labIntro";
            this.labIntro.Size = new System.Drawing.Size(490, 118);
            this.labIntro.TabIndex = 2;
            this.labIntro.Text = resources.GetString("labIntro.Text");
            // 
            // pnlBottom
            // 
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.GControls.Add(this.imgVI);
            this.pnlBottom.Location = new System.Drawing.Point(0, 325);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(538, 31);
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(538, 356);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.imgLogo);
            this.GControls.Add(this.labSupport);
            this.GControls.Add(this.labVersion);
            this.GControls.Add(this.labCopyright);
            this.GControls.Add(this.linkHomepage);
            this.GControls.Add(this.linkSupport);
            this.GControls.Add(this.labIntro);
            this.GControls.Add(this.pnlBottom);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AboutForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.imgLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgVI)).EndInit();
            this.pnlBottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
