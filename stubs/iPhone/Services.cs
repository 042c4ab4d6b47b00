// Stand-in phone (see iPhone.csproj): the services lockdown starts, and the two small ones: the
// app installer (com.apple.mobile.installation_proxy: Browse and Lookup over the phone's app
// list; Archive makes an app's package under the media folder's ApplicationArchives, Install
// takes a package from the media folder into the list, Uninstall and RemoveArchive remove) and
// the notification proxy (com.apple.mobile.notification_proxy: posted notifications go to the
// observers on other connections).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Claunia.PropertyList;

namespace StandIn.Phone
{
	internal static class Services
	{
		public const string Afc = "com.apple.afc";
		public const string Backup2 = "com.apple.mobilebackup2";
		public const string InstallationProxy = "com.apple.mobile.installation_proxy";
		public const string NotificationProxy = "com.apple.mobile.notification_proxy";

		public static void Serve(Phone phone, string service, Stream stream)
		{
			try
			{
				switch (service)
				{
					case Afc:
						new AfcService(phone).Serve(stream);
						break;
					case Backup2:
						new MobileBackup2(phone).Serve(stream);
						break;
					case InstallationProxy:
						ServeInstaller(phone, stream);
						break;
					case NotificationProxy:
						new NotificationProxy().Serve(stream);
						break;
				}
			}
			catch (EndOfStreamException)
			{
				// The host closed the service connection.
			}
			catch (IOException)
			{
				// The host closed the service connection.
			}
		}

		#region installation proxy

		private static void ServeInstaller(Phone phone, Stream stream)
		{
			PlistStream packets = new PlistStream(stream);
			while (true)
			{
				NSDictionary request = packets.Receive() as NSDictionary;
				if (request == null)
				{
					return;
				}
				string command = Plist.GetString(request, "Command");
				NSDictionary options = Plist.GetDict(request, "ClientOptions");
				switch (command)
				{
					case "Browse":
						Browse(phone, packets, options);
						break;
					case "Lookup":
						Lookup(phone, packets, options);
						break;
					case "Archive":
						Archive(phone, packets, Plist.GetString(request, "ApplicationIdentifier"));
						break;
					case "RemoveArchive":
						File.Delete(ArchivePath(phone, Plist.GetString(request, "ApplicationIdentifier")));
						Complete(packets);
						break;
					case "Install":
						Install(phone, packets, Plist.GetString(request, "PackagePath"));
						break;
					case "Uninstall":
						Uninstall(phone, packets, Plist.GetString(request, "ApplicationIdentifier"));
						break;
					default:
						{
							NSDictionary reply = new NSDictionary();
							reply["Error"] = new NSString("UnknownCommand");
							reply["ErrorDescription"] = new NSString("The phone does not run " + command + ".");
							reply["Status"] = new NSString("Complete");
							packets.SendXml(reply);
							break;
						}
				}
			}
		}

		private static List<NSDictionary> SelectApps(Phone phone, string type, NSArray bundleIds)
		{
			List<NSDictionary> apps = new List<NSDictionary>();
			foreach (NSObject item in phone.LoadApps())
			{
				NSDictionary app = item as NSDictionary;
				if (app == null)
				{
					continue;
				}
				string appType = Plist.GetString(app, "ApplicationType");
				if (!string.IsNullOrEmpty(type) && type != "Any" && type != appType)
				{
					continue;
				}
				if (bundleIds != null && !bundleIds.Contains(new NSString(Plist.GetString(app, "CFBundleIdentifier"))))
				{
					continue;
				}
				apps.Add(app);
			}
			return apps;
		}

		private static NSDictionary Attributes(NSDictionary app, NSArray wanted)
		{
			if (wanted == null)
			{
				return app;
			}
			NSDictionary result = new NSDictionary();
			foreach (NSObject key in wanted)
			{
				NSString name = key as NSString;
				NSObject value;
				if (name != null && app.TryGetValue(name.Content, out value))
				{
					result[name.Content] = value;
				}
			}
			return result;
		}

		/// <summary>
		/// The apps of the asked type in one list, then Complete.
		/// </summary>
		private static void Browse(Phone phone, PlistStream packets, NSDictionary options)
		{
			NSObject wanted = null;
			if (options != null)
			{
				options.TryGetValue("ReturnAttributes", out wanted);
			}
			List<NSDictionary> apps = SelectApps(phone, Plist.GetString(options, "ApplicationType"), null);
			NSArray list = new NSArray();
			foreach (NSDictionary app in apps)
			{
				list.Add(Attributes(app, wanted as NSArray));
			}
			if (apps.Count > 0)
			{
				NSDictionary page = new NSDictionary();
				page["CurrentAmount"] = new NSNumber(apps.Count);
				page["CurrentIndex"] = new NSNumber(0);
				page["CurrentList"] = list;
				page["Status"] = new NSString("BrowsingApplications");
				page["Total"] = new NSNumber(apps.Count);
				packets.SendXml(page);
			}
			Complete(packets);
		}

