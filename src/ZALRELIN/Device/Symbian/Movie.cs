/*
 * Represents one video file on the device as a media item whose metadata sits in a serializable
 * MovieRecord filled from a file-listing entry. Get, Put and Open pass the record's path to the
 * shared FileManager, so the record is filled in the constructor before any of them can run. The
 * name-based properties, path, size, times and store medium read the record. The other metadata
 * properties return fixed empty values, and their setters discard input. GetThumbnail completes
 * through a DummyAsyncTask, while SetThumbnail and Save throw NotSupportedException.
 */
using System;
using System.IO;
using System.Drawing;

using ZALRELIN.Device;
using ZALRELIN.Utilities;

namespace ZALRELIN.Device.Symbian
{
    internal class Movie : DataItem<Movie.MovieRecord>, IVideo
    {
        private IVideoFolder folder;
        private FileManager fileManager;

        public Movie(IVideoFolder folder, FileManager fileManager, IDeviceFileInfo fileInfo)
        {
            this.folder = folder;
            this.fileManager = fileManager;
            // Filling the record here means Path, Title and the transfer methods are usable as
            // soon as the object exists.
            this.Record.FromFileInfo(fileInfo);
        }
        #region Movie.MovieRecord
        [Serializable]
        public class MovieRecord : DataRecord
        {
            /// <summary>
            /// Stays 0 until FromFileInfo runs, which replaces it with the next value of the shared
            /// counter.
            /// </summary>
            public int id = 0;
            public StoreMedium storeMedium = StoreMedium.Device;
            public MediaType type = MediaType.Video;
            public string name = null;
            public string filename = null;
            public string extension = null;
            public string path = null;
            public long filesize = 0;
            public double duration = 0;
            public DateTime addedTime = DateTime.MinValue;
            public DateTime modifiedTime = DateTime.MinValue;

            /// <summary>
            /// Static, so one counter serves every MovieRecord in the process, and ids restart at 1
            /// in a new process. Interlocked.Increment keeps ids distinct across threads and wraps
            /// to int.MinValue after int.MaxValue.
            /// </summary>
            private static int lastId = 0;

            public void FromFileInfo(IDeviceFileInfo fileInfo)
            {
                // Each movie built from a listing gets its own Id.
                this.id = System.Threading.Interlocked.Increment(ref lastId);
                // For "clip.mp4", name becomes "clip"; for "a.tar.gz", name becomes "a.tar" and
                // extension below becomes "gz".
                this.name = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
                this.filename = fileInfo.Name;
                // GetExtension returns ".mp4", and the trim leaves "mp4"; a name with no dot gives
                // an empty extension.
                this.extension = System.IO.Path.GetExtension(fileInfo.Name).TrimStart(new char[] { '.' });
                // The listing carries no length, so duration is reset to 0 and the Duration
                // property reports 0.
                this.duration = 0;
                this.path = fileInfo.Path;
                this.filesize = fileInfo.Length;
                // Both times come from LastWriteTime, so AddedTime and ModifiedTime are always
                // equal.
                this.addedTime = fileInfo.LastWriteTime;
                this.modifiedTime = fileInfo.LastWriteTime;
                // The match is ordinal and case-sensitive, anywhere in the path: "C:\\Videos"
                // gives Device, while "E:\\Videos" or a lower-case "c:" gives Mobile.
                this.storeMedium = fileInfo.Path.Contains("C:") ? StoreMedium.Device : StoreMedium.Mobile;
            }
        }
        #endregion


        #region Movie.Get
        public IAsyncTask Get(IFileConsumer destStream, SyncCompletedHandler completed, object userState)
        {
            // The file is located only by the record's path, and the callback and userState are
            // passed through unchanged.
            return fileManager.GetFile(this.Path, destStream, completed, userState);
        }
        #endregion

        #region Movie.Put
        public IAsyncTask Put(IFileProvider destStream, SyncCompletedHandler completed, object userState)
        {
            // Uses the same path as Get, so the upload targets the file this item was listed from.
            return fileManager.PutFile(this.Path, destStream, completed, userState);
        }
        #endregion

        #region Movie.GetThumbnail
        public IAsyncTask GetThumbnail(IFileConsumer destStream, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // No thumbnail data is written to destStream; the handler and userState go to a
            // DummyAsyncTask instead of a transfer.
            return new DummyAsyncTask(false,completed,userState);
        }
        #endregion

        #region Movie.SetThumbnail
        public IAsyncTask SetThumbnail(IFileProvider sourceStream, SyncCompletedHandler completed, object userState)
        {
            // Unlike GetThumbnail, this throws at once rather than returning a task, so callers
            // must catch it.
            throw new NotSupportedException();
        }
        #endregion

        #region IVideo 成员

        public IVideoFolder Folder
        {
            get { return folder; }
        }

        #endregion

        #region IPlayableMedia 成员

        public string Title
        {
            get
            {
                return Record.name;
            }

            // Changes only the in-memory record; Save throws, so the new title is not written back
            // to the device.
            set
            {
                Record.name = value;
            }
        }

        public string FileName
        {
            get { return Record.filename; }
        }

        public string Extension
        {
            get { return Record.extension; }
        }

        public string Path
        {
            get { return Record.path; }
        }

        public long Size
        {
            get { return Record.filesize; }
        }

        public DateTime AddedTime
        {
            get { return Record.addedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.modifiedTime; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.storeMedium; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        public MediaType MediaType
        {
            get { return Record.type; }
        }

        public MediaCategoryType Category
        {
            get { return MediaCategoryType.Video; }
        }

        #endregion

        #region IObjectIdKeyDataItem 成员

        /// <summary>
        /// Returns the record's int boxed as object, unique per listing within this process.
        /// </summary>
        public object Id
        {
            get { return Record.id; }
        }

        #endregion

        #region IMedia 成员

        public Size Resolution
        {
            get { return System.Drawing.Size.Empty; }
        }

        public double Duration
        {
            get { return Record.duration; }
        }

        #endregion

        #region IBaseMetaInfo 成员

        public int Year
        {
            get { return 0; }
            // Assignments are discarded; Year always reads 0.
            set { }
        }

        #endregion

        #region IBaseMedia 成员

        public string MimeType
        {
            get { return String.Empty; }
        }

        #endregion

        #region IMobileMetaInfo 成员

        public string Artist
        {
            get { return String.Empty; }
            // Like Genre and Album, the setter ignores the value and the getter returns an empty
            // string.
            set { }
        }

        public string Genre
        {
            get { return String.Empty; }
            set { }
        }

        public string Album
        {
            get { return String.Empty; }
            set { }
        }

        #endregion

        #region IDataItem 成员

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IFileMedia 成员

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            // Access and options are forwarded unchanged, and the caller owns the returned stream.
            return fileManager.Open(this.Path,access,options);
        }

        #endregion
    }
}
