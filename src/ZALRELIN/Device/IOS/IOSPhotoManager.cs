using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's photo library: the albums PhotoDB5 reads from the photo database
    /// (PhotoData/Photos.sqlite, brought over AFC by CameraDBLoadTask) with their photos and
    /// videos, whose files (in DCIM) are read and written over AFC. A photo added to the camera
    /// roll, or to a folder the device lacks (an iPhone keeps every photo it holds in its camera
    /// roll), is written into the camera folder and entered into the photo database as a camera
    /// asset; a photo removed leaves both. Save puts the database back on the device. Clearing
    /// empties the camera roll. Favorite folders (the albums that only show photos kept
    /// elsewhere) are not offered.
    /// </summary>
    internal class IOSPhotoManager : IOSMediaFileManager, IPhotoManager
    {
        private const string CameraDirectory = "DCIM/100APPLE";
        private const string DeviceDBPath = "/PhotoData/Photos.sqlite";
        private static readonly string[] supportFileExtensions = new string[] { "jpg", "jpeg", "png", "gif", "heic", "mov", "mp4", "m4v" };

        private readonly FolderList folders;
        private string dbPath;

        public IOSPhotoManager(IOSDevice device)
            : base(device)
        {
            this.folders = new FolderList(this);
        }

        public IPhotoFolderList Folders
        {
            get { return this.folders; }
        }

        public IFavoriteFolders FavoriteFolders
        {
            get { return null; }
        }

        public int PhotoCount
        {
            get
            {
                int count = 0;
                foreach (Folder folder in this.folders)
                {
                    count += folder.PhotoItems.Count;
                }
                return count;
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Photos | MediaCapacitability.Videos | MediaCapacitability.Add | MediaCapacitability.Delete; }
        }

        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        public IEncodeParams EncodeParams
        {
            get { return EPEncodeParams.Build(this.device.DeviceInfo.ScreenSize, MediaType.Image, MobilePlatformID.iOS); }
        }

        #region load and save

        /// <summary>
        /// The local copy of the photo database is also made by the backup's file list build, which
        /// holds the same lock while it reads it.
        /// </summary>
        protected override bool OnLoad(AsyncTask task)
        {
            lock (this.BaseDevice.GetResLock(AMDeviceResKey.Photo))
            {
                return this.LoadLibrary(task);
            }
        }

        private bool LoadLibrary(AsyncTask task)
        {
            CameraDBLoadTask dbTask = new CameraDBLoadTask(this.BaseDevice, true, null, null);
            if (!task.ExecuteTask(dbTask, 0.5))
            {
                task.ErrorText = dbTask.ErrorText;
                return false;
            }
            this.dbPath = dbTask.DBPath;
            List<Folder> items = new List<Folder>();
            long size = 0;
            using (PhotoDB5 db = new PhotoDB5(this.dbPath, this.device.ProductVersion))
            {
                foreach (IOSPhotoFolderRecord record in db.GetAlbums())
                {
                    Folder folder = new Folder(this, record);
                    List<Photo> photos = new List<Photo>();
                    foreach (IOSPhotoRecord photo in db.GetPhotos(folder))
                    {
                        photos.Add(new Photo(this, photo));
                        size += photo.filesize;
                    }
                    folder.PhotoItems.Reload(photos);
                    items.Add(folder);
                }
            }
            this.folders.Reload(items);
            this.statItem.Set(this.PhotoCount, size);
            return true;
        }

        /// <summary>
        /// The library is saved as a whole; itemCompleted hears of each photo added or removed.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            List<IDataItem> changes = new List<IDataItem>();
            foreach (Folder folder in this.folders)
            {
                changes.AddRange(folder.PhotoItems.GetChanges());
            }
            return this.Save(IOSContentManager.ReportItems(this, changes, allCompleted, itemCompleted, userState), userState);
        }

        protected override void OnClear()
        {
            foreach (Folder folder in this.folders)
            {
                if (folder.Category == MediaFolderCategory.CameraRoll)
                {
                    folder.PhotoItems.Clear();
                }
            }
        }

        /// <summary>
        /// Enters the photos added into the photo database and takes the removed ones out of it
        /// (their files too), then puts the database back on the device (its write-ahead log,
        /// now in the database, is removed there).
        /// </summary>
        protected override bool OnSave(AsyncTask task)
        {
            List<Photo> added = new List<Photo>();
            List<Photo> removed = new List<Photo>();
            foreach (Folder folder in this.folders)
            {
                foreach (Photo photo in folder.PhotoItems.GetChanges())
                {
                    if (photo.ItemState == DataItemState.New)
                    {
                        added.Add(photo);
                    }
                    else if (photo.ItemState == DataItemState.Deleted)
                    {
                        removed.Add(photo);
                    }
                }
            }
            if (added.Count == 0 && removed.Count == 0)
            {
                return true;
            }
            AFCFileService service = this.Service;
            using (SqliteHelper db = new SqliteHelper(this.dbPath))
            {
                foreach (Photo photo in removed)
                {
                    DeleteAsset(db, photo.Record.id);
                    service.DeleteFile("/" + photo.Record.path);
                }
                foreach (Photo photo in added)
                {
                    photo.Record.id = InsertAsset(db, photo.Record);
                }
            }
            if (!this.UploadDB(task, this.dbPath, DeviceDBPath))
            {
                return false;
            }
            foreach (Folder folder in this.folders)
            {
                folder.PhotoItems.AcceptChanges();
            }
            this.statItem.Set(this.PhotoCount, this.statItem.Size);
            return true;
        }

        private static int NextKey(SqliteHelper db, string entity)
        {
            int key = db.ExecuteIntScalar("SELECT Z_MAX FROM Z_PRIMARYKEY WHERE Z_NAME = @name", new SQLiteParameter("@name", entity)) + 1;
            db.ExecuteNonQuery("UPDATE Z_PRIMARYKEY SET Z_MAX = @max WHERE Z_NAME = @name", new SQLiteParameter("@max", key), new SQLiteParameter("@name", entity));
            return key;
        }

        private static int Entity(SqliteHelper db, string entity)
        {
            return db.ExecuteIntScalar("SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME = @name", new SQLiteParameter("@name", entity));
        }

        /// <summary>
        /// A camera asset (saved asset type 3) with its additional attributes; the dates count
        /// seconds from 2001.
        /// </summary>
        private static int InsertAsset(SqliteHelper db, IOSPhotoRecord record)
        {
            int asset = NextKey(db, "GenericAsset");
            int attributes = NextKey(db, "AdditionalAssetAttributes");
            bool video = record.mediaType == MediaType.Video;
            db.ExecuteNonQuery("INSERT INTO ZGENERICASSET (Z_PK, Z_ENT, Z_OPT, ZADDITIONALATTRIBUTES, ZCOMPLETE, ZFAVORITE, ZHASADJUSTMENTS, ZHEIGHT, ZHIDDEN, ZKIND, ZKINDSUBTYPE, ZSAVEDASSETTYPE, ZTHUMBNAILINDEX, ZTRASHEDSTATE, ZWIDTH, ZADDEDDATE, ZDATECREATED, ZDURATION, ZMODIFICATIONDATE, ZSORTTOKEN, ZDIRECTORY, ZFILENAME, ZUNIFORMTYPEIDENTIFIER, ZUUID) " +
                "VALUES (@pk, @ent, 1, @attributes, 1, 0, 0, @height, 0, @kind, 0, 3, 0, 0, @width, @added, @created, @duration, @modified, @added, @directory, @name, @uti, @uuid)",
                new SQLiteParameter("@pk", asset), new SQLiteParameter("@ent", Entity(db, "Asset")), new SQLiteParameter("@attributes", attributes),
                new SQLiteParameter("@height", record.resolution.Height), new SQLiteParameter("@kind", video ? 1 : 0), new SQLiteParameter("@width", record.resolution.Width),
                new SQLiteParameter("@added", record.addeddbTime), new SQLiteParameter("@created", record.datecreated), new SQLiteParameter("@duration", record.duration),
                new SQLiteParameter("@modified", record.datemodified), new SQLiteParameter("@directory", UnixPath.GetDirectoryName(record.path)),
                new SQLiteParameter("@name", record.filename), new SQLiteParameter("@uti", MimeTypes.UTIByExtension(record.extension)), new SQLiteParameter("@uuid", record.uid));
            db.ExecuteNonQuery("INSERT INTO ZADDITIONALASSETATTRIBUTES (Z_PK, Z_ENT, Z_OPT, ZASSET, ZORIGINALFILESIZE, ZORIGINALHEIGHT, ZORIGINALWIDTH, ZORIGINALFILENAME) VALUES (@pk, @ent, 1, @asset, @size, @height, @width, @name)",
                new SQLiteParameter("@pk", attributes), new SQLiteParameter("@ent", Entity(db, "AdditionalAssetAttributes")), new SQLiteParameter("@asset", asset),
                new SQLiteParameter("@size", record.filesize), new SQLiteParameter("@height", record.resolution.Height), new SQLiteParameter("@width", record.resolution.Width),
                new SQLiteParameter("@name", record.originalfilename ?? record.filename));
            return asset;
        }

        private static void DeleteAsset(SqliteHelper db, int asset)
        {
            db.ExecuteNonQuery("DELETE FROM ZADDITIONALASSETATTRIBUTES WHERE ZASSET = @asset", new SQLiteParameter("@asset", asset));
            db.ExecuteNonQuery("DELETE FROM ZGENERICASSET WHERE Z_PK = @asset", new SQLiteParameter("@asset", asset));
        }

        #endregion

        /// <summary>
        /// An album of the library.
        /// </summary>
        internal class Folder : DataItem<IOSPhotoFolderRecord>, IBaseIOSPhotoFolder
        {
            private readonly IOSPhotoManager owner;
            private readonly PhotoList items;

            public Folder(IOSPhotoManager owner, IOSPhotoFolderRecord record)
                : base(record)
            {
                this.owner = owner;
                this.items = new PhotoList(this);
            }

            internal PhotoList PhotoItems
            {
                get { return this.items; }
            }

            internal IOSPhotoManager Owner
            {
                get { return this.owner; }
            }

            /// <summary>
            /// Where the folder's new photos are written: beside its photos, else the camera's
            /// first folder.
            /// </summary>
            internal string Directory
            {
                get
                {
                    foreach (Photo photo in this.items)
                    {
                        if (photo.Record.path.StartsWith("DCIM/", StringComparison.OrdinalIgnoreCase))
                        {
                            return UnixPath.GetDirectoryName(photo.Record.path);
                        }
                    }
                    return CameraDirectory;
                }
            }

            public int IntId { get { return this.Record.id; } }
            object IObjectIdKeyDataItem.Id { get { return this.Record.id; } }
            public string Title { get { return this.Record.title; } set { this.Record.title = value; } }
            public string Path { get { return this.Record.title; } }
            public MediaFolderCategory Category { get { return this.Record.category; } }
            public MediaFolderKind Kind { get { return this.Record.kind; } }
            public IPhotoList Items { get { return this.items; } }

            /// <summary>
            /// The folder is saved with the whole library; completed hears of the folder.
            /// </summary>
            public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
            {
                return this.owner.Save(delegate(object sender, SyncCompletedEventArgs e)
                {
                    if (completed != null)
                    {
                        completed(this, new SyncItemCompletedEventArgs(userState, this, e.IsSuccessCompleted ? SyncResult.Success : SyncResult.Failed,
                            e.Task.ErrorCode, e.Task.ErrorText, SyncItemAction.Modify));
                    }
                }, userState);
            }

            /// <summary>
            /// The picture of the folder's key photo.
            /// </summary>
            public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
            {
                foreach (Photo photo in this.items)
                {
                    if (photo.Record.uid == this.Record.keyPhotoId)
                    {
                        return photo.GetThumbnail(storage, resolution, completed, userState);
                    }
                }
                return new DummyAsyncTask(false, "The folder has no key photo.", completed, userState);
            }

            public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
            {
                return new DummyAsyncTask(false, "The device makes the pictures of its albums itself.", completed, userState);
            }
        }

        internal class FolderList : IOSItemList<Folder, IPhotoFolder>, IPhotoFolderList
        {
            private readonly IOSPhotoManager owner;

            public FolderList(IOSPhotoManager owner)
            {
                this.owner = owner;
            }

            public IPhotoFolder CameraFolder
            {
                get
                {
                    foreach (Folder folder in this)
                    {
                        if (folder.Category == MediaFolderCategory.CameraRoll)
                        {
                            return folder;
                        }
                    }
                    return null;
                }
            }

            public IPhotoFolder Find(string path)
            {
                foreach (Folder folder in this)
                {
                    if (string.Equals(folder.Path, path, StringComparison.OrdinalIgnoreCase))
                    {
                        return folder;
                    }
                }
                return null;
            }

            /// <summary>
            /// A folder for photos of a folder the device lacks; its photos go into the camera
            /// roll when saved.
            /// </summary>
            public IPhotoFolder Add(string path, MediaFolderCategory category)
            {
                IOSPhotoFolderRecord record = new IOSPhotoFolderRecord(0, GuidHelper.ToUUIDString(Guid.NewGuid()), path, category, AlbumType.Real);
                Folder folder = new Folder(this.owner, record);
                this.Add(folder);
                return folder;
            }
        }

        /// <summary>
        /// A photo or video of the library.
        /// </summary>
        internal class Photo : IOSMediaItem<IOSPhotoRecord>, IPhoto
        {
            public Photo(IOSPhotoManager owner, IOSPhotoRecord record)
                : base(owner.BaseDevice, record)
            {
            }

            public override string DevicePath
            {
                get { return "/" + this.Record.path; }
            }

            /// <summary>
            /// A photo added for another iPhone's takes its place on the map; its name, file and
            /// dates stay those it was added with (the whole record would put it on the other's file).
            /// </summary>
            public override void Assign(object source)
            {
                Photo photo = source as Photo;
                if (photo != null)
                {
                    this.Record.latitude = photo.Record.latitude;
                    this.Record.longitude = photo.Record.longitude;
                }
            }

            /// <summary>
            /// A picture's size is read from the file as it is put (other files have none).
            /// </summary>
            protected override void OnPut(long size)
            {
                this.Record.filesize = size;
                if (this.Record.mediaType != MediaType.Video)
                {
                    try
                    {
                        using (MemoryStream data = this.ReadContent())
                        using (Image picture = Image.FromStream(data))
                        {
                            this.Record.resolution = picture.Size;
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("Read the size of " + this.Record.path + ": ", ex);
                    }
                }
            }

            public object Id { get { return this.Record.uid; } }
            public string Title { get { return this.Record.title; } set { this.Record.title = value; } }
            string ITitledObject.Title { get { return this.Record.title; } }
            public DateTime AddedTime { get { return DateTimeUtils.DateTimeFrom2001(this.Record.addeddbTime != 0 ? this.Record.addeddbTime : this.Record.datecreated); } }
            public DateTime ModifiedTime { get { return DateTimeUtils.DateTimeFrom2001(this.Record.datemodified); } }
            public long Size { get { return this.Record.filesize; } }
            public string Path { get { return this.Record.path; } }
            public string FileName { get { return this.Record.filename; } }
            public string Extension { get { return this.Record.extension; } }
            public MediaType MediaType { get { return this.Record.mediaType; } }
            public StoreMedium StoreMedium { get { return this.Record.storeMedium; } }
            public MediaCategoryType Category { get { return this.Record.mediaType == MediaType.Video ? MediaCategoryType.VideoCamera : MediaCategoryType.Camera; } }
            public Size Resolution { get { return this.Record.resolution; } }
            /// <summary>
            /// The photo database keeps no orientation.
            /// </summary>
            public PhotoOrientation Orientation { get { return PhotoOrientation.None; } }
            public double Latitude { get { return this.Record.latitude; } }
            public double Longitude { get { return this.Record.longitude; } }
        }

        internal class PhotoList : IOSItemList<Photo, IPhoto>, IPhotoList
        {
            private readonly Folder folder;

            public PhotoList(Folder folder)
            {
                this.folder = folder;
            }

            public IPhoto Add(string destFileName)
            {
                return this.Add(destFileName, MediaTypeHelper.MediaTypeByExtension(UnixPath.GetExtensionWithoutDot(destFileName)), DateTime.Now, DateTime.Now);
            }

            /// <summary>
            /// A new camera photo at destFileName in the folder's camera directory (its file
            /// written by Put, its asset by the library's save).
            /// </summary>
            public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
            {
                IOSPhotoRecord record = new IOSPhotoRecord();
                record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
                record.filename = UnixPath.GetFileName(destFileName);
                record.originalfilename = record.filename;
                record.title = UnixPath.GetFileNameWithoutExtension(destFileName);
                record.extension = UnixPath.GetExtensionWithoutDot(destFileName);
                record.path = UnixPath.Combine(this.folder.Directory, record.filename);
                record.mimetype = MimeTypes.MimeTypeByExtension(record.extension);
                record.mediaType = (mediaType & MediaType.Video) == MediaType.Video ? MediaType.Video : MediaType.Photo;
                record.storeMedium = StoreMedium.Disk;
                record.datecreated = DateTimeUtils.ToEpoch2001(createTime);
                record.datemodified = DateTimeUtils.ToEpoch2001(modifiedTime);
                record.addeddbTime = DateTimeUtils.ToEpoch2001(DateTime.Now);
                record.latitude = double.PositiveInfinity;
                record.longitude = double.PositiveInfinity;
                Photo photo = new Photo(this.folder.Owner, record);
                this.Add(photo);
                return photo;
            }

            public IPhoto Find(object id)
            {
                foreach (Photo photo in this)
                {
                    if (object.Equals(photo.Id, id))
                    {
                        return photo;
                    }
                }
                return null;
            }
        }
    }
}
