/*
 * Loads, saves and clears the ringtone list, which is kept as a property-list file at the device's
 * transfer root, and keeps a count-and-size statistic in step with it. Loading rebuilds the list
 * from that file and skips entries whose media file no longer exists. Saving writes the current
 * records back. Clearing loads the list, deletes each ringtone, saves the emptied list, and then
 * removes the plain files left in the ringtone folder. The prepare-save interface members forward
 * to the inherited methods of the same name.
 */
namespace ZALRELIN.Device.Android
{
    using Serialization;
	using System;
	using System.IO;
	using ZALRELIN.Common;
	using ZALRELIN.Conversion;
	using ZALRELIN.Device;
	using ZALRELIN.Device.Backup;

	internal class RingtoneManager : ReadWriteSync, IRingtoneManager, IMobilePrepareSaveSync
	{
        private const string RingtoneListFileName = "Ringtones.list";
        internal const string ringTonesFolder = "Ringtones";
		private AndroidDevice device;
		private RingtoneList ringtones;
		private StatItem statItem = new StatItem();

		public RingtoneManager(AndroidDevice device)
		{
			this.device = device;
			this.ringtones = new RingtoneList(this);
		}

		internal void MarkDirty()
		{
			// Marks both the manager and its statistic dirty, so the next LoadStat call reloads
			// instead of returning the cached figures.
			base.SyncState = SyncState.Dirty;
			this.statItem.MarkDirty();
		}

		public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
		{
            // When the manager is already loaded, a dummy task is returned instead of a load.
            // Delegates added with + run in the order they were added, so OnStatLoaded refreshes
            // the statistic from the in-memory list before the caller's handler runs.
            if (base.SyncState == SyncState.Ready)
            {
                return new DummyAsyncTask(true, new SyncCompletedHandler(OnStatLoaded) + completed, userState);
            }
            this.statItem.SyncState = SyncState.Loading;
            return base.Load(new SyncCompletedHandler(OnStatLoaded) + completed, userState);
		}

		private void OnStatLoaded(object sender, SyncCompletedEventArgs e)
		{
			if (e.IsSuccessCompleted)
			{
				// Count and size are taken from the freshly loaded list. On failure the old
				// figures are kept, but the state shows the error.
				this.statItem.Count = this.ringtones.Count;
				this.statItem.Size = this.ringtones.TotalSize;
				this.statItem.SyncState = SyncState.Ready;
				this.statItem.IsDirtied = false;
			}
			else
			{
				this.statItem.SyncState = SyncState.ErrorOccurred;
			}
		}

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			// The list is emptied first, so a missing or unreadable file leaves it empty.
			// Exceptions are logged, and the load still reports success.
			this.ringtones.ListClear();
			try
			{
                RingtoneContent content = this.device.FileManager.LoadPList<RingtoneContent>(RingToneListFilePath);
                if (content != null)
				{
					foreach (var record in content.Ringtones)
					{
						if (!this.device.FileManager.Exists(record.Path))
						{
							continue;
						}
						Ringtone ringtone = new Ringtone(this, record);
						this.ringtones.ListAdd(ringtone);
						// Accepting changes right after adding keeps loaded items from counting as
						// edits on the next save.
						ringtone.AcceptChanges();
					}
				}
			}
			catch (Exception exception)
			{
				Loger.Write(exception);
			}
			return true;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
			RingtoneContent content = new RingtoneContent();
            this.ringtones.AcceptChanges();
			content.Ringtones = this.ringtones.GetRecords<RingtoneRecord>();
            bool result = this.device.FileManager.SavePList(RingToneListFilePath, content);
			if (result)
			{
				this.ringtones.AcceptChanges();
			}
			return result;
		}

		protected override bool OnClear(AsyncTask task, object userState)
		{
			task.ExecuteTask(base.GetLoadTask(null, null), 0.1);
			foreach (IRingtone ringtone in ringtones)
			{
                ringtone.Delete();
			}
			task.ExecuteTask(base.GetSaveTask(null, null, null), 0.8);
            // Only plain files are removed, so subfolders of the ringtone folder are left in
            // place.
            if (this.device.FileManager.Exists(RingToneFilePath))
            {
                foreach (var file in device.FileManager.GetFiles(RingToneFilePath))
                {
                    if (file.FileType == FileSystemType.File)
                    {
                        device.FileManager.Delete(file.Path);
                    }
                }
            }
			return true;
		}

		public AndroidDevice Device
		{
			get
			{
				return this.device;
			}
		}

		public IRingtoneList Ringtones
		{
			get
			{
				return this.ringtones;
			}
		}

		private static string[] supportFileExtensions = new string[] { "*", "mp3", "mp2", "aac", "ogg", "m4a", "flac", "wav", "m4r" };
		public string[] SupportFileExtensions
		{
			get
			{
				return supportFileExtensions;
			}
		}

		public IEncodeParams EncodeParams
		{
			get
			{
				return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, ZALRELIN.Device.MediaType.Audio, MobilePlatformID.All);
			}
		}

		public MediaCapacitability Capacitabilities
		{
			get
			{
				return MediaCapacitability.FileList | MediaCapacitability.AddMedia | MediaCapacitability.Rename | MediaCapacitability.Delete | MediaCapacitability.ClassifyByFolder;
			}
		}

        public override MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.ReadWrite; }
        }

		public IStatItem StatItem
		{
			get
			{
				return this.statItem;
			}
		}

        string RingToneFilePath
        {
            get
            {
                // Both paths hang off the transfer root: the media folder is <root>/Ringtones and
                // the list file is <root>/Ringtones.list. The list file sits beside the folder,
                // not inside it.
                return UnixPath.Combine(this.Device.SDCardRootTransfer, ringTonesFolder);
            }
        }

        string RingToneListFilePath
        {
            get
            {
                return UnixPath.Combine(this.Device.SDCardRootTransfer, RingtoneListFileName);
            }
        }

        IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback, object userState)
        {
            return this.ClearAll(callback, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return this.PrepareSave(purpose, completed, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return this.CheckSave(purpose, completed, userState);
        }
	}
}
