/*
 * Wraps one CalllogRecord as a call-log entry. The record keeps the time in UTC and the duration
 * in seconds, and the getters convert these to local time and to a TimeSpan. Items are built
 * either from a loaded record or from values the caller supplies, and several interface setters
 * discard what they are given.
 */
using System;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ZALRELIN.Device.WinPhone
{
    class CallItem : DeviceObject<CalllogRecord>, ICallItem
    {
        private CalllogManager owner;

        public CallItem(CalllogManager owner, CalllogRecord callLog)
        {
            this.owner = owner;
            this.Record = callLog;
        }

        public CallItem(CalllogManager owner, string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            this.owner = owner;
            Record.Number = number;
            // The time is stored as UTC; the Time getter converts it back with UtcToLocal.
            Record.Time = DateTimeUtility.LocalToUtc(time);
            // Fractional seconds are kept: a duration of 1 min 30.5 s is stored as 90.5 and read
            // back through TimeSpan.FromSeconds.
            Record.Duration = duration.TotalSeconds;
            Record.CallType = calltype;
            // Calls created through this constructor start out marked as read.
            Record.Read = true;
        }

        #region common
        public string Number
        {
            get { return Record.Number; }
        }

        public DateTime Time
        {
            get { return DateTimeUtility.UtcToLocal(Record.Time); }
        }

        public TimeSpan Duration
        {
            get { return TimeSpan.FromSeconds(Record.Duration); }
        }

        public CallType CallType
        {
            get { return Record.CallType; }
        }

        public ExtCallType ExtCallType
        {
            get { return ExtCallType.Normal; }
            set { ; }
        }

        public int ContactId
        {
            get { return Record.ContactId; }
        }

        public string ContactName
        {
            get { return Record.ContactName; }
        }

        public string Location
        {
            get { return Record.Location; }
            // The setter discards the value, so Location always reads whatever the record holds.
            set { ; }
        }

        public string ServiceProvider
        {
            get { return string.Empty; }
            set { ; }
        }

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public string UID
        {
            get { return Record.UID; }
            set { Record.UID = value; }
        }

        public bool Read
        {
            get { return Record.Read; }
            set { Record.Read = value; }
        }
        #endregion
    }
}
