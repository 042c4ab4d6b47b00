using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's voice memos: the files of the media folder's Recordings and their database,
    /// Recordings/Recordings.db (from iOS 12 CloudRecordings.db), read through IOSRecordingDB from
    /// a copy AFC brings. A memo added is written into Recordings and entered into the database,
    /// which Save puts back on the device.
    /// </summary>
    internal class IOSRecordingManager : IOSMediaFileManager, IRecordingManager
    {
        private const string Folder = "/Recordings";
        private const string MediaRoot = "/var/mobile/Media";
        private static readonly string[] supportFileExtensions = new string[] { "m4a" };
        private readonly MemoList recordings;
        private string dbPath;

        public IOSRecordingManager(IOSDevice device)
            : base(device)
        {
            this.recordings = new MemoList(this);
        }

        public IRecordingList Recordings
        {
            get { return this.recordings; }
        }

        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        private bool IsCloud
        {
            get { return this.device.ProductVersion.Major >= 12; }
        }

        private string DeviceDBPath
        {
            get { return Folder + (this.IsCloud ? "/CloudRecordings.db" : "/Recordings.db"); }
        }

        protected override bool OnLoad(AsyncTask task)
        {
            List<Memo> items = new List<Memo>();
            if (this.Service.FileExists(this.DeviceDBPath))
            {
                this.dbPath = this.DownloadDB(task, this.DeviceDBPath, "Recordings");
                if (this.dbPath == null)
                {
                    return false;
                }
                using (IOSRecordingDB db = new IOSRecordingDB(this.dbPath, this.device.ProductVersion.Major))
                {
                    foreach (BaseIOSRecordingRecord record in db.GetAllRecordings())
                    {
                        Memo memo = new Memo(this, record);
                        Protocols.AFCFileInfo file = this.Service.GetFileInfo(memo.DevicePath);
                        memo.FileSize = file != null && file.Exists ? file.Length : 0;
                        items.Add(memo);
                    }
                }
            }
            this.recordings.Reload(items);
            this.statItem.Set(items.Count, this.recordings.TotalSize);
            return true;
        }

        protected override void OnClear()
        {
            this.recordings.Clear();
        }

        /// <summary>
        /// Rows of the memos added (ZDATE counts seconds from 2001, ZPATH is the file's path as
        /// the device's version keeps it) and the removal of the removed ones with their files;
        /// the database then goes back to the device.
        /// </summary>
        protected override bool OnSave(AsyncTask task)
        {
            Memo[] changes = this.recordings.GetChanges();
            if (changes.Length == 0)
            {
                return true;
            }
            if (this.dbPath == null)
            {
                task.ErrorText = "The device has no voice memo database.";
                return false;
            }
            string table = this.IsCloud ? "ZCLOUDRECORDING" : "ZRECORDING";
            using (SqliteHelper db = new SqliteHelper(this.dbPath))
            {
                int entity = db.ExecuteIntScalar("SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME = @name", new SQLiteParameter("@name", this.IsCloud ? "CloudRecording" : "Recording"));
                foreach (Memo memo in changes)
                {
                    if (memo.ItemState == DataItemState.Deleted)
                    {
                        db.ExecuteNonQuery("DELETE FROM " + table + " WHERE Z_PK = @id", new SQLiteParameter("@id", memo.Record.Id));
                        this.Service.DeleteFile(memo.DevicePath);
                    }
                    else
                    {
                        db.ExecuteNonQuery("INSERT INTO " + table + " (Z_ENT, Z_OPT, ZDATE, ZDURATION, ZCUSTOMLABEL, ZPATH) VALUES (@ent, 1, @date, @duration, @label, @path)",
                            new SQLiteParameter("@ent", entity), new SQLiteParameter("@date", DateTimeUtils.ToEpoch2001(memo.Record.AddedTime)),
                            new SQLiteParameter("@duration", memo.Record.Duration), new SQLiteParameter("@label", memo.Record.Title), new SQLiteParameter("@path", memo.Record.Path));
                        memo.Record.Id = db.GetLastInsertRowId();
                    }
                }
                db.ExecuteNonQuery("UPDATE Z_PRIMARYKEY SET Z_MAX = (SELECT max(Z_PK) FROM " + table + ") WHERE Z_ENT = @ent", new SQLiteParameter("@ent", entity));
            }
            if (!this.UploadDB(task, this.dbPath, this.DeviceDBPath))
            {
                return false;
            }
            this.recordings.AcceptChanges();
            this.statItem.Set(this.recordings.Count, this.recordings.TotalSize);
            return true;
        }

        /// <summary>
        /// A voice memo; its label is its title.
        /// </summary>
        internal class Memo : IOSMediaItem<BaseIOSRecordingRecord>, IRecordingMedia
        {
            private string album;
            private string artist;
            private string genre;
            private int year;

            public Memo(IOSRecordingManager owner, BaseIOSRecordingRecord record)
                : base(owner.BaseDevice, record)
            {
            }

            internal long FileSize { get; set; }

            /// <summary>
            /// ZPATH is the file's full path on the device, or (from iOS 12) its name in the
            /// Recordings folder.
            /// </summary>
            public override string DevicePath
            {
                get
                {
                    string path = this.Record.Path ?? string.Empty;
                    if (path.StartsWith(MediaRoot + "/", StringComparison.Ordinal))
                    {
                        return path.Substring(MediaRoot.Length);
                    }
                    return path.StartsWith("/") ? path : Folder + "/" + path;
                }
            }

            /// <summary>
            /// The length is read from the file's tags as it is put.
            /// </summary>
            protected override void OnPut(long size)
            {
                this.FileSize = size;
                this.Record.Duration = this.ReadDuration();
            }

            public object Id { get { return this.Record.Id; } }
            public string Title { get { return this.Record.Title; } set { this.Record.Title = value; } }
            string ITitledObject.Title { get { return this.Record.Title; } }
            public DateTime AddedTime { get { return this.Record.AddedTime; } }
            public DateTime ModifiedTime { get { return this.Record.AddedTime; } }
            public long Size { get { return this.FileSize; } }
            public string Path { get { return this.DevicePath; } }
            public string FileName { get { return UnixPath.GetFileName(this.DevicePath); } }
            public string Extension { get { return UnixPath.GetExtensionWithoutDot(this.DevicePath); } }
            public MediaType MediaType { get { return MediaType.Recording; } }
            public StoreMedium StoreMedium { get { return StoreMedium.Memory; } }
            public MediaCategoryType Category { get { return MediaCategoryType.Recording; } }
            public double Duration { get { return this.Record.Duration; } }
            public string Album { get { return this.album; } set { this.album = value; } }
            public string Artist { get { return this.artist; } set { this.artist = value; } }
            public string Genre { get { return this.genre; } set { this.genre = value; } }
            public int Year { get { return this.year; } set { this.year = value; } }
        }

        internal class MemoList : IOSItemList<Memo, IRecordingMedia>, IRecordingList
        {
            private readonly IOSRecordingManager owner;

            public MemoList(IOSRecordingManager owner)
            {
                this.owner = owner;
            }

            public long TotalSize
            {
                get
                {
                    long size = 0;
                    foreach (Memo memo in this)
                    {
                        size += memo.Size;
                    }
                    return size;
                }
            }

            public IRecordingMedia Add(string destFileName, MediaCategoryType category)
            {
                return this.Add(destFileName);
            }

            /// <summary>
            /// A new memo whose file is destFileName in the Recordings folder.
            /// </summary>
            public IRecordingMedia Add(string destFileName)
            {
                BaseIOSRecordingRecord record = new BaseIOSRecordingRecord();
                string name = UnixPath.GetFileName(destFileName);
                record.Path = this.owner.IsCloud ? name : MediaRoot + Folder + "/" + name;
                record.Title = UnixPath.GetFileNameWithoutExtension(name);
                record.AddedTime = DateTime.Now;
                Memo memo = new Memo(this.owner, record);
                this.Add(memo);
                return memo;
            }
        }
    }
}
