/*
 * Reads and writes reminders in an iOS calendar SQLite database, and handles ringtone settings and
 * a ringtone list kept in binary property lists. ReminderDB picks one of three select queries by
 * device version, maps each row through RemindersDBItem.Fill into a BaseIOSReminderRecord, and
 * turns an IIOSReminder's item state into an insert or a delete. An insert first resolves the list
 * title through GetListId, which may add a list row. RingtonePrefs loads once in its constructor,
 * tracks changes in its setters and writes back on Commit. RingtoneInfo builds entries from a
 * separate property list.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Each instance owns one SqliteHelper over one database file and releases it in Dispose or in
    /// the finalizer.
    /// </summary>
    class ReminderDB : IReminderDB
    {
        protected string dbPath;
        /// <summary>
        /// Device version that GetItems compares against 7.1.2 and 9.0 to choose its select query.
        /// </summary>
        protected Version version;
        protected SqliteHelper helper;

        public ReminderDB(string dbPath, Version version)
        {
            this.version = version;
            this.dbPath = dbPath;
            // Opened with Unix-epoch dates of UTC kind and WAL journaling, the same settings
            // IOSRecordingDB uses.
            helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal,
                SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException);
        }
        /// <summary>
        /// Releases the helper when Dispose was never called. Dispose suppresses this finalizer, so
        /// the helper is not released a second time from here.
        /// </summary>
        ~ReminderDB()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public void Dispose(bool disposing)
        {
            if (null != helper)
            {
                helper.Dispose();
            }
        }

        private int GetMaxPK()
        {
            return helper.ExecuteIntScalar("SELECT max(ROWID) FROM CalendarItem");
        }

        public int GetCount()
        {
            // Counts every CalendarItem row with entity_type 3. Unlike the select queries, it does
            // not join Calendar or test supported_entity_types.
            return helper.ExecuteIntScalar("select count(*) from CalendarItem where entity_type = 3");
        }

        /// <summary>
        /// Builds a new list on each call, and no rows are cached between calls.
        /// </summary>
        public IList<BaseIOSReminderRecord> GetItems()
        {
            var reminders = new List<BaseIOSReminderRecord>();
            // A missing file gives an empty list rather than an error. The other methods do not
            // check Exists.
            if (Exists)
            {
                string sql;
                // The comparison includes the build part. For example, 7.1 and 7.1.1 are below
                // 7.1.2 and take the first query, 7.1.2 through 8.x take the second, and 9.0 and
                // above take the third.
                if (version < new Version(7, 1, 2))
                {
                    sql = RemindersSql.SelectReminders711;
                }
                else if (version < new Version(9, 0))
                {
                    sql = RemindersSql.SelectReminders712;
                }
                else
                {
                    sql = RemindersSql.SelectReminders9;
                }

                // Rows come back as RemindersDBItem, whose field names match the column aliases in
                // the queries.
                var items = helper.ExecuteDataList<RemindersDBItem>(sql);
                // A null or empty result leaves the returned list empty.
                if (null != items && items.Count > 0)
                {

                    foreach (var i in items)
                    {
                        var r = new BaseIOSReminderRecord();
                        // Fill copies the row into the new record, renaming the stored default
                        // list titles and parsing the recurrence specifier.
                        i.Fill(r);
                        reminders.Add(r);
                    }
                }
            }
            return reminders;
        }

        /// <summary>
        /// Returns the number of rows the write touched.
        /// </summary>
        public int UpdateItem(IIOSReminder item)
        {
            int ret = 0;
            // The item's state decides the action: Removed deletes by Id, New inserts a row, and
            // other states write nothing here.
            DataItemState state = item.ItemState;
            switch (state)
            {
                case DataItemState.Removed:
                    return DeleteItem(item);
                case DataItemState.New:
                    {
                        string sql1 = RemindersSql.InsertRemindersItem;
                        // The parameter array is built before the insert runs, so GetListId may
                        // insert and read back a new list row before the reminder row is written.
                        // start_date takes AddedTime, end_date takes EndRepeatTime, all_day is
                        // false, has_recurrences is true for any Repeat other than NoRepeat, and
                        // priority is stored as its enum number.
                        ret = helper.ExecuteNonQuery(sql1, new SQLiteParameter[]{
							new SQLiteParameter("@title",item.Title),
						    new SQLiteParameter("@description",item.Description),
						    new SQLiteParameter("@creationtime",item.AddedTime.ToEpoch2001()),
						    new SQLiteParameter("@modifiedtime",item.ModifiedTime.ToEpoch2001()),
						    new SQLiteParameter("@starttime",item.AddedTime.ToEpoch2001()),
						    new SQLiteParameter("@endtime",item.EndRepeatTime.ToEpoch2001()),
						    new SQLiteParameter("@duetime",item.DueTime.ToEpoch2001()),
						    new SQLiteParameter("@allday",false),
						    new SQLiteParameter("@uid",item.UID),
						    new SQLiteParameter("@uuid",item.UUID),
						    new SQLiteParameter("@reminderlistid",GetListId(item.List)),
						    new SQLiteParameter("@recurrences",item.Repeat != ReminderRepeatType.NoRepeat),
						    new SQLiteParameter("@priority",(int)item.Priority)
                        });
                        break;
                    }
                case DataItemState.Modified:

                    break;
                default:
                    break;
            }
            // Holds the row count from the insert, or 0 when nothing was written.
            return ret;
        }

        public int ClearAll()
        {
            // Reminder rows are deleted first, then their lists. Lists titled Default or
            // DEFAULT_TASK_CALENDAR_NAME are kept, so GetListId can still find a default list
            // afterwards.
            helper.ExecuteNonQuery(RemindersSql.ClearRemindersItem);
            helper.ExecuteNonQuery(RemindersSql.ClearRemindersList);
            // Always returns 0, whatever the deletes removed.
            return 0;
        }

        public void Commit()
        {

        }
        int DeleteItem(IIOSReminder Item)
        {
            // Deletes only a row that has the item's Id and also has entity_type 3, so the Id of
            // another kind of calendar item deletes nothing. Returns the number of rows removed.
            return helper.ExecuteNonQuery("delete from CalendarItem where ROWID=@id and entity_type = 3", new SQLiteParameter("@id", Item.Id));
        }

        private int GetLastInsertRowId()
        {
            // Reads the id of the most recent insert on the helper and narrows it from long to
            // int. Callers must call it right after their own insert.
            return (int)helper.GetLastInsertRowId();
        }

        /// <summary>
        /// The row of the reminder list with the title, made when missing; "Reminders" (the name
        /// Fill shows for the default list) is the default list.
        /// </summary>
        private int GetListId(string title)
        {
            // A null or empty title falls back to the default list name.
            if (string.IsNullOrEmpty(title))
            {
                title = "Reminders";
            }
            // Searches only among Calendar rows with supported_entity_types 8 and an equal title.
            var list = helper.ExecuteDataItem<ReminderListItem>(RemindersSql.SelectReminderList, new SQLiteParameter("@title", title));
            // For the default name, the two stored titles that Fill shows as "Reminders" are tried
            // next, DEFAULT_TASK_CALENDAR_NAME before Default. A reminder read from either list is
            // therefore saved back into that same list.
            if (list == null && title == "Reminders")
            {
                list = helper.ExecuteDataItem<ReminderListItem>(RemindersSql.SelectReminderList, new SQLiteParameter("@title", "DEFAULT_TASK_CALENDAR_NAME"))
                    ?? helper.ExecuteDataItem<ReminderListItem>(RemindersSql.SelectReminderList, new SQLiteParameter("@title", "Default"));
            }
            if (list != null)
            {
                return list.ROWID;
            }
            // With no match, a new list row is added with store_id 1 and an upper-case GUID as its
            // UUID, and its row id is returned. Example: the first reminder saved in list "Work"
            // adds the list, and the next one finds it by title.
            helper.ExecuteNonQuery(RemindersSql.InsertRemindersList, new SQLiteParameter("@title", title), new SQLiteParameter("@uuid", Guid.NewGuid().ToString().ToUpper()));
            return GetLastInsertRowId();
        }

        /// <summary>
        /// Target of SelectReminderList; its field names match the selected columns.
        /// </summary>
        class ReminderListItem
        {
            [Obfuscation]
            public int ROWID;
            [Obfuscation]
            public string title;
        }

        /// <summary>
        /// Overload with no original values, which passes null for originalObj.
        /// </summary>
        internal int UpdateTableByDataItem(string tableName, IDataItem dataItem, object currentObj)
        {
            return UpdateTableByDataItem(tableName, dataItem, null, currentObj);
        }

        /// <summary>
        /// SqliteHelperHelper writes the row according to the item state. When a new row was
        /// written and the item has a writable int Id, it receives the new row id, which relies on
        /// no other insert running between the two calls.
        /// </summary>
        internal int UpdateTableByDataItem(string tableName, IDataItem dataItem, object originalObj, object currentObj)
        {
            int ret = SqliteHelperHelper.UpdateTableByDataItem(helper, tableName, dataItem.ItemState, originalObj, currentObj);
            if (ret > 0 && dataItem.ItemState == DataItemState.New)
            {
                var idItem = dataItem as IRWIntIdKeyDataItem;
                if (null != idItem)
                {
                    idItem.Id = GetLastInsertRowId();
                }
            }
            return ret;
        }

        public bool Exists
        {
            get
            {
                // Only checks that the file is present, not that it holds the expected tables.
                return System.IO.File.Exists(dbPath);
            }
        }

        #region protected
        /// <summary>
        /// SQL used by ReminderDB. Stored times are shifted by a fixed offset before SQLite's
        /// 'unixepoch' modifier reads them, and 'localtime' turns the result into local time text.
        /// </summary>
        private static class RemindersSql
        {

            /// <summary>
            /// Query for versions below 7.1.2. It returns one row per reminder through group by
            /// c.ROWID, and when a reminder has several alarms or recurrence rows, SQLite takes the
            /// joined columns from one of them. Here both addresstitle and address come from
            /// l.title.
            /// </summary>
            public static string SelectReminders711 = @"select distinct c.ROWID as id, c.summary as title, c.description  as description, c.unique_identifier as uid, c.UUID as uuid,  DATETIME(c.creation_date + 978307200, 'unixepoch', 'localtime') as createtime, DATETIME(c.last_modified + 978307200, 'unixepoch', 'localtime') as modifytime, DATETIME(c.due_date + 978307200, 'unixepoch', 'localtime') as duetime, DATETIME(c.completion_date + 978307200, 'unixepoch', 'localtime') as completiontime, c.has_recurrences as recurrences, c.priority as priority, b.title as listtitle, l.title as addresstitle, l.title as address, r.[interval] as [interval], r.frequency as frequency, r.week_start as week_start, r.specifier as specifier, DATETIME(r.[end_date] + 978307200, 'unixepoch', 'localtime') as endrepeattime from CalendarItem as c left join  Alarm as a on a.owner_id = c.ROWID left join Location as l on a.location_id = l.ROWID left join Calendar as b on c.calendar_id = b.ROWID left join recurrence as r on c.ROWID=r.owner_id where b.[supported_entity_types] = 8 and c.[entity_type] = 3 group by c.[ROWID]";
            /// <summary>
            /// Query for 7.1.2 up to 9.0. It matches the one above, except that address comes from
            /// l.address and due_all_day is also selected as isallday.
            /// </summary>
            public static string SelectReminders712 = @"select distinct c.ROWID as id, c.summary as title, c.description  as description, c.unique_identifier as uid, c.UUID as uuid, DATETIME(c.creation_date + 978307200, 'unixepoch', 'localtime') as createtime, DATETIME(c.last_modified + 978307200, 'unixepoch', 'localtime') as modifytime, DATETIME(c.due_date + 978307200, 'unixepoch', 'localtime') as duetime, DATETIME(c.completion_date + 978307200, 'unixepoch', 'localtime') as completiontime, c.has_recurrences as recurrences, c.priority as priority, c.due_all_day as isallday,  b.title as listtitle,  l.title as addresstitle, l.address as address, r.[interval] as [interval], r.frequency as frequency, r.week_start as week_start, r.specifier as specifier, DATETIME(r.[end_date] + 978307200, 'unixepoch', 'localtime') as endrepeattime from CalendarItem as c left join  Alarm as a on a.owner_id = c.ROWID left join Location as l on a.location_id = l.ROWID left join Calendar as b on c.calendar_id = b.ROWID  left join recurrence as r on c.ROWID=r.owner_id where b.[supported_entity_types] = 8 and c.[entity_type] = 3 group by c.[ROWID]";
            /// <summary>
            /// Query for 9.0 and later. Alarms join on calendaritem_owner_id instead of owner_id,
            /// and the rest matches the 7.1.2 query without isallday.
            /// </summary>
            public static string SelectReminders9 = @"select distinct c.ROWID as id, c.summary as title, c.description as description, c.unique_identifier as uid, c.UUID as uuid, DATETIME(c.creation_date + 978307200, 'unixepoch', 'localtime') as createtime, DATETIME(c.last_modified + 978307200, 'unixepoch', 'localtime') as modifytime, DATETIME(c.due_date + 978307200, 'unixepoch', 'localtime') as duetime, DATETIME(c.completion_date + 978307200, 'unixepoch', 'localtime') as completiontime, c.has_recurrences as recurrences, c.priority as priority, b.title as listtitle, l.title as addresstitle, l.address as address, r.[interval] as [interval], r.frequency as frequency, r.week_start as week_start, r.specifier as specifier, DATETIME(r.[end_date] + 978307200, 'unixepoch', 'localtime') as endrepeattime from CalendarItem as c left join  Alarm as a on a.calendaritem_owner_id = c.ROWID left join Location as l on a.location_id = l.ROWID left join Calendar as b on c.calendar_id = b.ROWID left join recurrence as r on c.ROWID=r.owner_id where b.[supported_entity_types] = 8 and c.[entity_type] = 3 group by c.[ROWID]";

            public static string ClearRemindersItem = @"DELETE FROM CalendarItem where entity_type = 3";
            public static string ClearRemindersList = @"DELETE FROM Calendar where supported_entity_types = 8 and title <> 'Default' and title <> 'DEFAULT_TASK_CALENDAR_NAME'";



            public static string SelectReminderList = @"select ROWID, title from Calendar where supported_entity_types = 8 and title = @title";
            /// <summary>
            /// Adds a list row with store_id 1, flags 0 and supported_entity_types 8, the kind of
            /// row that SelectReminderList searches.
            /// </summary>
            public static string InsertRemindersList = @"insert into Calendar(store_id, title, flags, supported_entity_types, UUID) values(1, @title, 0, 8, @uuid)";
            /// <summary>
            /// location_id and client_location_id are written as 0, entity_type as 3 and
            /// can_forward as 1. The remaining values come from the parameters built in UpdateItem.
            /// </summary>
            public static string InsertRemindersItem = @"insert into CalendarItem(summary, location_id, client_location_id, description, start_date, end_date, all_day, calendar_id, last_modified, unique_identifier,  has_recurrences, UUID, entity_type, priority, due_date, creation_date, can_forward) values(@title, 0, 0, @description, @starttime, @endtime,  @allday, @reminderlistid, @modifiedtime, @uid, @recurrences, @uuid, 3, @priority, @duetime, @creationtime, 1)";


        }

        /// <summary>
        /// One row of the select queries, held until Fill copies it into a BaseIOSReminderRecord.
        /// </summary>
        class RemindersDBItem
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public string description;
            [Obfuscation]
            public string uid;
            [Obfuscation]
            public string uuid;
            [Obfuscation]
            public DateTime createtime;
            [Obfuscation]
            public DateTime modifytime;
            [Obfuscation]
            public DateTime duetime;
            [Obfuscation]
            public DateTime completiontime;
            [Obfuscation]
            public bool recurrences;
            [Obfuscation]
            public int priority;
            [Obfuscation]
            public string listtitle;
            [Obfuscation]
            public string addresstitle;
            [Obfuscation]
            public string address;
            [Obfuscation]
            public int interval;
            [Obfuscation]
            public int frequency;
            [Obfuscation]
            public int week_start;
            [Obfuscation]
            public string specifier;
            [Obfuscation]
            public DateTime endrepeattime;

            /// <summary>
            /// Copies the row into the record field by field. The priority and frequency numbers
            /// are cast straight to their enums.
            /// </summary>
            public void Fill(BaseIOSReminderRecord item)
            {
                item.id = id;
                item.uid = uid;
                item.addedTime = createtime;
                item.modifiedtime = modifytime;
                item.duetime = duetime;
                item.completiontime = completiontime;
                item.description = description;
                item.location = address;
                item.locationtitle = addresstitle;
                item.list = listtitle;
                // Both stored names of the default list, compared ignoring case, are shown as
                // "Reminders", and GetListId maps that name back when saving.
                if (String.Equals(listtitle, "Default", StringComparison.OrdinalIgnoreCase) || String.Equals(listtitle, "DEFAULT_TASK_CALENDAR_NAME", StringComparison.OrdinalIgnoreCase))
                {
                    item.list = "Reminders";
                }
                item.priority = (ReminderPriorityLevel)priority;
                item.title = title;
                item.uuid = uuid;
                item.repeatinterval = interval;
                item.repeat = (ReminderRepeatType)frequency;
                item.endrepeattime = endrepeattime;
                // repeatdays, repeatweekofmonth and repeatweekday are set only when the row has
                // recurrences and a non-empty specifier. Otherwise they keep the record's
                // defaults.
                if (recurrences)
                {
                    if (!string.IsNullOrEmpty(specifier))
                    {
                        List<int> repeatDays = new List<int>();

                        // The specifier is a list of parts separated by ';', each a two-character
                        // header such as "D=" followed by comma-separated values. Example:
                        // "D=MO,WE;M=15" gives repeatdays [1, 3, 15], which is Monday and
                        // Wednesday as DayOfWeek numbers plus the value 15.
                        foreach (string i in specifier.Split(';'))
                        {
                            // Parts of two characters or fewer, such as the empty one after a
                            // trailing ';', carry no values and are skipped.
                            if (i.Length > 2)
                            {
                                var header = i.Substring(0, 2);
                                var vals = i.Substring(2, i.Length - 2);
                                foreach (string v in vals.Split(','))
                                {
                                    switch (header)
                                    {
                                        // A plain weekday name adds its DayOfWeek number. A value
                                        // of four or more characters is read as a week number
                                        // followed by a weekday. Example: "-1SU" sets
                                        // repeatweekofmonth to -1 and repeatweekday to Sunday, and
                                        // adds nothing to repeatdays.
                                        case "D=":
                                            DayOfWeek day = DayOfWeekFromString(v);
                                            if ((int)day >= 0)
                                            {
                                                repeatDays.Add((int)day);
                                            }
                                            else if (v.Length >= 4)
                                            {
                                                int day1;
                                                // A week number that does not parse leaves
                                                // repeatweekofmonth unchanged, but the weekday is
                                                // still set, to -1 if its two letters are unknown.
                                                if (int.TryParse(v.Substring(0, 2), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out day1))
                                                {
                                                    item.repeatweekofmonth = (ReminderRepeatWeekOfMonth)day1;
                                                }
                                                item.repeatweekday = DayOfWeekFromString(v.Substring(2, 2));
                                            }
                                            break;
                                        // "O=" and "M=" values are both parsed as integers into
                                        // the same repeatdays list as the weekdays, and values
                                        // that do not parse are dropped.
                                        case "O=":
                                            int x;
                                            if (int.TryParse(v, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out x))
                                            {
                                                repeatDays.Add(x);
                                            }
                                            break;
                                        case "M=":
                                            int d;
                                            if (int.TryParse(v, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d))
                                            {
                                                repeatDays.Add(d);
                                            }
                                            break;
                                        // Any other header is ignored.
                                        default:
                                            break;
                                    }
                                }
                            }

                        }
                        // The array replaces repeatdays even when no value parsed, leaving it
                        // empty rather than null.
                        item.repeatdays = repeatDays.ToArray();
                    }
                }
            }

            DayOfWeek DayOfWeekFromString(string value)
            {
                // Leading zeros are dropped first, so "0MO" reads as Monday, while "02TU" becomes
                // "2TU" and fails here. Matching is case-sensitive, and any other text returns
                // (DayOfWeek)(-1), which callers test for by casting to int.
                switch (value.TrimStart('0'))
                {
                    case "MO":
                        return DayOfWeek.Monday;
                    case "TU":
                        return DayOfWeek.Tuesday;
                    case "WE":
                        return DayOfWeek.Wednesday;
                    case "TH":
                        return DayOfWeek.Thursday;
                    case "FR":
                        return DayOfWeek.Friday;
                    case "SA":
                        return DayOfWeek.Saturday;
                    case "SU":
                        return DayOfWeek.Sunday;
                    default:
                        return ((DayOfWeek)(-1));
                }
            }

        }
        #endregion
    }
    /// <summary>
    /// Playable media record that adds the ringtone type.
    /// </summary>
    public class BaseRingtoneRecord : BasePlayableMediaRecord
    {
        public RingtoneType ToneType;
    }

    /// <summary>
    /// Ringtone and vibration settings stored in a binary property list at dbPath. The constructor
    /// loads the file once, the setters record changes in Modified, and Commit writes every managed
    /// key back.
    /// </summary>
    public class RingtonePrefs : IDisposable
    {
        string dbPath;
        NSDictionary dict;
        bool loaded;
        bool modified;
        /// <summary>
        /// Sound identifiers default to empty and stay empty when the file is missing or a key is
        /// absent.
        /// </summary>
        string newmailSoundIdentifier = string.Empty;
        string callRingtone = string.Empty;
        string smsSoundIdentifier = string.Empty;
        string voicemailSoundIdentifier = string.Empty;
        string sentMailRingtone = string.Empty;
        string calendarAlartRingtone = string.Empty;
        string reminderAlertRingtone = string.Empty;
        string sentWeetRingtone = string.Empty;
        string facebookPostRingtone = string.Empty;
        string airdropInvitationRingtone = string.Empty;

        /// <summary>
        /// These true defaults survive only when the file is not read. A file read without error
        /// that lacks ring-vibrate or silent-vibrate sets them to false.
        /// </summary>
        bool ringVibrate = true;
        bool silentVibrate = true;
        bool lockSound = true;
        bool keyboardSound = true;
        public RingtonePrefs(string dbPath, Version version)
        {
            this.dbPath = dbPath;
            // Loading happens in the constructor, so a new instance already reflects the file or
            // its defaults.
            this.Load();
        }
        public static RingtonePrefs FromFile(string dbPath)
        {
            return new RingtonePrefs(dbPath, new Version());
        }
        public void Dispose()
        {

        }
        public bool Exits
        {
            get
            {
                // True only for a non-empty path to an existing file.
                return (!string.IsNullOrEmpty(dbPath) && System.IO.File.Exists(dbPath));
            }
        }
        void Load()
        {
            // loaded is set before reading, so a missing or unreadable file is not tried again by
            // any later call.
            if (!string.IsNullOrEmpty(dbPath) && !loaded)
            {
                loaded = true;
                if (System.IO.File.Exists(dbPath))
                {
                    try
                    {
                        // An exception from parsing or from any key stops the reads at that point:
                        // fields read before it keep the file's values, the rest keep their
                        // defaults, and the error is only logged.
                        dict = NSDictionary.FromFile(dbPath, NSPropertyListFormat.Binary);
                        newmailSoundIdentifier = dict.TryGetValue("newmail-sound-identifier", string.Empty);
                        callRingtone = dict.TryGetValue("ringtone", string.Empty);
                        smsSoundIdentifier = dict.TryGetValue("sms-sound-identifier", string.Empty);
                        voicemailSoundIdentifier = dict.TryGetValue("voicemail-sound-identifier", string.Empty);
                        sentMailRingtone = dict.TryGetString("sentmail-sound-identifier", string.Empty);
                        calendarAlartRingtone = dict.TryGetString("calendaralert-sound-identifier", string.Empty);
                        reminderAlertRingtone = dict.TryGetString("reminderalert-sound-identifier", string.Empty);
                        sentWeetRingtone = dict.TryGetString("senttweet-sound-identifier", string.Empty);
                        facebookPostRingtone = dict.TryGetString("facebookpost-sound-identifier", string.Empty);
                        airdropInvitationRingtone = dict.TryGetString("airdrop-invitation-sound-identifier", string.Empty);
                        ringVibrate = dict.TryGetValue("ring-vibrate", false);
                        silentVibrate = dict.TryGetValue("silent-vibrate", false);
                    }
                    catch (Exception ex)
                    {
                        Loger.Error("Parse ringtone settings error", ex);
                    }
                }
                else
                {
                    // A missing file is only logged, and dict stays null until Save creates one.
                    Loger.Warn(string.Format("Ringtone settings file '{0}' not exists", dbPath));
                }


            }
        }

        void Save()
        {
            // Without a loaded dictionary, a new empty one is used, so the saved file holds only
            // the keys set below.
            if (null == dict)
            {
                dict = new NSDictionary();
            }

            // Writing into the loaded dictionary keeps any other keys the file had, so only these
            // entries change on save.
            dict["newmail-sound-identifier"] = newmailSoundIdentifier;
            dict["ringtone"] = callRingtone;
            dict["sms-sound-identifier"] = smsSoundIdentifier;
            dict["voicemail-sound-identifier"] = voicemailSoundIdentifier;
            dict["sentmail-sound-identifier"] = sentMailRingtone;
            dict["calendaralert-sound-identifier"] = calendarAlartRingtone;
            dict["reminderalert-sound-identifier"] = reminderAlertRingtone;
            dict["senttweet-sound-identifier"] = sentWeetRingtone;
            dict["facebookpost-sound-identifier"] = facebookPostRingtone;
            dict["airdrop-invitation-sound-identifier"] = airdropInvitationRingtone;
            dict["ring-vibrate"] = ringVibrate;
            dict["silent-vibrate"] = silentVibrate;

            // Overwrites the file at dbPath in binary format.
            dict.Save(this.dbPath, NSPropertyListFormat.Binary);
        }

        public void Commit()
        {
            // Saves whether or not anything changed, and leaves Modified as it is.
            Save();
        }

        public bool Modified
        {
            // Set by the first setter call that changes a value, and never cleared by this class.
            get { return modified; }
        }
        /// <summary>
        /// 新邮件声音
        /// </summary>
        public string NewmailRingtone
        {
            get { return newmailSoundIdentifier; }
            set
            {
                // Uses string equality, so assigning the current value leaves Modified untouched;
                // every setter below follows the same rule.
                if (value != newmailSoundIdentifier)
                {
                    newmailSoundIdentifier = value;
                    modified = true;
                }
            }
        }
        /// <summary>
        /// 来电声音
        /// </summary>
        public string CallRingtone
        {
            get { return callRingtone; }
            set
            {
                if (value != callRingtone)
                {
                    callRingtone = value;
                    modified = true;
                }
            }
        }
        /// <summary>
        /// 短信声音
        /// </summary>
        public string SmsRingtone
        {
            get { return smsSoundIdentifier; }
            set
            {
                if (value != smsSoundIdentifier)
                {
                    smsSoundIdentifier = value;
                    modified = true;
                }
            }
        }
        /// <summary>
        /// 语音留言声音
        /// </summary>
        public string VoicemailRingtone
        {
            get { return voicemailSoundIdentifier; }
            set
            {
                if (value != voicemailSoundIdentifier)
                {
                    voicemailSoundIdentifier = value;
                    modified = true;
                }
            }
        }
        /// <summary>
        /// 发送邮件声音
        /// </summary>
        public string SentMailRingtone
        {
            get { return sentMailRingtone; }
            set
            {
                if (value != sentMailRingtone)
                {
                    sentMailRingtone = value;
                    modified = true;
                }
            }
        }
        /// <summary>
        /// 日历提醒声音
        /// </summary>
        public string CalendarAlartRingtone
        {
            get { return calendarAlartRingtone; }
            set
            {
                if (value != calendarAlartRingtone)
                {
                    calendarAlartRingtone = value;
                    modified = true;
                }
            }
        }
        /// <summary>
        /// 提醒事项声音
        /// </summary>
        public string ReminderAlertRingtone
        {
            get { return reminderAlertRingtone; }
            set
            {
                if (value != reminderAlertRingtone)
                {
                    reminderAlertRingtone = value;
                    modified = true;
                }
            }
        }
        /// <summary>
        /// 发送推送声音
        /// </summary>
        public string SentTweetRingtone
        {
            get { return sentWeetRingtone; }
            set
            {
                if (value != sentWeetRingtone)
                {
                    sentWeetRingtone = value;
                    modified = true;
                }
            }
        }
        /// <summary>
        /// 发送FB声音
        /// </summary>
        public string FacebookPostRingtone
        {
            get { return facebookPostRingtone; }
            set
            {
                if (value != facebookPostRingtone)
                {
                    facebookPostRingtone = value;
                    modified = true;
                }
            }
        }
        /// <summary>
        /// 发送airdrop声音
        /// </summary>
        public string AirDropRingtone
        {
            get { return airdropInvitationRingtone; }
            set
            {
                if (value != airdropInvitationRingtone)
                {
                    airdropInvitationRingtone = value;
                    modified = true;
                }
            }
        }
        public bool RingVibrate
        {
            get { return ringVibrate; }
            set
            {
                if (value != ringVibrate)
                {
                    ringVibrate = value;
                    modified = true;
                }
            }
        }
        public bool SilentVibrate
        {
            get { return silentVibrate; }
            set
            {
                if (value != silentVibrate)
                {
                    silentVibrate = value;
                    modified = true;
                }
            }
        }
        public bool LockSound
        {
            get { return lockSound; }
            set
            {
                if (value != lockSound)
                {
                    lockSound = value;
                    modified = true;
                }
            }
        }
        public bool KeyboardSound
        {
            get { return keyboardSound; }
            set
            {
                if (value != keyboardSound)
                {
                    keyboardSound = value;
                    modified = true;
                }
            }
        }
    }

    /// <summary>
    /// One entry of a ringtone list property list; FromFile builds these from its "Ringtones"
    /// dictionary.
    /// </summary>
    public class RingtoneInfo
    {
        public string FileName;
        public string GUID;
        public string Name;
        public long PID;
        public bool ProtectedContent;
        public double Duration;
        public static IList<RingtoneInfo> FromFile(string filePath)
        {
            List<RingtoneInfo> list = new List<RingtoneInfo>();
            // A missing file returns an empty list.
            if (System.IO.File.Exists(filePath))
            {
                using (System.IO.Stream s = System.IO.File.OpenRead(filePath))
                {
                    var root = NSDictionary.FromStream(s, NSPropertyListFormat.Binary);
                    // Without a "Ringtones" dictionary, or with an empty one, the list stays
                    // empty.
                    var dict = root.TryGetValue<NSDictionary>("Ringtones", null);
                    if (null != dict && dict.Count > 0)
                    {
                        foreach (var v in dict)
                        {
                            RingtoneInfo r = new RingtoneInfo();
                            // The dictionary key is used as the file name, and each value is read
                            // as a nested dictionary of properties.
                            r.FileName = v.Key;
                            NSDictionary vd = v.Value as NSDictionary;
                            // Missing keys fall back to 0, empty text or false.
                            r.PID = vd.TryGetValue("PID", 0L);
                            // "Total Time" is divided by 1000.0. Example: 30500 gives a Duration
                            // of 30.5.
                            r.Duration = vd.TryGetValue("Total Time", 0) / 1000.0;
                            r.GUID = vd.TryGetValue("GUID", "");
                            r.Name = vd.TryGetValue("Name", "");
                            r.ProtectedContent = vd.TryGetValue("Protected Content", false);
                            list.Add(r);
                        }
                    }

                }
            }
            return list;
        }
    }
}
