/*
 * Keeps space figures for three storages of a Windows Phone device: memory, card and external
 * card. All three are created empty in the constructor, so none of the properties ever returns
 * null. Load returns an AsyncTask whose work, OnLoadWork, reads the device's MTP storages. The
 * first storage fills card as SDCard. The second fills externalCard as ExtTCard, but only when the
 * device reports exactly two storages. OnLoadWork then asks IStorageSpaceInfosHelper for the root
 * path with the most available space, which WINPHONE_DIRECTORY_MUSIC builds on. Each run sets
 * SyncState to OK or Failed and increments SyncVersion.
 */
using System;

namespace ZALRELIN.Device.WinPhone
{
    using ZALRELIN.Device.MTP;

    /// <summary>
    /// Handset storage space infos.
    /// </summary>
    class StorageSpaceInfos : IStorageSpaceInfos
    {
        WinPhoneBackupDevice device;
        /// <summary>
        /// Created empty in the constructor; OnLoadWork never fills it.
        /// </summary>
        StorageSpaceInfo memory;
        StorageSpaceInfo card;
        StorageSpaceInfo externalCard;

        public StorageSpaceInfos(WinPhoneBackupDevice device)
        {
            this.device = device;
            // All three infos exist from construction, so callers get empty figures rather than
            // null before a load.
            memory = new StorageSpaceInfo();
            card = new StorageSpaceInfo();
            externalCard = new StorageSpaceInfo();
        }

        /// <summary>
        /// Called when mounted changed.
        /// </summary>
        void OnMousetedChanged()
        {
            // Raises MountedChanged only when a handler is attached.
            if (MountedChanged != null)
            {
                MountedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resets the infos.
        /// </summary>
        internal void Reset()
        {

        }

        #region IStorageSpaceInfos Members

        /// <summary>
        /// Gets phone memory space info.
        /// </summary>
        /// <value>The memory.</value>
        public IStorageSpaceInfo Memory
        {
            get
            {
                return memory;
            }
        }

        /// <summary>
        /// Gets memory card space info.
        /// </summary>
        /// <value>The card.</value>
        public IStorageSpaceInfo Card
        {
            get
            {
                return card;
            }
        }

        /// <summary>
        /// Gets memory card space info.
        /// </summary>
        /// <value>The card.</value>
        public IStorageSpaceInfo ExternalCard
        {
            get
            {
                return externalCard;
            }
        }

        /// <summary>
        /// Occurs when device mounted changed.
        /// </summary>
        public event EventHandler MountedChanged;

        /// <summary>
        /// Root path prefix for device directories. It is empty until OnLoadWork has run.
        /// </summary>
        string WINPHONE_DIRECTORY_MNT_HEAD = "";
        /// <summary>
        /// On load something work will be done.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="userState">State of the user.</param>
        /// <returns></returns>
        bool OnLoadWork(AsyncTask task, object userState)
        {
            bool ret = false;
            // A load succeeds only when the device reports at least one MTP storage. Otherwise the
            // infos keep their previous values and ret stays false.
            if (device.MTPDevice.StorageMtpObjects != null && device.MTPDevice.StorageMtpObjects.Count > 0)
            {
                MtpStorage storage = device.MTPDevice.StorageMtpObjects[0];
                // StorageSpaceInfo.Load clamps negative values to 0 and sets used = total -
                // available. For example, total 64 and available 40 give used 24.
                long avaiable = (long)storage.AvaiableSpace;
                long total = (long)storage.TotalSpace;
                card.CanWrite = true;

                card.Load(StoreMedium.SDCard, total, avaiable, storage.FullPath);
                // Exactly two storages are required. With three or more, externalCard is left
                // unchanged.
                if (device.MTPDevice.StorageMtpObjects.Count == 2)
                {
                    storage = device.MTPDevice.StorageMtpObjects[1];
                    avaiable = (long)storage.AvaiableSpace;
                    total = (long)storage.TotalSpace;
                    externalCard.CanWrite = true;

                    externalCard.Load(StoreMedium.ExtTCard, total, avaiable, storage.FullPath);
                }

                ret = true;
            }

            // Runs even after a failed read, so the prefix is recomputed from whatever the infos
            // hold at this point.
            WINPHONE_DIRECTORY_MNT_HEAD = IStorageSpaceInfosHelper.GetMaxAvailableStorageRootPath(this);

            if (ret)
            {
                syncState = SyncState.OK;
            }
            else
            {
                syncState = SyncState.Failed;
            }

            // Incremented on every run, whether it succeeds or fails, so callers can detect that a
            // load has happened.
            syncVersion++;

            return ret;
        }
        /// <summary>
        /// Wraps OnLoadWork in an AsyncTask with no work state. The completion handler and
        /// userState are passed through to it.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(OnLoadWork), null, completed, userState);
        }

        protected SyncState syncState;
        /// <summary>
        /// Set only by OnLoadWork. Until a load has run it keeps the enum's default value.
        /// </summary>
        public SyncState SyncState
        {
            get { return syncState; }
        }
        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read;
            }
        }

        int syncVersion = 0;
        public int SyncVersion
        {
            get { return syncVersion; }
        }

        /// <summary>
        /// Appends "/Music" to the root prefix. For example, a root of X gives X/Music, and before
        /// any load the result is just "/Music".
        /// </summary>
        public string WINPHONE_DIRECTORY_MUSIC
        {
            get
            {
                return WINPHONE_DIRECTORY_MNT_HEAD + "/Music";
            }
        }
        #endregion


    }
}
