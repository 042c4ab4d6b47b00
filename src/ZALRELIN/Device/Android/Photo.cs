/*
 * Holds one photo on an Android device inside a PhotoFolder, with all of its fields kept in a
 * PhotoRecord. The record is filled from an ImageNode, from a Video, or from explicit values. Load
 * later merges the device's media-scan result into it. Pending edits go back to the device through
 * GetSaveTask, which turns the current item state into a remove or update IQ query whose payload
 * comes from ToNode. Put and Scan go through the device FileManager and both finish in
 * OnAddCompleted. The attrs flags record whether the photo was created locally and whether an
 * upload is running.
 */
using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Protocols.Packets;
using MediaNode = ZALRELIN.Device.Android.Protocols.Packets.MediaScanResponse.MediaNode;

namespace ZALRELIN.Device.Android
{
    internal class Photo : DataItem<Photo.PhotoRecord>, IPhoto, IAndroidFileMedia
    {
        private PhotoFolder folder;
        /// <summary>
        /// Default permissions for every photo; only the constructor taking explicit values adds
        /// IsCreateNew on top of them.
        /// </summary>
        private MediaAttributes attrs = MediaAttributes.CanDelete
            | MediaAttributes.CanRename
            | MediaAttributes.CanWrite
            | MediaAttributes.CanTitle;

        /// <summary>
        /// The media type is left at the record default of Image. The category becomes Pictures
        /// only for the camera folder and otherwise stays IndependentMedias.
        /// </summary>
        public Photo(PhotoFolder folder, ImageNode node)
        {
            this.folder = folder;
            this.Record.FromNode(node);
            if (folder.Category == MediaFolderCategory.Camera)
            {
                this.Record.cateType = MediaCategoryType.Pictures;
            }
        }

        /// <summary>
        /// FromVideo always sets the category to Videos. This constructor does not apply the
        /// camera-folder override, so Videos is kept even inside the camera folder.
        /// </summary>
        public Photo(PhotoFolder folder, Video video)
        {
            this.folder = folder;
            this.Record.FromVideo(video);
        }

        /// <summary>
        /// Used for a photo created on the PC side before upload. Size and MIME type stay unset
        /// until Put or a scan response fills them, and IsCreateNew stays set until AcceptChanges
        /// or OnAddCompleted clears it.
        /// </summary>
        public Photo(PhotoFolder folder, int id, string name, string path, MediaType mediaType, DateTime addedTime, DateTime modifiedTime)
        {
            this.attrs |= MediaAttributes.IsCreateNew;
            this.folder = folder;
            this.Record = new PhotoRecord(id, name, path, mediaType, addedTime, modifiedTime);
            if (folder.Category == MediaFolderCategory.Camera)
            {
                this.Record.cateType = MediaCategoryType.Pictures;
            }
        }

        /// <summary>
        /// Merges a scan result into the record without wiping known values. Empty strings and zero
        /// numbers in the node are skipped, so a partial response keeps the existing name, path,
        /// size and times.
        /// </summary>
        public void Load(MediaNode node)
        {
            this.Record.id = node.id;
            if (!string.IsNullOrEmpty(node.name))
            {
                this.Record.name = node.name;
            }
            if (!string.IsNullOrEmpty(node.path))
            {
                this.Record.path = node.path;
                // The extension follows the new path, but filename is not recomputed here.
                this.Record.extension = UnixPath.GetExtensionWithoutDot(node.path);
            }
            if (node.size != 0L)
            {
                this.Record.filesize = node.size;
            }
            if (node.addtime != 0L)
            {
                this.Record.addedTime = AndroidUtils.AutoUTCToDateTime(node.addtime);
            }
            if (node.lastmodified != 0L)
            {
                this.Record.modifiedTime = AndroidUtils.AutoUTCToDateTime(node.lastmodified);
            }
            if (folder.Category == MediaFolderCategory.Camera)
            {
                this.Record.cateType = MediaCategoryType.Pictures;
            }
        }

