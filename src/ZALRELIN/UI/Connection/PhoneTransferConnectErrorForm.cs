/*
 * Shows a troubleshooting dialog after a phone transfer connection fails, listing recovery steps
 * chosen by platform and linking to a driver download page. The static ShowDialog creates the
 * form, shows it modally over the owner and disposes of it when it closes. The constructor stores
 * the platform, and the Load handler reads it to replace the designer's step list with localized
 * text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Connection
{
    /// <summary>
    /// 手机互拷贝出错窗口
    /// </summary>
    internal class PhoneTransferConnectErrorForm : DORLAVIO.Ctrls.GHostForm
    {
        #region Field

        private MobilePlatformID platform;

        #endregion

        #region constructor

        /// <summary>
        /// The owner is cast to IWin32Window, so it must also implement that interface, or the cast
        /// throws InvalidCastException.
        /// </summary>
        public static DialogResult ShowDialog(DORLAVIO.Ctrls.IGControlContainer owner, MobilePlatformID platform)
        {
            using (PhoneTransferConnectErrorForm form = new PhoneTransferConnectErrorForm(platform))
            {
                return form.ShowDialog((IWin32Window)owner);
            }
        }

        public PhoneTransferConnectErrorForm(MobilePlatformID platform)
        {
            InitializeComponent();
            this.platform = platform;
        }

        #endregion

        #region Overrid

        private void PhoneTransferConnectErrorForm_Load(object sender, EventArgs e)
        {
            // Fallback text used when a localized string is missing; all three platform keys share
            // it.
            string commonSetp = "1. Retry \r\n2. Download Driver \r\n3. Try another USB \r\n4. Connect us";
            switch (platform)
            {
                case MobilePlatformID.Android:
                    this.lbSetp.Text = ML.GetText("INF_PhoneTransfer_ConnectErrorHint_Android", commonSetp);
                    break;
                case MobilePlatformID.iOS:
                    this.lbSetp.Text = ML.GetText("INF_PhoneTransfer_ConnectErrorHint_iOS", commonSetp);
                    break;
                case MobilePlatformID.WP:
                    this.lbSetp.Text = ML.GetText("INF_PhoneTransfer_ConnectErrorHint_Symbain", commonSetp);
                    break;
                // Any other platform keeps the step list set in the designer.
                default:
                    break;
            }
        }

        private void lkDownloadDriver_LinkClicked(object sender, DORLAVIO.Ctrls.GLinkLabelLinkClickedEventArgs e)
        {
            // A customized page address takes priority. Only when it is null or empty is an
            // address built from the product id and the short application version.
            string driverPageUrl = Syromex.CBS.CustomizeClient.StringInfo("DownloadDriverPage");
            if (string.IsNullOrEmpty(driverPageUrl))
            {
                driverPageUrl = string.Format("http://cbs.vendor.example/go.php?pid={0}&m=c6&vid={1}",
                                              ZalrelinConfig.AppConfig.System.ProductId,
                                              CommonUtil.GetShortVersion());
            }
            CommonUtil.OpenUrl(driverPageUrl, false);
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// btnOK carries DialogResult.Cancel and is both the accept and the cancel button, so
        /// Enter, Escape and a click all close the dialog with Cancel.
        /// </summary>
        private DORLAVIO.Ctrls.GButton btnOK;
        private DORLAVIO.Ctrls.GImage imgIcon;
        private DORLAVIO.Ctrls.GLabel lblMessage;
        private DORLAVIO.Ctrls.GLabel lbSetp;
        private DORLAVIO.Ctrls.GLinkLabel lkDownloadDriver;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnOK = new DORLAVIO.Ctrls.GButton();
            this.imgIcon = new DORLAVIO.Ctrls.GImage();
            this.lblMessage = new DORLAVIO.Ctrls.GLabel();
            this.lbSetp = new DORLAVIO.Ctrls.GLabel();
            this.lkDownloadDriver = new DORLAVIO.Ctrls.GLinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.imgIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.AutoSize = true;
            this.btnOK.BackgroundSkin = "BlueButton";
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOK.Location = new System.Drawing.Point(312, 146);
            this.btnOK.MinimumSize = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 32);
            this.btnOK.Text = "OK";
            // 
            // imgIcon
            // 
            this.imgIcon.Location = new System.Drawing.Point(12, 12);
            this.imgIcon.Name = "imgIcon";
            this.imgIcon.Size = new System.Drawing.Size(60, 60);
            this.imgIcon.SkinName = "WarningIcon";
            this.imgIcon.TabIndex = 3;
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMessage.Location = new System.Drawing.Point(78, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(334, 39);
            this.lblMessage.TabIndex = 4;
            this.lblMessage.Text = "Oop! Someting goes wroing when connecting\r\nPlease try the following step:";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbSetp
            // 
            this.lbSetp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lbSetp.Location = new System.Drawing.Point(78, 56);
            this.lbSetp.Name = "lbSetp";
            this.lbSetp.Size = new System.Drawing.Size(334, 66);
            this.lbSetp.TabIndex = 5;
            this.lbSetp.Text = "1. Retry\r\n2. Download Driver\r\n3. Try another USB\r\n4. Connect us";
            this.lbSetp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lkDownloadDriver
            // 
            this.lkDownloadDriver.AutoSize = true;
            this.lkDownloadDriver.LinkColor = System.Drawing.Color.FromArgb(45, 121, 184);
            this.lkDownloadDriver.Location = new System.Drawing.Point(12, 160);
            this.lkDownloadDriver.Name = "lkDownloadDriver";
            this.lkDownloadDriver.Size = new System.Drawing.Size(147, 13);
            this.lkDownloadDriver.TabStop = true;
            this.lkDownloadDriver.Text = "Click Here to download driver";
            this.lkDownloadDriver.LinkClicked += new DORLAVIO.Ctrls.GLinkLabelLinkClickedEventHandler(this.lkDownloadDriver_LinkClicked);
            // 
            // PhoneTransferConnectErrorForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(426, 190);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.btnOK);
            this.GControls.Add(this.imgIcon);
            this.GControls.Add(this.lblMessage);
            this.GControls.Add(this.lbSetp);
            this.GControls.Add(this.lkDownloadDriver);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PhoneTransferConnectErrorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Trouble Shooting";
            this.Load += new System.EventHandler(this.PhoneTransferConnectErrorForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.imgIcon)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
