// Stand-in phone (see iPhone.csproj): the services lockdown starts, and the two small ones: the
// app installer (com.apple.mobile.installation_proxy: Browse and Lookup over the phone's app
// list) and the notification proxy (com.apple.mobile.notification_proxy: posted notifications
// go to the observers on other connections).
using System;
using System.Collections.Generic;
using System.IO;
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
			NSDictionary done = new NSDictionary();
			done["Status"] = new NSString("Complete");
			packets.SendXml(done);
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
