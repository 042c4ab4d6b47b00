/*
 * Keeps a backup device's ringtone list in memory, reading it from and writing it to one
 * property-list file through the device's file manager. RingtoneManager overrides the OnLoad and
 * OnSave hooks of ReadWriteSync and owns both the RingtoneList and the StatItem. Statistics are
 * filled in by OnStatLoaded, which is combined ahead of the caller's handler, so the counts are
 * set before the caller hears of completion. RingtoneList picks ids and target paths for new
 * ringtones, and each Ringtone reaches the file manager and storage information through its owning
 * manager.
 */
using System;
using System.IO;
using ZALRELIN.Conversion;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	class RingtoneManager : ReadWriteSync, IRingtoneManager
	{
        /// <summary>
        /// "*" leads the list ahead of the explicit extensions.
        /// </summary>
        static string[] supportFileExtensions = new string[] { "*", "mp3", "mp2", "aac", "ogg", "m4a", "flac", "wav", "m4r" };
        /// <summary>
        /// OnLoad and OnSave both use this one name, so the file that is read is the same file that
        /// is written.
        /// </summary>
        const string RingtoneListFileName = "Ringtones.list";

        public RingtoneManager(BackupDevice device)
		{
			this.device = device;
			// The list keeps a link back to the manager so it can read the card root path when
			// building new ringtones.
			this.ringtones = new RingtoneList(this);
		}

		public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            // Once data has loaded, stats are rebuilt from memory through a task that completes at
            // once instead of rereading Ringtones.list.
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
                // Stats show Loading while the read runs, and OnStatLoaded later sets them to
                // Completed or Error.
                statItem.statState = SyncState.Loading;
                return Load(
                    new SyncCompletedHandler(OnStatLoaded) + completed,
                    userState
                );
            }
        }

        /// <summary>
        /// Delegates run in the order they were combined, so this handler runs before the caller's
        /// handler in both branches of LoadStat.
        /// </summary>
        private void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                statItem.Count = ringtones.Count;
                statItem.Size = ringtones.TotalSize;
                statItem.statState = SyncState.Completed;
                // The stats now match the list, so the dirty flag is cleared.
                statItem.IsDirtied = false;
            }
            else
            {
                statItem.statState = SyncState.Error;
            }
        }

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			// Loading replaces the list outright, and a missing file leaves it empty but still
			// counts as success.
			ringtones.ListClear();
			RingtoneContent ringtoneContent = device.FileManager.LoadPList<RingtoneContent>(RingtoneListFileName);
			if(ringtoneContent!=null)
			{
				foreach (RingtoneRecord ringtoneRecord in ringtoneContent.Ringtones)
				{
					// Each record is wrapped and added, then accepted, so the loaded state becomes
					// the baseline for tracking later edits.
					Ringtone ringtone = new Ringtone(this, ringtoneRecord);
					ringtones.ListAdd(ringtone);
					ringtone.AcceptChanges();
				}
			}

			return true;
		}

        protected override bool OnSave(AsyncTask task, object userState)
        {
            RingtoneContent ringtoneContent = new RingtoneContent();
			// Changes are accepted only after the list file has been written.
			ringtoneContent.Ringtones = ringtones.GetRecords<RingtoneRecord>();
			bool result = device.FileManager.SavePList(RingtoneListFileName, ringtoneContent);
           
            // On a failed write the pending changes stay unaccepted, so a later save writes them
            // again.
            if (result) ringtones.AcceptChanges();
            return result;
        }

		public BackupDevice Device { get { return device; } }


		#region IRingtoneManager 成员
		public IRingtoneList Ringtones { get { return ringtones; } }
		#endregion

		#region IMobile Impliements
        public string[] SupportFileExtensions { get { return supportFileExtensions; } }

        public IEncodeParams EncodeParams
        {
            get
            {
                // A new parameter set is built on every read, from the current screen size.
                return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Audio, MobilePlatformID.All);
            }
        }

        public MediaCapacitability Capacitabilities { get { return MediaCapacitability.ShowInMediaTree | MediaCapacitability.AutoGenScreenThumb | MediaCapacitability.Edit; } }
		#endregion

        #region IMobileStatistics Impliements
        public IStatItem StatItem { get { return statItem; } }
        #endregion

		BackupDevice device;
		RingtoneList ringtones;
        StatItem statItem = new StatItem();


        #region IMedialCapacitabilitySync Impliements
        /// <summary>
        /// These explicit interface members pass straight through to the inherited methods of the
        /// same names.
        /// </summary>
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

    class RingtoneList : ObjectKeyMediaList<Ringtone, IRingtone>, IRingtoneList
    {
        const string ringTonesFolder = "Ringtones";

        internal RingtoneList(RingtoneManager owner)
        {
            this.owner = owner;
        }

        #region IRingtoneList
        public IRingtone Add(string destFileName)
        {
            return Add(destFileName, MediaCategoryType.Ringtone);
        }

        /// <summary>
        /// The category argument is ignored; every ringtone is stored as
        /// MediaCategoryType.Ringtone.
        /// </summary>
        public IRingtone Add(string destFileName, MediaCategoryType category)
        {
            string destName;
            string directoryName = UnixPath.GetDirectoryName(destFileName);
            // A bare file name goes under Ringtones on the card root, e.g. "a.m4r" becomes "<card
            // root>/Ringtones/a.m4r"; a path with a directory is kept as given.
            if (String.IsNullOrEmpty(directoryName))
            {
                // Only the file name is cleaned in this branch, while the other branch cleans the
                // whole path and replaces invalid characters with '_'.
                destName = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(ringTonesFolder, PathUtils.ReplaceFileNameInvalidChars(destFileName)));
            }
            else
                destName = PathUtils.ReplacePathInvalidChars(destFileName, '_');

            // Ids count up from the highest id issued in this session or held by a ringtone in
            // the list.
            foreach (Ringtone existing in this)
            {
                // Example: with ids 3 and 7 in the list and maxId at 0, the scan raises maxId to 7
                // and the new ringtone gets 8. If that ringtone is then removed, the next Add
                // still gives 9, because maxId lives on in the field.
                if (existing.Record.Id > maxId) maxId = existing.Record.Id;
            }
            Ringtone ringtone = new Ringtone(owner, ++maxId, destName, MediaCategoryType.Ringtone);
            // This calls the base list's Add, not the string overloads above, which would recurse.
            base.Add(ringtone);
            return ringtone;
        }
        #endregion

        /// <summary>
        /// The total is recomputed on every read by summing each ringtone's Size, and an empty list
        /// gives 0.
        /// </summary>
        public long TotalSize
        {
            get
            {
                long result = 0;
                foreach (IRingtone ringtone in this)
                {
                    result += ringtone.Size;
                }
                return result;
            }
        }

        RingtoneManager owner;
        long maxId = 0;
    }

	class Ringtone : PlayableMedia<RingtoneRecord>, IRingtone
	{
        /// <summary>
        /// This constructor is used for records read from Ringtones.list, and the record's own
        /// fields, including its id, are kept as stored.
        /// </summary>
        public Ringtone(RingtoneManager owner, RingtoneRecord record)
        {
            this.owner = owner;
            this.Record = record;
            // The medium is derived from the stored path each time a ringtone is built.
            this.StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path); 
        }

        /// <summary>
        /// This constructor is used for newly added ringtones; unlike the record constructor, it
        /// sets MediaType to Audio here.
        /// </summary>
        public Ringtone(RingtoneManager owner, long id, string fullName, MediaCategoryType category): base(fullName, category)
        {
            this.owner = owner;
            this.Id = id;
            this.MediaType = MediaType.Audio;
            this.StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path); 
        }

        public override void  Assign(object source)
        {
 	         base.Assign(source);
             IRingtone ringtone = source as IRingtone;
             // Type is copied only when the source is itself a ringtone, so other sources leave
             // the current Type unchanged.
             if (ringtone != null) Record.Type = ringtone.Type;

            // A UID is copied from any source that has one, even if it is not a ringtone.
            IStringUIDKeyDataItem item=source as IStringUIDKeyDataItem;
            if(item!=null) Record.UID=item.UID;
        }

        /// <summary>
        /// File access goes through the owning manager's device, so every ringtone shares that one
        /// file manager.
        /// </summary>
        public override FileManager FileManager { get { return owner.Device.FileManager; } }

            #region IRingtone 成员
        public RingtoneType Type
        {
            get { return Record.Type; }
            set { Record.Type = value; }
        }
        #endregion

            #region IStringUIDKeyDataItem 成员
        public string UID 
        {
            get { return Record.UID; }
            set { Record.UID = value; }
        }
        #endregion

		RingtoneManager owner;
	}
}
