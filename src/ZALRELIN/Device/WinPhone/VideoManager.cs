/*
 * Builds the video view of a device reached over MTP. Load runs OnLoadWork under syncRoot: it
 * clears the folder list, adds the Videos folder of the first storage, then groups every cached
 * device object with a supported extension into a folder keyed by its parent path, accepting all
 * changes so the loaded state counts as unmodified. SyncState and SyncVersion tell callers whether
 * a load succeeded and how many loads have run. VideoFolderList finds folders by path and, on Add,
 * maps any requested path into a Videos folder on a device storage.
 */
using System;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Device.MTP;

using ZALRELIN.Device.WinPhone;

using ZALRELIN.Conversion;

namespace ZALRELIN.Device.WinPhone
{
    class VideoManager : IVideoManager
    {
        WinPhoneBackupDevice device;
        VideoFolderList folderList;

        /// <summary>
        /// Extensions are stored without the dot; isVido adds it when comparing, and
        /// SupportFileExtensions returns this same array.
        /// </summary>
        static readonly String[] supportExtensionList = new String[] { "mp4", "3gp", "3g2", "avi", "wmv", "m4v"};

        public VideoManager(WinPhoneBackupDevice device)
        {
            this.device = device;
            this.folderList = new VideoFolderList(this);
        }

        /// <summary>
        /// Case-insensitive match on the extension: Clip.MP4 gives .MP4, which equals .mp4 ignoring
        /// case; a name with no extension never matches.
        /// </summary>
        private bool isVido(String filename)
        {
            bool result = false;
            String ext = System.IO.Path.GetExtension(filename);
            foreach (String s in supportExtensionList)
            {
                if (String.Compare(ext, "." + s, true) == 0)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        public virtual IVideoFolderList Folders
        {
            get { return this.folderList; }
        }

        /// <summary>
        /// Counts items across all folders at call time, so it is 0 before a load and includes
        /// items added locally but not yet uploaded.
        /// </summary>
        public virtual int VideoCount
        {
            get
            {
                int result = 0;
                foreach (VideoFolder folder in folderList)
                {
                    result += folder.Items.Count;
                }
                System.Diagnostics.Trace.WriteLine(String.Format("VideoCount = {0}", result));
                return result;
            }
        }

        public WinPhoneBackupDevice Device
        {
            get { return device; }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }


        /// <summary>
        /// Data-saving purposes need the current device state: if it is already loaded, a
        /// DummyAsyncTask reports completion at once, otherwise a load is started. Clearing
        /// purposes return the result of ClearAll, which is null here, and any other purpose
        /// throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.BackupData:
                case PurposeOfPrepareSave.ClearAndSaveData:
                case PurposeOfPrepareSave.Overwrite:
                case PurposeOfPrepareSave.Merge:
                    if (this.SyncState == SyncState.Loaded)
                        return new DummyAsyncTask(true, completed, userState);
                    else
                        return this.Load(completed, userState);
                case PurposeOfPrepareSave.ClearDataInDevice:
                case PurposeOfPrepareSave.Clear:
                    return this.ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted,  object userState)
        {
            throw new NotSupportedException();
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Add | MobileSyncMethods.DeleteSync; }
        }

        #region IMobileSync 成员
        public IAsyncTask Save(SyncCompletedHandler completed, object userState) {
            throw new NotSupportedException();
        }
        #endregion

        #region IMobileResManager 成员

        public string[] SupportFileExtensions
        {
            get { return supportExtensionList; }
        }

        #endregion

        protected object syncRoot = new object();

