/*
 * Builds and tracks the phone's music library over MTP. Loading runs on an AsyncTask: under a lock
 * it clears the music list and playlists, adds every cached MTP file whose extension is in the
 * supported list, accepts those additions, then loads the playlists, and finally records Loaded or
 * Unloaded and bumps the sync version. PrepareSave decides whether a save needs that load first,
 * and the remaining members report fixed capabilities, sync modes and encoding parameters to the
 * caller.
 */
namespace ZALRELIN.Device.WinPhone  
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using ZALRELIN.Device.MTP;

    partial class MusicManager : IMusicManager, IMobileResManager, IMobileListSync, IMediaCategoryManager, IPlaylistManager, IMediaCapacitability, IMobilePrepareSaveSync
    {
        /// <summary>
        /// Extensions are stored without a dot and compared case-insensitively by isMusic; the same
        /// array is returned by SupportFileExtensions, so changes made to it through that property
        /// affect matching.
        /// </summary>
        private string[] supportExtensionList = new string[] { "aac", "m4a", "mp3", "wma", "m4r", "m4b" };
        
        private WinPhoneBackupDevice device;
        private MusicList musicList;
        private Playlists playlists;
        private readonly object syncRoot = new object();

        /// <summary>
        /// Counts completed load attempts; OnLoadWork increments it whether the load succeeded or
        /// not.
        /// </summary>
        private int syncVersion = 0;

        protected SyncState syncState;

        public MusicManager(WinPhoneBackupDevice device)
        {
            this.device = device;
            musicList = new MusicList(this);
            playlists = new Playlists(this);
        }

        /// <summary>
        /// Compares the name's extension with each entry plus a dot, ignoring case: "Track.MP3"
        /// matches "mp3", while a name without an extension never matches.
        /// </summary>
        private bool isMusic(String filename) {
            bool result = false;
            String sExtension = Path.GetExtension(filename);
            foreach (String extension in supportExtensionList) {
                if (String.Compare(sExtension, "." + extension, true) == 0) {
                    result = true;
                    break;
                }
            }
            return result;
        }



        public WinPhoneBackupDevice Device
        {
            get { return device; }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState) {
            // Write-type purposes need a loaded list: when already Loaded a dummy task completed
            // with true is returned, otherwise a new load is started. Any unlisted purpose throws
            // ArgumentOutOfRangeException.
            switch (purpose) {
                case PurposeOfPrepareSave.ReadAndWrite:
                case PurposeOfPrepareSave.Write:
                case PurposeOfPrepareSave.Overwrite:
                case PurposeOfPrepareSave.Merge:
                    if (SyncState == SyncState.Loaded)
                        return new DummyAsyncTask(true, completed, userState);
                    return Load(completed, userState);
                case PurposeOfPrepareSave.EraseAndWrite:
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }


        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState) {
            return null;
        }

        /// <summary>
        ///  播放列表 
        /// </summary>
        public IPlaylists Playlists
        {
            get
            {
                return playlists;
            }
        }

        /// <summary>
        /// 音乐列表
        /// </summary>
        public IAudioList Musics
        {
            get { return musicList; }
        }

        public IAudioCategoryList Artists
        {
            get { return null; }
        }

        public IAudioCategoryList Albums
        {
            get { return null; }
        }

        public IAudioCategoryList Genres
        {
            get { return null; }
        }

        public string[] SupportFileExtensions
        {
            get { return supportExtensionList; }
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
            get { return MobileSyncSupports.ObjectSync | MobileSyncSupports.BatchSync; }
        }

        public IEncodeParams EncodeParams
        {
            get { return ZALRELIN.Conversion.EPEncodeParams.BuildAudioEncodeParams(MobilePlatformID.WinPhone8); }
        }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Audio | MediaCapacitability.Playlist | MediaCapacitability.Category; }
        }

        protected bool OnLoadWork(AsyncTask task, object userState)
        {
            bool result = false;
            // The lock serializes loads so two tasks cannot interleave clearing and refilling the
            // shared lists.
            lock (syncRoot)
            {
                musicList.ListClear();
                playlists.Clear();
                syncState = SyncState.Loading;

                // Without any storage the load reports false and the state ends as Unloaded,
                // leaving both lists empty.
                if (device.MTPDevice.StorageMtpObjects != null && device.MTPDevice.StorageMtpObjects.Count > 0)
                {
                    
                    Trace.WriteLine(String.Format("WinPhoneBackupDevice.MusicManager begin OnLoadWork"));
                    result = true;
                    foreach (MtpObject objItem in device.MTPDevice.GetCacheItems())
                    {
                        if (isMusic(objItem.Name))
                        {
                            // Only MtpFileObject instances are added; cached items of other kinds
                            // with a music extension are skipped.
                            MtpFileObject file = objItem as MtpFileObject;
                            if (file != null)
                                musicList.Add(file);
                        }                        
                    }
                    // Changes are accepted once all items are added, before the playlists are
                    // loaded.
                    musicList.AcceptChanges();
                    // The playlist load is waited on inside the lock, so playlists are refreshed
                    // as part of the same load.
                    playlists.Load(null, null).WaitDone();
                    Trace.WriteLine(String.Format("WinPhoneBackupDevice.MusicManager OnLoadWork over.."));
                }

                if (result == true)
                {
                    syncState = SyncState.Loaded;
                }
                else
                {
                    syncState = SyncState.Unloaded;
                }
                syncVersion++;
            }
            return result;
        }
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The task is started immediately with no user argument for OnLoadWork.
            AsyncTask task = new AsyncTask(OnLoadWork, null, callback, userState);
            task.Start();
            return task;
            
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.BatchSync | MobileSyncMethods.ObjectSync; }
        }
    }

}
