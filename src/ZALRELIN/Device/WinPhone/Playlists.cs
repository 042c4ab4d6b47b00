/*
 * Holds the phone's playlists as data items read from MTP playlist objects in the device cache.
 * Loading clears the list, adds each cached playlist object, then initializes and accepts every
 * item under a lock; saving walks the list and saves each playlist one after another.
 */
namespace ZALRELIN.Device.WinPhone
{
    using System;
    using ZALRELIN.Device.MTP;
    using System.Diagnostics;

    class Playlists : DataItemList<Playlist, IPlaylist>, IPlaylists, IMobileListSync
    {
        private MusicManager owner;

        protected SyncState syncState;

        public Playlists(MusicManager owner)
        {
            this.owner = owner;
        }

        public MusicManager MusicManager
        {
            get { return owner; }
        }


        public SyncState SyncState
        {
            get { return syncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.BatchSync | MobileSyncSupports.ObjectSync; }
        }

        /// <summary>
        /// The interface lookup casts the id to String, so a non-string id throws
        /// InvalidCastException.
        /// </summary>
        IPlaylist IPlaylists.Find(Object id) {
            return this.Find((String)id);
        }
        public Playlist Find(String id) {
            foreach (Playlist playlist in this) {
                if (playlist.Id == id)
                    return playlist;
            }
            return null;
        }


        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.ObjectSync; }
        }

        public IPlaylist Add(string name)
        {
            // Names are unique by title: an existing playlist with the same title is returned
            // instead of adding a second one.
            foreach (Playlist p in this)
            {
                if (p.Title == name)
                {
                    return p;
                }
            }
            Playlist playlist = new Playlist(this, name);
            base.Add(playlist);
            // The list's changes are accepted right after the new playlist is added.
            base.AcceptChanges();
            return playlist;
        }

        public IPlaylist Add(MtpPlayList wpd) {
            Playlist playlist = new Playlist(this, wpd);
            base.Add( playlist);
            return playlist;
        }


        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return Save(allCompleted, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(OnBatchSave, null, completed, userState);
        }

        bool OnBatchSave(AsyncTask task, object userState)
        {
            // Each playlist save is waited on before the next starts, and the batch reports true
            // regardless of individual results.
            foreach (IPlaylist playlist in this)
            {
                ((Playlist)playlist).Save(null, null).WaitDone();
            }
            return true;
        }

        protected bool OnLoadWork(AsyncTask task, object userState)
        {
            this.ListClear();

            this.syncState = SyncState.Loading;
            // Without storages no playlist is added, yet the load still ends Loaded and returns
            // true.
            if (owner.Device.MTPDevice.StorageMtpObjects != null && owner.Device.MTPDevice.StorageMtpObjects.Count > 0)
            {
                foreach (MtpObject objItem in owner.Device.MTPDevice.GetCacheItems())
                {
                    // Only items typed as MTP playlists are considered; one that fails the
                    // MtpPlayList cast is only traced.
                    if (objItem != null && objItem.FileType == MTP_File_Type.MTP_playlist)
                    {
                        Trace.WriteLine("add Playlists name = "+ objItem.Name + ",type=" + objItem.FileType   );
                        MtpPlayList playlist = objItem as MtpPlayList;
                        if (playlist != null)
                            this.Add(playlist);
                        else
                            Trace.WriteLine("error ============= as MtpPlayList = "+objItem.Name);
                    }
                        
                }
            }

            { 
                // Each playlist is initialized via iniData and accepted before the list itself is
                // accepted, all while holding the list's own lock.
                lock (this)
                {
                    foreach (Playlist item in this) {
                        item.iniData();
                        item.AcceptChanges();
                    }
                    base.AcceptChanges();
                }
                syncState = SyncState.Loaded;
                return true;   
            }
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The work receives null as user state; this method does not call Start on the
            // returned task.
            return new AsyncTask(OnLoadWork, null, callback, userState);

        }
    }
}
