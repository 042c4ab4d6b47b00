/*
 * Collects an email address and a message, checks them, and hands them to a background worker that
 * may zip the app's log and cache folders and send everything through FeedBackToCBS. btnSend_Click
 * validates the input, records a tracking event, packs an EmailInfo, starts the worker and closes
 * the hosting form without waiting. On the worker thread, backThread_DoWork builds the attachment
 * with DealWithAffixUpLoad, picks a recipient from isFeedback and isBuy, and sends. The completion
 * callback deletes the temporary log folder and marshals to the UI thread. ShowPage sets feedback
 * or suggestion mode, which drives the recipient, the texts and the tracking labels.
 */
using System;
using System.Net.Mail;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using Syromex.CBS.SupportCenter;
using Syromex.DraveBex.Common;
using Syromex.DraveBex.Common.GATracker;

namespace Syromex.Common.SupportCenter
{
    public partial class FeedbackPage : DORLAVIO.Ctrls.GUserControl
    {
        private string logShortFileName;
        private string logZipFilePath; 
        /// <summary>
        /// Shared by every instance: log and database folders are copied here before zipping, and
        /// the whole folder is deleted when a send completes.
        /// </summary>
        private static string tempLogDiretory = Path.Combine(Path.GetTempPath(), "tempLog");

        /// <summary>
        /// Static copy of the zip path, overwritten by InitLogPath each time a page is constructed,
        /// so it holds the most recent instance's path.
        /// </summary>
        public static string LogZipFilePath;

        const int CharLength = 20;
        private string email;
        private string myAppdataPath;
        private int pid;
        private bool isBuy;
        private bool isFeedback;

        private static string supportEmail = "help@service.example";
        private static readonly string suggestionEmail = "ideas@service.example";

        /// <summary>
        /// Passed unchanged to SendMailToCBS with every send.
        /// </summary>
        private FeedBackToCBS.FeedbackState feedbackState;

        /// <summary>
        /// Passed as the worker argument. Being a struct, it is boxed there and unboxed into a
        /// separate copy in backThread_DoWork, which DealWithAffixUpLoad then fills by ref. subject
        /// carries the user's email address, not a title.
        /// </summary>
        private struct EmailInfo
        {
            public string subject;
            public string content;
            public string affixPath;
            public bool sendLog;
            public bool sendDb;
        }

        /// <summary>
        /// Raised on the worker thread before the folders are checked, so handlers can write log
        /// files in time to be copied. Handlers therefore run off the UI thread.
        /// </summary>
        public static event EventHandler DoLogFilesGenerate;
        /// <summary>
        /// The email given here only prefills txtEmail in the Load handler; the Email property
        /// reads the text box instead.
        /// </summary>
        public FeedbackPage(string email, int pid, string myAppdataPath, bool isBuy)
        {
            InitializeComponent();
            this.email = email;
            this.pid = pid;
            this.myAppdataPath = myAppdataPath;
            this.isBuy = isBuy;
            InitLogPath();
        }

        /// <summary>
        /// The zip name is the executable name followed by the local time as text in the current
        /// culture's format, with ':' and '/' replaced by '_'. Other characters, such as spaces,
        /// are kept. The file lives directly in the system temp folder.
        /// </summary>
        private void InitLogPath()
        {
            var appFileName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            var currentTime = DateTime.Now.ToString().Replace(':', '_').Replace('/', '_');
            logShortFileName = appFileName + currentTime + ".rar";
            logZipFilePath = Path.Combine(Path.GetTempPath(), logShortFileName);
            LogZipFilePath = logZipFilePath;
        }

        public static string TempLogDiretory
        {
            get { return tempLogDiretory; }
        }

