/*
 * Models the videos and video folders on an Android device as editable data items whose saves
 * become IQ packet queries sent over a session. VideoFolderList holds folders, and each
 * VideoFolder owns one VideoList of Video items; each Video reaches the device, file manager and
 * session through its folder's VideoManager. Save on either item type builds a query from the
 * item's DataItemState, wraps it in an IQQueryTask subclass and starts it on the owner's session.
 * The response handlers then adjust the record, for example by assigning an id or rebuilding the
 * path. File uploads and scans go through the device file manager, and a shared completion handler
 * loads the media-scan result back into the video.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Text;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;
using UTILS=System.IO;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Folder item whose record holds id, title and path. Its category separates the camera root
    /// (MPMediaRoot) from user folders, and Video reads that category to label its own media as
    /// camera video.
    /// </summary>
    internal class VideoFolder : DataItem<VideoFolder.FolderRecord>, IVideoFolder
    {
        private VideoManager owner;
        private VideoList movies;
        private MediaFolderCategory category;
        /// <summary>
        /// Attribute flags for the folder. Only NewAdded is changed after construction, through
        /// SetNewAdded.
        /// </summary>
        private MediaAttributes attrs;

        /// <summary>
        /// Constructor for a folder made on the PC side. Record.id stays 0 unless the category is
        /// the camera root, and a zero id makes a Deleted save finish locally without a query. The
        /// camera root uses the camera directory as its default and gets id 3; other folders
        /// default to the movies directory.
        /// </summary>
        internal VideoFolder(VideoManager owner, string path, MediaFolderCategory category, MediaAttributes attrs)
        {
            this.owner = owner;
            this.Record.id = 0;

            string defpath;
            if (category == MediaFolderCategory.MPMediaRoot)
            {
                defpath = owner.Device.StorageInfos.ANDROID_DIRECTORY_CAMERA;
                Record.id = 3;
            }
            else
            {
                defpath = owner.Device.StorageInfos.ANDROID_DIRECTORY_MOVIES;
            }

            // There are three cases. An empty path becomes the default directory. A bare name such
            // as "Clips" goes under the default, giving "<movies dir>/Clips". A path that has a
            // directory part is kept as given.
            if (string.IsNullOrEmpty(path))
            {
                Record.path = path = defpath;
            }
            else if (string.IsNullOrEmpty(UTILS.UnixPath.GetDirectoryName(path)))
            {
                Record.path = UTILS.UnixPath.Combine(defpath, path);
            }
            else
            {
                Record.path = path;
            }

            // The title comes from the local path variable, so for an empty input it is the last
            // segment of the default directory, and for "Clips" it is "Clips".
            this.Record.title = UTILS.UnixPath.GetFileName(path);
            this.category = category;
            this.attrs = attrs;
            movies = new VideoList(this);
        }

        /// <summary>
        /// Constructor for a folder reported by the device. Id and title come from the node. The
        /// folder counts as the camera root when its id equals the DCIM category id or its path
        /// matches the camera directory ignoring case. Both branches set the same attributes; only
        /// the category differs.
        /// </summary>
        internal VideoFolder(VideoManager owner, MediaFolderNode node, string path, MediaFolderCategory category)
        {
            this.owner = owner;

            Record.FromNode(node, path);
            if (Record.id == AndroidConfiger.DCIM_CATGORY_ID || string.Equals(path, owner.Device.StorageInfos.ANDROID_DIRECTORY_CAMERA, StringComparison.OrdinalIgnoreCase))
            {
                this.category = MediaFolderCategory.MPMediaRoot;
                this.attrs = MediaAttributes.Selected | MediaAttributes.CanPlayToAudio | MediaAttributes.CanPlayToVideo;
            }
            else
            {
                this.category = MediaFolderCategory.MPMediaUser;
                this.attrs = MediaAttributes.Selected | MediaAttributes.CanPlayToAudio | MediaAttributes.CanPlayToVideo;
            }
            movies = new VideoList(this);
        }

        /// <summary>
        /// Sets or clears only the NewAdded bit and leaves the other flags as they are.
        /// </summary>
        public void SetNewAdded(bool newAdded)
        {
            if (newAdded)
            {
                attrs |= MediaAttributes.NewAdded;
            }
            else
            {
                attrs &= ~MediaAttributes.NewAdded;
            }
        }

        /// <summary>
        /// Always returns null, so callers must handle a null task here.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size imageSize, SyncCompletedHandler completed, object userState)
        {
            /* 安卓不支持该功能 */
            return null;
        }

        /* 实现文件夹的Save接口，保存子对象VideoList均不需实现Save */
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            // The task is started on the owner's session only when GetSaveTask produced one.
            // Otherwise null is returned and nothing was sent.
            var query = GetSaveTask(completed, userState);
            if (query != null)
            {
                query.Start(owner.Session);
            }

            return query;
        }

        /// <summary>
        /// Chooses the query from the item state. A Deleted folder with id 0 was never on the
        /// device, so it accepts the changes and reports Ok/Delete at once, returning null. Created
        /// sends an add. Modified sends a rename, but only when the id is nonzero. Any other state
        /// returns null.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask result = null;
            switch (base.ItemState)
            {
                case DataItemState.Deleted:
                    if (Id != 0)
                    {
                        result = GetSaveTask(FileAction.remove, OnDeleted, completed, userState);
                    }
                    else
                    {
                        AcceptChanges();
                        if (completed != null)
                        {
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Ok, 0, string.Empty, SyncItemAction.Delete));
                        }
                    }
                    break;
                case DataItemState.Created:
                    result = GetSaveTask(FileAction.add, OnSaveChanged, completed, userState);
                    break;
                case DataItemState.Modified:
                    if (Id != 0)
                    {
                        // The rename source is OriginalRecord.path because the Title setter has
                        // already rewritten Record.path to the new name.
                        var query = new IQPacket(IQPacketType.set, new RenameFileQuery(OriginalRecord.path, Title));
                        result = new VideoFolderRenameIQQueryTask(this, query, OnModify, completed, userState);
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds the add or remove packet for this folder's current Path and wraps it in a
        /// DataItemIQQueryTask, which receives the given response handler and caller callback.
        /// </summary>
        private IQQueryTask GetSaveTask(FileAction action,  IQResponseEventHandler response, SyncItemCompletedHandler completed, object userState)
        {
            var query = new IQPacket(IQPacketType.set, new CreateFileQuery(action, Path, true));
            return new DataItemIQQueryTask(this, query, response, completed, userState);
        }

        /// <summary>
        /// After an add, the folder gets a random id in [1, int.MaxValue), so it is nonzero. This
        /// lets later Modified and Deleted saves send queries. The generator is seeded from a fresh
        /// Guid's hash, and the id is set whenever this handler runs.
        /// </summary>
        private void OnSaveChanged(object sender, IQResponseEventArgs e)
        {
            Record.id = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
        }

        private void OnModify(object sender, IQResponseEventArgs e)
        {
            /* nothing to do */
        }

        private void OnDeleted(object sender, IQResponseEventArgs e)
        {
            /* nothing to do */
        }

        internal VideoManager Owner { get { return this.owner; } }
        object IObjectIdKeyDataItem.Id { get { return Record.id; } }
        public int Id { get { return Record.id; } }

        /// <summary>
        /// Setting a different title also replaces the last path segment and keeps the directory,
        /// so "/a/Old" with title "New" becomes "/a/New". Setting the same value changes nothing.
        /// </summary>
        public string Title { get { return Record.title; } set { if (value != Record.title) { Record.title = value; Record.path = UTILS.UnixPath.Combine(UTILS.UnixPath.GetDirectoryName(Record.path), value); }  } }
        public string Path { get { return Record.path; } }

        public MediaFolderCategory Category { get { return category; } }
        public MediaFolderKind Kind { get { return MediaFolderKind.VideoFolder; } }
        
        public bool IsNewAdded { get { return ((attrs & MediaAttributes.NewAdded) == MediaAttributes.NewAdded); } }
        public MediaAttributes Attributes { get { return attrs; } }

        public VideoList Items { get { return movies; } }
        IVideoList IVideoFolder.Items { get { return movies; } }
        #region Private members

        /// <summary>
        /// Record type used by the DataItem base. Its previous copy, OriginalRecord, supplies the
        /// old path for renames.
        /// </summary>
        public class FolderRecord : DataRecord
        {
            public int id;
            public string title;
            public string path;

            /// <summary>
            /// Copies id and name from the device node. The path is passed in separately and is not
            /// read from the node.
            /// </summary>
            public void FromNode(MediaFolderNode node, string path)
            {
                this.id = node.id;
                this.title = node.name;
                this.path = path;
            }
        }

        #endregion
    }

    /// <summary>
    /// A single video file on the device. It links its folder for device access and keeps transfer
    /// and new-item flags in attrs, outside the record.
    /// </summary>
    internal class Video : DataItem<Video.VideoRecord>, IVideo, IAndroidFileMedia
    {
        private VideoFolder folder;
        /// <summary>
        /// Default flags. NewAdded is added only by the local-creation constructor, and Transfering
        /// only while Put runs.
        /// </summary>
        private MediaAttributes attrs = MediaAttributes.Selected | MediaAttributes.CanPlayToAudio | MediaAttributes.CanPlayToVideo;
        /// <summary>
        /// Builds the record from a device node. The early return after labelling camera folders as
        /// VideoCamera skips the plain Video assignment; other folders get Video.
        /// </summary>
        public Video(VideoFolder folder, VideoNode node)
        {
            this.folder = folder;
            this.Record = new VideoRecord(node);

            /* 判断是否是照相机 */
            if (folder.Category == MediaFolderCategory.MPMediaRoot)
            {
                Record.cateType = MediaCategoryType.VideoCamera;
                return;
            }

            Record.cateType = MediaCategoryType.Video;
        }

        /// <summary>
        /// Constructor for a video not yet on the device; VideoList passes id 0. File name and
        /// extension come from the path, so ".../clip.mp4" gives "clip.mp4" and "mp4". The item is
        /// flagged NewAdded.
        /// </summary>
        public Video(VideoFolder folder, int id, string name, string path,
                        DateTime addedTime, DateTime modifiedTime)
        {
            this.folder = folder;
            this.Record.id = id;
            this.Record.name = name;
            this.Record.path = path;
            this.Record.filename = UTILS.UnixPath.GetFileName(path);
            this.Record.extension = UTILS.UnixPath.GetExtensionWithoutDot(path);
            this.Record.addedTime = addedTime;
            this.Record.modifyTime = modifiedTime;

            /* 判断是否是照相机 */
            if (folder.Category == MediaFolderCategory.MPMediaRoot)
            {
                Record.cateType = MediaCategoryType.VideoCamera;
            }

            attrs |= MediaAttributes.NewAdded;
        }

        /// <summary>
        /// Merges a media-scan result. Name and path are overwritten only when non-empty, so local
        /// values survive blank fields. Duration arrives in milliseconds and is stored in seconds,
        /// so 90500 becomes 90.5.
        /// </summary>
        public void Load(MediaScanResponse.MediaNode node)
        {
            Record.id = node.id;
            if (!string.IsNullOrEmpty(node.name))
            {
                Record.name = node.name;
            }
            if (!string.IsNullOrEmpty(node.path))
            {
                Record.path = node.path;
                Record.filename = UTILS.UnixPath.GetFileName(node.path);
                Record.extension = UTILS.UnixPath.GetExtensionWithoutDot(node.path);
            }

            Record.filesize = node.size;
            Record.duration = node.duration / 1000.0;
            Record.resolution = AndroidUtils.ResolutionFromString(node.resolution);
            Record.addedTime = AndroidUtils.AutoUTCToDateTime(node.addtime);
            Record.modifyTime = AndroidUtils.AutoUTCToDateTime(node.lastmodified);

            if (folder.Category == MediaFolderCategory.MPMediaRoot)
            {
                Record.cateType = MediaCategoryType.VideoCamera;
            }
        }

        /// <summary>
        /// Replaces the whole record from the node, then clears NewAdded and accepts changes, so
        /// the item reads as unchanged afterwards.
        /// </summary>
        public void Load(VideoNode node)
        {
            Record = new VideoRecord(node);
            if (folder.Category == MediaFolderCategory.MPMediaRoot)
            {
                Record.cateType = MediaCategoryType.VideoCamera;
            }
            /* 清除新增属性 */
            attrs &= ~MediaAttributes.NewAdded;
            AcceptChanges();
        }

        /// <summary>
        /// Any accepted change also clears NewAdded, so a committed video is never shown as new.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            ResetNewAdded();
        }

        public void ResetNewAdded()
        {
            this.attrs &= ~MediaAttributes.NewAdded;
        }

        /// <summary>
        /// Starts the task on the session reached through folder and owner. It returns null when
        /// GetSaveTask has nothing to send.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            var query = GetSaveTask(completed, userState);
            if (query != null)
            {
                query.Start(folder.Owner.Session);
            }

            return query;
        }

        /// <summary>
        /// A Deleted video with a nonzero id sends a media remove. With id 0 it has no
        /// media-library entry, so on a local connection the file is deleted by path; then changes
        /// are accepted and Ok/Delete is reported at once. Modified sends an update only with a
        /// nonzero id. Created and other states return null; new files reach the device through
        /// Put.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (base.ItemState)
            {
                case DataItemState.Deleted:
                    if (Id != 0)
                    {
                        return GetSaveTask(MediaAction.remove, OnDeleted, completed, userState);
                    }
                    else if (folder.Owner.Device.Connection.IsLocalConnection)
                    {
                        folder.Owner.Device.FileManager.Delete(this.Path);
                    }

                    AcceptChanges();
                    if (completed != null)
                    {
                        completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Ok, 0, string.Empty, SyncItemAction.Delete));
                    }

                    break;
                case DataItemState.Modified:
                    if (Id != 0)
                    {
                        return GetSaveTask(MediaAction.update, OnSaveChanged, completed, userState);
                    }
                    break;
            }

            return null;
        }

        private void OnDeleted(object sender, IQResponseEventArgs e)
        {
            /* 从手机端库里删除，反回非法URI, 应该是安卓应用逻辑或安卓媒体库的问题 */
            if (e.State == IQResponseType.error)
            {
                string errorText = e.ErrorText;
                if (!string.IsNullOrEmpty(errorText))
                {
                    bool notfound = errorText.StartsWith("content://", StringComparison.InvariantCultureIgnoreCase) && errorText.EndsWith(" not found");
                    if (notfound)
                    {
                        e.State = IQResponseType.response;
                        this.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Serialises the record for the current state (see ToNode) and wraps it in a VideoQuery
        /// with the given media action.
        /// </summary>
        private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler response, SyncItemCompletedHandler completed, object userState)
        {
            var node = Record.ToNode(ItemState);
            var query = new IQPacket(IQPacketType.set, new VideoQuery(action, node));
            return new DataItemIQQueryTask(this, query, response, completed, userState);
        }

        /* 更新媒体库的返回 */
        private void OnSaveChanged(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                string ext = UTILS.UnixPath.GetExtension(Record.path);
                string path = UTILS.UnixPath.Combine(UTILS.UnixPath.GetDirectoryName(Record.path), UTILS.UnixPath.ChangeExtension(Record.name, ext));
                if (path != Record.path)
                {
                    base.BeginEdit();
                    Record.path = path;
                    base.EndEdit();
                    this.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Flags the video as transferring and copies size and extension from the source before
        /// uploading. The Extension setter also updates file name, path and MIME type, so the
        /// upload targets the path with the source's extension.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            attrs |= MediaAttributes.Transfering;
            /* 必须预先设置这个值才能得到正确的MIMETYPE */
            this.Record.filesize = source.Length;
            this.Extension = source.GetFileExtension();

            SyncCompletedHandler handler = OnAddCompleted;
            // Delegate combination runs OnAddCompleted before the caller's handler, so the record
            // is already refreshed when the caller is notified.
            handler += completed;

            var query = folder.Owner.Device.FileManager.PutMediaFile(this.Path, source, handler, userState);
            return query;
        }

        /// <summary>
        /// Clears NewAdded and Transfering whatever the result. Only on Ok, and while the item is
        /// still attached, does it load any media-scan node from the response and accept changes.
        /// </summary>
        private void OnAddCompleted(object sender, SyncCompletedEventArgs e)
        {
            attrs &= ~MediaAttributes.NewAdded;
            attrs &= ~MediaAttributes.Transfering;

            if (e.Result == SyncResult.Ok && ItemState != DataItemState.Detached)
            {
                var result = e.Response as IQResponsePacket;
                if (result != null)
                {
                    var media = result.GetResponse<MediaScanResponse>();
                    if ((media != null) && (media.mediascanner != null))
                    {
                        Load(media.mediascanner);
                    }
                }
                AcceptChanges();
            }
        }

        /// <summary>
        /// Asks the device to scan this path and reuses OnAddCompleted, so a scan refreshes the
        /// record the same way an upload does.
        /// </summary>
        public IAsyncTask Scan(SyncCompletedHandler completed, object userState)
        {
            SyncCompletedHandler handler = OnAddCompleted;
            handler += completed;
            return folder.Owner.Device.FileManager.MediaFileScan(this.Path, handler, userState);
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // Passes id, path and media type so the file manager can locate the media for the
            // thumbnail.
            return folder.Owner.Device.FileManager.GetThumbnail(this.Id, resolution, this.Path, storage, this.MediaType, completed, userState);
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return folder.Owner.Device.FileManager.GetFile(this.Path, storage, completed, userState);
        }

        /// <summary>
        /// Opens a stream on the device file at the current Path with the given access mode and
        /// options.
        /// </summary>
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
            // Returns a consumer for this video on the device; the buffered argument is not passed
            // on.
            return new FileMediaConsumer(folder.Owner.Device, this, true);
        }

        public VideoFolder Folder { get { return folder; } }

        object IObjectIdKeyDataItem.Id { get { return Record.id; } }
        public int Id { get { return Record.id; } }
        /// <summary>
        /// True while the id is still 0, that is, before a scan or device load has assigned one.
        /// </summary>
        public bool IsUploading { get { return Record.id == 0; } }

        public string Title { get { return Record.name; } set { Record.name = value; } }

        public string FileName { get { return Record.filename; } }
        /// <summary>
        /// Null, empty or unchanged values are ignored. Otherwise extension, file name, path and
        /// MIME type change together, so "a.avi" set to "mp4" becomes "a.mp4" in both the name and
        /// the path.
        /// </summary>
        public string Extension { get { return Record.extension; } set { if (!string.IsNullOrEmpty(value) && value != Record.extension) {Record.extension = value; Record.filename = UTILS.UnixPath.ChangeExtension(Record.filename, value); Record.path = UTILS.UnixPath.ChangeExtension(Record.path, value); Record.mimetype = ZALRELIN.Common.MimeTypes.MimeTypeByExtension(value); } } }
        public string Path { get { return Record.path; } set { Record.path = value; } }
        public long Size { get { return Record.filesize; } set { Record.filesize = value; } }
        public DateTime AddedTime { get { return Record.addedTime; } }
        public DateTime ModifiedTime { get { return Record.modifyTime; } }

        public double Duration { get { return Record.duration; } }
        public Size Resolution { get { return Record.resolution; } }

        public StoreMedium StoreMedium { get { return Record.storeMedia; } }
        public MediaType MediaType { get { return Record.type; } }
        public MediaAttributes Attributes { get { return attrs; } }
        public MediaCategoryType Category { get { return Record.cateType; } set { Record.cateType = value; } }
        public string MimeType { get { return Record.mimetype; } }

        /// <summary>
        /// Music tags do not apply to video: the getters return fixed empty or zero values and the
        /// setters discard input.
        /// </summary>
        public string Artist { get { return string.Empty; } set { } }
        public string Album { get { return string.Empty; } set { } }
        public string Genre { get { return string.Empty; } set { } }
        public int Year { get { return 0; } set { } }

        #region private members
        /// <summary>
        /// Data copied and compared by the DataItem base. The name field is the editable title,
        /// separate from the on-disk filename.
        /// </summary>
        public class VideoRecord : DataRecord
        {
            public int id;
            /* 显示的名称，可修改 */
            public string name;
            public string filename;
            public string extension;
            public string path;
            public long filesize;
            public DateTime addedTime;
            public DateTime modifyTime;

            public MediaType type = MediaType.Video;
            /* MpMediaType */
            public MediaCategoryType cateType = MediaCategoryType.Video;
            public double duration;
            public Size resolution;
            public StoreMedium storeMedia;
            public string mimetype;

            public VideoRecord() { }

            /// <summary>
            /// Extension is taken with its leading dots trimmed. Duration is converted from
            /// milliseconds to seconds and the storage medium is set to Device. The last assignment
            /// leaves cateType as Video, so camera labelling comes from the Video constructor and
            /// Load checks of the folder category.
            /// </summary>
            public VideoRecord(VideoNode node)
            {
                this.id = node.id;
                this.name = node.name;
                this.path = node.path;
                this.filename = UTILS.UnixPath.GetFileName(node.path);
                this.extension = UTILS.UnixPath.GetExtension(node.path).TrimStart('.');
                this.filesize = node.size;
                if (node.folder != null && node.folder.id == AndroidConfiger.DCIM_CATGORY_ID)
                {
                    this.cateType = MediaCategoryType.VideoCamera;
                }
                this.duration = node.duration / 1000.0;
                this.resolution = AndroidUtils.ResolutionFromString(node.resolution);
                this.storeMedia = StoreMedium.Device;
                this.addedTime = AndroidUtils.AutoUTCToDateTime(node.addtime);
                this.modifyTime = AndroidUtils.AutoUTCToDateTime(node.lastmodified);
                this.mimetype = node.mimetype;
                this.cateType = MediaCategoryType.Video;
            }

            /// <summary>
            /// Only the id is always set. Created adds path, size, duration in milliseconds (90.5
            /// becomes 90500), resolution and times, then falls through so that Created and
            /// Modified both send the name. Any other state, including Deleted, sends only the id.
            /// </summary>
            public VideoNode ToNode(DataItemState state)
            {
                var node = new VideoNode();
                node.id = this.id;
                switch (state)
                {
                    case DataItemState.Created:
                        node.path = this.path;
                        node.size = this.filesize;
                        node.duration = (long)(this.duration * 1000);
                        node.resolution = AndroidUtils.ResolutionToString(this.resolution);
                        node.addtime = AndroidUtils.DateTimeToUTC(this.addedTime);
                        node.lastmodified = AndroidUtils.DateTimeToUTC(this.modifyTime);
                        goto case DataItemState.Modified;
                    case DataItemState.Modified:
                        node.name = this.name;
                        break;
                }
                return node;
            }
        }
        #endregion
    }

    /// <summary>
    /// List of a manager's video folders with lookup by path and a camera folder that is created on
    /// demand.
    /// </summary>
    internal class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
    {
        private VideoManager owner;

        internal VideoFolderList(VideoManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Separators are normalised before the folder is built, so path splitting in VideoFolder
        /// sees Unix form. The new folder carries NewAdded and is added through the list's Add.
        /// </summary>
        public IVideoFolder Add(string path, MediaFolderCategory category)
        {
            path = UTILS.UnixPath.ReplaceDirectorySeparatorChars(path);
            var video = new VideoFolder(owner, path, category, MediaAttributes.Selected | MediaAttributes.CanPlayToAudio | MediaAttributes.CanPlayToVideo | MediaAttributes.NewAdded);
            this.Add(video);
            return video;
        }

        /// <summary>
        /// Returns the first folder whose category is MPMediaRoot. If there is none, it creates one
        /// at "&lt;card root&gt;/DCIM/Camera" (id 3), adds it with ListAdd and accepts changes, so
        /// it is not pending as a new folder to save.
        /// </summary>
        public VideoFolder CameraFolder
        {
            get
            {
                foreach (VideoFolder folder in this)
                {
                    if (folder.Category == MediaFolderCategory.MPMediaRoot)
                    {
                        return folder;
                    }
                }

                /* 自动添加 */
                VideoFolder video = new VideoFolder(owner, UTILS.UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, "DCIM", "Camera"), MediaFolderCategory.MPMediaRoot, MediaAttributes.Selected | MediaAttributes.CanPlayToAudio | MediaAttributes.CanPlayToVideo);
                ListAdd(video);
                video.AcceptChanges();
                return video;
            }
        }

        IVideoFolder IVideoFolderList.CameraFolder { get { return CameraFolder; } }

        /// <summary>
        /// Compares paths ignoring case and returns the first match, or null when none match.
        /// </summary>
        public VideoFolder Find(string path)
        {
            foreach (VideoFolder folder in this)
            {
                if (string.Compare(folder.Path, path, true) == 0)
                {
                    return folder;
                }
            }
            return null;
        }

        IVideoFolder IVideoFolderList.Find(string path)
        {
            return Find(path);
        }
    }

    /// <summary>
    /// Videos of one folder. Commits bubble up as a version change of the manager's folder list.
    /// </summary>
    internal class VideoList : DataItemList<Video, IVideo>, IVideoList
    {
        private VideoFolder folder;

        public VideoList(VideoFolder folder)
        {
            this.folder = folder;
        }


        /// <summary>
        /// Each committed video bumps the folder list version, so observers of the folder list see
        /// a change.
        /// </summary>
        protected override void OnItemCommited(DataItemCommitEventArgs e)
        {
            base.OnItemCommited(e);
            ((DataItemListInternal)folder.Owner.Folders).IncVersion();
        }

        /* 添加视频并建立默认Item */
        public IVideo Add(string fileName)
        {
            return Add(fileName, MediaCategoryType.Video);
        }

        /* 添加视频并建立默认Item */
        public IVideo Add(string fileName, MediaCategoryType category)
        {
            if (Path.GetPathRoot(fileName).Contains(":"))
            {
                fileName = UTILS.UnixPath.GetFileName(fileName);
            }

            fileName = CheckTrimAutoIncreaceFileName(fileName);

            string path = UTILS.UnixPath.Combine(folder.Path, fileName);
            Video video = new Video(folder, 0, UTILS.UnixPath.GetFileNameWithoutExtension(fileName), path, DateTime.Now, DateTime.Now);
            base.Add(video);
            return video;
        }

        /// <summary>
        /// Names of at most 255 UTF-8 bytes are returned unchanged, with no duplicate check. A
        /// longer name is cut to 255 minus the extension's byte count and the extension is
        /// re-appended, so ".mp4" keeps the first 251 bytes. While that name exists in the list,
        /// "(n)" is inserted and the byte prefix shrinks by its length; "(1)" leaves 248 bytes.
        /// </summary>
        public string CheckTrimAutoIncreaceFileName(string fileName)
        {
            /* 判断文件名够不够长 */
            string result = fileName;
            byte[] utfname = UTF8Encoding.UTF8.GetBytes(fileName);
            if (utfname.Length > 255)
            {
                string ext = UTILS.UnixPath.GetExtension(fileName);
                string pure = UTILS.UnixPath.GetFileNameWithoutExtension(fileName);

                int extlength = UTF8Encoding.UTF8.GetByteCount(ext);

                /* 截断 */
                result = UTF8Encoding.UTF8.GetString(utfname, 0, 255 - extlength) + ext;
                int idx = 1;
                while (Contains(result))
                {
                    var ins = string.Format("({0})", idx);
                    if (utfname.Length + ins.Length > 255)
                    {
                        result = UTF8Encoding.UTF8.GetString(utfname, 0, 255 - ins.Length - extlength) + ins + ext;
                    }
                    else
                    {
                        result = pure + ins + ext;
                    }

                    idx++;
                }
            }

            return result;
        }

        /// <summary>
        /// Matches file names ignoring case and returns false for an empty list.
        /// </summary>
        public bool Contains(string fileName)
        {
            foreach (IVideo item in this)
            {
                if (string.Equals(item.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Async task that sends one IQ packet on a session and forwards progress and completion to the
    /// AsyncTask base. Subclasses can replace the response handling or the packet.
    /// </summary>
    class IQQueryTask : AsyncTask
    {
        protected Session session;

        protected IQPacket query;
        private IQResponseEventHandler iqcompleted;
        private SyncPageReadHandler pageCompleted;

        /* Async work stage weight: how much weight of this stage within Async Task */
        internal int progressWeight = 100;

        public IQQueryTask(IQPacket query, IQResponseEventHandler completed, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed2, object userState, 
                            int progressWeight)
            : base(completed2, userState)
        {
            this.query = query;
            this.iqcompleted = completed;
            this.pageCompleted = pageCompleted;
            this.progressWeight = progressWeight;
        }

        public IQQueryTask(IQPacket query, IQResponseEventHandler completed, SyncCompletedHandler completed2, object userState)
            : base(completed2, userState)
        {
            this.query = query;
            this.iqcompleted = completed;
        }

        /// <summary>
        /// This overload passes no completion handler to the base and assigns userState directly.
        /// </summary>
        public IQQueryTask(IQPacket query, IQResponseEventHandler completed, object userState)
        {
            this.iqcompleted = completed;
            this.query = query;
            this.userState = userState;
        }

        public IQQueryTask(IQPacket query, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.query = query;
        }

        /* Start with a internal iq handler to do async work */
        public IAsyncTask Start(Session session)
        {
            return Start(session, null);
        }

        /* Start with provided iq handler */
        public virtual IAsyncTask Start(Session session, IQResponseEventHandler handler)
        {
            this.State = AsyncTaskState.Running;
            this.session = session;
            IIQAsyncResult result;
            if (handler != null)
            {
                result = session.SendIQPacket(Query, handler, pageCompleted, OnCompleted, userState);
            }
            else
            {
                /* internal iq handler used */
                result = session.SendIQPacket(Query, OnIQCompleted, pageCompleted, OnCompleted, userState);
            }
            result.ProgressChanged += OnProgress;
            return result;
        }

        /// <summary>
        /// Sends and waits only when a session is set and the task is still Ready. A task already
        /// started with Start is Running, so the packet is not sent twice; in any other case it
        /// returns true without sending.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            if ((session != null) && (this.State == AsyncTaskState.Ready))
            {
                //Start the task with internal packet handler
                var result = session.SendIQPacket(Query, OnIQCompleted, pageCompleted, OnCompleted, userState);
                result.ProgressChanged += OnProgress;
                return base.WaitTaskDone(result);
            }
            return true;
        }

        /// <summary>
        /// Invokes the response handler given at construction, if any. Subclasses override this to
        /// act on the response.
        /// </summary>
        protected internal virtual void OnIQCompleted(object sender, IQResponseEventArgs e)
        {
            if (iqcompleted != null)
            {
                iqcompleted(sender, e);
            }
        }

        /* 传递进度 */
        protected void OnProgress(object sender, ProgressChangedEventArgs e)
        {
            base.OnProgress(e);
        }

        /// <summary>
        /// Completes the base task with the session's completion arguments, which triggers the
        /// caller's SyncCompletedHandler.
        /// </summary>
        private void OnCompleted(object sender, SyncCompletedEventArgs e)
        {
            base.Complete(e);
        }

        /// <summary>
        /// Virtual so subclasses can supply the packet; Start and OnWork both read it through this
        /// property.
        /// </summary>
        public virtual IQPacket Query
        {
            get
            {
                return query;
            }
        }
    }
}
