/*
 * Shows a fixed notice saying the iPhone is locked and must be unlocked first, with a warning
 * icon, an image control and an OK button that closes it with DialogResult.OK. All of its content
 * is set in InitializeComponent. Nothing here loads localized text or reads device state.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Localization;
using DORLAVIO.Ctrls;

namespace ZALRELIN.UI.Connection
{
    internal class iphoneUnlockIntroduceForm : DORLAVIO.Ctrls.GHostForm
    {
        #region Constructors

        public iphoneUnlockIntroduceForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private DORLAVIO.Ctrls.GLabel lbInfo;
        private DORLAVIO.Ctrls.GImage imgInfo;
        private DORLAVIO.Ctrls.GButton btnOK;
        private DORLAVIO.Ctrls.GImage imgHint;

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
            this.lbInfo = new DORLAVIO.Ctrls.GLabel();
            this.btnOK = new DORLAVIO.Ctrls.GButton();
            this.imgInfo = new DORLAVIO.Ctrls.GImage();
            this.imgHint = new DORLAVIO.Ctrls.GImage();
            ((System.ComponentModel.ISupportInitialize)(this.imgInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgHint)).BeginInit();
            this.SuspendLayout();
            // 
            // lbInfo
            // 
            this.lbInfo.AutoSize = true;
            this.lbInfo.Location = new System.Drawing.Point(78, 27);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new System.Drawing.Size(282, 13);
            this.lbInfo.TabIndex = 4;
            this.lbInfo.Text = "MobileGo detect your iphone is locked,please Unlock first.";
            // 
            // btnOK
            // 
            this.btnOK.BackgroundSkin = "BlueButton";
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(323, 149);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 32);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            // 
            // imgInfo
            // 
            this.imgInfo.Location = new System.Drawing.Point(16, 10);
            this.imgInfo.Name = "imgInfo";
            this.imgInfo.Size = new System.Drawing.Size(50, 50);
            this.imgInfo.SkinName = "WarningIcon";
            this.imgInfo.TabIndex = 5;
            // 
            // imgHint
            // 
            this.imgHint.Location = new System.Drawing.Point(81, 56);
            this.imgHint.Name = "imgHint";
            this.imgHint.Size = new System.Drawing.Size(154, 100);
            // 
            // iphoneUnlockIntroduceForm
            // 
            this.AcceptButton = this.btnOK;
            this.AllowTransparency = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(447, 193);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.lbInfo);
            this.GControls.Add(this.imgInfo);
            this.GControls.Add(this.btnOK);
            this.GControls.Add(this.imgHint);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "iphoneUnlockIntroduceForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "iPhone Unlock Introduce";
            ((System.ComponentModel.ISupportInitialize)(this.imgInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgHint)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
