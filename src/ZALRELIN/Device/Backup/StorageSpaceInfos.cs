/*
 * Reports free, total and used space for the device's three storage areas (memory, card and
 * external card) by measuring the local drive that holds the backup archive. The storage objects
 * are created once in the constructor and refreshed in place by OnLoad. The three objects then
 * share identical figures. StorageSpaceInfo holds the per-area numbers together with a root path
 * that Util.GetStoreMedium matches paths against. Reset clears the sync state and bumps the
 * version, so the next load reads the drive again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup
{
    class StorageSpaceInfos : ReadSync, IStorageSpaceInfos
    {
        public StorageSpaceInfos(BackupDevice device)
        {
            this.device = device;
            this.memory = new StorageSpaceInfo(StoreMedium.Memory, "Phone");
            this.card = new StorageSpaceInfo(StoreMedium.ExternalCard, "Card");
            this.externalCard = new StorageSpaceInfo(StoreMedium.Card, "ExternalCard");
        }

        void OnMousetedChanged()
        {
            if (MountedChanged != null) MountedChanged(this, EventArgs.Empty);
        }

        #region IStorageSpaceInfos
        #region IStorageSpaceInfosAccessor
        internal void Reset()
        {
            syncState = SyncState.None;
            syncVersion++;
        }
        #endregion

        /// <summary>
        /// Locates the drive under the archive's directory. If that drive is not ready, the method
        /// returns false and the previous figures stay unchanged.
        /// </summary>
        protected override bool OnLoad(ZALRELIN.Device.AsyncTask task, object userState)
        {
            bool result = false;
            FileInfo fileInfo = new FileInfo(device.Archive.FullName);
            DriveInfo driveInfo = FindBackupDrive(fileInfo.Directory);
            if (driveInfo.IsReady)
            {
                // Every area gets the same drive numbers, with Used taken as Total minus
                // Available; for example, 500 total and 200 free gives 300 used for memory, card
                // and external card alike.
                card.Available = driveInfo.AvailableFreeSpace;
                card.Total = driveInfo.TotalSize;
                card.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
                memory.Available = driveInfo.AvailableFreeSpace;
                memory.Total = driveInfo.TotalSize;
                memory.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
                externalCard.Available = driveInfo.AvailableFreeSpace;
                externalCard.Total = driveInfo.TotalSize;
                externalCard.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Walks up from the given directory through its parents, comparing each full directory
        /// name with the drive names from DriveInfo.GetDrives, and returns the first drive that
        /// matches.
        /// </summary>
        private static DriveInfo FindBackupDrive(DirectoryInfo dirInfo)
        {
            DriveInfo result = null;
            Dictionary<string, DriveInfo> driveInfoMap = new Dictionary<string, DriveInfo>();
            // Drive names key the map, so a duplicate name keeps the last drive enumerated.
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())  driveInfoMap[driveInfo.Name] = driveInfo;
            DirectoryInfo dir = dirInfo;
            while (dir != null)
            {
                if (driveInfoMap.TryGetValue(dir.FullName, out result)) break;
                dir = dir.Parent;
            }

            // When no ancestor equals a drive name, a DriveInfo is built from the directory's root
            // name as a fallback.
            if (result == null) result = new DriveInfo(dirInfo.Root.Name);
            return result;
        }

        public IStorageSpaceInfo Memory { get { return memory; } }

        public IStorageSpaceInfo Card { get { return card; } }

        public IStorageSpaceInfo ExternalCard { get { return externalCard; } }

        public event EventHandler MountedChanged;
        #endregion

        BackupDevice device;
        StorageSpaceInfo memory;
        StorageSpaceInfo card;
        StorageSpaceInfo externalCard;
    }

    public class StorageSpaceInfo : IStorageSpaceInfo
    {
        /// <summary>
        /// The display name is the last segment of rootPath. Every instance starts as Mounted, and
        /// nothing here changes that state.
        /// </summary>
        public StorageSpaceInfo(StoreMedium storeMedium, string rootPath)
        {
            this.name = UnixPath.GetFileName(rootPath);
            this.storeMedium = storeMedium;
            this.rootPath = rootPath;
            this.mountState = StorageMountState.Mounted;
        }

        #region IStorageSpaceInfo
        public string Name { get { return name; } }

        public long Total { get { return total; } set { total = value; }  }

        public long Available { get { return available; } set { available = value; } }

        public long Used { get { return used; } set { used = value; }  }

        public StoreMedium StoreMedium { get { return storeMedium; } }

        public string RootPath
        {
            get { return rootPath; }

            set { rootPath = value; }
        }

        public StorageMountState MountState { get { return mountState; } }

        /// <summary>
        /// Every storage area reports itself as writable.
        /// </summary>
        public bool CanWrite { get { return true; } }

        #endregion

        string rootPath = string.Empty;
        string name;
        long total;
        long available;
        long used;
        StoreMedium storeMedium;
        StorageMountState mountState;
    }
}