        public FeedBackToCBS.FeedbackState FeedbackState
        {
            get { return feedbackState; }
            // Acts only on a change. Switching to ProductError ticks the log checkbox; switching
            // to any other state leaves it as it is.
            set
            {
                if (value != feedbackState)
                {
                    feedbackState = value;
                    if (feedbackState == FeedBackToCBS.FeedbackState.ProductError)
                    {
                        chkLogSend.Checked = true;
                    }
                }
            }
        }



        /// <summary>
        /// Must be called before sending, because isFeedback also chooses the recipient and
        /// tracking labels. Hiding the checkboxes does not change their Checked values, which
        /// btnSend_Click still copies into EmailInfo.
        /// </summary>
        internal void ShowPage(bool isFeedback)
        {
            this.isFeedback = isFeedback;
            chkDbSend.Visible = isFeedback;
            chkLogSend.Visible = isFeedback;

            if (isFeedback)
            {
                txtContent.PlaceHolderText = DORLAVIO.Localization.ML.GetText("INF_FeedbackPlaceHolderText");
                lbContentTip.Text = DORLAVIO.Localization.ML.GetText("INF_FeedBackDescription","We propose to submit the log file and describe the problems in detail, We will deal with your problem as soon as possible.");
            }
            else
            {
                txtContent.PlaceHolderText = DORLAVIO.Localization.ML.GetText("INF_SuggestionPlaceHolderText");
                lbContentTip.Text = DORLAVIO.Localization.ML.GetText("INF_SuggestionDescription", "Thank you for contacting us!");
            }
        }

        public string Email
        {
            get { return txtEmail.Text; }
        }

