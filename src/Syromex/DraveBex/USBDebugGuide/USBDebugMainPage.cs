/*
 * Shows a two-page wizard: a grid of brand buttons, then a USB debugging guide for the chosen
 * brand. On load, outside design mode, it parses the guide data, fills label texts from it, builds
 * one button per brand and opens the guide for the brand given to the constructor if one matches.
 * Brand button clicks switch to the guide page and pass the button's Brand to guideShowControl,
 * while the back button returns and clears it. Link and Next clicks are only re-raised as this
 * control's events, and every size change reruns the layout that fits the brand list and guide
 * between the top and bottom panels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Ctrls;

namespace Syromex.DraveBex.USBDebugGuide
{
	[ToolboxItem(false)]
	public partial class USBDebugMainPage : GUserControl
	{
		private const int BrandButtonHeight = 80;
		/// <summary>
		/// Not constant: LoadBrandButtons lowers it in steps of 10, and the smaller width is kept
		/// for later calls.
		/// </summary>
		private int BrandButtonWidth = 200;

		public const int ControlDefaultMinWidth = 930;

		/// <summary>
		/// Static, so shared by all instances; OnLoad sets it to 960, and below that width the
		/// panels are stretched to Width - 30 and placed at LRSpace.
		/// </summary>
		public static int ControlDefaultWidth;
		public const int LRSpace = 15;
		public const int TBSpace = 5;

		private const int GuideControlDefaultWidth = 1050;

		private bool isAndroidRecovery;
		private string connectingBrand;

		public event EventHandler GotoBrokenDeviceScan;
		public event EventHandler NextButtonClick;
		public event EventHandler ConnectFailedClick;

		public USBDebugMainPage(string brand = "", bool isAndroidRecovery = false)
		{
			InitializeComponent();
			this.isAndroidRecovery = isAndroidRecovery;
			this.connectingBrand = brand;
			this.wizardControl.ActivePage = brandPage;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Set before UpdateChildrenLayout so its width check compares against 960 rather than
			// 0.
			USBDebugMainPage.ControlDefaultWidth = 960;
			UpdateChildrenLayout();

			if (!this.DesignMode)
			{
				// Parse has to run before any GetTextById or GetBrands call.
				DebugXmlParser.Parse();
				this.lbBrandTitle.Text = DebugXmlParser.GetTextById("INF_UD_Brand_Title");
				this.lbGuideTitle.Text = DebugXmlParser.GetTextById("INF_UD_Guide_title");

				this.lkConnectFailed1.Text = lkConnectFailed2.Text = DebugXmlParser.GetTextById("INF_UD_Connect_Failed");
				this.lkAndroidRecovery1.Text = this.lkAndroidRecovery2.Text = DebugXmlParser.GetTextById("INF_UD_Android_Recovery");

				this.btnNext.Text = DebugXmlParser.GetTextById("INF_UD_Next_Button");

				LoadBrandButtons();
			}
		}

		private void LoadBrandButtons()
		{
			var brands = DebugXmlParser.GetBrands();
			// With no brands, the old buttons stay and ShowGuideByBrand is not called.
			if (brands.Length == 0)
			{
				return;
			}

			this.pnlBrandList.GControls.Clear();

			int widthCount = 4;

			int spaceWidth = 0;

			// For a panel width of 800: width 200 gives (800-800)/3 = 0, 190 gives 13, 180 gives
			// 26, so the loop stops at 180; at width 930, 200 already gives 43.
			while (!IsDisposed)
			{
				spaceWidth = (this.pnlBrandList.Width - widthCount * BrandButtonWidth) / (widthCount - 1);
				if (spaceWidth < 15)
				{
					BrandButtonWidth -= 10;
				}
				else
				{
					break;
				}
			}

			// Rows round up, so 9 brands in 4 columns make 3 rows.
			var heightCount = (int)Math.Ceiling(1.0f * brands.Length / widthCount);

			// Max keeps a single row from dividing by zero; for height 410 and 3 rows the gap is
			// (410-240)/2 = 85.
			var spaceHeight = (this.pnlBrandList.Height - heightCount * BrandButtonHeight) / Math.Max(1, heightCount - 1);

			for (int i = 0; i < brands.Length; i++)
			{
				var button = new GButton();
				button.Spacing = 0;
				button.Text = string.Empty;

				button.BackgroundSkin = "UDBrandButton";
				button.GlyphSkin = brands[i].Skin;

				button.Size = new Size(BrandButtonWidth, BrandButtonHeight);
				button.Tag = brands[i];
				// Index i fills column i % 4 and row i / 4, so i = 5 lands in column 1, row 1.
				button.Location = new Point((BrandButtonWidth + spaceWidth) * (i % widthCount),
					(BrandButtonHeight + spaceHeight) * (i / widthCount));
				pnlBrandList.GControls.Add(button);
				button.Click += brandButton_Click;

				if (brands[i].IsDefault)
				{
					// If several brands are marked default, the last one is kept.
					btnDefault = button;
				}
			}

			// Runs after the buttons exist, so a matching brand can be clicked.
			ShowGuideByBrand(connectingBrand);
		}

		private bool faqHidden, buttonHidden;
		private GButton btnDefault;

		public bool FAQHidden
		{
			get { return faqHidden; }
			set
			{
				faqHidden = value;
				SetLinkLabelVisible();
			}
		}

		public bool NextButtonVisible
		{
			get { return buttonHidden; }
			set { buttonHidden = value; this.btnNext.Visible = buttonHidden; }
		}

		public Color PageBackColor
		{
			get { return this.brandPage.BackColor; }
			set { this.brandPage.BackColor = this.guidePage.BackColor = value; }
		}

		/// <summary>
		/// Matching ignores case and accepts a substring in either direction, so "sam" and
		/// "Samsung" match; the first matching button in panel order is clicked through
		/// brandButton_Click, and a null, empty or unmatched brand shows the brand page.
		/// </summary>
		public void ShowGuideByBrand(string brand)
		{
			this.connectingBrand = brand;

			if (!string.IsNullOrEmpty(this.connectingBrand))
			{
				foreach (GControl button in this.pnlBrandList.GControls)
				{
					if (button is GButton)
					{
						var gButton = button as GButton;
						var brandObj = gButton.Tag as Brand;
						if (brandObj != null)
						{
							var tmpBrand = this.connectingBrand.ToLower();
							if (brandObj.Name.ToLower().Contains(tmpBrand) || tmpBrand.Contains(brandObj.Name.ToLower()))
							{
								gButton.PerformClick();

								return;
							}
						}
					}
				}
			}

			this.wizardControl.ActivePage = brandPage;
		}

		private void brandButton_Click(object sender, EventArgs e)
		{
			var brand = (sender as GButton).Tag as Brand;
			this.wizardControl.ActivePage = guidePage;
			guideShowControl.ShowBrandGuide(brand);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			UpdateChildrenLayout();
		}

		private void UpdateChildrenLayout()
		{
			SetLinkLabelVisible();

			if (this.Width < GuideControlDefaultWidth)
			{
				this.guideShowControl.Width = this.Width;
				this.guideShowControl.Left = 0;
				this.guideShowControl.RelayoutControls();
			}

			if (this.Width < ControlDefaultWidth)
			{
				this.guideShowControl.Width = this.Width;
				this.guideShowControl.Left = 0;

				this.pnlGuideTop.Width = this.pnlBrandList.Width = this.pnlBrandTop.Width = this.Width - 30;

				this.pnlGuideTop.Left = this.pnlBrandList.Left = this.pnlBrandTop.Left
					= this.lkConnectFailed1.Left = this.lkAndroidRecovery1.Left = LRSpace;
			}

			//设置品牌按钮列表位置

			int bottomAvaHeight = this.Height - this.pnlBrandTop.Height - this.pnlBrandBottom.Height;

			// The list is moved only if it overlaps the top or bottom panel; it is centered when
			// the free height exceeds its height by more than 10, otherwise it is shrunk to fit 5
			// pixels below the top panel.
			if (this.pnlBrandList.Top < this.pnlBrandTop.Bottom || this.pnlBrandList.Bottom > this.pnlBrandBottom.Top)
			{
				if (bottomAvaHeight - 10 > this.pnlBrandList.Height)
				{
					this.pnlBrandList.Top = this.pnlBrandTop.Bottom + (bottomAvaHeight - this.pnlBrandList.Height) / 2;
				}
				else
				{
					this.pnlBrandList.Height = bottomAvaHeight - 10;
					this.pnlBrandList.Top = this.pnlBrandTop.Bottom + 5;
				}
			}

			//设置Guide页面


			int guideAvailableHeight = this.Height - this.pnlGuideTop.Height - this.pnlGuideBottom.Height;

			// The guide gets a 20-pixel top gap only if more than 440 pixels remain for it,
			// otherwise a 5-pixel gap.
			if (guideAvailableHeight - 20 > 440)
			{
				this.guideShowControl.Top = this.pnlGuideTop.Bottom + 20;
				this.guideShowControl.Height = guideAvailableHeight - 20;
				this.guideShowControl.RelayoutControls();
			}
			else
			{
				this.guideShowControl.Top = this.pnlGuideTop.Bottom + 5;
				this.guideShowControl.Height = guideAvailableHeight - 5;
				this.guideShowControl.RelayoutControls();
			}

			//宽度变化时，调整位置，保持LinkLabel和左右边距对齐
			this.lkConnectFailed1.Left = this.lkAndroidRecovery1.Left = this.pnlBrandTop.Left;

			// With btnPre at 20 and 32 wide, the guide-page links start no further left than 72.
			var pointX = this.pnlGuideTop.Left > this.btnPre.Right + 20 ? this.pnlGuideTop.Left : this.btnPre.Right + 20;
			this.lkConnectFailed2.Left = this.lkAndroidRecovery2.Left = pointX;

			this.lkConnectFailed1.Left = this.lkAndroidRecovery1.Left = this.pnlBrandTop.Left;
		}

		private void btnPre_Click(object sender, EventArgs e)
		{
			this.wizardControl.ActivePage = brandPage;
			// Clearing on the way back means a later brand click shows its guide fresh.
			guideShowControl.Clear();
		}

		private void lkConnectFailed1_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e)
		{
			if (this.ConnectFailedClick != null)
			{
				this.ConnectFailedClick(this, EventArgs.Empty);
			}
		}

		private void lkAndroidRecovery1_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e)
		{
			if (this.GotoBrokenDeviceScan != null)
			{
				this.GotoBrokenDeviceScan(this, EventArgs.Empty);
			}
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			if (this.NextButtonClick != null)
			{
				this.NextButtonClick(this, EventArgs.Empty);
			}
		}

		private void SetLinkLabelVisible()
		{
			// In recovery mode only the recovery links show, otherwise only the connect-failed
			// links; FAQHidden hides both.
			this.lkAndroidRecovery1.Visible = this.lkAndroidRecovery2.Visible = this.isAndroidRecovery && !faqHidden;
			this.lkConnectFailed1.Visible = this.lkConnectFailed2.Visible = !this.isAndroidRecovery && !faqHidden;
		}

		private void guideShowControl_ViewGeneralSettingClick(object sender, EventArgs e)
		{
			// btnDefault stays null when no brand is marked default or no buttons were built, and
			// the click then does nothing.
			if (this.btnDefault != null)
			{
				var brand = this.btnDefault.Tag as Brand;
				this.wizardControl.ActivePage = guidePage;
				guideShowControl.ShowBrandGuide(brand);
			}
		}
	}
}
