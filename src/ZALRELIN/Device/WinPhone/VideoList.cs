/*
 * Holds the videos of one folder and the video items themselves. VideoList either wraps a file
 * object already on the device or creates a local entry with a sanitized, de-duplicated file name;
 * that entry gets its device object only when Put uploads the content into the folder's path,
 * creating the folder on the device when it is missing. Each Video keeps metadata in a
 * VideoRecord, but name, title, path, size and id are read from the device object whenever one is
 * attached. Save deletes the device file only for items marked Deleted, while Get and Open stream
 * content back from the device.
 */
using System;
using System.IO;


using System.Drawing;

using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.WinPhone
{
    class VideoList : DataItemList<Video, IVideo>, IVideoList
    {
        VideoFolder folder;

        public VideoList(VideoFolder folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The comparison is case-sensitive; items not yet on the device are matched by the name
        /// they were given.
        /// </summary>
        private bool FileNameIsExist(String fileName)
        {
            foreach (IVideo vid in this)
            {
                if (((Video)vid).FileName == fileName)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Tries the name as given, then inserts a counter before the extension until no item in
        /// this list has that name: if clip.mp4 and clip(1).mp4 exist, the result is clip(2).mp4.
        /// Only this list's current items are checked.
        /// </summary>
        private String MakeUsableName(String fileName)
        {
            String ext = System.IO.Path.GetExtension(fileName);
            String fnameNoExt = System.IO.Path.GetFileNameWithoutExtension(fileName);
            String result = fnameNoExt + ext;

            int retires = 1;
            while (FileNameIsExist(result))
            {
                result = String.Format("{0}({1}){2}", fnameNoExt, retires, ext);
                retires++;
            }
            return result;
        }

        #region IVideoList 成员

        /// <summary>
        /// Only the last segment of fileName is kept, its invalid characters are replaced with '_',
        /// and the result is made unique within this folder. The new Video has no device object, so
        /// the FileName setter also fills the record's extension and title; nothing reaches the
        /// device until Put is called on it.
        /// </summary>
        public IVideo Add(String fileName)
        {
            String fnameNoExt = System.IO.Path.GetFileName(fileName);
            fnameNoExt = WinPhoneBackupDevice.ReplaceFileNameInvalidChars(fnameNoExt, '_');
            Video video = new Video(folder, null, "");
            video.FileName = MakeUsableName(fnameNoExt);
            base.Add(video);
            return video;
        }

        /// <summary>
        /// Takes the device object's name as is, with no renaming or uniqueness check, so the list
        /// reflects the device names exactly.
        /// </summary>
        public IVideo Add(MtpFileObject wpd)
        {
            Video video = new Video(folder, wpd, "");
            base.Add(video);
            return video;
        }

        #endregion

        #region IVideoList 成员


        /// <summary>
        /// The category argument is not used; this behaves like Add(String).
        /// </summary>
        public IVideo Add(string destFileName, MediaCategoryType category)
        {
            return this.Add(destFileName);
        }

        #endregion
    }
    class Video : DataItem<Video.VideoRecord>, IVideo, IPlayableMedia, IThumbnailMedia, IObjectIdKeyDataItem
    {
        VideoFolder folder;
        MediaAttributes attrs;

        MtpFileObject wpdVideoObject = null;
        /// <summary>
        /// The record is filled by VideoRecord(string, long), which reads size and times through
        /// FileInfo, so path has to name an existing local file.
        /// </summary>
        public Video(VideoFolder folder, int id, String path)
        {
            this.folder = folder;
            Record = new VideoRecord(path, id);
        }

        /// <summary>
        /// With a device object, the record's file name, title, path and extension are copied from
        /// it; with null, the record stays empty until FileName is set.
        /// </summary>
        public Video(VideoFolder folder, MtpFileObject wpd, String path)
        {
            this.folder = folder;
            this.wpdVideoObject = wpd;
            Record = new VideoRecord();
            if (null != wpd)
            {
                Record.filename = wpdVideoObject.Name;
                Record.title = System.IO.Path.GetFileNameWithoutExtension(wpdVideoObject.Name);
                Record.path = wpdVideoObject.FullPath;
                // For clip.mp4, GetExtension gives ".mp4", the dot becomes a space and TrimStart
                // removes it, leaving "mp4".
                Record.extension = System.IO.Path.GetExtension(Record.filename).Replace('.',' ').TrimStart();
            }
        }

        /// <summary>
        /// Only an item marked Deleted causes device work: its file is removed through
        /// deleteMtpFile(false) and the deletion is accepted. Added or modified items are not
        /// written here; content reaches the device through Put. This path relies on the item
        /// having a device object, as items loaded from the device do.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            DataItemState ds = this.ItemState;
            if (ds == DataItemState.Deleted)
            {
                wpdVideoObject.deleteMtpFile(false);
                this.AcceptChanges();
            }
            return true;
        }

        void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed)
            {
                this.AcceptChanges();
            }
        }
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            SyncItemAsyncTask task = new SyncItemAsyncTask(new AsyncTaskWorkCallback(OnSaveWork), null, new SyncCompletedHandler(OnSaveCompleted), userState, callback, this);
            task.Start();
            return task;

        }

        public IAsyncTask Put(IFileProvider stream, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(OnWriteWork), stream, completed, userState);
            task.Start();
            return task;
        }

        bool OnReadThumbnailWork(AsyncTask task, object userState) {

            bool ret = false;
            IFileConsumer storage = (IFileConsumer)userState;

            return ret;
        }

        #region IPlayableMedia 成员

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(OnReadThumbnailWork), storage, completed, userState);
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion
        #region IReadFile 成员

        /// <summary>
        /// The task is returned without being started, so the caller starts it; its work copies the
        /// device file into storage through OnReadWork.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(OnReadWork), storage, completed, userState);
        }

        /// <summary>
        /// Copies the device stream into storage in chunks of up to 2 × streamLen bytes until Read
        /// returns 0. Any exception is traced and leaves the result false, and a null device stream
        /// also yields false without touching storage; the source stream is disposed in both the
        /// success and the error path.
        /// </summary>
        bool OnReadWork(AsyncTask task, object userState) {

            bool ret = false;
            IFileConsumer storage = (IFileConsumer)userState;
            uint streamLen = 271360;
            System.IO.Stream stream = wpdVideoObject.readMtpFile(task);
            if (stream != null)
            {
                try
                {
                    using (System.IO.Stream dest = storage.Create(FileOptions.None))
                    {
                        byte[] data = new byte[streamLen *2];
                        int l;
                        do
                        {
                            l = stream.Read(data, 0, (int)streamLen * 2);
                            dest.Write(data, 0, l);
                        } while (l > 0);
                        dest.Close();
                        stream.Dispose();
                        ret = true;
                    }
                }
                catch (System.Exception ex)
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                    String msg = ex.ToString();

                    System.Diagnostics.Trace.WriteLine("Video::OnReadWork error=" + msg);
                }
            }
            return ret;
        }

        /// <summary>
        /// Upload needs a connected MTP device and a non-empty file name. The target folder is
        /// looked up by the owning folder's Path and created when absent, then a new video-type
        /// file object is created under it with the record's file name and written from the source
        /// stream. On success the item is accepted, and because wpdVideoObject is now set,
        /// FileName, Path, Size and Id report device values.
        /// </summary>
        bool OnWriteWork(AsyncTask task, object userState)
        {
            bool ret = false;
            IFileProvider source = (IFileProvider)userState;
            if (folder.Owner.Device.MTPDevice != null && this.Record.filename.Length > 0)
            {
                MtpFileObject folderObj = folder.Owner.Device.MTPDevice.GetMtpFolderByPath(folder.Path);
                if (null == folderObj)
                {
                    folderObj = folder.Owner.Device.MTPDevice.CreateFolder(folder.Path);
                }
                using (System.IO.Stream s = source.OpenRead(FileOptions.None))
                {
                    wpdVideoObject = new MtpFileObject(folderObj.MTPDevice, folderObj, Record.filename, null, MTP_File_Type.MTP_video);
                    ret = wpdVideoObject.writeMtpFile(task, s);
                }
            }
            if (ret)
            {
                AcceptChanges();
            }
            return ret;
        }

        /// <summary>
        /// Only read access is served, straight from the device object with no task; any other
        /// access value returns null.
        /// </summary>
        public System.IO.Stream Open(FileStreamAccess access, FileOptions options)
        {
            System.IO.Stream ret = null;
            if (FileStreamAccess.Read == access)
            {
                ret = wpdVideoObject.readMtpFile(null);
            }
            return ret;
        }
        #endregion
        #region IVideoFile 成员

        public Size Resolution
        {
            get
            {
                long width = 0;
                ulong higth = 0;
                return new Size((int)width, (int)higth);
            }
        }

        public double Duration
        {
            get { return 0;}

        }

        public string MimeType
        {
            get { return Record.mimeType; }
        }

        #endregion

        #region IVideo 成员

        public string Artist
        {
            get { return Record.artist; }
            set { Record.artist = value; }
        }

        public string Album
        {
            get { return Record.album; }
            set { Record.album = value; }
        }

        public string Genre
        {
            get { return Record.genre; }
            set { Record.genre = value; }
        }

        public int Year
        {
            get { return Record.year; }
            set { Record.year = value; }
        }

        #endregion

        #region ITitledObject 成员

        /// <summary>
        /// While a device object is attached the getter uses its name, and the setter writes only
        /// the record, so a title set then is not what the getter returns.
        /// </summary>
        public string Title
        {
            get {
                if (null !=  wpdVideoObject)
                    return System.IO.Path.GetFileNameWithoutExtension(wpdVideoObject.Name);
                else
                    return Record.title;
                }
            set { Record.title = value; }
        }
        #endregion
        #region IFileMedia 成员

        /// <summary>
        /// The getter reads the device object, or the record while there is none; the setter
        /// writes the record.
        /// </summary>
        public string FileName
        {
            get {
                if (null != wpdVideoObject)
                    return wpdVideoObject.Name;
                else
                    return Record.filename;
             }
            // Setting a name also refreshes the record's extension and title: clip(1).mp4 gives
            // extension mp4 and title clip(1).
            set { 
                Record.filename = value;
                Record.extension = System.IO.Path.GetExtension(Record.filename).Replace('.', ' ').TrimStart();
                Record.title = System.IO.Path.GetFileNameWithoutExtension(Record.filename);
            }
        }

        public string Path
        {
            get {
                if (null != wpdVideoObject)
                    return wpdVideoObject.FullPath;
                else
                    return Record.path; 
             }
            set { 
                Record.path = value;
            }
        }

        /// <summary>
        /// Unlike FileName and Title, this never reads the record: without a device object it is
        /// empty, even after FileName was set.
        /// </summary>
        public string Extension
        {
            get
            {
                if (null != wpdVideoObject && !string.IsNullOrEmpty(wpdVideoObject.Name))
                    return System.IO.Path.GetExtension(wpdVideoObject.Name).Replace('.', ' ').TrimStart();
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Comes only from the device object; a local-only item reports 0 regardless of the
        /// record's fileSize.
        /// </summary>
        public long Size
        {
            get {
                if (null != wpdVideoObject)
                {
                    return wpdVideoObject.FileSize;
                }
                return 0;
            }
        }

        public DateTime AddedTime
        {
            get { return Record.addedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.modifiedTime; }
        }
        #endregion
        
        #region IBaseMedia 成员

        public StoreMedium StoreMedium
        {
            get { return Record.storeMedium; }
        }
        #endregion


        #region IMedia 成员

        public MediaType MediaType
        {
            get { return Record.type; }
        }

        public MediaAttributes Attributes
        {
            get { return attrs; }
        }

        public MediaCategoryType Category
        {
            get { return Record.category; }
        }
        #endregion

        #region IImageFile 成员

        /// <summary>
        /// Both Id members return the device object id, or null for an item not yet uploaded.
        /// </summary>
        public string Id
        {
            get { if (null != wpdVideoObject)
                    return wpdVideoObject.ObjectID;
                return null; }
        }

        #region IObjectIdKeyDataItem 成员

        object IObjectIdKeyDataItem.Id
        {
            get
            {
                if (null != wpdVideoObject)
                    return wpdVideoObject.ObjectID;
                return null; 
            }
        }

        #endregion

        #endregion
        #region VideoRecord
        /// <summary>
        /// New records default to remote storage, video media type and the Album category.
        /// </summary>
        internal class VideoRecord : DataRecord
        {
            public Size Resolution;
            public long id;
            public string title;
            public string filename;
            public string extension;
            public string path;
            public double duration;
            public string mimeType = String.Empty;
            public long fileSize;
            public DateTime addedTime;
            public DateTime modifiedTime;

            public StoreMedium storeMedium = ZALRELIN.Device.StoreMedium.Remote;
            public MediaType type = ZALRELIN.Device.MediaType.Video;
            public MediaCategoryType category = ZALRELIN.Device.MediaCategoryType.Album;
            public String album;
            public String artist;
            public String genre;
            public int year;

            public VideoRecord() { }

            /// <summary>
            /// Fills every file field from a local path: clip.mp4 gives title clip, filename
            /// clip.mp4 and extension mp4 (here the dot is trimmed rather than replaced), plus
            /// size, creation time and last write time from FileInfo.
            /// </summary>
            public VideoRecord(string path, long id)
            {
                this.id = id;
                title = System.IO.Path.GetFileNameWithoutExtension(path);
                this.path = path;
                filename = System.IO.Path.GetFileName(path);
                extension = System.IO.Path.GetExtension(path).TrimStart(new char[] { '.' });

                System.IO.FileInfo fi = new System.IO.FileInfo(path);
                fileSize = fi.Length;
                addedTime = fi.CreationTime;
                modifiedTime = fi.LastWriteTime;
            }
        }
        #endregion
    }
}
