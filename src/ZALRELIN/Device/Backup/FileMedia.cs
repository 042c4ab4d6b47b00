/*
 * Wraps a file-backed media record: the properties read and write fields of Record, while
 * transfers go through FileManager using LocalPath, which is the stored path with its leading
 * slashes removed. Times are stored in Record through DateTimeUtility.LocalToUtc and converted
 * back with UtcToLocal on every read, so callers see and set local values. An item gets its fields
 * from a full path in the constructor, from another media object through Assign, or from an
 * existing record. Put copies size and times from the source before the transfer, then re-reads
 * the size from storage once the transfer ends.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
    abstract class FileMedia<T> : ThumbnailMedia<T>
        where T : FileMediaRecord, new()
    {
        public FileMedia()
        {
            // New items start as modifiable, artwork-capable and available, and as Mobile (not
            // the phone's memory) until a caller sets StoreMedium.
            Record.Attributes = MediaAttributes.Modifiable | MediaAttributes.SupportArtwork | MediaAttributes.Available;
            Record.StoreMedium = StoreMedium.Mobile;

        }

        public FileMedia(T record)
            : base(record)
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the default attributes and StoreMedium
        /// are set before the path is examined. The added and modified times are stamped even when
        /// the cleaned name is empty, and both get the same instant.
        /// </summary>
        public FileMedia(string fullName)
            : this()
        {
            // Characters invalid in a path are replaced by a space before the name is split, so
            // Title, FileName, Extension and Path all come from the same cleaned string.
            fullName = UnixPath.ReplacePathInvalidChars(fullName, ' ');
            if (!string.IsNullOrEmpty(fullName))
            {
                Record.Title = UnixPath.GetFileNameWithoutExtension(fullName);
                Record.FileName = UnixPath.GetFileName(fullName);
                string ext = Record.Extension = UnixPath.GetExtensionWithoutDot(fullName);
                Record.Path = fullName;
                Record.MediaType = MediaTypeHelper.MediaTypeByExtension(ext);
                Record.MimeType = MimeTypes.MimeTypeByExtension(ext);

            }
            Record.ModifiedTime = Record.AddedTime =
                DateTimeUtility.LocalToUtc(DateTime.Now);
        }


        #region IMobileAssignable members
        /// <summary>
        /// Runs after base.Assign has copied the base-level fields. Size and media type are always
        /// overwritten, but Title, FileName and Extension are filled only where this item has none,
        /// so a name set by the constructor survives. Times equal to DateTime.MinValue count as
        /// unset and are skipped, and Path, MimeType and StoreMedium are not copied.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            // IBaseMedia
            // 所有基本属性 -> IFileMedia
            IFileMedia media = source as IFileMedia;
            if (media != null)
            {
                Record.Size = media.Size;
                Record.MediaType = media.MediaType;

                if (string.IsNullOrEmpty(Title))
                {
                    Record.Title = media.Title;
                }

                if (string.IsNullOrEmpty(FileName))
                {
                    Record.FileName = media.FileName;
                }

                if (string.IsNullOrEmpty(Extension))
                {
                    Record.Extension = media.Extension;
                }

                // The source's times come through its public getters, so they are converted with
                // LocalToUtc to match how Record stores them.
                if (media.AddedTime != DateTime.MinValue)
                {
                    Record.AddedTime = DateTimeUtility.LocalToUtc(media.AddedTime);
                }

                if (media.ModifiedTime != DateTime.MinValue)
                {
                    Record.ModifiedTime = DateTimeUtility.LocalToUtc(media.ModifiedTime);
                }

            }

        }

        #endregion

        #region IMedia 成员

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed,
            object userState)
        {
            return FileManager.GetFile(LocalPath,
                storage, completed, userState);
        }


        /// <summary>
        /// Record.Size is taken from source.Length before the transfer starts. A source that is
        /// also an IFileInfo passes on its creation and last write times unless they are
        /// default(DateTime), and the setters convert them before storing.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed,
            object userState)
        {
            Record.Size = source.Length;
            IFileInfo file = source as IFileInfo;
            if (file != null)
            {
                DateTime time = file.CreationTime;
                if (time != default(DateTime))
                {
                    AddedTime = time;
                }
                time = file.LastWriteTime;
                if (time != default(DateTime))
                {
                    ModifiedTime = time;
                }
            }

            // OnPut + completed builds a multicast delegate, so OnPut runs before the caller's
            // handler and the caller sees the size measured in storage.
            return FileManager.PutFile(LocalPath, source,
                OnPut + completed, userState);
        }

        /// <summary>
        /// Runs whatever the transfer's result and replaces the size taken from source.Length with
        /// FileManager.FileSize of the written file; an override that does not call this keeps the
        /// pre-transfer size.
        /// </summary>
        protected virtual void OnPut(object sender, SyncCompletedEventArgs e)
        {
            Record.Size = FileManager.FileSize(LocalPath);
        }

        #endregion



        #region IFileMedia 成员
        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            return FileManager.Open(LocalPath, mode, options);
        }

        public MediaType MediaType
        {
            get
            {
                return Record.MediaType;
            }

            set
            {
                Record.MediaType = value;
            }

        }

        #endregion

        #region IRenamableTitledObject members

        public string Title
        {
            get
            {
                return Record.Title;
            }

            set
            {
                Record.Title = value;
            }
        }
        #endregion


        #region IFileInfo 成员

        public string FileName
        {
            get
            {
                return Record.FileName;
            }

            set
            {
                Record.FileName = value;
            }
        }

        /// <summary>
        /// Record.Path with all leading slashes removed, which is the form passed to FileManager:
        /// "/Music/a.mp3" becomes "Music/a.mp3". A null or empty path is returned as it is.
        /// </summary>
        public string LocalPath
        {
            get
            {
                string path = Record.Path;
                if (!string.IsNullOrEmpty(path))
                {
                    path = path.TrimStart ('/');
                }
                return path;
            }
        }

        public string Path
        {
            get
            {
                return Record.Path;
            }
        }

        public string Extension
        {
            get
            {
                return Record.Extension;
            }

            set
            {
                Record.Extension = value;
            }
        }

        public string MimeType
        {
            get
            {
                return Record.MimeType;
            }

            set
            {
                Record.MimeType = value;
            }
        }

        public StoreMedium StoreMedium
        {
            get
            {
                return Record.StoreMedium;
            }

            set
            {
                Record.StoreMedium = value;
            }
        }

        public MediaAttributes Attributes
        {
            get
            {
                return Record.Attributes;
            }
        }

        public DateTime AddedTime
        {
            get
            {
                return DateTimeUtility.UtcToLocal(Record.AddedTime);
            }

            set
            {
                Record.AddedTime = DateTimeUtility.LocalToUtc(value);
            }
        }
        public DateTime ModifiedTime
        {
            get
            {
                return DateTimeUtility.UtcToLocal(Record.ModifiedTime);
            }

            set
            {
                Record.ModifiedTime = DateTimeUtility.LocalToUtc(value);
            }
        }

        public long Size
        {
            get
            {
                return Record.Size;
            }
        }

        #endregion
    }
}
