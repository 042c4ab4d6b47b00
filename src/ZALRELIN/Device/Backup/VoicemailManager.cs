/*
 * Owns the voicemail list of a backup device and answers the preparation steps a save needs, while
 * the list itself does the loading and saving. PrepareSave does nothing for Add and Overwrite,
 * loads the list for Update and Merge unless it is already loaded, and clears it for Delete and
 * Clear. Clearing runs as the work of an AsyncTask, and the remaining members report the supported
 * extensions, encoding parameters and capabilities.
 */
using System;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// 语音留言管理器。
	/// 提供对语音留言媒体资源进行管理，如获取录音列表，移除录音等功能。
	/// </summary>
	internal class VoicemailManager
		: IVoicemailManager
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

		private BackupDevice device;
        private VoicemailList voicemailList;
		
		public VoicemailManager(BackupDevice device)
		{
			this.device = device;
            this.voicemailList = new VoicemailList(this);
		}


		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
            return new AsyncTask(new AsyncTaskWorkCallback(ClearWork), null, completed, userState);
		}

        private bool ClearWork(AsyncTask task, object userState)
        {
			voicemailList.ListClear();
            // Marking the list Completed keeps a later Update or Merge from reloading the cleared
            // items; returning true reports success to the task.
            voicemailList.SyncState = SyncState.Completed;
            ((DataItemListInternal)voicemailList).IncVersion();
            return true;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Update:
                case PurposeOfPrepareSave.Merge:
                    // The reload is skipped when the list is already loaded or was just cleared.
                    if(voicemailList.SyncState == SyncState.Completed)
						return new DummyAsyncTask(true, completed, userState);
					return voicemailList.Load(completed, userState);
                case PurposeOfPrepareSave.Delete:
                case PurposeOfPrepareSave.Clear:
                    {
                        return this.ClearAll(completed, userState);
                    }
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public BackupDevice Device
		{
			get { return device; }
		}

		public IVoicemailList Voicemails
		{
			get { return this.voicemailList; }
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
				// Built again on each read from the device's screen size, for audio on all
				// platforms.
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
	}
}
