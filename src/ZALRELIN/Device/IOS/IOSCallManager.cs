using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's call history: call_history.db through CallLogDB7 up to iOS 7, the
    /// CallHistory.storedata store (ZCALLRECORD) from iOS 8. Added and removed calls are written
    /// into the backed-up database and restored to the device on Save.
    /// </summary>
    internal class IOSCallManager : IOSWritableContentManager, ICallManager
    {
        private const string StorePath = "Library/CallHistoryDB/CallHistory.storedata";
        private const string DB7Path = "Library/CallHistory/call_history.db";
        private readonly CallList callLog;

        public IOSCallManager(IOSDevice device)
            : base(device)
        {
            this.callLog = new CallList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.CallLogs; }
        }

        public ICallItemList CallLog
        {
            get { return this.callLog; }
        }

        public CallCapacitabilities Capacitabilities
        {
            get { return CallCapacitabilities.Load | CallCapacitabilities.ClearItems; }
        }

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            CallItem[] changes = DeletedFirst(this.callLog.GetChanges());
            if (changes.Length == 0)
            {
                return true;
            }
            if (this.IOSVersion.Major >= 8)
            {
                string store = this.GetDBFile("HomeDomain", StorePath);
                if (store == null)
                {
                    task.ErrorText = "The device has no call history.";
                    return false;
                }
                WriteCallHistoryStore(store, changes);
                files.Add(new KeyValuePair<string, string>("HomeDomain", StorePath));
            }
            else
            {
                string db = this.GetDBFile("WirelessDomain", DB7Path);
                if (db == null)
                {
                    task.ErrorText = "The device has no call history.";
                    return false;
                }
                using (CallLogDB7 callDB = new CallLogDB7(db, this.IOSVersion, false))
                {
                    string country = ((IOSDeviceInfo)this.device.DeviceInfo).Locale;
                    foreach (CallItem item in changes)
                    {
                        callDB.UpdateCallItem(item, country);
                    }
                    callDB.Commit();
                }
                files.Add(new KeyValuePair<string, string>("WirelessDomain", DB7Path));
            }
            return true;
        }

        protected override void OnClear()
        {
            this.callLog.Clear();
        }

        protected override void OnAccepted()
        {
            this.callLog.AcceptChanges();
            this.statItem.Set(this.callLog.Count, 0);
        }

        /// <summary>
        /// Writes added and removed calls into a CallHistory.storedata file: a new call is a
        /// ZCALLRECORD row under the next key of the store's CallRecord entity.
        /// </summary>
        internal static void WriteCallHistoryStore(string path, IEnumerable<CallItem> changes)
        {
            using (SqliteHelper helper = new SqliteHelper(path))
            {
                helper.ExecuteNonQuery("BEGIN");
                foreach (CallItem item in changes)
                {
                    if (item.ItemState == DataItemState.Deleted)
                    {
                        helper.ExecuteNonQuery("DELETE FROM ZCALLRECORD WHERE Z_PK = @pk", new SQLiteParameter("@pk", item.Id));
                    }
                    else if (item.ItemState == DataItemState.New)
                    {
                        int pk = Math.Max(helper.ExecuteIntScalar("SELECT Z_MAX FROM Z_PRIMARYKEY WHERE Z_NAME = 'CallRecord'"),
                            helper.ExecuteIntScalar("SELECT ifnull(max(Z_PK), 0) FROM ZCALLRECORD")) + 1;
                        helper.ExecuteNonQuery("INSERT INTO ZCALLRECORD (Z_PK, Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZLOCATION, ZNAME, ZSERVICE_PROVIDER, ZUNIQUE_ID) " +
                            "VALUES (@pk, (SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME = 'CallRecord'), 1, @answered, 1, 0, 0, @originated, @read, @date, @duration, @address, @location, @name, @provider, @uid)",
                            new SQLiteParameter("@pk", pk),
                            new SQLiteParameter("@answered", item.CallType == CallType.Incoming || item.CallType == CallType.Outgoing ? 1 : 0),
                            new SQLiteParameter("@originated", item.CallType == CallType.Outgoing || item.CallType == CallType.Unanswered ? 1 : 0),
                            new SQLiteParameter("@read", item.Read ? 1 : 0),
                            new SQLiteParameter("@date", item.Time.ToEpoch2001()),
                            new SQLiteParameter("@duration", item.Duration.TotalSeconds),
                            new SQLiteParameter("@address", item.Number),
                            new SQLiteParameter("@location", item.Location),
                            new SQLiteParameter("@name", item.ContactName),
                            new SQLiteParameter("@provider", item.ServiceProvider ?? "com.apple.Telephony"),
                            new SQLiteParameter("@uid", Guid.NewGuid().ToString().ToUpperInvariant()));
                        helper.ExecuteNonQuery("UPDATE Z_PRIMARYKEY SET Z_MAX = @pk WHERE Z_NAME = 'CallRecord'", new SQLiteParameter("@pk", pk));
                        item.Id = pk;
                    }
                }
                helper.ExecuteNonQuery("COMMIT");
            }
        }

        /// <summary>
        /// A computer cannot end a call of the device.
        /// </summary>
        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            return new DummyAsyncTask(false, "An iOS device does not end calls for the computer.", completed, null);
        }

        protected override bool OnLoad(AsyncTask task)
        {
            IList<BaseCalllogRecord> records;
            if (this.IOSVersion.Major >= 8)
            {
                string store = this.GetDBFile("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata");
                records = store != null ? ReadCallHistoryStore(store) : new List<BaseCalllogRecord>();
            }
            else
            {
                string db = this.GetDBFile("WirelessDomain", "Library/CallHistory/call_history.db");
                if (db != null)
                {
                    using (CallLogDB7 callDB = new CallLogDB7(db, this.IOSVersion, false))
                    {
                        records = callDB.GetItems();
                    }
                }
                else
                {
                    records = new List<BaseCalllogRecord>();
                }
            }
            List<CallItem> items = new List<CallItem>();
            foreach (BaseCalllogRecord record in records)
            {
                items.Add(new CallItem(record));
            }
            this.callLog.Reload(items);
            this.statItem.Set(items.Count, 0);
            return true;
        }

        /// <summary>
        /// Reads the calls of a CallHistory.storedata file. Columns a version lacks stay at their
        /// defaults; ZDATE counts seconds from 2001. The store declares ZDATE as TIMESTAMP, so it
        /// is read as a number through an expression column (ZDATE_SECONDS), which the provider
        /// does not take for a date.
        /// </summary>
        internal static IList<BaseCalllogRecord> ReadCallHistoryStore(string path)
        {
            List<BaseCalllogRecord> records = new List<BaseCalllogRecord>();
            using (SqliteHelper helper = new SqliteHelper(path))
            using (SQLiteDataReader reader = helper.ExecuteReader("SELECT *, CAST(ZDATE AS REAL) AS ZDATE_SECONDS FROM ZCALLRECORD ORDER BY ZDATE DESC"))
            {
                Dictionary<string, int> columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    columns[reader.GetName(i)] = i;
                }
                while (reader.Read())
                {
                    BaseCalllogRecord record = new BaseCalllogRecord();
                    record.id = GetInt(reader, columns, "Z_PK");
                    record.uid = GetText(reader, columns, "ZUNIQUE_ID");
                    record.number = GetText(reader, columns, "ZADDRESS");
                    record.time = DateTimeUtils.DateTimeFrom2001(GetDouble(reader, columns, "ZDATE_SECONDS"));
                    record.duration = TimeSpan.FromSeconds(GetDouble(reader, columns, "ZDURATION"));
                    bool originated = GetInt(reader, columns, "ZORIGINATED") != 0;
                    bool answered = GetInt(reader, columns, "ZANSWERED") != 0;
                    record.calltype = originated ? CallType.Outgoing : answered ? CallType.Incoming : CallType.Missed;
                    int callType = GetInt(reader, columns, "ZCALLTYPE");
                    record.extcalltype = callType != 0 && callType != 1 ? ExtCallType.iphone : ExtCallType.Normal;
                    record.contactName = GetText(reader, columns, "ZNAME");
                    record.location = GetText(reader, columns, "ZLOCATION");
                    record.serviceprovider = GetText(reader, columns, "ZSERVICE_PROVIDER");
                    record.read = !columns.ContainsKey("ZREAD") || GetInt(reader, columns, "ZREAD") != 0;
                    records.Add(record);
                }
            }
            return records;
        }

        private static int GetInt(IDataRecord reader, Dictionary<string, int> columns, string name)
        {
            int index;
            return columns.TryGetValue(name, out index) ? reader.GetInt32(index, 0) : 0;
        }

        private static double GetDouble(IDataRecord reader, Dictionary<string, int> columns, string name)
        {
            int index;
            if (!columns.TryGetValue(name, out index) || reader.IsDBNull(index))
            {
                return 0;
            }
            return Convert.ToDouble(reader.GetValue(index), System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string GetText(IDataRecord reader, Dictionary<string, int> columns, string name)
        {
            int index;
            return columns.TryGetValue(name, out index) ? reader.GetString(index, null) : null;
        }

        internal class CallItem : DataItem<BaseCalllogRecord>, ICallItem
        {
            public CallItem(BaseCalllogRecord record)
                : base(record)
            {
            }

            public int Id { get { return this.Record.id; } set { this.Record.id = value; } }
            public string Number { get { return this.Record.number; } }
            public DateTime Time { get { return this.Record.time; } }
            public TimeSpan Duration { get { return this.Record.duration; } }
            public CallType CallType { get { return this.Record.calltype; } }
            public ExtCallType ExtCallType { get { return this.Record.extcalltype; } }
            public int ContactId { get { return this.Record.contactid; } }
            public string ContactName { get { return this.Record.contactName; } }
            public string Location { get { return this.Record.location; } }
            public string ServiceProvider { get { return this.Record.serviceprovider; } }
            public string UID { get { return this.Record.uid; } }
            public bool Read { get { return this.Record.read; } }

            /// <summary>
            /// Saves the call with its list's other changes.
            /// </summary>
            public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
            {
                return IOSContentManager.SaveItemOf(this, completed, userState);
            }
        }

        internal class CallList : IOSItemList<CallItem, ICallItem>, ICallItemList
        {
            public CallList(IOSCallManager owner)
                : base(owner)
            {
            }

            public ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype)
            {
                BaseCalllogRecord record = new BaseCalllogRecord();
                record.number = number;
                record.time = time;
                record.duration = duration;
                record.calltype = calltype;
                record.read = true;
                CallItem item = new CallItem(record);
                this.Add(item);
                return item;
            }

            ICallItem ICallItemList.Find(int id)
            {
                return this.Find(id);
            }
        }
    }
}
