namespace ZALRELIN.Device.Base {
	using Common.Data;
    using System;
    using System.Collections.Generic;
	using System.Reflection;
	using ZALRELIN;
	using ZALRELIN.Device;

    /// <summary>
    /// Reads the address-book contact table of one messenger database. The instance owns its
    /// SqliteHelper, and Dispose releases it.
    /// </summary>
    public class WhatsappContacts : IWhatsappContacts, IDisposable {

        #region SQL Statement

        /// <summary>
        /// Each alias lines up with a ContactItem field name. Renaming either side breaks the
        /// mapping into ContactItem.
        /// </summary>
        private const String selectContactItems = @"select Z_PK as id, ZSORT as sortnumber,
DATETIME( ZABOUTTIMESTAMP + 978307200 , ""unixepoch"", ""localtime"") as modifyStateTime,
ZABOUTTEXT as stateText,
ZSECTIONTITLE as sortsectiontitle,
ZFULLNAME as fullName,
ZGIVENNAME as givenName,
ZHIGHLIGHTEDNAME as familyName,
ZIDENTIFIER as uid,ZPHONENUMBER as phoneNumber, 
ZWHATSAPPID as whatsappid from ZWAADDRESSBOOKCONTACT";

        #endregion

        private string dbPath;
        private Version version;
        protected SqliteHelper helper;

        public WhatsappContacts(string dbpath, Version version, bool needCheckCreateDB)
        {
            dbPath = dbpath;
            this.version = version;
            // Uses WAL journaling and no connection pool, so each instance holds its own
            // connection until Dispose.
            helper = new SqliteHelper(dbPath, System.Data.SQLite.SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc,
                    System.Data.SQLite.SQLiteJournalModeEnum.Wal,
                    System.Data.SQLite.SQLiteConnectionFlags.LogCallbackException | System.Data.SQLite.SQLiteConnectionFlags.NoConnectionPool | System.Data.SQLite.SQLiteConnectionFlags.NoGlobalTypes);
        }

        /// <summary>
        /// Checks only that the file is present, not that it opens as a database.
        /// </summary>
        public bool Exists
        {
            get { return (System.IO.File.Exists(dbPath)); }
        }

        /// <summary>
        /// Counts rows in the table directly, independent of GetItems.
        /// </summary>
        public Int32 GetWhatsappContactsCount()
        {
            return (helper.ExecuteIntScalar("select count(*) from ZWAADDRESSBOOKCONTACT"));
        }

        /// <summary>
        /// Returns a new list on each call, empty when the table has no rows.
        /// </summary>
        public IList<BaseWhatsappContactRecord> GetItems()
        {
            List<BaseWhatsappContactRecord> records = new List<BaseWhatsappContactRecord>();
            foreach (ContactItem item in helper.ExecuteDataList<ContactItem>(selectContactItems)) {
                BaseWhatsappContactRecord record = new BaseWhatsappContactRecord();
                item.Fill(record);
                records.Add(record);
            }
            return (records);
        }

        public int UpdateItem(BaseWhatsappContactItem<BaseWhatsappContactRecord> item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes every contact row with no filter. Returns the number of rows removed, which is 0
        /// for an empty table.
        /// </summary>
        public Int32 ClearAll()
        {
            Int32 rowcount = 0;
            String statement = "delete from ZWAADDRESSBOOKCONTACT";

            rowcount = helper.ExecuteNonQuery(statement);
            
            return (rowcount);
        }
        public void BeginUpdate()
        {
            throw new NotImplementedException();
        }

        public void EndUpdate()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            helper.Dispose();
        }
    }

    /// <summary>
    /// Row shape for selectContactItems. The field names must match the query's column aliases.
    /// </summary>
    public class ContactItem {
        [Obfuscation]
        public int id;//    this.Z_PK    NUMBER    2    default: NULL-able: Y    - 
        [Obfuscation]
        public int sortnumber;//    this.ZSORT    INTEGER    2    default: NULL-able: Y    - 
        [Obfuscation]
        public DateTime modifyStateTime;//DATETIME(ZABOUTTIMESTAMP + 978307200, "unixepoch", "localtime")  - 
        [Obfuscation]
        public string stateText;//    this.ZABOUTTEXT    TEXT    2    default: NULL NULL-able: Y    - 
        [Obfuscation]
        public string fullName;//    this.ZFULLNAME    TEXT    2    default: NULL NULL-able: Y    - 
        [Obfuscation]
        public string givenName;//    this.ZGIVENNAME    TEXT    2    default: NULL NULL-able: Y    - 
        [Obfuscation]
        public string familyName;//    this.ZHIGHLIGHTEDNAME    TEXT    2    default: NULL NULL-able: Y    - 
        [Obfuscation]
        public string sortsectiontitle;
        [Obfuscation]
        public string uid;//    this.ZIDENTIFIER    TEXT    2    default: NULL NULL-able: Y    - 
        [Obfuscation]
        public string phoneNumber;//    this.ZPHONENUMBER    TEXT    2    default: NULL NULL-able: Y    - 
        [Obfuscation]
        public string whatsappid;//    this.ZWHATSAPPID    TEXT    2    default: NULL NULL-able: Y    - 

        /// <summary>
        /// Copies the row into the record. modifyStateTime lands in createstatetime, and givenName
        /// is not copied.
        /// </summary>
        public void Fill(BaseWhatsappContactRecord record)
        {
            record.id = this.id;
            record.fullname = this.fullName;
            record.familyname = this.familyName;
            record.uid = this.uid;
            record.whatsappid = this.whatsappid;
            record.phonenumber = this.phoneNumber;
            record.statetext = this.stateText;
            record.createstatetime = this.modifyStateTime;
            record.sortorder = this.sortnumber;
            record.sortsectiontitle = this.sortsectiontitle;
        }
    }
}
