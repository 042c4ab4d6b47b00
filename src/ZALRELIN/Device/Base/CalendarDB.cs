/*
 * Reads and writes an SQLite calendar database whose path and OS version are given to the
 * CalendarDB constructor. Reads join CalendarItem, Location, Recurrence and Calendar rows, or read
 * Alarm rows, into the DBCalendarEvent and DBCalendarReminderItem row classes, then copy them into
 * Base* records, turning stored date numbers into DateTime with DateTimeFrom2001. Writes go
 * through SaveCalendar or SaveEvents: each event row is inserted first, and its new ROWID then
 * keys its recurrence, alarm, occurrence cache and location rows. One lazily created SqliteHelper
 * serves every call; the save and clear methods close it when they finish, and Dispose closes it
 * too.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using ZALRELIN.Common.Data;
using System.Data;

using System.Data.SQLite;

namespace ZALRELIN.Device.Base
{
    public class CalendarDB : ICalendarDB, IDisposable
    {
        #region const
        /// <summary>
        /// Dates are cast to double so they fit the double fields of DBCalendarEvent. The left
        /// joins keep items that have no location, recurrence or calendar; those columns then come
        /// back null. An item with two matching Location or Recurrence rows comes back once per
        /// match.
        /// </summary>
        private const string SELECT_CALENDAR_ITEM = "select a.RowId as ID,a.summary,a.description,a.start_tz,cast(a.start_date as double) as start_date,cast(a.end_date as double) as end_date," +
                                                                "a.all_day,a.calendar_id,a.url,a.birthday_id,a.hidden,a.availability, a.has_recurrences,a.has_attendees,a.priority,cast(a.due_date as double) as due_date,a.due_all_day,cast(a.completion_date as double) as completion_date," +
                                                                "a.birthday_id, a.orig_item_id,cast(a.orig_date as double) as orig_date, b.Title as Location,c.Frequency,c.Interval,cast(c.End_date as double) as Recurrence_End_Date,d.title as calendarName," +
                                                                "c.count as Recurrence_Cout,c.week_start as weekStart,c.specifier as specifier " +
                                                                " from CalendarItem a left join location b on a.ROWID=b.item_owner_id left join Recurrence c on a.ROWID=c.owner_id left join Calendar d on a.calendar_id=d.ROWID";

        private const string SELECT_ALARM = "select ROWID as ID,Trigger_Date,Trigger_interval,Type,Owner_Id,Proximity,Disabled from Alarm";
        /// <summary>
        /// Same columns as SELECT_ALARM, but the owner is read from calendaritem_owner_id and
        /// aliased to Owner_Id, so both queries fill the same row class.
        /// </summary>
        private const string SELECT_ALART_IOS9 = "select ROWID as ID,Trigger_Date,Trigger_interval,Type,calendaritem_owner_id as Owner_Id,Proximity,Disabled from Alarm";
        /// <summary>
        /// Both accountName and accountType are filled from Store.name. Only calendars whose
        /// supported_entity_types is 4 or 0 are listed, and INSERT_CALENDAR writes 4, so calendars
        /// created here show up in this list.
        /// </summary>
        private const string SELECT_CALENDAR = "select a.ROWID as id,a.Title,a.Flags,a.external_id,a.supported_entity_types as types,b.name as accountName,b.name as accountType " +
                                                                    "from Calendar a left join Store as b on b.ROWID==a.store_id where (supported_entity_types=4 or supported_entity_types=0)";

        private const string INSERT_CALENDAR = "INSERT INTO Calendar(store_id,title,flags,supported_entity_types,UUID,color,color_is_display) " +
                                                                    "VALUES(1,@title,0,4,@uuid,'#1BADF8',1)";

        private const string INSERT_LOCATION = "INSERT INTO Location(title,item_owner_id,alarm_owner_id) " +
                                                                    "VALUES(@title,@item_owner_id,0)";

        private const string INSERT_RECURRENCE = "INSERT INTO Recurrence(frequency,interval,week_start,count,end_date,owner_id,UUID) " +
                                                                    " VALUES(@frequency,@interval,7,0,@end_date,@owner_id,@UUID)";

        private const string INSERT_ALARM = "INSERT INTO Alarm(trigger_interval,type,owner_id,external_id,UUID,proximity,disabled,location_id) " +
                                                                    " VALUES(@trigger_interval,0,@owner_id,@UUID,@UUID,0,0,0)";

        /// <summary>
        /// location_id is written as 0 here and set later by InsertEvents, once the Location row
        /// exists and its ROWID is known.
        /// </summary>
        private const string INSERT_EVENT = "INSERT INTO CalendarItem(summary,location_id,description,start_date,start_tz,end_date,all_day,calendar_id,orig_item_id,organizer_id,self_attendee_id, " +
                                                                        "status,availability,privacy_level,url,sequence_num,birthday_id,modified_properties,external_tracking_status,unique_identifier,hidden, " +
                                                                        "has_recurrences,has_attendees,UUID,entity_type,priority,due_all_day,creation_date) " +
                                                                        "values(@summary,0,@description,@start_date,null,@end_date,@all_day,@calendar_id,0,0,0,0,0,0,@url,0,0,0,0,@unique_identifier,0, " +
                                                                        "@has_recurrences,@has_attendees,@UUID,2,0,@due_all_day,@creation_date)";

        private const string INSERT_OCCURRENCE = "INSERT INTO OccurrenceCache(day,event_id,calendar_id,store_id,occurrence_date,occurrence_start_date,occurrence_end_date) " +
                                                                    " VALUES(@day,@event_id,@calendar_id,1,@occurrence_date,@occurrence_start_date,@occurrence_end_date)";

        #endregion

        #region fields

        /// <summary>
        /// Created on first use by SQLHelper and shared by every query and insert;
        /// GetLastInsertRowId reads from this same helper.
        /// </summary>
        private SqliteHelper sqlHelper = null;
        private string dbPath = null;
        /// <summary>
        /// Only Major is read: a value of 9 or more switches the alarm owner column.
        /// </summary>
        private Version osVersion;
        private Dictionary<string, string> _properties = null;

        #endregion

        #region cstor

        public CalendarDB(Version IOSVersion, string calendarDBPath)
        {
            this.osVersion = IOSVersion;
            this.dbPath = calendarDBPath;
        }

        #endregion

        #region props

        private SqliteHelper SQLHelper
        {
            get
            {
                // Lazy creation: no file is opened until the first query, so constructing
                // CalendarDB never touches the database.
                if (this.sqlHelper == null)
                    this.sqlHelper = new SqliteHelper(this.DBPath);

                return sqlHelper;
            }
        }

        private Dictionary<string, string> Properties
        {
            get
            {
                // An empty dictionary counts as not loaded, so a table with no rows is queried
                // again on every access.
                if (this._properties == null || this._properties.Count == 0)
                {
                    DataTable dt = this.SQLHelper.ExecuteDataTable("SELECT key,value FROM _SqliteDatabaseProperties");

                    if (dt != null)
                    {
                        // Sized to the row count. When the query returns null, the previous
                        // dictionary, or null, is returned.
                        this._properties = new Dictionary<string, string>(dt.Rows.Count);

                        foreach (DataRow dr in dt.Rows)
                        {
                            // Dictionary.Add throws on a repeated key; the catch keeps the first
                            // value and skips the later one.
                            try
                            {
                                this._properties.Add(dr[0].ToString(), dr[1].ToString());
                            }
                            catch
                            { }
                        }
                    }
                }

                return this._properties;
            }
        }
        #endregion

        #region db ops

        public string DBPath
        {
            get
            {
                return dbPath;
            }
        }

        public Version IOSVersion
        {
            get
            {
                return osVersion;
            }
        }

        public IList<BaseCalendarRecord> GetCalendarList()
        {
            return SQLHelper.ExecuteDataList<BaseCalendarRecord>(SELECT_CALENDAR);
        }

        public IList<BaseCalendarEventRecord> GetCalendarEventList()
        {
            // Rows are read through SqliteRowReader as the loop enumerates it, and each row is
            // copied into a new BaseCalendarEventRecord.
            SqliteRowReader<DBCalendarEvent> list = SQLHelper.ExecuteDataReader<DBCalendarEvent>(SELECT_CALENDAR_ITEM);
            List<BaseCalendarEventRecord> listResult = new List<BaseCalendarEventRecord>();
            foreach (DBCalendarEvent item in list)
            {
                BaseCalendarEventRecord ce = new BaseCalendarEventRecord();
                ce.Id = item.ID;
                // Any nonzero all_day counts as all day.
                ce.AllDay = item.all_day == 0 ? false : true;
                ce.CalendarId = item.calendar_id;
                ce.CalendarName = item.calendarName;
                ce.Description = item.description;
                ce.Duration = TimeSpan.Zero;
                ce.Transparency = CalendarEventTransparency.Unknown;
                ce.Notes = item.description;
                ce.Place = item.Location;
                // The repeat kind is rebuilt from the Recurrence frequency, interval and
                // specifier; items with no Recurrence row get whatever CalendarCommon returns for
                // the null-joined values.
                ce.Repeat = CalendarCommon.GetCalendarEventRepeatType(item.Frequency, item.Interval, item.specifier);
                ce.Interval = item.Interval;
                if (!string.IsNullOrEmpty(item.start_tz) && !item.start_tz.ToLower().Contains("float"))
                {
                    ce.StartTime = DateTimeUtils.DateTimeFrom2001(item.start_date);
                    ce.EndTime = DateTimeUtils.DateTimeFrom2001(item.end_date);
                    ce.OriginDate = DateTimeUtils.DateTimeFrom2001(item.orig_date);
                    ce.RepeatUtilTime = DateTimeUtils.DateTimeFrom2001(item.Recurrence_End_Date);
                }
                else
                {
                    ce.StartTime = DateTimeUtils.DateTimeFrom2001(item.start_date);
                    ce.EndTime = DateTimeUtils.DateTimeFrom2001(item.end_date);
                    ce.OriginDate = DateTimeUtils.DateTimeFrom2001(item.orig_date);
                    ce.RepeatUtilTime = DateTimeUtils.DateTimeFrom2001(item.Recurrence_End_Date);
                }
                // Status, visibility, duration and transparency have no source column and are set
                // to fixed values.
                ce.Status = CalendarEventStatus.Confirmed;
                ce.Title = item.summary;
                ce.Visibility = CalendarEventVisibility.Public;
                // Notes ends up as the URL-decoded url column. UpdateCalendarEvent writes Notes
                // into @url, so notes survive a save and a reload.
                ce.Notes = CalendarCommon.UrlDecode(item.url, System.Text.Encoding.UTF8);
                ce.IsBirthDayEvent = item.birthday_id > 0 ? true : false;
                ce.OriginID = item.orig_item_id;
                ce.RepeatCount = item.Recurrence_Cout;
                // When the recurrence has no end date but has a count, an end date is estimated
                // from the count. Count - 1 is passed because the first occurrence is the start
                // itself.
                if (ce.RepeatUtilTime.Date == DateTime.MinValue && item.Recurrence_Cout > 0)
                {
                    ce.RepeatUtilTime = GetRepeatUtilTime(ce.StartTime,ce.Repeat,item.Recurrence_Cout - 1);
                }

                listResult.Add(ce);
            }

            return listResult;
        }

        /// <summary>
        /// Adds count fixed-length periods to start, counted in seconds: one day for Daily and
        /// Weekdays, 7 days for Weekly, 31 for Monthly and 365 for Yearly. For example, Weekly with
        /// count 2 gives start + 2 × 7 × 86400 seconds, which is 14 days later. Any other type
        /// returns start unchanged.
        /// </summary>
        private DateTime GetRepeatUtilTime(DateTime start, CalendarEventRepeatType type,int count)
        {
            DateTime result = start;
            long day = 60 * 60 * 24;

            switch (type)
            {
                case CalendarEventRepeatType.Daily:
                case CalendarEventRepeatType.Weekdays:

                    result = result.AddSeconds(day * count);

                    break;
                case CalendarEventRepeatType.Weekly:
                    result = result.AddSeconds(day * 7L * count);
                    break;
                case CalendarEventRepeatType.Monthly:
                    result = result.AddSeconds(day * 31L * count);

                    break;
                case CalendarEventRepeatType.Yearly:
                    result = result.AddSeconds(day * 365L * count);

                    break;
            }

            return result;
        }

        public IList<BaseReminderItemRecord> GetCalendarReminderList()
        {
            string alarmSql = SELECT_ALARM;
            // From major version 9 the Alarm table links to its event through
            // calendaritem_owner_id, so the other query text is used.
            if (osVersion.Major >= 9)
            {
                alarmSql = SELECT_ALART_IOS9;
            }
            IList<DBCalendarReminderItem> list = SQLHelper.ExecuteDataList<DBCalendarReminderItem>(alarmSql);

            if (list != null && list.Count > 0)
            {
                List<BaseReminderItemRecord> listResult = new List<BaseReminderItemRecord>(list.Count);

                foreach (DBCalendarReminderItem item in list)
                {
                    BaseReminderItemRecord result = new BaseReminderItemRecord();
                    result.id = item.ID;
                    result.calendarEventId = item.Owner_Id;
                    // Trigger_interval holds seconds and is turned into whole minutes by integer
                    // division. UpdateAlarm stores Minutes × 60, so 900 reads back as 15, while a
                    // stored 90 reads back as 1.
                    result.minutes = item.Trigger_interval / 60;
                    listResult.Add(result);
                }
                return listResult;
            }

            // Returns null, not an empty list, when the Alarm table has no rows.
            return null;
        }

        public bool ClearAll()
        {
            try
            {
                // Runs the statements of CLEARALLSQLS in array order. Any exception, including one
                // thrown while closing, makes the method return false.
                int c = SQLHelper.ExecuteNonQuery(CLEARALLSQLS);
                SQLHelper.Close();

                return c >= 0 ? true : false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The change-tracking tables are emptied first, then alarms, items, locations, recurrences
        /// and the occurrence cache. Calendars are deleted last, apart from those whose title
        /// contains "default" or "birthday"; SQLite LIKE ignores case for ASCII letters.
        /// </summary>
        private string[] CLEARALLSQLS = new string[]{ "delete from AlarmChanges",
                                                      "delete from CalendarItemChanges",
                                                      "delete from RecurrenceChanges", 
                                                      "delete from CalendarChanges",
                                                      "delete from OccurrenceCacheDays", 
                                                      
                                                      "delete from Alarm", 
                                                      "delete from CalendarItem", 
                                                      "delete from Location",
                                                      "delete from Recurrence", 
                                                      "delete from OccurrenceCache",
                                                      "delete from Calendar where title not like '%default%' and title not like '%birthday%'", };

        public bool SaveCalendar(ICalendarList calendarList,ICalendarEventList calendarEventList)
        {
            try
            {
                // Copied into a List so FindAll can pick out each calendar's events.
                List<ICalendarEvent> eventList = new List<ICalendarEvent>(calendarEventList);

                foreach (ICalendar cs in calendarList)
                {
                    // The incoming Id is kept because the calendar gets a new ROWID on insert.
                    // Events are matched on the old Id and written under the new one.
                    long oldId = cs.Id;

                    {
                        long calendarId = UpdateCalendar(cs);
                        
                        // A calendar that fails to insert returns 0, and its events are skipped.
                        // The private insert helpers catch their own errors, so true only means no
                        // exception reached this method.
                        if (calendarId!=0)
                        {
                            InsertEvents(calendarId, eventList.FindAll(t => t.CalendarId == oldId));
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
                return false;
            }
            finally
            {
                // Runs on success and on failure, so each save leaves the helper closed.
                SQLHelper.Close();
            }
        }

        /// <summary>
        /// Inserts events into a calendar the database has already.
        /// </summary>
        public bool SaveEvents(long calendarId, IEnumerable<ICalendarEvent> events)
        {
            try
            {
                InsertEvents(calendarId, events);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
                return false;
            }
            finally
            {
                SQLHelper.Close();
            }
        }

        private void InsertEvents(long calendarId, IEnumerable<ICalendarEvent> events)
        {
            foreach (ICalendarEvent ce in events)
            {
                // The event row must be inserted first: its ROWID is the owner key for all the
                // child rows written below. A failed insert returns 0, and then no child rows are
                // written.
                long eventId = UpdateCalendarEvent(calendarId, ce);

                if (eventId != 0)
                {
                    UpdateRecurrence(eventId, ce);
                    UpdateAlarm(eventId, ce);
                    UpdateOccurrenceCache(calendarId,eventId, ce);
                    long locationId = UpdateLocation(eventId, ce);

                    if (locationId > 0)
                    {
                        // The Location row can only be made after the event exists, so the event's
                        // location_id, inserted as 0, is pointed at it here.
                        SQLHelper.ExecuteNonQuery(string.Format("UPDATE CalendarItem SET location_id={0} WHERE ROWID={1}", locationId, eventId));
                    }
                }
            }
        }

        /// <summary>
        /// Removes an event with its alarms, repeat rule, place and cached occurrences.
        /// </summary>
        public void DeleteEvent(int eventId)
        {
            // One parameter object is reused for all five deletes. The child rows go before the
            // CalendarItem row that owns them.
            SQLiteParameter id = new SQLiteParameter("@id", eventId);
            SQLHelper.ExecuteNonQuery(osVersion.Major >= 9 ? "delete from Alarm where calendaritem_owner_id = @id" : "delete from Alarm where owner_id = @id", id);
            SQLHelper.ExecuteNonQuery("delete from Recurrence where owner_id = @id", id);
            SQLHelper.ExecuteNonQuery("delete from Location where item_owner_id = @id", id);
            SQLHelper.ExecuteNonQuery("delete from OccurrenceCache where event_id = @id", id);
            SQLHelper.ExecuteNonQuery("delete from CalendarItem where ROWID = @id", id);
        }

        /// <summary>
        /// Removes a calendar that holds no events any more.
        /// </summary>
        public void DeleteCalendar(int calendarId)
        {
            // The NOT EXISTS guard makes this a no-op while any CalendarItem still points at the
            // calendar; call DeleteEvent for its events first.
            SQLHelper.ExecuteNonQuery("delete from Calendar where ROWID = @id and not exists (select 1 from CalendarItem where calendar_id = @id)", new SQLiteParameter("@id", calendarId));
        }

        /// <summary>
        /// Always inserts a new row, with store_id fixed to 1 and a fresh upper-case GUID as UUID.
        /// Returns the new ROWID, or 0 when nothing was inserted or an exception was thrown.
        /// </summary>
        private long UpdateCalendar(ICalendar calendar)
        {
            try
            {
                SQLiteParameter paramTitle = new SQLiteParameter("@title", calendar.Title);
                SQLiteParameter paramUuid = new SQLiteParameter("@uuid", Guid.NewGuid().ToString().ToUpper());
                if (SQLHelper.ExecuteNonQuery(CalendarDB.INSERT_CALENDAR, paramTitle, paramUuid) > 0)
                {
                    return SQLHelper.GetLastInsertRowId();
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Inserts one CalendarItem under calendarId and returns its ROWID, or 0 on failure. Times
        /// are stored with ToEpoch2001, the counterpart of DateTimeFrom2001 used when reading.
        /// creation_date is the local time of the call.
        /// </summary>
        private long UpdateCalendarEvent(long calendarId, ICalendarEvent cEvent)
        {
            try
            {
                SQLiteParameter paramSummary = new SQLiteParameter("@summary", cEvent.Title);
                SQLiteParameter paramDesc = new SQLiteParameter("@description", cEvent.Description);
                SQLiteParameter paramEndgDate = new SQLiteParameter("@end_date", cEvent.EndTime.ToEpoch2001());
                SQLiteParameter paramAllDay = new SQLiteParameter("@all_day", cEvent.AllDay ? 1 : 0);
                SQLiteParameter paramCalendarId = new SQLiteParameter("@calendar_id", calendarId);
                SQLiteParameter paramUrl = new SQLiteParameter("@url", cEvent.Notes);
                SQLiteParameter paramUniqueId = new SQLiteParameter("@unique_identifier", Guid.NewGuid().ToString().ToUpper());
                // has_recurrences is 0 when Repeat is 0 or None and 1 otherwise; UpdateRecurrence
                // decides on its own whether a Recurrence row is written.
                SQLiteParameter paramHasRecurrences = new SQLiteParameter("@has_recurrences", (cEvent.Repeat == 0 || cEvent.Repeat == CalendarEventRepeatType.None) ? 0 : 1);
                SQLiteParameter paramHasAttendees = new SQLiteParameter("@has_attendees", DbType.AnsiString);
                SQLiteParameter paramUUID = new SQLiteParameter("@UUID", Guid.NewGuid().ToString().ToUpper());
                SQLiteParameter paramDueAllDay = new SQLiteParameter("@due_all_day", DbType.AnsiString);
                SQLiteParameter paramCreateDate = new SQLiteParameter("@creation_date", DateTime.Now.ToEpoch2001());
                SQLiteParameter paramStartDate = new SQLiteParameter("@start_date", cEvent.StartTime.ToEpoch2001());

                if (SQLHelper.ExecuteNonQuery(CalendarDB.INSERT_EVENT, paramSummary, paramDesc, paramEndgDate, paramAllDay, paramCalendarId,
                                                                        paramUrl, paramUniqueId, paramHasRecurrences, paramHasAttendees, paramUUID, paramDueAllDay,
                                                                        paramCreateDate, paramStartDate) > 0)
                {
                    return SQLHelper.GetLastInsertRowId();
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Writes a Recurrence row only when CalendarCommon maps the repeat kind to a frequency
        /// above 0; otherwise no row is written and the method still returns true. The SQL fixes
        /// week_start to 7 and count to 0.
        /// </summary>
        private bool UpdateRecurrence(long eventId, ICalendarEvent cEvent)
        {
            try
            {
                int frequency = CalendarCommon.GetCalendarEventRepeatTypeValue(cEvent.Repeat);
                if (frequency > 0)
                {
                    SQLiteParameter paramFrequency = new SQLiteParameter("@frequency", frequency);
                    SQLiteParameter paramEndgDate = new SQLiteParameter("@end_date");
                    // DateTime.MinValue means no end date, and is stored as NULL.
                    if (cEvent.RepeatUntilTime == DateTime.MinValue)
                    {
                        paramEndgDate.Value = DBNull.Value;
                    }
                    else
                    {
                        paramEndgDate.Value = cEvent.RepeatUntilTime.ToEpoch2001();
                    }
                    SQLiteParameter paramUUID = new SQLiteParameter("@UUID", System.Guid.NewGuid().ToString().ToUpper());
                    SQLiteParameter paramOwnerId = new SQLiteParameter("@owner_id", eventId);
                    // Biweekly is stored with interval 2; every other kind uses interval 1.
                    SQLiteParameter paramInterval = new SQLiteParameter("@interval", cEvent.Repeat == CalendarEventRepeatType.Biweekly ? 2 : 1);

                    return SQLHelper.ExecuteNonQuery(CalendarDB.INSERT_RECURRENCE, paramFrequency, paramEndgDate, paramUUID, paramOwnerId, paramInterval) > 0 ? true : false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private long UpdateLocation(long eventId, ICalendarEvent cEvent)
        {
            try
            {
                SQLiteParameter paramTitle = new SQLiteParameter("@title", cEvent.Place);
                SQLiteParameter paramEventId = new SQLiteParameter("@item_owner_id", eventId);

                if (SQLHelper.ExecuteNonQuery(CalendarDB.INSERT_LOCATION, paramTitle, paramEventId) > 0)
                {
                    return SQLHelper.GetLastInsertRowId();
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Inserts one Alarm row per reminder. The SQL uses the same fresh GUID for external_id and
        /// UUID. Returns true when there are no reminders.
        /// </summary>
        private bool UpdateAlarm(long eventId, ICalendarEvent cEvent)
        {
            try
            {
                bool allInserted = true;
                if (cEvent.Reminders != null && cEvent.Reminders.Count > 0)
                {
                    foreach (ICalendarReminderItem item in cEvent.Reminders)
                    {
                        // Minutes are stored as seconds, e.g. 15 becomes 900. The 60L multiplier
                        // makes the product a long.
                        SQLiteParameter paramTriggerInterval = new SQLiteParameter("@trigger_interval", item.Minutes * 60L);
                        SQLiteParameter paramEventId = new SQLiteParameter("@owner_id", eventId);
                        SQLiteParameter paramUUID = new SQLiteParameter("@UUID", System.Guid.NewGuid().ToString().ToUpper());

                        int i = SQLHelper.ExecuteNonQuery(CalendarDB.INSERT_ALARM, paramTriggerInterval, paramEventId, paramUUID);

                        // The non-short-circuit & keeps inserting the remaining reminders after
                        // one fails, while still reporting false.
                        allInserted = allInserted & (i > 0 ? true : false);
                    }
                }

                return allInserted;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one OccurrenceCache row per occurrence from the event start up to the repeat end
        /// date. Daily, Weekly, Biweekly, Monthly and Yearly step the dates forward; any other
        /// kind, Weekdays included, writes only the first row. occurrence_start_date is always
        /// NULL.
        /// </summary>
        private bool UpdateOccurrenceCache(long calendarId, long eventId, ICalendarEvent cEvent)
        {
            try
            {
                DateTime startDate = cEvent.StartTime;
                DateTime endDate = cEvent.EndTime;
                DateTime dateUntil = DateTime.Now;
                bool result = true;
                // Events that do not repeat, or that repeat with no end date, get MinValue. The
                // do-while then stops after its first row, so only one occurrence is cached.
                if (cEvent.Repeat == 0 || cEvent.Repeat == CalendarEventRepeatType.None || cEvent.RepeatUntilTime == DateTime.MinValue)
                {
                    dateUntil = DateTime.MinValue;
                }
                else
                {
                    dateUntil = cEvent.RepeatUntilTime.Date;
                }

                // The cache never runs past two years from today, which bounds the loop for end
                // dates far in the future.
                if (dateUntil > DateTime.Today.AddYears(2))
                    dateUntil = DateTime.Today.AddYears(2);

                SQLiteParameter paramEventId = new SQLiteParameter("@event_id", eventId);
                SQLiteParameter paramCalendarId = new SQLiteParameter("@calendar_id", calendarId);
                SQLiteParameter paramOccurrenceStartDate = new SQLiteParameter("@occurrence_start_date", DBNull.Value);

                // A do-while, so the first occurrence is written even when its date is already
                // after dateUntil. Example: weekly, starting on day 1 with the end on day 20,
                // writes days 1, 8 and 15; day 22 is past 20 and the loop ends.
                do
                {
                    SQLiteParameter paramDay = new SQLiteParameter("@day", startDate.Date.ToEpoch2001());
                    SQLiteParameter paramOccDate = new SQLiteParameter("@occurrence_date", startDate.ToEpoch2001());
                    SQLiteParameter paramOccEndDate = new SQLiteParameter("@occurrence_end_date", endDate.ToEpoch2001());
                    int i = SQLHelper.ExecuteNonQuery(CalendarDB.INSERT_OCCURRENCE, paramEventId, paramCalendarId, paramOccurrenceStartDate, paramDay, paramOccDate, paramOccEndDate);
                    result = result & (i > 0 ? true : false);

                    bool stopRepeating = false;

                    switch (cEvent.Repeat)
                    {
                        case CalendarEventRepeatType.Daily:
                            startDate = startDate.AddDays(1);
                            endDate = endDate.AddDays(1);
                            break;
                        case CalendarEventRepeatType.Weekly:
                            startDate = startDate.AddDays(7);
                            endDate = endDate.AddDays(7);
                            break;
                        case CalendarEventRepeatType.Biweekly:
                            startDate = startDate.AddDays(14);
                            endDate = endDate.AddDays(14);
                            break;
                        case CalendarEventRepeatType.Monthly:
                            // AddMonths clamps to the month's last day, and the clamped date is
                            // carried on. A start on the 31st becomes the 28th or 29th in February
                            // and stays on that day afterwards.
                            startDate = startDate.AddMonths(1);
                            endDate = endDate.AddMonths(1);
                            break;
                        case CalendarEventRepeatType.Yearly:
                            startDate = startDate.AddYears(1);
                            endDate = endDate.AddYears(1);
                            break;
                        default:
                            stopRepeating = true;
                            break;
                    }
                    if (stopRepeating) break;
                }
                while (startDate.Date <= dateUntil.Date);

                return result;
            }
            catch
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Closes only a helper that was actually created; nothing happens if the database was
            // never touched.
            if (this.sqlHelper != null)
            {
                this.sqlHelper.Close();
            }
        }
        #endregion
    }
    
    #region model


    /// <summary>
    /// Row shape for SELECT_CALENDAR_ITEM: each field is named after a column or alias of that
    /// query, including the Recurrence_Cout alias.
    /// </summary>
    class DBCalendarEvent
    {
        [Obfuscation]
        public int ID;
        [Obfuscation]
        public int calendar_id;
        [Obfuscation]
        public string calendarName;
        [Obfuscation]
        public string summary;
        [Obfuscation]
        public string description;
        [Obfuscation]
        public string start_tz;
        [Obfuscation]
        public double start_date;
        [Obfuscation]
        public double end_date;
        [Obfuscation]
        public int all_day;
        [Obfuscation]
        public string url;
        [Obfuscation]
        public int birthday_id;
        [Obfuscation]
        public int hidden;
        [Obfuscation]
        public int has_recurrences;
        [Obfuscation]
        public int has_attendees;
        [Obfuscation]
        public int priority;
        [Obfuscation]
        public double due_date;
        [Obfuscation]
        public int due_all_day;
        [Obfuscation]
        public double completion_date;
        [Obfuscation]
        public string Location;
        [Obfuscation]
        public int Frequency;
        [Obfuscation]
        public int Interval;
        [Obfuscation]
        public double Recurrence_End_Date;
        [Obfuscation]
        public int orig_item_id;
        [Obfuscation]
        public double orig_date;
        [Obfuscation]
        public int Recurrence_Cout;
        [Obfuscation]
        public int weekStart;
        [Obfuscation]
        public string specifier;
    }

    /// <summary>
    /// Row shape for SELECT_ALARM and SELECT_ALART_IOS9; both queries alias the owner column to
    /// Owner_Id. Type and Proximity are selected but have no field here.
    /// </summary>
    class DBCalendarReminderItem : BaseReminderItemRecord
    {
        [Obfuscation]
        public int ID;
        [Obfuscation]
        public double Trigger_Date;
        [Obfuscation]
        public int Trigger_interval;
        [Obfuscation]
        public int Owner_Id;
        [Obfuscation]
        public int Disabled;
    }

    #endregion
}
