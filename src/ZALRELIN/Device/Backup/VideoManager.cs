/*
 * Keeps the device's video library: a list of folders, each holding its videos, persisted as a
 * single property-list file. OnLoad rebuilds the folder and video objects from that file and marks
 * them as unchanged. OnSave gathers the folder and video records into one content object and
 * writes it. Changes are accepted only when the write succeeds. LoadStat runs a load, or reuses a
 * completed sync, and then fills the shared statistic item with the video count and total size.
 * New folders and videos get ids one above the highest id seen in their list. A video change marks
 * its persistent folder as modified.
 */
using System;
using System.IO;
using System.Drawing;
using ZALRELIN.Conversion;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    class VideoManager : ReadWriteSync, IVideoManager, IMobilePrepareSaveSync
    {
        static string[] supportFileExtensions = new string[] { "*", "mp4", "3gp", "m4v", "mov", "m4p" };
        /// <summary>
        /// Both OnSave and OnLoad use this file name for reading and writing through the device's
        /// FileManager.
        /// </summary>
        const string VideoListName = "Videos.list";

        public VideoManager(BackupDevice device)
        {
            this.device = device;
            this.folders = new VideoFolderList(this);
        }

        /// <summary>
        /// When a sync has already completed, nothing is reloaded; the handlers go to a
        /// DummyAsyncTask with true. Combining the delegates puts OnStatLoaded ahead of the
        /// caller's handler in the invocation list, so the statistics are filled before the caller
        /// is notified.
        /// </summary>
        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            if (syncState == SyncState.Completed)
            {
                return new DummyAsyncTask(
                    true,
                    new SyncCompletedHandler(OnStatLoaded) + completed,
                    userState
                );
            }
            else
            {
                // The statistic is flagged as Loading before the load starts, and OnStatLoaded
                // later moves it to Completed or Error.
                statItem.statState = SyncState.Loading;
                return Load(
                    new SyncCompletedHandler(OnStatLoaded) + completed,
                    userState
                );
            }
        }

        private void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                // Count and size come from the folder list as it stands after the load: the number
                // of items summed over all folders, and the sum of every video's Size.
                statItem.Count = folders.VideoCount;
                statItem.Size = folders.TotalSize;
                statItem.statState = SyncState.Completed;
                statItem.IsDirtied = false;
            }
            else
            {
                statItem.statState = SyncState.Error;
            }
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            VideoContent videoContent = new VideoContent();
            // Folder records are gathered first. Each folder's record is then given its own items'
            // records, so the written content nests videos under their folders.
            videoContent.Folders = folders.GetRecords<VideoFolderRecord>();
            foreach (VideoFolder videoFolder in Folders)
            {
                VideoFolderRecord folderRecord = videoFolder.Record;
                folderRecord.Items = videoFolder.Items.GetRecords<VideoRecord>();
            }

            bool result = device.FileManager.SavePList(VideoListName, videoContent);
            // Folder and item changes are accepted only after the file has been written.
            if (result) folders.AcceptChanges();
            return result;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // The list is cleared first, so a missing or unreadable file (a null result) leaves it
            // empty, and the load still reports success.
            folders.ListClear();
            VideoContent videoContent = device.FileManager.LoadPList<VideoContent>(VideoListName);
            if (videoContent != null)
            {
                foreach (VideoFolderRecord folderRecord in videoContent.Folders)
                {
                    // Each folder is accepted right after it is added, before its videos exist.
                    // Each video is accepted as it is added, so freshly loaded entries start with
                    // no pending changes.
                    VideoFolder videoFolder = new VideoFolder(this, folderRecord);
                    folders.ListAdd(videoFolder);
                    videoFolder.AcceptChanges();
                    foreach (VideoRecord videoRecord in folderRecord.Items)
                    {
                        Video video = new Video(videoFolder, videoRecord);
                        videoFolder.Items.ListAdd(video);
                        video.AcceptChanges();
                    }
                }
            }

            return true;
        }

        protected override bool OnClear(AsyncTask task, object userState)
        {
            folders.ListClear();
            return true;
        }

        public BackupDevice Device { get { return device; } }

        #region IVideoManager
        public IVideoFolderList Folders { get { return folders; } }

        /// <summary>
        /// Recomputed on every access by adding up the item counts of all folders.
        /// </summary>
        public int VideoCount
        {
            get
            {
                int result = 0;
                foreach (IVideoFolder folder in folders)
                {
                    result += folder.Items.Count;
                }
                return result;
            }
        }

        public IFavoriteFolders FavoriteFolders { get { return null; } }
        #endregion

        #region IMobile Impliements
        public string[] SupportFileExtensions { get { return supportFileExtensions; } }
        
        public IEncodeParams EncodeParams
        {
            get
            {
                return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Video, MobilePlatformID.All);
            }
        }

        public MediaCapacitability Capacitabilities { get { return MediaCapacitability.ShowInMediaTree | MediaCapacitability.AutoGenScreenThumb | MediaCapacitability.Edit; } }
        #endregion

        #region IMobileStatistics Impliements
        public bool StatFastLoad { get { return true; } }

        public IStatItem StatItem { get { return statItem; } }
        #endregion

        BackupDevice device;
        VideoFolderList folders;
        StatItem statItem = new StatItem();


        #region IMediaCapacitability
        IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback, object userState)
        {
            return ClearAll(callback, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return PrepareSave(purpose, completed, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return CheckSave(purpose, completed, userState);
        }
        #endregion
    }

    class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
    {
        public VideoFolderList(VideoManager owner) { this.owner = owner; }

        public IVideoFolder Add(string path, MediaFolderCategory category)
        {
            // The path is normalised to Unix separators before the folder is created, so the
            // stored Path always uses them.
            path = UnixPath.ReplaceDirectorySeparatorChars(path);
            // Ids count up from the highest id among the folders in the list.
            VideoFolder folder = new VideoFolder(owner, NextId(), path, category);
            Add(folder);
            return folder;
        }

        /// <summary>
        /// Compares paths case-insensitively under the current culture and returns the first folder
        /// that matches, or null.
        /// </summary>
        public IVideoFolder Find(string path)
        {
            foreach (IVideoFolder folder in this)
            {
                if (string.Equals(folder.Path, path, StringComparison.CurrentCultureIgnoreCase)) return folder;
            }
            return null;
        }

        /// <summary>
        /// Returns the first folder whose category is Camera. If none exists, reading this property
        /// creates one at "DCIM" under the card's root path, adds it and accepts it at once, so the
        /// getter can grow the list.
        /// </summary>
        public VideoFolder CameraFolder
        {
            get
            {
                foreach (VideoFolder folder in this)
                {
                    if (folder.Category == MediaFolderCategory.Camera) return folder;
                }

                VideoFolder cameraFolder = new VideoFolder(owner, NextId(), UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, "DCIM"), MediaFolderCategory.Camera);
                ListAdd(cameraFolder);
                cameraFolder.AcceptChanges();
                return cameraFolder;
            }
        }

        IVideoFolder IVideoFolderList.CameraFolder { get { return this.CameraFolder; } }

        /// <summary>
        /// Unlike CameraFolder, this returns null when no folder has the category.
        /// </summary>
        public VideoFolder Find(MediaFolderCategory id)
        {
            foreach (VideoFolder folder in this)
            {
                if (folder.Category == id) return folder;
            }
            return null;
        }

        public int VideoCount
        {
            get
            {
                int result = 0;
                foreach (IVideoFolder folder in this)
                {
                    result += folder.Items.Count;
                }
                return result;
            }
        }

        public long TotalSize
        {
            get 
            {
                long result = 0;
                foreach (IVideoFolder folder in this)
                {
                    // Each item is enumerated as a Video to read its Size, and the sizes of all
                    // folders are added together.
                    foreach (Video video in folder.Items)
                    {
                        result += video.Size;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Raises maxId to the highest id in the list and returns one above it. For example, with
        /// ids 3 and 7 and maxId 0 this returns 8, and a second call with no new folder returns 9,
        /// because maxId keeps its value between calls; ids are therefore never handed out twice by
        /// this list.
        /// </summary>
        private long NextId()
        {
            foreach (VideoFolder folder in this)
            {
                if (folder.Record.Id > maxId) maxId = folder.Record.Id;
            }
            return ++maxId;
        }

        VideoManager owner;
        long maxId = 0;
    }

    class VideoFolder : MediaFolder<VideoFolderRecord>, IVideoFolder
    {
        public VideoFolder(VideoManager owner, long id, string path, MediaFolderCategory category)
            : base(path, category)
        {
            this.owner = owner;
            this.list = new VideoList(this);
            this.Record.Id = id;

            // The medium is worked out once, from the path at construction time, by matching it
            // against the storage root paths.
            storeMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
        }

        public VideoFolder(VideoManager owner, VideoFolderRecord record)
            : base(record)
        {
            this.owner = owner;
            this.list = new VideoList(this);

            storeMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
        }

        /// <summary>
        /// Accepting a folder also accepts its video list, so one call clears the pending changes
        /// for both.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            list.AcceptChanges();
        }

        public VideoManager Owner { get { return owner; } }

        protected override FileManager FileManager { get { return owner.Device.FileManager; } }

        #region IVideoFolder
        IVideoList IVideoFolder.Items { get { return list; } }

        public VideoList Items { get { return list; } }

        public object Id { get { return Record.Id; } }

        internal StoreMedium StoreMedium { get { return storeMedium; } }

        /// <summary>
        /// No thumbnail is produced; the completion handler gets a DummyAsyncTask built with false.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }
        #endregion

        VideoManager owner;
        VideoList list;
        StoreMedium storeMedium;
    }

    class VideoList : ObjectKeyMediaList<Video, IVideo>, IVideoList
    {
        public VideoList(VideoFolder folder)
        {
            this.folder = folder;
        }


        #region IVideoList
        public IVideo Add(string destFileName)
        {
            return Add(destFileName, MediaCategoryType.Video);
        }

        /// <summary>
        /// The destination path is the folder path joined with the file name after invalid
        /// characters are replaced. The new video takes its store medium from the folder.
        /// </summary>
        public IVideo Add(string destFileName, MediaCategoryType category)
        {
            string destName = UnixPath.Combine(folder.Path, PathUtils.ReplaceFileNameInvalidChars(destFileName));
            Video video = new Video(folder, NextId(), destName, category);
            video.StoreMedium = folder.StoreMedium;
            Add(video);
            return video;
        }
        #endregion

        /// <summary>
        /// After the base handling, adding, modifying or changing the state of a video marks the
        /// folder as modified, but only when the folder is Persistent; folders in any other state
        /// keep their state.
        /// </summary>
        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Modify:
                case DataItemAction.ItemStateChanged:
                    if (folder.ItemState == DataItemState.Persistent) folder.SetModified();
                    break;
            }
        }

        /// <summary>
        /// Works like the folder list's NextId, but over this folder's videos with its own maxId.
        /// Video ids are therefore counted separately in each folder.
        /// </summary>
        private long NextId()
        {
            foreach (Video video in this)
            {
                if (video.Record.Id > maxId) maxId = video.Record.Id;
            }
            return ++maxId;
        }

        VideoFolder folder;
        long maxId = 0;
    }

    class Video : PlayableMedia<VideoRecord>, IVideo
    {
        /// <summary>
        /// Used when loading: the stored record is taken over as it is, and no id or media type is
        /// set here.
        /// </summary>
        public Video(VideoFolder folder, VideoRecord record)
        {
            this.folder = folder;
            this.Record = record;
        }

        /// <summary>
        /// Used for new videos: the record receives the given id, and the media type is set to
        /// Video.
        /// </summary>
        public Video(VideoFolder folder, long id, string fullName, MediaCategoryType category)
            : base(fullName, category)
        {
            this.folder = folder;
            this.Record.Id = id;
            this.MediaType = MediaType.Video;
        }

        public override FileManager FileManager { get { return folder.Owner.Device.FileManager; } }

        /// <summary>
        /// After the base copy, the resolution is copied as well, but only when the source is an
        /// IVideo.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IVideo video = source as IVideo;
            if (video != null) Record.Resolution = video.Resolution;
        }

        #region IVisualMedia 成员
        public Size Resolution
        {
            get
            {
                return Record.Resolution;
            }
            set
            {
                Record.Resolution = value;
            }
        }
        #endregion;

        VideoFolder folder;
    }
}