        /// <summary>
        /// Starts the task on the owning session only when GetSaveTask produced one. A null return
        /// means there was nothing to send or the work already finished synchronously.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask task = this.GetSaveTask(completed, userState);
            if (task != null)
            {
                task.Start(this.folder.Owner.Session);
            }
            return task;
        }

        /// <summary>
        /// Chooses the device action from the item state. A Deleted item with a device id sends
        /// remove and a Modified item with a device id sends update. Every other case returns null.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask r = null;
            switch (this.ItemState)
            {
                case DataItemState.Deleted:
                    if (this.Id != 0)
                    {
                        r = this.GetSaveTask(MediaAction.remove, new IQResponseEventHandler(this.OnDeleted), completed, userState);
                    }
                    else
                    {
                        // An id of 0 means the device never assigned this photo a media id, so no
                        // remove query is possible. On a local connection the file is deleted
                        // directly, and success is reported at once.
                        if (this.folder.Owner.Device.Connection.IsLocalConnection)
                        {
                            this.folder.Owner.Device.FileManager.Delete(this.Path);
                        }
                        this.AcceptChanges();
                        if (completed != null)
                        {
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Succeed, 0, string.Empty, SyncItemAction.Delete));
                        }
                    }
                    break;
                case DataItemState.Modified:
                    // A Modified photo without a device id returns null and invokes no callback.
                    if (this.Id != 0)
                    {
                        r = this.GetSaveTask(MediaAction.update, new IQResponseEventHandler(this.OnSaveChanged), completed, userState);
                    }
                    break;
            }
            return r;
        }

        private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler response, SyncItemCompletedHandler completed, object userState)
        {
            // ToNode limits the payload by state: Deleted yields a node with only the id, Modified
            // adds the name, and New would add every field.
            var media = this.Record.ToNode(this.ItemState);
            var iq = new IQPacket(IQPacketType.set, 
                new ImageQuery(action, media));
            return new DataItemIQQueryTask(this, iq, response, completed, userState);
        }

        private void OnDeleted(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.error)
            {
                var msg = e.ErrorText;
                if (!string.IsNullOrEmpty(msg))
                {
                    var notFound = msg.StartsWith("content://", StringComparison.InvariantCultureIgnoreCase) && msg.EndsWith(" not found");
                    if (notFound)
                    {
                        e.State = IQResponseType.response;
                        this.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// After a successful update (a rename), the local path is rebuilt as the old directory
        /// plus the new name plus the old extension. For example, a name changed to b on a .jpg
        /// photo gives b.jpg in the same folder.
        /// </summary>
        private void OnSaveChanged(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                var pathExtension = UnixPath.GetExtension(this.Record.path);
                var path = UnixPath.Combine(UnixPath.GetDirectoryName(this.Record.path),
                    UnixPath.ChangeExtension(this.Record.name, pathExtension));
                // BeginEdit, EndEdit and AcceptChanges store the new path without leaving the
                // photo in a Modified state that would trigger another save.
                if (path != this.Record.path)
                {
                    this.BeginEdit();
                    this.Record.path = path;
                    this.EndEdit();
                    this.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Uploads the file content to this photo's path. The source must also implement
        /// IFileSystemInfoLength, or the cast on the next line throws. Setting Extension first can
        /// change Path, FileName and MimeType before the upload starts.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            this.Record.filesize = ((IFileSystemInfoLength)source).Length;
            this.Extension = IFileProviderHelper.GetFileExtension(source);
            this.attrs |= MediaAttributes.Uploading;
            // Delegate.Combine places OnAddCompleted ahead of the caller's handler, so the record
            // is already refreshed when the caller is notified.
            var task = this.folder.Owner.Device.FileManager.PutMediaFile(this.Path, source,
                (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(this.OnAddCompleted), completed), userState);
            return task;
        }

        /// <summary>
        /// Clears both the new and the uploading flags whatever the result was. On success, and
        /// only while the photo is still attached, it loads the media-scan node from the response
        /// and then accepts changes.
        /// </summary>
        private void OnAddCompleted(object sender, SyncCompletedEventArgs e)
        {
            this.attrs &= ~MediaAttributes.IsCreateNew;
            this.attrs &= ~MediaAttributes.Uploading;
            if (e.Result == SyncResult.Succeed && this.ItemState != DataItemState.Detached)
            {
                var response = e.Response as IQResponsePacket;
                if (response != null)
                {
                    var scanResponse = response.GetResponse<MediaScanResponse>();
                    if (scanResponse != null && scanResponse.mediascanner != null)
                    {
                        this.Load(scanResponse.mediascanner);
                    }
                }
                this.AcceptChanges();
            }
        }

        /// <summary>
        /// Asks the device to scan an existing file at this path. The shared OnAddCompleted then
        /// merges the returned scan data into the record.
        /// </summary>
        public IAsyncTask Scan(SyncCompletedHandler completed, object userState)
        {
            return folder.Owner.Device.FileManager.MediaFileScan(this.Path,
                (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(this.OnAddCompleted), completed), userState);
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return folder.Owner.Device.FileManager.GetThumbnail(this.Id, resolution, this.Path, 
                storage, this.MediaType, completed, userState);
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return this.folder.Owner.Device.FileManager.GetFile(this.Path, storage, completed, userState);
        }

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            return folder.Owner.Device.FileManager.Open(this.Path, mode, options);
        }

        public IFileProvider GetFileProvider(bool buffered)
        {
            return new DeviceFileProvider(this, buffered);
        }

        public IFileConsumer GetFileConsumer(bool buffered)
        {
            return new FileMediaConsumer(folder.Owner.Device, this, true);
        }

        /// <summary>
        /// Accepting changes also ends the newly-created status, so IsNewAdded turns false.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            this.ResetNewAdded();
        }

        public void Erase()
        {
            base.Delete();
        }
        internal void ResetNewAdded()
        {
            this.attrs &= ~MediaAttributes.IsCreateNew;
        }

        public PhotoFolder Folder { get { return this.folder; } }

        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.id; }
        }
        public int Id
        {
            get { return this.Record.id; }
        }

        /// <summary>
        /// True while the record has no device id, which lasts until a scan response supplies one
        /// through Load.
        /// </summary>
        public bool IsUploading
        {
            get { return this.Record.id == 0; }
        }

        public string Title
        {
            get { return Record.name; }
            set { Record.name = value; }
        }

        public string Extension
        {
            get { return Record.extension; }
            set
            {
                // Empty values and unchanged values are ignored. Otherwise filename, path and MIME
                // type are all moved to the new extension together, so they stay consistent.
                if (!string.IsNullOrEmpty(value) && value != Record.extension)
                {
                    Record.extension = value;
                    Record.filename = UnixPath.ChangeExtension(Record.filename, value);
                    Record.path = UnixPath.ChangeExtension(Record.path, value);
                    this.Record.mimetype = MimeTypes.MimeTypeByExtension(value);
                }
            }
        }
        public string FileName
        {
            get { return Record.filename; }
        }

        public string Path
        {
            get { return Record.path; }
            set { Record.path = value; }
        }

        public long Size
        {
            get { return Record.filesize; }
            set { Record.filesize = value; }
        }

        public DateTime AddedTime
        {
            get { return Record.addedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.modifiedTime; }
        }

        public PhotoOrientation Orientation
        {
            get { return Record.orientation; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.storeMedium; }
        }

        public MediaType MediaType
        {
            get { return Record.type; }
        }

        public string MimeType
        {
            get { return Record.mimetype; }
        }

        public bool IsNewAdded
        {
            get { return (this.attrs & MediaAttributes.IsCreateNew) == MediaAttributes.IsCreateNew; }
        }

        public MediaAttributes Attributes
        {
            get { return this.attrs; }
        }

        public MediaCategoryType Category
        {
            get { return this.Record.cateType; }
        }

        public double Latitude
        {
            get
            {
                return this.Record.latitude;
            }
            set
            {
                this.Record.latitude = value;
            }
        }

        public double Longitude
        {
            get
            {
                return this.Record.longitude;
            }
            set
            {
                this.Record.longitude = value;
            }
        }

        public Size Resolution
        {
            get
            {
                return this.Record.resolution;
            }
        }

        /// <summary>
        /// Plain field storage for one photo. The item edits it directly, and ToNode serializes it
        /// for the device.
        /// </summary>
        public class PhotoRecord : DataRecord
        {
            public int id;
            public string name;
            public string extension;
            public string filename;
            public string path;
            public long filesize;
            public DateTime addedTime;
            public DateTime modifiedTime;
            public PhotoOrientation orientation;
            public string mimetype;
            public double longitude;
            public double latitude;

            /// <summary>
            /// Defaults that hold unless a source overrides them. FromNode sets none of these
            /// three, so photos built from an ImageNode are Disk, Image and IndependentMedias until
            /// the constructors adjust the category.
            /// </summary>
            public StoreMedium storeMedium = StoreMedium.Disk;
            public MediaType type = MediaType.Image;
            public MediaCategoryType cateType = MediaCategoryType.IndependentMedias;
            public Size resolution;

            public PhotoRecord()
            {
            }

            /// <summary>
            /// Copies the video's identity, file and time fields. The category is fixed to Videos,
            /// and the video's own media type and storage medium replace the defaults.
            /// </summary>
            public void FromVideo(Video video)
            {
                this.id = video.Id;
                this.name = video.Title;
                this.path = video.Path;
                this.filename = video.FileName;
                this.extension = video.Extension;
                this.filesize = video.Size;
                this.addedTime = video.AddedTime;
                this.modifiedTime = video.ModifiedTime;
                this.mimetype = video.MimeType;
                this.type = video.MediaType;
                this.storeMedium = video.StoreMedium;
                this.resolution = video.Resolution;
                this.cateType = MediaCategoryType.Videos;
            }

            /// <summary>
            /// The file name and extension are derived from the node path rather than taken from
            /// separate node fields. Times arrive as UTC values and are converted with
            /// AutoUTCToDateTime.
            /// </summary>
            public void FromNode(ImageNode node)
            {
                this.id = node.id;
                this.name = node.name;
                this.path = node.path;
                this.filename = UnixPath.GetFileName(node.path);
                this.extension = UnixPath.GetExtensionWithoutDot(node.path);
                this.filesize = node.size;
                this.orientation = PacketEnumHelper.ToPhotoOrientation(node.orientation);
                this.addedTime = AndroidUtils.AutoUTCToDateTime(node.addtime);
                this.modifiedTime = AndroidUtils.AutoUTCToDateTime(node.lastmodified);
                this.mimetype = node.mimetype;
            }
            /// <summary>
            /// Derives filename and extension from the path. For example, a path ending in x.png
            /// gives filename x.png and extension png, while size, MIME type and orientation keep
            /// their defaults.
            /// </summary>
            public PhotoRecord(int id, string name, string path, MediaType mediaType, DateTime addedTime, DateTime modifiedTime)
            {
                this.id = id;
                this.name = name;
                this.path = path;
                this.type = mediaType;
                this.filename = UnixPath.GetFileName(path);
                this.extension = UnixPath.GetExtensionWithoutDot(path);
                this.addedTime = addedTime;
                this.modifiedTime = modifiedTime;
            }
            /// <summary>
            /// Only the New and Modified states add fields beyond the id. Any other state, Deleted
            /// included, produces a node carrying just the id.
            /// </summary>
            public ImageNode ToNode(DataItemState state)
            {
                var node = new ImageNode();
                node.id = this.id;
                switch (state)
                {
                    case DataItemState.New:
                        node.path = this.path;
                        node.size = this.filesize;
                        node.orientation = PacketEnumHelper.ToImageOrientation(this.orientation);
                        node.addtime = AndroidUtils.DateTimeToUTC(this.addedTime);
                        node.lastmodified = AndroidUtils.DateTimeToUTC(this.modifiedTime);
                        node.mimetype = this.mimetype;
                        // Falls through so that a New node also receives the name set in the
                        // Modified case.
                        goto case DataItemState.Modified;
                    case DataItemState.Modified:
                        node.name = name;
                        break;
                }
                return node;
            }
        }
    }
}
