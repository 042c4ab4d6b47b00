/*
 * Coordinates the voicemail list with backup and restore, deciding per purpose whether to do
 * nothing, make sure the list is loaded, or wipe it. Clearing runs as a multi-step task. It
 * optionally loads the list, deletes each voicemail, saves the empty list, removes plain files
 * from the voicemail folder, and resets the in-memory list to an empty, ready state.
 */
namespace ZALRELIN.Device.Android
{
	using Serialization;
	using System;
	using System.IO;
	using ZALRELIN.Conversion;
	using ZALRELIN.Device;
    using ZALRELIN.Device.Backup;
	using ZALRELIN.Suite.iTunes.DeviceConnection;

	/// <summary>
	/// Voicemails
	/// </summary>
	internal class VoicemailManager : IVoicemailManager
	{
		internal const string VoicemailPlaylistName = "Voicemails";

		private AndroidDevice device;
		private VoicemailList voicemailList;

		public VoicemailManager(AndroidDevice device)
		{
			this.device = device;
			this.voicemailList = new VoicemailList(this);
		}

		/// <summary>
		/// Only the list is marked dirty. This makes the next PrepareSave or ClearAll load it
		/// again, because Ready and Completed are the only states that skip loading.
		/// </summary>
		internal void MarkDirty()
		{
			this.voicemailList.SyncState = SyncState.Dirty;
		}

		private static string[] supportFileExtensions = new string[] { "*", "mp3", "mp2", "aac", "ogg", "m4a", "flac", "wav", "m4r" };

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			return ClearAll(true, completed, userState);
		}

		public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
		{
			MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // A load step is added only when the list is neither Ready nor Completed, so a list
            // that is already loaded is cleared as it stands.
            if (needLoad && this.voicemailList.SyncState != SyncState.Ready && this.voicemailList.SyncState != SyncState.Completed)
            {
                task.Add(this.voicemailList.GetLoadTask(null, null));
            }
			task.Add(new AsyncTask(ClearWorker, null));
			task.Start();
			return task;
		}
		
		private bool ClearWorker(AsyncTask task, object userState)
		{
			foreach (var item in voicemailList)
			{
                item.Delete();
			}
			task.ExecuteTask(voicemailList.GetSaveTask(null, null, null));

            if (this.device.FileManager.Exists(VoicemailFilePath))
            {
                foreach (var file in device.FileManager.GetFiles(VoicemailFilePath))
                {
                    if (file.FileType == FileSystemType.File)
                    {
                        device.FileManager.Delete(file.Path);
                    }
                }
            }

			// After the sweep the list is forced empty and set to Ready, and its version is
			// incremented.
			this.voicemailList.ListClear();
			this.voicemailList.SyncState = SyncState.Ready;
            this.voicemailList.IncVersion();
            return true;
		}
		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			// Open and Overwrite need nothing. PrepareSave and Merge need the current list loaded.
			// FullyOverwrite and Clear wipe it. Any other value throws.
			switch (purpose)
			{
				case PurposeOfPrepareSave.Open:
				case PurposeOfPrepareSave.Overwrite:
					return new DummyAsyncTask(true, completed, userState);
				case PurposeOfPrepareSave.PrepareSave:
				case PurposeOfPrepareSave.Merge:
                    if (this.voicemailList.SyncState == SyncState.Ready || this.voicemailList.SyncState == SyncState.Completed)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return this.voicemailList.Load(completed, userState);
				case PurposeOfPrepareSave.FullyOverwrite:
				case PurposeOfPrepareSave.Clear:
					return this.ClearAll(true, completed, userState);
				default:
					throw new ArgumentOutOfRangeException("Purpose");
			}
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			// There is no check step; null is returned instead of a task.
			return null;
		}

		public AndroidDevice Device
		{
			get { return this.device; }
		}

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

		public string VoicemailFilePath
		{
            get
            {
                // The voicemail folder reuses the playlist name, giving <transfer
                // root>/Voicemails, next to the list file <transfer root>/Voicemails.list.
                return UnixPath.Combine(device.SDCardRootTransfer, VoicemailManager.VoicemailPlaylistName);
            }
		}

        public IVoicemailList Voicemails
		{
			get { return this.voicemailList; }
		}

		public MediaCapacitability Capacitabilities
		{
			get
			{
				return MediaCapacitability.FileList;
			}
		}
	}
}
