/*
 * Loads the device's audio files into a single MusicList by walking the file system from its root.
 * Load starts a background AsyncTask whose worker, LoadMusics, clears the list, opens a
 * file-system handle, recurses through the directories and closes the handle again. Each
 * supported, non-empty file found is added to the list. The worker updates the syncState and
 * syncVersion fields, which callers read back through SyncState and SyncVersion.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ZALRELIN.Device.Symbian
{
    internal class MusicManager : IMusicManager
    {
        private FileManager fileManager;
        /// <summary>
        /// The as cast yields null when the passed object is not a FileManager.
        /// </summary>
        public MusicManager(IFileManager fileManager)
        {
            this.fileManager = fileManager as FileManager;
        }

        private SyncState syncState;
        /// <summary>
        /// Incremented after every load attempt, successful or not, so callers can tell that the
        /// list was rebuilt.
        /// </summary>
        private int syncVersion;
        /// <summary>
        /// Created once and reused: each load clears it and refills it.
        /// </summary>
        private MusicList musicList = new MusicList();

        #region IMobileListSync Members

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Uses pages of 50 and no page callback.
            return this.Load(50, null, callback, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // The state turns InProgress before the task starts, so a caller reading SyncState
            // right after Load does not see the previous result.
            syncState = SyncState.InProgress;
            AsyncTask task = new AsyncTask(this.LoadMusics, null, completed, userState);
            task.Start();
            return task;
        }
       
        private bool LoadMusics(AsyncTask task, object userState)
        {
            // The lock keeps two loads from clearing and filling the same list at once; a second
            // load waits for the first to finish.
            lock (this)
            {
                string rootPath = @"\\";
                musicList.ListClear();
                IntPtr fsHanlde = this.fileManager.OpenFileSystem();
                try
                {
                    // A zero handle means the file system could not be opened, so the load is
                    // marked Failed without scanning.
                    if (fsHanlde != IntPtr.Zero)
                    {
                        LoadFilesRecursive(rootPath, fsHanlde);
                        syncState = SyncState.Success;
                    }
                    else
                        syncState = SyncState.Failed;
                }
                catch (Exception exp)
                {
                    syncState = SyncState.Failed;
                    Trace.WriteLine(exp.Message);
                    Trace.WriteLine(exp.StackTrace);
                }
                finally
                {
                    // Runs on success, on failure and on the zero-handle path alike, so the handle
                    // passed to CloseFileSystem may be zero.
                    this.fileManager.CloseFileSystem(fsHanlde);
                }
                syncVersion++;
            }
            // This boolean is the task's outcome: true only when the scan finished without an
            // exception.
            return this.syncState == SyncState.Success;
        }


        /// <summary>
        /// Depth-first walk: for each directory under parentPath, its files are checked and then
        /// the walk descends into it. Files directly in the starting path are not listed, only
        /// those in its subdirectories at any depth.
        /// </summary>
        internal void LoadFilesRecursive(string parentPath, IntPtr fsHanlde)
        {
            IDeviceFileInfo[] directories = this.fileManager.GetDirectories(parentPath, fsHanlde);
            foreach (IDeviceFileInfo file in directories)
            {
                IDeviceFileInfo[] files = this.fileManager.GetFiles(file.Path, fsHanlde);
                foreach (IDeviceFileInfo dcfile in files)
                {
                    // A file is kept only when it is not a folder, carries the Normal attribute
                    // flag, has at least one byte and has a listed audio extension. Zero-length
                    // files are skipped.
                    if ( ! dcfile.IsFolder && (dcfile.FileAttributes & FileAttribute.Normal) == FileAttribute.Normal
                        && dcfile.Length > 0 && IsSupported(dcfile.Name))
                    {
                        Trace.WriteLine("Symbian Music:" + dcfile.Path);
                        IAudio audio = this.musicList.AddMusic(dcfile, this.fileManager);
                        // Each added item has its changes accepted at once, so freshly loaded
                        // items start in an accepted state.
                        audio.AcceptChanges();
                    }
                    
                }
                LoadFilesRecursive(file.Path, fsHanlde);
            }
        }


        /// <summary>
        /// The match against supportFileExtensions is done by PathUtils.IsSupportFile.
        /// </summary>
        internal static bool IsSupported(string fileName)
        {
            return  System.IO.PathUtils.IsSupportFile(supportFileExtensions, fileName);
        }

        /// <summary>
        /// Extensions are written in lower case without a leading dot. SupportFileExtensions hands
        /// out this same array.
        /// </summary>
        static string[] supportFileExtensions = new string[] { "mp3", "m4a", "m4b", "m4r", "aac", "wav",
            "aif", "aiff", "ape", "flac", "amr", "wma", "au", "mka", "mp2", "ogg", "ra", "ram", "ac3"};


        #endregion

        #region IMusicManager Members

        public IAudioList Musics
        {
            get { return this.musicList; }
        }



        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }

        #endregion

        #region IMobileSync Members

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.MultiSync; }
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
            get { return MobileSyncSupports.Read; }
        }

        #endregion




        #region IMobileResManager Members

        public string[] SupportFileExtensions
        {
            // Returns the static array itself, so a caller that changes its entries changes what
            // IsSupported accepts for every instance.
            get { return supportFileExtensions; }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        #endregion

 

        #region IMobileSync Members


        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Read | MediaCapacitability.Write; }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        #endregion

        #region IMobileWriteSync Members

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IPlaylistManager Members

        public IPlaylists Playlists
        {
            get { return null; }
        }

        #endregion

        #region IMusicManager Members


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

        public string ExecuteAdbCmd(string cmd, int msec, bool waitResult)
        {
            throw new System.NotImplementedException();
        }


        #endregion
    }


    
}
