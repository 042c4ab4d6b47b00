using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.iTunesBackup;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// An app installed on the device, as the app installer lists it.
    /// </summary>
    public class iOSAppItem
    {
        /// <summary>Bundle identifier.</summary>
        public string appid;
        public string name;
        /// <summary>The app bundle's path on the device.</summary>
        public string path;
        /// <summary>The app's data container on the device.</summary>
        public string container;
        public string versionname;
        /// <summary>Size of the app bundle.</summary>
        public long size;
        /// <summary>Size of the app's data.</summary>
        public long datasize;
        public AppAttributes attrs;

        public override string ToString()
        {
            return string.Format("{0} {1}", this.appid, this.versionname);
        }
    }

    /// <summary>
    /// The user apps of a device for backup decisions: the list is read from the app installer
    /// on first use and kept; Refresh reads it again.
    /// </summary>
    internal class BackupAppManager
    {
        private readonly AMDevice device;
        private Dictionary<string, iOSAppItem> apps;
        private readonly object syncObject = new object();

        public BackupAppManager(AMDevice device)
        {
            this.device = device;
        }

        private Dictionary<string, iOSAppItem> Apps
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.apps == null && this.device.IsArrived)
                    {
                        LoadInstallationProxyAppListTask task = new LoadInstallationProxyAppListTask(this.device, null, null);
                        if (task.Start(true))
                        {
                            Dictionary<string, iOSAppItem> list = new Dictionary<string, iOSAppItem>(StringComparer.OrdinalIgnoreCase);
                            foreach (iOSAppItem item in task.AppList)
                            {
                                list[item.appid] = item;
                            }
                            this.apps = list;
                        }
                    }
                    return this.apps ?? new Dictionary<string, iOSAppItem>();
                }
            }
        }

        /// <summary>
        /// The installed app with that bundle id, or null.
        /// </summary>
        public iOSAppItem GetAppInfo(string appId)
        {
            iOSAppItem item;
            return appId != null && this.Apps.TryGetValue(appId, out item) ? item : null;
        }

        public bool IsAppInstalled(string appId, out string version)
        {
            iOSAppItem item = this.GetAppInfo(appId);
            version = item != null ? item.versionname ?? string.Empty : string.Empty;
            return item != null;
        }
    }
}
