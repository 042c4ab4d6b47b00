using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The music side of the media library: the library's songs (its tracks of the music
    /// category) and its playlists, read and written through the library's manager. Clearing
    /// removes the songs only, not the videos or the playlists.
    /// </summary>
    internal class IOSMusicManager : MediaManageBase, IMusicManager, IMobileListSync, IMobilePrepareSaveSync, IMobileStatistics
    {
        /// <summary>
        /// Audio formats the player takes as music and audiobooks.
        /// </summary>
        internal static string[] supportFileExtensions = new string[] { "m4p", "mp3", "m4a", "aac", "wav", "aif", "m4b" };

        private readonly IOSMediaManager library;
        private readonly MusicList musics;

        public IOSMusicManager(PodDevice device, IOSMediaManager library)
            : base(device, MediaType.Audio)
        {
            this.library = library;
            this.musics = new MusicList(library);
        }

        public IAudioList Musics
        {
            get { return musics; }
        }

        public IPlaylists Playlists
        {
            get { return library.Playlists; }
        }

        #region IMobileListSync

        public SyncState SyncState
        {
            get { return library.SyncState; }
        }

        public int SyncVersion
        {
            get { return library.SyncVersion; }
        }

        /// <summary>
        /// Songs are read, added and removed; the library adds what its database keeps (playlists,
        /// incremental sync).
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            get { return IOSMovieManager.ListSupports | library.SyncSupports; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return library.SupportSyncMethods; }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return library.Load(completed, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return library.Save(completed, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return library.Save(allCompleted, itemCompleted, userState);
        }

        #endregion

        #region IMediaCapacitability

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Audio | MediaCapacitability.Playlist; }
        }

        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        public IEncodeParams EncodeParams
        {
            get { return library.GetEncodeParams(MediaType.Audio, MediaCategoryType.Music); }
        }

        #endregion

        #region IMobilePrepareSaveSync

        /// <summary>
        /// Clearing removes the songs (after a load when the library is not read yet); every other
        /// purpose is the library's.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            if (purpose == PurposeOfPrepareSave.Clear || purpose == PurposeOfPrepareSave.RemoveAll)
            {
                return ClearAll(completed, userState);
            }
            return library.PrepareSave(purpose, completed, userState);
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return library.CheckSave(purpose, completed, userState);
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask("Clear iOS songs", DoClearAll, null, completed, userState);
            task.Start();
            return task;
        }

        private bool DoClearAll(AsyncTask task, object userState)
        {
            if (library.SyncState != SyncState.Synced && !task.ExecuteTask(library.Load(null, null), 0.5))
            {
                return false;
            }
            bool ok = true;
            IMediaDB mediaDB = MediaDB;
            mediaDB.SuspendSync();
            try
            {
                foreach (IAudio song in musics.ToArray())
                {
                    PlayableMedia media = (PlayableMedia)song;
                    ok &= mediaDB.DeleteMedia(media.Id, Progress.Empty);
                    ((IList<IPlayableMedia>)library.Medias).Remove(media);
                }
            }
            finally
            {
                mediaDB.PerformSync();
            }
            ((PlayableMediaList)library.Medias).AcceptChanges();
            return ok;
        }

        #endregion

        #region IMobileStatistics

        IStatItem IMobileStatistics.StatItem
        {
            get { return StatItem; }
        }

        /// <summary>
        /// Loads the songs, then counts them: a statistics load gives the list it counts (the
        /// macOS program reads Musics once it completes).
        /// </summary>
        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask("Count iOS songs", delegate(AsyncTask t)
            {
                return t.ExecuteTask(library.Load(null, null), 0.5) && t.ExecuteTask(LoadCount(null), 0.5);
            }, completed, userState);
            task.Start();
            return task;
        }

        #endregion

        /// <summary>
        /// The songs of the library's track list. Adding makes a new track of the music category
        /// in the library (a file written by its Put, entered into the library's database when
        /// the upload completes); removing marks the track deleted, which the library's save
        /// writes.
        /// </summary>
        private class MusicList : IAudioList, IDataItemList
        {
            private readonly IOSMediaManager library;

            public MusicList(IOSMediaManager library)
            {
                this.library = library;
            }

            private PlayableMediaList Medias
            {
                get { return (PlayableMediaList)library.Medias; }
            }

            public IAudio[] ToArray()
            {
                List<IAudio> songs = new List<IAudio>();
                lock (Medias.SyncRoot)
                {
                    foreach (PlayableMedia media in Medias)
                    {
                        if (media.Category == MediaCategoryType.Music)
                        {
                            songs.Add(media);
                        }
                    }
                }
                return songs.ToArray();
            }

            public IAudio Add(string fileName)
            {
                return Add(fileName, MediaCategoryType.Music);
            }

            public IAudio Add(string destFileName, MediaCategoryType category)
            {
                return (IAudio)Medias.Add(destFileName, category);
            }

            public void RejectChanges()
            {
                Medias.RejectChanges();
            }

            public void AcceptChanges()
            {
                Medias.AcceptChanges();
            }

            public int SyncVersion
            {
                get { return Medias.SyncVersion; }
            }

            public IAudio this[int index]
            {
                get { return ToArray()[index]; }
                set { throw new NotSupportedException("The songs are in the library's order."); }
            }

            public int Count
            {
                get { return ToArray().Length; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            public void Add(IAudio item)
            {
                Medias.Add((PlayableMedia)item);
            }

            public void Insert(int index, IAudio item)
            {
                Add(item);
            }

            public bool Remove(IAudio item)
            {
                return ((IList<IPlayableMedia>)Medias).Remove(item);
            }

            public void RemoveAt(int index)
            {
                Remove(this[index]);
            }

            public void Clear()
            {
                foreach (IAudio song in ToArray())
                {
                    Remove(song);
                }
            }

            public bool Contains(IAudio item)
            {
                return Array.IndexOf(ToArray(), item) >= 0;
            }

            public int IndexOf(IAudio item)
            {
                return Array.IndexOf(ToArray(), item);
            }

            public void CopyTo(IAudio[] array, int arrayIndex)
            {
                ToArray().CopyTo(array, arrayIndex);
            }

            public IEnumerator<IAudio> GetEnumerator()
            {
                return ((IEnumerable<IAudio>)ToArray()).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
