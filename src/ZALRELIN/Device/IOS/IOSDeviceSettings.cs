using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's settings reached here: its wallpaper. Brightness, date and time and the sounds
    /// are not reached over the device services used here.
    /// </summary>
    internal class IOSDeviceSettings : IDeviceSettings
    {
        private readonly IOSWallpaperSetting wallpaper;

        public IOSDeviceSettings(IOSDevice device)
        {
            this.wallpaper = new IOSWallpaperSetting(device);
        }

        public IWallpaperSetting WallpapaperSetting
        {
            get { return this.wallpaper; }
        }

        public IBrightnessSetting BrightnessSetting
        {
            get { return null; }
        }

        public IDatetimeSetting DatetimeSetting
        {
            get { return null; }
        }

        public ISoundSetting SoundSetting
        {
            get { return null; }
        }
    }

    /// <summary>
    /// The lock screen and home screen wallpaper, read and written through WallpaperDB over
    /// SpringBoard's files as a backup brings them (Library/SpringBoard/*.cpbitmap and
    /// Library/Preferences/com.apple.springboard.plist of the home domain), laid out in a library
    /// folder of the working folder. A wallpaper added is a picture file put into that folder;
    /// the save makes SpringBoard's pictures of it (CPBitmap) and restores the changed files to
    /// the device.
    /// </summary>
    internal class IOSWallpaperSetting : IOSWritableContentManager, IWallpaperSetting
    {
        private const string Domain = "HomeDomain";
        private static readonly string[] libraryFiles = new string[]
        {
            "SpringBoard/HomeBackground.cpbitmap", "SpringBoard/LockBackground.cpbitmap",
            "SpringBoard/OriginalHomeBackground.cpbitmap", "SpringBoard/OriginalLockBackground.cpbitmap",
            "SpringBoard/HomeBackgroundThumbnail.jpg", "SpringBoard/LockBackgroundThumbnail.jpg",
            "Preferences/com.apple.springboard.plist",
        };

        private readonly WallpaperList items;

        public IOSWallpaperSetting(IOSDevice device)
            : base(device)
        {
            this.items = new WallpaperList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.Wallpaper; }
        }

        public IWallpaperList Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// The library folder WallpaperDB reads: SpringBoard's files of the backup in their folders.
        /// </summary>
        private string LibraryFolder
        {
            get { return Path.Combine(Path.Combine(this.device.BackupSource.Folder, "Wallpaper"), "Library"); }
        }

        private WallpaperDB OpenDB()
        {
            string library = this.LibraryFolder;
            if (Directory.Exists(library))
            {
                Directory.Delete(library, true);
            }
            foreach (string file in libraryFiles)
            {
                string backedUp = this.GetDBFile(Domain, "Library/" + file);
                if (backedUp != null)
                {
                    string local = Path.Combine(library, file);
                    Directory.CreateDirectory(Path.GetDirectoryName(local));
                    File.Copy(backedUp, local, true);
                }
            }
            Directory.CreateDirectory(library);
            return new WallpaperDB(library, this.IOSVersion, this.device.DeviceInfo.ScreenSize, true);
        }

        protected override bool OnLoad(AsyncTask task)
        {
            List<Wallpaper> wallpapers = new List<Wallpaper>();
            foreach (BaseWallpaperRecord record in this.OpenDB().GetItems())
            {
                if (!string.IsNullOrEmpty(record.Path))
                {
                    wallpapers.Add(new Wallpaper(record));
                }
            }
            this.items.Reload(wallpapers);
            this.statItem.Set(wallpapers.Count, this.items.TotalSize);
            return true;
        }

        /// <summary>
        /// The changes go into SpringBoard's files, which go back to the working folder; every
        /// file the save made or changed is restored.
        /// </summary>
        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            WallpaperDB db = this.OpenDB();
            db.GetItems();
            Dictionary<string, string> before = new Dictionary<string, string>();
            foreach (string file in libraryFiles)
            {
                string local = Path.Combine(this.LibraryFolder, file);
                before[file] = File.Exists(local) ? HashHelper.ComputeFileMD5(local) : null;
            }
            // Removals first: WallpaperDB removes every wallpaper of the removed one's screen.
            Wallpaper[] changes = this.items.GetChanges();
            foreach (Wallpaper wallpaper in changes)
            {
                if (wallpaper.ItemState == DataItemState.Deleted)
                {
                    db.UpdateItem(wallpaper);
                }
            }
            foreach (Wallpaper wallpaper in changes)
            {
                if (wallpaper.ItemState != DataItemState.Deleted)
                {
                    db.UpdateItem(wallpaper);
                }
            }
            db.Commit();
            foreach (string file in libraryFiles)
            {
                string local = Path.Combine(this.LibraryFolder, file);
                if (File.Exists(local) && HashHelper.ComputeFileMD5(local) != before[file])
                {
                    File.Copy(local, this.device.BackupSource.GetNewFile(Domain, "Library/" + file), true);
                    files.Add(new KeyValuePair<string, string>(Domain, "Library/" + file));
                }
            }
            return true;
        }

        protected override void OnClear()
        {
            this.items.Clear();
        }

        protected override void OnAccepted()
        {
            this.items.AcceptChanges();
            this.statItem.Set(this.items.Count, this.items.TotalSize);
        }

        /// <summary>
        /// A wallpaper: a picture file of the computer (the picture SpringBoard shows, or the one
        /// to be set).
        /// </summary>
        internal class Wallpaper : DataItem<BaseWallpaperRecord>, IWallpaper
        {
            public Wallpaper(BaseWallpaperRecord record)
                : base(record)
            {
            }

            public WallpaperType Type { get { return this.Record.Type; } set { this.Record.Type = value; } }
            public WallpaperKind Kind { get { return this.Record.Kind; } }
            public string Title { get { return this.Record.Title; } set { this.Record.Title = value; } }
            public string Path { get { return this.Record.Path; } }
            public string FileName { get { return this.Record.FileName; } }
            public string Extension { get { return this.Record.Extension; } }
            public string MimeType { get { return this.Record.MimeType; } }
            public MediaType MediaType { get { return this.Record.MediaType; } }
            public StoreMedium StoreMedium { get { return this.Record.StoreMedium; } }
            public DateTime AddedTime { get { return this.Record.AddedTime; } }
            public DateTime ModifiedTime { get { return this.Record.ModifiedTime; } }
            public long Size { get { return this.Record.Size; } }

            public Stream Open(FileStreamAccess access, FileOptions options)
            {
                return access == FileStreamAccess.Read
                    ? new FileStream(this.Record.Path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, options)
                    : new FileStream(this.Record.Path, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, options);
            }

            public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
            {
                AsyncTask task = IFileProviderHelper.CopyToAsync(new FileProvider(this.Record.Path), storage, completed, userState);
                task.Start();
                return task;
            }

            /// <summary>
            /// Writes the picture into the wallpaper's file.
            /// </summary>
            public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this.Record.Path));
                AsyncTask task = IFileProviderHelper.CopyToAsync(source, new FileConsumer(this.Record.Path), delegate(object sender, SyncCompletedEventArgs e)
                {
                    if (e.IsSuccessCompleted)
                    {
                        FileInfo file = new FileInfo(this.Record.Path);
                        this.Record.Size = file.Length;
                        this.Record.ModifiedTime = file.LastWriteTime;
                    }
                    if (completed != null)
                    {
                        completed(this, e);
                    }
                }, userState);
                task.Start();
                return task;
            }
        }

        internal class WallpaperList : IOSItemList<Wallpaper, IWallpaper>, IWallpaperList
        {
            private readonly IOSWallpaperSetting owner;

            public WallpaperList(IOSWallpaperSetting owner)
                : base(owner)
            {
                this.owner = owner;
            }

            public long TotalSize
            {
                get
                {
                    long size = 0;
                    foreach (Wallpaper wallpaper in this)
                    {
                        size += wallpaper.Size;
                    }
                    return size;
                }
            }

            /// <summary>
            /// A wallpaper of the screen whose picture is put into fileName of the working folder.
            /// </summary>
            public IWallpaper Add(string fileName, WallpaperType wallpaperType)
            {
                BaseWallpaperRecord record = new BaseWallpaperRecord(Path.Combine(Path.Combine(Path.Combine(this.owner.device.BackupSource.Folder, "Wallpaper"), "Pictures"), fileName));
                record.Type = wallpaperType;
                record.Title = Path.GetFileNameWithoutExtension(fileName);
                record.StoreMedium = StoreMedium.Memory;
                record.AddedTime = DateTime.Now;
                Wallpaper wallpaper = new Wallpaper(record);
                this.Add(wallpaper);
                return wallpaper;
            }
        }
    }
}
