/*
 * Manages the recordings of a backup device: it loads and saves the recording list as the plist
 * file Recordings.list and keeps a StatItem with the count and total size of the recordings.
 * LoadStat runs the load if it has not completed yet, and through OnStatLoaded it refreshes the
 * statistics once the load ends. The IMobilePrepareSaveSync members forward to the ReadWriteSync
 * base, and items reach their file manager and storage information through this manager's Device.
 */
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// 录音管理器。
	/// </summary>
	internal class RecordingManager
		: ReadWriteSync, IRecordingManager
	{
        private static string[] supportFileExtensions = new string[] 
		{
			"*",
			"mp3",
			"mp2",
			"aac",
			"ogg",
			"m4a" ,
			"flac",
			"wav",
			"m4r"
		};
		private const string recordingsListFileName = "Recordings.list";
		private BackupDevice device;
		private RecordingList recordings;
		private StatItem statItem = new StatItem();
		
		public RecordingManager(BackupDevice device)
		{
			this.device = device;
			this.recordings = new RecordingList(this);
		}

		public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
		{
			// When the list is already loaded, the statistics are still recomputed: OnStatLoaded
			// is combined ahead of the caller's handler, so it runs first and the caller then sees
			// the updated numbers.
			if(SyncState == SyncState.Completed)
				return new DummyAsyncTask(true, new SyncCompletedHandler(OnStatLoaded) + completed, userState);
			// The stat is marked Syncing while the list loads; OnStatLoaded later sets it to
			// Completed or SyncError.
			statItem.statState = SyncState.Syncing;
			return Load(new SyncCompletedHandler(OnStatLoaded) + completed, userState);
		}

		private void OnStatLoaded(object sender, SyncCompletedEventArgs e)
		{
			// Count and size are taken only on success; a failed load keeps the previous numbers
			// and sets SyncError.
			if(e.IsSuccessCompleted)
			{
                statItem.Count = recordings.Count;
				statItem.Size = recordings.TotalSize;
				statItem.statState = SyncState.Completed;
				statItem.IsDirtied = false;
			}
			else
			{
				statItem.statState = SyncState.SyncError;
			}
		}

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			// The list is cleared first so loading replaces it; a null plist result gives an empty
			// list and still succeeds.
			recordings.ListClear();
			RecordingContent recordingContent = device.FileManager.LoadPList<RecordingContent>(recordingsListFileName);
			if(recordingContent != null)
			{
				foreach(RecordingMediaRecord record in recordingContent.Recordings)
				{
					RecordingMedia media = new RecordingMedia(this, record);
					recordings.ListAdd(media);
					// The loaded item is marked unchanged so it is not treated as a pending edit.
					media.AcceptChanges();
				}
			}
			return true;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
			RecordingContent recordingContent = new RecordingContent();
			// Changes are accepted only after the list file has been written.
			recordingContent.Recordings = recordings.GetRecords<RecordingMediaRecord>();

			bool isSucc = device.FileManager.SavePList(recordingsListFileName, recordingContent);
			if(isSucc)
			{
				recordings.AcceptChanges();
			}
			return isSucc;
		}

		#region IRecordingManager Members
		public BackupDevice Device
		{
			get { return device; }
		}

		public IRecordingList Recordings
		{
			get { return recordings; }
		}

		public string[] SupportFileExtensions
		{
			get { return supportFileExtensions; }
		}

		public IEncodeParams EncodeParams
		{
			get
			{
				return ZALRELIN.Conversion.EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Audio, MobilePlatformID.All);
			}
		}

		public MediaCapacitability Capacitabilities
		{
			get
			{
				return MediaCapacitability.Add | MediaCapacitability.Delete | MediaCapacitability.Edit;
			}
		}

		#endregion

		#region IMobilePrepareSaveSync Members
		IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback, object userState)
		{
			return base.ClearAll(callback, userState);
		}

		IAsyncTask IMobilePrepareSaveSync.PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return base.PrepareSave(purpose, completed, userState);
		}

		IAsyncTask IMobilePrepareSaveSync.CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return base.CheckSave(purpose, completed, userState);
		}
		#endregion
		#region IMobileStatistics Members

		public IStatItem StatItem
		{
			get { return statItem; }
		}

		#endregion
	}
}
