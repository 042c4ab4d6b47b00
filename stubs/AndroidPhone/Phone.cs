// Stand-in for an Android phone + adb server: the phone's state (properties, packages, files,
// the daemon app, contents) as the seed gives it and the requests change it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace AndroidPhone
{
	/// <summary>
	/// An installed package.
	/// </summary>
	internal sealed class Package
	{
		public string Name;
		public string VersionName;
		public int VersionCode;
		public bool IsSystem;
		public string ApkPath;
	}

	/// <summary>
	/// A service listening on one of the phone's TCP ports (reached through an adb forward).
	/// </summary>
	internal interface IPortService
	{
		void Accept(Socket socket);
	}

	/// <summary>
	/// The phone. Everything it holds is guarded by Sync unless a member says otherwise.
	/// </summary>
	internal sealed class Phone
	{
		public readonly object Sync = new object();

		private readonly string serial;
		private bool authorized;
		private bool listed = true;
		private readonly SortedDictionary<string, string> props = new SortedDictionary<string, string>(StringComparer.Ordinal);
		private readonly SortedDictionary<string, Package> packages = new SortedDictionary<string, Package>(StringComparer.Ordinal);
		private readonly Dictionary<int, IPortService> ports = new Dictionary<int, IPortService>();
		private readonly FileSystem files = new FileSystem();
		private readonly Contents contents;
		private readonly Dictionary<string, string> hardware = new Dictionary<string, string>(StringComparer.Ordinal);
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.Ordinal);
		private long dataSize;
		private long sdCardSize;

		// The daemon app: its package, the port it listens on, the intent actions that start and
		// stop it, and the running instance.
		private string daemonPackage;
		private int daemonPort;
		private string daemonStartAction;
		private string daemonStopAction;
		private string daemonServiceAction;
		private Daemon daemon;

		private Phone(string serial)
		{
			this.serial = serial;
			this.contents = new Contents();
		}

		public string Serial
		{
			get { return serial; }
		}

		public FileSystem Files
		{
			get { return files; }
		}

		public Contents Contents
		{
			get { return contents; }
		}

		/// <summary>
		/// Reads the seed (see seed.xml for its form).
		/// </summary>
		public static Phone Load(string seedPath)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(seedPath);
			XmlElement root = doc.DocumentElement;
			Phone phone = new Phone(Attr(root, "serial", "127.0.0.1:5555"));
			phone.authorized = Attr(root, "authorized", "true") == "true";

			foreach (XmlElement e in Children(root))
			{
				switch (e.Name)
				{
					case "prop":
						phone.props[e.GetAttribute("name")] = e.GetAttribute("value");
						break;
					case "setting":
						phone.settings[e.GetAttribute("name")] = e.GetAttribute("value");
						break;
					case "hardware":
						foreach (XmlAttribute a in e.Attributes)
						{
							phone.hardware[a.Name] = a.Value;
						}
						break;
					case "storage":
						phone.dataSize = long.Parse(Attr(e, "data", "0"), CultureInfo.InvariantCulture);
						phone.sdCardSize = long.Parse(Attr(e, "sdcard", "0"), CultureInfo.InvariantCulture);
						break;
					case "daemon":
						phone.daemonPackage = e.GetAttribute("package");
						phone.daemonPort = int.Parse(e.GetAttribute("port"), CultureInfo.InvariantCulture);
						phone.daemonStartAction = e.GetAttribute("startAction");
						phone.daemonStopAction = e.GetAttribute("stopAction");
						phone.daemonServiceAction = e.GetAttribute("serviceAction");
						break;
					case "package":
						Package package = new Package();
						package.Name = e.GetAttribute("name");
						package.VersionName = e.GetAttribute("versionName");
						package.VersionCode = int.Parse(Attr(e, "versionCode", "1"), CultureInfo.InvariantCulture);
						package.IsSystem = Attr(e, "system", "false") == "true";
						package.ApkPath = (package.IsSystem ? "/system/app/" : "/data/app/") + package.Name + "-1/base.apk";
						phone.packages[package.Name] = package;
						break;
					case "file":
						phone.files.Write(e.GetAttribute("path"), FileData(e), Time(e));
						break;
					default:
						phone.contents.LoadSeed(e);
						break;
				}
			}
			return phone;
		}

		private static string Attr(XmlElement e, string name, string fallback)
		{
			return e.HasAttribute(name) ? e.GetAttribute(name) : fallback;
		}

		internal static IEnumerable<XmlElement> Children(XmlElement e)
		{
			foreach (XmlNode node in e.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child != null)
				{
					yield return child;
				}
			}
		}

		/// <summary>
		/// A seeded file's bytes: its base64 attribute, else its text, else as many bytes as its
		/// size attribute says (a repeating pattern).
		/// </summary>
		private static byte[] FileData(XmlElement e)
		{
			if (e.HasAttribute("base64"))
			{
				return Convert.FromBase64String(e.GetAttribute("base64"));
			}
			if (e.HasAttribute("size"))
			{
				byte[] data = new byte[long.Parse(e.GetAttribute("size"), CultureInfo.InvariantCulture)];
				for (int i = 0; i < data.Length; i++)
				{
					data[i] = (byte)(i * 31 + 7);
				}
				return data;
			}
			return Encoding.UTF8.GetBytes(e.InnerText);
		}

		private static DateTime Time(XmlElement e)
		{
			if (e.HasAttribute("time"))
			{
				return XmlConvert.ToDateTime(e.GetAttribute("time"), XmlDateTimeSerializationMode.Utc);
			}
			return DateTime.UtcNow;
		}

		#region adb state

		/// <summary>
		/// The adb state text ("device" or "unauthorized"), or null when the adb server does not
		/// list the phone (after a disconnect).
		/// </summary>
		public string AdbState
		{
			get
			{
				lock (Sync)
				{
					if (!listed)
					{
						return null;
					}
					return authorized ? "device" : "unauthorized";
				}
			}
		}

		public void SetAuthorized(bool value)
		{
			lock (Sync)
			{
				authorized = value;
			}
		}

		public void SetListed(bool value)
		{
			lock (Sync)
			{
				listed = value;
			}
		}

		#endregion

		#region properties and hardware

		public string GetProp(string name)
		{
			lock (Sync)
			{
				string value;
				return props.TryGetValue(name, out value) ? value : string.Empty;
			}
		}

		public List<KeyValuePair<string, string>> GetProps()
		{
			lock (Sync)
			{
				return new List<KeyValuePair<string, string>>(props);
			}
		}

		public string GetHardware(string name)
		{
			lock (Sync)
			{
				string value;
				return hardware.TryGetValue(name, out value) ? value : string.Empty;
			}
		}

		/// <summary>
		/// A system setting (Settings.System, Secure and Global in one), or null.
		/// </summary>
		public string GetSetting(string name)
		{
			lock (Sync)
			{
				string value;
				return settings.TryGetValue(name, out value) ? value : null;
			}
		}

		public void SetSetting(string name, string value)
		{
			lock (Sync)
			{
				settings[name] = value;
			}
		}

		public long DataSize
		{
			get { return dataSize; }
		}

		public long SdCardSize
		{
			get { return sdCardSize; }
		}

		/// <summary>
		/// Free bytes of the phone memory: its size less the installed apps and the files kept
		/// in /data.
		/// </summary>
		public long DataFree
		{
			get { return Math.Max(0, dataSize - files.UsedBytes("/data")); }
		}

		public long SdCardFree
		{
			get { return Math.Max(0, sdCardSize - files.UsedBytes(FileSystem.SdCard)); }
		}

		#endregion

		#region packages

		public Package GetPackage(string name)
		{
			lock (Sync)
			{
				Package package;
				return packages.TryGetValue(name, out package) ? package : null;
			}
		}

		public List<Package> GetPackages()
		{
			lock (Sync)
			{
				return new List<Package>(packages.Values);
			}
		}

		/// <summary>
		/// Installs (or replaces) a package from an APK's manifest facts.
		/// </summary>
		public void Install(string name, string versionName, int versionCode, byte[] apk)
		{
			Package package = new Package { Name = name, VersionName = versionName, VersionCode = versionCode, ApkPath = "/data/app/" + name + "-1/base.apk" };
			files.Write(package.ApkPath, apk, DateTime.UtcNow);
			lock (Sync)
			{
				packages[name] = package;
			}
		}

		/// <summary>
		/// Removes an installed app (not a system one); a running daemon of it stops.
		/// </summary>
		public bool Uninstall(string name)
		{
			Package package;
			lock (Sync)
			{
				if (!packages.TryGetValue(name, out package) || package.IsSystem)
				{
					return false;
				}
				packages.Remove(name);
			}
			files.Delete(FileSystem.GetParent(package.ApkPath), true);
			ForceStop(name);
			return true;
		}

		#endregion

		#region activities and the daemon app

		/// <summary>
		/// Starts what an intent names (an action, or a package/class component): the daemon app
		/// when it is installed and the intent is its start intent, or its stop intent. False when
		/// nothing on the phone answers the intent.
		/// </summary>
		public bool StartActivity(string action, string component)
		{
			lock (Sync)
			{
				if (daemonPackage == null || !packages.ContainsKey(daemonPackage))
				{
					return false;
				}
				bool isStart = action != null ? action.Length > 0 && action == daemonStartAction : component != null && component.StartsWith(daemonPackage + "/", StringComparison.Ordinal);
				bool isStop = action != null && action.Length > 0 && action == daemonStopAction;
				if (isStart)
				{
					if (daemon == null)
					{
						daemon = new Daemon(this, packages[daemonPackage]);
						ports[daemonPort] = daemon;
					}
					return true;
				}
				if (isStop)
				{
					StopDaemon();
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Whether an installed app has a service for the intent action.
		/// </summary>
		public bool HasService(string action)
		{
			lock (Sync)
			{
				return daemonPackage != null && packages.ContainsKey(daemonPackage) && !string.IsNullOrEmpty(action) && action == daemonServiceAction;
			}
		}

		public bool IsDaemonPackage(string name)
		{
			lock (Sync)
			{
				return name == daemonPackage;
			}
		}

		public void ForceStop(string packageName)
		{
			lock (Sync)
			{
				if (packageName == daemonPackage)
				{
					StopDaemon();
				}
			}
		}

		private void StopDaemon()
		{
			Daemon running = daemon;
			if (running != null)
			{
				daemon = null;
				ports.Remove(daemonPort);
				running.Stop();
			}
		}

		#endregion

		#region ports

		/// <summary>
		/// Hands a connection to the service listening on the phone's port; with none listening
		/// the connection is closed, as a refused connection through a forward is.
		/// </summary>
		public void ConnectPort(int port, Socket socket)
		{
			IPortService service;
			lock (Sync)
			{
				ports.TryGetValue(port, out service);
			}
			if (service != null)
			{
				service.Accept(socket);
			}
			else
			{
				socket.Close();
			}
		}

		public void Listen(int port, IPortService service)
		{
			lock (Sync)
			{
				ports[port] = service;
			}
		}

		public void Unlisten(int port, IPortService service)
		{
			lock (Sync)
			{
				IPortService current;
				if (ports.TryGetValue(port, out current) && current == service)
				{
					ports.Remove(port);
				}
			}
		}

		#endregion

		/// <summary>
		/// The phone goes away: its daemon stops.
		/// </summary>
		public void Shutdown()
		{
			lock (Sync)
			{
				StopDaemon();
			}
		}
	}
}
