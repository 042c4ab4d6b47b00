/*
 * Reports total, available and used space for the device memory and the memory card, and finds
 * their root folders. Load starts an AsyncTask whose worker opens a file-system handle, refreshes
 * the memory values, and reads them per memory type into StorageSpaceInfo objects. It then lists
 * the top-level folders and matches each one to a store by its memory type. The three
 * StorageSpaceInfo objects are created once and updated in place, so references taken from Memory,
 * Card or ExternalCard see later loads. The external card has an empty memory type and is never
 * loaded, so it keeps zero sizes and no root path.
 */
using System;
using System.Runtime.InteropServices;
using ZALRELIN.ThirdParty.Nokia;

namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// 设备中的存储空间信息集合
    /// </summary>
    internal class StorageSpaceInfos : IStorageSpaceInfos
	{
        private SymbianDevice device;
        private StorageSpaceInfo sdCardStore;
        private StorageSpaceInfo memoryStore;
        private StorageSpaceInfo extCardStore;
        /// <summary>
        /// Syncing while a load runs, then Synced or Failed.
        /// </summary>
        private SyncState state;
        private int syncVersion;

		public StorageSpaceInfos(SymbianDevice device)
		{
            this.device = device;

            this.syncVersion = 0;
            // These memory-type strings are what the native size queries ask about and what the
            // folder entries are matched against.
            this.memoryStore = new StorageSpaceInfo(StoreMedium.Device, "DEV", StorageMountState.Mounted);
            this.sdCardStore = new StorageSpaceInfo(StoreMedium.Card, "MMC", StorageMountState.Mounted);
            this.extCardStore = new StorageSpaceInfo(StoreMedium.Card, String.Empty, StorageMountState.Mounted);
        }

        #region IMobileReadSync

        /// <summary>
        /// Marks the state Syncing, starts GetStorageInfos on an AsyncTask and returns the task.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, Object userState)
        {
            this.state = SyncState.Syncing;

            AsyncTask task = new AsyncTask(
                new AsyncTaskWorkCallback(GetStorageInfos), null, callback, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Any exception marks the load Failed and leaves SyncVersion unchanged. The handle is
        /// closed in every case, even when opening returned zero.
        /// </summary>
        private bool GetStorageInfos(AsyncTask task, object userState)
        {
            FileManager fileManager = (FileManager)device.FileManager;
            IntPtr fsHanlde = fileManager.OpenFileSystem();
            try
            {
                int nRet = CONAFileSystem.CONARefreshDeviceMemoryValues(fsHanlde);

                long llAvailableSize, llUsedSize, llTotalSize;
                // The native call returns total, available and used in that order. Load takes
                // total before available, so the arguments are passed in that matching order.
                if (CONAFileSystem.CONAGetMemoryValues(fsHanlde, memoryStore.MemoryType,
                    out llTotalSize, out llAvailableSize, out llUsedSize) >= 0)
                {
                    memoryStore.Load(llTotalSize, llAvailableSize, llUsedSize,
                                       StorageMountState.Mounted);
                }

                // As with device memory, a negative return skips the update. The card then keeps
                // the figures from an earlier load, or zeros if there was none.
                if (CONAFileSystem.CONAGetMemoryValues(fsHanlde, sdCardStore.MemoryType,
                    out llTotalSize, out llAvailableSize, out llUsedSize) >= 0)
                {
                    sdCardStore.Load(llTotalSize, llAvailableSize, llUsedSize,
                                        StorageMountState.Mounted);
                }

                // Root paths are looked up after the sizes are read, using the same handle.
                FindStoragesRoot(fsHanlde, @"\\");

                this.syncVersion++;
                this.state = SyncState.Synced;
            }
            catch
            {
                this.state = SyncState.Failed;
            }
            finally
            {
                fileManager.CloseFileSystem(fsHanlde);
            }

            return this.state == SyncState.Synced;
        }

        /// <summary>
        /// Lists only the folders directly under path, with no recursion. It sets RootPath on the
        /// store whose memory type matches the folder's, compared ignoring case. Folders of other
        /// memory types are skipped, and a store that no folder matches keeps its previous root
        /// path.
        /// </summary>
        private void FindStoragesRoot(IntPtr fsHandle, string path)
        {
            int nFlag = 0;
            IntPtr hFind = IntPtr.Zero;

            // Flag value passed to CONAFindBegin, which returns the search handle through hFind.
            nFlag = 128;

            int nRet = CONAFileSystem.CONAFindBegin(fsHandle, nFlag, ref hFind, path);
            // A negative result means no search was started, so no folder is read and CONAFindEnd
            // is not called.
            if (nRet >= 0)
            {
                CONAPI_FOLDER_INFO stFileInfo;
                // One unmanaged buffer is reused for every folder entry and freed in the finally
                // block.
                IntPtr stFileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CONAPI_FOLDER_INFO2)));
                try
                {
                    // The loop ends when CONAFindNextFolder returns a negative value.
                    while ((nRet = CONAFileSystem.CONAFindNextFolder(hFind, stFileInfoPtr)) >= 0)
                    {
                        stFileInfo = (CONAPI_FOLDER_INFO)Marshal.PtrToStructure(stFileInfoPtr, typeof(CONAPI_FOLDER_INFO));
                        // At the root no separator is added, so path \\ and name C: give \\C:.
                        // Deeper down, a backslash joins the two.
                        string folderPath = path + (path == @"\\" ? String.Empty : "\\") + stFileInfo.pstrName;

                        // Content-type value passed to CONAGetFolderInfo. Its result only decides
                        // whether the content structure is read back and released.
                        int nContentType = 2;

                        CONAPI_FOLDER_CONTENT stInfo = new CONAPI_FOLDER_CONTENT();
                        stInfo.iSize = Marshal.SizeOf(typeof(CONAPI_FOLDER_CONTENT));

                        IntPtr pFolderContent = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CONAPI_FOLDER_CONTENT)));
                        Marshal.StructureToPtr(stInfo, pFolderContent, false);

                        nRet = CONAFileSystem.CONAGetFolderInfo(fsHandle, nContentType, null, folderPath, pFolderContent, null);

                        if (String.Equals(stFileInfo.pstrMemoryType, memoryStore.MemoryType, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The root path is path plus name plus a backslash; for example,
                            // folder C: at the root gives \\C:\.
                            memoryStore.RootPath = path + stFileInfo.pstrName + "\\";
                        }
                        else if (String.Equals(stFileInfo.pstrMemoryType, sdCardStore.MemoryType, StringComparison.CurrentCultureIgnoreCase))
                        {
                            sdCardStore.RootPath = path + stFileInfo.pstrName + "\\";
                        }

                        // The content structure is read back and released only on a zero result.
                        if (nRet == 0)
                        {
                            stInfo = (CONAPI_FOLDER_CONTENT)Marshal.PtrToStructure(pFolderContent, typeof(CONAPI_FOLDER_CONTENT));
                            CONAFileSystem.CONAFreeFolderContentStructure(pFolderContent);
                        }

                        // Called after each entry, before the shared buffer is filled by the next
                        // CONAFindNextFolder.
                        CONAFileSystem.CONAFreeFolderInfoStructure(stFileInfoPtr);

                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(stFileInfoPtr);
                    // In the finally block, so the search is ended even if reading an entry
                    // throws.
                    nRet = CONAFileSystem.CONAFindEnd(hFind);
                }
            }
        }
		
		#endregion

        #region IStorageSpaceInfos 成员

        public SyncState SyncState
        {
            get { return this.state; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.ProgressReport; }
        }

        public IStorageSpaceInfo Memory
        {
            get { return this.memoryStore; }
        }

        public IStorageSpaceInfo Card
        {
            get { return this.sdCardStore; }
        }

        public IStorageSpaceInfo ExternalCard
        {
            get { return this.extCardStore; }
        }

        #endregion

        #region INotifyMounted Members

        /// <summary>
        /// Handlers are accepted and dropped; the event is never raised.
        /// </summary>
        public event EventHandler MountedChanged
        {
            add { }
            remove { }
        }

        #endregion

    }

    /// <summary>
    /// 设备中的存储空间信息
    /// </summary>
    internal class StorageSpaceInfo : IStorageSpaceInfo
    {
        private long total;
        private long available;
        private long used;
        /// <summary>
        /// Memory-type string used both for the native size queries and for matching folders to
        /// this store.
        /// </summary>
        private string memoryType;
        /// <summary>
        /// Null until a load finds a matching folder or Load(string) is called. Name returns it
        /// too.
        /// </summary>
        private string rootPath;
        private StoreMedium storeMedium;
        private StorageMountState mountState;

        #region ctor

        public StorageSpaceInfo()
        {
        }

        internal StorageSpaceInfo(StoreMedium medium, string memoryType, StorageMountState mountState)
        {
            this.storeMedium = medium;
            this.memoryType = memoryType;
            this.mountState = mountState;
        }


        #endregion

        #region IStorageSpaceInfo 成员
        
        /// <summary>
        /// A negative total or available value is stored as 0, so -1 becomes 0. Used is stored as
        /// given and is not derived from the other two.
        /// </summary>
        internal void Load(long total, long available, long used, StorageMountState mountState)
        {
            this.total = Math.Max(0, total);
            this.available = Math.Max(0, available);
            this.used  = used;
            this.mountState = mountState;
        }

        /// <summary>
        /// Has the same effect as the internal RootPath setter.
        /// </summary>
        internal void Load(String rootPath)
        {
            this.rootPath = rootPath;
        }

        /// <summary>
        /// Returns the root path, so it is null until a root has been found.
        /// </summary>
        public string Name
        {
            get { return this.rootPath; }
        }

        public long Total
        {
            get { return this.total; }
        }

        public long Available
        {
            get { return this.available; }
        }

        public long Used
        {
            get { return this.used; }
        }

        public StoreMedium StoreMedium
        {
            get { return this.storeMedium; }
        }

        public string MemoryType
        {
            get { return this.memoryType; }
        }

        public string RootPath
        {
            get { return this.rootPath; }
            internal set { this.rootPath = value; }
        }

        public StorageMountState MountState
        {
            get { return this.mountState; }
        }

        /// <summary>
        /// Every read throws NotSupportedException.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                throw new NotSupportedException();
            }
        }		

        #endregion
    }

}
