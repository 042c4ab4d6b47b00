/*
 * Keeps one SoundSettingNode record that mirrors the device's sound settings and exposes its
 * fields as read/write properties. Load sends a soundsetting get request, and OnLoad replaces the
 * record from the reply. Save starts a delayed query task whose packet GetSettingQuery builds from
 * the record after refreshing the ringtone paths, and OnSave takes the reply. syncState follows
 * each request, and syncVersion grows by one after each successful load or save. Settings the
 * record has no field for return empty text or true and ignore writes.
 */
using System;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    class SoundSettingManager : IMobileResManager, ISoundSetting, IMobileReadSync, IMobileWriteSync
    {
        private AndroidDevice device;
        protected SyncState syncState;
        protected int syncVersion;
        /// <summary>
        /// Starts as an empty node so the properties work before any load; it is only replaced by a
        /// non-null record from a reply.
        /// </summary>
        SoundSettingNode Record = new SoundSettingNode();

        internal SoundSettingManager(AndroidDevice device)
        {
            this.device = device;
        }

        public void MarkDirty()
        {
            syncState = SyncState.Dirty;
        }
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The state is set before sending, and OnLoad later moves it to Sucessed or Failed.
            syncState = SyncState.Synchronizing;
            return device.Session.SendIQPacket(new IQPacket(IQPacketType.get, new IQQuery("soundsetting")),
                new IQResponseEventHandler(OnLoad), callback, userState);
        }

        void OnLoad(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                SoundSettingResponse response = e.GetResponse<SoundSettingResponse>();
                // A reply without a record keeps the current one but still counts as a successful
                // sync and bumps the version.
                if (response.soundsetting != null)
                {
                    Record = response.soundsetting;
                }
                syncVersion++;
                syncState = SyncState.Sucessed;
            }
            else
            {
                syncState = SyncState.Failed;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Saving;

            IQQueryTask task = GetSaveTask(callback, userState);

            if (task != null)
                task.Start(device.Session);

            return task;
        }

        /// <summary>
        /// GetSettingQuery is passed as a handler rather than as a built packet, so the record and
        /// ringtone paths are read when the handler is called, not when the task is created.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncCompletedHandler callback, object userState)
        {
            return new IQDelayQueryTask(
                new GetIQQueryHandler(GetSettingQuery), new IQResponseEventHandler(OnSave), callback, userState);
        }

        /// <summary>
        /// Blocks until the ringtone manager finishes a sync load, then folds the ringtone list
        /// into the record before building a set packet with the update action. Each path has
        /// /storage/emulated/0 replaced by /sdcard, so /storage/emulated/0/Ringtones/a.ogg becomes
        /// /sdcard/Ringtones/a.ogg, and later ringtones overwrite earlier ones.
        /// </summary>
        private IQPacket GetSettingQuery(IDataItem dataItem)
        {
            var ret = IMobileReadSyncHelper.Load(this.device.RingtoneManager, SyncLoadKind.Sync);
            ret.WaitDone();
            foreach (Ringtone item in device.RingtoneManager.Ringtones)
            {
                var path = item.Path.Replace("/storage/emulated/0", "/sdcard");
                // Default marks the call ringtone and SMS the message ringtone. The else binds
                // only to the SMS test, so a Default item that is not SMS can still reach the
                // source-id branch.
                if ((item.Type & RingtoneType.Default) == RingtoneType.Default)
                {
                    Record.callringtone = path;
                }
                if ((item.Type & RingtoneType.SMS) == RingtoneType.SMS)
                {
                    Record.smsringtone = path;
                }
                else if (!string.IsNullOrEmpty(item.SrcUID))
                {
                    // An item with a source id replaces whichever current path contains that id,
                    // checking the call ringtone first, so at most one of the two is changed per
                    // item.
                    if (!string.IsNullOrEmpty(Record.callringtone) && Record.callringtone.Contains(item.SrcUID))
                    {
                        Record.callringtone = path;
                    }
                    else if (!string.IsNullOrEmpty(Record.smsringtone) && Record.smsringtone.Contains(item.SrcUID))
                    {
                        Record.smsringtone = path;
                    }
                }
            }

            return new IQPacket(IQPacketType.set, new SoundSettingQuery(MediaAction.update, Record));
        }

        private void OnSave(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                SoundSettingResponse response = e.GetResponse<SoundSettingResponse>();
                if (response.soundsetting != null)
                {
                    Record = response.soundsetting;
                }
                syncVersion++;
                syncState = SyncState.Sucessed;
            }
            else
            {
                syncState = SyncState.Failed;
            }
        }
        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.All;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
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
                return MobileSyncSupports.All;
            }
        }

        public int RingerVolume
        {
            get
            {
                return Record.ringervol;
            }
            set
            {
               Record.ringervol = value;
            }
        }

        public int MediaVolume
        {
            get
            {
                return Record.mediavol;
            }
            set
            {
                Record.mediavol = value;
            }
        }

        public string CallRingtone
        {
            get
            {
                return Record.callringtone;
            }
            set
            {
                Record.callringtone = value;
            }
        }

        public string SmsRingtone
        {
            get
            {
                return Record.smsringtone;
            }
            set
            {
                Record.smsringtone = value;
            }
        }

        public string AlarmRingtone
        {
            get
            {
                return Record.alarmringtone;
            }
            set
            {
                Record.alarmringtone = value;
            }
        }

        public bool SilentVibrate
        {
            get
            {
                return Record.slientvibrate;
            }
            set
            {
                Record.slientvibrate = value;
            }
        }

        public bool RingVibrate
        {
            get
            {
                return Record.ringvibrate;
            }
            set
            {
                Record.ringvibrate = value;
            }
        }

        /// <summary>
        /// These settings have no field in the record, so their getters return empty text and their
        /// setters drop the value.
        /// </summary>
        public string NewmailRingtone
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public string VoicemailRingtone
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public string SentMailRingtone
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public string CalendarAlartRingtone
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public string ReminderAlertRingtone
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public string SentTweetRingtone
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public string FacebookPostRingtone
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public string AirDropRingtone
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        /// <summary>
        /// Always reports true and ignores writes.
        /// </summary>
        public bool LockSound
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public bool KeyboardSound
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
    }
}
