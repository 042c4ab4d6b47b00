using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's voicemails: the rows of its voicemail.db (read and written through
    /// VoicemailDB) with their audio, Library/Voicemail/&lt;ROWID&gt;.amr, taken from the backup.
    /// A voicemail added is written with its audio into the backup folder and both are restored
    /// to the device on Save.
    /// </summary>
    internal class IOSVoicemailManager : IOSWritableContentManager, IVoicemailManager
    {
        private const string VoicemailFolder = "Library/Voicemail";
        private const string VoicemailDBPath = "Library/Voicemail/voicemail.db";
        private readonly VoicemailList voicemails;

        public IOSVoicemailManager(IOSDevice device)
            : base(device)
        {
            this.voicemails = new VoicemailList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.Voicemail; }
        }

        public string[] SupportFileExtensions
        {
            get { return new string[] { "amr" }; }
        }

        public IVoicemailList Voicemails
        {
            get { return this.voicemails; }
        }

        private static string AudioPath(int rowId)
        {
            return UnixPath.Combine(VoicemailFolder, rowId.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".amr");
        }

        protected override bool OnLoad(AsyncTask task)
        {
            List<Voicemail> items = new List<Voicemail>();
            long size = 0;
            string dbPath = this.GetDBFile("HomeDomain", VoicemailDBPath);
            if (dbPath != null)
            {
                using (VoicemailDB db = new VoicemailDB(dbPath))
                {
                    foreach (IOSVoicemailRecord record in db.GetItems())
                    {
                        record.fileName = this.GetDBFile("HomeDomain", AudioPath(record.ROWID));
                        Voicemail item = new Voicemail(record);
                        size += item.Size;
                        items.Add(item);
                    }
                }
            }
            this.voicemails.Reload(items);
            this.statItem.Set(items.Count, size);
            return true;
        }

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            Voicemail[] changes = DeletedFirst(this.voicemails.GetChanges());
            if (changes.Length == 0)
            {
                return true;
            }
            string dbPath = this.GetDBFile("HomeDomain", VoicemailDBPath);
            if (dbPath == null)
            {
                task.ErrorText = "The device has no voicemail database.";
                return false;
            }
            using (VoicemailDB db = new VoicemailDB(dbPath))
            {
                foreach (Voicemail item in changes)
                {
                    if (item.ItemState == DataItemState.New && !File.Exists(item.Record.fileName))
                    {
                        task.ErrorText = "The voicemail's audio was not given.";
                        return false;
                    }
                    db.UpdateItem(item);
                    if (item.ItemState == DataItemState.New)
                    {
                        string audio = AudioPath(item.Record.ROWID);
                        string local = this.GetNewFile("HomeDomain", audio);
                        File.Copy(item.Record.fileName, local, true);
                        File.Delete(item.Record.fileName);
                        item.Record.fileName = local;
                        files.Add(new KeyValuePair<string, string>("HomeDomain", audio));
                    }
                }
                db.Commit();
            }
            files.Add(new KeyValuePair<string, string>("HomeDomain", VoicemailDBPath));
            return true;
        }

        protected override void OnClear()
        {
            this.voicemails.Clear();
        }

        protected override void OnAccepted()
        {
            this.voicemails.AcceptChanges();
            long size = 0;
            foreach (Voicemail item in this.voicemails)
            {
                size += item.Size;
            }
            this.statItem.Set(this.voicemails.Count, size);
        }

        internal class Voicemail : DataItem<IOSVoicemailRecord>, IVoicemail
        {
            public Voicemail()
            {
            }

            public Voicemail(IOSVoicemailRecord record)
                : base(record)
            {
            }

            public object Id { get { return this.Record.ROWID; } }
            public string Name { get { return this.Record.name; } set { this.Record.name = value; } }
            public string Number { get { return this.Record.sender; } set { this.Record.sender = value; } }

            public VoicemailState State
            {
                get { return (this.Record.flags & VoicemailDB.FlagRead) != 0 ? VoicemailState.Read : VoicemailState.Unread; }
                set { this.Record.flags = value == VoicemailState.Read ? this.Record.flags | VoicemailDB.FlagRead : this.Record.flags & ~VoicemailDB.FlagRead; }
            }

            public string Title
            {
                get { return this.Record.title ?? this.Record.name ?? this.Record.sender; }
                set { this.Record.title = value; }
            }

            public double Duration { get { return this.Record.duration; } }
            public DateTime AddedTime { get { return DateTimeUtils.DateTimeFrom1970(this.Record.date); } }
            public DateTime ModifiedTime { get { return this.AddedTime; } }

            /// <summary>
            /// A caller's message has no album, artist, genre or year.
            /// </summary>
            public string Album { get { return null; } set { } }
            public string Artist { get { return this.Record.sender; } set { } }
            public string Genre { get { return null; } set { } }
            public int Year { get { return 0; } set { } }

            public MediaCategoryType Category { get { return MediaCategoryType.VoiceMail; } }
            public string Path { get { return AudioPath(this.Record.ROWID); } }
            public string FileName { get { return this.Record.ROWID.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".amr"; } }
            public string Extension { get { return "amr"; } }
            public MediaType MediaType { get { return MediaType.Audio; } }
            public StoreMedium StoreMedium { get { return StoreMedium.Memory; } }

            public long Size
            {
                get { return File.Exists(this.Record.fileName) ? new FileInfo(this.Record.fileName).Length : 0; }
            }

            public Stream Open(FileStreamAccess access, FileOptions options)
            {
                if (access != FileStreamAccess.Read)
                {
                    return File.Create(this.Record.fileName);
                }
                if (!File.Exists(this.Record.fileName))
                {
                    throw new MobileFileNotFoundException(this.FileName);
                }
                return new FileStream(this.Record.fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, options);
            }

            public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
            {
                if (!File.Exists(this.Record.fileName))
                {
                    return new DummyAsyncTask(false, "The voicemail's audio is not in the backup.", completed, userState);
                }
                AsyncTask task = IFileProviderHelper.CopyToAsync(new FileProvider(this.Record.fileName), storage, completed, userState);
                task.Start();
                return task;
            }

            /// <summary>
            /// Takes the audio of a new voicemail; it goes to the device when the list is saved.
            /// </summary>
            public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
            {
                if (string.IsNullOrEmpty(this.Record.fileName))
                {
                    this.Record.fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ZALRELIN-iOS-voicemail-" + Guid.NewGuid().ToString("N") + ".amr");
                }
                AsyncTask task = IFileProviderHelper.CopyToAsync(source, new FileConsumer(this.Record.fileName), completed, userState);
                task.Start();
                return task;
            }

            /// <summary>
            /// A voicemail has no picture.
            /// </summary>
            public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
            {
                return new DummyAsyncTask(false, "A voicemail has no picture.", completed, userState);
            }

            public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
            {
                return new DummyAsyncTask(false, "A voicemail has no picture.", completed, userState);
            }

            public override string ToString()
            {
                return this.Title;
            }
        }

        internal class VoicemailList : IOSItemList<Voicemail, IVoicemail>, IVoicemailList
        {
            public VoicemailList(IOSVoicemailManager owner)
                : base(owner)
            {
            }

            /// <summary>
            /// A new voicemail; its audio is given by its Put.
            /// </summary>
            public IVoicemail Add(string fileName, string number, DateTime time, double duration, VoicemailState state)
            {
                Voicemail item = new Voicemail();
                item.Record.sender = number;
                item.Record.callback_num = number;
                item.Record.date = (long)time.ToEpoch1970();
                item.Record.duration = duration;
                item.State = state;
                this.Add(item);
                return item;
            }

            IVoicemail IVoicemailList.Find(object id)
            {
                return this.Find(id);
            }
        }
    }
}
