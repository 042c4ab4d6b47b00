/*
 * Shows a modal support dialog that holds two pages in one page control: a guide page shown first
 * and a feedback page reached from it. SupportCenterHelper creates the form, shows it modally,
 * disposes it and returns the dialog result. The constructor adds both pages. When the guide page
 * raises OnPageChange, the form switches to the feedback page, sets its title by action type and
 * tells the page which variant to show.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Core;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace Syromex.Common.SupportCenter
{
    public class SupportCenterHelper
    {
        public static DialogResult ShowSupportCenter(IWin32Window owner,string email, int pid, string appdataPath, bool isBuy)
        {
            DialogResult result = DialogResult.None;
            // email, pid, appdataPath and isBuy are forwarded to the feedback page; the using
            // block disposes the form once ShowDialog returns.
            using (SupportCenterForm supportCenter = new SupportCenterForm(owner, email, pid, appdataPath,isBuy))
            {
                result = supportCenter.ShowDialog();
            }

            return result;
        }
    }

    public class SupportCenterForm : GHostForm
    {
        private GuidePage guidePage;
        private FeedbackPage feedbackPage;

        public SupportCenterForm()
        {
            
            InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent runs first through this(), because guidePages must exist before the
        /// pages are added to it.
        /// </summary>
        public SupportCenterForm(IWin32Window ower, string email, int pid, string appdataPath,bool isBuy)
            : this()
        {
            guidePage = new GuidePage();
            guidePage.OnPageChange+=new PageChangeEvent(guidePage_OnPageChange);
            guidePages.GControls.Add(guidePage);

            feedbackPage = new FeedbackPage(email, pid, appdataPath,isBuy);
            guidePages.GControls.Add(feedbackPage);
        }

        void guidePage_OnPageChange(object sender, PageChangeEventArgs e)
        {
            // The switch happens for every action; only the title text and the flag passed below
            // depend on it.
            this.guidePages.ActivePage = this.feedbackPage;

            if (e.Action == ActionType.FeedBack)
            {
                this.Text = ML.GetText("INF_FeedbackTitle", "Support - Feedback");
            }
            else
            {
                this.Text = ML.GetText("INF_SuggestionTitle", "Support - Suggestion");
            }

            // Any action other than FeedBack gets the suggestion title and false here.
            feedbackPage.ShowPage(e.Action == ActionType.FeedBack);
        }

        private void SupportCenterForm_Load(object sender, EventArgs e)
        {
            // The guide page is made active on Load, so each showing of the form starts on it.
            guidePages.ActivePage = guidePage;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.guidePages = new DORLAVIO.Ctrls.GPageControl();
            ((System.ComponentModel.ISupportInitialize)(this.guidePages)).BeginInit();
            this.SuspendLayout();
            // 
            // guidePages
            // 
            this.guidePages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.guidePages.Location = new System.Drawing.Point(0, 0);
            this.guidePages.Name = "guidePages";
            this.guidePages.Size = new System.Drawing.Size(720, 448);
            this.guidePages.TabStop = false;
            // 
            // SupportCenterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(247)))), ((int)(((byte)(247)))));
            this.ClientSize = new System.Drawing.Size(720, 448);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.guidePages);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SupportCenterForm";
            this.ShowInTaskbar = false;
            this.SkinName = "SupportCenterForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Support";
            this.Load += new System.EventHandler(this.SupportCenterForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.guidePages)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private GPageControl guidePages;
    }
}
