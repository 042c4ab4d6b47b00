using System;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The device's app installer (installation_proxy): commands go as XML plist dictionaries,
    /// and the device answers with a series of status dictionaries ending with Status Complete
    /// or an Error.
    /// </summary>
    public class InstallationProxyService : Service
    {
        public const string ServiceName = "com.apple.mobile.installation_proxy";

        /// <summary>
        /// The app attributes asked for when listing apps.
        /// </summary>
        private static readonly string[] browseAttributes =
        {
            "CFBundleIdentifier", "CFBundleDisplayName", "CFBundleName", "CFBundleVersion",
            "CFBundleShortVersionString", "Path", "Container", "ApplicationType",
            "StaticDiskUsage", "DynamicDiskUsage",
        };

        public InstallationProxyService(AMDevice device)
            : base(device, ServiceName)
        {
        }

        private bool SendCommand(string command, string appId, NSDictionary clientOptions)
        {
            NSDictionary request = new NSDictionary();
            request["Command"] = command;
            if (appId != null)
            {
                request["ApplicationIdentifier"] = appId;
            }
            if (clientOptions != null)
            {
                request["ClientOptions"] = clientOptions;
            }
            return this.Started && this.SendPacket(request, NSPropertyListFormat.Xml);
        }

        /// <summary>
        /// Asks for the installed apps of that type; the lists come in CurrentList items.
        /// </summary>
        public bool LoadAppInfo(AppType type)
        {
            NSDictionary options = new NSDictionary();
            switch (type)
            {
                case AppType.User:
                    options["ApplicationType"] = "User";
                    break;
                case AppType.System:
                    options["ApplicationType"] = "System";
                    break;
                default:
                    options["ApplicationType"] = "Any";
                    break;
            }
            options["ReturnAttributes"] = new NSArray(browseAttributes);
            return this.SendCommand("Browse", null, options);
        }

        /// <summary>
        /// Asks for the details of apps; the answer's LookupResult maps each bundle id to its
        /// info.
        /// </summary>
        public bool Lookup(params string[] appIds)
        {
            NSDictionary options = new NSDictionary();
            options["BundleIDs"] = new NSArray(appIds);
            return this.SendCommand("Lookup", null, options);
        }

        /// <summary>
        /// Archives the app on the device (under /ApplicationArchives).
        /// </summary>
        public bool BackupApp(string appId)
        {
            NSDictionary options = new NSDictionary();
            options["ArchiveType"] = "ApplicationOnly";
            return this.SendCommand("Archive", appId, options);
        }

        public bool RemoveArchive(string appId)
        {
            return this.SendCommand("RemoveArchive", appId, null);
        }

        public bool UninstallApp(string appId)
        {
            return this.SendCommand("Uninstall", appId, null);
        }

        /// <summary>
        /// Installs the package already copied to the device path (under PublicStaging).
        /// </summary>
        public bool InstallApp(string devicePackagePath)
        {
            NSDictionary request = new NSDictionary();
            request["Command"] = "Install";
            request["PackagePath"] = devicePackagePath;
            request["ClientOptions"] = new NSDictionary();
            return this.Started && this.SendPacket(request, NSPropertyListFormat.Xml);
        }
    }

    /// <summary>
    /// The device's notification proxy: the host observes or posts named notifications, and the
    /// device relays observed ones (Command RelayNotification) until it sends ProxyDeath.
    /// </summary>
    public class NotificationProxyService : Service
    {
        public const string ServiceName = "com.apple.mobile.notification_proxy";

        public NotificationProxyService(AMDeviceId id)
            : base(id, ServiceName)
        {
        }

        private bool SendCommand(string command, string name)
        {
            NSDictionary request = new NSDictionary();
            request["Command"] = command;
            if (name != null)
            {
                request["Name"] = name;
            }
            return this.Started && this.SendPacket(request, NSPropertyListFormat.Xml);
        }

        public bool ObserveNotification(string name)
        {
            return this.SendCommand("ObserveNotification", name);
        }

        public bool PostNotification(string name)
        {
            return this.SendCommand("PostNotification", name);
        }

        public override void Stop()
        {
            if (this.Started)
            {
                this.SendCommand("Shutdown", null);
            }
            base.Stop();
        }
    }

    /// <summary>
    /// The device's media sync service (AirTraffic), whose messages are binary plists framed
    /// with a little-endian length.
    /// </summary>
    public class AirTrafficService : Service
    {
        public const string ServiceName = "com.apple.atc";

        public AirTrafficService(AMDevice device)
            : base(device, ServiceName)
        {
        }

        protected override void OnStarted()
        {
            this.Socket.IsLittleEndian = true;
            base.OnStarted();
        }
    }

    /// <summary>
    /// Looks an app up on the device; AppInfo is the answer (LookupResult/&lt;app id&gt;).
    /// </summary>
    public class LookupAppTask : AsyncTask
    {
        private readonly AMDevice device;
        private readonly string appId;
        private NSDictionary appInfo = new NSDictionary();

        public LookupAppTask(AMDevice device, string appId, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.appId = appId;
        }

        public NSDictionary AppInfo
        {
            get { return this.appInfo; }
        }

        public override object Result
        {
            get { return this.appInfo; }
        }

        protected override bool OnWork(object workUserState)
        {
            using (InstallationProxyService service = new InstallationProxyService(this.device))
            {
                if (!service.Start() || !service.Lookup(this.appId))
                {
                    return false;
                }
                while (this.CanContinue)
                {
                    NSDictionary reply;
                    if (!service.ReceivePacket(out reply) || reply == null)
                    {
                        return false;
                    }
                    if (reply.ContainsKey("Error"))
                    {
                        this.ErrorText = reply.TryGetString("Error");
                        return false;
                    }
                    NSDictionary result = reply.TryGetDict("LookupResult", null);
                    if (result != null)
                    {
                        NSDictionary merged = new NSDictionary();
                        merged["LookupResult"] = result;
                        this.appInfo = merged;
                    }
                    if (string.Equals(reply.TryGetString("Status"), "Complete", StringComparison.OrdinalIgnoreCase) || result != null && !reply.ContainsKey("Status"))
                    {
                        return this.appInfo.ContainsKey("LookupResult");
                    }
                }
            }
            return false;
        }
    }
}
