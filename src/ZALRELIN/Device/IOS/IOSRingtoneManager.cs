using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's ringtones: the files of iTunes_Control/Ringtones and their list,
    /// iTunes_Control/iTunes/Ringtones.plist (file name: name, GUID, PID, protection and length in
    /// milliseconds), which the device reads its tones from; both over AFC. A ringtone added is
    /// written there under a name of four letters (as iTunes names them) and entered into the
    /// list when saved.
    /// </summary>
    internal class IOSRingtoneManager : IOSMediaFileManager, IRingtoneManager
    {
        private const string ToneFolder = "/iTunes_Control/Ringtones";
        private const string ListPath = "/iTunes_Control/iTunes/Ringtones.plist";
        private static readonly string[] supportFileExtensions = new string[] { "m4r" };
        private static readonly Random random = new Random();
        private readonly ToneList ringtones;

        public IOSRingtoneManager(IOSDevice device)
            : base(device)
        {
            this.ringtones = new ToneList(this);
        }

        public IRingtoneList Ringtones
        {
            get { return this.ringtones; }
        }

        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        private NSDictionary ReadList()
        {
            if (!this.Service.FileExists(ListPath))
            {
                return new NSDictionary();
            }
            using (Stream stream = this.Service.Open(ListPath, Protocols.AFCFileMode.ReadOnly))
            {
                return NSDictionary.FromStream(stream);
            }
        }

        protected override bool OnLoad(AsyncTask task)
        {
            List<Ringtone> items = new List<Ringtone>();
            NSDictionary tones = this.ReadList().TryGetDict("Ringtones", new NSDictionary());
            foreach (KeyValuePair<string, object> tone in tones)
            {
                NSDictionary entry = tone.Value as NSDictionary;
                if (entry == null)
                {
                    continue;
                }
                ToneRecord record = new ToneRecord();
                record.file = tone.Key;
                record.name = entry.TryGetString("Name", Path.GetFileNameWithoutExtension(tone.Key));
                record.guid = entry.TryGetString("GUID");
                record.pid = entry.TryGetValue<long>("PID", 0);
                record.totalTime = entry.TryGetValue<long>("Total Time", 0);
                Protocols.AFCFileInfo file = this.Service.GetFileInfo(ToneFolder + "/" + tone.Key);
                if (file != null && file.Exists)
                {
                    record.size = file.Length;
                    record.modified = file.LastWriteTime;
                }
                items.Add(new Ringtone(this, record));
            }
            this.ringtones.Reload(items);
            this.statItem.Set(items.Count, this.ringtones.TotalSize);
            return true;
        }

        protected override void OnClear()
        {
            this.ringtones.Clear();
        }

        /// <summary>
        /// The removed ringtones' files are deleted; the list is written with the added ones.
        /// </summary>
        protected override bool OnSave(AsyncTask task)
        {
            Ringtone[] changes = this.ringtones.GetChanges();
            if (changes.Length == 0)
            {
                return true;
            }
            NSDictionary list = this.ReadList();
            NSDictionary tones = list.TryGetDict("Ringtones", null);
            if (tones == null)
            {
                tones = new NSDictionary();
                list["Ringtones"] = tones;
            }
            foreach (Ringtone tone in changes)
            {
                if (tone.ItemState == DataItemState.Deleted)
                {
                    tones.Remove(tone.Record.file);
                    this.Service.DeleteFile(tone.DevicePath);
                }
                else
                {
                    NSDictionary entry = new NSDictionary();
                    entry["Name"] = tone.Record.name;
                    entry["GUID"] = tone.Record.guid;
                    entry["PID"] = tone.Record.pid;
                    entry["Protected Content"] = false;
                    entry["Total Time"] = tone.Record.totalTime;
                    tones[tone.Record.file] = entry;
                }
            }
            using (Stream stream = this.Service.Open(ListPath, Protocols.AFCFileMode.WriteNew))
            {
                list.Save(stream, NSPropertyListFormat.Xml);
            }
            this.ringtones.AcceptChanges();
            this.statItem.Set(this.ringtones.Count, this.ringtones.TotalSize);
            return true;
        }

        internal class ToneRecord : DataRecord
        {
            public string file;
            public string name;
            public string guid;
            public long pid;
            public long totalTime;
            public long size;
            public DateTime modified;
            public RingtoneType type;
            public string album;
            public string artist;
            public string genre;
            public int year;
        }

        /// <summary>
        /// A ringtone. The list keeps its name and length; the other tags are the item's only.
        /// </summary>
        internal class Ringtone : IOSMediaItem<ToneRecord>, IRingtone
        {
            public Ringtone(IOSRingtoneManager owner, ToneRecord record)
                : base(owner.BaseDevice, record)
            {
            }

            public override string DevicePath
            {
                get { return ToneFolder + "/" + this.Record.file; }
            }

            /// <summary>
            /// The length is read from the file's tags as it is put.
            /// </summary>
            protected override void OnPut(long size)
            {
                this.Record.size = size;
                this.Record.modified = DateTime.Now;
                this.Record.totalTime = (long)(this.ReadDuration() * 1000);
            }

            public object Id { get { return this.Record.guid; } }
            public string Title { get { return this.Record.name; } set { this.Record.name = value; } }
            string ITitledObject.Title { get { return this.Record.name; } }
            public DateTime AddedTime { get { return this.Record.modified; } }
            public DateTime ModifiedTime { get { return this.Record.modified; } }
            public long Size { get { return this.Record.size; } }
            public string Path { get { return this.DevicePath; } }
            public string FileName { get { return this.Record.file; } }
            public string Extension { get { return UnixPath.GetExtensionWithoutDot(this.Record.file); } }
            public MediaType MediaType { get { return MediaType.Audio; } }
            public StoreMedium StoreMedium { get { return StoreMedium.Memory; } }
            public MediaCategoryType Category { get { return MediaCategoryType.Ringtone; } }
            public double Duration { get { return this.Record.totalTime / 1000.0; } }
            public RingtoneType Type { get { return this.Record.type; } set { this.Record.type = value; } }
            public string Album { get { return this.Record.album; } set { this.Record.album = value; } }
            public string Artist { get { return this.Record.artist; } set { this.Record.artist = value; } }
            public string Genre { get { return this.Record.genre; } set { this.Record.genre = value; } }
            public int Year { get { return this.Record.year; } set { this.Record.year = value; } }
        }

        internal class ToneList : IOSItemList<Ringtone, IRingtone>, IRingtoneList
        {
            private readonly IOSRingtoneManager owner;

            public ToneList(IOSRingtoneManager owner)
            {
                this.owner = owner;
            }

            public long TotalSize
            {
                get
                {
                    long size = 0;
                    foreach (Ringtone tone in this)
                    {
                        size += tone.Size;
                    }
                    return size;
                }
            }

            public IRingtone Add(string destFileName, MediaCategoryType category)
            {
                return this.Add(destFileName);
            }

            /// <summary>
            /// A new ringtone named after destFileName, its file named by four letters no ringtone
            /// of the list has.
            /// </summary>
            public IRingtone Add(string destFileName)
            {
                ToneRecord record = new ToneRecord();
                string extension = UnixPath.GetExtension(destFileName);
                lock (random)
                {
                    do
                    {
                        char[] letters = new char[4];
                        for (int i = 0; i < letters.Length; i++)
                        {
                            letters[i] = (char)('A' + random.Next(26));
                        }
                        record.file = new string(letters) + extension;
                    }
                    while (this.Find(record.file) != null);
                    record.pid = (long)(random.NextDouble() * long.MaxValue);
                }
                record.name = UnixPath.GetFileNameWithoutExtension(destFileName);
                record.guid = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
                record.modified = DateTime.Now;
                Ringtone tone = new Ringtone(this.owner, record);
                this.Add(tone);
                return tone;
            }

            private Ringtone Find(string file)
            {
                foreach (Ringtone tone in this)
                {
                    if (string.Equals(tone.Record.file, file, StringComparison.OrdinalIgnoreCase))
                    {
                        return tone;
                    }
                }
                return null;
            }
        }
    }
}
