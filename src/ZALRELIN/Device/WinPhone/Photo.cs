/*
 * Represents one photo on a Windows Phone reached over MTP. Its details live in a PhotoRecord, and
 * the live device object is held in wpdPhotoObject. Transfers run as AsyncTask work callbacks. Put
 * copies a provider's stream into a new MTP file under the parent folder's path. Get copies the
 * device file into a stream made by a consumer. Save removes the device file once the item is
 * marked Deleted. Most identity properties read the MTP object while one is attached and fall back
 * to the record when there is none, for example a photo that has not yet been written.
 */
using System;
using System.Drawing;

using ZALRELIN.Device.WinPhone.Serialization;
using System.IO;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.WinPhone
{
    class Photo : DataItem<Photo.PhotoRecord>, IPhoto
    {
        /// <summary>
        /// Serializable fields behind the photo. These fields are the fallback values the
        /// properties return when no MTP object is attached.
        /// </summary>
        public class PhotoRecord : DataRecord
        {
            public int id;
            public string name;
            public string filename;
            public string extension;
            public string path;
            public long filesize;
            public DateTime addedTime;
            /// <summary>
            /// Nothing in this class assigns modifiedTime, so ModifiedTime reports
            /// DateTime.MinValue unless the record is filled in from outside.
            /// </summary>
            public DateTime modifiedTime = DateTime.MinValue;
            public PhotoOrientation orientation = PhotoOrientation.Rotate90;
            public StoreMedium storeMedium = StoreMedium.Device;

            public PhotoType photoType;
            /// <summary>
            /// The constructor switches this to InstantCapture for instant photos, and Category
            /// reads it to choose InstantPix.
            /// </summary>
            public MediaType type = MediaType.Photo;
            public string mimetype = "";

            public PhotoRecord()
            {

            }
        }
        
        /// <summary>
        /// Parent folder: it supplies the PhotoManager, the device and the target path used by
        /// OnWriteWork.
        /// </summary>
        PhotoFolder folder;
        /// <summary>
        /// Attribute flags. In this class only ResetNewAdded changes them.
        /// </summary>
        MediaAttributes attrs;
        /// <summary>
        /// Device-side handle. It is null for a photo built without an MTP object, and OnWriteWork
        /// replaces it with the newly created file object.
        /// </summary>
        MtpFileObject wpdPhotoObject;
        PhotoType photoType;

        /// <summary>
        /// wpd may be null. In that case the record keeps its defaults, and FileName must be set
        /// before Put, because OnWriteWork reads Record.filename.Length.
        /// </summary>
        public Photo(PhotoFolder folder, MtpFileObject wpd, PhotoType Type)
        {
            photoType = Type;
            wpdPhotoObject = wpd;

            this.folder = folder;
            this.Record = new PhotoRecord();
            if (wpd != null) 
            {
                this.Record.filename = wpd.Name;
                // Title is derived by dropping the extension, for example "IMG_001.jpg" becomes
                // "IMG_001".
                this.Record.name = System.IO.Path.GetFileNameWithoutExtension(wpd.Name);
                this.Record.path = wpd.FullPath;

                this.Record.photoType = this.photoType;
                this.Record.type = MediaType.Photo;
                if (Record.photoType == PhotoType.Instant)
                {
                    Record.type = MediaType.InstantCapture;
                }
            }  
        }

        #region IPhoto 成员

        
        /// <summary>
        /// Only read access is served, and every other access value returns null. The null argument
        /// means no AsyncTask accompanies this read. wpdPhotoObject must be non-null here.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            if (FileStreamAccess.Read == access)
            {
                return wpdPhotoObject.readMtpFile(null);
            }

            return null;
        }

        #endregion


        /// <summary>
        /// Work callback for Put. userState is cast to IFileProvider, so it must be the source that
        /// Put passes to AsyncTask.
        /// </summary>
        bool OnWriteWork(AsyncTask task, object userState)
        {
            bool isSucceed = false;
            IFileProvider provider = (IFileProvider)userState;

            // Without an MTP connection or a non-empty file name, nothing touches the device and
            // the method returns false.
            if ((null != this.folder.PhotoManager.Device.MTPDevice) && this.Record.filename.Length > 0)
            {
                MtpFileObject store = this.folder.PhotoManager.Device.MTPDevice.GetMtpFolderByPath(this.folder.Path);

                // When the parent folder's path is not found on the device, it is created first so
                // the new file has a container.
                if (null == store)
                {
                    store = this.folder.PhotoManager.Device.MTPDevice.CreateFolder(this.folder.Path);
                }

                try
                {
                    using (Stream source = provider.OpenRead(FileOptions.None))
                    {
                        // wpdPhotoObject is replaced before writing. From here on, Id, FileName,
                        // Path and Size read this new object, whether or not the write succeeds.
                        wpdPhotoObject = new MtpFileObject(store.MTPDevice, store, this.Record.filename, null, MTP_File_Type.MTP_image);
                        isSucceed = wpdPhotoObject.writeMtpFile(task,source);
                    }
                }
                catch (Exception ex)
                {
                    // The failure is only traced. isSucceed stays false, so the change is not
                    // accepted and the completion handler sees a false result.
                    System.Diagnostics.Trace.WriteLine("Photo::OnWriteWork error=" + ex.ToString()
                        + ",filename = " + this.Record.name);
                }
            }

            // AcceptChanges runs only after a successful write, so a failed upload keeps its
            // pending item state.
            if (isSucceed)
            {
                this.AcceptChanges();
            }
            return isSucceed;
        }

        /// <summary>
        /// Starts the write at once and returns the running task. The outcome reaches the caller
        /// through completed.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            AsyncTask sar = new AsyncTask(OnWriteWork, source, completed, userState);

            sar.Start();

            return sar;
        }

        /// <summary>
        /// Work callback for Get. It copies the device stream into the consumer's stream in chunks
        /// of BufferSize * 2 = 542720 bytes.
        /// </summary>
        bool OnReadWork(AsyncTask task, object userState)
        {
            bool isSucceed = false;
            IFileConsumer consumer = (IFileConsumer)userState;
            uint BufferSize = 271360;
            Stream wpdPhotoStream = wpdPhotoObject.readMtpFile(task);

            if (wpdPhotoStream != null)
            {
                try
                {
                    using (Stream target = consumer.Create(System.IO.FileOptions.None))
                    {
                        byte[] buffer = new byte[BufferSize * 2];
                        int read;

                        // The do/while stops after a Read returns 0. That last pass writes zero
                        // bytes, which has no effect on the target.
                        do
                        {
                            read = wpdPhotoStream.Read(buffer, 0, (int)BufferSize * 2);
                            target.Write(buffer, 0, read);
                        } while (read > 0);

                        // Both streams are closed before success is recorded. The enclosing using
                        // then disposes target again, which Stream allows.
                        target.Close();
                        wpdPhotoStream.Dispose();

                        isSucceed = true;
                    }
                }
                catch (Exception ex)
                {
                    // On an exception the device stream is released here, and the target is
                    // released by the using block.
                    if (wpdPhotoStream != null)
                        wpdPhotoStream.Dispose();

                    System.Diagnostics.Trace.WriteLine("Photo::OnReadWork error=" + ex.ToString());
                }
            }
            else
            {
                // When the device gives no stream, no target is created and the result is false.
                System.Diagnostics.Trace.WriteLine("Photo::OnReadWork error = targetStream null..");
            }

            return isSucceed;
        }

        /// <summary>
        /// Mirror of Put. It starts the read at once, with storage arriving in OnReadWork as its
        /// userState.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            AsyncTask aSyncTask = new AsyncTask(OnReadWork, storage, completed, userState);

            aSyncTask.Start();

            return aSyncTask;
        }

        bool OnReadThumbnailWork(AsyncTask task, object userState)
        {
            bool isSucceed = false;
            IFileConsumer consumer = (IFileConsumer)userState;
            uint BufferSize = 0;
            Stream wpdPhotoThumStream = null;

            if (wpdPhotoThumStream != null)
            {
                try
                {
                    using (Stream target = consumer.Create(System.IO.FileOptions.None))
                    {
                        byte[] buffer = new byte[BufferSize / 2];
                        int read;

                        do
                        {
                            read = wpdPhotoThumStream.Read(buffer, 0, (int)(BufferSize / 2));
                            target.Write(buffer, 0, read);
                        } while (read > 0);

                        wpdPhotoThumStream.Dispose();

                        isSucceed = true;
                    }
                }
                catch (Exception ex)
                {
                    if (wpdPhotoThumStream != null)
                        wpdPhotoThumStream.Dispose();

                    System.Diagnostics.Trace.WriteLine("Photo::OnReadThumbnailWork error=" + ex.ToString());
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Photo::OnReadThumbnailWork error = targetStream null..");
            }

            return isSucceed;
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(OnReadThumbnailWork, storage, completed, userState);

            return task;
        }

        /// <summary>
        /// Writing a thumbnail is not supported and always throws.
        /// </summary>
        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clears only the NewAdded bit and keeps all other attribute flags as they were.
        /// </summary>
        internal void ResetNewAdded()
        {
            attrs &= ~MediaAttributes.NewAdded;
        }



        /// <summary>
        /// Acts only on the Deleted state, by removing the file from the device and accepting the
        /// change. Every other state does nothing. It always reports true, and the Deleted branch
        /// needs wpdPhotoObject to be non-null.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            DataItemState state = ItemState;

            switch (state)
            {
                case DataItemState.Deleted:
                    wpdPhotoObject.deleteMtpFile(false);
                    AcceptChanges();
                    break;
                default:
                    break;
            }


            return true;
        }
        /// <summary>
        /// Accepts changes again when the whole save finished with SyncResult.OK.
        /// </summary>
        void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.OK)
            {
                AcceptChanges();
            }
        }

        /// <summary>
        /// No work state is needed, so null is passed. The photo itself is handed to
        /// SyncItemAsyncTask so the item callback can identify it.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            SyncItemAsyncTask task = new SyncItemAsyncTask(OnSaveWork, null, OnSaveCompleted, userState, callback, this);
            ((AsyncTask)task).Start();
            return task;
        }

        public PhotoFolder Parent
        {
            get
            {
                return folder;
            }
            internal set
            {
                folder = value;
            }
        }

        public MtpObject WpdPhotoObject
        {
            get
            {
                return wpdPhotoObject;
            }
        }

        public PhotoManager PhotoManager
        {
            // Returns null when the photo has no parent folder.
            get
            {
                if (folder != null)
                    return folder.PhotoManager;

                return null;
            }
        }

        /// <summary>
        /// Explicit interface form of Id, returning the same string boxed as object.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return this.Id; }
        }

        /// <summary>
        /// Uses the MTP object ID, so a photo not yet on the device has a null Id.
        /// </summary>
        public string Id
        {
            get
            {
                if (wpdPhotoObject != null)
                    return wpdPhotoObject.ObjectID;
                else
                    return null;
            }
        }

        /// <summary>
        /// While an MTP object is attached, the setter has no visible effect, because the getter
        /// reads the device name instead of the record.
        /// </summary>
        public string Title
        {
            get
            {
                if (wpdPhotoObject != null)
                {
                    return System.IO.Path.GetFileNameWithoutExtension(wpdPhotoObject.Name);
                }
                else
                {
                    return this.Record.name;
                }
            }
            set
            {
                this.Record.name = value;
            }
        }

        public string FileName
        {
            get
            {
                if (wpdPhotoObject != null)
                {
                    return wpdPhotoObject.Name;
                }
                else
                {
                    return this.Record.filename;
                }
            }
            // Keeps the three record fields consistent. For example, "IMG_001.jpg" gives extension
            // "jpg" (from ".jpg" to " jpg" to "jpg" after TrimStart) and name "IMG_001".
            set
            {
                Record.filename = value;
                Record.extension = System.IO.Path.GetExtension(Record.filename).Replace('.', ' ').TrimStart();
                Record.name = System.IO.Path.GetFileNameWithoutExtension(Record.filename);
            }
        }

        public string Extension
        {
            get
            {
                // Uses the same extension derivation as the FileName setter, applied to the device
                // name. It falls back to the record when the device name is null or empty.
                if (wpdPhotoObject != null && !string.IsNullOrEmpty(wpdPhotoObject.Name))
                {
                    return System.IO.Path.GetExtension(wpdPhotoObject.Name).Replace('.', ' ').TrimStart();
                }
                else
                    return Record.extension;
            }
        }
        public string Path
        {
            get
            {
                if (wpdPhotoObject != null)
                    return wpdPhotoObject.FullPath;
                else
                    return Record.path;
            }
            set
            {
                Record.path = value;
            }
        }

        /// <summary>
        /// Only the device object supplies a size, and without one the result is 0.
        /// </summary>
        public long Size
        {
            get
            {
                if (wpdPhotoObject != null)
                    return wpdPhotoObject.FileSize;
                else
                    return 0;
            }
        }

        public DateTime AddedTime
        {
            get { return this.Record.addedTime; }
        }
        public DateTime ModifiedTime
        {
            get { return this.Record.modifiedTime; }
        }
        public PhotoOrientation Orientation
        {
            get { return PhotoOrientation.Normal; }
        }
        public PhotoType PhotoType
        {
            get { return photoType; }
        }

        /// <summary>
        /// Dereferences Parent, so a photo with no folder throws here.
        /// </summary>
        public string FolderId
        {
            get { return this.Parent.Id; }
        }
        public StoreMedium StoreMedium
        {
            get { return this.Record.storeMedium; }
        }
        public MediaType MediaType
        {
            get { return Record.type; }
        }
        public string MimeType
        {
            get { return Record.mimetype; }
        }
        public MediaAttributes Attributes
        {
            get { return attrs; }
        }
        /// <summary>
        /// Instant captures are classed as InstantPix, and every other media type as InternalPhoto.
        /// </summary>
        public MediaCategoryType Category
        {
            get
            {
                if (this.MediaType == MediaType.InstantCapture)
                {
                    return MediaCategoryType.InstantPix;
                }
                return MediaCategoryType.InternalPhoto;
            }
        }
        public double Longitude
        {
            get
            {
                double longitude = 0.0d;
                return longitude;
            }
        }
        public double Latitude
        {
            get
            {
                double latitude = 0.0d;
                return latitude;
            }
        }
        public System.Drawing.Size Resolution
        {
            get
            {
                long height = 0L;
                ulong width = 0L;
                return new Size((int)height, (int)width);
            }
        }
    }
}
