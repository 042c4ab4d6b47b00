/*
 * Presents an Android device's music and video as one media library. The constructor wires a
 * combined media list and the music manager's playlists. Load runs a background task that clears
 * that list and waits for the device's music load, then copies each music item in. It then waits
 * for the video load and copies each video from each folder. The state moves from Unload to
 * Loading and ends at Ready or LoadError. Categories are built on first access as a fixed list of
 * music and movie entries with localized titles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    internal class MediaManager : IMediaLibManager, IMobileSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability, IMobilePrepareSaveSync
    {
        MediaCategoryList categories;
        private SyncState syncState = SyncState.Unload;

        AndroidDevice device;
        IPlaylists playlists;
        PlayableMediaListWrapper medias;

        public MediaManager(AndroidDevice device)
        {
            this.device = device;
            // The wrapper keeps both managers, and its Add forwards new files to the music
            // manager.
            this.medias = new PlayableMediaListWrapper(device.MusicManager, device.VideoManager);
            // Playlists hands out the music manager's own playlist object, so changes made through
            // either one reach the same list.
            this.playlists = device.MusicManager.Playlists;
        }

        #region IMedialibmanager 成员

        public IPlayableMediaList Medias
        {
            get { return medias; }
        }

        public IMediaCategoryList Categories
        {
            get
            {
                // Built on first read and reused for later calls.
                if (categories == null)
                    categories = new MediaCategoryList(this);
                return categories;
            }
        }

        public string[] GetSupportFileExtensions(MediaCategoryType category)
        {
            throw new NotImplementedException();
        }

        public IEncodeParams GetEncodeParams(MediaType sourceMediaType, MediaCategoryType toCategory)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotImplementedException();
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Sync | MobileSyncMethods.Async; }
        }
        #endregion

        #region IMobileSync 成员

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The state is set to Loading before Start, so a caller that reads SyncState right
            // after Load sees Loading; the worker later sets Ready or LoadError.
            AsyncTask task = GetLoadTask(callback, userState);
            this.syncState = SyncState.Loading;
            task.Start();
            return task;
        }

        private AsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
        {
            // Builds the task without starting it, so Load can set the state first.
            AsyncTask task = new AsyncTask(LoadWorker, null, callback, userState);
            return task;
        }

        /// <summary>
        /// Synchronized locks this instance for the whole method, so two overlapping loads run one
        /// after the other rather than clearing and filling the list together.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        bool LoadWorker(AsyncTask task, object userState)
        {
            // The music load starts before the list is cleared; its own callback is null because
            // completion is checked through WaitTaskDone below.
            IAsyncTask loadMusics = device.MusicManager.Load(null, userState);
            lock (medias.SyncRoot)
            {
                medias.ListClear();
            }
            // If WaitTaskDone returns false, nothing is added, so the list stays empty and the
            // state becomes LoadError.
            if (task.WaitTaskDone(loadMusics))
            {
                lock (medias.SyncRoot)
                {
                    foreach (IPlayableMedia v in device.MusicManager.Musics)
                    {
                        medias.ListAdd(v);
                        // Each loaded item is accepted right after it is added, so it starts
                        // unchanged rather than as a change to save.
                        v.AcceptChanges();
                    }
                }
                // The video load starts only after the music items are in, and is reached through
                // the IMobileReadSync interface.
                IAsyncTask loadVideo = ((IMobileReadSync)device.VideoManager).Load(null, userState);
                if (task.WaitTaskDone(loadVideo))
                {
                    lock (medias.SyncRoot)
                    {
                        // Videos from every folder are flattened into the same list after the
                        // music, so music items come first in Medias.
                        foreach (IVideoFolder folder in device.VideoManager.Folders)
                            foreach (IVideo vd in folder.Items)
                            {
                                medias.ListAdd(vd);
                                vd.AcceptChanges();
                            }
                    }
                    syncState = SyncState.Ready;
                    return true;
                }
                else
                {
                    // A video failure leaves the music already in the list and returns false, and
                    // the state is set to LoadError.
                    Trace.WriteLine("Load Video Error");
                    syncState = SyncState.LoadError;
                }
            }
            else
            {
                Trace.WriteLine("Load Music Error");
                syncState = SyncState.LoadError;
                return false;
            }
            return false;
        }

        public ZALRELIN.Device.SyncState SyncState
        {
            get { return syncState; }
        }

        /// <summary>
        /// The version is read from the wrapper through its DataItemListInternal view.
        /// </summary>
        public int SyncVersion
        {
            get { return ((DataItemListInternal)medias).SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.LoadFromDevice | MobileSyncSupports.AddToDevice; }
        }
        #endregion

        #region IMobileSync 成员

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion

        #region IPlaylistManager 成员

        public IPlaylists Playlists
        {
            get { return playlists; }
        }

        public IAudioCategoryList Artists
        {
            get { throw new NotImplementedException(); }
        }

        public IAudioCategoryList Albums
        {
            get { throw new NotImplementedException(); }
        }

        public IAudioCategoryList Genres
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region IMediaLibManager 成员


        public string[] SupportFileExtensions
        {
            get { throw new NotImplementedException(); }
        }

        public IEncodeParams EncodeParams
        {
            get { throw new NotImplementedException(); }
        }
        #endregion

        #region IMediaCapacitability 成员

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Ringtone | MediaCapacitability.AcceptLocalMedia | MediaCapacitability.AcceptLocalMediaCategory; }
        }

        #endregion
    }

	/// <summary>
	/// Combined list of music and video items filled by MediaManager.LoadWorker; lookups scan it in
	/// order, while Add hands new files to the music manager.
	/// </summary>
	class PlayableMediaListWrapper : DataItemList<IPlayableMedia, IPlayableMedia>, IPlayableMediaList
	{
		public PlayableMediaListWrapper(IMusicManager iMusicManager, IVideoManager iVideoManager)
		{
			this.iMusicManager = iMusicManager;
			this.iVideoManager = iVideoManager;
		}

		private IVideoManager iVideoManager;
		private IMusicManager iMusicManager;

		#region IPlayableMediaList 成员

		/// <summary>
		/// Returns the first item whose Path equals path under string.Compare, which is
		/// case-sensitive and culture-aware; with no match or an empty list the result is null.
		/// </summary>
		public IPlayableMedia Find(string path)
		{
			foreach (IPlayableMedia pm in this)
			{
				if (string.Compare(pm.Path, path) == 0)
					return pm;
			}
			return null;
		}
		/// <summary>
		/// Uses object.Equals, so when Id is a boxed number the argument must match in both type
		/// and value; for example, an int 5 does not equal a long 5.
		/// </summary>
		public IPlayableMedia Find(object id)
		{
			foreach (IPlayableMedia pm in this)
			{
				if (object.Equals(pm.Id, id))
					return pm;
			}
			return null;
		}
		/// <summary>
		/// Every add goes to the music manager's Musics with the category passed along, whatever
		/// that category is; the returned item is not put into this list here.
		/// </summary>
		public IPlayableMedia Add(string destFileName, MediaCategoryType category)
		{
			return iMusicManager.Musics.Add(destFileName, category);
		}

		#endregion
	}

	#region class MediaCategoryList : IMediaCategoryList, ICollection, IEnumerable
	/// <summary>
	/// Category list built once in the constructor; no member changes it afterwards.
	/// </summary>
	class MediaCategoryList : IMediaCategoryList
	{
		MediaManager mediaMgr;

		List<IMediaCategory> categorys = new List<IMediaCategory>();

		public MediaCategoryList(MediaManager mediaMgr)
		{
            this.mediaMgr = mediaMgr;

            List<MediaCategoryType> categoryData = new List<MediaCategoryType>();
            categoryData.Add(MediaCategoryType.Music);
            categoryData.Add(MediaCategoryType.Movie);

            // Ids follow position, so Music gets 0 and Movie gets 1.
            int id = 0;
            foreach (MediaCategoryType cd in categoryData)
            {            
                categorys.Add(new MediaCategory(id++, LocalizationCategoryTitle(cd), cd));
            }
        }

        /// <summary>
        /// Maps a category to a text key and an English fallback, then looks the key up; for a
        /// value with no case, the key stays empty, no lookup is done and an empty title is
        /// returned.
        /// </summary>
        string LocalizationCategoryTitle(MediaCategoryType category)
        {
            string title = string.Empty;
            string id = String.Empty;
            string defaultTitle = String.Empty;
            switch (category)
            {
                case MediaCategoryType.Music:
                    id = "INF_MusicCategory";
                    defaultTitle = "Music";
                    break;
                case MediaCategoryType.Movie:
                    id = "INF_MovieCategory";
                    defaultTitle = "Movie";
                    break;
                case MediaCategoryType.Podcast:
                    id = "INF_PodcastCategory";
                    defaultTitle = "Podcast";
                    break;
                case MediaCategoryType.AudioBook:
                    id = "INF_AudioBookCategory";
                    defaultTitle = "AudioBook";
                    break;
                case MediaCategoryType.iTunesU:
                    id = "INF_iTunesUCategory";
                    defaultTitle = "iTunesU";
                    break;
                case MediaCategoryType.MusicVideo:
                    id = "INF_MusicVideoCategory";
                    defaultTitle = "MusicVideo";
                    break;
                case MediaCategoryType.TVShow:
                    id = "INF_TVShowCategory";
                    defaultTitle = "TVShow";
                    break;
                case MediaCategoryType.HomeVideos:
                    id = "INF_HomeVideosCategory";
                    defaultTitle = "HomeVideos";
                    break;
                default:
                    break;
            }
            if (!String.IsNullOrEmpty(id))
            {
                title = DORLAVIO.Localization.ML.GetText(id, defaultTitle);
            }
            return title;
        }

        #region IMediaCategoryList 成员

        public bool Contains(IMediaCategory value)
        {
            return categorys.Contains(value);
        }

        public IMediaCategory this[int index]
        {
            get { return categorys[index]; }
        }
        #endregion

        #region ICollection 成员

        public void CopyTo(Array array, int index)
        {
            ((ICollection)categorys).CopyTo(array, index);
        }

        public int Count
        {
            get { return categorys.Count; }
        }

        public bool IsSynchronized
        {
            get { return true; }
        }

        /// <summary>
        /// Callers that lock SyncRoot lock the inner category list itself.
        /// </summary>
        public object SyncRoot
        {
            get { return categorys; }
        }

        #endregion

        #region IEnumerable 成员

        public IEnumerator GetEnumerator()
        {
            return categorys.GetEnumerator();
        }

        #endregion
    }
    #endregion

    /// <summary>
    /// Category entry whose id, title and type are set in the constructor and only read afterwards.
    /// </summary>
    class MediaCategory : IMediaCategory
    {
        MediaCategoryType category;
        int id;
        string title;

        public MediaCategory(int id, string title, MediaCategoryType category)
        {
            this.id = id;
            this.title = title;
            this.category = category;
        }

        #region IIntIdKeyDataItem 成员

        public int Id
        {
            get { return id; }
        }

        public string Title
        {
            get { return title; }
        }

        #endregion

        #region IMediaCategory 成员

        public MediaCategoryType CategoryType
        {
            get { return category; }
        }

        #endregion
    }
}
