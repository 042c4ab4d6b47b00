/*
 * Shows a web page in an embedded browser inside a fixed-size modal dialog, choosing the page
 * address from customization keys by recommendation type. The static ShowDialog builds the form,
 * shows it against the owner and disposes it afterwards, and the type constructor starts
 * navigation before the dialog appears.
 */
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Forms;
using Syromex.CBS;

namespace ZALRELIN.UI.Transfer
{
    /// <summary>
    /// 推荐购买窗体
    /// </summary>
    internal class RecommendBuyForm : GHostForm
    {
        private System.ComponentModel.IContainer components = null;
        private GWebBrowser wbBackup;

        public RecommendBuyForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to the parameterless constructor runs InitializeComponent first, so wbBackup
        /// exists before Navigate is called.
        /// </summary>
        public RecommendBuyForm(RecommendType type)
            : this()
        {
            // This is the fallback URL if the type matches none of the cases below.
            string url = "http://www.vendor.example";

            switch (type)
            {
                case RecommendType.Android:
                    // The URLs come from customization keys. The key strings must stay exactly as
                    // written, spelling included.
                    url = CustomizeClient.StringInfo("MobileGoRecommendURL");
                    break;

                case RecommendType.iOS:
                    url = CustomizeClient.StringInfo("TunesGoRecommendURL");
                    break;

                case RecommendType.MGEF:
                    url = CustomizeClient.StringInfo("MobileGoSafeErasercommendURL");
                    break;
            }

            this.wbBackup.Navigate(url);
        }

        public static DialogResult ShowDialog(IWin32Window owner, RecommendType type)
        {
            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // releases it and its browser.
            using (RecommendBuyForm dlg = new RecommendBuyForm(type))
            {
                return dlg.ShowDialog(owner);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The base call comes first, so KeyDown handlers see the key before DialogResult is
            // set.
            base.OnKeyDown(e);

            // 处理Esc键,关闭窗体
            if (e.KeyCode == Keys.Escape)
            {
                // Escape closes the page with Yes, not Cancel. KeyPreview is set, so the form sees
                // the key even while the browser has focus.
                this.DialogResult = DialogResult.Yes;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is created only when needed, so it can still be null here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The browser fills the whole 750 by 440 client area with its context menu and scroll bars
        /// off. It is added through GControls, and layout stays suspended until every property is
        /// set.
        /// </summary>
        private void InitializeComponent()
        {
            this.wbBackup = new GWebBrowser();
            this.SuspendLayout();
            // 
            // wbBackup
            // 
            this.wbBackup.Dock = DockStyle.Fill;
            this.wbBackup.IsWebBrowserContextMenuEnabled = false;
            this.wbBackup.Location = new Point(0, 0);
            this.wbBackup.Name = "wbBackup";
            this.wbBackup.ScrollBarsEnabled = false;
            this.wbBackup.Size = new Size(750, 440);
            this.wbBackup.TabStop = true;
            // 
            // RecommendBuyForm
            // 
            this.AppearTransition.AnimateType = default(WindowAnimateType);
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(750, 440);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.GControls.Add(this.wbBackup);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecommendBuyForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Backup Your Phone";
            this.ResumeLayout(false);
        }
    }
}
