using System;
using System.Reflection;
using System.Windows.Forms;
using DORLAVIO.Localization;
using Syromex.DraveBex.Common.MsgBox;

namespace ZALRELIN.Addins
{
	/// <summary>
	/// The program as an add-in of the tool kit: its identity, the host that started it (none when
	/// it runs on its own) and the caller that starts the kit's other add-ins. The program
	/// registers its one client with InitClient before its main window is made.
	/// </summary>
	public abstract class AddinClient : IAddinClient, IAddinClient2
	{
		private static AddinClient current;
		private static IAddinClientCaller addinCaller;

		private readonly string id;
		private IAddinHost host;

		public event EventHandler ApplicationExit;
		public event EventHandler AllowQuitChanged;
		public event EventHandler PageChanged;

		protected AddinClient(string id)
		{
			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException("id");
			this.id = id;
		}

		/// <summary>
		/// The client the program registered, null before InitClient.
		/// </summary>
		public static AddinClient Current
		{
			get { return current; }
		}

		/// <summary>
		/// Starts the kit's other add-ins. Unless the program sets its own, the host's caller
		/// service is asked, and without a host the add-in is reported as not available.
		/// </summary>
		public static IAddinClientCaller AddinCaller
		{
			get
			{
				if (addinCaller == null)
					addinCaller = new HostAddinCaller();
				return addinCaller;
			}
			set { addinCaller = value; }
		}

		/// <summary>
		/// Registers the program's client; the client's ApplicationExit is raised when the
		/// program's message loop ends.
		/// </summary>
		public static void InitClient(AddinClient client)
		{
			if (client == null)
				throw new ArgumentNullException("client");
			if (current != null)
				Application.ApplicationExit -= current.OnApplicationExit;
			current = client;
			Application.ApplicationExit += client.OnApplicationExit;
		}

		/// <summary>
		/// The host that started this client, null when the program runs on its own.
		/// </summary>
		public IAddinHost Host
		{
			get { return this.host; }
		}

		public string Id
		{
			get { return this.id; }
		}

		public string Name
		{
			get { return Application.ProductName; }
		}

		public string Description
		{
			get
			{
				Assembly assembly = Assembly.GetEntryAssembly() ?? GetType().Assembly;
				AssemblyDescriptionAttribute description = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyDescriptionAttribute));
				return description != null ? description.Description : string.Empty;
			}
		}

		public string Version
		{
			get { return Application.ProductVersion; }
		}

		public string MainModulePath
		{
			get { return Application.ExecutablePath; }
		}

		public string ActiveLanguage
		{
			get { return ML.ActiveLanguageId; }
			set { ML.LoadLangResById(value); }
		}

		public virtual AddinRunMode RunMode
		{
			get { return AddinRunMode.Auto; }
		}

		/// <summary>
		/// Called by a host that runs this client: the client takes the host's language.
		/// </summary>
		public virtual bool Start(IAddinHost host, string clientId, string args)
		{
			if (host == null)
				throw new ArgumentNullException("host");
			if (!string.IsNullOrEmpty(clientId) && !string.Equals(clientId, this.id, StringComparison.OrdinalIgnoreCase))
				return false;
			this.host = host;
			if (!string.IsNullOrEmpty(host.ActiveLanguage))
				ActiveLanguage = host.ActiveLanguage;
			return true;
		}

		/// <summary>
		/// Called by the host at shutdown: ends the program's message loop.
		/// </summary>
		public virtual bool Exit()
		{
			Application.Exit();
			this.host = null;
			return true;
		}

		/// <summary>
		/// The filter of host messages; a client filters none unless it overrides this.
		/// </summary>
		public virtual IAddinMessageFilter GetMessageFilter()
		{
			return null;
		}

		public abstract IAddinForm GetMainForm();

		public abstract IAddinContainerControl GetMainControl();

		protected virtual void OnAllowQuitChanged(EventArgs e)
		{
			EventHandler handler = AllowQuitChanged;
			if (handler != null)
				handler(this, e);
		}

		protected virtual void OnPageChanged(EventArgs e)
		{
			EventHandler handler = PageChanged;
			if (handler != null)
				handler(this, e);
		}

		private void OnApplicationExit(object sender, EventArgs e)
		{
			EventHandler handler = ApplicationExit;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Starts an add-in through the caller service of the host; with no host, or a host
		/// without that service, the user is told the add-in isn't available.
		/// </summary>
		private sealed class HostAddinCaller : IAddinClientCaller
		{
			public bool RunAddin(string addinId, bool exitCurrent)
			{
				AddinClient client = current;
				IAddinHost host = client != null ? client.Host : null;
				IAddinClientCaller service = null;
				if (host != null && host.Provider != null)
					service = host.Provider.GetService(typeof(IAddinClientCaller)) as IAddinClientCaller;
				if (service != null && service.RunAddin(addinId, exitCurrent))
				{
					if (exitCurrent)
						client.Exit();
					return true;
				}
				string text = ML.GetText("INF_NoOtherSubmodel", "{0} is not available now, please download it first.");
				MsgBox.Show(null, string.Format(text, addinId), MsgBoxType.OK, MessageBoxIcon.Information);
				return false;
			}
		}
	}
}
