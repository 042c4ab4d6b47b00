/*
 * Represents one image file on the device as an IPhoto that belongs to a photo folder. Its
 * PhotoRecord is filled from a device file listing, copying the name, extension, path, size and
 * times and guessing the storage medium from the path. The id starts at 0 and is set afterwards by
 * the owning PhotoList. Transfers and streams go through the FileManager given at construction,
 * addressed by the recorded path. Resolution, orientation and MIME type return fixed values.
 */
using System;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device.Symbian
{
    internal class Photo : DataItem<Photo.PhotoRecord>, IPhoto
    {
        /// <summary>
        /// Latitude and longitude are not filled from the listing; they stay 0 until set through
        /// the properties.
        /// </summary>
        public class PhotoRecord : DataRecord
        {
            public int id;
            public string name;
            public string filename;
            public string extension;
            public string path;
            public long filesize;
            public StoreMedium storeMedium = StoreMedium.BuildInStorage;
            public MediaType type = MediaType.Photo;
            public DateTime addedTime;
            public DateTime modifiedTime;
            public double longitude;
            public double latitude;
            public void FromFileInfo(IDeviceFileInfo fileInfo)
            {
                // Left at 0 here; PhotoList.AddPhoto assigns the real id through the Id setter
                // right after construction.
                this.id = 0;
                this.name = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
                this.filename = fileInfo.Name;
                // Example: "IMG_01.JPG" gives name "IMG_01" and extension "JPG". The case is kept,
                // and a name without a dot gives an empty extension.
                this.extension = System.IO.Path.GetExtension(fileInfo.Name).TrimStart('.');
                this.path = fileInfo.Path;
                this.filesize = fileInfo.Length;
                this.addedTime = fileInfo.LastWriteTime;
                this.modifiedTime = fileInfo.LastWriteTime;
                // Same rule as for music: only a path containing an upper-case "C:" counts as
                // built-in storage.
                this.storeMedium = fileInfo.Path.Contains("C:") ? StoreMedium.BuildInStorage : StoreMedium.ExternalStorage;
            }

        }

        IPhotoFolder folder;
        private FileManager fileManager;
        /// <summary>
        /// The folder is stored only to be returned by Folder; the photo does not add itself to it.
        /// </summary>
        public Photo(IPhotoFolder folder, FileManager fileManager, IDeviceFileInfo fileInfo)
        {
            this.folder = folder;
            this.fileManager = fileManager;
            this.Record.FromFileInfo(fileInfo);
        }

        #region IMedia Members

        public IAsyncTask Get(IFileConsumer destStream, SyncCompletedHandler completed, object userState)
        {
            // Copies the device file at the recorded path into the consumer.
            return fileManager.GetFile(this.Path, destStream, completed, userState);
        }

        public IAsyncTask Put(IFileProvider destStream, SyncCompletedHandler completed, object userState)
        {
            return fileManager.PutFile(this.Path, destStream, completed, userState);
        }


        #endregion

        #region IThumbnailMedia Members

        public IAsyncTask GetThumbnail(IFileConsumer destStream, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // No thumbnail is produced; a DummyAsyncTask built with false plus the caller's
            // handler and state is returned.
            return new DummyAsyncTask(false, completed, userState);
        }

        public IAsyncTask SetThumbnail(IFileProvider sourceStream, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IVisualMedia Members

        public IPhotoFolder Folder
        {
            get { return this.folder; }
        }

        public string Title
        {
            get { return this.Record.name; }
            set { this.Record.name = value; }
        }

        #endregion

        #region IFileMedia Members

        public string FileName
        {
            get { return this.Record.filename; }
        }

        public string Extension
        {
            get { return this.Record.extension; }
        }

        public string MimeType
        {
            get { return string.Empty; }
        }

        public string Path
        {
            get { return this.Record.path; }
        }

        public long Size
        {
            get { return this.Record.filesize; }
        }
        #endregion

        #region IMedia Members

        public DateTime AddedTime
        {
            get { return this.Record.addedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return this.Record.modifiedTime; }
        }

        #endregion

        #region IBaseMedia Members

        public StoreMedium StoreMedium
        {
            get { return this.Record.storeMedium; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        public MediaType MediaType
        {
            get { return this.Record.type; }
        }

        public MediaCategoryType Category
        {
            get { return MediaCategoryType.Picture; }
        }



        #endregion

        #region IPhoto Members

        public int Id
        {
            get { return this.Record.id; }
            // Writable so the owning list can number its photos; IObjectIdKeyDataItem.Id returns
            // the same value boxed.
            set { this.Record.id = value; }
        }



        #endregion

        #region IObjectIdKeyDataItem Members

        object IObjectIdKeyDataItem.Id
        {
            // Boxed int, which PhotoList.Find compares when looking photos up by object.
            get { return this.Record.id; }
        }

        #endregion

        #region IPhoto Members


        public double Latitude
        {
            get { return this.Record.latitude; }
            set { this.Record.latitude = value; }
        }

        public double Longitude
        {
            get { return this.Record.longitude; }
            set { this.Record.longitude = value; }
        }

        public Size Resolution
        {
            // Fixed at Size.Empty, because the image is not decoded to find its dimensions.
            get { return System.Drawing.Size.Empty; }
        }

        public PhotoOrientation Orientation
        {
            get { return PhotoOrientation.Normal; }
        }



        #endregion

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            throw new System.NotImplementedException();
        }


        #region IMedia Members

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            // Opens a stream on the device file at the recorded path.
            return fileManager.Open(Path, access, options);
        }

        #endregion
    }
}
