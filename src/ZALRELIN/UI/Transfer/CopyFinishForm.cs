/*
 * Shows a modal dialog that reports how many items a transfer copied and how many failed. The
 * static ShowDialog builds the form with both counts, shows it and disposes it. The constructor
 * stores the counts, and OnLanguageChanged writes them into the label's format text. The OK button
 * is both the accept and the cancel button, so Enter, Esc and a click all return OK. Only the
 * "view details" link returns Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;
using DORLAVIO.Forms;
using ZALRELIN.UI.MessageBoxes;

namespace ZALRELIN.UI.Transfer
{
    /// <summary>
    /// 复制完成窗体
    /// </summary>
    internal class CopyFinishForm : GHostForm
    {
        /// <summary>
        /// Number of items copied successfully; it fills the {0} slot of the tip label.
        /// </summary>
        private int successCount;
        /// <summary>
        /// Number of items that failed; it fills the {1} slot of the tip label.
        /// </summary>
        private int failedCount;

        private System.ComponentModel.IContainer components = null;
        private GButton btnOk;
        private GPanel gPanel1;
        private GLinkLabel llabViewResult;
        private GLabel labTips;

        /// <summary>
        /// 显示复制完成窗体
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, int successCount, int failedCount)
        {
            // The using block disposes the form once the modal loop returns, and the result is
            // still passed back to the caller.
            using (CopyFinishForm dlg = new CopyFinishForm(successCount, failedCount))
            {
                return dlg.ShowDialog(owner);
            }
        }

        /// <summary>
        /// required by designer
        /// </summary>
        protected CopyFinishForm()
        {
            InitializeComponent();
        }

        public CopyFinishForm(int successCount, int failedCount)
            : this()
        {
            // The counts are assigned after InitializeComponent has run through this(), so they
            // are in place before any later language change formats the label.
            this.successCount = successCount;
            this.failedCount = failedCount;
        }

        /// <summary>
        /// occurs when the language changed
        /// </summary>
        /// <param name="args"></param>
        protected override void OnLanguageChanged(EventArgs args)
        {
            // The label's current text is the template, with {0} as the success count and {1} as
            // the failed count. For example, 3 and 1 give "...Successfully transferred 3 item,
            // failed to transfer 1 item...". Formatting happens before the base handler runs.
            this.labTips.Text = String.Format(this.labTips.Text, successCount, failedCount);
            base.OnLanguageChanged(args);
        }

        private void llabViewResult_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e)
        {
            // Setting Cancel closes the modal dialog and lets the caller tell "go back to see
            // details" apart from the OK result.
            DialogResult = DialogResult.Cancel;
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
            this.btnOk = new GButton();
            this.gPanel1 = new GPanel();
            this.llabViewResult = new GLinkLabel();
            this.labTips = new GLabel();
            this.gPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.ForeColor = Color.FromArgb(0, 184, 225);
            this.btnOk.Location = new Point(298, 110);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(100, 32);
            this.btnOk.TabIndex = 5;
            this.btnOk.Text = "OK";
            // 
            // gPanel1
            // 
            this.gPanel1.GControls.Add(this.llabViewResult);
            this.gPanel1.GControls.Add(this.labTips);
            this.gPanel1.Location = new Point(12, 3);
            this.gPanel1.Name = "gPanel1";
            this.gPanel1.Size = new Size(386, 90);
            // 
            // llabViewResult
            // 
            this.llabViewResult.ActiveLinkColor = Color.FromArgb(0, 184, 225);
            this.llabViewResult.Dock = DockStyle.Bottom;
            this.llabViewResult.LinkColor = Color.FromArgb(0, 184, 225);
            this.llabViewResult.Location = new Point(0, 47);
            this.llabViewResult.Name = "llabViewResult";
            this.llabViewResult.Size = new Size(363, 43);
            this.llabViewResult.TabIndex = 1;
            this.llabViewResult.TabStop = true;
            this.llabViewResult.Text = "返回查看详情";
            this.llabViewResult.LinkClicked += new GLinkLabelLinkClickedEventHandler(this.llabViewResult_LinkClicked);
            // 
            // labTips
            // 
            this.labTips.Dock = DockStyle.Top;
            this.labTips.Location = new Point(0, 0);
            this.labTips.Name = "labTips";
            this.labTips.Size = new Size(363, 41);
            this.labTips.TabIndex = 2;
            this.labTips.Text = "Transfer Completed. Successfully transferred {0} item, failed to transfer {1} item. Go back to see the details.";
            this.labTips.TextAlign = ContentAlignment.BottomLeft;
            // 
            // CopyFinishForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.btnOk;
            this.ClientSize = new Size(410, 154);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.GControls.Add(this.btnOk);
            this.GControls.Add(this.gPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CopyFinishForm";
            this.ShowInTaskbar = false;
            this.SkinName = "BackupRestoreForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Copy Finish";
            this.gPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
