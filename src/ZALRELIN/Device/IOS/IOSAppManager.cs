using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Apps;
using ZALRELIN.Device.IOS.iTunesBackup;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's user apps as the app installer lists them. Packages (.ipa) are installed by
    /// copying them to the device's PublicStaging folder and asking the installer; an app's
    /// package is had by asking the installer to archive it (ApplicationArchives); apps are
    /// removed through the installer too.
    /// </summary>
    internal class IOSAppManager : IAppManager, IMobileReadSync
    {
        private const string StagingFolder = "PublicStaging";
        private static readonly Regex bundleInfoEntry = new Regex(@"^Payload/[^/]+\.app/Info\.plist$", RegexOptions.IgnoreCase);

        private readonly IOSDevice device;
        private readonly AppList applications;
        private SyncState syncState = SyncState.Empty;
        private int syncVersion;

        public IOSAppManager(IOSDevice device)
        {
            this.device = device;
            this.applications = new AppList(this);
        }

        internal IOSDevice Device
        {
            get { return this.device; }
        }

        public IAppItemList Applications
        {
            get { return this.applications; }
        }

        /// <summary>
        /// Only signed packages install on a device that is not jailbroken.
        /// </summary>
        public bool IsAllowUnMarketInstall
        {
            get { return false; }
        }

        public string[] SupportFileExtensions
        {
            get { return new string[] { "ipa" }; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read | MobileSyncSupports.Write | MobileSyncSupports.Delete; }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            this.syncState = SyncState.Pending;
            AsyncTask task = AsyncTask.NewTask("Load iOS apps", this.DoLoad, null, completed, userState);
            task.Start();
            return task;
        }

        private bool DoLoad(AsyncTask task, object userState)
        {
            LoadInstallationProxyAppListTask listTask = new LoadInstallationProxyAppListTask(this.device.BaseDevice, null, null);
            bool ok = task.ExecuteTask(listTask);
            if (ok)
            {
                List<AppItem> items = new List<AppItem>();
                int id = 0;
                foreach (iOSAppItem app in listTask.AppList)
                {
                    items.Add(new AppItem(this, ++id, app));
                }
                this.applications.Reload(items);
            }
            this.syncState = ok ? SyncState.Completed : SyncState.Failed;
            this.syncVersion++;
            return ok;
        }

        /// <summary>
        /// Removes every user app from the device (the list is read first when it is not yet).
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask("Remove iOS apps", this.DoClearAll, null, completed, userState);
            task.Start();
            return task;
        }

        private bool DoClearAll(AsyncTask task, object userState)
        {
            if (this.syncState != SyncState.Completed && !this.DoLoad(task, userState))
            {
                return false;
            }
            bool ok = true;
            foreach (AppItem app in this.applications.ToArray())
            {
                if (app.IsSystem)
                {
                    continue;
                }
                if (task.ExecuteTask(new UnInstallationProxyTask(this.device.BaseDevice, app.PackageName, null, null)))
                {
                    this.applications.ListRemove(app);
                }
                else
                {
                    ok = false;
                }
            }
            this.syncVersion++;
            return ok;
        }

        /// <summary>
        /// The bundle identifier of a package (CFBundleIdentifier of Payload/*.app/Info.plist);
        /// null when the package holds none.
        /// </summary>
        internal static string ReadBundleId(IFileProvider package, out string version)
        {
            version = null;
            using (Stream stream = package.OpenRead(FileOptions.None))
            using (DORLAVIO.Zip.ZipFile zip = new DORLAVIO.Zip.ZipFile(stream))
            {
                foreach (DORLAVIO.Zip.ZipEntry entry in zip)
                {
                    if (!bundleInfoEntry.IsMatch(entry.Name))
                    {
                        continue;
                    }
                    using (Stream info = zip.GetInputStream(zip.FindEntry(entry.Name, false)))
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        info.CopyTo(buffer);
                        NSDictionary dict = NSPropertyList.FromData(buffer.ToArray()).ContentDict;
                        if (dict != null)
                        {
                            version = dict.TryGetString("CFBundleShortVersionString", null) ?? dict.TryGetString("CFBundleVersion", null);
                            return dict.TryGetString("CFBundleIdentifier", null);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Installs a package: it is copied to the staging folder, then the installer is asked to
        /// install it; the staged copy is removed afterwards.
        /// </summary>
        internal bool Install(AsyncTask task, IFileProvider package)
        {
            AFCFileService files = IOSDeviceFileManager.ServiceOf(this.device.BaseDevice);
            files.CreateDirectory(StagingFolder);
            string staged = UnixPath.Combine(StagingFolder, Guid.NewGuid().ToString("N") + ".ipa");
            if (!task.ExecuteTask(files.PutFileTask(staged, package, null, null), 0.5))
            {
                return false;
            }
            try
            {
                using (InstallationProxyService installer = new InstallationProxyService(this.device.BaseDevice))
                {
                    if (!installer.Start() || !installer.InstallApp("/" + staged))
                    {
                        return false;
                    }
                    while (task.CanContinue)
                    {
                        NSDictionary status;
                        if (!installer.ReceivePacket(out status) || status == null)
                        {
                            return false;
                        }
                        if (status.ContainsKey("Error"))
                        {
                            Loger.WriteLine(string.Format("Install failed: {0} {1}", status.TryGetString("Error"), status.TryGetString("ErrorDescription", string.Empty)), LogLevel.Error);
                            task.ErrorText = (status.TryGetString("Error") + " " + status.TryGetString("ErrorDescription", string.Empty)).Trim();
                            return false;
                        }
                        int percent = status.TryGetValue("PercentComplete", -1);
                        if (percent > task.LastPercent)
                        {
                            task.OnProgress(50 + percent / 2);
                        }
                        if (string.Equals(status.TryGetString("Status"), "Complete", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            finally
            {
                files.DeleteFile(staged);
            }
        }

        /// <summary>
        /// Archives the app on the device (the installer's Archive) and copies the archive, the
        /// app's package, into storage; the archive is removed from the device afterwards.
        /// </summary>
        internal bool GetPackage(AsyncTask task, string bundleId, IFileConsumer storage)
        {
            BackupAppTask archive = new BackupAppTask(this.device.BaseDevice, bundleId, null, null);
            if (!task.ExecuteTask(archive, 0.5))
            {
                if (string.IsNullOrEmpty(task.ErrorText))
                {
                    task.ErrorText = "The device did not archive the app.";
                }
                return false;
            }
            AFCFileService files = IOSDeviceFileManager.ServiceOf(this.device.BaseDevice);
            try
            {
                return task.ExecuteTask(files.GetFileTask(archive.AppArchivesPath, storage, null, null), 0.5);
            }
            finally
            {
                files.DeleteFile(archive.AppArchivesPath);
            }
        }

        internal class AppRecord : DataRecord
        {
            public int id;
            public string packageName;
            public string displayName;
            public string version;
            public string path;
            public string dataPath;
            public long size;
            public long dataSize;
            public AppAttributes attributes;
        }

        internal class AppItem : DataItem<AppRecord>, IAppDataAppItem
        {
            private readonly IOSAppManager owner;
            private readonly Dictionary<string, string> permissions = new Dictionary<string, string>();
            private bool isBoot;

            public AppItem(IOSAppManager owner)
            {
                this.owner = owner;
            }

            public AppItem(IOSAppManager owner, int id, iOSAppItem app)
            {
                this.owner = owner;
                this.Record.id = id;
                this.Record.packageName = app.appid;
                this.Record.displayName = app.name;
                this.Record.version = app.versionname;
                this.Record.path = app.path;
                this.Record.dataPath = app.container;
                this.Record.size = app.size;
                this.Record.dataSize = app.datasize;
                this.Record.attributes = app.attrs;
            }

            public int Id { get { return this.Record.id; } }
            public AppAttributes AppAttributes { get { return this.Record.attributes; } }

            /// <summary>
            /// The installer reports the data size only (caches are part of it).
            /// </summary>
            public long CacheSize { get { return 0; } }
            public string DataPath { get { return this.Record.dataPath; } }
            public long DataSize { get { return this.Record.dataSize; } }
            public string DisplayName { get { return this.Record.displayName; } }
            public bool HasAppdatas { get { return this.Record.dataSize > 0; } }

            /// <summary>
            /// iOS apps do not start with the device; the value is kept on this item.
            /// </summary>
            public bool IsBoot { get { return this.isBoot; } set { this.isBoot = value; } }
            public bool IsSystem { get { return (this.Record.attributes & AppAttributes.IsSystem) != 0; } }
            public long Memory { get { return this.Record.size; } }
            public string PackageName { get { return this.Record.packageName; } }
            public string Version { get { return this.Record.version; } }

            public int VersionCode
            {
                get
                {
                    Version parsed;
                    return System.Version.TryParse(this.Record.version, out parsed) ? parsed.Major : 0;
                }
            }

            /// <summary>
            /// iOS grants permissions at run time; the installer lists none.
            /// </summary>
            public IDictionary<string, string> Permissions { get { return this.permissions; } }

            /// <summary>
            /// The app's data files are not reached over the installer.
            /// </summary>
            public IAppDataItemList Appdatas { get { return null; } }

            public MediaAttributes Attributes { get { return MediaAttributes.None; } }
            public string MimeType { get { return "application/octet-stream"; } }

            /// <summary>
            /// An app's icon is part of its package.
            /// </summary>
            public IAsyncTask SetThumbnail(IFileProvider sourceStream, SyncCompletedHandler completed, object userState)
            {
                return new DummyAsyncTask(false, "An iOS app's icon is part of its package.", completed, userState);
            }

            /// <summary>
            /// The installer cannot clear an app's data.
            /// </summary>
            public IAsyncTask ClearAppdata(SyncCompletedHandler completed, object userState)
            {
                return new DummyAsyncTask(false, "The device's app installer cannot clear app data.", completed, userState);
            }

            #region the app as a file: its package (.ipa)

            public string Title { get { return this.Record.displayName; } set { this.Record.displayName = value; } }
            public long Size { get { return this.Record.size; } }
            public string Path { get { return this.Record.path; } }
            public string FileName { get { return this.Record.packageName + ".ipa"; } }
            public string Extension { get { return "ipa"; } }
            public MediaType MediaType { get { return MediaType.Application; } }
            public StoreMedium StoreMedium { get { return StoreMedium.Memory; } }

            /// <summary>
            /// The installer reports no install or change times.
            /// </summary>
            public DateTime AddedTime { get { return DateTime.MinValue; } }
            public DateTime ModifiedTime { get { return DateTime.MinValue; } }

            /// <summary>
            /// The app's package, as the device archives it, read from a copy on this computer
            /// (removed when the stream is closed).
            /// </summary>
            public Stream Open(FileStreamAccess access, FileOptions options)
            {
                if (access != FileStreamAccess.Read)
                {
                    throw new IOException("An app's package is written by installing it (Put).");
                }
                string copy = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ZALRELIN-iOS-app-" + Guid.NewGuid().ToString("N") + ".ipa");
                IAsyncTask task = this.Get(new FileConsumer(copy), null, null);
                if (!task.WaitDone() || !task.IsSuccess)
                {
                    File.Delete(copy);
                    throw new IOException(task.ErrorText);
                }
                return new FileStream(copy, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, options | FileOptions.DeleteOnClose);
            }

            /// <summary>
            /// The app's package, as the device archives it.
            /// </summary>
            public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
            {
                AsyncTask task = AsyncTask.NewTask<IFileConsumer>("Archive iOS app", (t, s) => this.owner.GetPackage(t, this.PackageName, s), storage, completed, userState);
                task.Start();
                return task;
            }

            /// <summary>
            /// Writing the app's package installs it.
            /// </summary>
            public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
            {
                return this.Put(source, AppInstallMedia.Auto, AppInstallOptions.None, completed, userState);
            }

            #endregion

            public IAsyncTask Put(IFileProvider source, AppInstallMedia installMedia, AppInstallOptions options, SyncCompletedHandler completed, object userState)
            {
                AsyncTask task = AsyncTask.NewTask<IFileProvider>("Install iOS app", this.DoPut, source, completed, userState);
                task.Start();
                return task;
            }

            private bool DoPut(AsyncTask task, IFileProvider source)
            {
                bool ok = this.owner.Install(task, source);
                if (ok)
                {
                    string version;
                    string bundleId = ReadBundleId(source, out version);
                    if (!string.IsNullOrEmpty(bundleId))
                    {
                        this.Record.packageName = bundleId;
                        this.Record.version = version;
                    }
                    this.AcceptChanges();
                }
                return ok;
            }
        }

        internal class AppList : IOSItemList<AppItem, IDeviceAppItem>, IAppItemList
        {
            private readonly IOSAppManager owner;

            public AppList(IOSAppManager owner)
            {
                this.owner = owner;
            }

            public SyncState SyncState
            {
                get { return this.owner.SyncState; }
            }

            public MobileSyncSupports SyncSupports
            {
                get { return this.owner.SyncSupports; }
            }

            /// <summary>
            /// The list is read as a whole; apps are installed one at a time (Put), not by a save
            /// of the list.
            /// </summary>
            public MobileSyncMethods SupportSyncMethods
            {
                get { return MobileSyncMethods.Load; }
            }

            public IAsyncTask Save(SyncCompletedHandler completed, object userState)
            {
                return new DummyAsyncTask(false, "Apps are installed one at a time.", completed, userState);
            }

            /// <summary>
            /// Loads the manager's list.
            /// </summary>
            public IAsyncTask Load(SyncCompletedHandler completed, object userState)
            {
                return this.owner.Load(completed, userState);
            }

            /// <summary>
            /// A new app for a package file, installed by its Put.
            /// </summary>
            public IDeviceAppItem Add(string fileName)
            {
                AppItem item = new AppItem(this.owner);
                item.Record.id = this.Count + 1;
                item.Record.displayName = Path.GetFileNameWithoutExtension(fileName);
                this.Add(item);
                return item;
            }

            public IDeviceAppItem Find(string packageName)
            {
                foreach (AppItem item in this)
                {
                    if (string.Equals(item.PackageName, packageName, StringComparison.OrdinalIgnoreCase))
                    {
                        return item;
                    }
                }
                return null;
            }

            /// <summary>
            /// Whether the package's app is installed in the same version.
            /// </summary>
            public bool IsInstalled(IFileProvider source)
            {
                string version;
                string bundleId = ReadBundleId(source, out version);
                IDeviceAppItem app = bundleId != null ? this.Find(bundleId) : null;
                return app != null && (version == null || string.Equals(app.Version, version, StringComparison.Ordinal));
            }
        }
    }
}
