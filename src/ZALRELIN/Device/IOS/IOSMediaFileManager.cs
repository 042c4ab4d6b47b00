using System;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A list of the device's media files reached over AFC (photos, ringtones, voice memos):
    /// Load reads the list (OnLoad), Save writes the items added and removed to the device
    /// (OnSave) and accepts them. PrepareSave loads the list when it is not loaded; for Clear it
    /// also removes every item and saves at once, so the files are gone before the copy writes
    /// new ones (which may take the same names).
    /// </summary>
    internal abstract class IOSMediaFileManager : IMobileSync, IMobilePrepareSaveSync, IMobileStatistics
    {
        protected readonly IOSDevice device;
        protected readonly IOSStatItem statItem = new IOSStatItem();
        private readonly object saveLock = new object();
        private SyncState syncState = SyncState.Empty;
        private int syncVersion;

        protected IOSMediaFileManager(IOSDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Reads the list from the device; the count and size go to the statistic.
        /// </summary>
        protected abstract bool OnLoad(AsyncTask task);

        /// <summary>
        /// Writes the items added and removed to the device and accepts the list's changes.
        /// </summary>
        protected abstract bool OnSave(AsyncTask task);

        /// <summary>
        /// Removes every item of the list (the removals are written by the next save).
        /// </summary>
        protected abstract void OnClear();

        internal AMDevice BaseDevice
        {
            get { return this.device.BaseDevice; }
        }

        protected AFCFileService Service
        {
            get { return IOSDeviceFileManager.ServiceOf(this.device.BaseDevice); }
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

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Save; }
        }

        public IStatItem StatItem
        {
            get { return this.statItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            if (this.syncState == SyncState.Completed && !this.statItem.IsDirtied)
            {
                return new DummyAsyncTask(true, completed, userState);
            }
            return this.Load(completed, userState);
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            this.syncState = SyncState.Pending;
            AsyncTask task = AsyncTask.NewTask(this.GetType().Name + " load", this.DoLoad, null, completed, userState);
            task.Start();
            return task;
        }

        private bool DoLoad(AsyncTask task, object userState)
        {
            bool ok = false;
            try
            {
                ok = this.OnLoad(task);
            }
            finally
            {
                this.syncState = ok ? SyncState.Completed : SyncState.Failed;
                this.syncVersion++;
            }
            return ok;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask(this.GetType().Name + " save", this.DoSave, null, completed, userState);
            task.Start();
            return task;
        }

        private bool DoSave(AsyncTask task, object userState)
        {
            lock (this.saveLock)
            {
                return this.OnSave(task);
            }
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask<PurposeOfPrepareSave>(this.GetType().Name + " prepare save", this.DoPrepareSave, purpose, completed, userState);
            task.Start();
            return task;
        }

        private bool DoPrepareSave(AsyncTask task, PurposeOfPrepareSave purpose)
        {
            if (this.syncState != SyncState.Completed && !task.ExecuteTask(this.Load(null, null), 0.5))
            {
                return false;
            }
            if (purpose == PurposeOfPrepareSave.Clear)
            {
                this.OnClear();
                return this.DoSave(task, null);
            }
            return true;
        }

        /// <summary>
        /// Nothing is to be checked before a save: the device takes the files AFC writes.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(true, completed, userState);
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return this.PrepareSave(PurposeOfPrepareSave.Clear, completed, userState);
        }

        /// <summary>
        /// Brings a database of the device (and its write-ahead log and shared memory, when there
        /// are any) into the device's folder of the iOS cache; the local copy's path.
        /// </summary>
        protected string DownloadDB(AsyncTask task, string devicePath, string folder)
        {
            string dir = PathUtils.Combine(ZALRELIN.Configuration.BaseConfig.Instance.WorkingDirectory.iOSCachePath, this.BaseDevice.UDID, folder);
            System.IO.Directory.CreateDirectory(dir);
            string local = System.IO.Path.Combine(dir, UnixPath.GetFileName(devicePath));
            foreach (string suffix in new[] { string.Empty, "-wal", "-shm" })
            {
                if (System.IO.File.Exists(local + suffix))
                {
                    System.IO.File.Delete(local + suffix);
                }
                if ((suffix.Length == 0 || this.Service.FileExists(devicePath + suffix))
                    && !task.ExecuteTask(this.Service.GetFileTask(devicePath + suffix, local + suffix, null, null), 0))
                {
                    return null;
                }
            }
            return local;
        }

        /// <summary>
        /// Puts the local copy of a database back on the device; the device's write-ahead log and
        /// shared memory, whose changes are now in the database, are removed.
        /// </summary>
        protected bool UploadDB(AsyncTask task, string local, string devicePath)
        {
            if (!task.ExecuteTask(this.Service.PutFile(devicePath, local, null, null), 0))
            {
                return false;
            }
            foreach (string log in new[] { devicePath + "-wal", devicePath + "-shm" })
            {
                if (this.Service.FileExists(log))
                {
                    this.Service.DeleteFile(log);
                }
            }
            return true;
        }
    }
}
