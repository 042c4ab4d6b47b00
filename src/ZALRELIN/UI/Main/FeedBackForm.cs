/*
 * A feedback dialog built on a four-page wizard: edit, sending, success and error. Submit
 * validates the email and description, builds an Email with optional log attachments, and starts
 * an asynchronous send. The wizard then shows the sending page. The completion callback is
 * marshalled back to the UI thread, which switches to the success or error page. Retry re-enters
 * the same submit handler, so every attempt is validated and rebuilt from the current text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using ZALRELIN.UI.Main;
using ZALRELIN.Common;

using DORLAVIO.Ctrls;
using DORLAVIO.Localization;
using ZALRELIN.Configuration;

namespace ZALRELIN.UI.Main
{
    class FeedBackForm : GHostForm
    {
        private System.ComponentModel.IContainer components;
        private GButton btnSend;
        private GLabel labEmail;
        private GLabel labContent;
        private GEdit txtEmail;
        private GTextBox txtContent;
        private GLabel labAsk1;
        private GWizardControl sendWizard;
        private GWizardPage editPage;
        private GWizardPage sendingPage;
        private GWizardPage succeedPage;
        private GWizardPage errorPage;
        private GButton btnOK;
        private GLabel labSucceed;
        private GLabel labMessageSend;
        private GImage imgWait;
        private GButton btnExit;
        private GButton btnRetry;
        private GLabel labFail;
        private GCheckBox chkLogSend;
        private GLabel lblFeedBackInfo;
        private GLabel labAsk2;
        private GLabel labErrorText;

        public FeedBackForm()
        {
            this.InitializeComponent();
            // The designer leaves errorPage active, so the constructor must reset the wizard to
            // the edit page.
            sendWizard.ActivePage = editPage;
            // Pre-fills the address from the logged-on member; the user can still change it.
            this.txtEmail.Text = Syromex.AppFramework.Foundation.WAF.LogonMember.Email;
        }

        public string Email
        {
            get { return this.txtEmail.Text; }
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            string strEmail = this.txtEmail.Text.Trim();

            // Whitespace-only input counts as empty because the text was trimmed first.
            if (string.IsNullOrEmpty(strEmail))
            {
                this.txtEmail.Focus();
                labAsk1.Visible = true;
                return;
            }

            if (!string.IsNullOrEmpty(strEmail) && !System.Text.RegularExpressions.Regex.IsMatch(strEmail, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*"))
            {
                this.labAsk1.Visible = true;
                this.txtEmail.Focus();
                this.txtEmail.SelectAll();
                // The pink highlight stays until txtEmail_TextChanged resets it to white on the
                // next edit.
                this.txtEmail.BackColor = Color.FromArgb(255, 182, 193);
                return;
            }

            this.labAsk1.Visible = false;

            string strContent = this.txtContent.Text.Trim();

            if (string.IsNullOrEmpty(strContent))
            {
                labAsk2.Visible = true;
                labAsk2.Focus();
                return;
            }

            this.labAsk2.Hide();

            // Short descriptions close the dialog with OK without sending anything; "hi there" (8
            // characters) ends here, while 10 or more characters go on to send.
            if (strContent.Length < 10)
            {
                this.DialogResult = DialogResult.OK;
                return;
            }

            Email email = new Email();

            email.From = "feedback@mailer.example";
            email.To.Add(@"support@vendor.example");
            email.Subject = String.Format("{0} (Mac) Feedback", Application.ProductName);
            email.Body = String.Format("Email:{0}\\nDescription:{1}\\n\\nSystem Version:{2}\\nProduct Version:{3}", strEmail, strContent, Environment.OSVersion.VersionString, Application.ProductVersion);

            if (this.chkLogSend.Checked)
            {
                // The main log file is always attached when the box is checked; any files in the
                // app-data Logs folder are added on top of it.
                email.Attachments.Add(FileProvider.FromFile(Program.LogFileName));
                DirectoryInfoProvider logsInfo = new DirectoryInfoProvider(System.IO.Path.Combine(BaseConfig.MyAppDataPath, "Logs"));

                if (logsInfo.Exists)
                {
                    foreach (IFileInfo file in IDirectoryInfoHelper.GetFiles(logsInfo))
                    {
                        email.Attachments.Add((IFileProvider)file);
                    }
                }
            }

            // SendMail returns before the send completes, and OnSendCompleted reports the result
            // later, so the sending page is shown right after the call.
            Syromex.CBS.CBSSupportHelper.SendMail(email, SendMailOptions.SendLog, new SyncCompletedHandler(this.OnSendCompleted), null);
            sendWizard.ActivePage = sendingPage;
        }

        private void OnSendCompleted(object sender, SyncCompletedEventArgs e)
        {
            // The completion callback may run off the UI thread, so the page switch is re-posted
            // to the form's thread.
            this.SafeBeginInvoke(new SyncCompletedHandler(this.SafeSendCompleted), sender, e);
        }

        private void SafeSendCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                sendWizard.ActivePage = succeedPage;
            }
            else
            {
                // The error label starts hidden and is shown only once a failure supplies its
                // text.
                labErrorText.Text = e.ErrorText;
                labErrorText.Show();
                sendWizard.ActivePage = errorPage;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Shared by the OK and Exit buttons; setting DialogResult closes a modally shown form.
            this.DialogResult = DialogResult.OK;
        }

        private void FeedBackForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so Escape reaches this handler even while a child control has
            // focus.
            if (e.KeyCode == Keys.Escape)
                this.Close();
        }

        private void txtEmail_TextChanged(object sender, EventArgs e)
        {
            txtEmail.BackColor = System.Drawing.Color.White;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Retry is wired to btnSend_Click and Exit to btnOK_Click, so the error page reuses those
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSend = new GButton();
            this.labEmail = new GLabel();
            this.labContent = new GLabel();
            this.txtEmail = new GEdit();
            this.txtContent = new GTextBox();
            this.labAsk1 = new GLabel();
            this.sendWizard = new GWizardControl();
            this.editPage = new GWizardPage();
            this.chkLogSend = new GCheckBox();
            this.lblFeedBackInfo = new GLabel();
            this.labAsk2 = new GLabel();
            this.sendingPage = new GWizardPage();
            this.labMessageSend = new GLabel();
            this.imgWait = new GImage();
            this.succeedPage = new GWizardPage();
            this.btnOK = new GButton();
            this.labSucceed = new GLabel();
            this.errorPage = new GWizardPage();
            this.btnExit = new GButton();
            this.btnRetry = new GButton();
            this.labFail = new GLabel();
            this.labErrorText = new GLabel();
            ((System.ComponentModel.ISupportInitialize)(this.sendWizard)).BeginInit();
            this.sendWizard.SuspendLayout();
            this.editPage.SuspendLayout();
            this.sendingPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgWait)).BeginInit();
            this.succeedPage.SuspendLayout();
            this.errorPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSend
            // 
            this.btnSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSend.Location = new Point(451, 330);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new Size(100, 32);
            this.btnSend.TabIndex = 3;
            this.btnSend.Text = "Submit";
            this.btnSend.Click += new EventHandler(this.btnSend_Click);
            // 
            // labEmail
            // 
            this.labEmail.AutoSize = true;
            this.labEmail.Location = new Point(15, 57);
            this.labEmail.Name = "labEmail";
            this.labEmail.Size = new Size(35, 13);
            this.labEmail.Text = "Email:";
            // 
            // labContent
            // 
            this.labContent.AutoSize = true;
            this.labContent.Location = new Point(15, 109);
            this.labContent.Name = "labContent";
            this.labContent.Size = new Size(64, 13);
            this.labContent.Text = "Description:";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new Point(17, 77);
            this.txtEmail.MaxLength = 100;
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.PlaceHolderText = "Please enter your email address, we will contact you via email.";
            this.txtEmail.Size = new Size(530, 24);
            this.txtEmail.TabStop = true;
            this.txtEmail.TextChanged += new EventHandler(this.txtEmail_TextChanged);
            // 
            // txtContent
            // 
            this.txtContent.AcceptsReturn = true;
            this.txtContent.AutoSize = false;
            this.txtContent.Location = new Point(17, 128);
            this.txtContent.Multiline = true;
            this.txtContent.Name = "txtContent";
            this.txtContent.PlaceHolderText = "Type your questions and suggestions here";
            this.txtContent.ScrollBars = RichTextBoxScrollBars.Both;
            this.txtContent.Size = new Size(530, 181);
            this.txtContent.TabIndex = 1;
            this.txtContent.TabStop = true;
            // 
            // labAsk1
            // 
            this.labAsk1.AutoSize = true;
            this.labAsk1.ForeColor = Color.Red;
            this.labAsk1.Location = new Point(548, 78);
            this.labAsk1.Name = "labAsk1";
            this.labAsk1.Size = new Size(13, 13);
            this.labAsk1.Text = "*";
            // 
            // sendWizard
            // 
            this.sendWizard.ActivePage = this.errorPage;
            this.sendWizard.Dock = DockStyle.Fill;
            this.sendWizard.Location = new Point(0, 0);
            this.sendWizard.Name = "sendWizard";
            this.sendWizard.Pages.Add(this.editPage);
            this.sendWizard.Pages.Add(this.sendingPage);
            this.sendWizard.Pages.Add(this.succeedPage);
            this.sendWizard.Pages.Add(this.errorPage);
            this.sendWizard.Size = new Size(563, 374);
            this.sendWizard.TabStop = true;
            // 
            // editPage
            // 
            this.editPage.GControls.Add(this.labContent);
            this.editPage.GControls.Add(this.txtContent);
            this.editPage.GControls.Add(this.btnSend);
            this.editPage.GControls.Add(this.labEmail);
            this.editPage.GControls.Add(this.labAsk1);
            this.editPage.GControls.Add(this.txtEmail);
            this.editPage.GControls.Add(this.chkLogSend);
            this.editPage.GControls.Add(this.lblFeedBackInfo);
            this.editPage.GControls.Add(this.labAsk2);
            this.editPage.Location = new Point(0, 0);
            this.editPage.Name = "editPage";
            this.editPage.Size = new Size(563, 374);
            this.editPage.TabStop = false;
            // 
            // chkLogSend
            // 
            this.chkLogSend.AutoSize = true;
            this.chkLogSend.Location = new Point(17, 315);
            this.chkLogSend.Name = "chkLogSend";
            this.chkLogSend.Size = new Size(299, 17);
            this.chkLogSend.TabIndex = 2;
            this.chkLogSend.TabStop = true;
            this.chkLogSend.Text = "Send the log file to help us better analyze your question ";
            // 
            // lblFeedBackInfo
            // 
            this.lblFeedBackInfo.Location = new Point(14, 18);
            this.lblFeedBackInfo.Name = "lblFeedBackInfo";
            this.lblFeedBackInfo.Size = new Size(535, 38);
            this.lblFeedBackInfo.Text = "Give us your comment about the program, or contact us for technical support.  ";
            // 
            // labAsk2
            // 
            this.labAsk2.AutoSize = true;
            this.labAsk2.ForeColor = Color.Red;
            this.labAsk2.Location = new Point(547, 131);
            this.labAsk2.Name = "labAsk2";
            this.labAsk2.Size = new Size(13, 13);
            this.labAsk2.Text = "*";
            // 
            // sendingPage
            // 
            this.sendingPage.GControls.Add(this.labMessageSend);
            this.sendingPage.GControls.Add(this.imgWait);
            this.sendingPage.Location = new Point(0, 0);
            this.sendingPage.Name = "sendingPage";
            this.sendingPage.Size = new Size(563, 374);
            this.sendingPage.TabStop = false;
            // 
            // labMessageSend
            // 
            this.labMessageSend.Anchor = AnchorStyles.Top;
            this.labMessageSend.AutoSize = true;
            this.labMessageSend.Location = new Point(230, 104);
            this.labMessageSend.Name = "labMessageSend";
            this.labMessageSend.Size = new Size(102, 13);
            this.labMessageSend.Text = "Message Sending...";
            this.labMessageSend.TextAlign = ContentAlignment.TopCenter;
            // 
            // imgWait
            // 
            this.imgWait.Anchor = AnchorStyles.None;
            this.imgWait.Location = new Point(242, 144);
            this.imgWait.Name = "imgWait";
            this.imgWait.Size = new Size(78, 78);
            this.imgWait.SizeMode = PictureBoxSizeMode.AutoSize;
            this.imgWait.SkinName = "WaitImage(3)";
            // 
            // succeedPage
            // 
            this.succeedPage.GControls.Add(this.btnOK);
            this.succeedPage.GControls.Add(this.labSucceed);
            this.succeedPage.Location = new Point(0, 0);
            this.succeedPage.Name = "succeedPage";
            this.succeedPage.Size = new Size(563, 374);
            this.succeedPage.TabStop = false;
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(239, 317);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(100, 32);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // labSucceed
            // 
            this.labSucceed.Anchor = AnchorStyles.Top;
            this.labSucceed.AutoSize = true;
            this.labSucceed.Location = new Point(174, 104);
            this.labSucceed.Name = "labSucceed";
            this.labSucceed.Size = new Size(215, 13);
            this.labSucceed.Text = "Sending Succeed! Thanks for your support!";
            this.labSucceed.TextAlign = ContentAlignment.TopCenter;
            // 
            // errorPage
            // 
            this.errorPage.GControls.Add(this.btnExit);
            this.errorPage.GControls.Add(this.btnRetry);
            this.errorPage.GControls.Add(this.labFail);
            this.errorPage.GControls.Add(this.labErrorText);
            this.errorPage.Location = new Point(0, 0);
            this.errorPage.Name = "errorPage";
            this.errorPage.Size = new Size(563, 374);
            this.errorPage.TabStop = false;
            // 
            // btnExit
            // 
            this.btnExit.Location = new Point(284, 317);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new Size(100, 32);
            this.btnExit.TabIndex = 1;
            this.btnExit.Text = "Exit";
            this.btnExit.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnRetry
            // 
            this.btnRetry.Location = new Point(203, 317);
            this.btnRetry.Name = "btnRetry";
            this.btnRetry.Size = new Size(100, 32);
            this.btnRetry.Text = "Retry";
            this.btnRetry.Click += new EventHandler(this.btnSend_Click);
            // 
            // labFail
            // 
            this.labFail.Anchor = AnchorStyles.Top;
            this.labFail.AutoSize = true;
            this.labFail.ForeColor = Color.Red;
            this.labFail.Location = new Point(241, 104);
            this.labFail.Name = "labFail";
            this.labFail.Size = new Size(80, 13);
            this.labFail.Text = "Sending Failed!";
            this.labFail.TextAlign = ContentAlignment.TopCenter;
            // 
            // labErrorText
            // 
            this.labErrorText.Anchor = AnchorStyles.Top;
            this.labErrorText.AutoSize = true;
            this.labErrorText.ForeColor = Color.Red;
            this.labErrorText.Location = new Point(255, 142);
            this.labErrorText.Name = "labErrorText";
            this.labErrorText.Size = new Size(53, 13);
            this.labErrorText.TabIndex = 2;
            this.labErrorText.Text = "ErrorText";
            this.labErrorText.TextAlign = ContentAlignment.TopCenter;
            this.labErrorText.Visible = false;
            // 
            // FeedBackForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(563, 374);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.GControls.Add(this.sendWizard);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FeedBackForm";
            this.ShowInTaskbar = false;
            this.SkinName = "SkinForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Feedback";
            this.KeyDown += new KeyEventHandler(this.FeedBackForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.sendWizard)).EndInit();
            this.sendWizard.ResumeLayout(false);
            this.editPage.ResumeLayout(false);
            this.editPage.PerformLayout();
            this.sendingPage.ResumeLayout(false);
            this.sendingPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgWait)).EndInit();
            this.succeedPage.ResumeLayout(false);
            this.succeedPage.PerformLayout();
            this.errorPage.ResumeLayout(false);
            this.errorPage.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