        protected SyncState syncState = SyncState.NoLoad;
        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        private int syncVersion;
        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Rename | MobileSyncSupports.Edit | MobileSyncSupports.Put | MobileSyncSupports.Get | MobileSyncSupports.GetThumbnail; }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.VIDEO, MobilePlatformID.Mozart);
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Edit | MediaCapacitability.PutVideo | MediaCapacitability.Delete | MediaCapacitability.Get |
                    MediaCapacitability.GetThumbnail;
            }
        }

        /// <summary>
        /// syncRoot is held for the whole load, so concurrent loads cannot interleave their changes
        /// to the folder list, state and version.
        /// </summary>
        protected bool OnLoadWork(AsyncTask task, object userState)
        {
            bool ret = false;
            lock (syncRoot)
            {
                folderList.ListClear();

                syncState = SyncState.Loading;
                // Only the first storage gets the default Videos folder; with no storage at all,
                // ret stays false and the state becomes Error.
                if (device.MTPDevice.StorageMtpObjects != null && device.MTPDevice.StorageMtpObjects.Count > 0)
                {
                    ZALRELIN.Device.MTP.MtpObject storageObject = this.Device.MTPDevice.StorageMtpObjects[0];
                    VideoFolder folder = (VideoFolder)this.folderList.AddSelf(storageObject.FullPath + "/Videos", MediaFolderCategory.CameraRoll);
                    folder.AcceptChanges();//load 到list中表示改着已经和硬件同步了，不含有新建和已删除项

                    System.Diagnostics.Trace.WriteLine(String.Format("WinPhoneBackupDevice.VideoManager begin OnLoadWork "));
                    ret = true;
                    // The result is already true here, so a device with no video files still ends
                    // Loaded, holding only the default folder.
                    foreach (MtpObject mtpobj in device.MTPDevice.GetCacheItems())
                    {
                        if (isVido(mtpobj.Name))
                        {
                            // Find ignores case, so videos directly in the first storage's Videos
                            // folder join the CameraRoll folder added above; any other parent path
                            // gets a new folder with category None.
                            VideoFolder vf = (VideoFolder)this.folderList.Find(mtpobj.Parent.FullPath);
                            if (null == vf)
                            {
                                MediaFolderCategory cat = MediaFolderCategory.None;
                                vf = (VideoFolder)folderList.AddSelf(mtpobj.Parent.FullPath, cat);
                            }
                            // Cached objects that are not file objects are skipped, though their
                            // parent folder has still been added.
                            MtpFileObject addest = mtpobj as MtpFileObject;
                            if (null != addest)
                            {
                                vf.Items.Add(addest);
                            }
                            vf.Items.AcceptChanges();
                            vf.AcceptChanges();

                        }
                    }
                    System.Diagnostics.Trace.WriteLine(String.Format("WinPhoneBackupDevice.VideoManager  OnLoadWork over.."));
                }
                if (ret)
                {
                    syncState = SyncState.Loaded;
                }
                else
                {
                    syncState = SyncState.Error;
                }
                // The version rises on every load, failed or not.
                syncVersion++;
            }
            return ret;
        }

        /// <summary>
        /// The task starts at once; callers learn the outcome through the completion handler and
        /// then SyncState.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(OnLoadWork), null, callback, userState);
            task.Start();
            return task;
        }

    }

    class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
    {
        VideoManager owner;

        public VideoFolderList(VideoManager owner)
        {
            this.owner = owner;
        }
        /// <summary>
        /// Adds a folder with the given path as is, with no lookup or path mapping, and accepts the
        /// list so the folder is not a pending addition; calling it twice with one path gives two
        /// folders.
        /// </summary>
        public IVideoFolder AddSelf(String path, MediaFolderCategory category)
        {
            VideoFolder folder = new VideoFolder(owner, path, category);
            this.Add(folder);
            this.AcceptChanges();
            return folder;
        }

        /// <summary>
        /// Returns an existing folder whose path equals the requested one, ignoring case; otherwise
        /// the path is mapped, and the new folder is added and accepted. The lookup uses the path
        /// as requested, not the mapped one.
        /// </summary>
        public IVideoFolder Add(String path, MediaFolderCategory category)
        {
            VideoFolder folder = (VideoFolder)Find(path);
            if (null == folder)
            {
                ZALRELIN.Device.MTP.MtpObject storageObject = this.owner.Device.MTPDevice.StorageMtpObjects[0];
                if (String.IsNullOrEmpty(path))
                {
                    path = storageObject.FullPath + "/Videos";
                }
                else
                {
                    bool bFindStorageMtpObject = false;
                    String folderName = System.IO.Path.GetFileName(path);
                    String rootPath = path;
                    // The prefix is cut to the length of the first storage's path and compared,
                    // case-sensitively, with every storage path. Only the last segment of path
                    // survives: with storage path R, R/Music/Trip becomes R/Videos/Trip, R/Videos
                    // stays R/Videos, and X/Trip on no known storage becomes the first storage's
                    // path plus /Videos/Trip.
                    if (path.Length > storageObject.FullPath.Length)
                    {
                        rootPath = path.Substring(0, storageObject.FullPath.Length);
                    }
                    foreach (ZALRELIN.Device.MTP.MtpObject mtpObject in owner.Device.MTPDevice.StorageMtpObjects)
                    {
                        if (String.Compare(rootPath, mtpObject.FullPath) == 0)
                        {
                            bFindStorageMtpObject = true;
                            break;
                        }
                    }
                    if (!bFindStorageMtpObject)
                    {
                        path = storageObject.FullPath + "/Videos/" + folderName;
                    }
                    else
                    {
                        String videoFolderName = "Videos";
                        if (String.Compare(videoFolderName, folderName) == 0)
                        {
                            path = rootPath + "/" + folderName;
                        }
                        else
                        {
                            path = rootPath + "/Videos/" + folderName;
                        }
                    }
                }
                folder = new VideoFolder(owner, path, category);
                Add(folder);
                this.AcceptChanges();
            }
            return folder;
        }

        /// <summary>
        /// Matches with a current-culture, case-insensitive comparison and returns the first hit,
        /// or null.
        /// </summary>
        public IVideoFolder Find(string path)
        {
            foreach (IVideoFolder folder in this)
            {
                if (String.Equals(folder.Path, path, StringComparison.CurrentCultureIgnoreCase))
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first folder with that category, such as CameraRoll for the default Videos
        /// folder after a load.
        /// </summary>
        public VideoFolder Find(MediaFolderCategory id)
        {
            foreach (VideoFolder folder in this)
            {
                if (folder.Category == id)
                {
                    return folder;
                }
            }
            return null;
        }

        public IVideoFolder CameraFolder { get { return null; } }
    }
}
