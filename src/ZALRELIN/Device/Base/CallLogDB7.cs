/*
 * Reads and writes the call history table of a SQLite call log database, and builds a new database
 * when the file is missing, empty or reported corrupt. The constructor can run CheckCreateDB,
 * which picks one of three schema scripts by the major version number. GetItems turns each call
 * row's flags bit and duration into a CallType. In the other direction, the nested callTable maps
 * a call item to column values for UpdateCallItem, which inserts, updates or deletes according to
 * the item's state. Commit stores the highest ROWID plus one under the __CPRecordSequenceNumber
 * property.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using ZALRELIN.Common;
using ZALRELIN.Multimedia;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// helper, dbPath, version and Exists are not declared in this class, so they come from
    /// CallLogDB; every query below goes through helper.
    /// </summary>
    internal class CallLogDB7 : CallLogDB, ICallLogDB
    {
        #region var define
        /// <summary>
        /// Schema used when the major version is below 6. Its call table lacks read, assisted,
        /// face_time_data and originalAddress, which is why GetItems leaves read out of its query
        /// for these versions. The call triggers round each inserted duration up to a whole minute
        /// with integer math: 61 s gives ((61+59)/60)*60 = 120, 60 s gives 60 and 0 s gives 0.
        /// timer_outgoing adds rows with bit 0 of flags set and timer_incoming adds rows with it
        /// clear. The data triggers add each new data_up_last or data_down_last value into the
        /// matching _all and _lifetime totals.
        /// </summary>
        private static readonly string[] createDB5Sqls = new string[] {
            "CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT, network_code TEXT);",
            "CREATE INDEX date_index on call(date);",
            "CREATE TRIGGER timer_last_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((NEW.duration + 59)/60)*60) WHERE key = 'timer_last'; END;",
            "CREATE TRIGGER timer_outgoing_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 1) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_outgoing')) WHERE key = 'timer_outgoing'; END;",
            "CREATE TRIGGER timer_incoming_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_incoming')) WHERE key = 'timer_incoming'; END;",
            "CREATE TRIGGER timer_all_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_all')) WHERE key = 'timer_all'; END;",
            "CREATE TRIGGER timer_lifetime_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_lifetime')) WHERE key = 'timer_lifetime'; END;",
            "CREATE TABLE data (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, pdp_ip INTEGER, bytes_rcvd REAL, bytes_sent REAL, bytes_last_rcvd REAL, bytes_last_sent REAL, bytes_lifetime_rcvd REAL, bytes_lifetime_sent REAL);",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "CREATE TRIGGER data_up_trigger UPDATE ON _SqliteDatabaseProperties WHEN (NEW.key = 'data_up_last') BEGIN UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_up_all')) WHERE key = 'data_up_all'; UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_up_lifetime')) WHERE key = 'data_up_lifetime'; END;",
            "CREATE TRIGGER data_down_trigger UPDATE ON _SqliteDatabaseProperties WHEN (NEW.key = 'data_down_last') BEGIN UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_down_all')) WHERE key = 'data_down_all'; UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_down_lifetime')) WHERE key = 'data_down_lifetime'; END;",


            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('call_history_limit', 100);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_last', 60);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_outgoing', 180);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_incoming', 0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_all', 180);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_lifetime', 180);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_last_reset', 0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_up_last', 0.0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_down_last', 0.0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_up_all', 0.0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_down_all', 0.0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_up_lifetime', 0.0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_down_lifetime', 0.0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_last_reset', 0.0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', 9);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_UniqueIdentifier', 'A9F608A1-2106-4E97-A2E9-C875653AB0CF');"
        };
        /// <summary>
        /// Schema for major version 6. The call table gains read, assisted, face_time_data and
        /// originalAddress, and the triggers match createDB5Sqls. Only _ClientVersion and
        /// _UniqueIdentifier are seeded, though, so the timer and data triggers' UPDATEs match no
        /// row until those keys exist.
        /// </summary>
        private static readonly string[] createDB6Sqls = new string[]{
            "CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT, network_code TEXT, read INTEGER, assisted INTEGER, face_time_data BLOB, originalAddress TEXT);",
            "CREATE INDEX date_index on call(date);",
            "CREATE TRIGGER timer_last_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((NEW.duration + 59)/60)*60) WHERE key = 'timer_last'; END;",
            "CREATE TRIGGER timer_outgoing_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 1) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_outgoing')) WHERE key = 'timer_outgoing'; END;",
            "CREATE TRIGGER timer_incoming_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_incoming')) WHERE key = 'timer_incoming'; END;",
            "CREATE TRIGGER timer_all_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_all')) WHERE key = 'timer_all'; END;",
            "CREATE TRIGGER timer_lifetime_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_lifetime')) WHERE key = 'timer_lifetime'; END;",
            "CREATE TABLE data (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, pdp_ip INTEGER, bytes_rcvd REAL, bytes_sent REAL, bytes_last_rcvd REAL, bytes_last_sent REAL, bytes_lifetime_rcvd REAL, bytes_lifetime_sent REAL);",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "CREATE TRIGGER data_up_trigger UPDATE ON _SqliteDatabaseProperties WHEN (NEW.key = 'data_up_last') BEGIN UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_up_all')) WHERE key = 'data_up_all'; UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_up_lifetime')) WHERE key = 'data_up_lifetime'; END;",
            "CREATE TRIGGER data_down_trigger UPDATE ON _SqliteDatabaseProperties WHEN (NEW.key = 'data_down_last') BEGIN UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_down_all')) WHERE key = 'data_down_all'; UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_down_lifetime')) WHERE key = 'data_down_lifetime'; END;",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '11');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_UniqueIdentifier', '9DA6DC0F-E481-44A3-96A7-36383F999897');"
        };
        /// <summary>
        /// Schema for major version 7 and above. It has the same call table and call triggers as
        /// createDB6Sqls, but no data table or data triggers. It seeds the timer properties again
        /// and adds a __CPRecordSequenceNumber row, which UpdateMaxPK rewrites on each Commit.
        /// </summary>
        private static readonly string[] createDB7Sqls = new string[] {
            "CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT, network_code TEXT, read INTEGER, assisted INTEGER, face_time_data BLOB, originalAddress TEXT);",
            "CREATE INDEX date_index on call(date);",
            "CREATE TRIGGER timer_last_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((NEW.duration + 59)/60)*60) WHERE key = 'timer_last'; END;",
            "CREATE TRIGGER timer_outgoing_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 1) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_outgoing')) WHERE key = 'timer_outgoing'; END;",
            "CREATE TRIGGER timer_incoming_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_incoming')) WHERE key = 'timer_incoming'; END;",
            "CREATE TRIGGER timer_all_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_all')) WHERE key = 'timer_all'; END;",
            "CREATE TRIGGER timer_lifetime_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_lifetime')) WHERE key = 'timer_lifetime'; END;",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('call_history_limit', 100);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_last', 60);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_outgoing', 180);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_incoming', 0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_all', 180);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_lifetime', 180);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_last_reset', 0);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', 12);",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_UniqueIdentifier', 'A9F608A1-2106-4E97-A2E9-C875653AB0CF');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('__CPRecordSequenceNumber', 1);"
        };
        /// <summary>
        /// Set to the new row's ROWID after each append that reports at least one affected row.
        /// </summary>
        private int maxKey;
        #endregion
        #region inner define
        /// <summary>
        /// Column-shaped image of one call row, built from an item plus one of its records; the
        /// field names mirror the call table's columns. The constructor never sets ROWID.
        /// </summary>
        private class callTable
        {
            [Obfuscation]
            public int ROWID;
            [Obfuscation]
            public string address;
            [Obfuscation]
            public long date;
            [Obfuscation]
            public long duration;
            [Obfuscation]
            public int flags;
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string name;
            [Obfuscation]
            public string country_code;
            [Obfuscation]
            public string network_code;
            [Obfuscation]
            public int read;
            [Obfuscation]
            public int assisted;
            [Obfuscation]
            public byte[] face_time_data;
            [Obfuscation]
            public string originalAddress;
            [Obfuscation]
            public int answered;
            public callTable(ICallItem item, BaseCalllogRecord record, string countryCode)
            {
                // answered is 1 only for a positive duration on a record typed incoming or dialed;
                // missed, cancled or zero-length calls give 0. This test reads record.calltype,
                // whereas flags below come from item.CallType.
                if (record.duration.TotalMilliseconds > 0 && (record.calltype == CallType.incoming || record.calltype == CallType.dialed))
                    answered = 1;
                else
                    answered = 0;
                // Converted with DateTimeUtils.ToEpoch1970, which GetItems reverses with
                // DateTimeFrom1970.
                this.date = (long)DateTimeUtils.ToEpoch1970(item.Time);
                this.address = record.number;
                this.name = string.Empty;
                // The cast drops fractional seconds, so 90.7 s is stored as 90.
                this.duration =(int) record.duration.TotalSeconds;
                this.country_code = countryCode;
                this.network_code = "00";
                this.read = item.Read ? 1 : 0;
                this.originalAddress = string.Empty;
                // Bit 0 of flags is what GetItems and the timer triggers read. Missed (5) and
                // incoming (1) set it, while dialed (0) and cancled (2) clear it, so with a zero
                // duration 5 reads back as missed and 2 as cancled. Any other call type leaves
                // flags at 0.
                switch (item.CallType)
                {
                    case CallType.missed:
                        this.flags = 5;
                        break;
                    case CallType.incoming:
                        this.flags = 1;
                        break;
                    case CallType.dialed:
                        this.flags = 0;
                        break;
                    case CallType.cancled:
                        this.flags = 2;
                        break;
                }
            }
        }
        #endregion
        /// <summary>
        /// When needCheckCreateDB is false, no file check or rebuild happens and the file is used
        /// as it is.
        /// </summary>
        public CallLogDB7(string dbPath,Version version,bool needCheckCreateDB):base(dbPath,version)
        {
            if(needCheckCreateDB)
                CheckCreateDB();
        }

        /// <summary>
        /// Makes sure dbPath holds a usable database, recreating it from the version's schema
        /// script when it is absent, empty or reported corrupt.
        /// </summary>
        private void CheckCreateDB()
        {
            FileInfo dbInfo = new FileInfo(dbPath);
            // A missing or zero-length file is rebuilt without probing.
            bool needCreate = (!dbInfo.Exists) || dbInfo.Length == 0;
            // An existing file is probed only while the connection is not already open; a count on
            // call surfaces a damaged file as a SQLiteException.
            if (!needCreate&&helper.Connection.State != ConnectionState.Open)
            {
                try
                {
                    helper.ExecuteIntScalar("select count(*) from call");
                }
                catch (SQLiteException e)
                {
                    Loger.WriteLine(string.Format("Open the db {0} error: ", dbPath),e);
                    // Only the Corrupt result code leads to deletion and rebuild; any other error
                    // is logged and the file is kept.
                    if (e.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        needCreate = true;
                        // The connection is closed before the delete so the file is no longer held
                        // by it.
                        helper.DisConnect();
                        dbInfo.Delete();
                    }
                }
              
            }

            if (needCreate)
                try
                {
                    // CreateFile writes a zero-length file at dbPath, so its directory has to
                    // exist first.
                    if (!dbInfo.Directory.Exists)
                        dbInfo.Directory.Create();
                    SQLiteConnection.CreateFile(dbPath);
                    // Major 7 and above runs createDB7Sqls, major 6 runs createDB6Sqls and
                    // anything lower runs createDB5Sqls; for example, 6.1 gets createDB6Sqls.
                    if (version.Major >= 7)
                        helper.ExecuteNonQuery(createDB7Sqls);
                    else
                        if (version.Major >= 6)
                            helper.ExecuteNonQuery(createDB6Sqls);
                        else
                            helper.ExecuteNonQuery(createDB5Sqls);
                }
                catch (Exception e)
                {
                    // Errors during creation are logged and swallowed, so the constructor does not
                    // throw from here and later queries meet whatever state the file was left in.
                    Loger.Write(e);
                }
        }
        #region GetItems

        /// <summary>
        /// Returns every call row as a BaseCalllogRecord. When Exists is false, or the query yields
        /// null or no rows, the result is an empty list rather than null.
        /// </summary>
        public IList<BaseCalllogRecord> GetItems()
        {
            List<BaseCalllogRecord> items = new List<BaseCalllogRecord>();
            if (Exists)
            {
                // Aliases rename ROWID to id and flags to calltype for the CallLogDBItem mapping.
                string querySql = "select ROWID as id,address,flags as calltype,duration,date";
                // The read column exists only in the 6 and 7 schemas, so 5.x queries omit it.
                if (version.Major >= 6)
                {
                    querySql += ",read";
                }
                querySql += " from call";
                IList<CallLogDBItem> list = helper.ExecuteDataList<CallLogDBItem>(querySql);
                if (list != null && list.Count > 0)
                {
                    foreach (CallLogDBItem dbCallItem in list)
                    {
                        CallType calltype;
                        // Only bit 0 of flags and whether the duration is zero decide the type.
                        // Flags 5 with duration 0 gives missed, flags 1 with 30 gives incoming,
                        // flags 0 with 0 gives cancled, and flags 0 with 42 gives dialed.
                        if ((dbCallItem.calltype & 1) == 1)
                        {
                            if (dbCallItem.duration == 0)
                                calltype = CallType.missed;
                            else
                                calltype = CallType.incoming;
                        }
                        else if ((dbCallItem.calltype & 1) == 0)
                        {
                            if (dbCallItem.duration == 0)
                                calltype = CallType.cancled;
                            else
                                calltype = CallType.dialed;
                        }
                        else
                            calltype = CallType.none;

                        // Each record keeps ROWID as its id, has its duration rebuilt from whole
                        // seconds and is tagged ExtCallType.iphone.
                        BaseCalllogRecord calllog = new BaseCalllogRecord
                                                    {
                                                        id =dbCallItem.id,
                                                        calltype = calltype,
                                                        duration = TimeSpan.FromSeconds(dbCallItem.duration),
                                                        number = dbCallItem.address,
                                                        time = DateTimeUtils.DateTimeFrom1970(dbCallItem.date),
                                                        read = dbCallItem.read,
                                                        extcalltype = ExtCallType.iphone
                                                    };
                        items.Add(calllog);
                    }
                }
            }
            return items;
        }
        #endregion

        #region GetMaxPK
        /// <summary>
        /// Highest ROWID in call; it supplies the id for appended rows and the sequence number
        /// written by Commit.
        /// </summary>
        private int GetMaxPK()
        {
            return helper.ExecuteIntScalar("SELECT max(ROWID) FROM call");
        }
        #endregion

        /// <summary>
        /// Counts all rows in call, including ones appended but not yet committed.
        /// </summary>
        public int GetCallCount()
        {
            return helper.ExecuteIntScalar("select count(*) from call");
        }

        #region UpdateCallItem
        /// <summary>
        /// Deletes by ROWID through a bound parameter and returns the affected-row count, which is
        /// 0 when no row has that id.
        /// </summary>
        private int DeleteCallItem(ICallItem callItem)
        {
            return helper.ExecuteNonQuery("delete from call where ROWID=@id",
                                          new SQLiteParameter[]
                                          {
                                              new SQLiteParameter("@id", callItem.Id)
                                          });
        }
        /// <summary>
        /// Narrows the long rowid returned by helper to int.
        /// </summary>
        private int GetLastInsertRowId()
        {
            return (int) helper.GetLastInsertRowId();
        }
        /// <summary>
        /// Writes one item according to its ItemState and returns the row count from that
        /// operation; UnChanged returns 0.
        /// </summary>
        public int UpdateCallItem(ICallItem item, string countryCode)
        {
            int ret = 0;
            switch (item.ItemState)
            {
                case DataItemState.UnChanged:
                    break;
                case DataItemState.Changed:
                    // Both images are built with the same item, so date, read and flags come from
                    // the item in each. Only the record-derived columns (address, duration,
                    // answered) can differ between the original and current image.
                    callTable originalTab = new callTable(item, (BaseCalllogRecord)item.OriginalRecord, countryCode);
                    callTable tab = new callTable(item, (BaseCalllogRecord)item.Record, countryCode);
                    ret = UpdateTableByDataItem("call", item, originalTab, tab);
                    break;
                case DataItemState.Appended:
                    callTable newtab = new callTable(item, (BaseCalllogRecord)item.Record, countryCode);
                    // The id column, not ROWID, gets the highest ROWID plus one; for example, with
                    // 41 as the highest ROWID the new row's id is 42.
                    newtab.id = GetMaxPK() + 1;
                    ret = UpdateTableByDataItem("call", item, newtab);
                    // item.Id takes newtab.ROWID whatever ret is, while maxKey moves only when ret
                    // is positive.
                    item.Id = newtab.ROWID;
                    if (ret > 0) 
                        maxKey = newtab.ROWID;
                    break;
                case DataItemState.Deleted:
                    // Deletion returns at once with the delete count.
                    return DeleteCallItem(item);
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Removes every call row. The timer triggers fire only on INSERT, so the timer totals in
        /// _SqliteDatabaseProperties stay as they are.
        /// </summary>
        public int ClearAll()
        {
            return helper.ExecuteNonQuery("delete from call");
        }

        /// <summary>
        /// Overwrites the __CPRecordSequenceNumber value. Of the three scripts, only createDB7Sqls
        /// seeds that key, so in a file built from the 5 or 6 script the update matches no row and
        /// returns 0.
        /// </summary>
        private int UpdateMaxPK(int maxPK)
        {
            return helper.ExecuteNonQuery("update _SqliteDatabaseProperties set value=@id where key='__CPRecordSequenceNumber'",
                                       new SQLiteParameter[]
                                       {
                                           new SQLiteParameter("@id", maxPK)
                                       });
        }
        public void Commit()
        {
            // For example, with 41 as the highest ROWID, 42 is stored.
            UpdateMaxPK(GetMaxPK() + 1);
        }
    }
}
