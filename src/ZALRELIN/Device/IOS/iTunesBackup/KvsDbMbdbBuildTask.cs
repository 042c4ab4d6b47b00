using System;
using System.Collections.Generic;
using ZALRELIN.IO;
using ZALRELIN.Serialization;
using ZALRELIN.Common.Data;
using System.IO;
using System.Data.SQLite;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Utilities;

namespace ZALRELIN.Device.IOS.iTunesBackup
{
    /// <summary>
    /// Adds HomeDomain records for the itunesstored kvs.sqlitedb, creating an empty database file
    /// when the local source lacks one.
    /// </summary>
    class KvsDbMbdbBuildTask : MbdbBuildTask
    {
        AMDevice Device;
        public KvsDbMbdbBuildTask(AMDevice device, Dictionary<String, MBFileRecord> records, IMutableDirectoryInfo localsource, SyncCompletedHandler completed, object userState)
            : base(localsource, completed, userState)
        {
            this.Device = device;
            this.files = records;
        }
        protected override bool OnWork(Object workUserState)
        {
            Version osversion = this.Device.Info.ProductVersion;
            if (osversion.Major == 7 && osversion.Minor == 0)
            {
                this.UpdatekvsdbRecord();
            }
            return true;
        }
        private void UpdatekvsdbRecord()
        {
            String domain = "HomeDomain";
            String subpath = String.Empty;
            // The final number is the file mode. 0x41C9 is a directory with mode 0711, and 0x41ED
            // is a directory with mode 0755.
            this.AddDirRecord(domain, subpath, null, MbdbProtectionClass.ClassNone, 0x41C9);
            subpath = "Library";
            this.AddDirRecord(domain, subpath, null, MbdbProtectionClass.ClassNone, 0x41C9);
            subpath = "Library/com.apple.itunesstored";
            this.AddDirRecord(domain, subpath, null, MbdbProtectionClass.ClassC, 0x41ED);
            IMutableFileInfo file = this.localsource.GetFile(PathUtils.Combine("UserDatabases", "com.apple.itunesstored", "kvs.sqlitedb"));
            // The file is refreshed after creation so the record sees its current size and
            // existence.
            if (!file.Exists)
            {
                this.CreatekvsFile(file);
                file.Refresh();
            }
            subpath = "Library/com.apple.itunesstored/kvs.sqlitedb";
            // 0x81A4 is a regular file with mode 0644.
            this.AddFileRecord(domain, subpath, file, MbdbProtectionClass.ClassC, true, 0x81A4);
        }
        private void CreatekvsFile(IMutableFileInfo fileInfo)
        {
            using (SqliteHelper fdb = new SqliteHelper(fileInfo.FullName,SQLiteDateFormats.UnixEpoch,DateTimeKind.Utc,SQLiteJournalModeEnum.Default, SQLiteConnectionFlags.Default))
            {
                if (!fileInfo.Parent.Exists)
                {
                    fileInfo.Parent.Create();
                }
                // The parent folder is created first because CreateFile does not create missing
                // directories.
                SQLiteConnection.CreateFile(fileInfo.FullName);
                fdb.ExecuteNonQuery("CREATE TABLE kvs_value (pid INTEGER, domain TEXT NOT NULL, key TEXT NOT NULL, value BLOB NOT NULL, UNIQUE (domain, key), PRIMARY KEY (pid));");
                fdb.ExecuteNonQuery("CREATE INDEX kvs_value_domain_key ON kvs_value (domain, key);");
            }
        }
    }
}
