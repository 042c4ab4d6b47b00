using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The clock's alarms as the phone keeps them in com.apple.mobiletimer.plist (before iOS 12):
    /// the Alarms array, each alarm a dictionary with its alarmId, title, hour, minute,
    /// daySetting (the repeat days), allowsSnooze, sound, vibrate and enabled. Changes go to the
    /// loaded list; Commit writes the file.
    /// </summary>
    internal class AlarmClockDB : IAlarmClockDB
    {
        private const string AlarmsKey = "Alarms";
        private const string IdKey = "alarmId";
        private const string TitleKey = "title";
        private const string HourKey = "hour";
        private const string MinuteKey = "minute";
        private const string DaySettingKey = "daySetting";
        private const string SnoozeKey = "allowsSnooze";
        private const string SoundKey = "sound";
        private const string VibrateKey = "vibrate";
        private const string EnabledKey = "enabled";
        private const string ModifiedKey = "lastModified";

        private readonly string path;
        private NSDictionary root;
        private NSArray alarms;
        private bool changed;

        public AlarmClockDB(string path)
        {
            this.path = path;
        }

        public bool Exists
        {
            get { return !string.IsNullOrEmpty(this.path) && File.Exists(this.path); }
        }

        public string Path
        {
            get { return this.path; }
        }

        private NSArray Alarms
        {
            get
            {
                if (this.alarms == null)
                {
                    this.root = (this.Exists ? NSDictionary.FromFile(this.path) : null) ?? new NSDictionary();
                    this.alarms = this.root.TryGetArray(AlarmsKey, null);
                    if (this.alarms == null)
                    {
                        this.alarms = new NSArray();
                        this.root[AlarmsKey] = this.alarms;
                    }
                }
                return this.alarms;
            }
        }

        public int GetCount()
        {
            return this.Alarms.Count;
        }

        public long GetDBSize()
        {
            return this.Exists ? new FileInfo(this.path).Length : 0;
        }

        public ICollection<BaseAlarmClockRecord> GetItems()
        {
            List<BaseAlarmClockRecord> records = new List<BaseAlarmClockRecord>();
            foreach (object value in this.Alarms)
            {
                NSDictionary alarm = value as NSDictionary;
                if (alarm == null)
                {
                    continue;
                }
                BaseAlarmClockRecord record = new BaseAlarmClockRecord();
                record.id = records.Count + 1;
                record.uid = alarm.TryGetString(IdKey, null);
                record.label = alarm.TryGetString(TitleKey, null);
                record.hour = alarm.TryGetValue(HourKey, 0);
                record.minutes = alarm.TryGetValue(MinuteKey, 0);
                record.repeat = (AlarmRepeats)alarm.TryGetValue(DaySettingKey, 0);
                record.snooze = alarm.TryGetValue(SnoozeKey, true);
                record.ringTone = alarm.TryGetString(SoundKey, null);
                record.vibrate = alarm.TryGetValue(VibrateKey, true);
                record.enabled = alarm.TryGetValue(EnabledKey, true);
                records.Add(record);
            }
            return records;
        }

        private int IndexOf(string uid)
        {
            for (int i = 0; i < this.Alarms.Count; i++)
            {
                NSDictionary alarm = this.Alarms[i] as NSDictionary;
                if (alarm != null && !string.IsNullOrEmpty(uid) && alarm.TryGetString(IdKey, null) == uid)
                {
                    return i;
                }
            }
            return -1;
        }

        private static NSDictionary NewAlarm(IAlarmClock item)
        {
            NSDictionary alarm = new NSDictionary();
            alarm[IdKey] = item.UID;
            alarm[TitleKey] = item.Label ?? string.Empty;
            alarm[HourKey] = item.Hour;
            alarm[MinuteKey] = item.Minutes;
            alarm[DaySettingKey] = (int)item.Repeat;
            alarm[SnoozeKey] = item.Snooze;
            alarm[SoundKey] = item.RingTone ?? string.Empty;
            alarm[VibrateKey] = item.Vibrate;
            alarm[EnabledKey] = item.Enabled;
            alarm[ModifiedKey] = DateTime.Now;
            return alarm;
        }

        /// <summary>
        /// Adds, replaces or removes the alarm (found by its id); a new alarm without an id gets
        /// one. The number of alarms changed.
        /// </summary>
        public int UpdateItem(IAlarmClock item)
        {
            switch (item.ItemState)
            {
                case DataItemState.New:
                    if (string.IsNullOrEmpty(item.UID) || this.IndexOf(item.UID) >= 0)
                    {
                        item.UID = Guid.NewGuid().ToString().ToUpperInvariant();
                    }
                    this.Alarms.Add(NewAlarm(item));
                    break;
                case DataItemState.Modified:
                    {
                        int index = this.IndexOf(item.UID);
                        if (index < 0)
                        {
                            return 0;
                        }
                        this.Alarms[index] = NewAlarm(item);
                        break;
                    }
                case DataItemState.Deleted:
                    {
                        int index = this.IndexOf(item.UID);
                        if (index < 0)
                        {
                            return 0;
                        }
                        this.Alarms.RemoveAt(index);
                        break;
                    }
                default:
                    return 0;
            }
            this.changed = true;
            return 1;
        }

        public int ClearAll()
        {
            int count = this.Alarms.Count;
            this.Alarms.Clear();
            this.changed = true;
            return count;
        }

        public void Commit()
        {
            if (this.changed)
            {
                this.root.Save(this.path, NSPropertyListFormat.Binary);
                this.changed = false;
            }
        }
    }
}
