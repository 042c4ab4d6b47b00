/*
 * Mirrors a device's media library in memory and runs its asynchronous load, save, clear and count
 * work. MediaManageBase reports count and size for one media type. IOSMediaManager holds the media
 * list, playlists and artist, album and genre lists, and maps between app categories and database
 * categories. Load queues a LoadAsyncTask on the device's read connection; it refreshes MediaDB,
 * rebuilds the lists while keeping locally added or deleted items, and sets syncState. Save and
 * ClearAll queue tasks on the write connection with delayed commit, and ClearAll and PrepareSave
 * read syncState to decide whether a Load must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using ZALRELIN.Media;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.COM;
using System.Data.SQLite;
using StatItem = ZALRELIN.Device.Backup.StatItem;

namespace ZALRELIN.Device.IOS
{
	internal partial class MediaManageBase :IOSLibManageBase, IStatisticsManager
    {
        /// <summary>
        /// Selects the database category that GetCount queries, through GetDBType.
        /// </summary>
        internal MediaType mediaType;

        public MediaManageBase(PodDevice device, MediaType mediaType) : base(device)
        {
            this.mediaType = mediaType;
        }

        #region IStatisticsManager Members

        /// <summary>
        /// Refreshes the database first so the figures match its current contents, then reads count
        /// and size for one category. For example, a manager built with MediaType.Audio reports the
        /// Music category.
        /// </summary>
        public StatItem GetCount()
        {
            MediaDB.Refresh(new Progress());

            int cout;
            MediaDB.GetMediaCount(out cout, GetDBType(mediaType));

            long size;
            MediaDB.GetMediaSize(out size, GetDBType(mediaType), new Progress());

            return new StatItem(cout, size);
        }

        /// <summary>
        /// Only Audio and Video have their own category. Any other type, such as Picture, falls
        /// back to All, so the count covers every category.
        /// </summary>
        public static MediaDBCategoryType GetDBType(MediaType type)
        {
            switch (type)
            {
                case MediaType.Audio:
                    return MediaDBCategoryType.Music;
                case MediaType.Video:
                    return MediaDBCategoryType.Movie;
            }

            return MediaDBCategoryType.All;
        }

        #endregion
    }

	internal class IOSMediaManager : IOSLibManageBase, IMediaLibManager, IMobileListSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability, IMobileTransaction,IStatisticsManager,IMobilePrepareSaveSync
	{
		/// <summary>
		/// Stays null until the Categories property first reads it.
		/// </summary>
		private MediaCategoryList categories;
		/// <summary>
		/// These three lists are rebuilt by LoadAsyncTask and emptied by ClearAllSyncTask. Each
		/// entry carries only a name, with id 0.
		/// </summary>
		private MusicCategoryList artists = new MusicCategoryList();
		private MusicCategoryList albums = new MusicCategoryList();
		private MusicCategoryList genres = new MusicCategoryList();
		private PlayableMediaList medias;
		private Playlists playlists;
		/// <summary>
		/// Load sets this to Reading, and the tasks move it to Synced, Error or None. ClearAll and
		/// PrepareSave check for Synced before they act.
		/// </summary>
		private SyncState syncState;
        /// <summary>
        /// Holds an empty StatItem until a CountGetAsyncTask started by LoadCount replaces it.
        /// </summary>
        private StatItem statItem = new StatItem();

        /// <summary>
        /// Extensions are stored without a leading dot. SupportFileExtensions returns this list,
        /// and GetSupportFileExtensions returns it for two categories.
        /// </summary>
        internal static string[] supportFileExtensions = new string[]{
                "mp4","3gp","m4v","mov",//移动视频格式：
                "m4p","mp3","m4a","aac","wav","aif",//移动音频格式
                "m4r","m4b" //铃声和public.audiobook格式
			};

		/// <summary>
		/// Constant, so SupportSyncMethods always reports Smart.
		/// </summary>
		private const MobileSyncMethods mobileSyncMethods = MobileSyncMethods.Smart;

		public IOSMediaManager(PodDevice device)
			: base(device)
		{
			medias = new PlayableMediaList(this);
			playlists = new Playlists(this);
		}

		/// <summary>
		/// MediaDB is disposed only when disposing is true, after the base class has run. The
		/// finalizer path leaves it alone.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
            if (disposing && MediaDB != null) 
            {
                MediaDB.Dispose();
            }
		}

		#region IMediaCategoryManager Members

		/// <summary>
		/// Chooses the music manager's or the movie manager's extension list by category. Unlisted
		/// categories get a new empty array, never null.
		/// </summary>
		public string[] GetSupportFileExtensions(MediaCategoryType category)
		{
			switch (category)
			{
				case MediaCategoryType.Music:
					return IOSMusicManager.supportFileExtensions;
				case MediaCategoryType.Movie:
				case MediaCategoryType.Video:
					return IOSMovieManager.supportFileExtensions;
				case MediaCategoryType.TVShow:
				case MediaCategoryType.MusicVideo:
				case MediaCategoryType.HomeVideos:
					return IOSMovieManager.supportFileExtensions;
				case MediaCategoryType.Podcasts:
					return supportFileExtensions;
				case MediaCategoryType.AudioBooks:
					return IOSMusicManager.supportFileExtensions;
				case MediaCategoryType.iTunesU:
					return supportFileExtensions; //用户只能自行拷贝进来
				default:
					return new string[] { };
			}
		}

		/// <summary>
		/// The target type starts as Video. Music and AudioBooks force Audio, while Podcasts and
		/// iTunesU use Audio only when the source is audio. For example, a video source sent to
		/// Podcasts is encoded as video, and any unlisted category, such as Camera, keeps Video.
		/// </summary>
		public IEncodeParams GetEncodeParams(MediaType sourceMediaType, MediaCategoryType toCategory)
		{
			MediaType type = MediaType.Video;
			switch (toCategory)
			{
				case MediaCategoryType.Music:
					type = MediaType.Audio;
					break;
				case MediaCategoryType.Movie:
				case MediaCategoryType.Video:
				case MediaCategoryType.TVShow:
				case MediaCategoryType.MusicVideo:
				case MediaCategoryType.HomeVideos:
					type = MediaType.Video;
					break;
				case MediaCategoryType.Podcasts:
					if (sourceMediaType == MediaType.Audio)
					{
						type = MediaType.Audio;
					}
					break;
				case MediaCategoryType.AudioBooks:
					type = MediaType.Audio;
					break;
				case MediaCategoryType.iTunesU:
					if (sourceMediaType == MediaType.Audio)
						type = MediaType.Audio;
					break;
			}

			return Conversion.EPEncodeParams.Build(device.DeviceInfo.ScreenSize, type, MobilePlatformID.iOS);
		}

		#endregion IDataItemManager Members

		#region IMediaLibraryManager Members

		/// <summary>
		/// Returns the same lazily created list as the internal property, so both views share one
		/// instance.
		/// </summary>
		IMediaCategoryList IMediaLibManager.Categories
		{
			get { return Categories; }
		}

		/// <summary>
		/// Created on first access; CountGetAsyncTask also reads it through this property.
		/// </summary>
		internal MediaCategoryList Categories
		{
			get
			{
				if (categories == null)
				{
					categories = new Device.IOS.MediaCategoryList(this);
				}
				return categories;
			}
		}

		public IPlayableMediaList Medias
		{
			get { return medias; }
		}

		public IPlaylists Playlists
		{
			get { return playlists; }
		}

		public IAudioCategoryList Artists
		{
			get { return artists; }
		}

		public IAudioCategoryList Albums
		{
			get { return albums; }
		}

		public IAudioCategoryList Genres
		{
			get { return genres; }
		}

		/// <summary>
		/// Always builds video parameters for the device's screen size, whatever the target
		/// category.
		/// </summary>
		public IEncodeParams EncodeParams
		{
			get { return Conversion.EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Video, MobilePlatformID.iOS); }
		}

		public MediaCapacitability Capacitabilities
		{
			// The flags combine audio, video and playlist support. Pictures are not included.
			get { return MediaCapacitability.Audio | MediaCapacitability.Video | MediaCapacitability.Playlist; }
		}

		public string[] SupportFileExtensions
		{
			get { return supportFileExtensions; }
		}

        /// <summary>
        /// Unlisted categories, including any new enum value, fall back to Music; HomeVideos and a
        /// camera's videos are stored as Movie, so they do not round-trip through
        /// DBCategoryToCategory.
        /// </summary>
        public static MediaDBCategoryType CategoryToDBCategory(MediaCategoryType category)
		{
			switch (category)
			{
                case MediaCategoryType.TVShow:
                    return MediaDBCategoryType.TVShow;
                case MediaCategoryType.Music: 
					return MediaDBCategoryType.Music;
				case MediaCategoryType.Movie:
				case MediaCategoryType.Video:
				case MediaCategoryType.Camera:
				case MediaCategoryType.VideoCamera:
					return MediaDBCategoryType.Movie;
				case MediaCategoryType.MusicVideo:
					return MediaDBCategoryType.MusicVideo;
				case MediaCategoryType.HomeVideos:
					return MediaDBCategoryType.Movie;
                case MediaCategoryType.iTunesU:
                    return MediaDBCategoryType.iTunesU;
                case MediaCategoryType.AudioBooks:
                    return MediaDBCategoryType.Audiobook;
                case MediaCategoryType.Podcasts:
                    return MediaDBCategoryType.Podcast;
                    
				default:
                    return MediaDBCategoryType.Music;
			}
		}

        /// <summary>
        /// Each database category listed here maps to a single app category. All and any other
        /// value fall back to Music. Video, Camera and VideoCamera items stored as Movie come back
        /// as Movie.
        /// </summary>
        public static MediaCategoryType DBCategoryToCategory(MediaDBCategoryType category)
        {
            switch (category)
            {
                case MediaDBCategoryType.Music:
                    return MediaCategoryType.Music;
                case MediaDBCategoryType.Movie:
                    return MediaCategoryType.Movie;
                case MediaDBCategoryType.Podcast:
                    return MediaCategoryType.Podcasts;
                case MediaDBCategoryType.Audiobook:
                    return MediaCategoryType.AudioBooks;
                case MediaDBCategoryType.iTunesU:
                    return MediaCategoryType.iTunesU;
                case MediaDBCategoryType.MusicVideo:
                    return MediaCategoryType.MusicVideo;
                case MediaDBCategoryType.TVShow:
                    return MediaCategoryType.TVShow;
                case MediaDBCategoryType.HomeVideos:
                    return MediaCategoryType.HomeVideos;
                default:
                    return MediaCategoryType.Music;
            }
        }

        /// <summary>
        /// Only Audio, Photo and Video are mapped; every other database type yields Unknown.
        /// </summary>
        public static MediaType DBMediaTypeToMediaType(MediaDBType mediatype)
        {
            switch (mediatype)
            {
                case MediaDBType.Audio:
                    return MediaType.Audio;
                case MediaDBType.Photo:
                    return MediaType.Picture;
                case MediaDBType.Video:
                    return MediaType.Video;
            }
            return MediaType.Unknown;
        }

		#endregion IMediaLibraryManager Members

		#region IMobileSync Members

		/// <summary>
		/// syncState becomes Reading before the task is queued, so callers see the read in progress
		/// at once. The task is added to the read connection, started here and returned so the
		/// caller can track it.
		/// </summary>
		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			syncState = SyncState.Reading;

			LoadAsyncTask loadTask = GetLoadTask(callback, userState);
			this.device.MediaReadConn.Add(loadTask);
			loadTask.Start();
			return loadTask;
		}

		/// <summary>
		/// Shared by Load and ClearAll. ClearAll passes a null callback because its outer
		/// MultiAsyncTask reports completion.
		/// </summary>
		private LoadAsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
		{
			return new LoadAsyncTask(this, callback, userState);
		}

		/// <summary>
		/// Rebuilds the in-memory lists from MediaDB and keeps media whose local add or delete is
		/// still pending.
		/// </summary>
		private class LoadAsyncTask : AsyncExecuteTask
		{
			private IOSMediaManager mediaManager;

			public LoadAsyncTask(IOSMediaManager mediaManager, SyncCompletedHandler complete, object userState)
				: base(mediaManager, userState, complete)
			{
				this.mediaManager = mediaManager;
			}

			protected override void OnExecute()
			{
				PodDevice device = this.mediaManager.device;
				IMediaDB libDB = mediaManager.MediaDB;
				// Starts as success; each failure path below overwrites it before completing.
				SyncResult = SyncResult.Sucess;

				// While the database has an operation pending, the lists are not touched. The
				// state is set to Synced and the result to Fail, so the existing list stays as it
				// was.
				if (libDB.HasOperation)
				{
					mediaManager.syncState = SyncState.Synced;
					SyncResult = SyncResult.Fail;
					FireComplete();
					return;
				}

				// The refresh reports through a two-step progress. If it fails, the progress's
				// error text is copied to the task and the state becomes Error.
				StepsProgress refreshProgress = new StepsProgress(this, 2);
				if (!libDB.Refresh(true, refreshProgress))
				{
					mediaManager.syncState = SyncState.Error;
					this.errorText = refreshProgress.ErrorText;
					SyncResult = SyncResult.Fail;
					FireComplete();
					return;
				}
 
                try
				{
                    // The whole rebuild runs under the list's SyncRoot, so other code that locks
                    // it never sees a half-filled list.
                    lock (mediaManager.medias.SyncRoot)
                    {
                        Dictionary<long, PlayableMedia> addMedias = new Dictionary<long, PlayableMedia>();
                        Dictionary<long, PlayableMedia> deleteMedias = new Dictionary<long, PlayableMedia>();
                        // Before the list is cleared, every item flagged MediaAdded or
                        // MediaDeleted is kept by Id. An item flagged with both goes into both
                        // sets. A repeated Id makes Dictionary.Add throw, and the catch below
                        // turns that into the Error state.
                        for (int i = mediaManager.medias.Count - 1; i >= 0; i--)
                        {
                            PlayableMedia media = mediaManager.medias[i] as PlayableMedia;
                            if ((media.Attributes & MediaAttributes.MediaAdded) == MediaAttributes.MediaAdded)
                            {
                                addMedias.Add(media.Id, media);
                            }
                            //记录列表中删除的媒体
                            if ((media.Attributes & MediaAttributes.MediaDeleted) == MediaAttributes.MediaDeleted)
                            {
                                deleteMedias.Add(media.Id, media);
                            }
                        }

                        // Pending items survive this clear only through the two dictionaries
                        // filled above.
                        mediaManager.medias.ListClear();
                        mediaManager.albums.Clear();
                        mediaManager.artists.Clear();
                        mediaManager.genres.Clear();

                        // Used as name sets, so each artist, album or genre appears once. The
                        // default string comparer is case-sensitive, so "Rock" and "rock" become
                        // two entries.
                        Dictionary<string, string> artDict = new Dictionary<string, string>();
                        Dictionary<string, string> albumDict = new Dictionary<string, string>();
                        Dictionary<string, string> genreDict = new Dictionary<string, string>();

                        // Only the category that the database reports as supported is read.
                        MediaDBCategoryType cotegory = libDB.GetSupportCategory();
                        Media[] medias = libDB.GetMedias(cotegory);
                        // When IProgressHelper.Async returns true at the 10 mark, the progress is
                        // finalized, the state becomes None and the method returns from inside the
                        // try, so the finally still calls EndRead.
                        if (IProgressHelper.Async(refreshProgress, 10))
                        {
                            refreshProgress.FinalComplete();
                            mediaManager.syncState = SyncState.None;
                            return;
                        }

                        // Device items whose Id is in either pending set are skipped, so the local
                        // copy wins. Every other item is wrapped, added and then marked unchanged
                        // with AcceptChanges, so Save does not treat it as a change.
                        foreach (Media media in medias)
                        {
                            //添加联机的媒体到MediaList，跳过添加和删除列表中已有的媒体
                            if (!deleteMedias.ContainsKey(media.Id) && !addMedias.ContainsKey(media.Id))
                            {
                                PlayableMedia playmedia = new PlayableMedia(media);
                                mediaManager.medias.Add(playmedia);
                                playmedia.AcceptChanges();
                                CheckAddCategory(media.Artist, artDict, mediaManager.artists);
                                CheckAddCategory(media.Album, albumDict, mediaManager.albums);
                                CheckAddCategory(media.Genre, genreDict, mediaManager.genres);
                            }
                        }

                        // The same early exit as at the 10 mark, checked again at 60 after the
                        // device items are listed.
                        if (IProgressHelper.Async(refreshProgress, 60))
                        {
                            refreshProgress.FinalComplete();
                            mediaManager.syncState = SyncState.None;
                            return;
                        }

                        // 增加添加列表中的媒体
                        foreach (var mediaItem in addMedias)
                        {
                            if (mediaItem.Value.ItemState != DataItemState.Unchanged)
                            {
                                //添加列表中增加的媒体
                                mediaManager.medias.ListAdd(mediaItem.Value);
                                CheckAddCategory(mediaItem.Value.Artist, artDict, mediaManager.artists);
                                CheckAddCategory(mediaItem.Value.Album, albumDict, mediaManager.albums);
                                CheckAddCategory(mediaItem.Value.Genre, genreDict, mediaManager.genres);

                            }
                        }

                        // 增加删除列表中的媒体
                        foreach (var mediaItem in deleteMedias)
                        {
                            if (mediaItem.Value.ItemState != DataItemState.Unchanged)
                            {
                                mediaManager.medias.ListAdd(mediaItem.Value);
                                CheckAddCategory(mediaItem.Value.Artist, artDict, mediaManager.artists);
                                CheckAddCategory(mediaItem.Value.Album, albumDict, mediaManager.albums);
                                CheckAddCategory(mediaItem.Value.Genre, genreDict, mediaManager.genres);

                            }
                        }
                    }
				}
                catch (Exception e)
				{
					Loger.WriteLine(string.Format("MediaManager Load Exceptiong: {0}", e.Message), LogLevel.Error);
					syncResult = SyncResult.Fail;
					mediaManager.syncState = SyncState.Error;
					FireComplete();
					return;
                }
                finally
                {
                    // Runs on every exit after a successful refresh, including the early returns
                    // inside the lock. It pairs EndRead with the read started by Refresh.
                    if (libDB != null)
                    {
                        libDB.EndRead();
                    }
                }

				// Reached only after the rebuild finishes without an early exit or an exception.
				mediaManager.syncState = SyncState.Synced;
               
				FireComplete();			
			}

			/// <summary>
			/// Null or empty names are ignored, and only the first sighting of a name adds a
			/// MusicCategory with id 0. For example, three tracks by the same artist add one artist
			/// entry.
			/// </summary>
			private void CheckAddCategory(string name, Dictionary<string, string> dict, MusicCategoryList list)
			{
				if (!string.IsNullOrEmpty(name))
				{
					string t;
					if (!dict.TryGetValue(name, out t))
					{
						dict.Add(name, name);
						MusicCategory c = new MusicCategory(0, name);
						list.Add(c);
					}
				}
			}

			/// <summary>
			/// The version is incremented before base completion whatever the SyncResult, so every
			/// finished load changes SyncVersion.
			/// </summary>
			protected override void OnComplete(EventArgs e)
			{
				//若数据库中有添加和删除的媒体，会说明媒体源的改变或Version的改变
				//由于在IOS中，用户拷贝文件没有及时更新iTunesDB，可能把Version改变，后续操作会把iTunesDB中已导入的无法刷新出来，
				//version的改变会引起传输中判断错误，如添加列表中列有拷贝的文件，传输会导致无法上传。
				//升级SyncVersion（mediaManager.medias中的“当前卷信息版本号”）
				((DataItemListInternal)mediaManager.medias).IncVersion();

				base.OnComplete(e);
			}
		}

		/// <summary>
		/// Same as the three-argument overload, without a per-item callback.
		/// </summary>
		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			return Save(callback, null, userState);
		}

		/// <summary>
		/// The combined task is queued on the write connection with delayed commit and is not
		/// started here.
		/// </summary>
		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			MultiAsyncTask m = this.GetSaveTask(allCompleted, itemCompleted, userState);
			device.MediaWriteConn.AddTaskDelayCommit(m);
			return m;
		}

		/// <summary>
		/// Adds one child save task for each media item that GetChanges returns. With no changes
		/// the MultiAsyncTask is empty.
		/// </summary>
		private MultiAsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			MultiAsyncTask m = new MultiAsyncTask(allCompleted, userState);
			foreach (PlayableMedia media in this.medias.GetChanges())
			{
				m.Add(media.GetSaveTask(itemCompleted, userState));
			}
			return m;
		}

		/// <summary>
		/// When the state is already Synced, only the clear task is queued. Otherwise a load runs
		/// first and then the clear, both without their own callbacks, so only the outer callback
		/// fires.
		/// </summary>
		public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
		{
			if (syncState == SyncState.Synced)
			{
				AsyncTask task = GetClearAllTask(callback, userState);
				this.device.MediaWriteConn.AddTaskDelayCommit(task);
				return task;
			}
			MultiAsyncTask multiTask;
			multiTask = new MultiAsyncTask(callback, userState);
			multiTask.Add(GetLoadTask(null, null));
			multiTask.Add(GetClearAllTask(null, null));
			this.device.MediaWriteConn.AddTaskDelayCommit(multiTask);
			return multiTask;
		}

		public AsyncTask GetClearAllTask(SyncCompletedHandler callback, object userState)
		{
			return new ClearAllSyncTask(this, callback, userState);
		}

		/// <summary>
		/// Empties the in-memory lists and removes the device's visible playlists and media for the
		/// supported category.
		/// </summary>
		private class ClearAllSyncTask : AsyncExecuteTask
		{
			private IOSMediaManager mediaManager;
			private PodDevice device;
			
			public ClearAllSyncTask(IOSMediaManager mediaManager, SyncCompletedHandler callback, object userState)
				: base(mediaManager,userState, callback)
			{
				if (mediaManager == null)
				{
					throw new ArgumentNullException("musicManager");
				}
				this.mediaManager = mediaManager;
				this.device = mediaManager.device;
				if (mediaManager == null)
				{
					throw new ArgumentException("musicManager`s Device is Null");
				}
		
			}

            protected override void OnExecute()
            {
     
                // The in-memory lists are emptied before any database work, so they stay empty
                // even if the database calls fail.
                this.mediaManager.syncState = SyncState.Clearing;
                this.mediaManager.medias.ListClear();
                this.mediaManager.albums.Clear();
                this.mediaManager.artists.Clear();
                this.mediaManager.genres.Clear();
                this.mediaManager.playlists.Clear();
                    
                IMediaDB mediaDB = this.mediaManager.MediaDB;
                try
                {
                    // Device syncing is suspended for the batch of deletions. The finally block
                    // resumes it with PerformSync even when a deletion throws.
                    mediaDB.SuspendSync();
                    //首先删掉所有播放列表
                    foreach (IPlayListInfo playlist in mediaDB.GetPlaylists())
                    {
                        // Hidden playlists are kept; only visible ones are deleted.
                        if (!playlist.Hidden)
                        {
                            mediaDB.DeletePlaylist(playlist.Id, Progress.Empty);
                        }
                    }

                    mediaDB.Clear(mediaDB.GetSupportCategory(), this);
                }
                finally
                {
                    mediaDB.PerformSync();
                }
            }

			protected override void OnComplete(EventArgs e)
			{
				// On success the cleared media and playlist state is accepted, so the removals are
				// not saved again later.
				if (this.syncResult == SyncResult.Sucess)
				{
					this.mediaManager.syncState = SyncState.Synced;
					this.mediaManager.medias.AcceptChanges();
					this.mediaManager.playlists.AcceptChanges();
				}
				else
				{
					this.mediaManager.syncState = SyncState.Error;
				}
				base.OnComplete(e);
			}
		}

        /// <summary>
        /// Started by LoadCount. Its result is stored in statItem and exposed through the StatItem
        /// property.
        /// </summary>
        private class CountGetAsyncTask : AsyncExecuteTask
        {
            private IOSMediaManager mediaManager;

            public CountGetAsyncTask(IOSMediaManager mediaManager, SyncCompletedHandler complete)
                : base(mediaManager, null, complete)
            {
                this.mediaManager = mediaManager;
            }

            /// <summary>
            /// Sums count and size over the currently known categories into statItem; Categories is
            /// created on first access if needed.
            /// </summary>
            protected override void OnExecute()
            {
                int count=0;
                long size=0;

                IMediaDB libDB = mediaManager.MediaDB;
                // Refreshes the database before counting so the totals match its current contents.
                libDB.Refresh(new Progress());

                // For example, if Music holds 10 items of 40 MB and Movie holds 2 items of 1 GB,
                // statItem gets 12 items and their combined size.
                foreach (MediaCategory c in mediaManager.Categories)
                {
                    int cn;
                    libDB.GetMediaCount(out cn, IOSMediaManager.CategoryToDBCategory(c.CategoryType));

                    long s;
                    libDB.GetMediaSize(out s, IOSMediaManager.CategoryToDBCategory(c.CategoryType), new Progress());
                    count += cn;
                    size += s;
                }

                // The new StatItem is assigned once after the loop, so readers never see partial
                // sums.
                mediaManager.statItem = new StatItem(count, size);

                FireComplete();
            }
        }



        /// <summary>
        /// 修复乱码媒体文件
        /// </summary>
        private class RepairTask : AsyncExecuteTask
        {
            private IOSMediaManager mediaManger;

            public RepairTask(IOSMediaManager manger, SyncCompletedHandler complete, object userState)
                : base(manger, userState, complete)
            {
                this.mediaManger = manger;
            }

            /// <summary>
            /// Runs only when the device exposes at least one mounted drive; the music directory
            /// under the first drive's root is scanned. The database repair helper is called only
            /// if files were found, and each parsed file is then added to the returned database.
            /// FireComplete runs on every path.
            /// </summary>
            protected override void OnExecute()
            {
                PodDevice p = this.mediaManger.device;
                IMediaDB mediaDB = this.mediaManger.MediaDB;
                if (p.Connection.DeviceInfo.DeviceNode.MountDrives.Length > 0)
                {
                    string findRoot = p.Connection.DeviceInfo.DeviceNode.MountDrives[0].RootDirectory.Name;
                    string mediaDir = Path.Combine(findRoot, "iPod_Control\\Music");
                    
                    //从Music目录下扫描媒体文件
                    string[] Medias = GetMediaFiles(mediaDir);
                    iTunesCDB iTunesDB;
                    if (Medias != null && Medias.Length > 0 && iTunesCDBHelper.RepairediTunesCDBFile(1, p.BaseDevice.ProductType,string.Empty, p.BaseDevice.UDID, out iTunesDB))
                    {
                        double average = Medias.Length / 100.0;
                        int curIndex = 1;
                        {
                            // Ids start at the value from GetPid and rise by one per file,
                            // including files that fail to parse.
                            long pid = NanoCommonMethods.GetPid();
                            List<string> MediaLocationItems = new List<string>();
                            foreach (string mediaPath in Medias)
                            {
                                ZALRELIN.Device.IOS.COM.iPodMedia media = GetiPodMeida(pid, mediaPath, findRoot, MediaLocationItems);
                                // A null result means parsing failed; that file is skipped but
                                // still advances the id.
                                if (media != null)
                                {
                                    iTunesCDBHelper.AddMedia(iTunesDB, media, media.Category);
                                }
                                OnProgress((int)(curIndex * average));
                                pid++;
                            }
                        }
                    }

                }
                FireComplete();
            }

            /// <summary>
            /// Opens the file read-only and parses it with category All; the artwork output is not
            /// used. Any exception is logged and null is returned.
            /// </summary>
            private  iPodMedia GetiPodMeida(long mediaId, string mediapath, string driveName, List<string> locationlist)
            {
                try
                {
                    string filename = Path.GetFileName(mediapath);
                    Bitmap artwork = null;
                    ZALRELIN.Device.IOS.COM.iPodMedia media = new ZALRELIN.Device.IOS.COM.iPodMedia();
                    media.Id = mediaId;
                    using (FileStream fs = new FileStream(mediapath, FileMode.Open, FileAccess.Read))
                    {
                        iPodMediaDataManger.ParseMediaStream(media, filename, fs, MediaDBCategoryType.All, driveName, locationlist, out artwork);
                        fs.Close();
                    }
                    return media;
                }
                catch (Exception e)
                {
                    Loger.WriteLine("GetiPodMeida failed: ", e);
                }

                return null;
            }

            //获取媒体的路径
            private string[] GetMediaFiles(string mediadir)
            {
                    // Runs one recursive search per pattern and joins the results. It returns null
                    // when the directory is missing or a search throws, and an empty array when
                    // nothing matches.
                    try
                    {
                        if (Directory.Exists(mediadir))
                        {
                            List<string> listpaths = new List<string>();
                            string[] extensions = new string[] { "*.mp4", "*.m4v", "*.mp3", "*.m4a", "*.m4b", "*.wav", "*.m4r", "*.mov", "*.aif" };
                            foreach (string searchPattern in extensions)
                            {
                                string[] tmp = Directory.GetFiles(mediadir, searchPattern, SearchOption.AllDirectories);
                                if (tmp != null && tmp.Length > 0)
                                    listpaths.AddRange(tmp);
                            }

                            return listpaths.ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("GetMediaFiles failed: ", ex);
                    }

                return null;
            }
        }

        /// <summary>
        /// 强制设备刷新
        /// </summary>
        private class PerformSyncAsyncTask : AsyncExecuteTask
        {
            private IOSMediaManager mediaManager;

            public PerformSyncAsyncTask(IOSMediaManager mediaManager, SyncCompletedHandler complete, object userState)
                : base(mediaManager, userState, complete)
            {
                this.mediaManager = mediaManager;
            }

            protected override void OnExecute()
            {
                // Resumes device syncing after a SuspendSync; ClearAllSyncTask does the same pair
                // inside one task.
                mediaManager.MediaDB.PerformSync();
                FireComplete();
            }
        }

        /// <summary>
        /// 暂停强制设备刷新
        /// </summary>
        private class SupendSyncAsyncTask : AsyncExecuteTask
        {
            private IOSMediaManager mediaManager;

            public SupendSyncAsyncTask(IOSMediaManager mediaManager, SyncCompletedHandler complete)
                : base(mediaManager, null, complete)
            {
                this.mediaManager = mediaManager;
            }

            protected override void OnExecute()
            {
                // Must be followed later by PerformSync, or device syncing stays suspended.
                mediaManager.MediaDB.SuspendSync();
                FireComplete();
            }
        }

		#endregion IMobileSync Members

		#region IMobileListSync Members

		public SyncState SyncState
		{
			get { return syncState; }
		}

		#endregion

		#region IMobileReadSync Members

		public MobileSyncMethods SupportSyncMethods
		{
			get { return mobileSyncMethods; }
		}

		#endregion

		#region IDataItemListSync Members

		/// <summary>
		/// Read from the media list and incremented each time a LoadAsyncTask completes.
		/// </summary>
		public int SyncVersion
		{
			get { return ((DataItemListInternal)(this.medias)).SyncVersion; }
		}

		#endregion IDataItemListSync Members

		#region IStatisticsManager Members

		/// <summary>
		/// Returns the totals from the last LoadCount, or an empty StatItem before one finishes.
		/// </summary>
		public StatItem StatItem
		{
            get{ return statItem;}
		}
        #endregion

        #region IMobileTransaction Members

        /// <summary>
        /// Forwarded from MediaDB on each read.
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            get { return this.MediaDB.SyncSupports; }
        }

        #endregion

        #region IMobilePrepareSaveSync Members
  
        /// <summary>
        /// Read-type purposes get an immediately completed dummy task when the list is already
        /// Synced, and a Load otherwise. RemoveAll and Clear run ClearAll. Any other purpose
        /// throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Export:
                case PurposeOfPrepareSave.Import:
                case PurposeOfPrepareSave.Overwrite:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.PrepareSave:

                    if (this.SyncState == SyncState.Synced)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return Load(completed, userState);
                    }
                case PurposeOfPrepareSave.RemoveAll:
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }   
        }

        /// <summary>
        /// Returns null for every purpose.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IMediaLibManager 成员


        /// <summary>
        /// The count task goes on the read connection and is started at once, with no userState.
        /// </summary>
        public IAsyncTask LoadCount(SyncCompletedHandler callback)
        {
            CountGetAsyncTask loadTask = new CountGetAsyncTask(this, callback);
            this.device.MediaReadConn.Add(loadTask);
            loadTask.Start();
            return loadTask;
        }

        #endregion
    }
}
