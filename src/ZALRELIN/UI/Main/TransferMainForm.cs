/*
 * Hosts the main window of the transfer tool, which shows one page at a time inside
 * mainPageControl. The navigator page is kept in a field and created on first use, while the
 * transfer, backup and restore entries each get a fresh PhoneTransferMainControl; the navigator's
 * EntryClick and the page's back and device-guide callbacks all route into SwitchToPage. Once the
 * window handle exists, the form registers for USB notifications and forwards device-change
 * messages to DeviceManager. When it is shown, it hooks the WAF member events and refreshes which
 * purchase and register entries are visible. Menu and caption-button handlers open customizable
 * web pages, modal dialogs, or the login and member forms, and the language submenu is rebuilt
 * each time the context menu opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Syromex.AppFramework.Foundation;
using Syromex.CBS;
using Syromex.Common.Register;
using Syromex.Common.SupportCenter;
using Syromex.DataCollect;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Management;
using ZALRELIN.UI.Connection;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;
using SyroMex.DraveBexBackpMac;
using FileUtils = ZALRELIN.Common.FileUtils;
namespace ZALRELIN.UI.Main;

internal class TransferMainForm : GHostForm
{
	/// <summary>
	/// Pairs a language id (Value) with its display label (Text). An instance is stored in a menu
	/// item's Tag so the click handler can read the id back, and ToString returns the label.
	/// </summary>
	private class LangItem
	{
		private string text;

		private string value;

		public string Text => text;

		public string Value => value;

		public LangItem(string value, string text)
		{
			this.text = text;
			this.value = value;
		}

		public override string ToString()
		{
			return text;
		}
	}

	/// <summary>
	/// Null until the Main entry is first chosen; SwitchToPage(ref) then creates it, adds it to
	/// mainPageControl and writes it back here so later returns reuse the same instance.
	/// </summary>
	private NavigaterControl navigaterPage;

	private IContainer components;

	private ContextMenuStrip mainContextMenu;

	private ToolStripMenuItem tsRegister;

	private ToolStripMenuItem tsPreSales;

	private ToolStripMenuItem tsHelp;

	private ToolStripMenuItem tsFAQ;

	private ToolStripMenuItem tsBuyNow;

	private ToolStripMenuItem tsCustomizedBusiness;

	private ToolStripSeparator toolStripSeparator5;

	private ToolStripMenuItem miFaceBook;


	private ToolStripMenuItem miTwitter;

	private ToolStripSeparator toolStripSeparator3;

	private ToolStripMenuItem tsCheckUpdate;

	private ToolStripSeparator toolStripSeparator2;

	private ToolStripMenuItem tsAbout;

	private ToolStripSeparator toolStripSeparator6;

	private ToolStripMenuItem tsLanguage;

	private ToolStripSeparator toolStripSeparator1;

	private ToolStripMenuItem tsReview;

	private ToolStripMenuItem tsSetting;

	private GPageControl mainPageControl;

	private GImage imgLogo;

	private GLabel lblIConTitle;

	private GButton btnBuyNow;

	private GButton btnFeedBack;

	private GButton btnSupportCenter;

	private GButton btnUserLogon;

	private MenuStrip menuStripMain;

	private ToolStripMenuItem mainToolStripMenuItem;

	private ToolStripMenuItem mainPurchase;

	private ToolStripMenuItem mainRegister;

	private ToolStripSeparator mainStripSeparator1;

	private ToolStripMenuItem mainHide;

	private ToolStripSeparator mainStripSeparator2;

	private ToolStripMenuItem mainQuit;

	private ToolStripMenuItem windowToolStripMenuItem;

	private ToolStripMenuItem windowMinimize;

	private ToolStripSeparator windowStripSeparator1;

	private ToolStripMenuItem windowProgram;

	private ToolStripMenuItem helpToolStripMenuItem;

	private ToolStripMenuItem helpSupportCenter;

	private ToolStripMenuItem helpFeedBack;

	/// <summary>
	/// The first page shown is the transfer entry, not the navigator; the navigator is reached only
	/// through the back-home callback handed to that page.
	/// </summary>
	public TransferMainForm()
	{
		InitializeComponent();
		SwitchToPage(MainEntryType.PhoneTrans);
		base.HideTitleText = true;
	}

	/// <summary>
	/// Places one button vertically centred in the caption, so a 40-pixel caption and a 30-pixel
	/// button give y = 5. The offset is shared across calls through ref, so the call order decides
	/// where each button lands. In the right-to-left branch the x is Width minus offset: with a
	/// 1130-wide form and an offset of 1080 that is x = 50, whereas the other branch uses 1080
	/// directly.
	/// </summary>
	private void ReposCaptionButton(GButton button, int captionHeight, ref int offset, bool rightToLeft)
	{
		if (rightToLeft)
		{
			button.SetBounds(base.Width - offset, (captionHeight - button.Height) / 2, button.Width, button.Height);
			button.Anchor = AnchorStyles.Right | AnchorStyles.Top;
		}
		else
		{
			button.SetBounds(offset, (captionHeight - button.Height) / 2, button.Width, button.Height);
		}
		// Each call moves the offset back by the button width plus a 10-pixel gap. With a
		// 1130-wide form and 30-wide buttons, the start is 1080, the logon button goes there and
		// the buy button at 1040.
		offset -= button.Width + 10;
	}

	/// <summary>
	/// Runs from OnLoadLanguage after the title text is set; the title label auto-sizes, so its new
	/// width changes the block being centred.
	/// </summary>
	private void ReposCaptionButtons()
	{
		// Caption layout is rearranged only on macOS; on Windows the designer positions stand.
		if (OSUtils.IsMacOSX)
		{
			int captionHeight = base.SkinMetrics.CaptionHeight;
			// Keeps the gap between logo and title while centring both as one block. With the
			// designer values, the block is 194 wide, from 20 to 214, and the gap is 2.
			int blockWidth = lblIConTitle.Right - imgLogo.Left;
			int gap = lblIConTitle.Left - imgLogo.Right;
			imgLogo.Left = (base.Width - blockWidth) / 2;
			lblIConTitle.Left = imgLogo.Left + imgLogo.Width + gap;
			// Starts 20 pixels in from the right edge less one button width, before any button is
			// placed.
			int offset = base.Width - btnBuyNow.Width - 20;
			// Buttons run right to left whenever the close button sits in the right half.
			bool rightToLeft = base.CloseButton.Bounds.Left > base.Width / 2;
			// The support centre button is hidden and left out of the layout, so only two buttons
			// consume the offset.
			btnSupportCenter.Hide();
			ReposCaptionButton(btnUserLogon, captionHeight, ref offset, rightToLeft);
			ReposCaptionButton(btnBuyNow, captionHeight, ref offset, rightToLeft);
		}
	}

	/// <summary>
	/// USB notifications need a live window handle, so registration waits until the base handle
	/// exists, and a first scan then picks up devices already plugged in.
	/// </summary>
	protected override void CreateHandle()
	{
		base.CreateHandle();
		DeviceManager.RegisterUSBDevicesNotify(new HandleRef(this, base.Handle));
		// Both arguments are null here; every time CreateHandle runs, registration and the scan
		// run again against the new handle.
		DeviceManager.ScanDevices(null, null);
	}

	protected override void OnLoadLanguage(EventArgs e)
	{
		base.OnLoadLanguage(e);
		lblIConTitle.Text = ML.GetText("INF_IConTitle", "-Switch");
		ReposCaptionButtons();
		// The menu strip becomes visible only once the language resources and caption layout have
		// been applied.
		menuStripMain.Visible = true;
	}

	protected override void OnShown(EventArgs e)
	{
		base.OnShown(e);
		// The status update is queued so it runs after the form has finished showing, while the
		// event hookup below happens straight away.
		SafeBeginInvoke(new MethodInvoker(UpdateWAFStatus));
		InitWAF();
	}

	private void UpdateWAFStatus()
	{
		bool flag = Program.CheckWafAuth();
		// One licence check drives all purchase and register entries, which show only while the
		// check fails.
		btnBuyNow.Visible = (tsBuyNow.Visible = (tsRegister.Visible = (toolStripSeparator3.Visible = !flag)));
	}

	/// <summary>
	/// Licence events may arrive off the UI thread, so the update is marshalled back through
	/// SafeBeginInvoke.
	/// </summary>
	private void OnMemberLicenseChanged(object sender, EventArgs e)
	{
		SafeBeginInvoke(new MethodInvoker(UpdateWAFStatus));
	}

	private void InitWAF()
	{
		try
		{
			// Removing before adding keeps the handlers single even if this runs more than once; a
			// failure there is logged and does not stop OnSpring.
			WAF.MemberStatusChanged -= OnMemberLicenseChanged;
			WAF.MemberLicenseChanged -= OnMemberLicenseChanged;
			WAF.MemberStatusChanged += OnMemberLicenseChanged;
			WAF.MemberLicenseChanged += OnMemberLicenseChanged;
		}
		catch (Exception value)
		{
			Loger.Error(value);
		}
		WAF.OnSpring(Program.ProductName);
	}

	protected override void WndProc(ref Message m)
	{
		base.WndProc(ref m);
		// 537 is the Windows device-change message; it goes to the device manager only after the
		// base form has handled it.
		if (m.Msg == ConnectionHub.WM_DEVICECHANGE)
		{
			DeviceManager.WmDeviceChange(m.Msg, m.WParam, m.LParam);
		}
	}

	/// <summary>
	/// Does nothing when the stored page is already active. Otherwise it activates the stored page,
	/// creating it first if the field is null. The previous page is removed and disposed only if it
	/// implements IEntryPage, so pages that do not implement it stay in Pages for reuse.
	/// </summary>
	private void SwitchToPage<T>(ref T page) where T : GUserControl, new()
	{
		GControl activePage = mainPageControl.ActivePage;
		// The null test is needed separately: when both the active page and the field are null,
		// the inequality alone is false and nothing would be created.
		if (activePage != page || page == null)
		{
			if (page == null)
			{
				page = new T();
				mainPageControl.Pages.Add(page);
			}
			// The old page is removed only after the new one has taken over as the active page.
			mainPageControl.ActivePage = page;
			if (activePage != null && activePage is IEntryPage)
			{
				mainPageControl.Pages.Remove(activePage);
				activePage.Dispose();
			}
		}
	}

	/// <summary>
	/// Always builds a new page, even when one of the same type is already active, and returns it
	/// so the caller can configure it. Because T must be an IEntryPage, the page created here is
	/// itself removed and disposed on the next switch.
	/// </summary>
	private T SwitchToPage<T>() where T : GUserControl, IEntryPage, new()
	{
		GControl activePage = mainPageControl.ActivePage;
		T page = new T();
		mainPageControl.Pages.Add(page);
		mainPageControl.ActivePage = page;
		if (activePage != null && activePage is IEntryPage)
		{
			mainPageControl.Pages.Remove(activePage);
			activePage.Dispose();
		}
		return page;
	}

	/// <summary>
	/// backupType defaults to None and is passed on only to the transfer, backup and restore pages;
	/// Main ignores it. An entry type not listed here leaves the current page as it is.
	/// </summary>
	private void SwitchToPage(MainEntryType entryType, BackupFileType backupType = BackupFileType.None)
	{
		switch (entryType)
		{
		case MainEntryType.Main:
			// The handler is removed before it is added so that returning to the cached navigator
			// page several times leaves exactly one EntryClick subscription.
			SwitchToPage(ref navigaterPage);
			navigaterPage.EntryClick -= OnEntryClick;
			navigaterPage.EntryClick += OnEntryClick;
			break;
		case MainEntryType.PhoneTrans:
		{
			// A new control is created on every switch, so DeviceGuide is attached once to that
			// instance; the disposed predecessor takes its subscription with it.
			PhoneTransferMainControl phoneTransferMainControl = SwitchToPage<PhoneTransferMainControl>();
			// SetEntry receives OnBackHomeClick, which is how the page later returns to the
			// navigator.
			phoneTransferMainControl.SetEntry(entryType, backupType, OnBackHomeClick);
			phoneTransferMainControl.DeviceGuide += OnDeviceGuide;
			break;
		}
		case MainEntryType.Backup:
		{
			PhoneTransferMainControl phoneTransferMainControl = SwitchToPage<PhoneTransferMainControl>();
			phoneTransferMainControl.SetEntry(entryType, backupType, OnBackHomeClick);
			phoneTransferMainControl.DeviceGuide += OnDeviceGuide;
			break;
		}
		case MainEntryType.Restore:
		{
			PhoneTransferMainControl phoneTransferMainControl = SwitchToPage<PhoneTransferMainControl>();
			phoneTransferMainControl.SetEntry(entryType, backupType, OnBackHomeClick);
			phoneTransferMainControl.DeviceGuide += OnDeviceGuide;
			break;
		}
		}
	}

	private void OnEntryClick(object sender, MainEntryEventArgs e)
	{
		SwitchToPage(e.EntryType, e.BackupType);
	}

	private void OnBackHomeClick(object sender, EventArgs e)
	{
		SwitchToPage(MainEntryType.Main);
	}

	private void OnBBRestoreClick(object sender, EventArgs e)
	{
		SwitchToPage(MainEntryType.Restore, BackupFileType.BlackBerry);
	}

	/// <summary>
	/// Switches to a restore with the BlackBerry backup type only when the dialog returns OK and
	/// isBlackBerryLoaded is true; any other outcome keeps the current page. That switch disposes
	/// the page that raised this event, because PhoneTransferMainControl is an IEntryPage.
	/// </summary>
	private void OnDeviceGuide(object sender, EventArgs e)
	{
		if (DeviceGuideForm.ShowDialog(this, out var isBlackBerryLoaded) == DialogResult.OK && isBlackBerryLoaded)
		{
			SwitchToPage(MainEntryType.Restore, BackupFileType.BlackBerry);
		}
	}

	private void tsRegister_Click(object sender, EventArgs e)
	{
		// The second check is not an else: after a successful login in the same click, the member
		// form opens at once.
		if (!WAF.HasLogon)
		{
			WAF.ShowLoginForm(base.Handle);
		}
		if (WAF.HasLogon)
		{
			WAF.ShowMemberForm(base.Handle);
		}
	}

	private void tsPreSales_Click(object sender, EventArgs e)
	{
		string url = CustomizeClient.StringInfo("LiveChartPage");
		// When the customization gives no address, a default is built from the product id and the
		// short version.
		if (string.IsNullOrEmpty(url))
		{
			url = $"http://cbs.syromex.com/go.php?pid={ZalrelinConfig.AppConfig.System.ProductId}&m=c1&vid={CommonUtil.GetShortVersion()}";
		}
		CommonUtil.OpenUrl(url);
	}

	private void tsHelp_Click(object sender, EventArgs e)
	{
		// Same pattern as the other link handlers: the customized address wins, and only an empty
		// one falls back to the built address, which differs only in its m parameter.
		string url = CustomizeClient.HelpOnlinePage;
		if (string.IsNullOrEmpty(url))
		{
			url = $"http://cbs.syromex.com/go.php?pid={ZalrelinConfig.AppConfig.System.ProductId}&m=do&vid={CommonUtil.GetShortVersion()}";
		}
		CommonUtil.OpenUrl(url);
	}

	private void tsFAQ_Click(object sender, EventArgs e)
	{
		string url = CustomizeClient.SupportPage;
		if (string.IsNullOrEmpty(url))
		{
			url = $"http://cbs.syromex.com/go.php?pid={ZalrelinConfig.AppConfig.System.ProductId}&m=ds&vid={CommonUtil.GetShortVersion()}";
		}
		CommonUtil.OpenUrl(url);
	}

	private void btnFeedback_Click(object sender, EventArgs e)
	{
		// Opens the same address as the FAQ entry, with the same fallback.
		string url = CustomizeClient.SupportPage;
		if (string.IsNullOrEmpty(url))
		{
			url = $"http://cbs.syromex.com/go.php?pid={ZalrelinConfig.AppConfig.System.ProductId}&m=ds&vid={CommonUtil.GetShortVersion()}";
		}
		CommonUtil.OpenUrl(url);
	}

	/// <summary>
	/// The using declaration disposes the dialog when the method returns, after ShowDialog has
	/// closed.
	/// </summary>
	private void miFeedback_Click(object sender, EventArgs e)
	{
		using FeedBackForm feedBackForm = new FeedBackForm();
		feedBackForm.ShowDialog(this);
	}

	private void miFaceBook_Click(object sender, EventArgs e)
	{
		string url = CustomizeClient.StringInfo("SocialConnPage");
		if (string.IsNullOrEmpty(url))
		{
			url = $"http://cbs.syromex.com/go.php?pid={ZalrelinConfig.AppConfig.System.ProductId}&m=sc&vid={CommonUtil.GetShortVersion()}";
		}
		CommonUtil.OpenUrl(url);
	}

	private void btnTwitter_Click(object sender, EventArgs e)
	{
		string url = CustomizeClient.StringInfo("TwitterSharePage");
		if (string.IsNullOrEmpty(url))
		{
			url = $"http://cbs.syromex.com/go.php?pid={ZalrelinConfig.AppConfig.System.ProductId}&m=c2&vid={CommonUtil.GetShortVersion()}";
		}
		// This handler passes the address to Process.Start rather than to CommonUtil.OpenUrl.
		Process.Start(url);
	}

	private void tsCheckUpdate_Click(object sender, EventArgs e)
	{
	}

	private void tsAbout_Click(object sender, EventArgs e)
	{
		using AboutForm aboutForm = new AboutForm();
		aboutForm.ShowDialog(this);
	}

	private void btnSettings_MouseDown(object sender, MouseEventArgs e)
	{
	}

	private void OnMainContextMenuClosed(object sender, ToolStripDropDownClosedEventArgs e)
	{
	}

	private void btnSettings_MouseUp(object sender, MouseEventArgs e)
	{
	}

	private void tsBuyNow_Click(object sender, EventArgs e)
	{
		// Shares the buy logic with the caption button; mainPurchase is wired straight to
		// btnBuyNow_Click as well.
		btnBuyNow_Click(sender, e);
	}

	private void tsCustomizedBusiness_Click(object sender, EventArgs e)
	{
		string url = CustomizeClient.StringInfo("CustomizedBusiness");
		if (string.IsNullOrEmpty(url))
		{
			// Unlike the other fallbacks, this address carries a fixed num parameter and no
			// version.
			url = $"http://cbs.syromex.com/go.php?m=ck&pid={ZalrelinConfig.AppConfig.System.ProductId}&num=29";
		}
		CommonUtil.OpenUrl(url);
	}

	private void btnBuyNow_Click(object sender, EventArgs e)
	{
		// The tracking event is sent before the platform branch, so it is recorded whichever
		// branch runs.
		GATracker.Instance.TrackEvent("Buy_Behaviour", "BuyModule_BuyNow", "Clone");
		// On Windows the order page opens only when the helper allows it; every other case that is
		// not macOS falls through to the agent address.
		if (OSUtils.IsWindows && OrderPageHelper.JumpToolkitOrderPage())
		{
			FileUtils.OpenUrl(CustomizeClient.OrderPage);
		}
		else if (OSUtils.IsMacOSX)
		{
			// On macOS the purchase is handed to DraveBexConKit with Program.PurchaseId and 0, and
			// no address is opened here.
			DraveBexConKit.BuyClickedFuctionID(Program.PurchaseId, 0);
		}
		else
		{
			FileUtils.OpenUrl(CustomizeClient.StringInfo("DrfonewinIoscloneAgentURL"));
		}
	}

	/// <summary>
	/// Same login-then-member sequence as tsRegister_Click.
	/// </summary>
	private void btnRegister_Click(object sender, EventArgs e)
	{
		if (!WAF.HasLogon)
		{
			WAF.ShowLoginForm(base.Handle);
		}
		if (WAF.HasLogon)
		{
			WAF.ShowMemberForm(base.Handle);
		}
	}

	/// <summary>
	/// Builds the language submenu from languages that are both installed in ML.Languages and
	/// listed in CustomizeClient.SupportLanguage. The SortedList is keyed by the display label, so
	/// the items come out sorted by label rather than by id.
	/// </summary>
	private void LoadLanguageItem()
	{
		List<string> supportLanguage = CustomizeClient.SupportLanguage;
		SortedList<string, string> sortedList = new SortedList<string, string>();
		foreach (LanguageItem language in ML.Languages)
		{
			foreach (string item in supportLanguage)
			{
				// Only languages that appear in both the installed list and the supported list are
				// offered, matched without regard to case.
				if (string.Compare(item, language.Id, ignoreCase: true) != 0)
				{
					continue;
				}
				try
				{
					// The locale name is used as the label only when the language's code page is
					// available here; otherwise the plain name is used. SortedList.Add throws if
					// two entries end up with the same label.
					Encoding.GetEncoding(language.CodePage);
					sortedList.Add(language.LocaleName, language.Id);
				}
				catch
				{
					sortedList.Add(language.Name, language.Id);
				}
			}
		}
		// The menu is rebuilt every time it opens, so old items are cleared first.
		tsLanguage.DropDownItems.Clear();
		foreach (KeyValuePair<string, string> entry in sortedList)
		{
			// The arguments are swapped relative to the entry: the SortedList key is the label and
			// its value is the id, while LangItem takes the id first.
			LangItem langItem = new LangItem(entry.Value, entry.Key);
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(entry.Key);
			toolStripMenuItem.Tag = langItem;
			toolStripMenuItem.Click += languageToolItem_Click;
			tsLanguage.DropDownItems.Add(toolStripMenuItem);
			// The check mark follows the saved default language, so it stays correct after a
			// switch.
			toolStripMenuItem.Checked = entry.Value == ZalrelinConfig.AppConfig.System.DefaultLanguage;
		}
	}

	private void languageToolItem_Click(object sender, EventArgs e)
	{
		// A click on an item without a Tag is ignored.
		if (sender is ToolStripMenuItem toolStripMenuItem && toolStripMenuItem.Tag != null)
		{
			LangItem langItem = toolStripMenuItem.Tag as LangItem;
			string value = langItem.Value;
			// Choosing the language already in use does nothing, which avoids a full reload of
			// every form.
			if (value == Program.Config.System.DefaultLanguage)
			{
				return;
			}
			// Order matters here: the config and CustomizeClient are updated, then string
			// resources are loaded, and only then are the forms refreshed, so they read the new
			// resources.
			Program.Config.System.DefaultLanguage = value;
			CustomizeClient.Language = langItem.Value;
			ML.LoadLangResById(value);
			// Every open form that can be localized is reloaded, not only this one.
			foreach (object openForm in Application.OpenForms)
			{
				if (openForm is ILocalizationContainer container)
				{
					ML.LoadFormLangRes(container);
				}
			}
			GML.LoadFormsLangRes();
			// The product id is read again from the customization after the language changes.
			Program.Config.System.ProductId = Convert.ToInt32(CustomizeClient.PID);
			WAF.ActiveLanguage = langItem.Value;
		}
	}

	/// <summary>
	/// Runs on every opening, so the visibility of the entries and the language list reflect the
	/// state at that moment.
	/// </summary>
	private void mainContextMenu_Opening(object sender, CancelEventArgs e)
	{
		// Register and its separator follow the current visibility of Buy Now, which
		// UpdateWAFStatus sets.
		tsRegister.Visible = (toolStripSeparator3.Visible = tsBuyNow.Visible);
		// Pre-sales support is shown only for one product id, compared by ordinal string.
		bool visible = CustomizeClient.PID.CompareTo("1125") == 0;
		tsPreSales.Visible = visible;
		LoadLanguageItem();
	}

	private void tsReview_Click(object sender, EventArgs e)
	{
		string url = CustomizeClient.StringInfo("WriteReviewPage");
		if (string.IsNullOrEmpty(url))
		{
			url = $"http://cbs.syromex.com/go.php?pid={ZalrelinConfig.AppConfig.System.ProductId}&m=wr&vid={CommonUtil.GetShortVersion()}";
		}
		CommonUtil.OpenUrl(url);
	}

	/// <summary>
	/// Unlike the register handlers, this shows only one form per click: the member form when
	/// logged on, and the login form otherwise.
	/// </summary>
	private void btnUserLogon_Click(object sender, EventArgs e)
	{
		if (WAF.HasLogon)
		{
			WAF.ShowMemberForm(base.Handle);
		}
		else
		{
			WAF.ShowLoginForm(base.Handle);
		}
	}

	private void btnSupportCenter_Click(object sender, EventArgs e)
	{
		string text = string.Empty;
		// The email stays empty when nobody is logged on, and that empty value is what gets
		// reported as "NoRegistered".
		if (WAF.LogonMember != null)
		{
			text = WAF.LogonMember.Email;
		}
		GATracker.Instance.TrackEvent("Support_Info", "Support_ClickFrom", "Clone");
		GATracker.Instance.TrackEvent("Support_Info", "Support_IfRegistered", string.IsNullOrEmpty(text) ? "NoRegistered" : "isRegistred");
		// The support centre receives the email (empty when nobody is logged on), the product id,
		// the application data path and the purchase state.
		SupportCenterHelper.ShowSupportCenter(this, text, ZalrelinConfig.AppConfig.System.ProductId, BaseConfig.MyAppDataPath, TrialHelper.IsPurcharsedDraveBex());
	}

	private void miSupportCenter_Click(object sender, EventArgs e)
	{
		string url = CustomizeClient.StringInfo("ContactPage");
		if (string.IsNullOrEmpty(url))
		{
			url = $"http://cbs.syromex.com/go.php?pid={ZalrelinConfig.AppConfig.System.ProductId}&m=dc&vid={CommonUtil.GetShortVersion()}";
		}
		CommonUtil.OpenUrl(url);
	}

	private void tsSetting_Click(object sender, EventArgs e)
	{
		using SettingForm settingForm = new SettingForm();
		settingForm.ShowDialog(this);
	}

	/// <summary>
	/// Makes the logo act as part of the caption, so the window can be dragged by it.
	/// </summary>
	private void imgLogo_HitTesting(object sender, GControlHitTestEventArgs e)
	{
		e.WindowHitTestCode = GWindowHitTestCode.Caption;
	}

	/// <summary>
	/// Like the logo, the title label reports itself as caption so the window can be dragged by it.
	/// </summary>
	private void lblIConTitle_HitTesting(object sender, GControlHitTestEventArgs e)
	{
		e.WindowHitTestCode = GWindowHitTestCode.Caption;
	}

	/// <summary>
	/// components holds the context menu, which InitializeComponent creates inside that container,
	/// so disposing components releases the menu too.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout: a 1130 by 666 client area with 40 pixels of top padding for the caption,
	/// and mainPageControl filling the rest. btnFeedBack starts hidden, and btnUserLogon shares its
	/// x of 960. tsLanguage has no Click handler because its items come from LoadLanguageItem, and
	/// the items tagged MacSystemMenu get no Click handlers in this method.
	/// </summary>
	private void InitializeComponent()
	{
			this.components = new System.ComponentModel.Container();
			this.mainContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsSetting = new System.Windows.Forms.ToolStripMenuItem();
			this.tsBuyNow = new System.Windows.Forms.ToolStripMenuItem();
			this.tsCustomizedBusiness = new System.Windows.Forms.ToolStripMenuItem();
			this.tsRegister = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.tsPreSales = new System.Windows.Forms.ToolStripMenuItem();
			this.tsFAQ = new System.Windows.Forms.ToolStripMenuItem();
			this.tsReview = new System.Windows.Forms.ToolStripMenuItem();
			this.tsHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsLanguage = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.tsCheckUpdate = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.tsAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.miFaceBook = new System.Windows.Forms.ToolStripMenuItem();
			this.miTwitter = new System.Windows.Forms.ToolStripMenuItem();
			this.mainPageControl = new DORLAVIO.Ctrls.GPageControl();
			this.imgLogo = new DORLAVIO.Ctrls.GImage();
			this.lblIConTitle = new DORLAVIO.Ctrls.GLabel();
			this.btnBuyNow = new DORLAVIO.Ctrls.GButton();
			this.btnFeedBack = new DORLAVIO.Ctrls.GButton();
			this.btnSupportCenter = new DORLAVIO.Ctrls.GButton();
			this.btnUserLogon = new DORLAVIO.Ctrls.GButton();
			this.menuStripMain = new System.Windows.Forms.MenuStrip();
			this.mainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mainPurchase = new System.Windows.Forms.ToolStripMenuItem();
			this.mainRegister = new System.Windows.Forms.ToolStripMenuItem();
			this.mainStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.mainHide = new System.Windows.Forms.ToolStripMenuItem();
			this.mainStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.mainQuit = new System.Windows.Forms.ToolStripMenuItem();
			this.windowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.windowMinimize = new System.Windows.Forms.ToolStripMenuItem();
			this.windowStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.windowProgram = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpSupportCenter = new System.Windows.Forms.ToolStripMenuItem();
			this.helpFeedBack = new System.Windows.Forms.ToolStripMenuItem();
			this.mainContextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mainPageControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imgLogo)).BeginInit();
			this.SuspendLayout();
			// 
			// mainContextMenu
			// 
			this.mainContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsSetting,
            this.tsBuyNow,
            this.tsCustomizedBusiness,
            this.tsRegister,
            this.toolStripSeparator3,
            this.tsPreSales,
            this.tsFAQ,
            this.tsReview,
            this.tsHelp,
            this.toolStripSeparator1,
            this.tsLanguage,
            this.toolStripSeparator6,
            this.tsCheckUpdate,
            this.toolStripSeparator2,
            this.tsAbout});
			this.mainContextMenu.Name = "mainContextMenu";
			this.mainContextMenu.ShowImageMargin = false;
			this.mainContextMenu.Size = new System.Drawing.Size(222, 270);
			this.mainContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.mainContextMenu_Opening);
			// 
			// tsSetting
			// 
			this.tsSetting.Name = "tsSetting";
			this.tsSetting.Size = new System.Drawing.Size(221, 22);
			this.tsSetting.Text = "Setting";
			this.tsSetting.Click += new System.EventHandler(this.tsSetting_Click);
			// 
			// tsBuyNow
			// 
			this.tsBuyNow.Name = "tsBuyNow";
			this.tsBuyNow.Size = new System.Drawing.Size(221, 22);
			this.tsBuyNow.Text = "Buy Now";
			this.tsBuyNow.Click += new System.EventHandler(this.tsBuyNow_Click);
			// 
			// tsCustomizedBusiness
			// 
			this.tsCustomizedBusiness.Name = "tsCustomizedBusiness";
			this.tsCustomizedBusiness.Size = new System.Drawing.Size(221, 22);
			this.tsCustomizedBusiness.Text = "Customized Business Version";
			this.tsCustomizedBusiness.Click += new System.EventHandler(this.tsCustomizedBusiness_Click);
			// 
			// tsRegister
			// 
			this.tsRegister.Name = "tsRegister";
			this.tsRegister.Size = new System.Drawing.Size(221, 22);
			this.tsRegister.Text = "Register";
			this.tsRegister.Click += new System.EventHandler(this.tsRegister_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(218, 6);
			// 
			// tsPreSales
			// 
			this.tsPreSales.Name = "tsPreSales";
			this.tsPreSales.Size = new System.Drawing.Size(221, 22);
			this.tsPreSales.Text = "Pre-sales Support";
			this.tsPreSales.Click += new System.EventHandler(this.tsPreSales_Click);
			// 
			// tsFAQ
			// 
			this.tsFAQ.Name = "tsFAQ";
			this.tsFAQ.Size = new System.Drawing.Size(221, 22);
			this.tsFAQ.Text = "Frequently Asked Questions";
			this.tsFAQ.Click += new System.EventHandler(this.tsFAQ_Click);
			// 
			// tsReview
			// 
			this.tsReview.Name = "tsReview";
			this.tsReview.Size = new System.Drawing.Size(221, 22);
			this.tsReview.Text = "Product Review";
			this.tsReview.Click += new System.EventHandler(this.tsReview_Click);
			// 
			// tsHelp
			// 
			this.tsHelp.Name = "tsHelp";
			this.tsHelp.Size = new System.Drawing.Size(221, 22);
			this.tsHelp.Text = "Online Help";
			this.tsHelp.Click += new System.EventHandler(this.tsHelp_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(218, 6);
			// 
			// tsLanguage
			// 
			this.tsLanguage.Name = "tsLanguage";
			this.tsLanguage.Size = new System.Drawing.Size(221, 22);
			this.tsLanguage.Text = "Language";
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(218, 6);
			// 
			// tsCheckUpdate
			// 
			this.tsCheckUpdate.Name = "tsCheckUpdate";
			this.tsCheckUpdate.Size = new System.Drawing.Size(221, 22);
			this.tsCheckUpdate.Text = "Check for update";
			this.tsCheckUpdate.Click += new System.EventHandler(this.tsCheckUpdate_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(218, 6);
			// 
			// tsAbout
			// 
			this.tsAbout.Name = "tsAbout";
			this.tsAbout.Size = new System.Drawing.Size(221, 22);
			this.tsAbout.Text = "About";
			this.tsAbout.Click += new System.EventHandler(this.tsAbout_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(210, 6);
			// 
			// miFaceBook
			// 
			this.miFaceBook.Name = "miFaceBook";
			this.miFaceBook.Size = new System.Drawing.Size(213, 22);
			this.miFaceBook.Text = "Follow us on Facebook";
			this.miFaceBook.Click += new System.EventHandler(this.miFaceBook_Click);
			// 
			// miTwitter
			// 
			this.miTwitter.Name = "miTwitter";
			this.miTwitter.Size = new System.Drawing.Size(213, 22);
			this.miTwitter.Text = "Follow us on Twitter";
			this.miTwitter.Click += new System.EventHandler(this.btnTwitter_Click);
			// 
			// mainPageControl
			// 
			this.mainPageControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainPageControl.Location = new System.Drawing.Point(0, 40);
			this.mainPageControl.Name = "mainPageControl";
			this.mainPageControl.Size = new System.Drawing.Size(1130, 626);
			this.mainPageControl.TabIndex = 4;
			this.mainPageControl.TabStop = false;
			// 
			// imgLogo
			// 
			this.imgLogo.Location = new System.Drawing.Point(20, 8);
			this.imgLogo.Name = "imgLogo";
			this.imgLogo.Size = new System.Drawing.Size(87, 23);
			this.imgLogo.SkinName = "imgMainFormLogo";
			this.imgLogo.HitTesting += new DORLAVIO.Ctrls.GControlHitTestEventHandler(this.imgLogo_HitTesting);
			// 
			// lblIConTitle
			// 
			this.lblIConTitle.Font = new System.Drawing.Font("Open Sans", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblIConTitle.AutoSize = true;
			this.lblIConTitle.Location = new System.Drawing.Point(109, 6);
			this.lblIConTitle.Name = "lblIConTitle";
			this.lblIConTitle.Size = new System.Drawing.Size(105, 22);
			this.lblIConTitle.Text = "- Clone";
			this.lblIConTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblIConTitle.HitTesting += new DORLAVIO.Ctrls.GControlHitTestEventHandler(this.lblIConTitle_HitTesting);
			// 
			// btnBuyNow
			// 
			this.btnBuyNow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
			this.btnBuyNow.BackgroundSkin = "TwitterBK";
			this.btnBuyNow.ContentLayout = System.Drawing.ContentAlignment.MiddleRight;
			this.btnBuyNow.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(153)))), ((int)(((byte)(1)))));
			this.btnBuyNow.GlyphSkin = "BuyNowImage";
			this.btnBuyNow.Location = new System.Drawing.Point(920, 5);
			this.btnBuyNow.Name = "btnBuyNow";
			this.btnBuyNow.Size = new System.Drawing.Size(30, 30);
			this.btnBuyNow.TabIndex = 1;
			this.btnBuyNow.ToolTip = "Buy Now";
			this.btnBuyNow.UseSysBackground = false;
			this.btnBuyNow.Click += new System.EventHandler(this.btnBuyNow_Click);
			// 
			// btnFeedBack
			// 
			this.btnFeedBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
			this.btnFeedBack.BackgroundSkin = "";
			this.btnFeedBack.ContentLayout = System.Drawing.ContentAlignment.MiddleRight;
			this.btnFeedBack.GlyphSkin = "BtnFeedback";
			this.btnFeedBack.Location = new System.Drawing.Point(960, 5);
			this.btnFeedBack.Name = "btnFeedBack";
			this.btnFeedBack.Size = new System.Drawing.Size(30, 30);
			this.btnFeedBack.TabIndex = 2;
			this.btnFeedBack.ToolTip = "Feedback";
			this.btnFeedBack.UseSysBackground = false;
			this.btnFeedBack.Visible = false;
			this.btnFeedBack.Click += new System.EventHandler(this.btnFeedback_Click);
			// 
			// btnSupportCenter
			// 
			this.btnSupportCenter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
			this.btnSupportCenter.BackgroundSkin = "";
			this.btnSupportCenter.ContentLayout = System.Drawing.ContentAlignment.MiddleRight;
			this.btnSupportCenter.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(153)))), ((int)(((byte)(1)))));
			this.btnSupportCenter.GlyphSkin = "btnSupportCenter";
			this.btnSupportCenter.Location = new System.Drawing.Point(1000, 5);
			this.btnSupportCenter.Name = "btnSupportCenter";
			this.btnSupportCenter.Size = new System.Drawing.Size(30, 30);
			this.btnSupportCenter.TabIndex = 3;
			this.btnSupportCenter.UseSysBackground = false;
			this.btnSupportCenter.Click += new System.EventHandler(this.btnSupportCenter_Click);
			// 
			// btnUserLogon
			// 
			this.btnUserLogon.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
			this.btnUserLogon.BackgroundSkin = "";
			this.btnUserLogon.GlyphSkin = "UserLogon";
			this.btnUserLogon.Location = new System.Drawing.Point(960, 5);
			this.btnUserLogon.Name = "btnUserLogon";
			this.btnUserLogon.Size = new System.Drawing.Size(30, 30);
			this.btnUserLogon.TabIndex = 2;
			this.btnUserLogon.ToolTip = "Login";
			this.btnUserLogon.UseSysBackground = false;
			this.btnUserLogon.Click += new System.EventHandler(this.btnUserLogon_Click);
			// 
			// menuStripMain
			// 
			this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mainToolStripMenuItem,
            this.windowToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.menuStripMain.Location = new System.Drawing.Point(0, 30);
			this.menuStripMain.Name = "menuStripMain";
			this.menuStripMain.Size = new System.Drawing.Size(916, 25);
			this.menuStripMain.TabIndex = 0;
			this.menuStripMain.Text = "menuStripMain";
			// 
			// mainToolStripMenuItem
			// 
			this.mainToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mainPurchase,
            this.mainRegister,
            this.mainStripSeparator1,
            this.mainHide,
            this.mainStripSeparator2,
            this.mainQuit});
			this.mainToolStripMenuItem.Name = "mainToolStripMenuItem";
			this.mainToolStripMenuItem.Size = new System.Drawing.Size(108, 21);
			this.mainToolStripMenuItem.Text = "MainMenuItem";
			// 
			// mainPurchase
			// 
			this.mainPurchase.Name = "mainPurchase";
			this.mainPurchase.Size = new System.Drawing.Size(263, 22);
			this.mainPurchase.Text = "Purchase";
			this.mainPurchase.Click += new System.EventHandler(this.btnBuyNow_Click);
			// 
			// mainRegister
			// 
			this.mainRegister.Name = "mainRegister";
			this.mainRegister.Size = new System.Drawing.Size(263, 22);
			this.mainRegister.Text = "Register";
			this.mainRegister.Click += new System.EventHandler(this.tsRegister_Click);
			// 
			// mainStripSeparator1
			// 
			this.mainStripSeparator1.Name = "mainStripSeparator1";
			this.mainStripSeparator1.Size = new System.Drawing.Size(260, 6);
			// 
			// mainHide
			// 
			this.mainHide.Name = "mainHide";
			this.mainHide.Size = new System.Drawing.Size(263, 22);
			this.mainHide.Tag = "MacSystemMenu_Hide";
			this.mainHide.Text = "Hide dr.rallalin-Switch";
			// 
			// mainStripSeparator2
			// 
			this.mainStripSeparator2.Name = "mainStripSeparator2";
			this.mainStripSeparator2.Size = new System.Drawing.Size(260, 6);
			// 
			// mainQuit
			// 
			this.mainQuit.Name = "mainQuit";
			this.mainQuit.Size = new System.Drawing.Size(263, 22);
			this.mainQuit.Tag = "MacSystemMenu_Quit";
			this.mainQuit.Text = "Quit dr.rallalin-Switch";
			// 
			// windowToolStripMenuItem
			// 
			this.windowToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.windowMinimize,
            this.windowStripSeparator1,
            this.windowProgram});
			this.windowToolStripMenuItem.Name = "windowToolStripMenuItem";
			this.windowToolStripMenuItem.Size = new System.Drawing.Size(67, 21);
			this.windowToolStripMenuItem.Text = "Window";
			// 
			// windowMinimize
			// 
			this.windowMinimize.Name = "windowMinimize";
			this.windowMinimize.Size = new System.Drawing.Size(232, 22);
			this.windowMinimize.Tag = "MacSystemMenu_Minimize";
			this.windowMinimize.Text = "Minimize";
			// 
			// windowStripSeparator1
			// 
			this.windowStripSeparator1.Name = "windowStripSeparator1";
			this.windowStripSeparator1.Size = new System.Drawing.Size(229, 6);
			// 
			// windowProgram
			// 
			this.windowProgram.Name = "windowProgram";
			this.windowProgram.Size = new System.Drawing.Size(232, 22);
			this.windowProgram.Tag = "MacSystemMenu_Zoom";
			this.windowProgram.Text = "Bring All to Front";
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpSupportCenter,
            this.helpFeedBack});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(47, 21);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// helpFeedBack
			// 
			this.helpFeedBack.Name = "helpFeedBack";
			this.helpFeedBack.Size = new System.Drawing.Size(238, 22);
			this.helpFeedBack.Text = "Feedback";
			this.helpFeedBack.Click += new System.EventHandler(this.miFeedback_Click);
			// 
			// helpSupportCenter
			// 
			this.helpSupportCenter.Name = "helpSupportCenter";
			this.helpSupportCenter.Size = new System.Drawing.Size(238, 22);
			this.helpSupportCenter.Text = "Support Center";
			this.helpSupportCenter.Click += new System.EventHandler(this.miSupportCenter_Click);
			// 
			// TransferMainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(1130, 666);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.FullSkin = true;
			this.Controls.Add(this.menuStripMain);
			this.GControls.Add(this.mainPageControl);
			this.GControls.Add(this.imgLogo);
			this.GControls.Add(this.lblIConTitle);
			this.GControls.Add(this.btnBuyNow);
			this.GControls.Add(this.btnFeedBack);
			this.GControls.Add(this.btnSupportCenter);
			this.GControls.Add(this.btnUserLogon);
			this.MaximizeBox = false;
			this.Name = "TransferMainForm";
			this.Padding = new System.Windows.Forms.Padding(0, 40, 0, 0);
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.SkinName = "PhontransferMainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Syromex MobileTrans";
			this.mainContextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mainPageControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imgLogo)).EndInit();
			this.ResumeLayout(false);

	}
}
