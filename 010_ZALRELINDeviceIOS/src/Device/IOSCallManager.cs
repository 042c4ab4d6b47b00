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
    /// CallHistory.storedata store (ZCALLRECORD) from iOS 8.
    /// </summary>
    internal class IOSCallManager : IOSContentManager, ICallManager
    {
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
            get { return CallCapacitabilities.Load; }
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
