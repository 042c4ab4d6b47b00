/*
 * Converts Android calendar events between the device's node form and an in-memory record, and
 * builds the queries that push adds, edits and deletes back to the device. A CalendarEvent wraps a
 * CalRecord plus a reminder list and an attendee list. The node constructor fills all three from a
 * CalendarEventNode, and ToNode turns them back into a node, adding alarm times taken from the
 * reminders. GetSaveTask wraps that node in a set packet chosen by ItemState, and on a successful
 * reply OnAddItem copies the device-assigned ids back and marks everything unchanged. Repeat
 * settings travel both ways between an EventRepeatType value and an RRULE string.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Base;
using ZALRELIN.Device;
using System.Globalization;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android
{
    class CalendarEvent : BaseCalendarEvent<CalendarEvent.CalRecord>, ICalendarEvent, IMobileItemSync
    {
        #region class defination
        /// <summary>
        /// Field store for one event; FromNode and ToNode are the only conversions to and from the
        /// wire node, and GetRRule and ParseRRule handle the repeat rule in each direction.
        /// </summary>
        public class CalRecord : BaseCalendarEventRecord
        {
            /// <summary>
            /// ParseRRule runs first and writes repeat, interval, until time and count back into
            /// the node itself, so the assignments below read values derived from rrule. When rrule
            /// is empty, the node's own repeat fields are used as sent.
            /// </summary>
            public void FromNode(CalendarEventNode node)
            {
                if (!string.IsNullOrEmpty(node.rrule))
                {
                    ParseRRule(node.rrule, node);
                }

                Id = node.id;

                Title = node.name;
                Place = node.place;
                Description = node.desc;
                CalendarId = node.calendarid;
                CalendarName = node.calendarname;
                Repeat = EventRepeatTypeHelper.ToRepeatType(node.repeat);

                Transparency = (CalendarEventTransparency)node.transparency;
                Interval = node.interval;
                // originalid arrives as a string; null or empty maps to 0, and a non-numeric value
                // makes int.Parse throw out of FromNode.
                OriginID = string.IsNullOrEmpty(node.originalid) ? 0 : int.Parse(node.originalid);
                RepeatCount = node.repeatcount;

                AccountName = node.accountname;
                AccountType = node.accounttype;
                SyncId = node.syncid;

                // Any nonzero flag counts as true, for both allday and hasalarm.
                AllDay = node.allday != 0;
                HasAlarm = node.hasalarm != 0;
                Visibility = (CalendarEventVisibility)node.visibility;

                Status = (CalendarEventStatus)node.status;
                TimeZone = node.timezone;
                // The parsed duration is the only source of the end time when the node carries no
                // endtime.
                Duration = AndroidUtils.DurationFromString(node.duration);

                StartTime = DateTimeUtils.DateTimeFrom1970M(node.starttime);
                RepeatUtilTime = node.repeatuntiltime;
                // An endtime of 0 means the node sent only a duration, so the end is start plus
                // duration, for example a 09:00 start with a one-hour duration gives 10:00. For
                // all-day events the result is kept only when it is not DateTime.MinValue;
                // otherwise EndTime keeps its previous value.
                if (node.endtime == 0)
                {
                    if (AllDay)
                    {
                        var endTime = StartTime + Duration;
                        if (endTime != DateTime.MinValue)
                        {
                            EndTime = endTime;
                        }
                    }
                    else
                    {
                        EndTime = StartTime + Duration;
                    }
                }
                else
                {
                    EndTime = DateTimeUtils.DateTimeFrom1970M(node.endtime);
                }
            }

            /// <summary>
            /// Only Add and Modified fill the event fields; Deleted and any other state send just
            /// the id. Any exception inside returns the partly filled node instead of propagating.
            /// As a side effect the time zone finally sent is written back into the record.
            /// </summary>
            public CalendarEventNode ToNode(CalendarEvent owner, DataItemState state)
            {
                CalendarEventNode node = new CalendarEventNode();
                node.id = Id;

                try
                {
                    switch (state)
                    {
                        case DataItemState.Add:
                        case DataItemState.Modified:
                            node.name = Title;
                            // The C# literal matches two backslashes followed by n; each such
                            // sequence becomes a space. Null or empty Place is sent as an empty
                            // string.
                            node.place = !string.IsNullOrEmpty(Place) ? Place.Replace("\\\\n", " ") : string.Empty;
                            // The node has a single description field, so Notes is prepended:
                            // Notes "a" and Description "b" become "a", a newline, then "b".
                            node.desc = !string.IsNullOrEmpty(Notes) ? Notes + Environment.NewLine + Description : Description;
                            node.calendarid = CalendarId;
                            node.calendarname = CalendarName;
                            node.repeat = EventRepeatTypeHelper.ToEventRepeatType(Repeat);
                            node.repeatuntiltime = RepeatUtilTime;
                            node.accountname = AccountName;
                            node.accounttype = AccountType;
                            node.allday = AllDay ? 1 : 0;
                            // The alarm flag is derived from the owner's reminder list, not from
                            // the record's HasAlarm value.
                            node.hasalarm = (owner.Reminders != null && owner.Reminders.Count > 0) ? 1 : 0;
                            node.visibility = (int)Visibility;
                            node.status = (EventStatus)Status;
                            node.duration = AndroidUtils.DurationToString(Duration);
                            node.transparency = (int)Transparency;
                            node.interval = Interval;
                            // Both the until time and the start are passed in UTC, so the weekday
                            // used in BYDAY is the UTC weekday of the start.
                            node.rrule = GetRRule(node.repeatuntiltime.ToUniversalTime(), node.interval, StartTime.ToUniversalTime(), node.repeat);
                            node.originalid = OriginID > 0 ? OriginID.ToString() : null;

                            // All-day events are cut to UTC midnights: the start becomes the UTC
                            // date of StartTime and the end becomes the day after the UTC date of
                            // EndTime.
                            if (AllDay)
                            {
                                node.starttime = AndroidUtils.DateTimeToUTC(StartTime.ToUniversalTime().Date);
                                node.endtime = AndroidUtils.DateTimeToUTC(EndTime.ToUniversalTime().AddDays(1).Date);

                                // The trim applies only when the end lies after the start and the
                                // span is a whole number of days in milliseconds.
                                if (node.endtime > node.starttime && (node.endtime - node.starttime) % (24 * 60 * 60 * 1000) == 0)
                                {
                                    //Android管理
                                    //当全天事件为一天时，开始时间为2011-5-2日 00：00：00，结束时间为 2011-5-3 00：00：00 - 1000
                                    node.endtime -= 1000;
                                }
                                // All-day events always go out with the "UTC" zone, matching the
                                // midnight conversion above.
                                node.timezone = "UTC";
                            }
                            else
                            {
                                // Timed events keep their exact instants, and the zone falls back
                                // in order: the record's TimeZone, then the device's reported
                                // zone, then "UTC".
                                node.starttime = AndroidUtils.DateTimeToUTC(StartTime);
                                node.endtime = AndroidUtils.DateTimeToUTC(EndTime);
                                node.timezone = TimeZone;

                                if (StringUtils.IsNullOrWhiteSpace(node.timezone))
                                {
                                    node.timezone = owner.owner.Device.DeviceInfo.TimeZone;
                                }

                                if (StringUtils.IsNullOrWhiteSpace(node.timezone))
                                {
                                    node.timezone = "UTC";
                                }
                            }

                            // The record takes the zone that was actually sent, so a later save
                            // repeats the same value.
                            TimeZone = node.timezone;
                            break;
                        case DataItemState.Deleted:
                            break;
                        default:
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
            /// Builds the RRULE from optional pieces. UNTIL is omitted when the until date is
            /// DateTime.MinValue, and COUNT and INTERVAL only appear when above 1. Example:
            /// everyWeek with a Wednesday start, interval 1, RepeatCount 0 and no until time gives
            /// "FREQ=WEEKLY;WKST=SU;BYDAY=WE".
            /// </summary>
            private string GetRRule(DateTime repertTime, int interval, DateTime start, EventRepeatType repeat)
            {
                // In this custom format T and Z are not specifiers and are copied as literal
                // characters; ParseRRule strips them again when reading.
                string repeatPartOne = repertTime.Date == DateTime.MinValue ? string.Empty : string.Format("UNTIL={0};", repertTime.ToString("yyyyMMddTHHmmssZ"));
                string weekDayTwo = string.Empty;
                // Two-letter RRULE weekday code of the start, used by the weekly and month-week
                // rules.
                switch (start.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        weekDayTwo = "MO";
                        break;
                    case DayOfWeek.Tuesday:
                        weekDayTwo = "TU";
                        break;
                    case DayOfWeek.Wednesday:
                        weekDayTwo = "WE";
                        break;
                    case DayOfWeek.Thursday:
                        weekDayTwo = "TH";
                        break;
                    case DayOfWeek.Friday:
                        weekDayTwo = "FR";
                        break;
                    case DayOfWeek.Saturday:
                        weekDayTwo = "SA";
                        break;
                    case DayOfWeek.Sunday:
                        weekDayTwo = "SU";
                        break;
                    default:
                        break;
                }
                string repeatPartThree = "WKST=SU";
                string repeatPartFour = interval > 1 ? string.Format("INTERVAL={0};", interval) : "";
                // RepeatCount is read from the record, not passed in like the other values.
                string repeatPartFive = RepeatCount > 1 ? string.Format("COUNT={0};", RepeatCount) : "";

                switch (repeat)
                {
                    case EventRepeatType.once:
                        // A one-off event, and any repeat value not listed below, yields null, so
                        // the node carries no rrule.
                        return null;
                    case EventRepeatType.everyDay:
                        return "FREQ=DAILY;" + repeatPartFive + repeatPartFour + repeatPartOne + repeatPartThree;
                    case EventRepeatType.everyWorkingDay:
                        return "FREQ=WEEKLY;" + repeatPartFive + repeatPartOne + repeatPartFour + repeatPartThree + ";BYDAY=" + "MO,TU,WE,TH,FR";
                    case EventRepeatType.everyWeek:
                        return "FREQ=WEEKLY;" + repeatPartFive + repeatPartOne + repeatPartFour + repeatPartThree + ";BYDAY=" + weekDayTwo;
                    case EventRepeatType.every2Week:
                        // This case always writes INTERVAL=2 and ignores the interval argument.
                        return "FREQ=WEEKLY;" + repeatPartFive + repeatPartOne + "INTERVAL=2;" + repeatPartThree + ";BYDAY=" + weekDayTwo;
                    case EventRepeatType.everyMonthWeek:
                        // Ordinal week of the month is the day divided by 7, rounded up. Day 15
                        // gives 2 plus 1 = 3, so BYDAY becomes for example "3TU"; day 14 gives
                        // exactly 2.
                        int byMonthDay = (start.Day / 7) + ((start.Day % 7 > 0) ? 1 : 0);
                        return "FREQ=MONTHLY;" + repeatPartFive + repeatPartOne + repeatPartFour + repeatPartThree + ";BYDAY=" + byMonthDay + weekDayTwo;
                    case EventRepeatType.everyMonth:
                        // Monthly repeat is pinned to the start's day number, and yearly adds the
                        // start's month as well.
                        return "FREQ=MONTHLY;" + repeatPartFive + repeatPartOne + repeatPartFour + repeatPartThree + ";BYMONTHDAY=" + start.Day;
                    case EventRepeatType.everyYear:
                        return "FREQ=YEARLY;" + repeatPartFive + repeatPartOne + repeatPartFour + repeatPartThree + string.Format(";BYMONTHDAY={0};BYMONTH={1}", start.Day, start.Month);
                    default:
                        break;
                }
                return null;
            }

            /// <summary>
            /// Splits the rule on ';' and keeps only FREQ, UNTIL, INTERVAL, BYDAY and COUNT; other
            /// keys are ignored. Results go straight into the node. Repeat is reset to once first,
            /// so an unknown or missing FREQ leaves a one-off event.
            /// </summary>
            private void ParseRRule(string value, CalendarEventNode node)
            {
                try
                {
                    node.repeat = EventRepeatType.once;

                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    string[] rrules = value.Split(new char[] { ';' });
                    string freq = "FREQ=";
                    string until = "UNTIL=";
                    string interval = "INTERVAL=";
                    string byday = "BYDAY=";
                    string count = "COUNT=";
                    string freqValue = null;
                    string intervalValue = null;
                    string bydayValue = null;
                    foreach (string rule in rrules)
                    {
                        // Each part has its own try, so one malformed part is logged and the
                        // remaining parts are still read.
                        try
                        {
                            if (rule.StartsWith(freq))
                            {
                                freqValue = rule.Substring(freq.Length);
                            }
                            else if (rule.StartsWith(until))
                            {
                                string untilStringValue = rule.Substring(until.Length);
                                // The date-time form has T and Z removed and must then be exactly
                                // 14 digits; if that fails, TryParseExact leaves repeatuntiltime
                                // at DateTime.MinValue. The date-only form uses ParseExact, which
                                // throws on bad input and is caught per part.
                                if (untilStringValue.Contains("T") || untilStringValue.Contains("Z"))
                                {
                                    //20110607T145959Z
                                    untilStringValue = untilStringValue.Replace("T", string.Empty).Replace("Z", string.Empty);
                                    DateTime.TryParseExact(untilStringValue, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out node.repeatuntiltime);
                                }
                                else
                                {
                                    node.repeatuntiltime = DateTime.ParseExact(untilStringValue, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                                }
                            }
                            else if (rule.StartsWith(interval))
                            {
                                intervalValue = rule.Substring(interval.Length);
                            }
                            else if (rule.StartsWith(byday))
                            {
                                bydayValue = rule.Substring(byday.Length);
                            }
                            else if (rule.StartsWith(count))
                            {
                                int countValue = 0;
                                // An unparsable COUNT leaves the node's repeatcount unchanged.
                                if (int.TryParse(rule.Substring(count.Length), out countValue))
                                {
                                    node.repeatcount = countValue;
                                }
                            }
                        }
                        catch (Exception ee)
                        {
                            Loger.WriteLine("ParseRRule:" + ee.Message, LogLevel.Error);
                        }
                    }

                    string repeatDaily = "DAILY";
                    string repeatWeekly = "WEEKLY";
                    string repeatMonthly = "MONTHLY";
                    string repeatYearly = "YEARLY";

                    // FREQ maps as follows: DAILY to everyDay; WEEKLY with BYDAY exactly
                    // "MO,TU,WE,TH,FR" to everyWorkingDay, otherwise to every2Week if any INTERVAL
                    // was present and to everyWeek if not; MONTHLY to everyMonthWeek with BYDAY
                    // and to everyMonth without; YEARLY to everyYear. For example
                    // "FREQ=WEEKLY;INTERVAL=3;BYDAY=MO" yields every2Week with interval 3.
                    if (repeatDaily.Equals(freqValue))
                    {
                        node.repeat = EventRepeatType.everyDay;
                    }
                    else if (repeatWeekly.Equals(freqValue))
                    {
                        string everyWorkingDay = "MO,TU,WE,TH,FR";

                        if (everyWorkingDay.Equals(bydayValue))
                        {
                            node.repeat = EventRepeatType.everyWorkingDay;
                        }
                        else
                        {
                            node.repeat = intervalValue == null ? EventRepeatType.everyWeek : EventRepeatType.every2Week;
                        }
                    }
                    else if (repeatMonthly.Equals(freqValue))
                    {
                        node.repeat = bydayValue != null ? EventRepeatType.everyMonthWeek : EventRepeatType.everyMonth;
                    }
                    else if (repeatYearly.Equals(freqValue))
                    {
                        node.repeat = EventRepeatType.everyYear;
                    }

                    // With no INTERVAL part, intervalValue is null, TryParse fails and
                    // node.interval becomes 0.
                    int.TryParse(intervalValue, out node.interval);
                }
                catch (Exception ee)
                {
                    Loger.WriteLine("ParseRRule", ee);
                }
            }
        }
        #endregion

        #region member
        /// <summary>
        /// Provides the session used by Save, the event list searched by OriginID and the device's
        /// time zone used as a fallback.
        /// </summary>
        private CalendarManager owner;
        private CalendarReminderList reminders;
        private CalendarAtteneesList attendees;
        /// <summary>
        /// Starts true and is only set to false by Assign.
        /// </summary>
        private bool isRealCalendarID = true;
        #endregion

        #region constructor
        /// <summary>
        /// Loads an existing event; the child lists are built from the node's reminders and
        /// attendees and start out unchanged.
        /// </summary>
        internal CalendarEvent(CalendarManager owner, CalendarEventNode node)
        {
            this.owner = owner;
            Record.FromNode(node);
            reminders = new CalendarReminderList(node.reminders);
            attendees = new CalendarAtteneesList(node.attendees);
        }

        /// <summary>
        /// A new event gets a random id from a Random seeded with a Guid hash; the id is not
        /// checked against existing events.
        /// </summary>
        internal CalendarEvent(CalendarManager owner)
        {
            this.owner = owner;
            reminders = new CalendarReminderList(null);
            attendees = new CalendarAtteneesList(null);
            Record.Id = new Random(Guid.NewGuid().GetHashCode()).Next();
            Record.Duration = TimeSpan.Zero;
        }
        #endregion

        #region IDataItem Interface
        /// <summary>
        /// Starts the task on the owner's session and returns it, or returns null when there is
        /// nothing to send.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask task = GetSaveTask(completed, userState);
            if (task != null)
            {
                task.Start(owner.Session);
            }
            return task;
        }

        /// <summary>
        /// Add and Modified share OnAddItem, which copies new ids back on the reply. A deleted
        /// event with Id 0 is completed locally with Success and no packet, and null is returned. A
        /// deletion with a real id gets no response callback. Unchanged items return null.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (ItemState)
            {
                case DataItemState.Add:
                    return GetSaveTask(OnAddItem, completed, userState);
                case DataItemState.Deleted:
                    if (Id == 0)
                    {
                        this.AcceptChanges();
                        if (completed != null)
                        {
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                        }
                    }
                    else
                    {
                        return GetSaveTask(null, completed, userState);
                    }
                    break;
                case DataItemState.Modified:
                    return GetSaveTask(OnAddItem, completed, userState);
            }
            return null;
        }

        private IQQueryTask GetSaveTask(IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
        {
            // GetSaveQuery is handed over as a delegate instead of a prebuilt packet.
            return new DataItemDelayIQQueryTask(this, GetSaveQuery, callback, completed, userState);
        }

        /// <summary>
        /// Maps ItemState to add, remove or update; any other state produces no packet. ToNode
        /// reads the same ItemState, so the body matches the action.
        /// </summary>
        private IQPacket GetSaveQuery(IDataItem dataItem)
        {
            MediaAction action = MediaAction.none;
            switch (ItemState)
            {
                case DataItemState.Add:
                    action = MediaAction.add;
                    break;
                case DataItemState.Deleted:
                    action = MediaAction.remove;
                    break;
                case DataItemState.Modified:
                    action = MediaAction.update;
                    break;
            }
            if (action != MediaAction.none)
            {
                return new IQPacket(IQPacketType.set, new CalendarEventQuery(action, this.ToNode()));
            }
            return null;
        }

        /// <summary>
        /// Returns the first event in the owner's list whose OriginID equals id, or null when none
        /// matches or the list is null.
        /// </summary>
        private CalendarEvent GetCalendarEventByOriginID(int id)
        {
            CalendarEvent calendarItem = null;
            if (owner.Events != null)
            {
                foreach (ICalendarEvent item in owner.Events)
                {
                    if (item.OriginID == id)
                    {
                        calendarItem = item as CalendarEvent;
                        break;
                    }
                }
            }
            return calendarItem;
        }

        /// <summary>
        /// Only a response state is handled. Any other outcome leaves the event and its lists in
        /// their changed state, so they are sent again on the next save.
        /// </summary>
        private void OnAddItem(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                var result = e.GetResponse<CalendarEventResponse>();

                if (result.items != null)
                {
                    foreach (var item in result.items)
                    {
                        // A returned item with an oldid means the device reassigned the id: every
                        // event whose OriginID pointed at the old id is redirected to the new one,
                        // and this record takes the new id.
                        if (item.id != 0)
                        {
                            //兼容Android 2.3（GB）
                            //旧的ID和新ID一样（仅仅是修改操作获取不了真正的新ID，而客户端二进制文件未删除，导致一个重新分配了ID，但仍然存在的二进制文件）
                            if (item.oldid != 0 && item.id != 0) 
                            {
                                var calendarItem = GetCalendarEventByOriginID(item.oldid);
                                if (calendarItem != null)
                                {
                                    calendarItem.OriginID = item.id;
                                }
                                //修改操作最后刷新
                                Record.Id = item.id;
                            }

                            // Attendees that were given new ids on the device are matched by their
                            // old id and renumbered locally.
                            if (item.attendees != null)
                            {
                                foreach (var attendee in item.attendees)
                                {
                                    if (attendee.oldid != 0)
                                    {
                                        var calendarItem = attendees.Find(attendee.oldid);
                                        calendarItem.Record.id = attendee.id;
                                    }
                                }
                            }
                        }
                    }
                }
                // The lists are accepted before the event itself, so the event and all its
                // children are marked unchanged together.
                this.reminders.AcceptChanges();
                this.attendees.AcceptChanges();
                this.AcceptChanges();
            }
        }

        #endregion

        #region IDataNodeConvertible Interface
        /// <summary>
        /// The child lists contribute only the items returned by GetSubChanges for the event's
        /// state. One alert node is produced per reminder node sent. For example, a 10:00 start
        /// with a 15-minute reminder gives an alarm at 09:45.
        /// </summary>
        public CalendarEventNode ToNode()
        {
            CalendarEventNode node = Record.ToNode(this, ItemState);
            switch (ItemState)
            {
                case DataItemState.Add:
                case DataItemState.Modified:
                    node.reminders = reminders.ToNode(ItemState);
                    node.attendees = attendees.ToNode(ItemState);

                    if (node.reminders!=null && node.reminders.Length>0)
                    {
                        List<CalendarAlertTimeNode> alarms = new List<CalendarAlertTimeNode>();

                        foreach (var reminder in node.reminders)
                        {
                            //计算告警时间，服务端用的是本地时间，而不是UTC时间。

                            DateTime StartTimeAdjustAlarmTime = this.StartTime.AddMinutes(0 - (int)reminder.minutes);
                            // The ticks are re-tagged as Local whatever the original Kind, so the
                            // alarm clock time is converted as if it were local time.
                            DateTime AdjustAlarmTime = new DateTime(StartTimeAdjustAlarmTime.Ticks, DateTimeKind.Local);

                            long alarmTime = AndroidUtils.DateTimeToUTC(AdjustAlarmTime);

                            alarms.Add(new CalendarAlertTimeNode() { alarmtime = alarmTime });
                        }

                        node.alerts = alarms.ToArray();
                    }

                    break;
                default:
                    break;
            }
            return node;
        }
        #endregion

        #region IAssignable Interface
        /// <summary>
        /// Copies another event into this one and normalizes all-day times on the source object
        /// itself before copying. Reminders and attendees from the source are appended to the
        /// existing lists rather than replacing them, and each new item gets a fresh random id.
        /// </summary>
        public virtual void Assign(object src)
        {
            ICalendarEvent s = src as ICalendarEvent;
            if (s != null)
            {
                CalendarName = s.CalendarName;

                // An all-day source with only an end time is set to the UTC date of that end,
                // running for one day.
                if (s.AllDay && s.StartTime == DateTime.MinValue && s.EndTime != DateTime.MinValue)
                {
                    var endTime = s.EndTime.ToUniversalTime().Date;
                    s.StartTime = endTime;
                    s.EndTime = endTime.AddDays(1);
                }
                // An all-day start more than a second after the end is set to its UTC midnight,
                // and the end to one day and one second later. For example, an 08:00 start with no
                // end set becomes 00:00 that day, ending at 00:00:01 the next day.
                if (s.AllDay && s.StartTime != DateTime.MinValue && s.StartTime > s.EndTime.AddSeconds(1))
                {
                    var startTime = s.StartTime.ToUniversalTime().Date;
                    s.StartTime = startTime;
                    s.EndTime = startTime.AddDays(1).AddSeconds(1);
                }

                // A zero source duration is rebuilt from the times, for example 09:00 to 10:30
                // gives 1 h 30 min; if either time is unset, one second is used.
                if (s.Duration == TimeSpan.Zero)
                {
                    if (s.StartTime != DateTime.MinValue && s.EndTime != DateTime.MinValue)
                    {
                        Duration = s.EndTime - s.StartTime;
                    }
                    else
                    {
                        Duration = TimeSpan.FromSeconds(1);
                    }
                }
                else
                {
                    Duration = s.Duration;
                }

                CalendarId = s.CalendarId;
                Id = s.Id;
                CalendarName = s.CalendarName;
                AccountName = s.AccountName;
                AccountType = s.AccountType;
                RepeatUntilTime = s.RepeatUntilTime;
                IsTransparency = s.IsTransparency;
                Place = s.Place;
                Description = s.Description;
                EndTime = s.EndTime;
                AllDay = s.AllDay;
                HasAlarm = s.HasAlarm;
                Notes = s.Notes;
                Repeat = s.Repeat;
                StartTime = s.StartTime;
                Status = s.Status;
                Title = s.Title;
                Visibility = s.Visibility;
                Interval = s.Interval;
                RepeatCount = s.RepeatCount;
                // Marks the copied calendar id as one that did not come from the device.
                IsRealCalendarID = false;

                OriginID = s.OriginID;

                if (s.Reminders != null)
                {
                    foreach (var item in s.Reminders)
                    {
                        // Negative reminder offsets are clamped to 0 minutes.
                        long minute = item.Minutes <= 0 ? 0 : item.Minutes;
                        reminders.Add(new CalendarReminderItem(minute));
                    }
                }

                if (s.Attendees != null)
                {
                    foreach (var item in s.Attendees)
                    {
                        attendees.Add(new CalendarAttendeeItem(item.Name, item.Email));
                    }
                }
            }
        }
        #endregion

        #region Extended properties
        public bool IsRealCalendarID
        {
            get { return isRealCalendarID; }
            set { isRealCalendarID = value; }
        }
        #endregion

        #region ICalendarEventData 成员
        public ICalendarReminderList Reminders
        {
            get { return reminders; }
        }

        public ICalendarAttendeeList Attendees
        {
            get { return attendees; }
        }
        #endregion
    }

    /// <summary>
    /// One reminder, stored as minutes before the event start, with an id used to match it against
    /// device nodes.
    /// </summary>
    class CalendarReminderItem : DataItem<CalendarReminderItem.ReminderRecord>, ICalendarReminderItem
    {
        public class ReminderRecord : DataRecord
        {
            public int id;
            public long minutes;

            public void FromNode(CalendarReminderNode node)
            {
                id = node.id;
                minutes = node.minutes;
            }
        }

        public CalendarReminderItem(long minutes)
        {
            // A new reminder gets a random id from a Guid-seeded Random.
            Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
            Record.minutes = minutes;
        }

        public CalendarReminderItem(CalendarReminderNode node)
        {
            Record.FromNode(node);
        }

        public CalendarReminderNode ToNode()
        {
            CalendarReminderNode node = new CalendarReminderNode();
            node.id = Id;
            // Add tags the node as Add and falls through to fill minutes; Modified sends minutes
            // with no state tag; Deleted sends the id with Remove; any other state sends only the
            // id.
            switch (ItemState)
            {
                case DataItemState.Add:
                    node.state = DataUpdateState.Add;
                    goto case DataItemState.Modified;
                case DataItemState.Modified:
                    node.minutes = Minutes;
                    break;
                case DataItemState.Deleted:
                    node.state = DataUpdateState.Remove;
                    break;
            }
            return node;
        }

        public int Id
        {
            get { return Record.id; }
        }

        public long Minutes
        {
            get { return Record.minutes; }
            set { Record.minutes = value; }
        }
    }

    /// <summary>
    /// Reminders loaded from nodes are accepted right after being added, so only later edits count
    /// as changes. Add(minutes) does not call AcceptChanges.
    /// </summary>
    class CalendarReminderList : DataItemList<CalendarReminderItem, ICalendarReminderItem>, ICalendarReminderList
    {
        public CalendarReminderList(CalendarReminderNode[] nodes)
        {
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    CalendarReminderItem item = new CalendarReminderItem(node);
                    ListAdd(item);
                    item.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// One node is produced per item that GetSubChanges returns for the state; the result is an
        /// empty array, never null, when nothing changed.
        /// </summary>
        public CalendarReminderNode[] ToNode(DataItemState state)
        {
            List<CalendarReminderNode> list = new List<CalendarReminderNode>();
            foreach (var item in GetSubChanges(state))
            {
                list.Add(item.ToNode());
            }
            return list.ToArray();
        }

        public ICalendarReminderItem Add(long minutes)
        {
            CalendarReminderItem item = new CalendarReminderItem(minutes);
            this.Add(item);
            return item;
        }

        ICalendarReminderItem ICalendarReminderList.Find(int id)
        {
            return Find(id);
        }

        /// <summary>
        /// Linear search that returns the first reminder with the id, or null.
        /// </summary>
        public CalendarReminderItem Find(int id)
        {
            foreach (var item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One attendee with name and email, numbered like reminders so device-assigned ids can be
    /// matched later.
    /// </summary>
    class CalendarAttendeeItem : DataItem<CalendarAttendeeItem.AttendeeRecord>, ICalendarAttendeeItem
    {
        public class AttendeeRecord : DataRecord
        {
            public int id;
            public string name;
            public string email;

            public void FromNode(CalendarAttendeeNode node)
            {
                id = node.id;
                name = node.name;
                email = node.email;
            }
        }

        public CalendarAttendeeItem(string name, string email)
        {
            // A new attendee gets a random id; OnAddItem replaces it when the device reports an
            // oldid.
            Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
            Record.name = name;
            Record.email = email;
        }

        public CalendarAttendeeItem(CalendarAttendeeNode node)
        {
            Record.FromNode(node);
        }

        public CalendarAttendeeNode ToNode()
        {
            CalendarAttendeeNode node = new CalendarAttendeeNode();
            node.id = Id;
            // Same state rules as reminders: Add falls through to also send name and email, and
            // Deleted sends only the id with Remove.
            switch (ItemState)
            {
                case DataItemState.Add:
                    node.state = DataUpdateState.Add;
                    goto case DataItemState.Modified;
                case DataItemState.Modified:
                    node.name = Name;
                    node.email = Email;
                    break;
                case DataItemState.Deleted:
                    node.state = DataUpdateState.Remove;
                    break;
            }
            return node;
        }

        public int Id
        {
            get { return Record.id; }
        }

        public string Name
        {
            get { return Record.name; }
            set { Record.name = value; }
        }

        public string Email
        {
            get { return Record.email; }
            set { Record.email = value; }
        }
    }

    /// <summary>
    /// Loaded attendees are accepted at once, as in the reminder list.
    /// </summary>
    class CalendarAtteneesList : DataItemList<CalendarAttendeeItem, ICalendarAttendeeItem>, ICalendarAttendeeList
    {
        public CalendarAtteneesList(CalendarAttendeeNode[] nodes)
        {
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    CalendarAttendeeItem item = new CalendarAttendeeItem(node);
                    ListAdd(item);
                    item.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// One node is produced per changed attendee; the result is an empty array when nothing
        /// changed.
        /// </summary>
        public CalendarAttendeeNode[] ToNode(DataItemState state)
        {
            List<CalendarAttendeeNode> list = new List<CalendarAttendeeNode>();
            foreach (var item in GetSubChanges(state))
            {
                list.Add(item.ToNode());
            }
            return list.ToArray();
        }

        public ICalendarAttendeeItem Add(string name, string email)
        {
            CalendarAttendeeItem item = new CalendarAttendeeItem(name, email);
            this.Add(item);
            return item;
        }

        ICalendarAttendeeItem ICalendarAttendeeList.Find(int id)
        {
          return  Find(id);
        }

        /// <summary>
        /// Returns the first attendee with the id, or null.
        /// </summary>
        public CalendarAttendeeItem Find(int id)
        {
            foreach (var item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
