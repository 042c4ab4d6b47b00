/*
 * Reads and clears voice recording rows in an iOS recordings SQLite database through one
 * SqliteHelper held for the object's life. The major version given at construction picks the
 * table, ZCLOUDRECORDING from 12 on and ZRECORDING below, and that choice applies to both reading
 * and clearing. Dispose or the finalizer releases the helper.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;
using System.Data.SQLite;
namespace ZALRELIN.Device.Base
{
    class IOSRecordingDB : IIOSRecordingDB
    {

        /// <summary>
        /// Rows without a ZPATH are skipped, the column aliases match BaseIOSRecordingRecord's
        /// field names, and ZDATE is shifted by a fixed offset before SQLite's 'unixepoch' and
        /// 'localtime' modifiers turn it into local time text.
        /// </summary>
        private static readonly string RecordingsQuery = "select Z_PK as Id, ZITUNESPERSISTENTID as SyncId, DATETIME(ZDATE + 978307200, 'unixepoch', 'localtime') as AddedTime, ZDURATION as Duration, ZCUSTOMLABEL as Title, ZPATH as Path from ZRECORDING  where ZPATH is not null";
        private static readonly string RecordingsQuery12 = "select Z_PK as Id, ZITUNESPERSISTENTID as SyncId, DATETIME(ZDATE + 978307200, 'unixepoch', 'localtime') as AddedTime, ZDURATION as Duration, ZCUSTOMLABEL as Title, ZPATH as Path from ZCLOUDRECORDING where ZPATH is not null";
        private static readonly string RecordingsClear = "delete from ZCLOUDRECORDING";
        protected string dbPath;
        protected SqliteHelper helper;
        int major;
        public IOSRecordingDB(string dbPath, int vermajor)
        {
            this.dbPath = dbPath;
            major = vermajor;
            helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal,
                SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException);
        }
        ~IOSRecordingDB()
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
        public IList<BaseIOSRecordingRecord> GetAllRecordings()
        {
            string sql = RecordingsQuery;
            // Example: major 11 reads ZRECORDING, while major 12 or 13 reads ZCLOUDRECORDING.
            if (major >= 12)
            {
                sql = RecordingsQuery12;
            }
            return helper.ExecuteDataList<BaseIOSRecordingRecord>(sql);
        }
        public bool ClearRecording()
        {
            helper.ExecuteNonQuery(major >= 12 ? RecordingsClear : "delete from ZRECORDING");
            // Returns true whenever the delete call comes back without throwing.
            return true;
        }
    }
}
