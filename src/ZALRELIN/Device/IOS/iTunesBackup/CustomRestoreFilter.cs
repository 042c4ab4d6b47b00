/*
 * Selects, from an iOS backup's manifest, the file records that a custom restore should include
 * for the content kinds in Kinds. The constructor reads the manifest into Records, then turns the
 * Kinds flags into add rules, delete rules, a set of needed app domains and a list of database
 * file names. OnWork clears filterRecords, hands it and the manifest format flag to the base task,
 * then walks Records. A record passes if IsPurplebuddy accepts it, or if its domain is needed or
 * an add rule matches and no delete rule matches; its backup file must also exist. Passing records
 * go to AddSqliteRecord or AddFileRecord, and then through AddDir for their parent folders.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Data;

namespace ZALRELIN.Device.IOS.iTunesBackup
{
    class CustomRestoreFilter :MbdbBuildTask
    {
        Dictionary<string, MBFileRecord> Records;
        /// <summary>
        /// Output dictionary: the same instance is passed to SetMbdbRecordProperties and returned
        /// by FilterRecords, so OnWork clears it rather than replacing it.
        /// </summary>
        Dictionary<string, MBFileRecord> filterRecords;
        /// <summary>
        /// Any match here lets a record in, but a match in DelFiltersList still keeps it out.
        /// </summary>
        List<FilterRule> AddFiltersList;
        /// <summary>
        /// Delete rules are not tied to a domain: a path rule here excludes matching records in
        /// every domain that is not let in by IsPurplebuddy.
        /// </summary>
        List<FilterRule> DelFiltersList;
        /// <summary>
        /// File names compared case-insensitively against both the device file name and the local
        /// backup file name, so an entry may be either kind of name.
        /// </summary>
        List<string> DBNameList;
        /// <summary>
        /// Used only as a set: the keys are exact domain names and every value is an empty string.
        /// </summary>
        Dictionary<string, string> DicAppDomain;
        string BackupPath;
        string ManifestPath;
        CustomContentTypes Kinds;
        /// <summary>
        /// True when Manifest.mbdb is absent, which both selects the Manifest.db format for the
        /// base task and enables IsPurplebuddy.
        /// </summary>
        bool bManifestDB;
        #region App Domains
        /// <summary>
        /// Each domain is used twice: as an exact key in DicAppDomain and as the text of a
        /// substring Domain add rule.
        /// </summary>
        static string WeChatAppDomain = "AppDomain-com.tencent.xin";
        static string WeChatAppGroupDomain = "AppDomainGroup-group.com.tencent.xin";
        static string ViberAppDomainName = "AppDomain-com.viber";
        static string ViberAppDomainNameContainer = "AppDomainGroup-group.viber.share.container";
        static string LineAppGroupDomain = "AppDomainGroup-group.com.linecorp.line";
        static string LineAppDomain = "AppDomain-jp.naver.line";
        static string WhatsAppAppDomain = "AppDomain-net.whatsapp.WhatsApp";
        static string WhatsAppGroupDomain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
        static string KikAppGroupDomain = "AppDomainGroup-group.com.kik.chat";
        static string KikAppDomain = "AppDomain-com.kik.chat";
        #endregion
        /// <summary>
        /// All collections are created before Init, because Init fills them and reads the manifest
        /// during construction, not in OnWork.
        /// </summary>
        public CustomRestoreFilter(string BackupPath, CustomContentTypes Kinds, SyncCompletedHandler completed, object userState)
            : base(new MutableDirectoryInfo(BackupPath), completed, userState)
        {
            this.Kinds = Kinds;
            Records = new Dictionary<string, MBFileRecord>();
            filterRecords = new Dictionary<string, MBFileRecord>();
            AddFiltersList = new List<FilterRule>();
            DelFiltersList = new List<FilterRule>();
            DBNameList = new List<string>();
            DicAppDomain = new Dictionary<string, string>();
            this.BackupPath = BackupPath;

            Init();
        }

        void Init()
        {
            bManifestDB = false;
            ManifestPath = Path.Combine(BackupPath, "Manifest.mbdb");
            if (!File.Exists(ManifestPath))
            {
                // The fallback is taken without checking that Manifest.db exists; if neither file
                // is there, GetMbdbRecords leaves Records empty and OnWork adds nothing.
                ManifestPath = Path.Combine(BackupPath, "Manifest.db");
                bManifestDB = true;
            }

            GetMbdbRecords();

            // Both methods append to DBNameList and the rule lists; only DicAppDomain is cleared,
            // so neither removes what the other added.
            InitAppDomain();
            InitCustomContent();
        }

        protected override bool OnWork(object userstate)
        {
            // Clearing first keeps a second OnWork call from mixing in results from an earlier
            // run.
            filterRecords.Clear();
            this.SetMbdbRecordProperties(bManifestDB, filterRecords);
            GetFilterMbdbRecord();
            // Returns true however many records pass, including none.
            return true;
        }


        /// <summary>
        /// check the backup file of the record exists
        /// </summary>
        private bool IsBackupFileExist(MBFileRecord record)
        {
            bool isExist = true;
            try
            {
                // Folders are taken as present without a lookup; any other record needs a file at
                // the path derived from its Key.
                if (record.FileType != MbdbFileType.Folder && !File.Exists(GetLocalBackupFilePath(record.Key)))
                {
                    isExist = false;
                    Loger.WriteLine(string.Format("Domain: {0} --- Path: {1} is not exsit", record.Domain, record.Path));
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("IsBackupFileExist failed: ", e);
                // An exception is logged and counted as a missing file, so the record is skipped
                // rather than stopping the whole walk.
                isExist = false;
            }
            return isExist;
        }

        void GetMbdbRecords()
        {
            // With no manifest file, Records keeps the empty dictionary from the constructor.
            if (File.Exists(ManifestPath))
            {
                Records.Clear();
                MbdbFileParser parser = new MbdbFileParser(ManifestPath);
                Records = parser.Files;
            }
        }

        void GetFilterMbdbRecord()
        {
            if (Records != null && Records.Count > 0)
            {
                foreach (KeyValuePair<string, MBFileRecord> p in Records)
                {
                    // The test reduces to IsPurplebuddy, or (needed domain or add match) with no
                    // delete match. Example: with Line selected, a Line record at
                    // "Library/Preferences/a.plist" is needed but matches the delete rule and is
                    // skipped, while a HomeDomain record at "Library/Preferences" in a Manifest.db
                    // backup passes through IsPurplebuddy first.
                    if (!IsPurplebuddy(p.Value) && ((!IsNeedDomain(p.Value.Domain) && !IsAdd(p.Value)) || IsDel(p.Value)))
                    {
                        continue;
                    }
                    if (!IsBackupFileExist(p.Value))
                    {
                        continue;
                    }
                    MBFileRecord mbFileRecord = p.Value;
                    bool isEncrypted = false;
                    // The database route needs a non-folder record that IsFilterSqliteDB accepts,
                    // with IsEncryptedDB returning false and setting isEncrypted to true; every
                    // other non-folder record is added as a plain file.
                    if (mbFileRecord.FileType != MbdbFileType.Folder && IsFilterSqliteDB(GetLocalBackupFilePath(mbFileRecord.Key), mbFileRecord.Path) && !SqliteHelper.IsEncryptedDB(GetLocalBackupFilePath(mbFileRecord.Key), out isEncrypted) && isEncrypted)
                    {
                        // The last argument is true only when the record carries a non-empty
                        // DataHash.
                        this.AddSqliteRecord(mbFileRecord.Domain, mbFileRecord.Key, mbFileRecord.Path, !string.IsNullOrEmpty(mbFileRecord.DataHash));
                    }
                    else if (mbFileRecord.FileType != MbdbFileType.Folder)
                    {
                        this.AddFileRecord(mbFileRecord);
                    }
                    // A new dictionary for each record, so AddDir starts with no parent folders
                    // from earlier records; it runs for folders as well as files.
                    Dictionary<string, string> DicParentFolder = new Dictionary<string, string>();
                    this.AddDir(mbFileRecord.Domain, mbFileRecord.Path, DicParentFolder);
                }
            }
        }

        bool IsPurplebuddy(MBFileRecord record)
        {
            bool bavailable = false;
            // Applies only to Manifest.db backups and only to HomeDomain. A null or empty path,
            // exactly "Library" or "Library/Preferences", or any path containing the plist name
            // returns true, so "Library/Preferences/com.apple.purplebuddy.plist" passes.
            if (bManifestDB && record.Domain == "HomeDomain")
            {
                if (string.IsNullOrEmpty(record.Path) ||
                    record.Path == "Library" ||
                    record.Path == "Library/Preferences" ||
                    record.Path.Contains("com.apple.purplebuddy.plist"))
                {
                    bavailable = true;
                }
            }

            return bavailable;
        }

        bool IsNeedDomain(string domain)
        {
            string value = string.Empty;
            // Only the presence of the key matters, and the match is exact and case-sensitive,
            // unlike the substring rules in IsFindFilter.
            return DicAppDomain.TryGetValue(domain, out value);
        }


        void CreateFilterRule(FilterType type, string value, FilterKind kind)
        {
            FilterRule rule = new FilterRule();
            rule.type = type;
            rule.value = value;
            rule.kind = kind;
            // A kind other than Add or Del is not stored in either list.
            if (kind == FilterKind.Add)
            {
                AddFiltersList.Add(rule);
            }
            else if (kind == FilterKind.Del)
            {
                DelFiltersList.Add(rule);
            }
        }

        void CreateFilterRule(FilterType type, string[] values, FilterKind kind)
        {
            // A null or empty array adds no rules.
            if (values != null && values.Length > 0)
            {
                foreach (string value in values)
                {
                    CreateFilterRule(type, value, kind);
                }
            }
        }

        void InitCustomContent()
        {
            // Each selected flag adds its own rules, so several flags combine. RelativePath and
            // FileID rules are substring matches on Path and Key, so "Library/SMS" also matches
            // "Library/SMS/Attachments/x" in any domain.
            if ((this.Kinds & CustomContentTypes.Contacts) == CustomContentTypes.Contacts)
            {
                CreateFilterRule(FilterType.RelativePath, new string[] { "Library/AddressBook", "Library/Accounts" }, FilterKind.Add);
                DBNameList.Add("31bb7ba8914766d4ba40d6dfb6113c8b614be442");
                DBNameList.Add("cd6702cea29fe89cf280a76794405adb17f9a0ee");
                DBNameList.Add("943624fd13e27b800cc6d9ce1100c22356ee365c");
            }
            if ((this.Kinds & CustomContentTypes.Messages) == CustomContentTypes.Messages)
            {
                CreateFilterRule(FilterType.RelativePath, new string[] { "Library/SMS" }, FilterKind.Add);
                DBNameList.Add("3d0d7e5fb2ce288813306e4d4636395e047a3d28");
            }
            if ((this.Kinds & CustomContentTypes.CallLogs) == CustomContentTypes.CallLogs)
            {
                CreateFilterRule(FilterType.RelativePath, new string[] { "Library/CallHistoryDB", "Library/CallHistory" }, FilterKind.Add);
                DBNameList.Add("5a4935c78a5255723f707230a451d79c540d2741");
                DBNameList.Add("2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca");
            }
            // Either Calendar or Reminders alone adds this block, and selecting both still adds it
            // only once.
            if ((this.Kinds & CustomContentTypes.Calendar) == CustomContentTypes.Calendar
                || (this.Kinds & CustomContentTypes.Reminders) == CustomContentTypes.Reminders)
            {
                CreateFilterRule(FilterType.RelativePath, new string[] { "Library/Calendar" }, FilterKind.Add);
                DBNameList.Add("2041457d5fe04d39d0ab481178355df6781e6858");
                DBNameList.Add("22b5fb3c3890cfc5cee685c923922e8ebe8ee9fd");
            }
            if ((this.Kinds & CustomContentTypes.BrowserMark) == CustomContentTypes.BrowserMark)
            {
                CreateFilterRule(FilterType.RelativePath, new string[] { "Library/Safari" }, FilterKind.Add);
                DBNameList.Add("d1f062e2da26192a6625d968274bfda8d07821e4");
            }
            if ((this.Kinds & CustomContentTypes.Notes) == CustomContentTypes.Notes)
            {
                // The same keys go into the FileID rules and into DBNameList, so these records
                // both pass the filter and are database candidates.
                CreateFilterRule(FilterType.FileID, new string[] { "4f98687d8ab0d6d1a371110e6b7300f6e465bef2", "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c" }, FilterKind.Add);
                DBNameList.Add("4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                DBNameList.Add("ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
            }
            if ((this.Kinds & CustomContentTypes.Voicemail) == CustomContentTypes.Voicemail)
            {
                CreateFilterRule(FilterType.RelativePath, new string[] { "Library/Voicemail" }, FilterKind.Add);
                DBNameList.Add("992df473bbb9e132f4b3b6e4d33f72171e97bc7a");
            }
            if ((this.Kinds & CustomContentTypes.BrowserHistory) == CustomContentTypes.BrowserHistory)
            {
                CreateFilterRule(FilterType.FileID, new string[] { "e74113c185fd8297e140cfcf9c99436c5cc06b57", "ed50eadf14505ef0b433e0c4a380526ad6656d3a", "1d6740792a2b845f4c1e6220c43906d7f0afe8ab" }, FilterKind.Add);
                // Only the first of the three keys is a database candidate; the other two pass as
                // plain files.
                DBNameList.Add("e74113c185fd8297e140cfcf9c99436c5cc06b57");
            }
            if ((this.Kinds & CustomContentTypes.AlarmClock) == CustomContentTypes.AlarmClock)
            {
                CreateFilterRule(FilterType.FileID, new string[] { "cc723e4537a6d5120fb720dda7dd18b10f3f4a97", "10d00bb4c9eddd89f462d1d19a1e0b352870d738", "38a7bc2f8af43c0fbe14088e46608261a45868c0", "d17178b36c7ed04b7da6802ac579c9bb5edc4892", "40f85bf64e662a9fad385d4ae4c56352a2355443", "f30d6ef41c65177e0d949cbbefa7e114bb39a212" }, FilterKind.Add);
                DBNameList.Add("10d00bb4c9eddd89f462d1d19a1e0b352870d738");
            }
            if ((this.Kinds & CustomContentTypes.Recordings) == CustomContentTypes.Recordings)
            {
                CreateFilterRule(FilterType.FileID, new string[] { "303e04f2a5b473c5ca2127d65365db4c3e055c05", "d772584b01fa324f5e88f2775869130f56a46e02" }, FilterKind.Add);
                // The trailing slash means the rule matches entries under the folder, such as
                // "Media/Recordings/a.m4a", but not the folder path "Media/Recordings" itself.
                CreateFilterRule(FilterType.RelativePath, new string[] { "Media/Recordings/" }, FilterKind.Add);
                DBNameList.Add("303e04f2a5b473c5ca2127d65365db4c3e055c05");
                DBNameList.Add("d772584b01fa324f5e88f2775869130f56a46e02");
            }
            if ((this.Kinds & CustomContentTypes.Wallpaper) == CustomContentTypes.Wallpaper)
            {
                // No DBNameList entries are added, so matching records always go through
                // AddFileRecord.
                CreateFilterRule(FilterType.FileID, new string[] { "662bc19b13aecef58a7e855d0316e4cf61e2642b", "e779d740418fb576d2361bfbfa38dc20527c82df", "b97b0c3bc8a6bb221d0849b450fbd92b5d06a301", "0c371b8c5e4b666e1f09053b29c3a2d434b2e2d9" }, FilterKind.Add);
            }
        }

        void InitAppDomain()
        {
            // Clearing first matters because Dictionary.Add throws on a duplicate key; within one
            // call each key is added in only one block.
            DicAppDomain.Clear();
            if ((this.Kinds & CustomContentTypes.Notes) == CustomContentTypes.Notes)
            {
                // Notes and BrowserHistory only mark their domain as needed here; their add rules
                // come from InitCustomContent.
                DicAppDomain.Add("AppDomainGroup-group.com.apple.notes", string.Empty);
            }
            if ((this.Kinds & CustomContentTypes.BrowserHistory) == CustomContentTypes.BrowserHistory)
            {
                DicAppDomain.Add("AppDomain-com.apple.mobilesafari", string.Empty);
            }
            if ((this.Kinds & CustomContentTypes.WeChat) == CustomContentTypes.WeChat)
            {
                // These delete rules exclude matching paths in every domain, not only in the two
                // domains added below.
                CreateFilterRule(FilterType.RelativePath, new string[] { "Documents/MMResourceMgr", "Documents/MMappedKV", "Library/WebKit" }, FilterKind.Del);
                CreateFilterRule(FilterType.Domain, new string[] { CustomRestoreFilter.WeChatAppDomain, CustomRestoreFilter.WeChatAppGroupDomain }, FilterKind.Add);
                DicAppDomain.Add(CustomRestoreFilter.WeChatAppDomain, string.Empty);
                DicAppDomain.Add(CustomRestoreFilter.WeChatAppGroupDomain, string.Empty);

                DBNameList.Add("MM.sqlite");
                DBNameList.Add("session.db");
                DBNameList.Add("WCDB_Contact.sqlite");
            }
            if ((this.Kinds & CustomContentTypes.WhatsApp) == CustomContentTypes.WhatsApp)
            {
                CreateFilterRule(FilterType.Domain, new string[] { CustomRestoreFilter.WhatsAppAppDomain, CustomRestoreFilter.WhatsAppGroupDomain }, FilterKind.Add);
                DicAppDomain.Add(CustomRestoreFilter.WhatsAppAppDomain, string.Empty);
                DicAppDomain.Add(CustomRestoreFilter.WhatsAppGroupDomain, string.Empty);

                DBNameList.Add("ChatStorage.sqlite");
                DBNameList.Add("ContactsV2.sqlite");
                DBNameList.Add("1b6b187a1b60b9ae8b720c79e2c67f472bab09c0");
            }

            if ((this.Kinds & CustomContentTypes.Kik) == CustomContentTypes.Kik)
            {
                CreateFilterRule(FilterType.Domain, new string[] { CustomRestoreFilter.KikAppDomain, CustomRestoreFilter.KikAppGroupDomain }, FilterKind.Add);
                DicAppDomain.Add(CustomRestoreFilter.KikAppDomain, string.Empty);
                DicAppDomain.Add(CustomRestoreFilter.KikAppGroupDomain, string.Empty);

                DBNameList.Add("kik.sqlite");
            }

            if ((this.Kinds & CustomContentTypes.Line) == CustomContentTypes.Line)
            {
                CreateFilterRule(FilterType.Domain, new string[] { CustomRestoreFilter.LineAppDomain, CustomRestoreFilter.LineAppGroupDomain }, FilterKind.Add);
                // Line and Viber add the same delete rule; selecting both stores it twice, which
                // changes nothing because IsDel stops at the first match.
                CreateFilterRule(FilterType.RelativePath, new string[] { "Library/Preferences" }, FilterKind.Del);
                DicAppDomain.Add(CustomRestoreFilter.LineAppDomain, string.Empty);
                DicAppDomain.Add(CustomRestoreFilter.LineAppGroupDomain, string.Empty);

                DBNameList.Add("Line.sqlite");
                DBNameList.Add("ChatExt.sqlite");
                DBNameList.Add("E2EEData.sqlite");
                DBNameList.Add("LineSquare.sqlite");
                DBNameList.Add("MessageAttachmentInfo.sqlite");
                DBNameList.Add("Contacts.sqlite");
            }

            if ((this.Kinds & CustomContentTypes.Viber) == CustomContentTypes.Viber)
            {
                CreateFilterRule(FilterType.Domain, new string[] { CustomRestoreFilter.ViberAppDomainName, CustomRestoreFilter.ViberAppDomainNameContainer }, FilterKind.Add);
                CreateFilterRule(FilterType.RelativePath, new string[] { "Library/Preferences" }, FilterKind.Del);
                DicAppDomain.Add(CustomRestoreFilter.ViberAppDomainName, string.Empty);
                DicAppDomain.Add(CustomRestoreFilter.ViberAppDomainNameContainer, string.Empty);

                DBNameList.Add("Contacts.data");
                DBNameList.Add("b39bac0d347adfaf172527f97c3a5fa3df726a3a");
                DBNameList.Add("fa4437080d80a634d3b9d6eda7821969d781de5c");
            }
        }

        bool IsFilterSqliteDB(string localpath, string devpath)
        {
            bool bFtlter = false;
            if (DBNameList != null && DBNameList.Count > 0)
            {
                // The device name is split with Unix separators and the local name with the
                // platform's separators. For example, devpath "Documents/db/MM.sqlite" gives
                // "MM.sqlite", which matches the DBNameList entry.
                string DevFilename = UnixPath.GetFileName(devpath);
                string LocalFilename = Path.GetFileName(localpath);
                foreach (string dbname in DBNameList)
                {
                    if (dbname.Equals(DevFilename, StringComparison.InvariantCultureIgnoreCase) ||
                        dbname.Equals(LocalFilename, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only the first matching entry is tried; the open attempt then decides
                        // the result.
                        bFtlter = true;
                        // Opening and closing the file checks that the database can be read before
                        // it is added; an unreadable one is handled as a plain file. Nothing is read from it.
                        try
                        {
                            using (SqliteHelper SqliteHelper = new SqliteHelper(localpath))
                            {
                                SqliteHelper.Open();
                                SqliteHelper.Close();
                            }
                        }
                        catch (Exception e)
                        {
                            Loger.WriteLine("IsFilterSqliteDB failed: ", e);
                            bFtlter = false;
                        }
                        break;
                    }
                }
            }
            return bFtlter;
        }

        #region Filter
        bool IsAdd(MBFileRecord record)
        {
            bool bAdd = false;
            // An empty rule list returns false, so with no add rules a record can only pass
            // through a needed domain or IsPurplebuddy.
            if (AddFiltersList.Count > 0)
            {
                foreach (FilterRule rule in AddFiltersList)
                {
                    if (IsFindFilter(rule, record))
                    {
                        bAdd = true;
                        break;
                    }
                }
            }

            return bAdd;
        }

        bool IsDel(MBFileRecord record)
        {
            bool bDel = false;
            // Like IsAdd, any single matching rule is enough, and an empty list never deletes.
            if (DelFiltersList.Count > 0)
            {
                foreach (FilterRule rule in DelFiltersList)
                {
                    if (IsFindFilter(rule, record))
                    {
                        bDel = true;
                        break;
                    }
                }
            }

            return bDel;
        }

        bool IsFindFilter(FilterRule rule, MBFileRecord record)
        {
            string findstr = string.Empty;
            // A rule type outside these three leaves findstr empty, so the rule never matches.
            switch (rule.type)
            {
                case FilterType.Domain:
                    findstr = record.Domain;
                    break;
                case FilterType.FileID:
                    findstr = record.Key;
                    break;
                case FilterType.RelativePath:
                    findstr = record.Path;
                    break;
            }

            // Case-insensitive substring match. For example, the rule "Library/Safari" matches the
            // path "library/safari/Bookmarks.db", and a record with a null or empty field never
            // matches.
            if (!string.IsNullOrEmpty(findstr) && findstr.ToLower().Contains(rule.value.ToLower()))
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Returns the live dictionary, which stays empty until OnWork has run.
        /// </summary>
        public Dictionary<string, MBFileRecord> FilterRecords
        {
            get
            {
                return filterRecords;
            }
        }
    }

    /// <summary>
    /// Plain holder for one rule; kind matches the list that CreateFilterRule stored it in.
    /// </summary>
    class FilterRule
    {
        public string value;
        public FilterType type;
        public FilterKind kind;
    }
}
