/*
 * Reads and writes an iOS-style Messages SQLite store (chat, message, handle, attachment and their
 * join tables), choosing table layouts and query text by the major number in dbVersion. The
 * constructor opens the file, lets CheckCreateDB adopt the version recorded in
 * _SqliteDatabaseProperties or write a fresh schema, and only then has InitSqls build the
 * version-dependent SELECT text. Reads map query rows onto DB*Record objects whose Fill methods
 * copy them into IOSThreadRecord, IOSSmsRecord and IOSAttachmentRecord, caching messages per chat
 * and attachments per message on first use. Writes go through UpdateThread, UpdateMsg and
 * UpdateAttachment, which turn each item's DataItemState into an insert, update or delete of
 * *Table row objects between BeginUpdate and EndUpdate. A thread must be written before its
 * messages and a message before its attachments, because each join row reads the Id the previous
 * insert assigned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
using System.Text;
using System.Threading;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Diagnostics;

using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Tasks;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.Base.SMS
{
    #region IOSSMSDB
    /// <summary>
    /// One instance owns one SqliteHelper on one file; the per-instance caches below are not
    /// locked, so calls on the same instance are expected to come from one thread at a time.
    /// </summary>
    internal sealed class SMSDB6 : ISMSDB,IDisposable
    {
        #region Private
        /// <summary>
        /// Starts as the caller's device version; CheckCreateDB may replace it with the version
        /// read from _ClientVersion or with the X.0 version of a schema it just created, and every
        /// later branch on Major (7, 8, 9, 10, 11) reads the replaced value.
        /// </summary>
        System.Version dbVersion;
        string dbPath;
        /// <summary>
        /// Single access point for all SQL in this class; created with WAL journaling and ISO8601
        /// UTC dates, and disposed only through Dispose(true).
        /// </summary>
        SqliteHelper helper;
        /// <summary>
        /// Lazily filled by GetItems(thread) with every message row grouped by chat_id; null means
        /// not loaded. ClearAll empties it but leaves it non-null, so GetItems(thread) then finds
        /// nothing to group until the instance is recreated.
        /// </summary>
        Dictionary<int, IList<DBSmsRecord>> threadSmsDict;
        /// <summary>
        /// Lazily filled by GetAttachments with every attachment row grouped by msg_id; same
        /// null-means-not-loaded rule and same ClearAll behaviour as threadSmsDict.
        /// </summary>
        Dictionary<int, IList<DBAttachmentRecord>> smsAttachsDict;
        /// <summary>
        /// Handle rows seen during the current batch, keyed by GetHandleDictId(service, id) and
        /// also by the uncanonicalized id; EndUpdate and ClearAll empty it so cached ROWIDs never
        /// outlive the transaction that created them.
        /// </summary>
        Dictionary<string, HandleTable> idhandles = new Dictionary<string, HandleTable>();
        #endregion

        /// <summary>
        /// needCheckCreateDB controls whether a missing, empty or corrupt file gets a new schema;
        /// with false the file is only probed.
        /// </summary>
        public SMSDB6(string dbPath, System.Version dbVersion, bool needCheckCreateDB)
        {
            this.dbVersion = dbVersion;
            this.dbPath = dbPath;

            // The SqliteHelper is built before CheckCreateDB because the probe queries and the
            // CREATE statements all run through it.
            helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.ISO8601, System.DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.Default);
            // Order matters: CheckCreateDB can change dbVersion, and InitSqls must see the final
            // value so the column lists it builds match the schema actually present.
            CheckCreateDB(needCheckCreateDB);
            InitSqls();    
        }

        /// <summary>
        /// Calls Dispose(false), which releases nothing; the helper is only disposed through the
        /// public Dispose.
        /// </summary>
        ~SMSDB6()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the disposing path does work: it drops the transaction reference without committing
        /// it, drops both read caches and disposes the helper, so any pending batch is not
        /// committed by disposing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                transaction = null;
                this.smsAttachsDict = null;
                this.threadSmsDict = null;
                this.helper.Dispose();
            }
        }

        /// <summary>
        /// Decides whether the file needs a schema, adopts the stored version when a usable file
        /// exists, and writes a fresh schema when needed and allowed. SQLite errors during the
        /// probe are logged; only a Corrupt result causes the file to be deleted and rebuilt.
        /// </summary>
        private void CheckCreateDB(bool needCheckCreateDB)
        {
            FileInfo info = new FileInfo(dbPath);
            // A file that does not exist or has zero bytes has no tables, so it is treated like a
            // new database without probing.
            bool need = !info.Exists || info.Length == 0;
            if (!need)
            {
                try
                {
                    // These three selects only test that the core tables exist; a missing table
                    // throws a non-Corrupt SQLiteException, which is logged and leaves need false,
                    // so such a file is kept rather than rebuilt.
                    this.helper.ExecuteNonQuery("select * from chat limit 1");
                    this.helper.ExecuteNonQuery("select * from message limit 1");
                    this.helper.ExecuteNonQuery("select * from attachment limit 1");
                    //若存在则检查表是否兼容
                    string clientVersion = this.helper.ExecuteStringScalar("select value from _SqliteDatabaseProperties where key='_ClientVersion'");
                    // _ClientVersion is read as major digits followed by exactly three minor
                    // digits; the Length >= 4 check guarantees at least one major digit before the
                    // last three.
                    if (!string.IsNullOrEmpty(clientVersion) && clientVersion.Length >= 4)
                    {
                        int major = dbVersion.Major;
                        int minor = dbVersion.Minor;
                        // Example: "10000" splits into "10" and "000", giving major 10 and minor
                        // 0; "6000" gives 6 and 0. The TryParse outputs overwrite the
                        // dbVersion-seeded locals, and nothing changes unless both parses succeed.
                        if (int.TryParse(clientVersion.Substring(0, clientVersion.Length - 3), NumberStyles.Integer, CultureInfo.InvariantCulture, out major))
                        {
                            if(int.TryParse(clientVersion.Substring(clientVersion.Length - 3, 3), NumberStyles.Integer, CultureInfo.InvariantCulture, out minor))
                            {
                                // Stored values below 6 are ignored. With a caller version of 11.2
                                // and a stored "10000", major 10 differs and minor is 0, so
                                // dbVersion becomes 10.0 and later queries use the 10-era columns;
                                // a stored "11000" with caller 11.2 keeps 11.2.
                                if (major >= 6)
                                {
                                    if (major != dbVersion.Major && minor == 0)
                                    {
                                        dbVersion = new Version(major, minor);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    Loger.WriteLine(string.Format("Open the db {0} error: ", dbPath), ex);
                    // On a corrupt file the connection is closed first so the file can be deleted,
                    // then need is set so the creation block below rebuilds it if allowed.
                    if (ex.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        need = true;

                        this.helper.DisConnect();
                        info.Delete();
                    }
                }
            }

            // Creation happens only when the file needs it and the caller passed
            // needCheckCreateDB; otherwise a missing or deleted file is left absent.
            if (need && needCheckCreateDB)
            {
                try
                {
                    if (!info.Directory.Exists)
                    {
                        info.Directory.Create();
                    }
                    // CreateFile writes an empty database file at dbPath; the directory is made
                    // first because CreateFile does not create parent folders.
                    SQLiteConnection.CreateFile(dbPath);
                    // Picks the newest schema not above the requested major and resets dbVersion
                    // to that schema's X.0. Example: a request for 9.3 gets create7DBSqls and
                    // dbVersion 7.0, so InitSqls adds chat.display_name but not chat.group_id,
                    // matching the 7 schema's chat table, which has no group_id.
                    if (dbVersion.Major >= 11)
                    {
                        dbVersion = new Version(11, 0);
                        this.helper.ExecuteNonQuery(create11DBSqls);
                    }
                    else if (dbVersion.Major >= 10)
                    {
                        dbVersion = new Version(10, 0);
                        this.helper.ExecuteNonQuery(create10DBSqls);
                    }
                    else if (dbVersion.Major >= 7)
                    {
                        dbVersion = new Version(7, 0);
                        this.helper.ExecuteNonQuery(create7DBSqls);
                    }
                    else
                    {
                        dbVersion = new Version(6, 0);
                        this.helper.ExecuteNonQuery(create6DBSqls);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while creating the schema is only logged; the constructor still
                    // continues to InitSqls with whatever dbVersion was set.
                    Loger.Write(ex);
                }
            }
        }

        /// <summary>
        /// Set by BeginUpdate and cleared by EndUpdate or Dispose; null means no batch is open.
        /// </summary>
        SQLiteTransaction transaction = null;
        /// <summary>
        /// Opens the helper's connection and starts a transaction on it; callers pair it with
        /// EndUpdate, which commits.
        /// </summary>
        public void BeginUpdate()
        {
            helper.Open();
            transaction = helper.Connection.BeginTransaction();
        }

        /// <summary>
        /// Commits the batch started by BeginUpdate; with no open transaction it only clears the
        /// handle cache. A failing commit is rolled back and the exception is rethrown, and the
        /// transaction object is disposed either way.
        /// </summary>
        public void EndUpdate()
        {
            // The handle cache is cleared first and unconditionally, so a rolled-back batch cannot
            // leave ROWIDs of handles that no longer exist.
            this.idhandles.Clear();
            SQLiteTransaction t = transaction;
            if(t!=null)
            {
                try
                {
                    // The field is cleared before Commit, so after a commit failure a second
                    // EndUpdate finds nothing to commit instead of retrying the same transaction.
                    transaction = null;
                    t.Commit();
                }
                catch (Exception)
                {
                    t.Rollback();
                    throw;
                }
                finally
                {
                    t.Dispose();
                }
            }
        }

        /// <summary>
        /// Tests only that the file exists on disk, not that it holds the expected tables.
        /// </summary>
        public bool Exists
        {
            get
            {
                return File.Exists(dbPath);
            }
        }
        #endregion

        #region Read
        /// <summary>
        /// Returns one IOSThreadRecord per distinct single-number conversation, merging chat rows
        /// that share a room name into one record whose Ids lists every merged chat ROWID. Rows
        /// arrive newest first, so the first row of a group supplies the record's fields and later
        /// rows only add their ids.
        /// </summary>
        public IList<IOSThreadRecord> GetThreads()
        {
            List<IOSThreadRecord> records = new List<IOSThreadRecord>();
            IList<DBThreadRecord> lst =
            QueryThreads();
            Dictionary<string, IOSThreadRecord> smsDict=new Dictionary<string,IOSThreadRecord>();
            foreach (DBThreadRecord item in lst)
            {
                // room_name here is the query's alias, which falls back to chat_identifier when
                // the chat has no room name, so two one-to-one chats with the same identifier (for
                // example one per service) share a key.
                string roomName =item.room_name==null?string.Empty:item.room_name;
                IOSThreadRecord record;
                // Example: rows with ids 9 and 3 both keyed "X" arrive in that order; row 9
                // creates the record with Ids [9], row 3 only appends, giving Ids [9, 3] and the
                // fields of chat 9.
                if (smsDict.TryGetValue(roomName, out record))
                {
                    record.Ids.Add(item.id);
                }
                else
                {
                    record = new IOSThreadRecord();
                    item.Fill(record);
                    records.Add(record);

                    record.Ids.Add(item.id);

                    // Only records with exactly one number are registered for merging, so group
                    // chats always stay separate records even if their room names repeat.
                    if (record.numbers.Length == 1)
                    {
                        smsDict.Add(roomName, record);
                    }
                }
                
            }
            return records;
        }
        /// <summary>
        /// Converts every message row returned by QueryItems, without grouping and without
        /// rewriting chat_id.
        /// </summary>
        public IList<IOSSmsRecord> GetItems()
        {
            List<IOSSmsRecord> records = new List<IOSSmsRecord>();
            IEnumerable<DBSmsRecord> lst = this.QueryItems();
            foreach (DBSmsRecord item in lst)
            {
                IOSSmsRecord record = new IOSSmsRecord();
                item.Fill(record);
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// Returns the messages of every chat ROWID merged into the thread's record, all relabelled
        /// with the record's own id. The first call loads all messages once into threadSmsDict;
        /// later calls reuse that cache and do not see rows written since.
        /// </summary>
        public IList<IOSSmsRecord> GetItems(IBaseIOSSmsThread thread)
        {
            //如果从来没有读取过sms记录，则读取所有sms记录并保存在threadSmsDict中。
            if (this.threadSmsDict == null)
            {
                IEnumerable<DBSmsRecord> lst = QueryItems();
                this.threadSmsDict = new Dictionary<int, IList<DBSmsRecord>>();
                foreach (DBSmsRecord item in lst)
                {
                    int threadId = item.chat_id;
                    IList<DBSmsRecord> subItems;
                    if (!this.threadSmsDict.TryGetValue(threadId, out subItems))
                    {
                        subItems = new List<DBSmsRecord>();
                        this.threadSmsDict.Add(threadId, subItems);
                    }
                    subItems.Add(item);
                }
            }

            IList<DBSmsRecord> items;
            List<IOSSmsRecord> records = new List<IOSSmsRecord>();
            //从保存的记录中找出需要的线程记录。
            //如果新建了删除了线程并将线程记录重新写入数据库的话，这种方法可以有正确的线程记录
            //contact.Ids 保存了线程被删除时的sms线程ids。
            //由于线程被删除时会同时删除线程对应的Sms记录，所以contact对应的Sms记录一定在threadId里面。
            IOSThreadRecord sthr=(IOSThreadRecord)thread.Record;
            // A record with an empty Ids list is treated as a single chat whose only id is its
            // own, so the loop below still finds its messages.
            if (sthr.Ids != null && sthr.Ids.Count == 0)
            {
                sthr.Ids.Add(sthr.id);
            }
            foreach (int id in sthr.Ids)
            {
                if (this.threadSmsDict.TryGetValue(id, out items))
                {
                    foreach (DBSmsRecord item in items)
                    {
                        IOSSmsRecord record = new IOSSmsRecord();
                        item.Fill(record);
                        //修改记录中的chat_id为线程实际的id,以保证以后添加的记录能正确的加在这个线程里。
                        record.chat_id = sthr.id;
                        records.Add(record);
                    }
                }
            }
            // Messages from several merged chats are interleaved by time; a single chat's list is
            // returned in the order the query yielded it.
            if (sthr.Ids.Count > 1)
            {
                records.Sort(TimeComparer);
            }
            return records;
        }

        /// <summary>
        /// Orders by message time and breaks ties by id, so two messages stamped in the same second
        /// keep their insertion order.
        /// </summary>
        private int TimeComparer(IOSSmsRecord a, IOSSmsRecord b)
        {
            int r = a.time.CompareTo(b.time);
            if (r == 0)
            {
                r = a.id.CompareTo(b.id);
            }
            return r;
        }

        /// <summary>
        /// Returns the parts of a message (text runs and file attachments) in body order, loading
        /// all attachment rows once into smsAttachsDict. Messages with no attachment rows get an
        /// empty list, even if their body holds text.
        /// </summary>
        public IList<IOSAttachmentRecord> GetAttachments(IBaseIOSSmsItem smsItem, string smsRootPath, bool useHashFileName)
        {
            IList<DBAttachmentRecord> attachRecords;
            if (this.smsAttachsDict == null)
            {
                IList<DBAttachmentRecord> lst;
                // The 7-and-later query also selects transfer_name and total_bytes; the 6 query
                // omits them.
                if (dbVersion.Major >= 7)
                {
                    lst =
                     QueryiOS7Attachments();
                }
                else
                {
                    lst =
                    QueryiOS6Attachments();
                }

                this.smsAttachsDict = new Dictionary<int, IList<DBAttachmentRecord>>();
                Stopwatch sw = Stopwatch.StartNew();
                foreach (DBAttachmentRecord item in lst)
                {
                    int smsId = item.msg_id;
                    IList<DBAttachmentRecord> subItems;
                    if (!this.smsAttachsDict.TryGetValue(smsId, out subItems))
                    {
                        subItems = new List<DBAttachmentRecord>();
                        this.smsAttachsDict.Add(smsId, subItems);
                    }
                    subItems.Add(item);
                }
                TimeSpan timelie = sw.Elapsed;
                sw.Stop();

            }
            int messageId = smsItem.Id;
            // TryGetValue leaves attachRecords null on a miss, which the check below turns into an
            // empty list.
            this.smsAttachsDict.TryGetValue(messageId, out attachRecords);
            if (attachRecords != null)
            {
                return this.ConvertAttachments(smsItem, smsRootPath, useHashFileName, attachRecords);
            }
            else
            {
                return new List<IOSAttachmentRecord>();
            }
        }
        /// <summary>
        /// Sums total_bytes over all attachment rows for Major 7 and above; for older versions, or
        /// when the query throws, it returns 0 after logging.
        /// </summary>
        public long GetTotalAttachmentSize()
        {
            long size = 0;
            if (dbVersion.Major >= 7)
            {
                try
                {
                    size = this.helper.ExecuteInt64Scalar("select sum(total_bytes) from attachment");
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Get Total Attachment Size Error: ", ex);
                }
            }
            return size;
        }
        /// <summary>
        /// Collects every non-empty attachment filename as stored; on an error it logs and returns
        /// whatever was read before the failure.
        /// </summary>
        public IList<string> GetAllAttachmentFileFullNameList()
        {
            List<string> lst = new List<string>();
            try
            {
                string sql = "select filename from attachment";
                using (SQLiteDataReader reader = helper.ExecuteReader(sql))
                {
                    while (reader.Read())
                    {
                        // NULL filenames are read as null and then skipped together with empty
                        // strings.
                        string filePath = reader.IsDBNull(0) ? null : reader.GetString(0);
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            lst.Add(filePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
            return lst;
        }
        #endregion

        #region private
        private IList<IOSAttachmentRecord> ConvertAttachments(IBaseIOSSmsItem smsItem, string smsRootPath, bool useHashFileName, IList<DBAttachmentRecord> attachmentRecords)
        {
            List<IOSAttachmentRecord> attachments = new List<IOSAttachmentRecord>();
            // A null body or no rows gives an empty list; a body without any marker but with rows
            // yields one text record for the whole body and uses none of the rows.
            if (smsItem.Body != null && attachmentRecords != null && attachmentRecords.Count > 0)
            {
                int index = 0;
                StringBuilder sb = new StringBuilder();
                string body = smsItem.Body;

                for (int i = 0; i < body.Length; i++)
                {
                    char c = body[i];
                    if (c == 65532)
                    {
                        // Pending text is flushed before the attachment that follows it, so text
                        // and files keep their order in the body.
                        if (sb.Length > 0)
                        {
                            string s = sb.ToString();
                            IOSAttachmentRecord record = new IOSAttachmentRecord();
                            DBAttachmentRecord tmpRecord = new DBAttachmentRecord(s);
                            tmpRecord.Fill(smsItem, record, smsRootPath, useHashFileName);
                            attachments.Add(record);
                            sb.Remove(0, sb.Length);
                        }
                        // Markers beyond the number of rows are skipped, but index still advances
                        // so later markers stay aligned with their positions.
                        if (attachmentRecords != null && attachmentRecords.Count - 1 >= index)
                        {
                            DBAttachmentRecord smsRecord = attachmentRecords[index];
                            IOSAttachmentRecord record = new IOSAttachmentRecord();
                            smsRecord.Fill(smsItem, record, smsRootPath, useHashFileName);
                            attachments.Add(record);
                        }
                        index++;
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                //添加最后的文本
                if (attachmentRecords != null && attachmentRecords.Count > 0 && sb.Length > 0)
                {
                    string s = sb.ToString();
                    IOSAttachmentRecord record = new IOSAttachmentRecord();
                    DBAttachmentRecord tmpRecord = new DBAttachmentRecord(s);
                    tmpRecord.Fill(smsItem, record, smsRootPath, useHashFileName);
                    attachments.Add(record);
                }
            }
            else
            {
                string body = smsItem.Body;
            }
            return attachments;
        }
        #endregion

        #region Write
        #region Table Datas
        /// <summary>
        /// Row shape of SMSThreadsQuerySql: the field names match the query's column aliases,
        /// including the '|'-joined handle lists number, numberex and country.
        /// </summary>
        internal class DBThreadRecord
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string room_name;
            [Obfuscation]
            public string service_name;
            [Obfuscation]
            public int msgcount;
            [Obfuscation]
            public int unread_count;
            [Obfuscation]
            public int lastmsgid;
            [Obfuscation]
            public byte[] properties;
            [Obfuscation]
            public string number;
            [Obfuscation]
            public string numberex;
            [Obfuscation]
            public string country;
            [Obfuscation]
            public string text;
            [Obfuscation]
            public string subject;
            [Obfuscation]
            public long date;
            [Obfuscation]
            public string account_id;
            [Obfuscation]
            public string account_login;
            [Obfuscation]
            public string group_id;
            [Obfuscation]
            public string display_name;
            /// <summary>
            /// Copies a chat row onto an IOSThreadRecord, splitting the concatenated handle columns
            /// back into arrays and deriving read state, service and display time.
            /// </summary>
            public void Fill(IOSThreadRecord record)
            {
                record.id = this.id;
                record.msgcount = this.msgcount;
                record.unreadcount = this.unread_count;
                record.snippet = this.text;
                // The chat counts as iMessage only when service_name equals "iMessage" ignoring
                // case; a null or other service name gives false.
                record.ismadrid = string.Equals(this.service_name, "iMessage", StringComparison.CurrentCultureIgnoreCase);
                // date is the newest message's date from the query, converted with
                // DateTimeFrom2001; unread_count 0 marks the whole thread read.
                record.time = DateTimeUtils.DateTimeFrom2001((double)this.date);
                record.read = this.unread_count == 0;
                if (!string.IsNullOrEmpty(this.number))
                {
                    // The '|' separator is the one the query's group_concat uses, so a group chat
                    // with three handles yields three numbers.
                    record.numbers = this.number.Split('|');
                }
                // Display ids and countries are paired with numbers by position only when both
                // lists are present; otherwise only the canonical numbers are added.
                if (!string.IsNullOrEmpty(this.numberex) && !string.IsNullOrEmpty(this.country))
                {
                    record.numberInfos.Add(record.numbers, this.numberex.Split('|'), this.country.Split('|'));
                }
                else
                {
                    record.numberInfos.Add(record.numbers);
                }
                record.roomName = this.room_name;
                record.accountId = this.account_id;
                record.accountLogin = this.account_login;
                record.group_id = this.group_id;
                record.displayname = this.display_name;
                // properties is a plist; ChatTable stores CKPlaceholderTimeSince1970Property
                // there, and it is used as the thread time only when the chat's message date is 0
                // and the stored value is non-zero.
                if (this.properties != null)
                {
                    NSPropertyList pl = NSPropertyList.FromData(this.properties);
                    if (pl.ContectType == NSDataType.NSDictionary)
                    {
                        double r = pl.ContentDict.TryGetValue<double>("CKPlaceholderTimeSince1970Property", 0);
                        if (this.date == 0 && r != 0)
                            record.time = DateTimeUtils.DateTimeFrom1970(r);
                    }
                }
            }
        }

        /// <summary>
        /// Row shape of the message queries built by InitSqls; balloon_bundle_id and payload_data
        /// are only selected by the query built for Major 10 and above.
        /// </summary>
        internal class DBSmsRecord
        {
            [Obfuscation]
            public int chat_id;
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string guid;
            [Obfuscation]
            public string subject;
            [Obfuscation]
            public string text;
            [Obfuscation]
            public string number;
            [Obfuscation]
            public string numberex;
            [Obfuscation]
            public string account;
            [Obfuscation]
            public string service;
            [Obfuscation]
            public long date;
            [Obfuscation]
            public long date_read;
            [Obfuscation]
            public long date_delivered;
            [Obfuscation]
            public bool is_read;
            [Obfuscation]
            public int error;
            [Obfuscation]
            public int flags;
            [Obfuscation]
            public bool is_from_me;
            [Obfuscation]
            public bool is_sent;
            [Obfuscation]
            public string balloon_bundle_id;
            [Obfuscation]
            public byte[] payload_data;

            /// <summary>
            /// Copies a message row onto an IOSSmsRecord, converting 2001-based dates and deriving
            /// send state and message type.
            /// </summary>
            public void Fill(IOSSmsRecord record)
            {
                record.chat_id = this.chat_id;
                record.id = this.id;
                record.guid = this.guid;
                record.subject = this.subject;
                record.text = this.text;
                //某些短信的radded is有多个号码，但估计用到的是哪个号码，有时会用null号码做为id
                if (!string.IsNullOrEmpty(this.numberex))
                {
                    // The handle's uncanonicalized id is preferred as the shown number, falling
                    // back to the canonical handle id when it is null or empty.
                    record.number = this.numberex;
                }
                else
                {
                    record.number = this.number;
                }
                record.read = this.is_read;
                record.error = this.error;
                record.deliveredTime = DateTimeUtils.DateTimeFrom2001((double)this.date_delivered);
                record.readTime = DateTimeUtils.DateTimeFrom2001((double)this.date_read);
                record.time = DateTimeUtils.DateTimeFrom2001((double)this.date);

                // Send state table: incoming rows are Recived; outgoing rows are Sent when is_sent
                // and error is 0, Fail for any non-zero error, and NotSend otherwise (not sent, no
                // error).
                if (this.is_from_me)
                {
                    if (this.is_sent && this.error == 0)
                    {
                        record.sendstate = SmsSendState.Sent;
                    }
                    else if (this.error != 0)
                    {
                        record.sendstate = SmsSendState.Fail;
                    }
                    else
                    {
                        record.sendstate = SmsSendState.NotSend;
                    }
                }
                else
                {
                    record.sendstate = SmsSendState.Recived;
                }
                // Any service other than "SMS" or "iMessage", including null, is treated as a
                // phone SMS.
                switch (this.service)
                {
                    case "SMS":
                        record.smstype = SmsType.PhoneSMS;
                        break;
                    case "iMessage":
                        record.smstype = SmsType.AppleSMS;
                        break;
                    default:
                        record.smstype = SmsType.PhoneSMS;
                        break;
                }
                // Extension data is passed through unchanged; for rows from older queries these
                // stay at whatever the row mapping leaves for unselected columns.
                record.mimeType = this.balloon_bundle_id;
                record.payload = this.payload_data;
            }
        }

        /// <summary>
        /// Column set written to the attachment table; original_guid is only in the 11 schema and
        /// total_bytes only in the 7 and later layouts.
        /// </summary>
        internal class AttachmentTable
        {
            [Obfuscation]
            public int ROWID;
            [Obfuscation]
            public string guid;
            [Obfuscation]
            public long created_date;
            [Obfuscation]
            public long start_date;
            [Obfuscation]
            public string filename;
            [Obfuscation]
            public string uti;
            [Obfuscation]
            public string mime_type;
            [Obfuscation]
            public int transfer_state;
            [Obfuscation]
            public int is_outgoing;
            [Obfuscation]
            public byte[] user_info;
            [Obfuscation]
            public string transfer_name;
            //for iOS7.1
            [Obfuscation]
            public long total_bytes;

            //for iOS11.1
            [Obfuscation]
            public string original_guid;

            /// <summary>
            /// Builds an attachment row from the attachment's IOSAttachmentRecord, converting times
            /// to 2001-based seconds truncated to whole seconds.
            /// </summary>
            public AttachmentTable(IBaseIOSAttachment attach)
            {
                IOSAttachmentRecord record = (IOSAttachmentRecord)attach.Record;
                this.ROWID = record.id;
                this.guid = record.guid;
                // original_guid copies the guid just assigned; the 11 schema declares
                // original_guid UNIQUE NOT NULL, so this keeps inserts valid there.
                this.original_guid = guid;
                this.created_date = (long)DateTimeUtils.ToEpoch2001(record.createTime);
                this.start_date = (long)DateTimeUtils.ToEpoch2001(record.modifiedTime);
                this.filename = record.path;
                // Device-absolute paths are stored home-relative: "/var/mobile/Library/SMS/a.jpg"
                // becomes "~/" combined with "Library/SMS/a.jpg".
                if (!string.IsNullOrEmpty(this.filename) && this.filename.StartsWith("/var/mobile/"))
                {
                    this.filename = UnixPath.Combine("~/", this.filename.Substring("/var/mobile/".Length));
                }
                this.transfer_name = record.text;
                // The UTI comes from the MIME type when one is set, otherwise from the file
                // extension; with neither it stays null.
                if (!string.IsNullOrEmpty(record.mimeType))
                {
                    this.uti = MimeTypes.UTIByMimeType(record.mimeType);
                }
                else if (!string.IsNullOrEmpty(record.extension))
                {
                    this.uti = MimeTypes.UTIByExtension(record.extension);
                }
                this.mime_type = record.mimeType;
                this.transfer_state = 5;
                this.is_outgoing = 0;
                this.total_bytes = record.fileSize;
                // A record with no known size falls back to the size of the local file behind the
                // attachment.
                if (this.total_bytes == 0)
                    this.total_bytes = attach.LocalFileSize;
            }
        }

        /// <summary>
        /// Column set written to the chat table. The constructor also writes back into the record
        /// and thread: group_id, accountId, accountLogin, roomName for group chats, and IsMadrid
        /// when the thread lacks telephony.
        /// </summary>
        [XmlRoot("chat")]
        internal class ChatTable
        {
            [Obfuscation]
            public int ROWID;
            [Obfuscation]
            public string guid;
            [Obfuscation]
            public int style;
            [Obfuscation]
            public int state;
            [Obfuscation]
            public string account_id;
            [Obfuscation]
            public byte[] properties;
            [Obfuscation]
            public string chat_identifier;
            [Obfuscation]
            public string service_name;
            [Obfuscation]
            public string room_name;
            [Obfuscation]
            public string account_login;
            [Obfuscation]
            public int is_archived;
            [Obfuscation]
            public string last_addressed_handle;
            [Obfuscation]
            public string display_name;
            [Obfuscation]
            public string group_id;

            /// <summary>
            /// Builds the chat row for one thread and decides service, account login, style,
            /// chat_identifier, guid and the properties plist.
            /// </summary>
            public ChatTable(IBaseIOSSmsThread thread, IOSThreadRecord record)
            {
                this.ROWID = record.id;
                this.room_name = record.roomName;
                this.display_name = record.displayname;
                // A missing group_id gets a new upper-case GUID, stored in the record so later
                // rows built from it reuse the same value.
                if (string.IsNullOrEmpty(record.group_id))
                    record.group_id = Guid.NewGuid().ToString().ToUpper();
                this.group_id = record.group_id;

                bool isMadrid = thread.IsMadrid;
                // A thread without telephony capability is always written as iMessage, and the
                // thread itself is switched over too.
                if (!thread.TelephonyCapability)
                {
                    isMadrid = true;
                    thread.IsMadrid = true;
                }

                this.state = 3;
                this.is_archived = 0;
                this.account_id = record.accountId;
                this.account_login = record.accountLogin;
                // SMS chats without an account login get one derived from their single number:
                // only digits and '+' give "P:" plus the number, any other character gives "E:"
                // plus the number; chats with several numbers get a bare "E:".
                if (!isMadrid && string.IsNullOrEmpty(account_login))
                {
                    if (record.numbers.Length == 1)
                    {
                        string number = record.numbers[0];
                        if (Regex.IsMatch(number, @"^[0-9+]*$"))
                            this.account_login = "P:" + number;
                        else
                            this.account_login = "E:" + number;
                    }
                    else
                    {
                        this.account_login = "E:";
                    }
                }
                // The thread normalizes or registers account id and login; the results go into
                // both this row and the record so message rows built later through the thread see
                // the same values.
                record.accountId= this.account_id = thread.CheckAddAccount(this.account_login , isMadrid);
                record.accountLogin = this.account_login = thread.CheckAddAccountLogin(this.account_login, isMadrid);
                // Only iMessage chats record the login as last_addressed_handle.
                if (isMadrid)
                {
                    this.service_name = "iMessage";
                    this.last_addressed_handle = this.account_login;
                }
                else
                {
                    this.service_name = "SMS";
                }

                // More than one number makes a group chat, keyed by room name; otherwise the chat
                // is keyed by its single normalized number.
                if (record.numbers != null && record.numbers.Length > 1)
                {
                    this.style = 43;
                    // A group without a room name gets "chat" plus a random 64-bit number padded
                    // to at least 17 digits, cut to 21 characters; a value of 12345 gives
                    // "chat00000000000012345", and larger values keep only their first 17 digits.
                    if (string.IsNullOrEmpty(record.roomName))
                    {
                        byte[] bytes = new byte[8];
                        new Random(System.Guid.NewGuid().GetHashCode()).NextBytes(bytes);
                        record.roomName = string.Format(CultureInfo.InvariantCulture,
                            "chat{0:d17}", BitConverter.ToUInt64(bytes, 0)).Substring(0, 21); ;
                    }
                    this.chat_identifier = record.roomName;
                    this.room_name = record.roomName;
                    // Group guids use ";+;" and single chats ";-;"; UpdateThread looks chats up by
                    // this guid before inserting, so an identical guid reuses an existing row.
                    this.guid = string.Format("{0};+;{1}", this.service_name, record.roomName);
                    // Group chats store the placeholder time only when the thread time is set;
                    // DBThreadRecord.Fill reads it back when the chat's message date is 0.
                    if (thread.Time != System.DateTime.MinValue)
                    {
                        NSDictionary propDict = new NSDictionary();
                        propDict.Add("CKPlaceholderTimeSince1970Property", DateTimeUtils.ToEpoch1970(thread.Time));
                        this.properties = (new NSPropertyList(propDict) as INSPropertyList).GetBytes(ZALRELIN.Serialization.NSPropertyListFormat.NSPropertyListXMLFormat_v1_0);
                    }
                }
                else
                {
                    // The number from numberInfos[0], validated for the thread's region, takes
                    // precedence over the number combined from numbers[0].
                    this.style = 45;
                    string theNumber = string.Empty;
                    if(record.numbers != null && record.numbers.Length > 0)
                    {
                        theNumber = TelephoneUtils.CombineNumber(record.numbers[0], thread.TwoLetterRegionName);
                    }
                    if(record.numberInfos!=null && record.numberInfos.Count > 0)
                    {
                        string validNumber,regionName, rawNumber;
                        ((MsgNumber)record.numberInfos[0]).GetAll(thread.TwoLetterRegionName, out validNumber, out rawNumber, out regionName);
                        theNumber = validNumber;
                    }
                    this.chat_identifier = theNumber;
                    this.guid = string.Format("{0};-;{1}", this.service_name, theNumber);

                    // Single chats always get a plist with the previous-accounts dictionary
                    // (service name to account id) and the placeholder time, even when the thread
                    // time is DateTime.MinValue.
                    NSDictionary propDict = new NSDictionary();
                    NSDictionary accountDict = new NSDictionary();
                    propDict.Add("CKChatPreviousAccountsDictionaryKey", accountDict);
                    propDict.Add("CKPlaceholderTimeSince1970Property", DateTimeUtils.ToEpoch1970(thread.Time));
                    accountDict.Add(this.service_name, this.account_id);
                    this.properties = (new NSPropertyList(propDict) as INSPropertyList).GetBytes(ZALRELIN.Serialization.NSPropertyListFormat.NSPropertyListXMLFormat_v1_0);
                }
            }
        }

        /// <summary>
        /// One handle row; the schemas declare UNIQUE(id, service), which is why callers look a
        /// handle up by id and service before inserting.
        /// </summary>
        internal class HandleTable
        {
            [Obfuscation]
            public int ROWID;
            [Obfuscation]
            public string id;
            [Obfuscation]
            public string country;
            [Obfuscation]
            public string service;
            [Obfuscation]
            public string uncanonicalized_id;
        }

        /// <summary>
        /// Column set written to the message table; the constructor also fills guid and readTime on
        /// the record and may switch its smstype.
        /// </summary>
        internal class MessageTable
        {
            [Obfuscation]
            public int ROWID;
            [Obfuscation]
            public string guid;
            [Obfuscation]
            public string text;
            [Obfuscation]
            public int replace;
            [Obfuscation]
            public string service_center;
            [Obfuscation]
            public int handle_id;
            [Obfuscation]
            public string subject;
            [Obfuscation]
            public string country;
            [Obfuscation]
            public byte[] attributedBody;
            [Obfuscation]
            public int version;
            [Obfuscation]
            public int type;
            [Obfuscation]
            public string service;
            [Obfuscation]
            public string account;
            [Obfuscation]
            public string account_guid;
            [Obfuscation]
            public int error;
            [Obfuscation]
            public long date;
            [Obfuscation]
            public long date_read;
            [Obfuscation]
            public long date_delivered;
            [Obfuscation]
            public int is_delivered;
            [Obfuscation]
            public int is_finished;
            [Obfuscation]
            public int is_emote;
            [Obfuscation]
            public int is_from_me;
            [Obfuscation]
            public int is_empty;
            [Obfuscation]
            public int is_delayed;
            [Obfuscation]
            public int is_auto_reply;
            [Obfuscation]
            public int is_prepared;
            [Obfuscation]
            public int is_read;
            [Obfuscation]
            public int is_system_message;
            [Obfuscation]
            public int is_sent;
            [Obfuscation]
            public int has_dd_results;
            [Obfuscation]
            public int is_service_message;
            [Obfuscation]
            public int is_forward;
            [Obfuscation]
            public int was_downgraded;
            [Obfuscation]
            public int is_archive;
            [Obfuscation]
            public int cache_has_attachments;
            [Obfuscation]
            public string cache_roomnames;
            [Obfuscation]
            public int was_data_detected;
            [Obfuscation]
            public int was_deduplicated;
            [Obfuscation]
            public int is_audio_message;
            [Obfuscation]
            public int is_played;
            [Obfuscation]
            public int date_played;
            [Obfuscation]
            public int item_type;
            [Obfuscation]
            public int other_handle;
            [Obfuscation]
            public string group_title;
            [Obfuscation]
            public int group_action_type;
            [Obfuscation]
            public int share_status;
            [Obfuscation]
            public int share_direction;
            [Obfuscation]
            public int is_expirable;
            [Obfuscation]
            public int expire_state;
            [Obfuscation]
            public int message_action_type;
            [Obfuscation]
            public int message_source;

            [Obfuscation]
            public string balloon_bundle_id;
            [Obfuscation]
            public byte[] payload_data;

            //for iOS11.1
            [Obfuscation]
            public string destination_caller_id;

            /// <summary>
            /// Builds the message row for an item. deviceVersion is only passed on to the
            /// attributedBody generator.
            /// </summary>
            public MessageTable(IBaseIOSSmsItem item, IOSSmsRecord record, System.Version deviceVersion)
            {
                this.ROWID = record.id;
                // A new upper-case GUID is generated when missing and written back so both this
                // row and any later rebuild use the same guid.
                if (string.IsNullOrEmpty(record.guid))
                {
                    record.guid = Guid.NewGuid().ToString().ToUpper();
                }
                this.guid = record.guid;
                this.text = record.text;
                this.subject = record.subject;
                // The message date comes from item.Time, not from the record, truncated to whole
                // seconds after 2001.
                this.date = (long)DateTimeUtils.ToEpoch2001(item.Time);
                // A read message with no read time is stamped with the current local time, and the
                // record keeps that stamp.
                if (record.read && record.readTime == System.DateTime.MinValue)
                {
                    record.readTime = System.DateTime.Now;
                }
                this.date_read = (long)DateTimeUtils.ToEpoch2001(record.readTime);
                this.date_delivered = (long)DateTimeUtils.ToEpoch2001(record.deliveredTime);
                this.version = 10;
                // error is 4 for Fail, Confirmed, NotSend and Unknow and 0 otherwise; on reading,
                // DBSmsRecord.Fill turns any non-zero error on an outgoing row into Fail.
                this.error = record.sendstate == SmsSendState.Fail || record.sendstate == SmsSendState.Confirmed || record.sendstate == SmsSendState.NotSend || record.sendstate == SmsSendState.Unknow
                    ? 4 : 0;
                this.is_finished = 1;
                this.was_data_detected = 1;
                this.is_sent = record.sendstate == SmsSendState.Sent ? 1 : 0;
                this.is_read = record.read ? 1 : 0;
                // Every state except Recived is written as outgoing.
                this.is_from_me = record.sendstate == SmsSendState.Recived ? 0 : 1;
                // This reads the record's state for Sent but the item's own state for NotSend.
                this.is_delivered = record.sendstate == SmsSendState.Sent || item.SendState == SmsSendState.NotSend ? 1 : 0;
                this.has_dd_results = 0;
                this.handle_id = record.handle_id;
                this.country = item.Thread.TwoLetterRegionName;

                // Without telephony the message is forced to iMessage, matching the rule ChatTable
                // applies to the thread.
                if (!item.Thread.TelephonyCapability)
                {
                    record.smstype = SmsType.AppleSMS;
                }

                if (record.smstype == SmsType.AppleSMS)
                {
                    this.service = "iMessage";
                    // Account values come from the thread record through the thread's check
                    // methods, with the same service flag as the message, so message and chat use
                    // the same normalization.
                    this.account = item.Thread.CheckAddAccountLogin(((IOSThreadRecord)item.Thread.Record).accountLogin, true);
                    this.account_guid = item.Thread.CheckAddAccount(((IOSThreadRecord)item.Thread.Record).accountId, true);
                }
                else
                {
                    this.service = "SMS";
                    this.account = item.Thread.CheckAddAccountLogin(((IOSThreadRecord)item.Thread.Record).accountLogin, false);
                    this.account_guid = item.Thread.CheckAddAccount(((IOSThreadRecord)item.Thread.Record).accountId, false);
                }
                this.cache_has_attachments = 0;
                if (item.Attachments.Count > 0)
                {
                    this.cache_has_attachments = 1;
                    if (this.text == null || this.text.IndexOf((char)65532) < 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (IBaseIOSAttachment a in item.Attachments)
                        {
                            if (!a.IsFile)
                            {
                                sb.Append(a.Title);
                            }
                            else
                            {
                                sb.Append((char)65532);
                            }
                        }
                        this.text = sb.ToString();
                    }

                    // attributedBody is generated from the attachment list only when there are
                    // attachments.
                    if (this.attributedBody == null)
                        this.attributedBody = IOSSMSDBGeneral.GenerateAttachmentAttributedBody(item.Attachments, deviceVersion);

                }
                if (this.attributedBody == null && !string.IsNullOrEmpty(record.text))
                {
                    NSArchiver archiver = new NSArchiver();
                    archiver.Add(record.text);

                }
                // Bundle id, payload and destination_caller_id exist only in the 10 and 11 message
                // layouts.
                this.balloon_bundle_id = item.MimeType;
                this.payload_data = item.Payload;

                //for iOS 11.1
                this.destination_caller_id = item.Number;
            }
        }

        /// <summary>
        /// Row of chat_message_join; message_date exists only in the 11 layout, where a trigger
        /// keeps it equal to message.date on later updates.
        /// </summary>
        internal class ChatMesageTable
        {
            [Obfuscation]
            public int chat_id;
            [Obfuscation]
            public int message_id;

            //IOS11.1
            [Obfuscation]
            public long message_date;
        }

        /// <summary>
        /// Row of chat_handle_join, which the schemas keep unique per (chat_id, handle_id).
        /// </summary>
        internal class ChatHandleTable
        {
            [Obfuscation]
            public int chat_id;
            [Obfuscation]
            public int handle_id;
        }

        /// <summary>
        /// Row of message_attachment_join; inserting it fires a trigger that sets
        /// cache_has_attachments on the message.
        /// </summary>
        public class MessageAttachmentTable
        {
            [Obfuscation]
            public int message_id;
            [Obfuscation]
            public int attachment_id;
        }

        #endregion
        /// <summary>
        /// The row id of the last insert on the helper's connection, narrowed to int.
        /// </summary>
        int GetLastInsertRowId()
        {
            return (int)this.helper.GetLastInsertRowId();
        }

        #region Update

        /// <summary>
        /// Insert-style overload with no previous row to compare against.
        /// </summary>
        int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem,  object currentObj)
        {
            return UpdateTableByDataItem( tableName, dataItem, null, currentObj);
        }

        /// <summary>
        /// Applies the item's state to the table through SqliteHelperHelper; after a successful
        /// insert of a New item it copies the new ROWID into the item's Id. Join rows written
        /// afterwards depend on that Id, so they must be built after this call.
        /// </summary>
        int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object originalObj, object currentObj)
        {
            int r = SqliteHelperHelper.UpdateTableByDataItem(this.helper, tableName, dataItem.ItemState, originalObj, currentObj);
            if (r > 0)
            {
                if (dataItem.ItemState == DataItemState.New)
                {
                    dataItem.Id = this.GetLastInsertRowId();
                }
            }
            return r;
        }

        /// <summary>
        /// Writes one thread according to its state and returns the affected-row count; 0 for
        /// NoChanged.
        /// </summary>
        public int UpdateThread(IBaseIOSSmsThread thread)
        {
            int r = 0;
            switch (thread.ItemState)
            {
                case DataItemState.NoChanged:
                    //nothing
                    break;
                case DataItemState.Deleted:
                    r = DeleteThread(thread);
                    break;
                case DataItemState.Changed:
                    // Changed builds rows from both OriginalRecord and Record, so ChatTable's
                    // write-backs and account checks also run on the previous record.
                    thread.AddAllSmsNumbers();

                    ChatTable otb = new ChatTable(thread, (IOSThreadRecord)thread.OriginalRecord);
                    ChatTable tb = new ChatTable(thread, (IOSThreadRecord)thread.Record);
                    r = UpdateTableByDataItem("chat", (IRWIntIdKeyDataItem)thread, otb, tb);
                    break;
                case DataItemState.New:
                    thread.AddAllSmsNumbers();

                    ChatTable tb2 = new ChatTable(thread, (IOSThreadRecord)thread.Record);
                    //先查询guid是否存在，比如在原始位置恢复线程时，guid是相同的
                    var rowId = this.QueryChatByGuid(tb2.guid);
                    if (rowId != null)
                    {
                        r = 1;
                        thread.Id = Convert.ToInt32(rowId);
                    }
                    else
                    {
                        r = UpdateTableByDataItem("chat", (IRWIntIdKeyDataItem)thread, tb2);
                    }
                    // Every item of the thread gets the final chat id before any message is
                    // written.
                    foreach (IBaseIOSSmsItem item in thread.Items)
                    {
                        item.ThreadId = thread.Id;
                    }
                    ChatHandleTable chTable = new ChatHandleTable();
                    string twoLetterRegionName = thread.TwoLetterRegionName;
                    // Each number is resolved to a handle row (looked up by canonical then raw
                    // form, inserted when absent) and linked to the chat.
                    foreach (MsgNumber info in thread.NumberInfos)
                    {
                        string validNumber, rawNumber, regionName;
                        info.GetAll(twoLetterRegionName, out validNumber, out rawNumber, out regionName);
                        // Each GetAll still gets the region captured before the loop, but the
                        // thread's TwoLetterRegionName is left at the last number's region.
                        thread.TwoLetterRegionName = regionName;
                        HandleTable hdTable;
                        IList<HandleTable> hdTables = QueryHandle(validNumber, rawNumber, tb2.service_name);
                        if (hdTables != null && hdTables.Count > 0)
                        {
                            hdTable = hdTables[0];
                        }
                        else
                        {
                            hdTable = new HandleTable();
                            hdTable.ROWID = 0;
                            hdTable.id = validNumber;
                            hdTable.service = tb2.service_name;
                            hdTable.country = regionName;
                            hdTable.uncanonicalized_id = rawNumber;
                            // A failed handle insert leaves ROWID 0, and the check below then
                            // skips the chat link for that number.
                            if (SqliteHelperHelper.UpdateTableByDataItem(this.helper, "handle", DataItemState.New, hdTable) > 0)
                            {
                                hdTable.ROWID = this.GetLastInsertRowId();
                                AddHandleToDict(hdTable);
                            }
                        }
                        if (hdTable.ROWID != 0)
                        {
                            chTable.chat_id = thread.Id;
                            chTable.handle_id = hdTable.ROWID;
                            // The link is inserted only when absent, since (chat_id, handle_id) is
                            // unique in every schema.
                            if(!IsChatHandleExist(chTable.chat_id, chTable.handle_id))
                                SqliteHelperHelper.UpdateTableByDataItem(this.helper, "chat_handle_join", DataItemState.New, chTable);
                        }
                    }
                    break;
            }
            return r;
        }

        /// <summary>
        /// Returns whether the chat-handle link exists; any error reads as false, which leads the
        /// caller to attempt the insert.
        /// </summary>
        private bool IsChatHandleExist(int chatId, int handleId)
        {
            try
            {
                // Ids are formatted with invariant number formatting so the SQL text never
                // contains culture-specific digits or separators.
                string sql = string.Format(NumberFormatInfo.InvariantInfo, "select count(*) from chat_handle_join where chat_id={0} and handle_id={1}", chatId, handleId);
                object obj = this.helper.ExecuteScalar(sql);
                return Convert.ToInt32(obj) > 0; 
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one message according to its state and returns the affected-row count; a New
        /// message also gets its handle resolved and a chat_message_join row.
        /// </summary>
        public int UpdateMsg(IBaseIOSSmsItem item)
        {
            int r = 0;
            switch (item.ItemState)
            {
                case DataItemState.NoChanged:
                    //nothing
                    break;
                case DataItemState.Deleted:
                    r = DeleteSms(item);
                    break;
                case DataItemState.Changed:
                    // deviceVersion here is dbVersion, so attributedBody generation follows the
                    // database version rather than the caller's device version.
                    MessageTable otb = new MessageTable(item, (IOSSmsRecord)item.OriginalRecord, dbVersion);
                    MessageTable tb = new MessageTable(item, (IOSSmsRecord)item.Record, dbVersion);
                    r = UpdateTableByDataItem("message", (IRWIntIdKeyDataItem)item, otb, tb);
                    break;
                case DataItemState.New:
                    // A null number is replaced with empty so the normalization below never gets
                    // null.
                    if (item.Number == null)
                        item.Number = string.Empty;
                    string twoLetterRegionName = item.Thread.TwoLetterRegionName;
                    // Separators are stripped first; when that leaves nothing, the raw number is
                    // used as is.
                    string number = PhoneNumberUtils.stripSeparators(item.Number);
                    if (string.IsNullOrEmpty(number))
                        number = item.Number;
                    string regionName, rawNumber;
                    // When the number carries its own region, that region replaces the thread's
                    // for combining and for a new handle's country.
                    if (TelephoneUtils.ParseNumber(number, out regionName, out rawNumber))
                        twoLetterRegionName = regionName;
                    string validNumber = TelephoneUtils.CombineNumber(number, twoLetterRegionName);
                    // In a single-number thread with a chat identifier the message uses that
                    // identifier, so its handle is the same one the chat is linked to.
                    if (item.Thread.Numbers.Length == 1 && !string.IsNullOrEmpty(item.Thread.ChatIdentifier))
                        validNumber = item.Thread.ChatIdentifier;
                    HandleTable hdTable = null;
                    // The handle service follows the item's type, so SMS and iMessage messages for
                    // one number use different handle rows.
                    string service = item.SmsType == SmsType.AppleSMS ? "iMessage" : "SMS";
                    // With no usable number, no handle is looked up and the row keeps the record's
                    // own handle_id.
                    if (!string.IsNullOrEmpty(validNumber))
                    {
                        IList<HandleTable> hdTables = QueryHandle(validNumber, rawNumber, service);
                        if (hdTables != null && hdTables.Count > 0)
                        {
                            hdTable = hdTables[0];
                        }
                        else
                        {
                            hdTable = new HandleTable();
                            hdTable.ROWID = 0;
                            hdTable.id = validNumber;
                            hdTable.service = service;
                            hdTable.country = twoLetterRegionName;
                            hdTable.uncanonicalized_id = rawNumber;
                            if (SqliteHelperHelper.UpdateTableByDataItem(this.helper, "handle", DataItemState.New, hdTable) > 0)
                            {
                                hdTable.ROWID = this.GetLastInsertRowId();
                                AddHandleToDict(hdTable);
                            }
                        }
                    }
                    tb = new MessageTable(item, (IOSSmsRecord)item.Record, dbVersion);
                    if (hdTable != null)
                        tb.handle_id = hdTable.ROWID;
                    r = UpdateTableByDataItem("message", (IRWIntIdKeyDataItem)item, tb);
                    // The chat link is written only after a successful insert, because it needs
                    // the new item.Id set by UpdateTableByDataItem.
                    if (r > 0)
                    {
                        ChatMesageTable chTable = new ChatMesageTable();
                        chTable.chat_id = item.Thread.Id;
                        chTable.message_id = item.Id;
                        // message_date takes the same 2001-based value written to message.date.
                        chTable.message_date = tb.date;
                        SqliteHelperHelper.UpdateTableByDataItem(this.helper, "chat_message_join", DataItemState.New, chTable);
                    }
                    break;
            }
            return r;
        }

        /// <summary>
        /// Writes one attachment according to its state; a New attachment is also linked to its
        /// message, so the message must already have its Id.
        /// </summary>
        public int UpdateAttachment(IBaseIOSAttachment attach)
        {
            int r = 0;
            switch (attach.ItemState)
            {
                case DataItemState.NoChanged:
                    //nothing
                    break;
                case DataItemState.Deleted:
                    r = DeleteAttachment(attach);
                    break;
                // Changed attachments are updated from the current row only, with no previous row
                // passed.
                case DataItemState.Changed:
                    AttachmentTable tb = new AttachmentTable(attach);
                    r = UpdateTableByDataItem("attachment", (IRWIntIdKeyDataItem)attach, tb);
                    break;
                case DataItemState.New:
                    // Voicemail attachments are never written but count as success (r = 1), so
                    // callers treat them as saved.
                    if (attach.MediaType != MediaType.Voicemail)
                    {
                        tb = new AttachmentTable(attach);
                        r = UpdateTableByDataItem("attachment", (IRWIntIdKeyDataItem)attach, tb);
                        // The join row uses attach.SmsItem.Id, which is only valid after the
                        // message's insert.
                        if (r > 0)
                        {
                            MessageAttachmentTable msgTable = new MessageAttachmentTable();
                            msgTable.message_id = attach.SmsItem.Id;
                            msgTable.attachment_id = attach.Id;
                            SqliteHelperHelper.UpdateTableByDataItem(this.helper, "message_attachment_join", DataItemState.New, msgTable);
                        }
                    }
                    else
                    {
                        r = 1;
                    }
                    break;
            }
            return r;
        }

        /// <summary>
        /// Empties the caches and every table this class writes, and returns the sum of what
        /// ExecuteNonQuery reports for each batch.
        /// </summary>
        public int ClearAll()
        {
            if (this.threadSmsDict != null)
            {
                this.threadSmsDict.Clear();
            }
            if (this.smsAttachsDict != null)
            {
                this.smsAttachsDict.Clear();
            }
            this.idhandles.Clear();
            int r = this.helper.ExecuteNonQuery(ClearAllSqls);
            if (dbVersion.Major >= 9)
            {
                // Deleting messages fires add_to_deleted_messages in layouts that have that
                // trigger and refills deleted_messages, so this batch must run after ClearAllSqls.
                r += this.helper.ExecuteNonQuery(ClearDeletedMsgSqls);
            }
            if (dbVersion.Major >= 11)
            {
                // The 11 layout adds processing, sync and key-value tables, which are cleared only
                // for Major 11 and above.
                r += this.helper.ExecuteNonQuery(ClearAll11AddSqls);
            }
            return r;
        }

        /// <summary>
        /// Deletes the chat's handle links and then the chat; in the 6, 10 and 11 layouts the
        /// chat's delete trigger removes its chat_message_join rows, whose own trigger deletes
        /// messages left in no chat.
        /// </summary>
        private int DeleteThread(IBaseIOSSmsThread thread)
        {
            SQLiteParameter param = new SQLiteParameter("@id", DbType.Int32);
            param.Value = thread.Id;
            return helper.ExecuteNonQuery(DeleteThreadSqls, param);
        }
        private int DeleteSms(IBaseIOSSmsItem smsItem)
        {
            SQLiteParameter param = new SQLiteParameter("@id", DbType.Int32);
            param.Value = smsItem.Id;
            return helper.ExecuteNonQuery(DeleteSMSSqls, param);
        }

        /// <summary>
        /// Deletes one attachment row and its links; in layouts with attachment triggers the
        /// registered functions below run for the deleted row.
        /// </summary>
        private int DeleteAttachment(IBaseIOSAttachment attachment)
        {
            SQLiteParameter param = new SQLiteParameter("@id", DbType.Int32);
            param.Value = attachment.Id;
            return helper.ExecuteNonQuery(DeleteAttachmentSqls, param);
        }
        #endregion

        /// <summary>
        /// Scalar SQL function "read" registered for every connection; it returns its one argument
        /// as an int.
        /// </summary>
        [SQLiteFunction(Name = "read", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class read : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1) return 33;
                return Convert.ToInt32(args[0]);
            }
        }

        /// <summary>
        /// Scalar SQL function called by the attachment delete triggers; it returns the path it was
        /// given and touches no files.
        /// </summary>
        [SQLiteFunction(Name = "delete_attachment_path", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1) return string.Empty;
                return Convert.ToString(args[0]);
            }
        }

        /// <summary>
        /// Scalar SQL function called before an attachment row is deleted; it returns false for a
        /// non-positive id, an empty guid or an unconvertible id. The trigger only selects the
        /// result, so false does not stop the delete.
        /// </summary>
        [SQLiteFunction(Name = "before_delete_attachment_path", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class before_delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                bool isOk = true;
                if (args.Length < 2) return false;
                try
                {
                    int id = Convert.ToInt32(args[0]);
                    // A NULL guid arrives as DBNull, whose ToString is empty, so it also returns
                    // false.
                    if (string.IsNullOrEmpty(args[1].ToString()) || id <= 0)
                    {
                        isOk = false;
                    }
                }
                catch
                {
                    isOk = false;
                }
                return isOk;
            }
        }
        #region Query 
        private const string SmsCountQuerySql = "select count(*) from message";
        /// <summary>
        /// From Major 8 only rows with item_type 0 are counted, the same filter the message queries
        /// use.
        /// </summary>
        private const string SmsCountQueryIOS8Sql = "select count(*) from message where message.item_type = 0";
        /// <summary>
        /// Matches a handle by id and service, or by uncanonicalized_id alone; AND binds tighter
        /// than OR, so the second branch matches any service, and only handles whose
        /// uncanonicalized_id differs from id.
        /// </summary>
        private const string SMSHandleQuerySql = "select * from handle where id=@id and service=@service or (id <> uncanonicalized_id and uncanonicalized_id=@id)";

        /// <summary>
        /// Assembled by InitSqls from the field, optional-column and FROM parts below.
        /// </summary>
        string SMSThreadsQuerySql;
        /// <summary>
        /// room_name falls back to chat_identifier when empty, which is what GetThreads groups on.
        /// </summary>
        private const string SMSThreadsQueryFieldsSql = @"select chat.ROWID as id, chat.properties, chat.service_name,  (case when chat.room_name is null or length(chat.room_name)=0 then chat.chat_identifier else chat.room_name end) as room_name,  chat.account_id, chat.account_login, chat_msg_stat.msgcount, chat_msg_stat.unread_count,chat_msg_stat.lastmsgid, chat_msg_stat.text, chat_msg_stat.subject, chat_msg_stat.date, handle.number, handle.numberex, handle.country ";
        private const string SMSThreadsQueryFields7Sql=", chat.display_name ";
        private const string SMSThreadsQueryFields8Sql = ", chat.group_id ";

        /// <summary>
        /// One row per chat with at least one message, newest first. The handle subquery '|'-joins
        /// canonical ids, display ids (handle.id when uncanonicalized_id is empty) and countries.
        /// The message subquery counts all and unread incoming messages and takes max(ROWID); in
        /// SQLite, bare columns next to a single max() come from that max row, so text, subject and
        /// date describe the highest-ROWID message.
        /// </summary>
        private const string SMSThreadsQueryFromSql = @" from chat left outer join (select chat_handle_join.chat_id as chat_id, group_concat(handle.id, '|') as number, group_concat(case handle.uncanonicalized_id when null then handle.id when '' then handle.id else handle.uncanonicalized_id end, '|') as numberex,  group_concat(handle.country, '|') as country from chat_handle_join left outer join handle on chat_handle_join.handle_id=handle.ROWID group by chat_handle_join.chat_id) handle on chat.ROWID=handle.chat_id left outer join (select chat_message_join.chat_id, count(msg.ROWID) as msgcount, count(case when msg.is_read = 0 and msg.is_from_me = 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.[subject] as subject, msg.date as date from chat_message_join left outer join message msg on msg.ROWID = chat_message_join.message_id group by chat_message_join.chat_id) chat_msg_stat on chat.ROWID = chat_msg_stat.chat_id where chat_msg_stat.msgcount > 0 order by chat_msg_stat.date desc, chat.ROWID desc";
        /// <summary>
        /// Each message row joins its handle and chat link; a message in several chats appears once
        /// per chat.
        /// </summary>
        private const string SMSItemsQueryFieldsSql = @"select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex ";
        private const string SMSItemsQueryFieldsIOS10Sql = ", message.balloon_bundle_id, message.payload_data ";
        private const string SMSItemsQueryFromSql = @"from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id";
        string SMSItemsQuerySql;
        string SMSItemsQueryIOS8Sql;
        string SMSItemsQueryIOS10Sql;
        string SMSThreadItemsQuerySql;
        string SMSThreadItemsQueryIOS8Sql;

        /// <summary>
        /// Left join from attachment, so an attachment with no message link still appears, with a
        /// NULL msg_id.
        /// </summary>
        private const string SMSAttachmentQueryiOS7Sql = @"select message_attachment_join.message_id as msg_id, attachment.ROWID as id, attachment.filename, attachment.transfer_name as name, attachment.mime_type, attachment.guid, attachment.created_date, attachment.start_date, attachment.total_bytes, attachment.transfer_state from attachment left outer join message_attachment_join on attachment.ROWID = message_attachment_join.attachment_id";
        private const string SMSAttachmentQueryiOS6Sql = @"select message_attachment_join.message_id as msg_id, attachment.ROWID as id, attachment.filename, attachment.mime_type, attachment.guid, attachment.created_date, attachment.start_date, attachment.transfer_state from attachment left outer join message_attachment_join on attachment.ROWID = message_attachment_join.attachment_id";

        /// <summary>
        /// Counts messages, excluding non-zero item_type rows from Major 8 on.
        /// </summary>
        public int GetMsgCount()
        {
            string sql = SmsCountQuerySql;
            if (dbVersion.Major >= 8)
            {
                sql = SmsCountQueryIOS8Sql;
            }
            return Convert.ToInt32(helper.ExecuteScalar(sql));
        }

        /// <summary>
        /// Registers a handle under its canonical id and, when different, its uncanonicalized id.
        /// Example: service "SMS", id "A", uncanonicalized "B" gives keys "SMS;-;A" and "SMS;-;B",
        /// so a later lookup by either form hits the cache.
        /// </summary>
        private void AddHandleToDict(HandleTable handle)
        {
            this.idhandles[GetHandleDictId(handle.service, handle.id)] = handle;
            if (!string.IsNullOrEmpty(handle.uncanonicalized_id) && handle.uncanonicalized_id != handle.id)
            {
                this.idhandles[GetHandleDictId(handle.service, handle.uncanonicalized_id)] = handle;
            }
        }

        /// <summary>
        /// Tries the canonical id first and falls back to the raw form only when that finds
        /// nothing.
        /// </summary>
        private IList<HandleTable> QueryHandle(string id, string uncanonicalizedId, string service)
        {
            IList<HandleTable> handles = this.QueryHandle(id, service);
            if (handles == null || handles.Count == 0)
                handles = this.QueryHandle(uncanonicalizedId, service);
            return handles;
        }

        /// <summary>
        /// Cache key format: service, ";-;", then id.
        /// </summary>
        private static string GetHandleDictId(string service, string id)
        {
            return service + ";-;" + id;
        }

        /// <summary>
        /// A cache hit returns a one-element list without touching the database; a miss runs
        /// SMSHandleQuerySql and caches every row it returns.
        /// </summary>
        private IList<HandleTable> QueryHandle(string id, string service)
        {
            List<HandleTable> lst;
            HandleTable h;
            if (this.idhandles.TryGetValue(GetHandleDictId(service, id), out h))
            {
                lst = new List<HandleTable>();
                lst.Add(h);
            }
            else
            {
                lst = helper.ExecuteDataList<HandleTable>(SMSHandleQuerySql,
                 new SQLiteParameter("@id", id),
                 new SQLiteParameter("@service", service));
                if (lst != null && lst.Count > 0)
                {
                    foreach (HandleTable item in lst)
                    {
                        this.AddHandleToDict(item);
                    }
                }
            }
            return lst;
        }
        
        /// <summary>
        /// Returns the chat ROWID scalar for a guid; UpdateThread treats a null result as no
        /// matching chat.
        /// </summary>
        private object QueryChatByGuid(string guid)
        {
            return helper.ExecuteScalar("select ROWID from chat where guid=@guid",
                 new SQLiteParameter("@guid", guid));
        }

        /// <summary>
        /// Runs the thread query assembled by InitSqls.
        /// </summary>
        private IList<DBThreadRecord> QueryThreads()
        {
            return helper.ExecuteDataList<DBThreadRecord>(SMSThreadsQuerySql);
        }

        /// <summary>
        /// All messages, filtered to item_type 0 from Major 8; the rows come back as an IEnumerable
        /// from the helper's reader.
        /// </summary>
        private IEnumerable<DBSmsRecord> QueryItems()
        {
            string sql = SMSItemsQuerySql;
            if (dbVersion.Major >= 8)
            {
                sql = SMSItemsQueryIOS8Sql;
            }
            return helper.ExecuteDataReader<DBSmsRecord>(sql);
        }

        private IList<DBSmsRecord> QueryItems(int threadId)
        {
            string sql = SMSThreadItemsQuerySql;
            if (dbVersion.Major >= 8)
            {
                sql = SMSThreadItemsQueryIOS8Sql;
            }
            return helper.ExecuteDataList<DBSmsRecord>(sql, new SQLiteParameter("@chat_id", threadId)); ;
        }


        /// <summary>
        /// Used from Major 7, where the selected columns include transfer_name and total_bytes.
        /// </summary>
        private IList<DBAttachmentRecord> QueryiOS7Attachments()
        {
            return helper.ExecuteDataList<DBAttachmentRecord>(SMSAttachmentQueryiOS7Sql);
        }

        private IList<DBAttachmentRecord> QueryiOS6Attachments()
        {
            return helper.ExecuteDataList<DBAttachmentRecord>(SMSAttachmentQueryiOS6Sql);
        }

        #endregion

        #region sqls

        /// <summary>
        /// Handle links are removed before the chat row; the remaining cleanup is done by the
        /// schema's triggers.
        /// </summary>
        static readonly string[] DeleteThreadSqls = { "delete from chat_handle_join where chat_id=@id",
		  "delete from chat where ROWID=@id" };
        /// <summary>
        /// The attachment delete selects through message_attachment_join, so it must run before the
        /// link rows are deleted, or it would find no attachments.
        /// </summary>
        static readonly string[] DeleteSMSSqls = { "delete from message where ROWID=@id",
		  "delete from chat_message_join where message_id=@id" ,
        "delete from attachment where ROWID in (select attachment_id from message_attachment_join where message_id=@id)" ,
        "delete from message_attachment_join where message_id=@id"};
        static readonly string[] DeleteAttachmentSqls = { "delete from attachment where ROWID=@id",
        "delete from message_attachment_join where attachment_id=@id"};
        /// <summary>
        /// Core tables are emptied regardless of version; triggers fire for each deleted row, which
        /// is why deleted_messages is cleared separately afterwards.
        /// </summary>
        static readonly string[] ClearAllSqls = {"delete from chat",
        "delete from handle",
        "delete from message",
        "delete from attachment",
        "delete from chat_handle_join",
        "delete from chat_message_join",
        "delete from message_attachment_join"
        };

        /// <summary>
        /// Tables that exist only in the 11 layout; ClearAll runs this only for Major 11 and above.
        /// </summary>
        static readonly string[] ClearAll11AddSqls = {
        "delete from message_processing_task" ,
        "delete from sync_deleted_attachments",
        "delete from sync_deleted_chats",
        "delete from sync_deleted_messages",
        "delete from kvtable"
        };

        /// <summary>
        /// deleted_messages is in the 6, 10 and 11 layouts; ClearAll runs this only for Major 9 and
        /// above.
        /// </summary>
        static readonly string[] ClearDeletedMsgSqls = {"delete from deleted_messages"};

        #endregion

        #region create sqls
        /// <summary>
        /// Layout written for Major below 7. Its attachment triggers call the functions registered
        /// in the static constructor; _ClientVersion "6000" reads back in CheckCreateDB as major 6,
        /// minor 0.
        /// </summary>
        static readonly string[] create6DBSqls = {"CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0);",
"CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
"CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
"CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER, successful_query INTEGER);",
"CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
"CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
"CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
"CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
"CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
"CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
"CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
"CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
"CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
"CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT 0, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER DEFAULT 0, share_direction INTEGER DEFAULT 0, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0);",
"CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
"CREATE INDEX message_idx_date ON message(date);",
"CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
"CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
"CREATE INDEX message_idx_handle ON message(handle_id, date);",
"CREATE INDEX message_idx_handle_id ON message(handle_id);",
"CREATE INDEX message_idx_other_handle ON message(other_handle);",
"CREATE INDEX message_idx_expire_state ON message(expire_state);",
"CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
"CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
"CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
"CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
"CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
"CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
"CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
"CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
"CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
"CREATE TABLE message_attachment_join (message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
"CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
"CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
"CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
"CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
"CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '1031');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '257');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '1031');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '257');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '6000');"};


        /// <summary>
        /// Layout used for Major 7 to 9: chat has no group_id, there is no deleted_messages table,
        /// and clean_orphaned_messages deletes every message left with no chat link after a link is
        /// removed; _ClientVersion is "7000".
        /// </summary>
        static readonly string[] create7DBSqls = {"CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0);",
"CREATE TRIGGER delete_attachment_files AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(old.filename); END;",
"CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT);",
"CREATE INDEX chat_idx_identifier ON chat(chat_identifier);",
"CREATE INDEX chat_idx_room_name ON chat(room_name);",
"CREATE TABLE handle ( ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
"CREATE TABLE chat_handle_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
"CREATE TRIGGER clean_orphaned_handles AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;",
"CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0);",
"CREATE TRIGGER clean_orphaned_handles2 AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;",
"CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
"CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
"CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
"CREATE INDEX message_idx_handle ON message(handle_id, date);",
"CREATE TABLE chat_message_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
"CREATE TRIGGER clean_orphaned_messages AFTER DELETE ON chat_message_join BEGIN     DELETE FROM message     WHERE (         SELECT 1 FROM chat_message_join         WHERE message_id = message.rowid         LIMIT 1     ) IS NULL; END;",
"CREATE TRIGGER update_message_roomname_cache_insert AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = new.message_id       )       WHERE         message.ROWID = new.message_id; END;",
"CREATE TRIGGER update_message_roomname_cache_delete AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = old.message_id       )       WHERE         message.ROWID = old.message_id; END;",
"CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
"CREATE TABLE message_attachment_join ( message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
"CREATE TRIGGER clean_orphaned_attachments AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = old.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = old.attachment_id LIMIT 1) IS NULL; END;",
"CREATE TRIGGER set_message_has_attachments AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = new.message_id; END;",
"CREATE TRIGGER clear_message_has_attachments AFTER DELETE ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 0     WHERE       message.ROWID = old.message_id       AND       (SELECT 1 from message_attachment_join WHERE message_id = old.message_id LIMIT 1) IS NULL; END;",
"CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '7000');"
};
        /// <summary>
        /// Layout for Major 10: adds sticker columns on attachment, balloon_bundle_id and
        /// payload_data on message, and a trigger that deletes messages whose guid matches a
        /// deleted message's associated_message_guid; _ClientVersion is "10000".
        /// </summary>
        static readonly string[] create10DBSqls = {"CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0, is_sticker INTEGER DEFAULT 0, sticker_user_info BLOB, attribution_info BLOB, hide_attachment INTEGER DEFAULT 0);",
"CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
"CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
"CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER DEFAULT 0, successful_query INTEGER DEFAULT 1);",
"CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
"CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
"CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
"CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
"CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
"CREATE TABLE handle ( ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
"CREATE TABLE chat_handle_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
"CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
"CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
"CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT -1, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER, share_direction INTEGER, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0, associated_message_guid STRING DEFAULT NULL, balloon_bundle_id STRING DEFAULT NULL, payload_data BLOB, associated_message_type INTEGER DEFAULT 0, expressive_send_style_id STRING DEFAULT NULL, associated_message_range_location INTEGER DEFAULT 0, associated_message_range_length INTEGER DEFAULT 0, time_expressive_send_played INTEGER DEFAULT 0, message_summary_info BLOB DEFAULT NULL);",
"CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
"CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
"CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
"CREATE INDEX message_idx_handle ON message(handle_id, date);",
"CREATE INDEX message_idx_handle_id ON message(handle_id);",
"CREATE INDEX message_idx_associated_message ON message(associated_message_guid);",
"CREATE INDEX message_idx_date ON message(date);",
"CREATE INDEX message_idx_expire_state ON message(expire_state);",
"CREATE INDEX message_idx_other_handle ON message(other_handle);",
"CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
"CREATE TRIGGER delete_associated_messages_after_delete_on_message AFTER DELETE ON message BEGIN DELETE FROM message WHERE (OLD.associated_message_guid IS NULL AND associated_message_guid IS NOT NULL AND guid = OLD.associated_message_guid); END;",
"CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
"CREATE TABLE chat_message_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
"CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
"CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
"CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
"CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
"CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
"CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
"CREATE TABLE message_attachment_join ( message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
"CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
"CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
"CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
"CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
"CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '10000');"
};
        /// <summary>
        /// Layout for Major 11 and above: attachment.original_guid is UNIQUE NOT NULL, message
        /// gains destination_caller_id, chat_message_join gains message_date kept in step with
        /// message.date by a trigger, and the kvtable, processing and sync tables are added;
        /// _ClientVersion is "11000".
        /// </summary>
        static readonly string[] create11DBSqls = {"CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0, is_sticker INTEGER DEFAULT 0, sticker_user_info BLOB, attribution_info BLOB, hide_attachment INTEGER DEFAULT 0, ck_sync_state INTEGER DEFAULT 0, ck_server_change_token_blob BLOB, ck_record_id TEXT, original_guid TEXT UNIQUE NOT NULL);",
"CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
"CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
"CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER, successful_query INTEGER, engram_id TEXT, server_change_token TEXT, ck_sync_state INTEGER DEFAULT 0, original_group_id TEXT, last_read_message_timestamp INTEGER DEFAULT 0, ck_record_system_property_blob BLOB);",
"CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
"CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
"CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
"CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
"CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
"CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
"CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
"CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
"CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
"CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT 0, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER DEFAULT 0, share_direction INTEGER DEFAULT 0, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0, associated_message_guid TEXT, associated_message_type INTEGER DEFAULT 0, balloon_bundle_id TEXT, payload_data BLOB, expressive_send_style_id TEXT, associated_message_range_location INTEGER DEFAULT 0, associated_message_range_length INTEGER DEFAULT 0, time_expressive_send_played INTEGER, message_summary_info BLOB, ck_sync_state INTEGER DEFAULT 0, ck_record_id TEXT, ck_record_change_tag TEXT, destination_caller_id TEXT);",
"CREATE INDEX message_idx_date ON message(date);",
"CREATE INDEX message_idx_handle ON message(handle_id, date);",
"CREATE INDEX message_idx_handle_id ON message(handle_id);",
"CREATE INDEX message_idx_associated_message ON message(associated_message_guid);",
"CREATE INDEX message_idx_other_handle ON message(other_handle);",
"CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
"CREATE INDEX message_idx_expire_state ON message(expire_state);",
"CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
"CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
"CREATE TRIGGER update_message_date_after_update_on_message AFTER UPDATE OF date ON message BEGIN UPDATE chat_message_join SET message_date = NEW.date WHERE message_id = NEW.ROWID AND message_date != NEW.date; END;",
"CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
"CREATE TRIGGER delete_associated_messages_after_delete_on_message AFTER DELETE ON message BEGIN DELETE FROM message WHERE (OLD.associated_message_guid IS NULL AND associated_message_guid IS NOT NULL AND guid = OLD.associated_message_guid); END;",
"CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
"CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, message_date INTEGER DEFAULT 0, PRIMARY KEY (chat_id, message_id));",
"CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
"CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
"CREATE INDEX chat_message_join_idx_message_id_date_chat_id ON chat_message_join(chat_id, message_id, message_date);",
"CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
"CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
"CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
"CREATE TABLE kvtable (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, key TEXT UNIQUE NOT NULL, value BLOB NOT NULL);",
"CREATE TABLE message_attachment_join (message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
"CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
"CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
"CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
"CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
"CREATE TABLE message_processing_task (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, task_flags INTEGER NOT NULL );",
"CREATE INDEX message_processing_task_idx_guid_task_flags ON message_processing_task(guid, task_flags);",
"CREATE TABLE sync_deleted_attachments (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT );",
"CREATE TABLE sync_deleted_chats (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT,timestamp INTEGER);",
"CREATE TABLE sync_deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT );",
"CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '11000');",
"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('__CSDBRecordSequenceNumber', '0');"};

        #endregion

        #region init sqls
        /// <summary>
        /// Runs once before the first instance exists and registers the three SQL functions under
        /// SqliteHelper.SyncRoot; the schemas' attachment triggers call two of them, and SQLite
        /// rejects statements that call unregistered functions.
        /// </summary>
        static SMSDB6()
        {
            lock (SqliteHelper.SyncRoot)
            {
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(read));
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(delete_attachment_path));
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(before_delete_attachment_path));
            }
        }

        /// <summary>
        /// Builds the version-dependent query text from dbVersion after CheckCreateDB has settled
        /// it. Example: for 8.0 the thread query gets display_name and group_id, and the message
        /// query lacks balloon_bundle_id and payload_data.
        /// </summary>
        void InitSqls()
        {
            this.SMSThreadsQuerySql=SMSThreadsQueryFieldsSql;
            if (dbVersion.Major >= 7)
            {
                this.SMSThreadsQuerySql+=SMSThreadsQueryFields7Sql;
            }
            if (dbVersion.Major >= 8)
            {
                this.SMSThreadsQuerySql += SMSThreadsQueryFields8Sql;
            }
            this.SMSThreadsQuerySql+=SMSThreadsQueryFromSql;

            // Only the 10 and 11 layouts have balloon_bundle_id and payload_data, so only they
            // select them.
            if (dbVersion.Major >= 10)
            {
                SMSItemsQuerySql = @"select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex , message.balloon_bundle_id, message.payload_data from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id";
            }
            else
            {
                SMSItemsQuerySql = @"select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id";
            }
            // Filtered variants add the item_type=0 and @chat_id conditions to the same base text,
            // so every message query shares one column list.
            SMSItemsQueryIOS8Sql = SMSItemsQuerySql + " where message.item_type=0 ";
            SMSItemsQueryIOS10Sql = SMSItemsQuerySql + " where message.item_type=0 ";
            SMSThreadItemsQuerySql = SMSItemsQuerySql + " where chat_message_join.chat_id=@chat_id";
            SMSThreadItemsQueryIOS8Sql = SMSItemsQuerySql + " where message.item_type=0 and chat_message_join.chat_id=@chat_id";
        }
        #endregion
    }
    #endregion
}
