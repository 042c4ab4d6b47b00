/*
 * Gathers item counts for the device. A load runs on an AsyncTask that reads three PIMContentSDK
 * item counts (contacts, sms and renvatec), then walks the file system to count and size photos,
 * music and videos by file extension. Each category is a SymbianStatItem that starts at count -1
 * and size -1, marking it as not yet loaded. Only those six items plus the msg total are filled by
 * a load; the others are exposed but keep their initial values. SyncState and SyncVersion report
 * how the latest load ended.
 */
using System;
using System.IO;
using System.Diagnostics;
using ZALRELIN.ThirdParty.Nokia;

namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// 设备中的统计数据
    /// </summary>
    internal class Statistics : IDataStatistics
    {
        /// <summary>
        /// Source of the connection serial that every PIMContentSDK is opened with.
        /// </summary>
        private SymbianDevice device;
        /// <summary>
        /// Cast once from device.FileManager. The constructor throws an InvalidCastException if the
        /// device supplies a different implementation.
        /// </summary>
        private FileManager fileManager;
        private SyncState syncState;
        /// <summary>
        /// Incremented only when a load finishes without an exception reaching OnLoadStatistics.
        /// </summary>
        private int syncVersion;

        /// <summary>
        /// All items are created in the constructor. Only contacts, sms, renvatec, msg, photos,
        /// musics and movies are changed by a load.
        /// </summary>
        private SymbianStatItem contacts;
        private SymbianStatItem sms;
        private SymbianStatItem renvatec;
        private SymbianStatItem msg;
        private SymbianStatItem photos;
        private SymbianStatItem musics;
        private SymbianStatItem movies;
        private SymbianStatItem apps;
        private SymbianStatItem calllog;
        private SymbianStatItem events;
        private SymbianStatItem medias;
        private SymbianStatItem playlists;
        private SymbianStatItem books;
        private SymbianStatItem cameras;
        private SymbianStatItem reminders;
        private SymbianStatItem notes;
        private SymbianStatItem bookmarks;
        private SymbianStatItem recordings;
        private SymbianStatItem ringtones;
        private SymbianStatItem voicemails;
        private SymbianStatItem appVideos;
        private SymbianStatItem appPhotos;
        private SymbianStatItem appDocuments;
        private SymbianStatItem appdatas;
        private SymbianStatItem userData;
		private SymbianStatItem picuture;


        #region ctor

        /// <summary>
        /// Every item is created here, so no property of this class ever returns null.
        /// </summary>
        internal Statistics(SymbianDevice device)
        {
            this.device = device;
            this.fileManager = (FileManager)device.FileManager;

            this.contacts = new SymbianStatItem();
            this.sms = new SymbianStatItem();
            this.renvatec = new SymbianStatItem();
            this.msg = new SymbianStatItem();
            this.photos = new SymbianStatItem();
            this.movies = new SymbianStatItem();
            this.musics = new SymbianStatItem();
            this.apps = new SymbianStatItem();
            this.events = new SymbianStatItem();
            this.calllog = new SymbianStatItem();
            this.medias = new SymbianStatItem();
            this.playlists = new SymbianStatItem();
            this.books = new SymbianStatItem();
            this.cameras = new SymbianStatItem();
            this.reminders = new SymbianStatItem();
            this.notes = new SymbianStatItem();
            this.bookmarks = new SymbianStatItem();
            this.recordings = new SymbianStatItem();
            this.ringtones = new SymbianStatItem();
            this.voicemails = new SymbianStatItem();
            this.appVideos = new SymbianStatItem();
            this.appPhotos = new SymbianStatItem();
            this.appDocuments = new SymbianStatItem();
            this.appdatas = new SymbianStatItem();
            this.userData = new SymbianStatItem();
			this.picuture = new SymbianStatItem();
        }


        #endregion


        #region IDataStatistics

        /// <summary>
        /// Sets Syncing before starting the task and returns the task. The callback receives the
        /// result through the AsyncTask.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, Object userState)
        {
            syncState = SyncState.Syncing;
            AsyncTask task = new AsyncTask(
                new AsyncTaskWorkCallback(OnLoadStatistics), null, callback, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// An exception from the serial lookup or any PIM read marks the load Failed and skips the
        /// file scan. Exceptions inside the file scan are caught by Load(string) and do not fail
        /// the load.
        /// </summary>
        private bool OnLoadStatistics(AsyncTask task, object userState)
        {
            try
            {
                // Each PIMContentSDK is opened with this serial and a different numeric selector,
                // read once, and disposed by its using block.
                string serial = device.Connection.DeviceInfo.PSN;

                // 联系人
                using (PIMContentSDK emSDK = new PIMContentSDK(serial, 1))
                {
                    this.contacts.Count = emSDK.GetItemsCount();
                }

                // 短信
                int smsCount = 0;
                using (PIMContentSDK emSDK = new PIMContentSDK(serial, 4))
                {
                    smsCount += emSDK.GetItemsCount();
                }
                this.sms.Count = smsCount;

                // 彩信
                using (PIMContentSDK emSDK = new PIMContentSDK(serial, 5))
                {
                    this.renvatec.Count = emSDK.GetItemsCount();
                }
                // 短信总数 = 短信 + 彩信
                this.msg.Count = this.sms.Count + this.renvatec.Count;


                // Resets the three file counters before the scan so repeated loads do not add up.
                // IncSize(-Size) brings any size, including the initial -1, to exactly 0.
                this.photos.Count = 0;
                this.photos.IncSize(-this.photos.Size);
                this.musics.Count = 0;
                this.musics.IncSize(-this.musics.Size);
                this.movies.Count = 0;
                this.movies.IncSize(-this.movies.Size);

                // Load catches its own exceptions, so a failed or partial scan still lets this
                // method reach Synced with whatever counts were gathered.
                Load("\\\\");

                this.syncState = SyncState.Synced;
                this.syncVersion++;
            }
            catch
            {
                this.syncState = SyncState.Failed;
            }
            return this.syncState == SyncState.Synced;
        }

        /// <summary>
        /// Opens a file-system handle, scans from root when the handle is nonzero, and always
        /// closes the handle. A zero handle leaves the state unchanged; on success this method sets
        /// Synced itself, and OnLoadStatistics then sets it again.
        /// </summary>
        public void Load(string root)
        {
            IntPtr fsHandle = fileManager.OpenFileSystem();

            try
            {
                if (fsHandle != IntPtr.Zero)
                {
                    LoadFilesRecursive(root, fsHandle);
                    this.syncState = SyncState.Synced;
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine(exp.Message);
                Trace.WriteLine(exp.StackTrace);
            }
            finally
            {
                fileManager.CloseFileSystem(fsHandle);
            }
        }

        /// <summary>
        /// As in MovieManager, only files inside subfolders are visited, not those directly in
        /// root. Each file with the Normal bit is counted in the first matching category, tested in
        /// the order photo, music, video, so no file is counted twice. Zero-length files and the
        /// IsFolder flag are not checked here, so the video count can differ from MovieManager's
        /// video list.
        /// </summary>
        internal void LoadFilesRecursive(string parentPath, IntPtr fsHanlde)
        {
            IDeviceFileInfo[] arrySubFolders = fileManager.GetDirectories(parentPath, fsHanlde);
            foreach (IDeviceFileInfo subFolder in arrySubFolders)
            {
                IDeviceFileInfo[] fileInfos = fileManager.GetFiles(subFolder.Path, fsHanlde);
                foreach (IDeviceFileInfo fileInfo in fileInfos)
                {
                    if ((fileInfo.FileAttributes & FileAttribute.Normal) == FileAttribute.Normal)
                    {
                        if (PhotoManager.IsSupported(fileInfo.Name))
                        {
                            // The item starts at count -1 and size -1, so each increment assumes
                            // Count was set to 0 beforehand. The size is likewise reset to 0
                            // beforehand, so after one file of 100 bytes it reads 100.
                            this.photos.IncCount();
                            this.photos.IncSize(fileInfo.Length);
                        }
                        else if (MusicManager.IsSupported(fileInfo.Name))
                        {
                            this.musics.IncCount();
                            this.musics.IncSize(fileInfo.Length);
                        }
                        else if (MovieManager.IsSupported(fileInfo.Name))
                        {
                            this.movies.IncCount();
                            this.movies.IncSize(fileInfo.Length);
                        }
                    }
                }
                // Recurses after the files of this subfolder are counted, which gives a
                // depth-first walk.
                LoadFilesRecursive(subFolder.Path, fsHanlde);
            }
        }

        /// <summary>
        /// 应用程序信息
        /// </summary>
        public IStatItem AppInfo
        {
            // Like every item not set in OnLoadStatistics, this one keeps count -1, size -1 and
            // IsDirtied true.
            get { return this.apps; }
        }

        /// <summary>
        /// 联系人
        /// </summary>
        public IStatItem Contacts
        {
            get { return this.contacts; }
        }

        /// <summary>
        /// 视频
        /// </summary>
        public IStatItem Movies
        {
            get { return this.movies; }
        }

        /// <summary>
        /// 音乐
        /// </summary>
        public IStatItem Musics
        {
            get { return this.musics; }
        }

        /// <summary>
        /// 图片
        /// </summary>
        public IStatItem Photos
        {
            get { return this.photos; }
        }

        public IStatItem Sms
        {
            get { return this.sms; }
        }

        public IStatItem RENVATEC
        {
            get { return this.renvatec; }
        }

        /// <summary>
        /// Sum of the sms and renvatec counts from the last load; for example, 12 and 3 give 15. It
        /// reads -1 before the first load.
        /// </summary>
        public IStatItem Msg
        {
            get { return this.msg; }
        }

        public IStatItem Calllog
        {
            get { return this.calllog; }
        }

        public IStatItem Events
        {
            get { return this.events; }
        }

        public IStatItem Playlists
        {
            get { return this.playlists; }
        }

        public IStatItem Medias
        {
            get { return this.medias; }
        }

        public IStatItem Books
        {
            get { return this.books; }
        }

        public IStatItem Cameras
        {
            get { return this.cameras; }
        }

        public IStatItem Reminders
        {
            get { return this.reminders; }
        }

        public IStatItem Notes
        {
            get { return this.notes; }
        }

        public IStatItem Bookmarks
        {
            get { return this.bookmarks; }
        }

        public IStatItem Recordings
        {
            get { return this.recordings; }
        }

        public IStatItem Ringtones
        {
            get { return this.ringtones; }
        }

        public IStatItem Voicemails
        {
            get { return this.voicemails; }
        }

        public IStatItem AppVideos
        {
            get { return this.appVideos; }
        }

        public IStatItem AppPhotos
        {
            get { return this.appPhotos; }
        }

        public IStatItem AppDocuments
        {
            get { return this.appDocuments; }
        }

        public IStatItem AppDatas
        {
            get { return this.appdatas; }
        }

        public IStatItem UserData
        {
            get { return this.userData; }
        }

		public IStatItem Pictures
        {
            get { return this.picuture; }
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
            get { return MobileSyncSupports.ProgressReport; }
        }

        #endregion
    }

    /// <summary>
    /// 设备统计数据
    /// </summary>
    internal class SymbianStatItem : IStatItem
    {
        /// <summary>
        /// -1 marks the size as not loaded. IncSize adds to the current value, so the size must be
        /// brought to 0 before the first increment.
        /// </summary>
        long size = -1;
        /// <summary>
        /// Also -1 until it is set. IncCount from -1 gives 0, which is why Count is set to 0 before
        /// counting starts.
        /// </summary>
        int count = -1;
        /// <summary>
        /// True for items made by the default constructor. Only the (count, size) constructor
        /// clears it, and nothing sets it afterwards.
        /// </summary>
        bool isDirtied = true;

        public SymbianStatItem()
        {
        }

        /// <summary>
        /// Creates an item with known values, marked as not dirty.
        /// </summary>
        public SymbianStatItem(int count, long size)
        {
            this.count = count;
            this.size = size;
            this.isDirtied = false;
        }

        /// <summary>
        /// 增加计数
        /// </summary>      
        public void IncCount()
        {
            ++count;
        }

        /// <summary>
        /// 增加字节大小
        /// </summary>
        /// <param name="size">文件大小</param>
        public void IncSize(long size)
        {
            // Adds without any check, so a negative argument lowers the total; Statistics relies
            // on this to reset sizes.
            this.size += size;
        }

        public int Count
        {
            get
            {
                return this.count;
            }
            set
            {
                // Setting Count leaves Size and IsDirtied untouched.
                count = value;
            }
        }

        public long Size
        {
            get { return this.size; }
        }

        public bool IsDirtied
        {
            get { return this.isDirtied; }
        }
    }
}
