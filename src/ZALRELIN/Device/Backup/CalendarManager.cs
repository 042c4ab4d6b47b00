/*
 * Keeps a device's calendars and calendar events in two property-list files and exposes them
 * through the calendar interfaces. CalendarManager owns one CalendarList and one
 * CalendarEventList. It loads or saves both as a single combined task, and PrepareSave consults
 * its overall sync state to decide between loading, clearing or doing nothing. Each list turns
 * file records into Calendar or CalendarEvent wrappers on load, hands out increasing ids for new
 * items and writes records back on save. A CalendarEvent keeps its duration, reminders and
 * attendees in its own fields and copies them into its record whenever the record is read.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
    class CalendarManager : ICalendarManager
    {
        /// <summary>
        /// Device whose FileManager both lists use to read and write their files; exposed through
        /// Device.
        /// </summary>
        private BackupDevice device;
        /// <summary>
        /// Overall state: Load sets Loading, then OnLoaded sets Synced or Error, and ClearAll sets
        /// Synced. Until one of these runs it holds the enum's default.
        /// </summary>
        private SyncState syncState;
        private CalendarList calendarList;
        private CalendarEventList calendarEventList;

        public CalendarManager(BackupDevice device)
        {
            this.device = device;
            // Both lists get this manager so they can reach Device.FileManager and pass the
            // manager on to the items they create.
            this.calendarList = new CalendarList(this);
            this.calendarEventList = new CalendarEventList(this);
        }

        /// <summary>
        /// Loads both lists as one task and returns it already started; completed fires once for
        /// the combined result, not once per list.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Set before the task starts so anything reading SyncState during the load sees
            // Loading rather than an earlier Synced.
            syncState = SyncState.Loading;

            // OnLoaded is given as the task's own handler so the manager records the outcome. The
            // lists' load tasks below get null callbacks and report only through this task.
            MultiAsyncTask task = new MultiAsyncTask(OnLoaded, completed, null, userState);

            task.Add(calendarList.GetLoadTask(null, null));
            task.Add(calendarEventList.GetLoadTask(null, null));

            task.Start();

            return task;
        }

        /// <summary>
        /// Maps the combined load result onto the manager's state. Only SyncResult.Success gives
        /// Synced; any other result gives Error, which makes a later Load, Merge or Restore
        /// preparation load again.
        /// </summary>
        private void OnLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                syncState = SyncState.Synced;
            }
            else
            {
                syncState = SyncState.Error;
            }
        }

        #region ICalendarManager 成员

        public BackupDevice Device
        {
            get { return device; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            // Sum of both lists' versions, so a change to either one moves the total; for example,
            // list versions 3 and 5 give 8.
            get { return ((DataItemListInternal)calendarList).SyncVersion + ((DataItemListInternal)calendarEventList).SyncVersion; }
        }


        public MobileSyncSupports SyncSupports
        {
            // Declares full loading and writing; SupportSyncMethods below offers only the normal
            // sync method.
            get { return MobileSyncSupports.LoadAll | MobileSyncSupports.Write; }
        }

        /// <summary>
        /// Empties both lists synchronously before returning, then hands back a task created
        /// already successful, so callers can treat clearing like the other asynchronous
        /// operations.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            calendarList.ListClear();
            // Marking each list Synced and raising its version makes the empty lists count as
            // current data, and SyncVersion changes as a result.
            calendarList.SyncState = SyncState.Synced;
            calendarList.IncVersion();

            calendarEventList.ListClear();
            calendarEventList.SyncState = SyncState.Synced;
            calendarEventList.IncVersion();

            // With the manager Synced, a later PrepareSave for Load, Merge or Restore skips
            // loading and keeps the cleared lists instead of refilling them from the files.
            syncState = SyncState.Synced;

            return new DummyAsyncTask(true, callback, userState);
        }


        /// <summary>
        /// Readies the data for the given purpose. Save and Overwrite need nothing, Load, Merge and
        /// Restore need the files loaded, and Reset, Clear and Backup start from empty lists. Any
        /// other value throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Save:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Load:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.Restore:
                    {
                        // Already loaded: report success at once. Any other state, Loading and
                        // Error included, starts a fresh Load.
                        if (this.SyncState == SyncState.Synced)
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }
                        else
                        {
                            return Load(completed, userState);
                        }
                    }
                case PurposeOfPrepareSave.Reset:
                case PurposeOfPrepareSave.Clear:
                case PurposeOfPrepareSave.Backup:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Returns null for every purpose; no check task is created.
            return null;
        }

        #endregion


        #region IMobileCalendar 成员

        public ICalendarList Calendars
        {
            get { return calendarList; }
        }

        public ICalendarEventList Events
        {
            get { return calendarEventList; }
        }


        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Normal; }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            // Saves both lists as one started task. Unlike Load, it passes no handler of its own,
            // so the manager's SyncState is left as it was.
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);

            // Each list's Save supplies its own task with null callbacks; only the combined task
            // reports to completed.
            task.Add(calendarList.Save(null, null));
            task.Add(calendarEventList.Save(null, null));
            task.Start();

            return task;
        }

        public IStatItem StatItem
        {
            // Statistics come from the event list alone; calendars do not contribute to them.
            get { return calendarEventList.StatItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            return calendarEventList.LoadStat(completed, userState);
        }

        #endregion
    }

    /// <summary>
    /// Wrapper over a CalendarRecord whose properties read and write the record directly; Title
    /// maps to the record's Name.
    /// </summary>
    class Calendar : DeviceObject<CalendarRecord>, ICalendar
    {
        private CalendarManager owner;

        public Calendar(CalendarManager owner, CalendarRecord record)
        {
            this.owner = owner;
            this.Record = record;
        }
        /// <summary>
        /// Used by CalendarList.Add for a new calendar; no record is assigned here.
        /// </summary>
        public Calendar(CalendarManager owner)
        {
            this.owner = owner;
        }

        #region ICalendar 成员
        /// <summary>
        /// Runs the base copy first. When src is an ICalendar it then also copies Id, Title and
        /// both account fields; for any other object only the base copy applies. Because Id is
        /// copied, the target takes the source's id and loses any id given by Add.
        /// </summary>
        public override void Assign(object src)
        {
            base.Assign(src);
            ICalendar cal = src as ICalendar;

            if (cal != null)
            {
                this.Id = cal.Id;
                this.Title = cal.Title;
                this.AccountName = cal.AccountName;
                this.AccountType = cal.AccountType;
            }
        }

        public string AccountName
        {
            get { return this.Record.AccountName; }
            set { this.Record.AccountName = value; }
        }

        public string AccountType
        {
            get { return this.Record.AccountType; }
            set { this.Record.AccountType = value; }
        }

        public string Title
        {
            get { return this.Record.Name; }
            set { this.Record.Name = value; }
        }

        public int Id
        {
            get { return this.Record.Id; }
            set { this.Record.Id = value; }
        }
        #endregion
    }

    /// <summary>
    /// Calendar collection stored in the file Calendar.list and read and written through the
    /// owner's device file manager.
    /// </summary>
    class CalendarList : ReadWriteSyncItemList<Calendar, ICalendar>, ICalendarList
    {
        static private readonly string CalendarListName = "Calendar.list";

        private CalendarManager owner;
        /// <summary>
        /// Source of ids for calendars created through Add. It starts at zero and loading raises it
        /// to the highest loaded id, so a new calendar never reuses a loaded id.
        /// </summary>
        private int maxId = 0;

        public CalendarList(CalendarManager manager)
        {
            this.owner = manager;
        }

        /// <summary>
        /// Writes the records of all calendars in the list to Calendar.list. AcceptChanges runs
        /// only after SavePList reports success, so a failed write leaves the pending changes in
        /// place for another attempt.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            CalendarContent content = new CalendarContent();

            content.Calendars = GetRecords<CalendarRecord>();

            bool result = owner.Device.FileManager.SavePList(CalendarListName, content);

            if (result)
            {
                AcceptChanges();
            }

            return result;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Cleared first so a repeated load replaces the list instead of appending duplicates.
            ListClear();

            CalendarContent content = owner.Device.FileManager.LoadPList<CalendarContent>(CalendarListName);

            // A null result from LoadPList leaves the list empty and still counts as a successful
            // load.
            if (content != null)
            {
                foreach (CalendarRecord calendarRecord in content.Calendars)
                {
                    Calendar calendar = new Calendar(owner, calendarRecord);
                    // Loaded items go in through ListAdd followed by AcceptChanges on the item,
                    // whereas Add below is used for new calendars.
                    this.ListAdd(calendar);
                    // Keeps the largest loaded id; for example, ids 3, 7 and 5 leave maxId at 7,
                    // so the next Add hands out 8.
                    maxId = Math.Max(maxId, calendarRecord.Id);
                    calendar.AcceptChanges();
                }
            }
            return true;
        }
        #region ICalendarList 成员

        public ICalendar Add()
        {
            Calendar newCalendar = new Calendar(owner);
            // The id is set before Add, so the item enters the list already numbered. In a list
            // that was never loaded, the first id is 1.
            newCalendar.Id = ++maxId;

            Add(newCalendar);

            return newCalendar;
        }

        /// <summary>
        /// Linear search that returns the first calendar with the id, or null when none matches.
        /// </summary>
        public ICalendar Find(int id)
        {
            foreach (ICalendar calendar in this)
            {
                if(calendar.Id == id)
                {
                    return calendar;
                }
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Event collection stored in CalendarEvent.list; the field named CalendarListName here holds
    /// that event file's name.
    /// </summary>
    class CalendarEventList : ReadWriteSyncItemList<CalendarEvent, ICalendarEvent>, ICalendarEventList
    {
        static private readonly string CalendarListName = "CalendarEvent.list";

        private CalendarManager owner;
        /// <summary>
        /// Same id scheme as CalendarList: counts from zero and is raised by loading.
        /// </summary>
        private int maxId = 0;

        public CalendarEventList(CalendarManager manager)
        {
            this.owner = manager;
        }

        /// <summary>
        /// Collects the records of all events and writes them to one file; changes are accepted
        /// only when the write succeeds.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            CalendarEventContent content = new CalendarEventContent();

            content.Events = GetRecords<CalendarEventRecord>();

            bool result = owner.Device.FileManager.SavePList(CalendarListName, content);

            if (result)
            {
                AcceptChanges();
            }

            return result;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Same steps as CalendarList.OnLoad: clear, read, wrap each record, track the largest
            // id, and succeed even when the file yields null.
            ListClear();

            CalendarEventContent content = owner.Device.FileManager.LoadPList<CalendarEventContent>(CalendarListName);

            if (content != null)
            {
                foreach (CalendarEventRecord record in content.Events)
                {
                    // This constructor rebuilds the record's duration, reminders and attendees and
                    // moves its stored times to local time.
                    CalendarEvent contact = new CalendarEvent(owner, record);
                    this.ListAdd(contact);
                    maxId = Math.Max(maxId, record.Id);
                    contact.AcceptChanges();
                }
            }
            return true;
        }
        #region ICalendarList 成员

        public ICalendarEvent Add()
        {
            CalendarEvent newEvent = new CalendarEvent(owner);
            // The first event of a never-loaded list gets id 1; after a load whose highest id is
            // 12, the next event gets 13.
            newEvent.Id = ++maxId;

            Add(newEvent);

            return newEvent;
        }

        /// <summary>
        /// Linear search that returns the first event with the id, or null when none matches.
        /// </summary>
        public ICalendarEvent Find(int id)
        {
            foreach (ICalendarEvent cevt in this)
            {
                if (cevt.Id == id)
                {
                    return cevt;
                }
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Event wrapper over a CalendarEventRecord. Duration, reminders and attendees live in their
    /// own fields and are copied into the record each time Record is read; the other properties go
    /// straight to the record.
    /// </summary>
    class CalendarEvent : DeviceObject<CalendarEventRecord>, ICalendarEvent
    {
        private CalendarManager owner;

        private CalendarReminderList reminders;
        private CalendarAttendeeList attendees;
        /// <summary>
        /// Held as a TimeSpan here, while the record stores it as a number of seconds.
        /// </summary>
        private TimeSpan duration;

        /// <summary>
        /// A new event starts with empty reminder and attendee lists and a zero duration.
        /// </summary>
        public CalendarEvent(CalendarManager manager)
        {
            this.owner = manager;
            this.reminders = new CalendarReminderList();
            this.attendees = new CalendarAttendeeList();
        }

        /// <summary>
        /// Builds an event from a stored record. The duration comes from seconds (5400 gives 1 hour
        /// 30 minutes), and reminders and attendees are copied into the event's own lists. A null
        /// reminder or attendee array leaves that list empty.
        /// </summary>
        public CalendarEvent(CalendarManager manager, CalendarEventRecord recoder)
            : this(manager)
        {
            this.Record = recoder;
            this.duration = TimeSpan.FromSeconds(recoder.Duration);

            if (recoder.Reminders != null)
            {
                foreach (CalendarEventRecord.ReminderRecord rem in recoder.Reminders)
                {
                    this.reminders.Add(new CalendarReminderItem(rem.Id, rem.Minutes));
                }              
            }

            if (recoder.Attendees != null)
            {
                foreach (CalendarEventRecord.AttendeeRecord a in recoder.Attendees)
                {
                    this.attendees.Add(new CalendarAttendeeItem(a.Id, a.Name, a.Email));
                }
            }

            // Times load with the kind they were saved with; UTC and unmarked ones become local,
            // while a RepeatUntilTime of MinValue (a repeat with no end) stays MinValue.
            Record.StartTime = DateTimeUtility.UtcToLocal(Record.StartTime);
            Record.EndTime = DateTimeUtility.UtcToLocal(Record.EndTime);
            Record.OriginDate = DateTimeUtility.UtcToLocal(Record.OriginDate);
            Record.RepeatUntilTime = Record.RepeatUntilTime == DateTime.MinValue ? DateTime.MinValue : DateTimeUtility.UtcToLocal(Record.RepeatUntilTime);

        }

        /// <summary>
        /// Each read refreshes Duration, Reminders and Attendees in the base record from the
        /// event's own fields. Any reader of Record, the property accessors below included,
        /// therefore sees current values. The reminder and attendee records are rebuilt on every
        /// read.
        /// </summary>
        public override CalendarEventRecord Record
        {
            get
            {
                CalendarEventRecord record = base.Record;

                record.Duration = duration.TotalSeconds;
                record.Reminders = reminders.GetRecords<CalendarEventRecord.ReminderRecord>();
                record.Attendees = attendees.GetRecords<CalendarEventRecord.AttendeeRecord>();

                return record;
            }
        }

        #region ICalendarEvent 成员

        public string Title
        {
            get
            {
                return this.Record.Title;
            }
            set
            {
                this.Record.Title = value;
            }
        }

        public string Description
        {
            get
            {
                return this.Record.Description;
            }
            set
            {
                this.Record.Description = value;
            }
        }

        public string Place
        {
            get
            {
                return this.Record.Place;
            }
            set
            {
                this.Record.Place = value;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return this.Record.StartTime;
            }
            set
            {
                this.Record.StartTime = value;
            }
        }

        public DateTime EndTime
        {
            get
            {
                return this.Record.EndTime;
            }
            set
            {
                this.Record.EndTime = value;
            }
        }

        public CalendarEventRepeatType Repeat
        {
            get
            {
                return this.Record.Repeat;
            }
            set
            {
                this.Record.Repeat = value;
            }
        }

        public int Interval
        {
            get
            {
                return this.Record.Interval;
            }
            set
            {
                this.Record.Interval = value;
            }
        }

        public DateTime RepeatUntilTime
        {
            get
            {
                return this.Record.RepeatUntilTime;
            }
            set
            {
                this.Record.RepeatUntilTime = value;
            }
        }

        public string Notes
        {
            get
            {
                return this.Record.Notes;
            }
            set
            {
                this.Record.Notes = value;
            }
        }

        public int CalendarId
        {
            get
            {
                return this.Record.CalendarId;
            }
            set
            {
                this.Record.CalendarId = value;
            }
        }

        public string CalendarName
        {
            get
            {
                return this.Record.CalendarName;
            }
            set
            {
                this.Record.CalendarName = value;
            }
        }

        public string SyncId
        {
            get
            {
                return this.Record.SyncId;
            }
            set
            {
                this.Record.SyncId = value;
            }
        }

        public CalendarEventStatus Status
        {
            get
            {
                return this.Record.Status;
            }
            set
            {
                this.Record.Status = value;
            }
        }

        public bool HasAlarm
        {
            get
            {
                return this.Record.HasAlarm;
            }
            set
            {
                this.Record.HasAlarm = value;
            }
        }

        public CalendarEventVisibility Visibility
        {
            get
            {
                return this.Record.Visibility;
            }
            set
            {
                this.Record.Visibility = value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return this.duration;
            }
            set
            {
                this.duration = value;
                // The record is written too, though every later read of Record sets Duration from
                // this field again.
                this.Record.Duration = duration.TotalSeconds;
            }
        }

        public string TimeZone
        {
            get
            {
                return this.Record.TimeZone;
            }
            set
            {
                this.Record.TimeZone = value;
            }
        }

        public bool AllDay
        {
            get
            {
                return this.Record.AllDay;
            }
            set
            {
                this.Record.AllDay = value;
            }
        }

        public CalendarEventTransparency IsTransparency
        {
            get
            {
                return this.Record.IsTransparency;
            }
            set
            {
                this.Record.IsTransparency = value;
            }
        }


        public ICalendarReminderList Reminders
        {
            get { return reminders; }
        }

        public ICalendarAttendeeList Attendees
        {
            get { return attendees; }
        }

        /// <summary>
        /// Read-only here; within this code only Assign and loading set OriginID and OriginDate.
        /// </summary>
        public int OriginID
        {
            get
            {
                return this.Record.OriginID;
            }
        }

        public DateTime OriginDate
        {
            get
            {
                return this.Record.OriginDate;
            }
        }

        #endregion

        #region ICalendarData 成员

        public int Id
        {
            get
            {
                return this.Record.Id;
            }
            set
            {
                this.Record.Id = value;
            }
        }

        public string AccountName
        {
            get
            {
                return this.Record.AccountName;
            }
            set
            {
                this.Record.AccountName = value;
            }
        }

        public string AccountType
        {
            get
            {
                return this.Record.AccountType;
            }
            set
            {
                this.Record.AccountType = value;
            }
        }
        public int RepeatCount
        {
            get
            {
                return this.Record.RepeatCount;
            }
            set
            {
                this.Record.RepeatCount = value;
            }
        }
        #endregion

        #region ICalendarEvent 成员


        /// <summary>
        /// Copies another event field by field after the base copy, Id included. Duration is set
        /// through the property because the Record getter would overwrite a value written only to
        /// the record. Reminders and attendees are appended as new items that keep the source's
        /// ids, after any items already in the lists.
        /// </summary>
        public override void Assign(object src)
        {
            base.Assign(src);
            ICalendarEvent calendarEvent = src as ICalendarEvent;

            if (calendarEvent != null)
            {
                Record.Id = calendarEvent.Id;
                Record.CalendarId = calendarEvent.CalendarId;
                Record.CalendarName = calendarEvent.CalendarName;
                Record.Title = calendarEvent.Title;
                Record.Place = calendarEvent.Place;
                Record.Description = calendarEvent.Description;
                Record.AllDay = calendarEvent.AllDay;
                Record.StartTime = calendarEvent.StartTime;
                Record.EndTime = calendarEvent.EndTime;
                Record.Repeat = calendarEvent.Repeat;
                Record.RepeatUntilTime = calendarEvent.RepeatUntilTime;
                Record.AccountName = calendarEvent.AccountName;
                Record.AccountType = calendarEvent.AccountType;
                Duration = calendarEvent.Duration;
                Record.HasAlarm = calendarEvent.HasAlarm;
                Record.IsTransparency = calendarEvent.IsTransparency;
                Record.Notes = calendarEvent.Notes;
                Record.Status = calendarEvent.Status;
                Record.Visibility = calendarEvent.Visibility;
                Record.OriginID = calendarEvent.OriginID;
                Record.OriginDate = calendarEvent.OriginDate;
                Record.RepeatCount = calendarEvent.RepeatCount;
                Record.Interval = calendarEvent.Interval;
                if (calendarEvent.Reminders != null)
                {
                    foreach (ICalendarReminderItem item in calendarEvent.Reminders)
                    {
                        reminders.Add(new CalendarReminderItem(item.Id, item.Minutes));
                    }
                }
                if (calendarEvent.Attendees != null)
                {
                    foreach (ICalendarAttendeeItem attendee in calendarEvent.Attendees)
                    {
                        attendees.Add(new CalendarAttendeeItem(attendee.Id, attendee.Name, attendee.Email));
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Reminder stored in a ReminderRecord; its id is fixed at construction and only Minutes can
    /// change afterwards.
    /// </summary>
    class CalendarReminderItem : DataItem<CalendarEventRecord.ReminderRecord>, ICalendarReminderItem
    {
        public CalendarReminderItem(int id, long minutes)
        {
            Record.Id = id;
            Record.Minutes = minutes;
        }

        #region ICalendarAttendeeItem 成员

        public int Id
        {
            get { return Record.Id; }
        }

        public long Minutes
        {
            get
            {
                return Record.Minutes;
            }
            set
            {
                Record.Minutes = value;
            }
        }

        #endregion

    }

    class CalendarReminderList : DataItemList<CalendarReminderItem, ICalendarReminderItem>, ICalendarReminderList
    {
        public CalendarReminderList()
        {
        }

        /// <summary>
        /// Gives the new reminder a random id from a Random seeded with a new Guid's hash code.
        /// Next returns a value from 0 up to, but not including, int.MaxValue. Loaded reminders
        /// keep their stored ids instead.
        /// </summary>
        public ICalendarReminderItem Add(long minutes)
        {
            CalendarReminderItem newIt = new CalendarReminderItem((new Random(Guid.NewGuid().GetHashCode())).Next(), minutes);
            Add(newIt);
            return newIt;
        }

        /// <summary>
        /// Explicit interface member that forwards to the public Find, which returns the concrete
        /// type.
        /// </summary>
        ICalendarReminderItem ICalendarReminderList.Find(int id)
        {
            return Find(id);
        }

        /// <summary>
        /// Linear search for the first reminder with the id; returns null when none matches.
        /// </summary>
        public CalendarReminderItem Find(int id)
        {
            foreach (CalendarReminderItem attendee in this)
            {
                if (attendee.Id == id)
                {
                    return attendee;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Attendee stored in an AttendeeRecord; its id is fixed at construction, while name and email
    /// can change.
    /// </summary>
    class CalendarAttendeeItem : DataItem<CalendarEventRecord.AttendeeRecord>, ICalendarAttendeeItem
    {

        public CalendarAttendeeItem(int id, string name, string email)
        {
            Record.Id = id;
            Record.Name = name;
            Record.Email = email;
        }
        #region ICalendarAttendeeItem 成员

        public int Id
        {
            get { return Record.Id; }
        }

        public string Name
        {
            get
            {
                return Record.Name;
            }
            set
            {
                Record.Name = value;
            }
        }

        public string Email
        {
            get
            {
                return Record.Email;
            }
            set
            {
                Record.Email = value;
            }
        }

        #endregion

    }

    class CalendarAttendeeList : DataItemList<CalendarAttendeeItem, ICalendarAttendeeItem>, ICalendarAttendeeList
    {
        public CalendarAttendeeList()
        {
        }

        /// <summary>
        /// Uses the same random-id scheme as CalendarReminderList.Add.
        /// </summary>
        public ICalendarAttendeeItem Add(string name, string email)
        {
            CalendarAttendeeItem newIt = new CalendarAttendeeItem((new Random(Guid.NewGuid().GetHashCode())).Next(), name, email);
            this.Add(newIt);
            return newIt;
        }

        /// <summary>
        /// Forwards to the public Find, which returns the concrete attendee type.
        /// </summary>
        ICalendarAttendeeItem ICalendarAttendeeList.Find(int id)
        {
            return Find(id);
        }

        /// <summary>
        /// Linear search for the first attendee with the id; returns null when none matches.
        /// </summary>
        public CalendarAttendeeItem Find(int id)
        {
            foreach (CalendarAttendeeItem attendee in this)
            {
                if (attendee.Id == id)
                {
                    return attendee;
                }
            }

            return null;
        }
    }


}