		/// <summary>
		/// LookupResult: the asked apps by bundle id, each with its containers and entitlements.
		/// </summary>
		private static void Lookup(Phone phone, PlistStream packets, NSDictionary options)
		{
			NSObject ids = null;
			if (options != null)
			{
				options.TryGetValue("BundleIDs", out ids);
			}
			NSDictionary result = new NSDictionary();
			foreach (NSDictionary app in SelectApps(phone, "Any", ids as NSArray))
			{
				result[Plist.GetString(app, "CFBundleIdentifier")] = app;
			}
			NSDictionary reply = new NSDictionary();
			reply["LookupResult"] = result;
			reply["Status"] = new NSString("Complete");
			packets.SendXml(reply);
		}

		private static readonly Regex bundleInfoEntry = new Regex(@"^Payload/[^/]+\.app/Info\.plist$", RegexOptions.IgnoreCase);

		/// <summary>
		/// The keys of an app that its package's Info.plist carries.
		/// </summary>
		private static readonly string[] bundleKeys = { "CFBundleIdentifier", "CFBundleDisplayName", "CFBundleName", "CFBundleVersion", "CFBundleShortVersionString" };

		private static void Complete(PlistStream packets)
		{
			NSDictionary done = new NSDictionary();
			done["Status"] = new NSString("Complete");
			packets.SendXml(done);
		}

		private static void Fail(PlistStream packets, string error, string description)
		{
			NSDictionary reply = new NSDictionary();
			reply["Error"] = new NSString(error);
			reply["ErrorDescription"] = new NSString(description);
			packets.SendXml(reply);
		}

		private static void Progress(PlistStream packets, string status, int percent)
		{
			NSDictionary reply = new NSDictionary();
			reply["PercentComplete"] = new NSNumber(percent);
			reply["Status"] = new NSString(status);
			packets.SendXml(reply);
		}

		private static string ArchivePath(Phone phone, string bundleId)
		{
			return Path.Combine(phone.MediaDir, "ApplicationArchives", bundleId + ".zip");
		}

		private static NSDictionary FindApp(NSArray apps, string bundleId)
		{
			foreach (NSObject item in apps)
			{
				NSDictionary app = item as NSDictionary;
				if (app != null && Plist.GetString(app, "CFBundleIdentifier") == bundleId)
				{
					return app;
				}
			}
			return null;
		}

		/// <summary>
		/// The app's package (Payload/NAME.app with its Info.plist) into ApplicationArchives;
		/// system apps are not archived.
		/// </summary>
		private static void Archive(Phone phone, PlistStream packets, string bundleId)
		{
			NSDictionary app = FindApp(phone.LoadApps(), bundleId);
			if (app == null)
			{
				Fail(packets, "ApplicationNotFound", "No app " + bundleId + " is installed.");
				return;
			}
			if (Plist.GetString(app, "ApplicationType") != "User")
			{
				Fail(packets, "APIInternalError", "A system app is not archived.");
				return;
			}
			string path = ArchivePath(phone, bundleId);
			if (File.Exists(path))
			{
				Fail(packets, "AlreadyArchived", "The app is archived already.");
				return;
			}
			Progress(packets, "ArchivingApplication", 20);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			NSDictionary info = new NSDictionary();
			foreach (string key in bundleKeys)
			{
				info[key] = new NSString(Plist.GetString(app, key));
			}
			string bundle = "Payload/" + Plist.GetString(app, "CFBundleName") + ".app/";
			using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				using (Stream entry = zip.CreateEntry(bundle + "Info.plist").Open())
				{
					byte[] data = BinaryPropertyListWriter.WriteToArray(info);
					entry.Write(data, 0, data.Length);
				}
				using (StreamWriter entry = new StreamWriter(zip.CreateEntry(bundle + Plist.GetString(app, "CFBundleName")).Open()))
				{
					entry.Write("The program of " + bundleId + ".");
				}
			}
			Progress(packets, "ArchivingApplication", 100);
			Complete(packets);
		}

