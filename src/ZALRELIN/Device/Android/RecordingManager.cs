/*
 * Syncs the sound recordings on an Android device's SD card. Loading matches the recording files
 * against the saved list file and adds entries for files the list lacks; saving writes every
 * record to that file; clearing deletes the recording files and saves the emptied list. Count and
 * total size statistics are set after a load completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Android.Serialization;

namespace ZALRELIN.Device.Android
{
	internal class RecordingManager : ReadWriteSync, IRecordingManager
	{
		private AndroidDevice device;
		private RecordingList recordings;

		private const string RecordingsFolder = "Sounds";
		private const string RecordingsListFileName = "Recordings.list";
		private static string[] supportFileExtensions = new string[] { 
			"*", "mp3", "mp2", "aac", "ogg", "m4a", "flac", "wav", "m4r"};

		//IStatItem 的数据最好不要设置成 Manager 的属性。
		//而是应该返回可以直接访问的属性。
		private StatItem statItem = new StatItem();

		public RecordingManager(AndroidDevice device)
		{
			this.device = device;
			recordings = new RecordingList(this);
		}

		/// <summary>
		/// Marks both the manager and its statistics dirty, so the next LoadStat runs a real load
		/// instead of reusing the current list.
		/// </summary>
		internal void MarkDirty()
		{
			SyncState = SyncState.Dirty;
			statItem.MarkDirty();
		}

		#region IMobileStatistics Members
		/// <summary>
		/// Both branches pass OnStatLoaded + completed; a combined delegate invokes OnStatLoaded
		/// first, so the statistics are set before the caller's handler runs.
		/// </summary>
		public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState) {
			if (this.SyncState == SyncState.Synchronized) {
				return new DummyAsyncTask(true, 
					OnStatLoaded + completed, userState);
			} else {
				statItem.SyncState = SyncState.Synchronizing;
				return this.Load(
					OnStatLoaded + completed, userState);
			}
		}

		private void OnStatLoaded(object sender, SyncCompletedEventArgs e) {
			if (e.IsSuccessCompleted) {
				statItem.Count = recordings.Count;
				statItem.Size = recordings.TotalSize;
				statItem.SyncState = SyncState.Synchronized;
				statItem.IsDirtied = false;
			} else {
				statItem.SyncState = SyncState.Error;
			}
		}
		#endregion
		#region ReadWriteSync
		protected override bool OnLoad(AsyncTask task, object userState) {
			// Starts from an empty list so nothing stale survives; with no recordings folder the
			// list stays empty and the load still returns true.
			this.recordings.ListClear();
			if (device.FileManager.Exists(this.RecordingsFilePath)) {
				IDeviceFileInfo[] deviceFiles = device.FileManager.GetFiles(this.RecordingsFilePath);
				// Only files whose names map to MediaType.Recording are kept, keyed by device
				// path.
				Dictionary<string, IDeviceFileInfo> filesDict = new Dictionary<string, IDeviceFileInfo>();
				foreach (IDeviceFileInfo fileInfo in deviceFiles) {
					MediaType fileType = MediaTypeHelper.MediaTypeByFileName(fileInfo.Name);
					if(fileType == MediaType.Recording) {
						filesDict[fileInfo.Path] = fileInfo;
					}
				}
				try {
					RecordingContent recordingList = device.FileManager.LoadPList<RecordingContent>(
						this.RecordingsListFilePath);
					if (null != recordingList) {
						foreach (RecordingMediaRecord record in recordingList.Recordings) {
							string path = record.Path;
							// List entries whose file is gone are dropped; a matched path leaves
							// the dictionary so the file is not added again below.
							if (filesDict.ContainsKey(path)) {
								filesDict.Remove(path);
								RecordingMedia recording = new RecordingMedia(this, record);
								this.recordings.ListAdd(recording);
								recording.AcceptChanges();
							}
						}
					}					
				} catch(Exception ex) {
					ZALRELIN.Common.Loger.Error(string.Format("Parse file {0} error:", this.RecordingsFilePath), ex);
				}
				//unsaved files
				foreach(IDeviceFileInfo fileInfo in filesDict.Values) {
					// Files absent from the list get fresh ids and take size and times from the
					// file system; a creation time of DateTime.MinValue is replaced by the last
					// write time.
					RecordingMedia recording = (RecordingMedia) this.recordings.Add(fileInfo.Path, 
						MediaCategoryType.Sound);
					recording.Size = fileInfo.Length;
					recording.AddedTime = fileInfo.CreationTime;
					recording.ModifiedTime = fileInfo.LastWriteTime;
					if (recording.AddedTime == DateTime.MinValue) {
						recording.AddedTime = fileInfo.LastWriteTime;
					}
					recording.AcceptChanges();
				}
			}
			return true;
		}

		protected override bool OnSave(AsyncTask task, object userState) {
			RecordingContent recordingList = new RecordingContent();
			// Changes are accepted before the records are gathered and, if the file is written,
			// once more; a failed write returns false.
			this.recordings.AcceptChanges();
			recordingList.Recordings = this.recordings.GetRecords<RecordingMediaRecord>();
			bool result = device.FileManager.SavePList(this.RecordingsListFilePath, 
				recordingList);
			if (result) {
				recordings.AcceptChanges();
			}
			return result;
		}

		protected override bool OnClear(AsyncTask task, object userState) {
			string dataFolder = this.RecordingsFilePath;
			// Deletes only files typed as recordings and leaves others, then runs the save task
			// within this task so the list file is rewritten from the empty list and its result
			// becomes the clear result.
			if (device.FileManager.Exists(dataFolder)) {
				IDeviceFileInfo[] deviceFiles = device.FileManager.GetFiles(dataFolder);
				foreach (IDeviceFileInfo fileInfo in deviceFiles) {
					MediaType fileType = MediaTypeHelper.MediaTypeByFileName(fileInfo.Name);
					if(fileType == MediaType.Recording) {
						device.FileManager.Delete(fileInfo.Path);
					}
				}
			}//end if exists
			this.recordings.ListClear();
			return task.ExecuteTask(this.GetSaveTask(null, null, null));
		}
		#endregion
		#region IRecordingManager Members

		public AndroidDevice Device {
			get { return device; }
		}

		public IRecordingList Recordings {
			get { return recordings; }
		}
		#endregion
		#region IMobileResDevice Members
		public string[] SupportFileExtensions {
			get { return supportFileExtensions; }
		}
		public IEncodeParams EncodeParams {
			get {
				return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Recording, 
					MobilePlatformID.AnyPlatform);
			}
		}

		public MediaCapacitability Capacitabilities {
			get { return MediaCapacitability.Add | MediaCapacitability.Delete; }
		}
		#endregion

		#region IStatistics Members

		public IStatItem StatItem {
			get { return this.statItem; }
		}

		#endregion

		private string RecordingsListFilePath {
			get {
				// The list file sits under the transfer root, apart from the Sounds folder that
				// holds the audio files.
				return UnixPath.Combine(this.Device.SDCardRootTransfer, RecordingsListFileName);
			}
		}
		internal string RecordingsFilePath {
			get {
				return UnixPath.Combine(device.SDCardRoot, RecordingsFolder);
			}
		}

		#region IMobilePrepareSaveSync Members

		IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback, object userState)
		{
			return this.ClearAll(callback, userState);
		}

		IAsyncTask IMobilePrepareSaveSync.PrepareSave(PurposeOfPrepareSave purpose, 
			SyncCompletedHandler completed, object userState)
		{
			return this.PrepareSave(purpose, completed, userState);
		}

		IAsyncTask IMobilePrepareSaveSync.CheckSave(PurposeOfPrepareSave purpose, 
			SyncCompletedHandler completed, object userState)
		{
			return this.CheckSave(purpose, completed, userState);
		}

		#endregion
	}
}