        /// <summary>
        /// Checks run in order and each failure returns early: empty email, email pattern, empty
        /// content, then content length.
        /// </summary>
        private void btnSend_Click(object sender, EventArgs e)
        {
            if (txtEmail.Text.Trim().Length == 0)
            {
                txtEmail.Focus();
                lbEmailTip.Visible = true;
                return;
            }
            if (txtEmail.Text.Trim().Length > 0 && !Regex.IsMatch(txtEmail.Text, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*"))  
            {
                lbEmailTip.Visible = true;
                txtEmail.Focus();
                txtEmail.SelectAll();
                txtEmail.BackColor = Color.FromArgb(255, 182, 193);
                return;
            }
            else
            {
                lbEmailTip.Visible = false;
            }

            if (txtContent.Text.Trim().Length == 0)
            {
                lbContentEmptyTip.Visible = true;
                lbContentEmptyTip.Focus();
                return;
            }
            // Trimmed content of 1 to 9 characters closes the form without sending. For example,
            // "thanks" (6 characters) closes it.
            if (txtContent.Text.Trim().Length < 10)
            {
                Close();
                return;
            }

            CollectClickSendData();

            // The worker is not stored. Close runs right after RunWorkerAsync, so sending carries
            // on after the form has closed.
            BackgroundWorker workThread = new BackgroundWorker();
            workThread.DoWork += new DoWorkEventHandler(backThread_DoWork);

            EmailInfo sendEmailInfo = new EmailInfo();
            string strDeviceName = string.Empty;
            string strSystemVersion = string.Empty;

            sendEmailInfo.subject = txtEmail.Text.Trim();
            sendEmailInfo.sendLog = chkLogSend.Checked;
            sendEmailInfo.sendDb = chkDbSend.Checked;

            // Device name and system version stay empty. For "hello world" the content is
            // "Content: hello world; Phone Model: ; Phone Systems: ".
            sendEmailInfo.content = string.Format("Content: {0}; Phone Model: {1}; Phone Systems: {2}", txtContent.Text.Trim(), strDeviceName, strSystemVersion);

            workThread.RunWorkerAsync(sendEmailInfo);

            Close();

        }

        /// <summary>
        /// Any tracking error is swallowed, so it cannot stop the send that follows.
        /// </summary>
        private void CollectClickSendData()
        {
            try
            {
                var category = string.Empty;
                var action = string.Empty;

                if (isFeedback)
                {
                    category = "Support_FeedbackProcess";
                    action = "ClickFeedback";
                }
                else
                {
                    category = "Support_SuggestProcess";
                    action = "ClickSuggest";
                }

                GATracker.Instance.TrackEvent("Support_Info", category, action);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Closes the form that hosts this control; does nothing when the control is not on a form.
        /// </summary>
        private void Close()
        {
            Form myForm = FindForm();
            if (myForm != null)
            {
                myForm.Close();
            }
        }

        /// <summary>
        /// Runs on the worker thread. All four source folders sit under myAppdataPath. Copies run
        /// only when the chosen log folder or database folder exists. affixPath becomes the zip
        /// path when the zip file exists afterwards, and an empty string when it does not. If no
        /// copy happens, or an exception is traced, it keeps its incoming value, which is null for
        /// a fresh EmailInfo.
        /// </summary>
        private void DealWithAffixUpLoad(ref EmailInfo emailInfo)
        {
            string logDirecotry = Path.Combine(myAppdataPath ,@"log");
            string dbDirecotry = Path.Combine(myAppdataPath, @"DBCache\FeedBack");
            string resourceDirecotry = Path.Combine(myAppdataPath, @"DBCache\Resource");
            string logFeedBackDirecotry = Path.Combine(myAppdataPath,@"logs");

            if (DoLogFilesGenerate != null)
            {
                DoLogFilesGenerate(this, EventArgs.Empty);
            }

            // When DBCache\FeedBack exists it replaces DBCache\Resource as the database source.
            if (Directory.Exists(dbDirecotry))
            {
                resourceDirecotry = dbDirecotry;
            }

            // If neither chosen folder exists, affixPath is left as it came in, which is null for a new
            // EmailInfo.
            if ((emailInfo.sendLog && Directory.Exists(logDirecotry)) || (emailInfo.sendDb && Directory.Exists(resourceDirecotry)))
            {
                try
                {
                    if (emailInfo.sendDb)
                    {
                        IDirectoryInfoHelper.Copy(resourceDirecotry, Path.Combine(tempLogDiretory, "DBCache"), true);
                    }
                    if (emailInfo.sendLog)
                    {
                        IDirectoryInfoHelper.Copy(logDirecotry, Path.Combine(tempLogDiretory, "log"), true);
                        IDirectoryInfoHelper.Copy(logFeedBackDirecotry, Path.Combine(tempLogDiretory, "logs"), true);
                    }

                    // The whole temp folder is zipped, not just the subfolders copied in this
                    // call.
                    ZipHelper.ZipDirectory(tempLogDiretory, logZipFilePath);
                    if (File.Exists(logZipFilePath))
                    {
                        emailInfo.affixPath = logZipFilePath;
                    }
                    else
                    {
                        emailInfo.affixPath = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[FeedBackForm] - DealWithAffixUpLoad FeedBack copy File Error Expetion: " + ex.Message);

                }
            }
        }

        /// <summary>
        /// A new FeedBackToCBS is created and subscribed for each send. Recipient choice: feedback
        /// from a buyer goes to supportEmail, feedback from a non-buyer goes to the fixed feedback
        /// address, and a suggestion goes to suggestionEmail.
        /// </summary>
        private void backThread_DoWork(object sender, DoWorkEventArgs e)
        {
            FeedBackToCBS feedBack = new FeedBackToCBS();
            feedBack.SendEmailComplete += new FeedBackToCBS.SendEmailHandler(feedBack_SendEmailComplete);
            if (e.Argument is EmailInfo)
            {
                EmailInfo sendEmailInfo = (EmailInfo)e.Argument;
                DealWithAffixUpLoad(ref sendEmailInfo);

                string reciverEmail = string.Empty;
                if (isFeedback)
                {
                    if (isBuy)
                    {
                        reciverEmail = supportEmail;
                    }
                    else
                    {
                        reciverEmail = "feedback@service.example";
                    }
                }
                else
                {
                    reciverEmail = suggestionEmail; 
                }

                feedBack.SendMailToCBS(sendEmailInfo.subject, reciverEmail, pid, sendEmailInfo.content, sendEmailInfo.affixPath, feedbackState);
            }
        }

        /// <summary>
        /// Returns at once when the temp folder does not exist, for instance when no attachment was
        /// built. In that case no page switch and no success tracking happen. Exceptions, including
        /// any from Invoke after the form has closed, are caught and traced here.
        /// </summary>
        void feedBack_SendEmailComplete(bool success)
        {
            try
            {
                if (!Directory.Exists(tempLogDiretory))
                {
                    return;
                }

                // Only the temp folder is removed; the zip file in the system temp folder stays.
                Directory.Delete(tempLogDiretory,true);

                bool isExist = File.Exists(logZipFilePath);
                if (success)
                {
                    ToSucceedPage(null, null);

                    CollectSuccessData();
                }
                else
                {
                    ToErrorPage(null, null);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[FeedBackForm] - feedBack_SendEmailComplete Expetion: " + ex.Message);
            }
        }

        /// <summary>
        /// Same category split as CollectClickSendData, but with success actions; errors are
        /// swallowed.
        /// </summary>
        private void CollectSuccessData()
        {
            try
            {
                var category = string.Empty;
                var action = string.Empty;

                if (isFeedback)
                {
                    category = "Support_FeedbackProcess";
                    action = "FeedbackSuccess";
                }
                else
                {
                    category = "Support_SuggestProcess";
                    action = "SubmitSucess";
                }

                GATracker.Instance.TrackEvent("Support_Info", category, action);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// When called from another thread, it re-runs itself on the UI thread through a blocking
        /// Invoke. On the UI thread it returns with no further work.
        /// </summary>
        private void ToSucceedPage(object sender, EventArgs args)
        {
            if (this.InvokeRequired)
            {
                EventHandler del = new EventHandler(ToSucceedPage);
                this.Invoke(del);
                return;
            }
        }

        /// <summary>
        /// Same thread hop as ToSucceedPage, used for a failed send.
        /// </summary>
        private void ToErrorPage(object sender, EventArgs args)
        {
            if (this.InvokeRequired)
            {
                EventHandler del = new EventHandler(ToErrorPage);
                this.Invoke(del);
                return;
            }
        }

        #region 表单事件调用
        /// <summary>
        /// With a prefilled address, focus moves straight to the comment box.
        /// </summary>
        private void FeedBackForm_Load(object sender, EventArgs e)
        {
            txtEmail.Text = email;
            if (txtEmail.Text != "")
            {
                txtContent.Focus();
            }
        }

        /// <summary>
        /// Clears the pink tint set by a failed submit. The tip shows only while the box is empty.
        /// </summary>
        private void txtEmail_TextChanged(object sender, EventArgs e)
        {
            txtEmail.BackColor = Color.White;
            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                lbEmailTip.Visible = true;
                return;
            }

            lbEmailTip.Visible = false;
        }

        private void txtContent_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Uses the same unanchored pattern as btnSend_Click, but only toggles the tip without
        /// blocking input.
        /// </summary>
        private void txtContent_MouseDown(object sender, MouseEventArgs e)
        {
            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                lbEmailTip.Visible = true;
                return;
            }
            if (!Regex.IsMatch(txtEmail.Text, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*"))
            {
                lbEmailTip.Visible = true;
                return;
            }

            lbEmailTip.Visible = false;
        }

        /// <summary>
        /// Unlike txtEmail_TextChanged, an empty box hides the tip here; only non-empty text that
        /// fails the pattern shows it.
        /// </summary>
        private void txtEmail_MouseLeave(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtEmail.Text) && !Regex.IsMatch(txtEmail.Text, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*"))
            {
                lbEmailTip.Visible = true;
                return;
            }
            lbEmailTip.Visible = false;
        }
        #endregion
    }
}
