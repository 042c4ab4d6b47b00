using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The clock's alarms, read from and written to the device's com.apple.mobiletimer.plist
    /// through AlarmClockDB; changes reach the device by a restore of the file.
    /// </summary>
    internal class IOSAlarmManager : IOSWritableContentManager, IAlarmClockManager, IMobileResDBSize
    {
        private const string AlarmsPath = "Library/Preferences/com.apple.mobiletimer.plist";
        private readonly AlarmList alarms;
        private long dbSize;

        public IOSAlarmManager(IOSDevice device)
            : base(device)
        {
            this.alarms = new AlarmList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.AlarmClock; }
        }

        public IAlarmClockList Alarms
        {
            get { return this.alarms; }
        }

        public long DBSize
        {
            get { return this.dbSize; }
        }

        protected override bool OnLoad(AsyncTask task)
        {
            List<Alarm> items = new List<Alarm>();
            AlarmClockDB db = new AlarmClockDB(this.GetDBFile("HomeDomain", AlarmsPath));
            if (db.Exists)
            {
                foreach (BaseAlarmClockRecord record in db.GetItems())
                {
                    items.Add(new Alarm(this, record));
                }
            }
            this.dbSize = db.GetDBSize();
            this.alarms.Reload(items);
            this.statItem.Set(items.Count, this.dbSize);
            return true;
        }

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            Alarm[] changes = DeletedFirst(this.alarms.GetChanges());
            if (changes.Length == 0)
            {
                return true;
            }
            // A device whose clock has no settings yet gets the file made.
            AlarmClockDB db = new AlarmClockDB(this.GetNewFile("HomeDomain", AlarmsPath));
            foreach (Alarm item in changes)
            {
                db.UpdateItem(item);
            }
            db.Commit();
            files.Add(new KeyValuePair<string, string>("HomeDomain", AlarmsPath));
            return true;
        }

        protected override void OnClear()
        {
            this.alarms.Clear();
        }

        /// <summary>
        /// The alarms' places follow the written file: it is read again.
        /// </summary>
        protected override void OnAccepted()
        {
            this.OnLoad(null);
        }

        internal class Alarm : DataItem<BaseAlarmClockRecord>, IAlarmClock, IMobileItemSync
        {
            private readonly IOSAlarmManager owner;

            public Alarm(IOSAlarmManager owner)
            {
                this.owner = owner;
            }

            public Alarm(IOSAlarmManager owner, BaseAlarmClockRecord record)
                : base(record)
            {
                this.owner = owner;
            }

            public int Id { get { return this.Record.id; } }
            public string Label { get { return this.Record.label; } }
            public bool Vibrate { get { return this.Record.vibrate; } }
            public string RingTone { get { return this.Record.ringTone; } }
            public AlarmRepeats Repeat { get { return this.Record.repeat; } }
            public int Hour { get { return this.Record.hour; } }
            public int Minutes { get { return this.Record.minutes; } }
            public bool Snooze { get { return this.Record.snooze; } }
            public bool Enabled { get { return this.Record.enabled; } }
            public string UID { get { return this.Record.uid; } set { this.Record.uid = value; } }

            /// <summary>
            /// The alarm goes to the device with the other changes of the list.
            /// </summary>
            public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
            {
                return this.owner.SaveItem(this, completed, userState);
            }

            /// <summary>
            /// Takes the settings of an alarm of any device; the alarm keeps its id.
            /// </summary>
            public override void Assign(object source)
            {
                IAlarmClock item = source as IAlarmClock;
                if (item == null || object.ReferenceEquals(item, this))
                {
                    return;
                }
                this.Record.label = item.Label;
                this.Record.vibrate = item.Vibrate;
                this.Record.ringTone = item.RingTone;
                this.Record.repeat = item.Repeat;
                this.Record.hour = item.Hour;
                this.Record.minutes = item.Minutes;
                this.Record.snooze = item.Snooze;
                this.Record.enabled = item.Enabled;
                this.Record.uid = item.UID;
                this.OnItemChanged(DataItemAction.Modify);
            }

            public override string ToString()
            {
                return string.Format("{0:00}:{1:00} {2}", this.Hour, this.Minutes, this.Label);
            }
        }

        internal class AlarmList : IOSItemList<Alarm, IAlarmClock>, IAlarmClockList
        {
            private readonly IOSAlarmManager owner;

            public AlarmList(IOSAlarmManager owner)
                : base(owner)
            {
                this.owner = owner;
            }

            public IAlarmClock Add(string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate)
            {
                Alarm item = new Alarm(this.owner);
                item.Record.label = label;
                item.Record.hour = hour;
                item.Record.minutes = minutes;
                item.Record.repeat = repeats;
                item.Record.snooze = snooze;
                item.Record.vibrate = vibrate;
                item.Record.enabled = true;
                this.Add(item);
                return item;
            }

            IAlarmClock IAlarmClockList.Find(int id)
            {
                return this.Find(id);
            }
        }
    }
}
