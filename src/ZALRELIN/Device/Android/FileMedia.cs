/*
 * File-backed media items whose metadata lives on a serialized record: local path, title, file
 * name, extension, MIME type, size and timestamps. The path constructor derives those fields from
 * one full name, and Assign fills gaps from another IFileMedia. Put copies size and timestamps
 * from the provider and hands the transfer to DoPut; OnPut then refreshes Size from the
 * FileManager. Timestamps are stored in UTC on the record and converted to local time by the
 * AddedTime and ModifiedTime properties.
 */
using System;
using System.IO;

using ZALRELIN.Device.Transfer;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    internal abstract class FileMedia<T> : ThumbnailMedia<T>
        where T : Android.Serialization.FileMediaRecord, new()
    {
        public FileMedia()
            : base()
        {
            // New file media default to local storage and to renamable, movable, explorable,
            // read-only-property attributes.
            Record.Attributes = MediaAttributes.Renamable | MediaAttributes.Moveable | MediaAttributes.Explorable | MediaAttributes.ReadOnlyProperty;
            Record.StoreMedium = StoreMedium.LocalStorage;
        }

        public FileMedia(T record)
            : base(record)
        {
        }

        public FileMedia(string fullName): this()
        {
            // Invalid path characters become spaces first; if the result is empty, the name fields
            // stay unset but the timestamps below are still filled.
            fullName = UnixPath.ReplacePathInvalidChars(fullName, ' ');
            if (!string.IsNullOrEmpty(fullName))
            {
                Record.Title = UnixPath.GetFileNameWithoutExtension(fullName);
                Record.FileName = UnixPath.GetFileName(fullName);
                string extension = Record.Extension = UnixPath.GetExtensionWithoutDot(fullName);
                Record.Path = fullName;

                Record.MediaType = MediaTypeHelper.MediaTypeByExtension(extension);
                Record.MimeType = MimeTypes.MimeTypeByExtension(extension);
            }
            // Both timestamps start at the current time converted to UTC, so an item built here
            // never keeps a default date.
            Record.ModifiedTime = Record.AddedTime = Base.Utility.DateTimeUtility.LocalToUtc(DateTime.Now);
        }

        /// <summary>
        /// Size and media type are always overwritten from the source, while title, file name and
        /// extension are copied only when this item's value is empty, so names already set here
        /// win.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);

            IFileMedia file = source as IFileMedia;
            if (file != null)
            {
                Record.Size = file.Size;
                Record.MediaType = file.MediaType;
                if (string.IsNullOrEmpty(this.Title))
                {
                    Record.Title = file.Title;
                }
                if (string.IsNullOrEmpty(this.FileName))
                {
                    Record.FileName = file.FileName;
                }
                if (string.IsNullOrEmpty(this.Extension))
                {
                    Record.Extension = file.Extension;
                }

                // DateTime.MinValue marks an unknown source time and keeps the current record
                // value; known times are converted from local to UTC before storing.
                if (file.AddedTime != DateTime.MinValue)
                {
                    Record.AddedTime = Base.Utility.DateTimeUtility.LocalToUtc(file.AddedTime);
                }
                if (file.ModifiedTime != DateTime.MinValue)
                {
                    Record.ModifiedTime =Base.Utility.DateTimeUtility.LocalToUtc( file.ModifiedTime);
                }
            }
        }

        protected override bool OnSaveWork(AsyncTask task, object userState)
        {
            // When the item has pending changes, the file at the current Path is deleted before
            // the base work runs; an empty path skips the delete.
            if (base.ItemState == DataItemState.Changed)
            {
                string oldFullName = Path;
                if (!string.IsNullOrEmpty(oldFullName))
                {
                    this.FileManager.Delete(this.Path);
                }
            }
            return base.OnSaveWork(task, userState);
        }

        public System.IO.Stream Open(FileStreamAccess mode, System.IO.FileOptions options)
        {
            return this.FileManager.Open(this.LocalPath, mode, options);
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return this.FileManager.GetFile(this.LocalPath, storage, completed, userState);
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            // Metadata is set before the transfer starts, so Size holds the provider's length
            // until OnPut replaces it with the size the FileManager reports.
            Size = source.Length;
            IFileInfo fileInfo = source as IFileInfo;
            if (fileInfo != null)
            {
                DateTime time = fileInfo.CreationTime;
                if (time != default(DateTime)) {
                    this.AddedTime=  time;
                }

                time = fileInfo.LastWriteTime;
                if (time != default(DateTime)) {
                    this.ModifiedTime= time;
                }
            }

            // Setting Extension can also rename FileName and Path, so DoPut writes to LocalPath as
            // it stands after any extension change.
            Extension = IFileProviderHelper.GetFileExtension(source);
            // OnPut is combined ahead of the caller's handler, so Size is refreshed before
            // completed is invoked.
            return DoPut(source, new SyncCompletedHandler(this.OnPut) + completed, userState);
        }

        protected virtual IAsyncTask DoPut(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return this.FileManager.PutFile(this.LocalPath, source, completed, userState);
        }

        protected virtual void OnPut(object sender, SyncCompletedEventArgs e)
        {
            // Runs on completion whatever the result, reading the size back from the FileManager
            // at LocalPath.
            Size = this.FileManager.FileSize(LocalPath);
        }

        public MediaType MediaType
        {
            get { return Record.MediaType; }
            set { Record.MediaType = value; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public string FileName
        {
            get { return Record.FileName; }
            set { Record.FileName = value;  }
        }

        public string LocalPath
        {
            get
            {
                return Record.Path;
            }
        }

        public string Path
        {
            get { return Record.Path; }
        }

        public string Extension
        {
            get { return Record.Extension; }
            set {
                // Empty values and the current extension are ignored; otherwise file name, path
                // and MIME type change together, e.g. setting "mp3" runs UnixPath.ChangeExtension
                // on both names and looks up the MIME type for "mp3".
                if (!string.IsNullOrEmpty(value) && value != Record.Extension)
                {
                    Record.Extension = value;
                    Record.FileName = UnixPath.ChangeExtension(Record.FileName, value);
                    Record.Path = UnixPath.ChangeExtension(Record.Path, value);
                    Record.MimeType = MimeTypes.MimeTypeByExtension(value);
                } 
            }
        }

        public string MimeType
        {
            get { return Record.MimeType; }
            set { Record.MimeType = value; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.StoreMedium; }
            set { Record.StoreMedium = value; }
        }

        public MediaAttributes Attributes
        {
            get { return Record.Attributes;  }
        }

        public DateTime AddedTime
        {
            get
            {
                return Base.Utility.DateTimeUtility.UtcToLocal(Record.AddedTime);
            }
            set
            {
                Record.AddedTime = Base.Utility.DateTimeUtility.LocalToUtc(value);
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return Base.Utility.DateTimeUtility.UtcToLocal(Record.ModifiedTime) ;
            }
            set
            {
                Record.ModifiedTime =  Base.Utility.DateTimeUtility.LocalToUtc(value);
            }
        }

        public long Size
        {
            get { return Record.Size; }
            set { Record.Size = value; }
        }
    }
}
