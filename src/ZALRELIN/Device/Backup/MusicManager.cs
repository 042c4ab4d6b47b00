/*
 * Keeps the device's track list in memory and moves it to and from the property-list file
 * Music.list through the device's FileManager. ReadWriteSync drives loading and saving and calls
 * OnLoad and OnSave to do the work. LoadStat reuses a load to fill the statistics item with the
 * track count and total size. MusicList holds the Music items and hands out their ids, and each
 * Music reaches storage through its owner's device. Playlists live in a separate object built from
 * the device, and the artist, album and genre lists return null.
 */
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    class MusicManager : ReadWriteSync, IMusicManager, IMediaCapacitability, IMobilePrepareSaveSync, IMobileStatistics
    {
        const string MusicListFileName = "Music.list";

        static string[] supportFileExtensions = new string[]
        {
            "*",
            "mp3",
            "mp2",
            "aac",
            "ogg",
            "m4a",
            "flac",
            "wav",
            "m4r"
        };
        private StatItem statItem = new StatItem();
        /// <summary>
        /// The music list is given this manager so that new and loaded tracks can reach the device
        /// through it.
        /// </summary>
        public MusicManager(BackupDevice device)
        {

            this.device = device;
            musicList = new MusicList(this);
            playLists = new Playlists(device);
        }

        /// <summary>
        /// Only SyncState.Completed skips the load. In that case a dummy task succeeds at once, and
        /// OnStatLoaded runs before completed, just as it does after a real load.
        /// </summary>
        public IAsyncTask LoadStat(SyncCompletedHandler completed,
                object userState)
        {
            if (SyncState == SyncState.Completed)
            {
                return new DummyAsyncTask(true,
                    OnStatLoaded + completed, userState);
            }
            else
            {
                statItem.statState = SyncState.Loading;
                return Load(OnStatLoaded + completed, userState);
            }
        }

        /// <summary>
        /// On failure the previous Count and Size are kept, and only the state records that the
        /// load failed.
        /// </summary>
        void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                statItem.Count = musicList.Count;
                statItem.Size = musicList.TotalSize;
                statItem.statState = SyncState.Loaded;
                statItem.IsDirtied = false;
            }
            else
            {
                statItem.statState = SyncState.LastLoadingFailed;
            }
        }

        /// <summary>
        /// The list is cleared before reading, so a reload replaces the tracks rather than
        /// appending to them. A null result from LoadPList leaves the list empty and still reports
        /// success.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {

            musicList.ListClear();

            MusicContent content =
                device.FileManager.LoadPList<MusicContent>(MusicListFileName);

            if (content != null)
            {
                foreach (AudioRecord r in content.Musics)
                {
                    Music music = new Music(this, r);
                    musicList.ListAdd(music);
                    // Each loaded track gets the same AcceptChanges that OnSave applies after a
                    // successful write, so freshly loaded items are in the saved state.
                    music.AcceptChanges();
                }
            }


            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            MusicContent content = new MusicContent();

            // Changes are accepted only after the list file has been written.
            content.Musics = musicList.GetRecords<AudioRecord>();

            // When SavePList fails, AcceptChanges is skipped and false is returned, so the list
            // keeps its changes for a later save.
            bool result = device.FileManager.SavePList(MusicListFileName,
                content);

            if (result)
            {
                musicList.AcceptChanges();

            }

            return result;

        }
        BackupDevice device;

        MusicList musicList;


        Playlists playLists;

        #region IMusicManager 成员

        public BackupDevice Device
        {
            get
            {
                return device;
            }
        }

        public IAudioList Musics
        {
            get
            {
                return musicList;
            }
        }



        public IPlaylists Playlists
        {
            get
            {
                return playLists;
            }
        }

        /// <summary>
        /// Artists, Albums and Genres all return null, so callers must check the result before
        /// using it.
        /// </summary>
        public IAudioCategoryList Artists
        {
            get
            {
                return null;
            }
        }

        public IAudioCategoryList Albums
        {
            get
            {
                return null;
            }
        }

        public IAudioCategoryList Genres
        {
            get
            {
                return null;
            }
        }

        #endregion
        #region IMediaOperation members

        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }

        /// <summary>
        /// A new parameter set is built on each read, from the device's screen size.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                return Conversion.EPEncodeParams.Build(
                    device.DeviceInfo.ScreenSize,
                    MediaType.Music, 
                    MobilePlatformID.UnShell);
            }
        }
        #endregion

        #region IMediaCapacitability 成员

        public MediaCapacitability Capacitabilities
        {
	        get 
	        { 
        		return MediaCapacitability.GetMedia | MediaCapacitability.GetMetaInfo | MediaCapacitability.Modifiable;
	        }
        }

        #endregion

        #region IMobileStatistics 成员
        public IStatItem StatItem
        {
            get { return statItem; }
        }
        #endregion

        #region IMobilePrepareSaveSync wrapper 成员

        /// <summary>
        /// These explicit implementations forward to the ReadWriteSync methods of the same names
        /// and expose them through IMobilePrepareSaveSync.
        /// </summary>
        IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback,
            object userState)
        {
            return base.ClearAll(callback, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.PrepareSave(PurposeOfPrepareSave purpose,
            SyncCompletedHandler completed,
            object userState)
        {
            return base.PrepareSave(purpose, completed,
                userState);
        }

        IAsyncTask IMobilePrepareSaveSync.CheckSave(PurposeOfPrepareSave purpose,
            SyncCompletedHandler completed,
            object userState)
        {
            return base.CheckSave(purpose, completed,
                userState);
        }

        #endregion
    }

    /// <summary>
    /// Holds tracks and gives each new one an id one above the largest id held by this list.
    /// </summary>
    class MusicList : ObjectKeyMediaList<Music, IAudio>, IAudioList
    {
        MusicManager owner;
        const string musicFolder = "Music";
        internal MusicList(MusicManager owner)
        {
            this.owner = owner;
        }

        #region IAudioList 成员

        /// <summary>
        /// Starts at 0 and is raised to the largest id of the held tracks before each Add.
        /// </summary>
        long maxId;

        public IAudio Add(string destFileName)
        {
            return Add(destFileName, MediaCategoryType.Music);
        }

        public long TotalSize
        {
            get
            {
                long size = 0;
                foreach (IAudio a in this)
                {
                    size += a.Size;
                }
                return size;
            }
        }
        #endregion

        /// <summary>
        /// A bare file name is placed under the Music folder of the card's root, with invalid
        /// file-name characters replaced. A name that includes a directory keeps its path, with
        /// invalid path characters replaced by spaces.
        /// </summary>
        public IAudio Add(string destFileName, MediaCategoryType category)
        {
            string full;
            if (string.IsNullOrEmpty (UnixPath.GetDirectoryName(destFileName)))
            {
                full = UnixPath.Combine(
                owner.Device.StorageInfos.Card.RootPath,
                    UnixPath.Combine(musicFolder, PathUtils.ReplaceFileNameInvalidChars(destFileName)));
            }
            else
            {
                full = PathUtils.ReplacePathInvalidChars(destFileName, ' ');
            }
            // maxId is only ever raised. With ids 3 and 7 held, the new track gets 8; an empty
            // list gives 1; and after the track with id 8 is removed, the next one still gets 9.
            foreach (Music m in this)
            {
                if (m.Record.Id > maxId)
                {
                    maxId = m.Record.Id;
                }
            }
            Music music = 
                    new Music(owner, ++maxId, full, category);
            base.Add(music);
            return music;
        }
    }

    class Music : PlayableMedia<AudioRecord>, IAudio
    {
        private MusicManager owner;

        /// <summary>
        /// Whatever the parameterless base constructors wrote into Record is replaced by the loaded
        /// record, so Attributes come from the file; StoreMedium is then worked out again from the
        /// stored path.
        /// </summary>
        public Music(MusicManager owner, AudioRecord record)
        {
            this.owner = owner;
            
            Record = record;
            StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, Path);
        }

        /// <summary>
        /// The base chain derives the title, names and type from the path, and then MediaType is
        /// forced to Music whatever the extension gave.
        /// </summary>
        public Music(MusicManager owner, long id, string fullName, MediaCategoryType category)
            : base(fullName, category)
        {
            this.owner = owner;
            Id = id;
            this.MediaType = MediaType.Music;
            StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, Path);
        }

        public override FileManager FileManager
        {
            get { return owner.Device.FileManager; }
        }
    }

    
}
