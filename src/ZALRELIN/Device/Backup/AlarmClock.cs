/*
 * Wraps an AlarmClockRecord so that each alarm property reads and writes straight through to the
 * record held by the DeviceObject base. One constructor adopts a record already loaded from the
 * device list. The other fills a fresh Record from the values AlarmClockList.Add passes, and the
 * list then assigns the Id. Assign first lets the base class do its own copy, then copies another
 * IAlarmClock's settings into this record.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class AlarmClock : DeviceObject<AlarmClockRecord>, IAlarmClock
    {
        /// <summary>
        /// Manager that created this alarm; the constructors store it but no member here reads it.
        /// </summary>
        private AlarmClockManager owner;

        public AlarmClock(AlarmClockManager owner, AlarmClockRecord record)
            : base(record)
        {
            this.owner = owner;
        }


        /// <summary>
        /// Used for new alarms. RingTone, Enabled, Id and UID keep whatever values the base Record
        /// starts with until they are set.
        /// </summary>
        public AlarmClock(AlarmClockManager owner, string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate)
        {
            this.owner = owner;
            this.Record.Label = label;
            this.Record.Hour = hour;
            this.Record.Minute = minutes;
            this.Record.Repeat = repeats;
            this.Record.Snooze = snooze;
            this.Record.Vibrate = vibrate;
        }

        /// <summary>
        /// Alarm fields are copied only when source implements IAlarmClock; any other object gets
        /// the base copy alone. Id is not among the copied fields, so this alarm keeps the id its
        /// list gave it.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IAlarmClock item = source as IAlarmClock;
            if (item != null)
            {
                this.Label = item.Label;
                this.Vibrate = item.Vibrate;
                this.RingTone = item.RingTone;
                this.Repeat = item.Repeat;
                this.Hour = item.Hour;
                this.Minutes = item.Minutes;
                this.Snooze = item.Snooze;
                this.Enabled = item.Enabled;
                this.UID = item.UID;
            }
        }

        public string Label
        {
            get
            {
                return Record.Label;
            }
            set
            {
                Record.Label = value;
            }
        }

        public string RingTone
        {
            get
            {
                return Record.RingTone;
            }
            set
            {
                Record.RingTone = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return Record.Enabled;
            }
            set
            {
                Record.Enabled = value;
            }
        }

        public int Hour
        {
            get
            {
                return Record.Hour;
            }
            set
            {
                Record.Hour = value;
            }
        }

        public int Minutes
        {
            get
            {
                return Record.Minute;
            }
            set
            {
                Record.Minute = value;
            }
        }

        public AlarmRepeats Repeat
        {
            get
            {
                return Record.Repeat;
            }
            set
            {
                Record.Repeat = value;
            }
        }

        public bool Vibrate
        {
            get
            {
                return Record.Vibrate;
            }
            set
            {
                Record.Vibrate = value;
            }
        }

        public bool Snooze
        {
            get
            {
                return Record.Snooze;
            }
            set
            {
                Record.Snooze = value;
            }
        }

        /// <summary>
        /// Numeric key that AlarmClockList.Find matches on and that the list assigns from its
        /// running maximum; UID is a separate string identifier that Assign copies.
        /// </summary>
        public int Id
        {
            get
            {
                return Record.Id;
            }
            set
            {
                Record.Id = value;
            }
        }

        public string UID
        {
            get
            {
                return Record.UID;
            }
            set
            {
                Record.UID = value;
            }
        }
    }
}
