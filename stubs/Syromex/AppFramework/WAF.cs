// Stand-in for Syromex.AppFramework.Foundation.WAF (the account and licence framework the program
// starts with). It keeps the settings the program makes and asks the refusing licence-server
// stand-in for everything: nobody can log on, nothing is licensed, every check answers Trial.
using System;
using System.Drawing;
using System.Windows.Forms;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Foundation
{
	public enum FeatureBuyType
	{
		Buy,
		Renew
	}

	public class FeatureShowingEventArgs : EventArgs
	{
		private readonly string functionId;
		private readonly FeatureBuyType buyType;

		public FeatureShowingEventArgs(string functionId, FeatureBuyType buyType)
		{
			this.functionId = functionId;
			this.buyType = buyType;
		}

		public string FunctionId
		{
			get { return this.functionId; }
		}

		public FeatureBuyType BuyType
		{
			get { return this.buyType; }
		}
	}

	public delegate void FeatureShowingEventHandler(object sender, FeatureShowingEventArgs e);

	/// <summary>
	/// A licence held for a purchase.
	/// </summary>
	public class WAFLicenseInfo
	{
		public LicenseType LicenseType { get; set; }
		public int UsableNumber { get; set; }
		public int RemainingNumber { get; set; }
	}

	/// <summary>
	/// The logged-on account; its Email is empty while nobody is logged on.
	/// </summary>
	public class WAFMember
	{
		private readonly string email;

		public WAFMember(string email)
		{
			this.email = email ?? string.Empty;
		}

		public string Email
		{
			get { return this.email; }
		}
	}

	public static class WAF
	{
		private static readonly WAFMember nobody = new WAFMember(string.Empty);
		private static WAFMember member;
		private static string productName;
		private static string activeLanguage;

		/// <summary>
		/// Raised when another start of the program asks this one to come to the front; the
		/// stand-in has no such channel, so it is never raised.
		/// </summary>
		public static event EventHandler Execute;
		/// <summary>
		/// Raised when the framework's own pages ask for a feature's buy page; the stand-in shows
		/// no such pages, so it is never raised.
		/// </summary>
		public static event FeatureShowingEventHandler FeatureShow;
		public static event EventHandler MemberStatusChanged;
		public static event EventHandler MemberLicenseChanged;

		public static Color Color { get; set; }
		public static string LogPath { get; set; }
		public static string[] AutoLaunches { get; set; }

		public static string ProductName
		{
			get { return productName; }
		}

		public static string ActiveLanguage
		{
			get { return activeLanguage; }
			set { activeLanguage = value; }
		}

		public static bool HasLogon
		{
			get { return member != null; }
		}

		/// <summary>
		/// The logged-on member, or a member with an empty Email while nobody is logged on.
		/// </summary>
		public static WAFMember LogonMember
		{
			get { return member ?? nobody; }
		}

		public static void OnStart(string product, string language)
		{
			productName = product;
			activeLanguage = language;
		}

		/// <summary>
		/// Called when the main window is up.
		/// </summary>
		public static void OnSpring(string product)
		{
			if (!string.IsNullOrEmpty(product))
				productName = product;
		}

		public static void OnExit()
		{
			Logout(null);
		}

		public static AuthorizationStatus CheckAuth(string purchaseId)
		{
			return CheckAuth(purchaseId, null);
		}

		public static AuthorizationStatus CheckAuth(string purchaseId, string deviceId)
		{
			return LicenseServer.GetStatus(purchaseId, deviceId);
		}

		public static WAFLicenseInfo GetLicense(string purchaseId)
		{
			return LicenseServer.GetLicense(purchaseId);
		}

		/// <summary>
		/// Registers a device against a purchase; true when the server accepted it.
		/// </summary>
		public static bool UpdateAuth(string purchaseId, string deviceId)
		{
			string errorText;
			return LicenseServer.Register(purchaseId, deviceId, out errorText);
		}

		/// <summary>
		/// Logs on with an email and a code; the task completes Done or Failed.
		/// </summary>
		public static IAsyncTask Login(int productId, string email, string code, object userState)
		{
			return new FunctionTask(delegate
			{
				string errorText;
				if (LicenseServer.Login(email, code, out errorText))
				{
					SetMember(new WAFMember(email));
					return new AsyncTaskCompletedEventArgs(TaskCompletedStatus.Done);
				}
				System.Diagnostics.Trace.WriteLine("Login failed: " + errorText);
				return new AsyncTaskCompletedEventArgs(TaskCompletedStatus.Failed);
			});
		}

		public static void Logout(object userState)
		{
			if (member != null)
				SetMember(null);
		}

		/// <summary>
		/// Shows the log-on dialog over the given window.
		/// </summary>
		public static void ShowLoginForm(IntPtr owner)
		{
			using (LoginForm form = new LoginForm())
			{
				if (form.ShowDialog(NativeWindow.FromHandle(owner)) == DialogResult.OK)
				{
					string errorText;
					if (LicenseServer.Login(form.Email, form.Password, out errorText))
						SetMember(new WAFMember(form.Email));
					else
						MessageBox.Show(NativeWindow.FromHandle(owner), errorText, form.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		/// <summary>
		/// Shows the logged-on member's account.
		/// </summary>
		public static void ShowMemberForm(IntPtr owner)
		{
			WAFMember current = LogonMember;
			if (!HasLogon)
			{
				ShowLoginForm(owner);
				return;
			}
			if (MessageBox.Show(NativeWindow.FromHandle(owner), current.Email, "Account", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.Cancel)
				Logout(null);
		}

		private static void SetMember(WAFMember value)
		{
			member = value;
			EventHandler status = MemberStatusChanged;
			if (status != null)
				status(null, EventArgs.Empty);
			EventHandler license = MemberLicenseChanged;
			if (license != null)
				license(null, EventArgs.Empty);
		}
	}
}
