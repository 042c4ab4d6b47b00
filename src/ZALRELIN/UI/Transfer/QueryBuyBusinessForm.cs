/*
 * Shows a purchase prompt dialog. The one-argument constructor first runs the three-argument one,
 * which builds every control, then hides them all except the web browser and loads a page chosen
 * by the authorization status, so in that path the dialog is just an embedded page. The purchase
 * panels, their labels and the contact button each open a URL and close the dialog with OK, and
 * Escape closes it with Cancel. Links the page tries to open in a new window go to
 * CommonUtil.OpenUrl instead.
 */
namespace ZALRELIN.UI.Transfer
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using Syromex.AppFramework.Services;
    using Syromex.CBS;
    using ZALRELIN.UI.Main;
    using DORLAVIO.Ctrls;
    using DORLAVIO.Ctrls.Html;
    using DORLAVIO.Localization;

    internal class QueryBuyBusinessForm : GHostForm
    {
        private GButton btnContactus;
        private IContainer components;
        private GImage gImage1;
        private GImage gImage2;
        private GImage gImage3;
        private GLabel lb1YearBuy;
        private GLabel lb1YearBuyNow;
        private GLabel lb1YearMoney;
        private GLabel lbBuySingle;
        private GLabel lbMore;
        private GLabel lbSingleBuyNow;
        private GLabel lbSingleMoney;
        private GWebBrowser wbCommand;
        private GHtmlLabel HLbNote;
        private GImage ImgBuyPot;
        private GImage ImgBuySeperator;
        private GImage imgIcon;
        private GImage ImgPnlBuySeperator1;
        private GImage ImgPnlBuySeperator2;
        private GPanel PanelBuySingle;
        private GPanel PnlBuy1Year;

        public QueryBuyBusinessForm(bool autoShow) : this(autoShow, null, null)
        {
            // The controls already exist here because the chained constructor ran
            // InitializeComponent first. Hiding all of them and showing only wbCommand again
            // leaves the page as the dialog's only content.
            foreach (GControl control in this.GControls)
            {
                control.Visible = false;
            }
            this.wbCommand.Visible = true;
            string uriString = "http://www.vendor.example";
            AuthorizationStatus status1 = Program.CheckAuthorizationStatus();
            // An expired trial gets the expiry page and a form 10 pixels taller. Every other
            // status falls to default and gets the recommendation page and a form 20 pixels
            // shorter, so the first value of uriString is always replaced.
            switch (status1)
            {
               case AuthorizationStatus.Trail_Time_Expired:
                    uriString = CustomizeClient.StringInfo("AuthorExpired");
                    base.Height += 10;
                    break;
               case AuthorizationStatus.Valid_Unlimited:
               default:
                    uriString = CustomizeClient.StringInfo("MainBuyRecommand");
                    base.Height -= 20;
                    break;
            }
            this.wbCommand.Navigate(uriString);
        }

        public QueryBuyBusinessForm(bool autoShow, IMobileDevice source, IMobileDevice dest)
        {
            this.InitializeComponent();
            // Stops script errors in the loaded pages from raising dialog boxes.
            this.wbCommand.ScriptErrorsSuppressed = true;
        }

        private void btnContactus_Click(object sender, EventArgs e)
        {
            CommonUtil.OpenUrl(CustomizeClient.BuyBusinessMobileTransPage, true);
            base.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnContactus = new GButton();
            this.ImgBuySeperator = new GImage();
            this.lbBuySingle = new GLabel();
            this.ImgBuyPot = new GImage();
            this.imgIcon = new GImage();
            this.HLbNote = new GHtmlLabel();
            this.lb1YearBuy = new GLabel();
            this.gImage2 = new GImage();
            this.gImage1 = new GImage();
            this.lbMore = new GLabel();
            this.gImage3 = new GImage();
            this.PanelBuySingle = new GPanel();
            this.ImgPnlBuySeperator1 = new GImage();
            this.lbSingleMoney = new GLabel();
            this.lbSingleBuyNow = new GLabel();
            this.PnlBuy1Year = new GPanel();
            this.ImgPnlBuySeperator2 = new GImage();
            this.lb1YearMoney = new GLabel();
            this.lb1YearBuyNow = new GLabel();
            this.wbCommand = new GWebBrowser();
            this.ImgBuySeperator.BeginInit();
            this.ImgBuyPot.BeginInit();
            this.imgIcon.BeginInit();
            this.gImage2.BeginInit();
            this.gImage1.BeginInit();
            this.gImage3.BeginInit();
            this.PanelBuySingle.SuspendLayout();
            this.ImgPnlBuySeperator1.BeginInit();
            this.PnlBuy1Year.SuspendLayout();
            this.ImgPnlBuySeperator2.BeginInit();
            base.SuspendLayout();
            this.btnContactus.BackgroundSkin = "BtnBuyContact";
            this.btnContactus.Font = new Font("Tahoma", 8f, FontStyle.Bold);
            this.btnContactus.ForeColor = Color.White;
            this.btnContactus.Location = new Point(280, 0xab);
            this.btnContactus.MinimumSize = new Size(90, 0x17);
            this.btnContactus.Name = "btnContactus";
            this.btnContactus.Size = new Size(0xbf, 0x17);
            this.btnContactus.TabIndex = 13;
            this.btnContactus.Text = "contact us";
            this.btnContactus.Click += new EventHandler(this.btnContactus_Click);
            this.ImgBuySeperator.Location = new Point(12, 0x84);
            this.ImgBuySeperator.Name = "ImgBuySeperator";
            this.ImgBuySeperator.Size = new Size(460, 1);
            this.ImgBuySeperator.SkinName = "ImgBuySeperator";
            this.lbBuySingle.AutoSize = true;
            this.lbBuySingle.Location = new Point(0x1c, 0x6d);
            this.lbBuySingle.Name = "lbBuySingle";
            this.lbBuySingle.Size = new Size(0x8f, 13);
            this.lbBuySingle.Text = "Single-User Personal License";
            this.ImgBuyPot.Location = new Point(14, 0x72);
            this.ImgBuyPot.Name = "ImgBuyPot";
            this.ImgBuyPot.Size = new Size(5, 5);
            this.ImgBuyPot.SkinName = "ImgBuyPot";
            this.imgIcon.Location = new Point(12, 15);
            this.imgIcon.Name = "imgIcon";
            this.imgIcon.Size = new Size(60, 60);
            this.imgIcon.SkinName = "WarningIcon";
            this.imgIcon.TabIndex = 15;
            this.HLbNote.Location = new Point(0x59, 20);
            this.HLbNote.Name = "HLbNote";
            this.HLbNote.Size = new Size(0x17e, 0x4a);
            this.HLbNote.TabStop = true;
            this.HLbNote.Text = "检测到您在同一电脑上使用了MobileTrans为超过5台设备进行数据转移。推荐您购买企业版MobileTrans，可以享用更多设备的使用机会。";
            this.lb1YearBuy.AutoSize = true;
            this.lb1YearBuy.Location = new Point(0x1c, 0x8c);
            this.lb1YearBuy.Name = "lb1YearBuy";
            this.lb1YearBuy.Size = new Size(0x7d, 13);
            this.lb1YearBuy.TabIndex = 17;
            this.lb1YearBuy.Text = "1-Year unlimithed license";
            this.gImage2.Location = new Point(12, 0xa5);
            this.gImage2.Name = "gImage2";
            this.gImage2.Size = new Size(460, 1);
            this.gImage2.SkinName = "ImgBuySeperator";
            this.gImage2.TabIndex = 18;
            this.gImage1.Location = new Point(14, 0x90);
            this.gImage1.Name = "gImage1";
            this.gImage1.Size = new Size(5, 5);
            this.gImage1.SkinName = "ImgBuyPot";
            this.gImage1.TabIndex = 19;
            this.lbMore.AutoSize = true;
            this.lbMore.Location = new Point(0x1c, 0xab);
            this.lbMore.Name = "lbMore";
            this.lbMore.Size = new Size(0x3b, 13);
            this.lbMore.TabIndex = 20;
            this.lbMore.Text = "Need More";
            this.gImage3.Location = new Point(14, 0xaf);
            this.gImage3.Name = "gImage3";
            this.gImage3.Size = new Size(5, 5);
            this.gImage3.SkinName = "ImgBuyPot";
            this.gImage3.TabIndex = 21;
            this.PanelBuySingle.BackgroundSkin = "PnlBuy";
            this.PanelBuySingle.GControls.Add(this.lbSingleMoney);
            this.PanelBuySingle.GControls.Add(this.lbSingleBuyNow);
            this.PanelBuySingle.GControls.Add(this.ImgPnlBuySeperator1);
            this.PanelBuySingle.Location = new Point(280, 104);
            this.PanelBuySingle.Name = "PanelBuySingle";
            this.PanelBuySingle.Size = new Size(0xc0, 0x17);
            this.PanelBuySingle.Click += new EventHandler(this.PanelBuySingle_Click);
            this.ImgPnlBuySeperator1.Location = new Point(0x70, 0);
            this.ImgPnlBuySeperator1.Name = "ImgPnlBuySeperator1";
            this.ImgPnlBuySeperator1.Size = new Size(1, 0x17);
            this.ImgPnlBuySeperator1.SkinName = "ImgPnlBuySeperator";
            this.ImgPnlBuySeperator1.TabIndex = 0x16;
            this.lbSingleMoney.AutoSize = true;
            this.lbSingleMoney.Font = new Font("Tahoma", 8f, FontStyle.Bold);
            this.lbSingleMoney.ForeColor = Color.White;
            this.lbSingleMoney.Location = new Point(0x76, 4);
            this.lbSingleMoney.Name = "lbSingleMoney";
            this.lbSingleMoney.Size = new Size(0x2d, 13);
            this.lbSingleMoney.Text = "$39.95";
            this.lbSingleMoney.Click += new EventHandler(this.PanelBuySingle_Click);
            this.lbSingleBuyNow.Font = new Font("Tahoma", 8f, FontStyle.Bold);
            this.lbSingleBuyNow.ForeColor = Color.White;
            this.lbSingleBuyNow.Location = new Point(6, 3);
            this.lbSingleBuyNow.Name = "lbSingleBuyNow";
            this.lbSingleBuyNow.Size = new Size(0x60, 0x11);
            this.lbSingleBuyNow.TabIndex = 1;
            this.lbSingleBuyNow.Text = "BuyNow";
            this.lbSingleBuyNow.TextAlign = ContentAlignment.MiddleCenter;
            this.lbSingleBuyNow.Click += new EventHandler(this.PanelBuySingle_Click);
            this.PnlBuy1Year.BackgroundSkin = "PnlBuy";
            this.PnlBuy1Year.GControls.Add(this.lb1YearMoney);
            this.PnlBuy1Year.GControls.Add(this.lb1YearBuyNow);
            this.PnlBuy1Year.GControls.Add(this.ImgPnlBuySeperator2);
            this.PnlBuy1Year.Location = new Point(280, 0x89);
            this.PnlBuy1Year.Name = "PnlBuy1Year";
            this.PnlBuy1Year.Size = new Size(0xc0, 0x17);
            this.PnlBuy1Year.TabIndex = 1;
            this.PnlBuy1Year.Click += new EventHandler(this.PnlBuy1Year_Click);
            this.ImgPnlBuySeperator2.Location = new Point(0x70, 0);
            this.ImgPnlBuySeperator2.Name = "ImgPnlBuySeperator2";
            this.ImgPnlBuySeperator2.Size = new Size(1, 0x17);
            this.ImgPnlBuySeperator2.SkinName = "ImgPnlBuySeperator";
            this.ImgPnlBuySeperator2.TabIndex = 0x17;
            this.lb1YearMoney.AutoSize = true;
            this.lb1YearMoney.Font = new Font("Tahoma", 8f, FontStyle.Bold);
            this.lb1YearMoney.ForeColor = Color.White;
            this.lb1YearMoney.Location = new Point(0x76, 4);
            this.lb1YearMoney.Name = "lb1YearMoney";
            this.lb1YearMoney.Size = new Size(0x34, 13);
            this.lb1YearMoney.TabIndex = 1;
            this.lb1YearMoney.Text = "$499.00";
            this.lb1YearMoney.Click += new EventHandler(this.PnlBuy1Year_Click);
            this.lb1YearBuyNow.Font = new Font("Tahoma", 8f, FontStyle.Bold);
            this.lb1YearBuyNow.ForeColor = Color.White;
            this.lb1YearBuyNow.Location = new Point(7, 3);
            this.lb1YearBuyNow.Name = "lb1YearBuyNow";
            this.lb1YearBuyNow.Size = new Size(0x5f, 0x11);
            this.lb1YearBuyNow.TabIndex = 2;
            this.lb1YearBuyNow.Text = "Buy Now";
            this.lb1YearBuyNow.TextAlign = ContentAlignment.MiddleCenter;
            this.lb1YearBuyNow.Click += new EventHandler(this.PnlBuy1Year_Click);
            this.wbCommand.Dock = DockStyle.Fill;
            this.wbCommand.IsWebBrowserContextMenuEnabled = false;
            this.wbCommand.Location = new Point(0, 0);
            this.wbCommand.Name = "wbCommand";
            this.wbCommand.ScrollBarsEnabled = false;
            this.wbCommand.Size = new Size(760, 0x1d7);
            this.wbCommand.TabStop = true;
            this.wbCommand.NewWindow2 += new WebBrowserNewWindow2EventHandler(this.wbCommand_NewWindow2);
            base.AppearTransition.AnimateType = DORLAVIO.Forms.WindowAnimateType.None;
            base.AutoScaleDimensions = new SizeF(96f, 96f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            base.ClientSize = new Size(754, 0x1eb);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.GControls.Add(this.PnlBuy1Year);
            base.GControls.Add(this.btnContactus);
            base.GControls.Add(this.imgIcon);
            base.GControls.Add(this.HLbNote);
            base.GControls.Add(this.ImgBuyPot);
            base.GControls.Add(this.ImgBuySeperator);
            base.GControls.Add(this.lbBuySingle);
            base.GControls.Add(this.gImage1);
            base.GControls.Add(this.gImage2);
            base.GControls.Add(this.lb1YearBuy);
            base.GControls.Add(this.lbMore);
            base.GControls.Add(this.gImage3);
            base.GControls.Add(this.PanelBuySingle);
            base.GControls.Add(this.wbCommand);
            base.KeyPreview = true;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "QueryBuyBusinessForm";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "提示";
            base.Load += new EventHandler(this.QueryBuyBusinessForm_Load);
            base.KeyDown += new KeyEventHandler(this.QueryBuyBusinessForm_KeyDown);
            this.ImgBuySeperator.EndInit();
            this.ImgBuyPot.EndInit();
            this.imgIcon.EndInit();
            this.gImage2.EndInit();
            this.gImage1.EndInit();
            this.gImage3.EndInit();
            this.PanelBuySingle.ResumeLayout(false);
            this.PanelBuySingle.PerformLayout();
            this.ImgPnlBuySeperator1.EndInit();
            this.PnlBuy1Year.ResumeLayout(false);
            this.PnlBuy1Year.PerformLayout();
            this.ImgPnlBuySeperator2.EndInit();
            base.ResumeLayout(false);
        }

        private void PanelBuySingle_Click(object sender, EventArgs e)
        {
            CommonUtil.OpenUrl(CustomizeClient.PersonalLicence, true);
            base.DialogResult = DialogResult.OK;
        }

        private void PnlBuy1Year_Click(object sender, EventArgs e)
        {
            CommonUtil.OpenUrl(CustomizeClient.YearlyUnlimitedLicense, true);
            base.DialogResult = DialogResult.OK;
        }

        private void QueryBuyBusinessForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set, so Escape reaches this handler even when a child control has
            // focus.
            if (e.KeyCode == Keys.Escape)
            {
                base.DialogResult = DialogResult.Cancel;
            }
        }

        private void QueryBuyBusinessForm_Load(object sender, EventArgs e)
        {
            if (ML.ActiveLanguageId == "JPN")
            {
                // For Japanese, the price labels and separators are hidden and each Buy Now label
                // is widened by 80. For example, 96 becomes 176 pixels, which still fits inside
                // the 192-pixel panel.
                this.ImgPnlBuySeperator1.Visible = this.ImgPnlBuySeperator2.Visible = this.lbSingleMoney.Visible = this.lb1YearMoney.Visible = false;
                this.lbSingleBuyNow.Width += 80;
                this.lb1YearBuyNow.Width += 80;
            }
        }

        private void wbCommand_NewWindow2(object sender, WebBrowserNewWindow2EventArgs e)
        {
            // Cancelling stops the embedded browser from opening its own window, and the target
            // address goes to CommonUtil.OpenUrl instead.
            e.Cancel = true;
            CommonUtil.OpenUrl(e.Url.AbsoluteUri, true);
        }
    }
}
