/*
 * Holds a device's ringtone, vibration and sound choices in one SoundSettingRecord and moves it to
 * and from the plist file SoundsSetting.list through the device's file manager. The properties
 * read and write the record's fields. Assign copies them from another ISoundSetting, and
 * Load(record) copies them from a record read from the file. Load and Save run as AsyncTasks whose
 * workers do the file work. GetLoadTask and GetSaveTask return those tasks unstarted, so a caller
 * can start them itself. SyncState becomes Synced after a load and Obsolete after MarkDirted.
 */
using System;

using ZALRELIN.Device.Base;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Backup.Utility;

namespace ZALRELIN.Device.Backup
{
	internal class SoundSettingManager : ISoundSetting
	{
		private const string SoundSettingFileName = "SoundsSetting.list";
		private BackupDevice device;
		private SoundSettingRecord record;
		private SyncState syncState;
		private int syncVersion;

		public SoundSettingManager(BackupDevice device)
		{
			this.device = device;
			// The record is created here and is not reassigned anywhere in this class, so the
			// property getters normally read it rather than their fallback values.
			record = new SoundSettingRecord();
		}

		public void MarkDirted()
		{
			// Only the state changes here; nothing is written until Save runs.
			syncState = SyncState.Obsolete;
		}

		/// <summary>
		/// Copies the fourteen record-backed settings through the setters. RingerVolume and
		/// MediaVolume are not copied, and the sync state is left as it is.
		/// </summary>
		public virtual void Assign(object source)
		{
			ISoundSetting setting = source as ISoundSetting;
			if (setting != null)
			{
				CallRingtone = setting.CallRingtone;
				SmsRingtone = setting.SmsRingtone;
				NewmailRingtone = setting.NewmailRingtone;
				VoicemailRingtone = setting.VoicemailRingtone;
				SentMailRingtone = setting.SentMailRingtone;
				SentTweetRingtone = setting.SentTweetRingtone;
				CalendarAlartRingtone = setting.CalendarAlartRingtone;
				ReminderAlertRingtone = setting.ReminderAlertRingtone;
				FacebookPostRingtone = setting.FacebookPostRingtone;
				AirDropRingtone = setting.AirDropRingtone;
				SilentVibrate = setting.SilentVibrate;
				RingVibrate = setting.RingVibrate;
				LockSound = setting.LockSound;
				KeyboardSound = setting.KeyboardSound;
			}
		}

		/// <summary>
		/// Fields are copied into the existing record instead of replacing it, so a reference
		/// obtained from GetRecord sees the new values. A null newRecord changes no field but still
		/// marks the state Synced.
		/// </summary>
		public void Load(SoundSettingRecord newRecord)
		{
			if(newRecord != null)
			{
				record.CallRingtone = newRecord.CallRingtone;
				record.SmsRingtone = newRecord.SmsRingtone;
				record.NewmailRingtone = newRecord.NewmailRingtone;
				record.VoicemailRingtone = newRecord.VoicemailRingtone;
				record.SentMailRingtone = newRecord.SentMailRingtone;
				record.SentTweetRingtone = newRecord.SentTweetRingtone;
				record.CalendarAlartRingtone = newRecord.CalendarAlartRingtone;
				record.ReminderAlertRingtone = newRecord.ReminderAlertRingtone;
				record.FacebookPostRingtone = newRecord.FacebookPostRingtone;
				record.AirDropRingtone = newRecord.AirDropRingtone;
				record.SilentVibrate = newRecord.SilentVibrate;
				record.RingVibrate = newRecord.RingVibrate;
				record.LockSound = newRecord.LockSound;
				record.KeyboardSound = newRecord.KeyboardSound;
			}
			syncState = SyncState.Synced;
		}

		public SoundSettingRecord GetRecord()
		{
			return record;
		}

		#region IMobileSync
		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			// Started with ExpectTaskState.Started, whereas Save calls the plain Start.
			return GetLoadTask(completed, userState).Start(ExpectTaskState.Started);
		}
		
		internal AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
		{
			return AsyncTask.NewTask(string.Empty, LoadWorker, completed, userState);
		}
		
