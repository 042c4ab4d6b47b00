using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's calendars and events with their alarms, read from Calendar.sqlitedb through
    /// CalendarDB (the events of its calendars; the reminders in the same file are the reminder
    /// manager's). Added and removed events, and added calendars, are written into the backed-up
    /// database and restored to the device on Save; clearing removes the events.
    /// </summary>
    internal class IOSCalendarManager : IOSWritableContentManager, ICalendarManager
    {
        internal const string CalendarPath = "Library/Calendar/Calendar.sqlitedb";
        private readonly CalendarList calendars;
        private readonly EventList events;

        public IOSCalendarManager(IOSDevice device)
            : base(device)
        {
            this.calendars = new CalendarList(this);
            this.events = new EventList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.Calendar; }
        }

        public ICalendarList Calendars
        {
            get { return this.calendars; }
        }

        public ICalendarEventList Events
        {
            get { return this.events; }
        }

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            Calendar[] calendarChanges = this.calendars.GetChanges();
            CalendarEvent[] eventChanges = this.events.GetChanges();
            if (calendarChanges.Length == 0 && eventChanges.Length == 0)
            {
                return true;
            }
            string dbPath = this.GetDBFile("HomeDomain", CalendarPath);
            if (dbPath == null)
            {
                task.ErrorText = "The device has no calendar database.";
                return false;
            }
            // An event of a calendar the device does not know goes into the calendar of its
            // calendar's name, else into the first calendar.
            Calendar first = null;
            foreach (Calendar calendar in this.calendars)
            {
                if (first == null && calendar.ItemState != DataItemState.New)
                {
                    first = calendar;
                }
            }
            foreach (CalendarEvent item in eventChanges)
            {
                if (item.ItemState == DataItemState.New && first != null && this.calendars.Find(item.CalendarId) == null)
                {
                    ICalendar named = null;
                    foreach (Calendar calendar in this.calendars)
                    {
                        if (named == null && calendar.ItemState != DataItemState.New && string.Equals(calendar.Title, item.CalendarName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            named = calendar;
                        }
                    }
                    item.CalendarId = (named ?? first).Id;
                }
            }
            using (CalendarDB db = new CalendarDB(this.IOSVersion, dbPath))
            {
                List<ICalendar> newCalendars = new List<ICalendar>();
                List<ICalendarEvent> newEvents = new List<ICalendarEvent>();
                foreach (CalendarEvent item in eventChanges)
                {
                    if (item.ItemState == DataItemState.Deleted)
                    {
                        db.DeleteEvent(item.Id);
                    }
                    else if (item.ItemState == DataItemState.New)
                    {
                        newEvents.Add(item);
                    }
                }
                foreach (Calendar calendar in calendarChanges)
                {
                    if (calendar.ItemState == DataItemState.New)
                    {
                        newCalendars.Add(calendar);
                    }
                    else if (calendar.ItemState == DataItemState.Deleted)
                    {
                        db.DeleteCalendar(calendar.Id);
                    }
                }
                if (newCalendars.Count > 0 && !db.SaveCalendar(new CalendarList(newCalendars), new EventList(newEvents)))
                {
                    return false;
                }
                foreach (Calendar calendar in this.calendars)
                {
                    if (calendar.ItemState != DataItemState.New)
                    {
                        List<ICalendarEvent> calendarEvents = newEvents.FindAll(e => e.CalendarId == calendar.Id);
                        if (calendarEvents.Count > 0 && !db.SaveEvents(calendar.Id, calendarEvents))
                        {
                            return false;
                        }
                    }
                }
            }
            files.Add(new KeyValuePair<string, string>("HomeDomain", CalendarPath));
            return true;
        }

        protected override void OnClear()
        {
            this.events.Clear();
        }

        /// <summary>
        /// The written database gives the new calendars' and events' ids: it is read again.
        /// </summary>
        protected override void OnAccepted()
        {
            this.OnLoad(null);
        }

        protected override bool OnLoad(AsyncTask task)
        {
            string dbPath = this.GetDBFile("HomeDomain", CalendarPath);
            List<Calendar> calendarItems = new List<Calendar>();
            List<CalendarEvent> eventItems = new List<CalendarEvent>();
            if (dbPath != null)
            {
                using (CalendarDB db = new CalendarDB(this.IOSVersion, dbPath))
                {
                    Dictionary<int, Calendar> calendarById = new Dictionary<int, Calendar>();
                    foreach (BaseCalendarRecord record in db.GetCalendarList())
                    {
                        Calendar calendar = new Calendar(record);
                        calendarItems.Add(calendar);
                        calendarById[record.id] = calendar;
                    }
                    Dictionary<int, CalendarEvent> byId = new Dictionary<int, CalendarEvent>();
                    foreach (BaseCalendarEventRecord record in db.GetCalendarEventList())
                    {
                        // Rows of other lists (reminders) and a second row of an event (more
                        // places or rules joined) are not events of the calendars.
                        if (!calendarById.ContainsKey(record.CalendarId) || byId.ContainsKey(record.Id))
                        {
                            continue;
                        }
                        CalendarEvent item = new CalendarEvent(record);
                        eventItems.Add(item);
                        byId[record.Id] = item;
                    }
                    foreach (BaseReminderItemRecord record in db.GetCalendarReminderList() ?? new BaseReminderItemRecord[0])
                    {
                        CalendarEvent item;
                        if (byId.TryGetValue(record.calendarEventId, out item))
                        {
                            item.ReminderItems.AddRecord(record);
                        }
                    }
                }
            }
            foreach (CalendarEvent item in eventItems)
            {
                item.ReminderItems.AcceptChanges();
            }
            this.calendars.Reload(calendarItems);
            this.events.Reload(eventItems);
            this.statItem.Set(eventItems.Count, 0);
            return true;
        }

        internal class Calendar : DataItem<BaseCalendarRecord>, ICalendar
        {
            public Calendar()
            {
            }

            public Calendar(BaseCalendarRecord record)
                : base(record)
            {
            }

            public int Id { get { return this.Record.id; } }
            public string Title { get { return this.Record.title; } set { this.Record.title = value; } }
            public string AccountName { get { return this.Record.accountName; } set { this.Record.accountName = value; } }
            public string AccountType { get { return this.Record.accountType; } set { this.Record.accountType = value; } }

            /// <summary>
            /// Takes the title and account of a calendar of any device; the calendar keeps its id.
            /// </summary>
            public override void Assign(object source)
            {
                ICalendar item = source as ICalendar;
                if (item == null || object.ReferenceEquals(item, this))
                {
                    return;
                }
                this.Title = item.Title;
                this.AccountName = item.AccountName;
                this.AccountType = item.AccountType;
                this.OnItemChanged(DataItemAction.Modify);
            }

            /// <summary>
            /// Saves the calendar with its list's other changes.
            /// </summary>
            public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
            {
                return IOSContentManager.SaveItemOf(this, completed, userState);
            }
        }

        /// <summary>
        /// The calendars; a new calendar has a negative id (its events name it by that) until it
        /// is written.
        /// </summary>
        internal class CalendarList : IOSItemList<Calendar, ICalendar>, ICalendarList
        {
            private int newIds;

            public CalendarList(IOSCalendarManager owner)
                : base(owner)
            {
            }

            /// <summary>
            /// The given calendars, for the database to write.
            /// </summary>
            public CalendarList(IEnumerable<ICalendar> items)
                : base()
            {
                foreach (ICalendar item in items)
                {
                    this.ListAdd((Calendar)item);
                }
            }

            public ICalendar Add()
            {
                Calendar calendar = new Calendar();
                calendar.Record.id = -(++this.newIds);
                this.Add(calendar);
                return calendar;
            }

            ICalendar ICalendarList.Find(int id)
            {
                return this.Find(id);
            }
        }

        internal class CalendarEvent : DataItem<BaseCalendarEventRecord>, ICalendarEvent
        {
            private readonly AttendeeList attendees = new AttendeeList();
            private readonly ReminderList reminders = new ReminderList();

            public CalendarEvent()
            {
            }

            public CalendarEvent(BaseCalendarEventRecord record)
                : base(record)
            {
            }

            internal ReminderList ReminderItems
            {
                get { return this.reminders; }
            }

            public int Id { get { return this.Record.Id; } }
            public string AccountName { get { return this.Record.AccountName; } set { this.Record.AccountName = value; } }
            public string AccountType { get { return this.Record.AccountType; } set { this.Record.AccountType = value; } }
            public bool AllDay { get { return this.Record.AllDay; } set { this.Record.AllDay = value; } }
            public ICalendarAttendeeList Attendees { get { return this.attendees; } }
            public int CalendarId { get { return this.Record.CalendarId; } set { this.Record.CalendarId = value; } }
            public string CalendarName { get { return this.Record.CalendarName; } set { this.Record.CalendarName = value; } }
            public string Description { get { return this.Record.Description; } set { this.Record.Description = value; } }
            public TimeSpan Duration { get { return this.Record.Duration; } set { this.Record.Duration = value; } }
            public DateTime EndTime { get { return this.Record.EndTime; } set { this.Record.EndTime = value; } }
            public bool HasAlarm { get { return this.Record.HasAlarm; } set { this.Record.HasAlarm = value; } }
            public int Interval { get { return this.Record.Interval; } set { this.Record.Interval = value; } }
            public CalendarEventTransparency IsTransparency { get { return this.Record.Transparency; } set { this.Record.Transparency = value; } }
            public string Notes { get { return this.Record.Notes; } set { this.Record.Notes = value; } }
            public DateTime OriginDate { get { return this.Record.OriginDate; } }
            public int OriginID { get { return this.Record.OriginID; } }
            public string Place { get { return this.Record.Place; } set { this.Record.Place = value; } }
            public ICalendarReminderList Reminders { get { return this.reminders; } }
            public CalendarEventRepeatType Repeat { get { return this.Record.Repeat; } set { this.Record.Repeat = value; } }
            public int RepeatCount { get { return this.Record.RepeatCount; } set { this.Record.RepeatCount = value; } }
            public DateTime RepeatUntilTime { get { return this.Record.RepeatUtilTime; } set { this.Record.RepeatUtilTime = value; } }
            public DateTime StartTime { get { return this.Record.StartTime; } set { this.Record.StartTime = value; } }
            public CalendarEventStatus Status { get { return this.Record.Status; } set { this.Record.Status = value; } }
            public string TimeZone { get { return this.Record.TimeZone; } set { this.Record.TimeZone = value; } }
            public string Title { get { return this.Record.Title; } set { this.Record.Title = value; } }
            public CalendarEventVisibility Visibility { get { return this.Record.Visibility; } set { this.Record.Visibility = value; } }

            /// <summary>
            /// Takes the content, times, repeat rule and alarms of an event of any device, and the
            /// name of its calendar; the event keeps its id and calendar.
            /// </summary>
            public override void Assign(object source)
            {
                ICalendarEvent item = source as ICalendarEvent;
                if (item == null || object.ReferenceEquals(item, this))
                {
                    return;
                }
                this.Title = item.Title;
                this.CalendarName = item.CalendarName;
                this.Place = item.Place;
                this.Description = item.Description;
                this.Notes = item.Notes;
                this.AllDay = item.AllDay;
                this.StartTime = item.StartTime;
                this.EndTime = item.EndTime;
                this.Duration = item.Duration;
                this.TimeZone = item.TimeZone;
                this.HasAlarm = item.HasAlarm;
                this.Repeat = item.Repeat;
                this.RepeatCount = item.RepeatCount;
                this.RepeatUntilTime = item.RepeatUntilTime;
                this.Interval = item.Interval;
                this.Status = item.Status;
                this.Visibility = item.Visibility;
                this.IsTransparency = item.IsTransparency;
                foreach (ICalendarReminderItem reminder in item.Reminders)
                {
                    this.reminders.Add(reminder.Minutes);
                }
                this.OnItemChanged(DataItemAction.Modify);
            }

            /// <summary>
            /// Saves the event with its list's other changes.
            /// </summary>
            public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
            {
                return IOSContentManager.SaveItemOf(this, completed, userState);
            }
        }

        internal class EventList : IOSItemList<CalendarEvent, ICalendarEvent>, ICalendarEventList
        {
            public EventList(IOSCalendarManager owner)
                : base(owner)
            {
            }

            /// <summary>
            /// The given events, for the database to write.
            /// </summary>
            public EventList(IEnumerable<ICalendarEvent> items)
                : base()
            {
                foreach (ICalendarEvent item in items)
                {
                    this.ListAdd((CalendarEvent)item);
                }
            }

            public ICalendarEvent Add()
            {
                CalendarEvent item = new CalendarEvent();
                this.Add(item);
                return item;
            }

            ICalendarEvent ICalendarEventList.Find(int id)
            {
                return this.Find(id);
            }
        }

        internal class AttendeeRecord : DataRecord
        {
            public int id;
            public string name;
            public string email;
        }

        internal class Attendee : DataItem<AttendeeRecord>, ICalendarAttendeeItem
        {
            public int Id { get { return this.Record.id; } }
            public string Email { get { return this.Record.email; } set { this.Record.email = value; } }
            public string Name { get { return this.Record.name; } set { this.Record.name = value; } }
        }

        internal class AttendeeList : DataItemList<Attendee, ICalendarAttendeeItem>, ICalendarAttendeeList
        {
            public ICalendarAttendeeItem Add(string name, string email)
            {
                Attendee item = new Attendee();
                item.Record.id = this.Count + 1;
                item.Name = name;
                item.Email = email;
                this.Add(item);
                return item;
            }

            ICalendarAttendeeItem ICalendarAttendeeList.Find(int id)
            {
                return this.Find(id);
            }
        }

        internal class Reminder : DataItem<BaseReminderItemRecord>, ICalendarReminderItem
        {
            public Reminder()
            {
            }

            public Reminder(BaseReminderItemRecord record)
                : base(record)
            {
            }

            public int Id { get { return this.Record.id; } }
            public long Minutes { get { return this.Record.minutes; } set { this.Record.minutes = value; } }
        }

        internal class ReminderList : DataItemList<Reminder, ICalendarReminderItem>, ICalendarReminderList
        {
            internal void AddRecord(BaseReminderItemRecord record)
            {
                this.ListAdd(new Reminder(record));
            }

            public ICalendarReminderItem Add(long minutes)
            {
                Reminder item = new Reminder();
                item.Minutes = minutes;
                this.Add(item);
                return item;
            }

            ICalendarReminderItem ICalendarReminderList.Find(int id)
            {
                return this.Find(id);
            }
        }
    }
}
