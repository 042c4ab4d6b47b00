/*
 * Shows a fixed-size confirmation dialog warning that the listed kinds of content on a named phone
 * will be cleared before copying. The constructor stores the phone name and content names, and
 * OnLoadLanguage merges them into the localized template shown in lblMessage. OK and Cancel, also
 * bound to Enter and Escape, close the dialog with DialogResult.OK or DialogResult.Cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Transfer
{
    internal class CheckClearDataForm : GHostForm
    {
        private string phoneDisplayName;
        private ICollection<string> contentNames;
        public CheckClearDataForm(string phoneDisplayName, ICollection<string> contentNames)
        {
            InitializeComponent();

            this.phoneDisplayName = phoneDisplayName;
            this.contentNames = contentNames;
        }

        protected override void OnLoadLanguage(EventArgs e)
        {
            base.OnLoadLanguage(e);

            // {0} takes the joined content names and {1} the phone name. For names "contacts" and
            // "SMS messages" and phone "Phone A", the label reads "...all the contacts, SMS
            // messages on “Phone A” will be cleared...".
            string message = ML.GetText("INF_PhoneTransfer_CheckClearData", "By checking this option, all the {0} on “{1}” will be cleared before copy.");
            string contents = String.Join(", ", contentNames);
            lblMessage.Text = string.Format(message, contents, phoneDisplayName);

        }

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
            this.imgIcon = new DORLAVIO.Ctrls.GImage();
            this.lblMessage = new DORLAVIO.Ctrls.GLabel();
            this.btnOK = new DORLAVIO.Ctrls.GButton();
            this.btnCancel = new DORLAVIO.Ctrls.GButton();
            ((System.ComponentModel.ISupportInitialize)(this.imgIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // imgIcon
            // 
            this.imgIcon.Location = new System.Drawing.Point(13, 13);
            this.imgIcon.Name = "imgIcon";
            this.imgIcon.Size = new System.Drawing.Size(60, 60);
            this.imgIcon.SkinName = "WarningIcon";
            this.imgIcon.TabIndex = 6;
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMessage.Location = new System.Drawing.Point(80, 14);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(390, 102);
            this.lblMessage.TabIndex = 7;
            this.lblMessage.Text = "By checking this option, all the contacts, SMS messages on “Kim’s iPhone” will be cleared before copy.";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.AutoSize = true;
            this.btnOK.BackgroundSkin = "BlueButton";
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(264, 129);
            this.btnOK.MinimumSize = new System.Drawing.Size(100, 32);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 32);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(370, 129);
            this.btnCancel.MinimumSize = new System.Drawing.Size(100, 32);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 32);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            // 
            // CheckClearDataForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(482, 173);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.imgIcon);
            this.GControls.Add(this.lblMessage);
            this.GControls.Add(this.btnOK);
            this.GControls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckClearDataForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Check Clear Data";
            ((System.ComponentModel.ISupportInitialize)(this.imgIcon)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components = null;
        private DORLAVIO.Ctrls.GImage imgIcon;
        private DORLAVIO.Ctrls.GLabel lblMessage;
        private DORLAVIO.Ctrls.GButton btnOK;
        private DORLAVIO.Ctrls.GButton btnCancel;
    }
}