		private bool LoadWorker(AsyncTask task)
		{
			// When LoadPList returns null, nothing is copied and the state stays as it was, yet
			// the worker still returns true.
			SoundSettingContent content = device.FileManager.LoadPList<SoundSettingContent>(SoundSettingFileName);
			if (content != null)
			{
				Load(content.SoundSetting);
			}
			return true;
		}
		
		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			AsyncTask task = GetSaveTask(completed, userState);
			task.Start();
			return task;
		}
		
		internal AsyncTask GetSaveTask(SyncCompletedHandler completed, object userState)
		{
			return AsyncTask.NewTask(string.Empty, SaveWorker, completed, userState);
		}

		private bool SaveWorker(AsyncTask task)
		{
			SoundSettingContent content = new SoundSettingContent();
			// The live record is placed in the content by reference, so the file gets the values
			// held at the moment of writing. Saving leaves SyncState unchanged.
			content.SoundSetting = record;
			return device.FileManager.SavePList(SoundSettingFileName, content);
		}
		
		#endregion
		
		public BackupDevice Device
		{
			get
			{
				return device;
			}
		}
		
		public SyncState SyncState
		{
			get
			{
				return syncState;
			}
			set
			{
				// The public setter lets callers set the state directly, alongside Load and
				// MarkDirted.
				syncState = value;
			}
		}

		public int SyncVersion
		{
			get
			{
				return syncVersion;
			}
		}

		public MobileSyncSupports SyncSupports
		{
			get
			{
				return MobileSyncSupports.Read | MobileSyncSupports.Write;
			}
		}
		
		public MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return MobileSyncMethods.MobileDevice;
			}
		}

		public string NewmailRingtone
		{
			get
			{
				// Each string setting reads as an empty string when no record exists, and its
				// setter then drops the value.
				if (record != null)
				{
					return record.NewmailRingtone;
				}
				return string.Empty;
			}
			set
			{
				if (record != null)
				{
					record.NewmailRingtone = value;
				}
			}
		}

		public string CallRingtone
		{
			get
			{
				if (record != null)
				{
					return record.CallRingtone;
				}
				return string.Empty;
			}
			set
			{
				if (record != null)
				{
					record.CallRingtone = value;
				}
			}
		}

		public string SmsRingtone
		{
			get
			{
				if (record != null)
				{
					return record.SmsRingtone;
				}
				return string.Empty;
			}
			set
			{
				if (record != null)
				{
					record.SmsRingtone = value;
				}
			}
		}

		public string VoicemailRingtone
		{
			get
			{
				if (record != null)
				{
					return record.VoicemailRingtone;
				}
				return string.Empty;
			}
			set
			{
				if (record != null)
				{
					record.VoicemailRingtone = value;
				}
			}
		}

		public string SentMailRingtone
		{
			get
			{
				if (record != null)
				{
					return record.SentMailRingtone;
				}
				return string.Empty;
			}
			set
			{
				if (record != null)
				{
					record.SentMailRingtone = value;
				}
			}
		}
   		public string CalendarAlartRingtone
		{
			get
			{
				if (record != null)
				{
					return record.CalendarAlartRingtone;
				}
				return string.Empty;
			}
			set
			{
				if (record != null)
				{
					record.CalendarAlartRingtone = value;
				}
			}
		}
			public string ReminderAlertRingtone
		{
			get
			{
				if (record != null)
				{
					return record.ReminderAlertRingtone;
				}
				return string.Empty;
			}
			set
			{
				if (record != null)
				{
					record.ReminderAlertRingtone = value;
				}
			}
		}
		public string SentTweetRingtone
		{
			get
			{
				if (record != null)
				{
					return record.SentTweetRingtone;
				}
				return string.Empty;
			}
			set
			{
				if (record != null)
				{
					record.SentTweetRingtone = value;
				}
			}
		}	

		public string FacebookPostRingtone
		{
			get
			{
				if (record != null)
				{
					return record.FacebookPostRingtone;
				}
				return string.Empty;
			}
			set
			{
				if (record != null)
				{
					record.FacebookPostRingtone = value;
				}
			}
		}	

		public string AirDropRingtone
		{
			get
			{
				if (record != null)
				{
					return record.AirDropRingtone;
				}
				return string.Empty;
			}
			set
			{
				if (record != null)
				{
					record.AirDropRingtone = value;
				}
			}
		}

		/// <summary>
		/// RingerVolume and MediaVolume are plain auto-properties kept outside the record, so they
		/// are never loaded, saved or copied by Assign and start at 0.
		/// </summary>
		public int RingerVolume
		{get;set;}

		public int MediaVolume
		{get;set;}


		public bool SilentVibrate
		{
			get
			{
				if (record != null)
				{
					return record.SilentVibrate;
				}
				// Each bool setting reads as true when no record exists, so vibration and sounds
				// show as on. Its setter then drops the value.
				return true;
			}
			set
			{
				if (record != null)
				{
					record.SilentVibrate = value;
				}
			}
		}

        public bool RingVibrate
		{
			get
			{
				if (record != null)
				{
					return record.RingVibrate;
				}
				return true;
			}
			set
			{
				if (record != null)
				{
					record.RingVibrate = value;
				}
			}
		}
	
        public bool LockSound
		{
			get
			{
				if (record != null)
				{
					return record.LockSound;
				}
				return true;
			}
			set
			{
				if (record != null)
				{
					record.LockSound = value;
				}
			}
		}
	
        public bool KeyboardSound
		{
			get
			{
				if (record != null)
				{
					return record.KeyboardSound;
				}
				return true;
			}
			set
			{
				if (record != null)
				{
					record.KeyboardSound = value;
				}
			}
		}
	}
}
