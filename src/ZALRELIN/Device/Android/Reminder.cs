/*
 * Wraps a reminder as a data item whose fields live in a nested record, and converts between that
 * record and the calendar event nodes exchanged with an Android device. A reminder is built either
 * from a title and due time or from an event node received from the device, and its properties
 * read and write the record directly. Saving goes through Save or GetSaveTask, which choose an
 * action from ItemState and build a delayed query whose packet comes from GetSaveQuery via ToNode.
 * On a response, the device-assigned Id is stored and changes are accepted. The manager's
 * reminderSaved flag makes Save queue a save of the manager's reminder calendar once.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Globalization;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Holds all state in Record, and every property below passes straight through to a
    /// ReminderRecord field. The setters themselves touch no item state; ItemState comes from the
    /// DataItem base.
    /// </summary>
    class Reminder : DataItem<Reminder.ReminderRecord>,
        IReminder, IMobileItemSync, IMobileAssignable
    {
        /// <summary>
        ///  提醒项目结构
        /// </summary>
        public class ReminderRecord : DataRecord
        {
            /// <summary>
            /// Account and calendar identity are filled from an incoming event and sent back on New
            /// and Modified saves. For New items, Reminder.ToNode overrides them with the manager's
            /// reminder calendar.
            /// </summary>
            public string AccountName;
            public string AccountType;
            public int CalendarId;
            public string CalendarName;
            public int Id;
            public string Title;
            public string Description;
            /// <summary>
            /// DueTime drives the node's start time, the alarm and the recurrence anchor. A default
            /// value means no due time was set.
            /// </summary>
            public DateTime DueTime;
            public DateTime CompletionTime;
            public ReminderRepeatType Repeat;
            public int RepeatInterval;
            public int RepeatCount;
            public int[] RepeatDays;
            public ReminderRepeatWeekOfMonth RepeatWeekOfMonth;
            public DayOfWeek RepeatWeekDay;
            public DateTime EndRepeatTime;
            public ReminderPriorityLevel Priority;
            public string List;
            public string LocationTitle;
            public string Location;
            public string TimeZone;

            /// <summary>
            /// These are never filled from an event. ToNode falls back to AddedTime when DueTime
            /// yields a zero start time.
            /// </summary>
            public DateTime AddedTime;
            public DateTime ModifiedTime;
            /// <summary>
            /// These hold the event's end and duration as received. ToNode replaces missing values
            /// with 30-second defaults and writes them back into the record.
            /// </summary>
            public DateTime endtime;
            public TimeSpan duration;

            public ReminderRecord()
            {

            }

            /// <summary>
            /// Overwrites the fields taken from the event, Id included, but leaves priority, repeat
            /// days and the local times untouched.
            /// </summary>
            public void From(CalendarEventNode ev)
            {
                this.Init(ev);
            }

            /// <summary>
            /// Builds a record directly from a device event node through the same Init used by
            /// From.
            /// </summary>
            public ReminderRecord(CalendarEventNode ev)
            {
                Init(ev);
            }

            /// <summary>
            /// Copies the event fields into the record, converting both times through
            /// DateTimeUtils.DateTimeFrom1970M and the duration string through AndroidUtils.
            /// </summary>
            private void Init(CalendarEventNode ev)
            {
                Id = ev.id;
                AccountName = ev.accountname;
                AccountType = ev.accounttype;
                CalendarId = ev.calendarid;
                CalendarName = ev.calendarname;

                Title = ev.name;
                Description = ev.desc;
                DueTime = DateTimeUtils.DateTimeFrom1970M(ev.starttime);
                CompletionTime = DateTimeUtils.DateTimeFrom1970M(ev.endtime);

                // Any event repeat value not listed here leaves Repeat unchanged. That is the
                // default for a fresh record, or the previous value when From is called on an
                // existing one.
                switch ((CalendarEventRepeatType)(int)ev.repeat)
                {
                    case CalendarEventRepeatType.onceIn2Day:
                    case CalendarEventRepeatType.onceInMotnh:
                        Repeat = ReminderRepeatType.Daily;
                        break;
                    case CalendarEventRepeatType.onceInYear:
                    case CalendarEventRepeatType.onceIn2Month:
                        Repeat = ReminderRepeatType.WeekOfMonth;
                        break;
                    case CalendarEventRepeatType.weekly:
                    case CalendarEventRepeatType.onceIn2Week:
                        Repeat = ReminderRepeatType.Weekly;
                        break;
                    case CalendarEventRepeatType.workingDay:
                        Repeat = ReminderRepeatType.Yearly;
                        break;
                    case CalendarEventRepeatType.none:
                        Repeat = ReminderRepeatType.NoRepeat;
                        break;
                }

                // ev.endtime feeds both CompletionTime and endtime, so the two start out equal.
                endtime = DateTimeUtils.DateTimeFrom1970M(ev.endtime);
                duration = AndroidUtils.DurationFromString(ev.duration);

                RepeatInterval = ev.interval;
                RepeatCount = ev.repeatcount;

                // The single place string fills both LocationTitle and Location.
                LocationTitle = ev.place;
                Location = ev.place;
            }

            /// <summary>
            /// Builds the outgoing node for the given state. Only Id is set for Deleted, while New
            /// and Modified fill every field. This also writes back into the record: duration,
            /// DueTime, endtime and TimeZone may be replaced by defaults here.
            /// </summary>
            public CalendarEventNode ToNode(Reminder owner, DataItemState state)
            {
                CalendarEventNode node = new CalendarEventNode();
                node.id = this.Id;
                // Any exception inside the switch returns the node as far as it was filled,
                // instead of propagating.
                try
                {
                    switch (state)
                    {
                        case DataItemState.New:
                        case DataItemState.Modified:
                            {
                                node.name = this.Title;
                                // Replaces the three-character text \\n (two backslashes and an n)
                                // with a space. A null or empty Location becomes an empty string.
                                node.place = !String.IsNullOrEmpty(this.Location) ? this.Location.Replace(@"\\n", " ") : String.Empty;
                                node.desc = this.Description;
                                node.calendarid = this.CalendarId;
                                node.calendarname = this.CalendarName;

                                node.repeat = ReminderRepeatToEventRepeat(this.Repeat);
                                node.interval = this.RepeatInterval;
                                node.repeatuntiltime = this.EndRepeatTime;

                                node.accountname = AccountName;
                                node.accounttype = AccountType;

                                node.allday = 0;
                                // Tested before the AddedTime fallback below, so a reminder
                                // without a due time gets hasalarm 0 even though DueTime is then
                                // replaced.
                                node.hasalarm = this.DueTime != default(DateTime) ? 1 : 0;
                                node.visibility = 0;
                                node.status = EventStatus.Tentative;

                                // Durations under one second, zero included, become 30 seconds and
                                // are stored back in the record.
                                if (duration < TimeSpan.FromSeconds(1))
                                {
                                    duration = TimeSpan.FromSeconds(30);
                                }
                                node.duration = AndroidUtils.DurationToString(duration);
                                node.transparency = 1;

                                // node.repeat comes from ReminderRepeatToEventRepeat, which only
                                // yields once, everyDay, everyWeek, everyMonth or everyYear. Those
                                // are the only GetRRule branches reached from here. Both times are
                                // passed in UTC.
                                node.rrule = this.GetRRule(node.repeatuntiltime.ToUniversalTime(), node.interval, this.DueTime.ToUniversalTime(), node.repeat);

                                node.starttime = AndroidUtils.DateTimeToUTC(DueTime);


                                /**
                                 * 如果提醒没有时间,则使用创建时间
                                 */
                                if (node.starttime == 0)
                                {//如果没有设置日程提醒时间使用创建时间
                                    DueTime = AddedTime;
                                    node.starttime = AndroidUtils.DateTimeToUTC(DueTime);
                                }

                                // A missing end is set 30 seconds after the due time. For example,
                                // a due time of 10:00:00 gives an end of 10:00:30.
                                if (endtime == default(DateTime))
                                {
                                    endtime = DueTime + TimeSpan.FromSeconds(30);
                                }
                                node.endtime = AndroidUtils.DateTimeToUTC(endtime);

                                // The time zone is resolved in order: record value, then the
                                // device's time zone, then "UTC". The result is stored in the
                                // record so later saves reuse it.
                                node.timezone = this.TimeZone;
                                if (StringUtils.IsNullOrWhiteSpace(node.timezone))
                                {
                                    node.timezone = owner.owner.Device.DeviceInfo.TimeZone;
                                }

                                if (StringUtils.IsNullOrWhiteSpace(node.timezone))
                                {
                                    node.timezone = "UTC";
                                }

                                this.TimeZone = node.timezone;

                                // Adds one alert at the due time, marked as an addition. The due
                                // time may by now be the AddedTime fallback.
                                if (DueTime != default(DateTime))
                                {
                                    CalendarAlertTimeNode co = new CalendarAlertTimeNode();
                                    co.alarmtime = AndroidUtils.DateTimeToUTC(this.DueTime);
                                    co.state = DataUpdateState.Add;
                                    node.alerts = new CalendarAlertTimeNode[1] { co };
                                }
                            }
                            break;
                        case DataItemState.Deleted:
                            break;
                    }


                    return node;
                }
                catch
                {
                    return node;
                }
            }

            /// <summary>
            /// Maps the reminder repeat type onto the event repeat type. NoRepeat and any other
            /// unlisted value fall to once, for which GetRRule returns null.
            /// </summary>
            private EventRepeatType ReminderRepeatToEventRepeat(ReminderRepeatType repeat)
            {
                EventRepeatType type;
                switch (repeat)
                {
                    case ReminderRepeatType.OnlyOnce:
                        type = EventRepeatType.once;
                        break;
                    case ReminderRepeatType.Daily:
                        type = EventRepeatType.everyDay;
                        break;
                    case ReminderRepeatType.Weekly:
                        type = EventRepeatType.everyWeek;
                        break;
                    case ReminderRepeatType.WeekOfMonth:
                        type = EventRepeatType.everyMonth;
                        break;
                    case ReminderRepeatType.Yearly:
                        type = EventRepeatType.everyYear;
                        break;
                    default:
                        type = EventRepeatType.once;
                        break;
                }
                return type;
            }

            /// <summary>
            /// 获取RepeatRule字符串
            /// </summary>
            /// <param name="repeatuntiltime">重复结束时间</param>
            /// <param name="interval">间隔</param>
            /// <param name="repeat">重复类型</param>
            /// <returns></returns>
            private string GetRRule(DateTime repeatuntiltime, int interval, DateTime start, EventRepeatType repeat)
            {
                // UNTIL is left out when the date part is DateTime.MinValue, which is the case
                // when EndRepeatTime was never set.
                string untiltime = repeatuntiltime.Date == DateTime.MinValue ? string.Empty : string.Format("UNTIL={0};", repeatuntiltime.ToString("yyyyMMddTHHmmssZ"));
                string week = string.Empty;
                // Gives the two-letter weekday code used by the weekly and month-week BYDAY parts.
                // At the call site, start is already UTC, so this is the UTC weekday.
                switch (start.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        week = "MO";
                        break;
                    case DayOfWeek.Tuesday:
                        week = "TU";
                        break;
                    case DayOfWeek.Wednesday:
                        week = "WE";
                        break;
                    case DayOfWeek.Thursday:
                        week = "TH";
                        break;
                    case DayOfWeek.Friday:
                        week = "FR";
                        break;
                    case DayOfWeek.Saturday:
                        week = "SA";
                        break;
                    case DayOfWeek.Sunday:
                        week = "SU";
                        break;
                }
                string wkst = "WKST=SU";
                // INTERVAL appears only above 1: an interval of 3 gives "INTERVAL=3;", while 0 or
                // 1 gives nothing. COUNT below follows the same rule using RepeatCount.
                string inter = interval > 1 ? string.Format("INTERVAL={0};", interval) : "";
                string countStr = this.RepeatCount > 1 ? string.Format("COUNT={0};", this.RepeatCount) : "";
                // For example, everyWeek with a Monday start, interval 2, no count and no until
                // yields "FREQ=WEEKLY;INTERVAL=2;WKST=SU;BYDAY=MO".
                switch (repeat)
                {
                    case EventRepeatType.once:
                        return null;
                    case EventRepeatType.everyDay:
                        // The daily rule puts INTERVAL before UNTIL, while the other rules put
                        // UNTIL first.
                        return "FREQ=DAILY;" + countStr + inter + untiltime + wkst;
                    case EventRepeatType.everyWorkingDay:
                        return "FREQ=WEEKLY;" + countStr + untiltime + inter + wkst + ";BYDAY=MO,TU,WE,TH,FR";
                    case EventRepeatType.everyWeek:
                        return "FREQ=WEEKLY;" + countStr + untiltime + inter + wkst + ";BYDAY=" + week;
                    case EventRepeatType.every2Week:
                        return "FREQ=WEEKLY;" + countStr + untiltime + "INTERVAL=2;" + wkst + ";BYDAY=" + week;
                    case EventRepeatType.everyMonthWeek:
                        // This is the week of the month, rounded up: day 15 gives 15/7=2 plus 1
                        // for the remainder, so 3, while day 14 gives exactly 2.
                        int weekIndex = (start.Day / 7 + ((start.Day % 7) > 0 ? 1 : 0));
                        return "FREQ=MONTHLY;" + countStr + untiltime + inter + wkst + ";BYDAY=" + weekIndex + week;
                    case EventRepeatType.everyMonth:
                        return "FREQ=MONTHLY;" + countStr + untiltime + inter + wkst + ";BYMONTHDAY=" + start.Day;
                    case EventRepeatType.everyYear:
                        // The yearly rule pins both the day and the month of the UTC start.
                        return "FREQ=YEARLY;" + countStr + untiltime + inter + wkst + string.Format(";BYMONTHDAY={0};BYMONTH={1}", start.Day, start.Month);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The manager supplies the device session, the reminder calendar and the reminderSaved
        /// flag shared by all its reminders.
        /// </summary>
        ReminderManager owner;

        /// <summary>
        /// 初始化提醒信息
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="title"></param>
        /// <param name="startTime"></param>
        public Reminder(ReminderManager owner, String title, DateTime startTime)
        {
            this.owner = owner;

            // Only Title and DueTime are set; every other record field keeps its default until
            // assigned.
            Record.Title = title;
            Record.DueTime = startTime;
        }

        /// <summary>
        /// 创建提醒信息
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="ev"></param>
        public Reminder(ReminderManager owner, CalendarEventNode ev)
        {
            this.owner = owner;
            // From overwrites the event-sourced fields, Id included, in the record that the base
            // already created.
            this.Record.From(ev);
        }

        #region IDataItem Members

        /// <summary>
        /// Copies reminder fields only when src implements IReminder; any other object leaves this
        /// item unchanged. Id, account, calendar and TimeZone are not copied, and RepeatDays ends
        /// up as the same array instance as the source's.
        /// </summary>
        public virtual void Assign(object src)
        {
            if (src is IReminder)
            {
                IReminder data = (IReminder)src;

                this.Title = data.Title;
                this.Description = data.Description;
                this.AddedTime = data.AddedTime;
                this.ModifiedTime = data.ModifiedTime;

                this.CompletionTime = data.CompletionTime;
                this.DueTime = data.DueTime;

                this.Priority = data.Priority;

                this.List = data.List;
                this.Location = data.Location;
                this.LocationTitle = data.LocationTitle;

                this.Repeat = data.Repeat;
                this.RepeatCount = data.RepeatCount;
                this.RepeatInterval = data.RepeatInterval;
                this.RepeatWeekOfMonth = data.RepeatWeekOfMonth;
                this.RepeatWeekDay = data.RepeatWeekDay;

                this.RepeatDays = data.RepeatDays;
                this.EndRepeatTime = data.EndRepeatTime;

            }
        }
        #endregion

        #region IDataItemSync Members

        /// <summary>
        /// Runs every needed query in one MultiIQQueryTask and returns it already started. The
        /// reminder calendar's save is queued ahead of the item's own save.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            // No batch-level completion handler is given; per-item completion reaches the caller
            // through the handler passed to GetSaveTask.
            MultiIQQueryTask task = new MultiIQQueryTask(owner.Device.Session, (SyncCompletedHandler)null, userState);

            if (!owner.reminderSaved)
            {
                // The flag is set before the calendar task is built, so later saves do not queue
                // it again even if this one returned null.
                owner.reminderSaved = true;
                Calendar reminderCalendar = owner.GetReminderCalender();
                IQQueryTask reminderCalendarTask = reminderCalendar.GetSaveTask(null, null);
                if (reminderCalendarTask != null)
                {
                    task.Add(reminderCalendarTask);
                }
            }

            IQQueryTask saveTask = this.GetSaveTask(completed, userState);
            if (saveTask != null)
            {
                task.Add(saveTask);
            }

            // The batch is started even when neither task was added.
            task.Start();

            return task;
        }

        /// <summary>
        /// Returns the query for the current state, or null when there is nothing to send. New and
        /// Modified both use OnAddItem to pick up the device Id, while Deleted sends without a
        /// response callback.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (this.ItemState)
            {
                case DataItemState.New:
                    return GetSaveTask(new IQResponseEventHandler(this.OnAddItem), completed, userState);
                case DataItemState.Deleted:
                    {
                        // An Id of 0 means the item never reached the device. The deletion is
                        // accepted locally and reported as a Success straight away, and null is
                        // returned.
                        if (Id == 0)
                        {
                            AcceptChanges();
                            if (completed != null)
                            {
                                completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Delete));
                            }
                        }
                        else
                        {
                            return GetSaveTask(null, completed, userState);
                        }
                    }
                    break;
                case DataItemState.Modified:
                    return GetSaveTask(new IQResponseEventHandler(this.OnAddItem), completed, userState);
            }
            return null;
        }

        private IQQueryTask GetSaveTask(IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
        {
            return new DataItemDelayIQQueryTask(
                this,
                new GetIQQueryHandler(this.GetSaveQuery),
                callback,
                completed,
                userState);
        }

        /// <summary>
        /// Translates ItemState into an add, remove or update action and returns null for any other
        /// state. The packet content comes from ToNode when this handler is invoked.
        /// </summary>
        private IQPacket GetSaveQuery(IDataItem dataItem)
        {
            MediaAction action = MediaAction.none;
            if (this.ItemState == DataItemState.New)
            {
                action = MediaAction.add;
            }
            else if (this.ItemState == DataItemState.Deleted)
            {
                action = MediaAction.remove;
            }
            else if (this.ItemState == DataItemState.Modified)
            {
                action = MediaAction.update;
            }
            if (action != MediaAction.none)
                return new IQPacket(
                    IQPacketType.set,
                    new CalendarEventQuery(action, ToNode())
                    );
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Acts only on a successful response. An error response leaves ItemState unchanged, so the
        /// item stays pending.
        /// </summary>
        private void OnAddItem(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                CalendarEventResponse response = e.GetResponse<CalendarEventResponse>();

                if (response.items != null)
                {
                    foreach (CalendarEventNode ev in response.items)
                    {
                        // Each returned item that has a nonzero id and oldid overwrites Record.Id,
                        // so the last such item wins.
                        if (ev.id != 0 && ev.oldid != 0 && ev.id != 0)
                        {
                            Record.Id = ev.id;
                        }
                    }
                }

                // Changes are accepted even when the response carries no items.
                AcceptChanges();
            }
        }

        #endregion

        /// <summary>
        /// Wraps Record.ToNode and then applies the manager-level adjustments for new and modified
        /// items.
        /// </summary>
        public CalendarEventNode ToNode()
        {
            CalendarEventNode node = this.Record.ToNode(this, ItemState);

            switch (ItemState)
            {
                case DataItemState.New:
                    // New items always go into the manager's reminder calendar, overriding any
                    // calendar and account values that came from the record.
                    Calendar calendar = owner.GetReminderCalender();
                    node.calendarid = calendar.Id;
                    node.calendarname = calendar.Title;
                    node.accountname = calendar.AccountName;
                    node.accounttype = calendar.AccountType;
                    goto case DataItemState.Modified;
                case DataItemState.Modified:
                    // When the node carries reminder offsets, the alerts are rebuilt from them.
                    // Each alert is the due time minus its minutes: a due time of 09:00 with 15
                    // minutes gives 08:45. Its ticks are relabelled as local time before
                    // conversion to a UTC timestamp.
                    if (node.reminders != null && node.reminders.Length > 0)
                    {
                        List<CalendarAlertTimeNode> alarms = new List<CalendarAlertTimeNode>();
                        foreach (CalendarReminderNode item in node.reminders)
                        {
                            DateTime value = this.DueTime.AddMinutes(-item.minutes);
                            long v = AndroidUtils.DateTimeToUTC(new DateTime(value.Ticks, DateTimeKind.Local));//本地时间转换为UTC时间戳
                            alarms.Add(new CalendarAlertTimeNode() { alarmtime = v });
                        }
                        node.alerts = alarms.ToArray();
                    }
                    break;

            }
            return node;
        }

        #region IReminder Members

        /// <summary>
        /// The IReminder properties keep no state of their own; each one reads and writes the
        /// matching Record field.
        /// </summary>
        public string Description
        {
            get
            {
                return Record.Description;
            }
            set
            {
                Record.Description = value;
            }
        }

        public DateTime DueTime
        {
            get
            {
                return Record.DueTime;
            }
            set
            {
                Record.DueTime = value;
            }
        }

        public DateTime CompletionTime
        {
            get
            {
                return Record.CompletionTime;
            }
            set
            {
                Record.CompletionTime = value;
            }
        }

        public ReminderRepeatType Repeat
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

        public int RepeatInterval
        {
            get
            {
                return Record.RepeatInterval;
            }
            set
            {
                Record.RepeatInterval = value;
            }
        }

        public int RepeatCount
        {
            get
            {
                return Record.RepeatCount;
            }
            set
            {
                Record.RepeatCount = value;
            }
        }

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

        public ReminderRepeatWeekOfMonth RepeatWeekOfMonth
        {
            get
            {
                return Record.RepeatWeekOfMonth;
            }
            set
            {
                Record.RepeatWeekOfMonth = value;
            }
        }

        public DayOfWeek RepeatWeekDay
        {
            get
            {
                return Record.RepeatWeekDay;
            }
            set
            {
                Record.RepeatWeekDay = value;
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

        public ReminderPriorityLevel Priority
        {
            get
            {
                return Record.Priority;
            }
            set
            {
                Record.Priority = value;
            }
        }

        public string List
        {
            get
            {
                return Record.List;
            }
            set
            {
                Record.List = value;
            }
        }

        public string LocationTitle
        {
            get
            {
                return Record.LocationTitle;
            }
            set
            {
                Record.LocationTitle = value;
            }
        }

        public string Location
        {
            get
            {
                return Record.Location;
            }
            set
            {
                Record.Location = value;
            }
        }

        #endregion

        #region ITitledObject Members

        public string Title
        {
            get
            {
                return Record.Title;
            }
            set
            {
                Record.Title = value;
            }
        }

        #endregion

        #region ITimeObject Members

        public DateTime AddedTime
        {
            get
            {
                return Record.AddedTime;
            }
            set
            {
                Record.AddedTime = value;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return Record.ModifiedTime;
            }
            set
            {
                Record.ModifiedTime = value;
            }
        }

        #endregion

        #region IIntIdKeyDataItem Members

        /// <summary>
        /// An Id of 0 marks an item not yet stored on the device; GetSaveTask relies on this for
        /// deletions.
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
        #endregion
    }
}
