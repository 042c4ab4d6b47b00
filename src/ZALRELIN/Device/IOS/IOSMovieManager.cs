/*
 * Keeps an in-memory list of video folders for an iOS device and syncs it with the device's media
 * database through queued async tasks. Load runs a LoadAsyncTask on the device read connection.
 * That task empties the folder list, refreshes the database, builds one master folder of video
 * items plus one folder per visible playlist, and marks the manager Connected. Save, ClearAll and
 * PrepareSave queue write tasks on WriteConn. ClearAll chains a load first when the manager is not
 * Connected, and PrepareSave chooses between loading and clearing by purpose. The nested tasks
 * write syncState, syncVersion and syncSupports, and the public properties read them.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Design;
using DORLAVIO.Localization;
using ZALRELIN.Conversion;
using System.Linq;

namespace ZALRELIN.Device.IOS
{
    class IOSMovieManager : MediaManageBase, IVideoManager, IMobileListSync, IMobilePrepareSaveSync
    {
        /// <summary>
        /// Rebuilt from scratch by each load and emptied by a clear. Save reads its pending
        /// changes, and VideoCount sums over it.
        /// </summary>
        private MovieFolderList folderList;

        /// <summary>
        /// Set to Loading when a load starts, to Connected after a successful load or clear, and to
        /// Unknown when a load stops early. ClearAll and PrepareSave branch on it.
        /// </summary>
        private SyncState syncState;
        /// <summary>
        /// Starts at zero and rises by one each time LoadAsyncTask gets through all of its steps.
        /// </summary>
        private int syncVersion;
        /// <summary>
        /// Starts as All and becomes ListSupports combined with the database's own flags whenever a
        /// load or clear task completes while a database is present.
        /// </summary>
        private MobileSyncSupports syncSupports = MobileSyncSupports.All;

        /// <summary>
        /// What a list of the media library always supports (its database only adds what it keeps
        /// beyond the items, such as playlists), so it stays readable and writable once loaded.
        /// </summary>
        internal const MobileSyncSupports ListSupports = MobileSyncSupports.Read | MobileSyncSupports.Write | MobileSyncSupports.Delete;

        /// <summary>
        /// Shared by every instance, and SupportFileExtensions hands out this same array. Entries
        /// carry no leading dot.
        /// </summary>
        internal static string[] supportFileExtensions = new string[] { "mp4", "3gp", "m4v", "mov", "m4p" };

        public IOSMovieManager(PodDevice device)
            : base(device, MediaType.Movie)
        {
            folderList = new MovieFolderList(this);
        }

        /// <summary>
        /// The base class is disposed first. The media database is disposed only when disposing is
        /// true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (MediaDB != null)
                {
                    MediaDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets Loading before queuing so callers see the state at once, then adds the task to the
        /// device read connection and starts it. The returned task is the one that later calls
        /// callback.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Loading;
            LoadAsyncTask task = GetLoadTask(callback, userState);
            device.MediaReadConn.Add(task);
            task.Start();
            return task;
        }

        private LoadAsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
        {
            return new LoadAsyncTask(this, callback, userState);
        }

        /// <summary>
        /// Fills the folder list from the media database on the read connection. It returns early
        /// with state Unknown, without reaching FireComplete, when the refresh fails or when a
        /// progress check at 10, 50 or 80 returns true.
        /// </summary>
        class LoadAsyncTask : AsyncExecuteTask
        {
            private IOSMovieManager movieManager;

            public LoadAsyncTask(IOSMovieManager movieManager, SyncCompletedHandler complete, object userState)
                : base(movieManager, userState, complete)
            {
                this.movieManager = movieManager;
            }

            protected override void OnExecute()
            {
                movieManager.syncState = SyncState.Loading;
                var device = this.movieManager.device;
                var mediaDB = this.movieManager.MediaDB;

                // Two steps. The refresh below reports into it, and the later checkpoints report
                // percentages through IProgressHelper.Async.
                StepsProgress stepProgress = new StepsProgress(this, 2);

                try
                {
                    // The old folders are dropped before the refresh, so a failed or stopped load
                    // leaves the list empty rather than stale.
                    movieManager.folderList.ListClear();
                    if (!mediaDB.Refresh(true, stepProgress))
                    {
                        stepProgress.FinalComplete();
                        movieManager.syncState = SyncState.Unknown;
                        return;
                    }

                    Media[] videos = GetAllVideo(mediaDB);

                    if (IProgressHelper.Async(stepProgress, 10))
                    {
                        stepProgress.FinalComplete();
                        movieManager.syncState = SyncState.Unknown;
                        return;
                    }

                    String allCaption = ML.GetText("INF_MovieLibrary", "All Videos");
                    // The master folder has id 0 and category Master. Only media whose MediaType
                    // is Video are put into it, so any other type returned by GetAllVideo is
                    // skipped.
                    MovieFolder allFolder = new MovieFolder(0, allCaption, MediaFolderCategory.Master, MediaAttributes.Deleted | MediaAttributes.IsMaster);
                    foreach (Media iVid in videos)
                    {
                        switch (iVid.MediaType)
                        {
                            case MediaDBType.Video:
                                Movie movie = new Movie(iVid);
                                allFolder.Items.ListAdd(movie);
                                // Each movie gets the folder as Parent and is accepted, so it
                                // counts as unchanged and the next Save does not pick it up.
                                movie.Parent = allFolder;
                                movie.AcceptChanges();
                                break;
                        }
                    }
                    // The master folder is added before any playlist folder, so after a complete
                    // load it is the first folder in the list.
                    movieManager.folderList.ListAdd(allFolder);
                    allFolder.Parent = movieManager.folderList;
                    allFolder.AcceptChanges();

                    if (IProgressHelper.Async(stepProgress, 50))
                    {
                        stepProgress.FinalComplete();
                        movieManager.syncState = SyncState.Unknown;
                        return;
                    }

                    foreach (IPlayListInfo playlistInfo in mediaDB.GetPlaylists())
                    {
                        // Hidden playlists get no folder.
                        if (playlistInfo.Hidden)
                            continue;

                        MovieFolder customFolder = new MovieFolder(playlistInfo);

                        // Only members of the Movie category are listed. Unlike the master folder,
                        // these items get no Video check and no Parent.
                        foreach (long mediaId in mediaDB.GetPlaylistMedias(playlistInfo.Id, MediaDBCategoryType.Movie))
                        {
                            Movie playlistMovie = new Movie(mediaDB.GetMedia(mediaId));
                            customFolder.Items.Add(playlistMovie);
                            playlistMovie.AcceptChanges();
                        }
                        movieManager.folderList.ListAdd(customFolder);
                        customFolder.Parent = movieManager.folderList;
                        customFolder.AcceptChanges();
                    }

                    if (IProgressHelper.Async(stepProgress, 80))
                    {
                        stepProgress.FinalComplete();
                        movieManager.syncState = SyncState.Unknown;
                        return;
                    }

                    // Only this path counts as success. The version rises, the state becomes
                    // Connected, and the whole list is accepted so the freshly built folders show
                    // no pending changes.
                    syncResult = SyncResult.SUCCEEDED;
                    movieManager.syncVersion++;
                    movieManager.syncState = SyncState.Connected;
                    movieManager.folderList.AcceptChanges();
                }
                catch
                {
                    // Any exception reports ACCESS_DENIED. syncState is not changed here, and
                    // FireComplete below is still reached.
                    syncResult = SyncResult.ACCESS_DENIED;
                }

                this.FireComplete();
            }

            /// <summary>
            /// Appends the media of the movie, music video, TV show, podcast and iTunes U
            /// categories in that order. A category that returns null or an empty array is skipped,
            /// and no duplicates are removed.
            /// </summary>
            private Media[] GetAllVideo(IMediaDB mediaDB)
            {
                var allVideos = new List<Media>();
                var movies = mediaDB.GetMedias(MediaDBCategoryType.Movie);
                if (movies != null && movies.Length > 0)
                {
                    allVideos.AddRange(movies);
                }

                var musicVideos = mediaDB.GetMedias(MediaDBCategoryType.MusicVideo);
                if (musicVideos != null && musicVideos.Length > 0)
                {
                    allVideos.AddRange(musicVideos);
                }

                var TVShows = mediaDB.GetMedias(MediaDBCategoryType.TVShow);
                if (TVShows != null && TVShows.Length > 0)
                {
                    allVideos.AddRange(TVShows);
                }
                var podCasts = mediaDB.GetMedias(MediaDBCategoryType.Podcast);
                if (podCasts != null && podCasts.Length > 0)
                {
                    allVideos.AddRange(podCasts);
                }
                var iTunesUs = mediaDB.GetMedias(MediaDBCategoryType.iTunesU);
                if (iTunesUs != null && iTunesUs.Length > 0)
                {
                    allVideos.AddRange(iTunesUs);
                }
                return allVideos.ToArray();
            }

            /// <summary>
            /// Runs when the task completes and updates syncSupports before the base handler, so
            /// callbacks already see the new flags. With no database, the previous flags stay.
            /// </summary>
            protected override void SyncCompleted(SyncCompletedEventArgs e)
            {
                IMediaDB mediaDB = movieManager.MediaDB;
                if (mediaDB != null)
                {
                    movieManager.syncSupports = ListSupports | mediaDB.SyncSupports;
                }

                base.SyncCompleted(e);
            }

            private void CheckAddCategory(string name, Dictionary<string, string> dict, MusicCategoryList list)
            {
                string value;
                if (!string.IsNullOrEmpty(name))
                {
                    if (!dict.TryGetValue(name, out value))
                    {
                        dict.Add(name, name);
                        MusicCategory category = new MusicCategory(0, name);
                        list.Add(category);
                    }
                }
            }
        }

        /// <summary>
        /// Same as the three-argument overload with no per-item handler.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// The save task is queued with delayed commit on the write connection, not started here.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            AsyncTask task = GetSaveTask(allCompleted, itemCompleted, userState);
            this.WriteConn.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// Adds one child save task per changed folder returned by folderList.GetChanges. Each
        /// entry is cast to MovieFolder, so the list must hold only MovieFolder items. With no
        /// changes, the multi task has no children.
        /// </summary>
        private AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(allCompleted, userState);

            foreach (IDataItem item in folderList.GetChanges())
            {
                task.Add(((MovieFolder)item).GetSaveTask(itemCompleted, userState));
            }
            return task;
        }

        /// <summary>
        /// When Connected, the clear runs alone. Otherwise a load is chained before it in one multi
        /// task, so the list and database are fresh when deletion starts. The child tasks get no
        /// handlers, and callback is attached only to the outer task.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task;
            if (syncState == SyncState.Connected)
            {
                task = GetClearAllTask(callback, userState);
                this.WriteConn.AddTaskDelayCommit(task);
                return task;
            }

            MultiAsyncTask
            multiTask = new MultiAsyncTask(callback, userState);

            multiTask.Add(GetLoadTask(null, null));
            multiTask.Add(GetClearAllTask(null, null));
            this.WriteConn.AddTaskDelayCommit(multiTask);
            return multiTask;
        }

        public AsyncTask GetClearAllTask(SyncCompletedHandler callback, object userState)
        {
            return new ClearAllSyncTask(this, callback, userState);
        }

        /// <summary>
        /// Deletes every Video item from the media database and empties the in-memory folder list.
        /// </summary>
        class ClearAllSyncTask : AsyncExecuteTask
        {
            private IOSMovieManager movieManager;
            private PodDevice device;
            private Media workMedia;

            public ClearAllSyncTask(IOSMovieManager movieManager, SyncCompletedHandler callback, object userState)
                : base(movieManager, userState, callback)
            {
                if (movieManager == null)
                    throw new ArgumentNullException("movieManager");
                this.movieManager = movieManager;
                this.device = movieManager.device;
                if (movieManager == null)
                    throw new ArgumentException("movieManager`s Device is Null");
            }


            protected override void OnExecute()
            {
                // The in-memory list is cleared before any deletion, so it stays empty even if
                // deletion throws.
                movieManager.folderList.ListClear();

                IMediaDB mediaDB = movieManager.MediaDB;
                workMedia = null;
                try
                {
                    // SuspendSync and PerformSync bracket the deletions. The finally block runs
                    // PerformSync even when GetMedias or DeleteMedia throws.
                    mediaDB.SuspendSync();
                    Media[] medias = mediaDB.GetMedias(MediaDBCategoryType.All);
                    if (medias != null && medias.Length > 0)
                    {
                        // Progress is i times 100 divided by the total count, truncated. With 4
                        // items it reports 0, 25, 50 and 75, and never 100 inside the loop.
                        double t = 100.0 / medias.Length;
                        int progress = 0;

                        for (int i = 0; i < medias.Length; i++)
                        {
                            if (medias[i].MediaType == MediaDBType.Video)
                            {
                                // Only the first video's deletion reports to this task, and later
                                // deletions use Progress.Empty. workMedia also records whether any
                                // video was found.
                                if (workMedia == null)
                                {
                                    workMedia = medias[i];
                                    mediaDB.DeleteMedia(medias[i].Id, this);
                                }
                                else
                                    mediaDB.DeleteMedia(medias[i].Id, Progress.Empty);
                            }

                            progress = (int)(i * t);
                            if (progress <= 100)
                                this.OnProgress(progress);
                        }
                    }
                }
                finally
                {
                    mediaDB.PerformSync();
                }
                // With no video deleted, this task calls FireCompleted itself.
                if (workMedia == null)
                    this.FireCompleted();
            }

            /// <summary>
            /// Only a SUCCEEDED result marks the manager Connected. syncSupports is refreshed
            /// either way when a database exists.
            /// </summary>
            protected override void SyncCompleted(SyncCompletedEventArgs e)
            {
                if (this.SyncResult == SyncResult.SUCCEEDED)
                {
                    movieManager.syncState = SyncState.Connected;
                }

                IMediaDB mediaDB = movieManager.MediaDB;
                if (mediaDB != null)
                {
                    movieManager.syncSupports = ListSupports | mediaDB.SyncSupports;
                }

                base.SyncCompleted(e);
            }
        }

        /// <summary>
        /// Purposes that keep, merge or transfer content only need a loaded list. A Connected
        /// manager returns a DummyAsyncTask built with true, and otherwise a load runs. Restore,
        /// clear and the combined Transfer and Clean value wipe the videos through ClearAll. Any
        /// other value, including other flag combinations, throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.SaveCurrentDeviceSetting:
                case PurposeOfPrepareSave.SaveCurrentPodcastSubscriptionList:
                case PurposeOfPrepareSave.Overwrite:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.PurposeOfPrepareSave_Transfer:
                    if (this.SyncState == SyncState.Connected)
                        return new DummyAsyncTask(true, completed, userState);
                    else
                        return Load(completed, userState);
                case PurposeOfPrepareSave.SaveRestoredDeviceSetting:
                case PurposeOfPrepareSave.Clear:
                // Matches only the exact combined value of these two flags.
                case PurposeOfPrepareSave.PurposeOfPrepareSave_Transfer | PurposeOfPrepareSave.PurposeOfPrepareSave_Clean:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        /// <summary>
        /// Returns null for every purpose, so callers receive no task.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IVideoFolderList Folders
        {
            get { return folderList; }
        }

        /// <summary>
        /// Computed on each read by adding up the item counts of every folder whose Category is not
        /// Playlist.
        /// </summary>
        public int VideoCount
        {
            get
            {
                int count = 0;
                foreach (MovieFolder folder in folderList)
                {
                    if (folder.Category != MediaFolderCategory.Playlist)
                    {
                        count += folder.Items.Count;
                    }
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
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return syncSupports; }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }

        /// <summary>
        /// Built anew on every read from the device screen size, for movie media on iOS.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get { return EPEncodeParams.Build(this.device.DeviceInfo.ScreenSize, MediaType.Movie, MobilePlatformID.iOS); }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return
                    MediaCapacitability.Remove |
                    MediaCapacitability.Rename |
                    MediaCapacitability.Add |
                    MediaCapacitability.CheckCopy;
            }
        }
    }
}
