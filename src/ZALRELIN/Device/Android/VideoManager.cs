/*
 * Mirrors the device's videos as a list of folders with their items. Load fetches the movie list
 * page by page through MediaOperator, and OnLoadMovies rebuilds the folders from each page,
 * carrying hidden items across pages in oldItems. Save gathers the changed videos from every
 * folder into one multi-query task. PrepareSave picks, per transfer purpose, an immediate success,
 * a load or a clear-all, and at TransferEnd it starts a media scan over every folder. syncState
 * and transfering are set by these calls and read by callers and by PrepareSave.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.IO;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Localization;

namespace ZALRELIN.Device.Android
{
    class VideoManager : IVideoManager, IMobilePrepareSaveSync
    {
        private AndroidDevice device;
        private VideoFolderList folderList;
        private SyncState syncState;
        private bool transfering;
        /// <summary>
        /// Holds hidden videos taken out of their folders on the first page, keyed by lower-case
        /// path. They are updated in place when a later page lists the same path, and all are put
        /// back into their folders on the last page.
        /// </summary>
        private Dictionary<string, Video> oldItems = new Dictionary<string, Video>();

        public VideoManager(AndroidDevice device)
        {
            this.device = device;
            folderList = new VideoFolderList(this);
        }

        internal void Reset()
        {
            syncState = SyncState.NotLoaded;
            folderList.ListClear();
        }

        internal void MarkDirty()
        {
            syncState = SyncState.Dirty;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Uses a default page size of 20 items and no per-page callback.
            return Load(20, null, callback, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageComplated, SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Synchronizing;

            return MediaOperator.LoadMovies(device.Session, pageSize,
                new IQResponseEventHandler(OnLoadMovies), pageComplated, callback, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Only the items reported by GetChanges are added, one sub-task each. OnSaveMovies sets
        /// Sucessed only when the whole task succeeds; otherwise the state stays Saving.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            syncState = SyncState.Saving;

            MultiIQQueryTask task = new MultiIQQueryTask(device.Session,
                new SyncCompletedHandler(OnSaveMovies),
                allCompleted, userState);

            foreach (VideoFolder folder in folderList)
            {
                foreach (Video video in folder.Items.GetChanges())
                {
                    task.Add(video.GetSaveTask(itemCompleted, userState));
                }
            }

            task.Start();

            return task;
        }

        private void OnSaveMovies(object sender, SyncCompletedEventArgs args)
        {
            if (args.Result == SyncResult.Sucessed)
            {
                syncState = SyncState.Sucessed;
            }
        }

        private void OnLoadMovies(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                VideoResponse response = args.GetResponse<VideoResponse>();

                // Built fresh for each page, so the id lookup only finds existing folders on the
                // first page; later pages fall back to a path search.
                Dictionary<int, VideoFolder> foldersDic = new Dictionary<int, VideoFolder>();
                if (args.IsFirstPage)
                    oldItems.Clear();

                // The first page empties every known folder and indexes it by id. It walks each
                // folder backwards so ListRemoveAt does not shift unvisited items, keeps only
                // hidden items, and drops the rest to be rebuilt from the reply.
                if (args.IsFirstPage)
                {
                    foreach (VideoFolder folder in folderList)
                    {
                        if (!foldersDic.ContainsKey(folder.Id))
                            foldersDic.Add(folder.Id, folder);

                        for (int i = folder.Items.Count - 1; i >= 0; i--)
                        {
                            Video photo = folder.Items[i] as Video;
                            folder.Items.ListRemoveAt(i);
                            if ((photo.Attributes & MediaAttributes.Hidden) == MediaAttributes.Hidden)
                                oldItems.Add(photo.Path.ToLower(), photo);
                        }
                    }
                }

                if (response.items != null)
                {
                    foreach (VideoNode i in response.items)
                    {
                        // Items without a folder, with folder id 0, or without a path are skipped.
                        if (i.folder != null && i.folder.id != 0 && !string.IsNullOrEmpty(i.path))
                        {
                            int key = i.folder.id;
                            VideoFolder folder;
                            if (!foldersDic.TryGetValue(key, out folder))
                            {
                                // An unknown folder id is resolved through the item's directory,
                                // so /sdcard/Movies/a.mp4 gives /sdcard/Movies. That path is
                                // matched against existing folders before a new, already accepted
                                // folder is added.
                                string path = UnixPath.GetDirectoryName(i.path);
                                if (!string.IsNullOrEmpty(path))
                                {
                                    folder = folderList.Find(path);
                                    if (folder == null)
                                    {
                                        folder = new VideoFolder(this, i.folder, path, MediaFolderCategory.None);
                                        folderList.ListAdd(folder);
                                        foldersDic.Add(key, folder);
                                        folder.AcceptChanges();
                                    }
                                }
                            }
                            if (folder != null)
                            {
                                folder.SetNewAdded(false);

                                Video oldItem;
                                // The lower-case key makes the match case-insensitive. A match is
                                // reloaded in place and returns to its folder on the last page;
                                // otherwise a new Video is created, added and accepted.
                                if (oldItems.TryGetValue(i.path.ToLower(), out oldItem))
                                {
                                    oldItem.Load(i);
                                    oldItem.AcceptChanges();
                                }
                                else
                                {
                                    oldItem = new Video(folder, i);
                                    folder.Items.ListAdd(oldItem);
                                    oldItem.AcceptChanges();
                                }
                            }
                        }
                    }

                    if (args.IsLastPage)
                    {
                        // When nothing was loaded at all and no folder exists for the Movies
                        // directory, a hidden virtual folder is added, so a load with no videos
                        // still leaves one folder.
                        string otherDir = device.StorageInfos.ANDROID_DIRECTORY_MOVIES;
                        VideoFolder otherFolder = folderList.Find(otherDir);
                        if (otherFolder == null && folderList.Count == 0)
                        {
                            otherFolder = new VideoFolder(this, otherDir, MediaFolderCategory.None,
                                MediaAttributes.Hidden | MediaAttributes.SupportAdd | MediaAttributes.CanFavority | MediaAttributes.CanRate | MediaAttributes.Virtual);
                            folderList.Add(otherFolder);
                        }
                        foreach (Video video in oldItems.Values)
                        {
                            video.Folder.Items.ListAdd(video);
                        }

                        // Sweeps backwards so RemoveAt leaves the unvisited indexes intact. The
                        // Movies folder, new-added folders and folders with items are kept.
                        for (int j = folderList.Count - 1; j >= 0; j--)
                        {
                            VideoFolder folder = folderList[j] as VideoFolder;
                            if (folder != otherFolder && !folder.IsNewAdded && folder.Items.Count == 0)
                            {
                                folderList.RemoveAt(j);
                            }
                        }
                    }
                }

                // Completion is marked only on the last page. A last page without items still
                // reaches this point, but the cleanup above is then skipped.
                if (args.IsLastPage)
                {
                    syncState = SyncState.Sucessed;
                }
            }
            else
            {
                syncState = SyncState.Failed;
            }
        }

        /// <summary>
        /// Asks the device to remove all videos; OnClearAll empties the local list only when a
        /// response arrives.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return Session.SendIQPacket(new IQPacket(IQPacketType.set,
                         new MediaIQQuery("video", MediaAction.remove)),
                         new IQResponseEventHandler(OnClearAll), completed, userState);
        }

        void OnClearAll(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                folderList.ListClear();
                syncState = SyncState.Sucessed;
            }
            else
            {
                syncState = SyncState.Failed;
            }
        }
        /// <summary>
        /// Every purpose except TransferEnd marks a transfer as in progress. Add and overwrite
        /// succeed at once. Edit, merge and plain transfer reuse a successful load or load again.
        /// Full transfer, clear and transfer-with-clean wipe the device list, and any other value
        /// throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.AddTransferBegin:
                case PurposeOfPrepareSave.Overwrite:
                    transfering = true;
                    return new DummyAsyncTask(true, completed,userState);
                case PurposeOfPrepareSave.EditTransferBegin:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.PurposeOfPrepareSave_Transfer:
                    transfering = true;
                    if (SyncState == SyncState.Sucessed)
                        return new DummyAsyncTask(true, completed, userState);
                    return Load(completed, userState);
                case PurposeOfPrepareSave.FullTransferBegin:
                case PurposeOfPrepareSave.Clear:
                case PurposeOfPrepareSave.PurposeOfPrepareSave_Transfer | PurposeOfPrepareSave.PurposeOfPrepareSave_Clean:
                    transfering = true;
                    return ClearAll(completed, userState);
                case PurposeOfPrepareSave.TransferEnd:
                    transfering = false;
                    return AsyncTask.NewTask(string.Empty, DoScanAllFolderVideo, completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        /// <summary>
        /// Runs one media scan per folder path as a sub-task and keeps scanning after a failure.
        /// The result is true only if every scan succeeds, and true when there are no folders.
        /// </summary>
        private bool DoScanAllFolderVideo(AsyncTask task)
        {
            bool ret = true;
            foreach (var i in Folders)
            {
                ret &= task.ExecuteTask(device.FileManager.MediaFileScanTask(i.Path, null, null));
            }
            return ret;
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public AndroidDevice Device
        {
            get { return device; }
        }

        public Session Session
        {
            get { return device.Session; }
        }

        public VideoFolderList Folders
        {
            get
            {
                return folderList;
            }
        }

        IVideoFolderList IVideoManager.Folders
        {
            get { return folderList; }
        }

        public int VideoCount
        {
            get
            {
                int count = 0;
                foreach (VideoFolder folder in folderList)
                {
                    count += folder.Items.Count;
                }
                return count;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.All;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
        }

        /// <summary>
        /// The version is taken from the folder list rather than kept by this manager.
        /// </summary>
        public int SyncVersion
        {
            get
            {
                return folderList.SyncVersion;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.All;
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                // EMUI 3 or later is checked first, so it wins whatever the Android version is.
                // Each later list in the fields below extends the one before it.
                if (device.DeviceInfo.EmuiVersionCode.Major >= 3)
                    return supportFileExtensionsHuawei;
                if (device.DeviceInfo.AndroidVersionCode >= AndroidVersion.ANDROID_50_LOLLIPOP)
                {
                    if (device.DeviceInfo.IsSamsung)
                        return supportFileExtensionsSamsungLollipop;
                    else
                        return supportFileExtensionsLollipop;
                }
                else
                {
                    return supportFileExtensions;
                }
            }
        }

        private static string[] supportFileExtensions = new string[] { "mp4", "3gp", "mp3", "aac", "ogg", "m4a", "flac", "wav" };
        private static string[] supportFileExtensionsLollipop = new string[] { "mp4", "3gp", "mp3", "aac", "ogg", "m4a", "flac", "wav", "avi", "m4v" };
        private static string[] supportFileExtensionsSamsungLollipop = new string[] { "mp4", "3gp", "mp3", "aac", "ogg", "m4a", "flac", "wav", "avi", "m4v", "asf", "flv", "mkv" };
        private static string[] supportFileExtensionsHuawei = new string[] { "mp4", "3gp", "mp3", "aac", "ogg", "m4a", "flac", "wav", "avi", "m4v", "asf", "flv", "mkv", "mov" };

        public IEncodeParams EncodeParams
        {
            get { return Conversion.EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Video, MobilePlatformID.Android); }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.SrcPath | MediaCapacitability.Playlist | MediaCapacitability.AllTags;
            }
        }

        internal bool Transfering { get { return transfering; } }
    }
}