		/// <summary>
		/// Installs a package of the media folder: its Info.plist's app goes into the app list,
		/// in place of an app of the same identifier.
		/// </summary>
		private static void Install(Phone phone, PlistStream packets, string packagePath)
		{
			string path = Path.Combine(phone.MediaDir, (packagePath ?? string.Empty).TrimStart('/'));
			NSDictionary info = null;
			try
			{
				using (ZipArchive zip = ZipFile.OpenRead(path))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						if (bundleInfoEntry.IsMatch(entry.FullName))
						{
							using (Stream input = entry.Open())
							using (MemoryStream buffer = new MemoryStream())
							{
								input.CopyTo(buffer);
								info = PropertyListParser.Parse(buffer.ToArray()) as NSDictionary;
							}
						}
					}
				}
			}
			catch (IOException)
			{
			}
			catch (InvalidDataException)
			{
			}
			string bundleId = Plist.GetString(info, "CFBundleIdentifier");
			if (string.IsNullOrEmpty(bundleId))
			{
				Fail(packets, "PackageExtractionFailed", "The package holds no app.");
				return;
			}
			Progress(packets, "InstallingApplication", 50);
			NSArray apps = phone.LoadApps();
			NSDictionary old = FindApp(apps, bundleId);
			if (old != null)
			{
				apps.Remove(old);
			}
			string name = Plist.GetString(info, "CFBundleName");
			NSDictionary app = new NSDictionary();
			foreach (string key in bundleKeys)
			{
				app[key] = new NSString(Plist.GetString(info, key));
			}
			app["ApplicationType"] = new NSString("User");
			app["Path"] = new NSString("/private/var/containers/Bundle/Application/" + Guid.NewGuid().ToString().ToUpperInvariant() + "/" + name + ".app");
			app["Container"] = new NSString("/private/var/mobile/Containers/Data/Application/" + Guid.NewGuid().ToString().ToUpperInvariant());
			app["StaticDiskUsage"] = new NSNumber(new FileInfo(path).Length);
			app["DynamicDiskUsage"] = new NSNumber(0);
			app["Entitlements"] = new NSDictionary();
			app["GroupContainers"] = new NSDictionary();
			apps.Add(app);
			phone.SaveApps(apps);
			Complete(packets);
		}

		private static void Uninstall(Phone phone, PlistStream packets, string bundleId)
		{
			NSArray apps = phone.LoadApps();
			NSDictionary app = FindApp(apps, bundleId);
			if (app == null)
			{
				Fail(packets, "ApplicationNotFound", "No app " + bundleId + " is installed.");
				return;
			}
			apps.Remove(app);
			phone.SaveApps(apps);
			Complete(packets);
		}

		#endregion
	}

	/// <summary>
	/// The notification proxy: ObserveNotification registers the connection for a name;
	/// PostNotification relays the name to every connection observing it.
	/// </summary>
	internal class NotificationProxy
	{
		private static readonly List<NotificationProxy> observers = new List<NotificationProxy>();
		private readonly HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
		private PlistStream packets;

		public void Serve(Stream stream)
		{
			this.packets = new PlistStream(stream);
			lock (observers)
			{
				observers.Add(this);
			}
			try
			{
				while (true)
				{
					NSDictionary request = this.packets.Receive() as NSDictionary;
					if (request == null)
					{
						return;
					}
					string name = Plist.GetString(request, "Name");
					switch (Plist.GetString(request, "Command"))
					{
						case "ObserveNotification":
							lock (this.names)
							{
								this.names.Add(name);
							}
							break;
						case "PostNotification":
							Post(name);
							break;
						case "Shutdown":
							{
								NSDictionary reply = new NSDictionary();
								reply["Command"] = new NSString("ProxyDeath");
								this.Send(reply);
								return;
							}
					}
				}
			}
			finally
			{
				lock (observers)
				{
					observers.Remove(this);
				}
			}
		}

		private static void Post(string name)
		{
			Console.WriteLine("Notification posted: " + name);
			NotificationProxy[] current;
			lock (observers)
			{
				current = observers.ToArray();
			}
			foreach (NotificationProxy observer in current)
			{
				bool observes;
				lock (observer.names)
				{
					observes = observer.names.Contains(name);
				}
				if (observes)
				{
					NSDictionary relay = new NSDictionary();
					relay["Command"] = new NSString("RelayNotification");
					relay["Name"] = new NSString(name);
					observer.Send(relay);
				}
			}
		}

		private void Send(NSDictionary message)
		{
			try
			{
				lock (this)
				{
					this.packets.SendXml(message);
				}
			}
			catch (IOException)
			{
				// The observer went away.
			}
		}
	}
}
