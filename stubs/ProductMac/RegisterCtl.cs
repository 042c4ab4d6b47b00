// Stand-in for the register window framework (Product.Registration.RegisterCtl): the register
// and launch windows, the product links, and registration through its manager, which refuses
// every code.
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Product.Registration.Manager;

namespace Product.Registration
{
	public class RegisterCtl : NSObject
	{
		private readonly NSWindow regWnd = new NSWindow { Title = "Register" };
		private readonly NSWindow launchWnd = new NSWindow { Title = "Launch" };

		public RegisterCtl()
		{
			regWnd.WillClose += (sender, e) =>
			{
				if (NSApplication.SharedApplication != null)
					NSApplication.SharedApplication.EndSheet(regWnd);
			};
		}

		public IMRegisterMgr Delegate { get; set; }

		/// <summary>
		/// The window the register sheet is attached to when it is opened from elsewhere.
		/// </summary>
		public NSWindow FirstWindow { get; set; }

		public NSWindow RegWnd
		{
			get { return regWnd; }
		}

		public NSWindow LaunchWnd
		{
			get { return launchWnd; }
		}

		public bool IsForlaunch { get; set; }

		public bool Registered { get; private set; }

		/// <summary>
		/// The reason the last registration attempt failed, or null.
		/// </summary>
		public string LastError { get; private set; }

		/// <summary>
		/// Reads the registration state from the manager again.
		/// </summary>
		public void UpdateState()
		{
			IMRegisterMgr manager = Delegate;
			Registered = manager != null && manager.IsRegistered();
		}

		/// <summary>
		/// Shows the register window as a sheet on the sender's window, or on FirstWindow.
		/// </summary>
		public void ShowRegisterSheet(NSObject sender)
		{
			UpdateState();
			NSWindow docWindow = sender as NSWindow ?? FirstWindow;
			if (docWindow == null)
				regWnd.MakeKeyAndOrderFront(this);
			else
				NSApplication.SharedApplication.BeginSheet(regWnd, docWindow);
		}

		/// <summary>
		/// Registers with the e-mail address and code, as the register window's button does; the
		/// manager refuses every code, so this answers false and keeps the reason.
		/// </summary>
		public bool Register(string email, string code)
		{
			IMRegisterMgr manager = Delegate;
			if (manager != null && manager.Verify(email, code))
			{
				LastError = null;
				UpdateState();
				NSNotificationCenter.DefaultCenter.PostNotificationName("RegistrationDidChangeNotification", this);
				return true;
			}
			LastError = "The registration code is not valid for " + email + ".";
			return false;
		}

		/// <summary>
		/// The product setting (a link) of that name from the bundle's Info.plist, or null.
		/// </summary>
		public string objectForKey(string key)
		{
			NSObject value = NSBundle.MainBundle.ObjectForInfoDictionary(key);
			return value == null ? null : value.ToString();
		}

		public void ClickBuyURL(NSObject sender)
		{
			OpenSetting("BuyURL");
		}

		public void ClickSupportURL(NSObject sender)
		{
			OpenSetting("SupportURL");
		}

		public void ClickHelpOnlineURL(NSObject sender)
		{
			OpenSetting("HelpOnlineURL");
		}

		private bool OpenSetting(string key)
		{
			string url = objectForKey(key);
			if (string.IsNullOrEmpty(url))
			{
				Console.WriteLine("No {0} is set in Info.plist.", key);
				return false;
			}
			return NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
		}
	}
}
