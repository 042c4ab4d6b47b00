/*
 * Wraps a stored reminder record as an editable reminder. Every IReminder property reads and
 * writes the record directly, so the record always holds the current values. One constructor wraps
 * a loaded record. The other builds a new reminder from a title and due time and stamps its added
 * and modified times with the current local time. Assign copies every reminder field from another
 * IReminder except Id, which stays as RemindersList assigned it.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    class Reminder : DeviceObject<ReminderRecord>, IReminder
    {
        private ReminderManager owner;
        /// <summary>
        /// Used when loading: the record is passed to the base constructor as it came from the
        /// file, and no timestamps are touched.
        /// </summary>
        public Reminder(ReminderManager owner, ReminderRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Used by RemindersList.Add, which then sets the Id. Both times take the same DateTime.Now
        /// value, which is local time and not UTC.
        /// </summary>
        public Reminder(ReminderManager owner, string title, DateTime dueTime)
        {
            this.owner = owner;
            Title = title;
            DueTime = dueTime;
            AddedTime = ModifiedTime = DateTime.Now;
        }

        #region IReminder members
        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public string Description
        {
            get { return Record.Description; }
            set { Record.Description = value; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }

        public DateTime DueTime
        {
            get { return Record.DueTime; }
            set { Record.DueTime = value; }
        }

        public DateTime CompletionTime
        {
            get { return Record.CompletionTime; }
            set { Record.CompletionTime = value; }
        }

        public ReminderRepeatType Repeat
        {
            get { return Record.Repeat; }
            set { Record.Repeat = value; }
        }

        public int RepeatInterval
        {
            get { return Record.RepeatInterval; }
            set { Record.RepeatInterval = value; }
        }

        public int RepeatCount
        {
            get { return Record.RepeatCount; }
            set { Record.RepeatCount = value; }
        }

        public ReminderRepeatWeekOfMonth RepeatWeekOfMonth
        {
            get { return Record.RepeatWeekOfMonth; }
            set { Record.RepeatWeekOfMonth = value; }
        }

        public DayOfWeek RepeatWeekDay
        {
            get { return Record.RepeatWeekDay; }
            set { Record.RepeatWeekDay = value; }
        }

        public ReminderPriorityLevel Priority
        {
            get { return Record.Priority; }
            set { Record.Priority = value; }
        }

        public string List
        {
            get { return Record.List; }
            set { Record.List = value; }
        }

        public string LocationTitle
        {
            get { return Record.locationTitle; }
            set { Record.locationTitle = value; }
        }

        public string Location
        {
            get { return Record.Location; }
            set { Record.Location = value; }
        }

        /// <summary>
        /// The array is stored by reference, so later changes to the caller's array are visible
        /// through this reminder.
        /// </summary>
        public int[] RepeatDays
        {
            get
            {
                return Record.RepeatDays;
            }
            set
            {
                Record.RepeatDays = value;
            }
        }

        public DateTime EndRepeatTime
        {
            get
            {
                return Record.EndRepeatTime;
            }
            set
            {
                Record.EndRepeatTime = value;
            }
        }
        #endregion

        #region Mobile member
        /// <summary>
        /// Copies all fields except Id. Times are copied unchanged, unlike Playlist.Assign, which
        /// converts them to UTC. RepeatDays takes the source's array reference rather than a copy.
        /// </summary>
        public override void Assign(object src)
        {
            base.Assign(src);
            IReminder reminder = src as IReminder;
            if (reminder != null)
            {
                Title = reminder.Title;
                Description = reminder.Description;

                AddedTime = reminder.AddedTime;
                ModifiedTime = reminder.ModifiedTime;
                CompletionTime = reminder.CompletionTime;
                DueTime = reminder.DueTime; 
                Priority = reminder.Priority;
                List = reminder.List;
                Location = reminder.Location;
                LocationTitle = reminder.LocationTitle;
                Repeat = reminder.Repeat;
                RepeatCount = reminder.RepeatCount;
                RepeatInterval = reminder.RepeatInterval;
                RepeatWeekOfMonth = reminder.RepeatWeekOfMonth;
                RepeatWeekDay = reminder.RepeatWeekDay;
                RepeatDays = reminder.RepeatDays;
                EndRepeatTime = reminder.EndRepeatTime;
            }
        }
        #endregion
    }
}
