/*
 * Keeps the device's internal memory and data-partition capacity figures and refreshes them in the
 * background. Load queues a LoadAsyncTask on this object's scheduler and starts it. The task reads
 * the device's disk usage dictionary, replaces the memory and card snapshots, raises the version
 * and sets the sync state before firing completion. All three snapshots start as zero-sized
 * placeholders, so the properties do not return null before a load.
 */
using System;
using ZALRELIN.Device;
using System.IO;
using WsMedia;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    internal class StorageSpaceInfos : IStorageSpaceInfos, IMobileReadSync
    {
        public StorageSpaceInfos(PodDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            this.device = device;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, Object userState)
        {
            LoadAsyncTask task = new LoadAsyncTask(this, callback, userState);
            synchronizer.Add(task);
            // The returned task is the same object that reports completion to callback.
            task.Start();
            return task;
        }

        public IStorageSpaceInfo Memory
        {
            get { return memory; }
        }

        public IStorageSpaceInfo Card
        {
            get { return card; }
        }

        public IStorageSpaceInfo ExternalCard
        {
            get { return externalCard; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.BackgroundSync; }
        }

        protected virtual void OnMountedChanged(EventArgs e)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            EventHandler handler = MountedChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #region Private


        private PodDevice device = null;
        private StorageSpaceInfo memory = new StorageSpaceInfo(0, 0, 0, string.Empty, StoreMedium.MEMORY, StorageMountState.Mounted);
        private StorageSpaceInfo card = new StorageSpaceInfo(0, 0, 0, string.Empty, StoreMedium.MDset, StorageMountState.Mounted);
        /// <summary>
        /// The load never replaces externalCard, so ExternalCard keeps these zero figures.
        /// </summary>
        private StorageSpaceInfo externalCard = new StorageSpaceInfo(0, 0, 0, string.Empty, StoreMedium.CF, StorageMountState.Mounted);
        private SyncState syncState;
        private int syncVersion = 0;
        private IAsyncTaskScheduler synchronizer = new SingleAsyncTaskScheduler();
        public event EventHandler MountedChanged;

        private class LoadAsyncTask : AsyncExecuteTask
        {
            public LoadAsyncTask(StorageSpaceInfos storageSpaceInfos, SyncCompletedHandler callback, Object userState)
                : base(storageSpaceInfos, userState, callback)
            {
                if (storageSpaceInfos == null)
                    throw new ArgumentNullException("deviceInfo");
                this.storageSpaceInfos = storageSpaceInfos;
            }

            protected override void OnExecute()
            {
                // Synchronizing lasts for the whole read. Each path below that calls FireComplete
                // replaces it with WriteCompleted or Failured.
                storageSpaceInfos.syncState = SyncState.Synchronizing;
                int progress = 0;
                IDevice device = storageSpaceInfos.device.BaseDevice;
                NSDictionary diskDict;
                try
                {
                    device.BeginCopyValue();
                    diskDict = device.CopyValue("com.apple.disk_usage");
                }
                finally
                {
                    // EndCopyValue runs in finally so the Begin/End pairing holds even when
                    // CopyValue throws.
                    device.EndCopyValue();
                }

                if (diskDict != null)
                {
                    long avaliable = diskDict.TryGetDateLong("TotalSystemAvailable");
                    long total = diskDict.TryGetDateLong("TotalSystemCapacity");
                    long dataTotal = diskDict.TryGetDateLong("TotalDataCapacity");
                    long dataAvaliable = diskDict.TryGetDateLong("TotalDataAvailable");

                    string driveName = string.Empty;
                    System.IO.DriveInfo[] drives = storageSpaceInfos.device.DeviceInfo.DeviceNode.MountDrives;
                    if (drives.Length > 0)
                        driveName = drives[0].Name;

                    // Used is derived: a capacity of 64,000 with 20,000 available gives 44,000
                    // used. Memory takes the system-wide totals and an empty root path.
                    storageSpaceInfos.memory = new StorageSpaceInfo(total, avaliable, total - avaliable
                       , string.Empty, StoreMedium.MEMORY, StorageMountState.Mounted);

                    // The card snapshot uses the data-partition figures and the first mounted
                    // drive's name, or an empty name when no drive is mounted.
                    storageSpaceInfos.card = new StorageSpaceInfo(dataTotal, dataAvaliable, dataTotal - dataAvaliable
                       , driveName, StoreMedium.MDset, StorageMountState.Mounted);
                }
                else
                    SyncResult = SyncResult.Failed;

                SyncResult result = SyncResult;
                // When the helper returns true, the result it leaves is kept, the state becomes
                // Failured, and completion fires early without raising the version.
                if (IProgressHelper.Async(this, ref result, ref progress, 80))
                {
                    SyncResult = result;
                    storageSpaceInfos.syncState = SyncState.Failured;
                    FireComplete();
                    return;
                }

                if (diskDict != null)
                {
                    base.syncResult = SyncResult.Completed;
                    // The version goes up on every load that read the figures, so callers can tell
                    // that the figures were replaced.
                    ++storageSpaceInfos.syncVersion;
                }
                // This reads the task result, which stays Failed from a missing dictionary.
                storageSpaceInfos.syncState = (SyncResult == SyncResult.Completed)
                    ? SyncState.WriteCompleted : SyncState.Failured;
                FireComplete();
            }

            private StorageSpaceInfos storageSpaceInfos;
        }

        #endregion
    }
}
