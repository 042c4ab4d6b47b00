/*
 * Represents one audio file on an Android device, holding its metadata in a MusicRecord and its
 * media flags in attrs. The record is filled from an AudioNode with its album, artist and genre
 * categories, or from a MediaScanResponse node that arrives after a Put or Scan. ToNode turns the
 * record back into an AudioNode for update and remove queries. File transfer, streams and
 * thumbnails go through the owner's device FileManager. Saves run as IQ query tasks on the owner's
 * session, and their response handlers settle pending changes with AcceptChanges.
 */
namespace ZALRELIN.Device.Android
{
    using BaseDevice;
    using Connection;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Serialization;
    using ZALRELIN.Common;
    
using ZALRELIN.Device.Android.Protocols.Packets;

    /// <summary>
    /// Keeps the owning MusicManager and the attribute flags, and reads and writes its metadata
    /// through the Record it gets from the DataItem base.
    /// </summary>
    class Music : DataItem<Music.MusicRecord>, IAudio, IAndroidFileMedia
    {
        #region MusicRecord Class
        /// <summary>
        /// Holds the metadata as public fields. A new record is local storage, mp3 type and music
        /// category until something changes those fields.
        /// </summary>
        public class MusicRecord : DataRecord
        {
            public int id;
            public string name;
            public string filename;
            public string extension;
            public string path;
            public double duration;
            public long fileSize;
            public string mimeType;
            public DateTime addedTime;
            public DateTime modifiedTime;            
            public StoreMedium storeMedium = StoreMedium.local;
            public MediaType type = MediaType.mp3;
            public MediaCategoryType cateType = MediaCategoryType.music;

            public string album;
            public string artist;
            public string genre;
            public int year;

            public MusicRecord() : base()
            {
            }

            /// <summary>
            /// Builds a record for a file that is not yet on the device, taking filename and
            /// extension from path rather than from name.
            /// </summary>
            public MusicRecord(int newId, string name, string path, DateTime addedTime, DateTime modifiedTime): this()
            {
                this.id = newId;
                this.name = name;
                this.path = path;

                this.filename = System.IO.UnixPath.GetFileName(path);
                this.extension = System.IO.UnixPath.GetExtensionWithoutDot(path);

                this.addedTime = addedTime;
                this.modifiedTime = modifiedTime;
            } 

            /// <summary>
            /// Copies a device listing entry into the record. The duration is divided by 1000,
            /// which is the reverse of the scaling ToNode applies. A null category gives an empty
            /// string, but a category whose title was "&lt;unknown&gt;" has a null Title, so null
            /// is stored.
            /// </summary>
            internal void FromNode(AudioNode node, MusicCategory album, MusicCategory artist, MusicCategory genre)
            {
                this.id = node.id;
                this.name = node.name;
                this.duration = node.duration/1000;

                this.fileSize = node.filesize;
                this.addedTime = AndroidUtils.AutoUTCToDateTime(node.addtime);
                this.modifiedTime = AndroidUtils.AutoUTCToDateTime(node.lastmodified);

                this.album = album != null ? album.Title : string.Empty;
                this.artist = artist != null ? artist.Title : string.Empty;
                this.genre = genre != null ? genre.Title : string.Empty;
                this.year = node.year;
                this.mimeType = node.mimetype;

                // Path parsing runs last and inside the try, so a failure is only logged and the
                // fields set above stay as assigned.
                try
                {
                    this.path = node.path;
                    this.filename = System.IO.UnixPath.GetFileName(node.path);
                    // An empty device name falls back to the file name from the path, without its
                    // extension.
                    if (string.IsNullOrEmpty(node.name))
                    {
                        this.name = System.IO.UnixPath.GetFileNameWithoutExtension(node.path);
                    }
                    this.extension = System.IO.UnixPath.GetExtension(node.path).TrimStart(new char[]{'.'});
                }
                catch (Exception e)
                {
                    Loger.WriteLine("Music From Node error:", e);
                }
            }

            /// <summary>
            /// Merges a media scan result into the record. Numeric values overwrite only when
            /// positive, and name and path only when non-empty, so a sparse response keeps earlier
            /// values such as the fileSize set by Put.
            /// </summary>
            internal void FromNode(MediaScanResponse.MediaNode node)
            {
                this.id = node.id;
                if (node.duration > 0)
                {
                    // The 1000d divisor keeps the fraction: 2500 becomes 2.5.
                    this.duration = node.duration / 1000d;
                }
                if (node.size > 0)
                {
                    this.fileSize = node.size;
                }
                if (node.addtime > 0)
                {
                    this.addedTime = AndroidUtils.AutoUTCToDateTime(node.addtime);
                }
                if (node.lastmodified > 0)
                {
                    this.modifiedTime = AndroidUtils.AutoUTCToDateTime(node.lastmodified);
                }
                
                // The device's "<unknown>" placeholder is stored as an empty string, so it is
                // never kept as a real category name.
                this.album = node.album !=null && node.album.name != "<unknown>" ?node.album.name:string.Empty;
                this.artist = node.artist !=null && node.artist.name != "<unknown>" ?node.artist.name:string.Empty;
                this.genre = node.genre != null && node.genre.name != "<unknown>" ? node.genre.name : string.Empty;
                this.year = node.year;
                this.mimeType = node.mediatype;
                if (!string.IsNullOrEmpty(node.name))
                {
                    this.name = node.name;
                }

                if (!string.IsNullOrEmpty(node.path))
                {
                    try
                    {
                        this.path = node.path;
                        this.extension = System.IO.UnixPath.GetExtension(node.path).TrimStart(new char[]{'.'});
                    }
                    catch (Exception e)
                    {
                        Loger.WriteLine("FromNode2", e);
                    }
                }
            }

            /// <summary>
            /// Builds the outgoing node from the item state. Added fills the file fields and then
            /// falls through to Modified for name, categories and year. Any other state, such as
            /// Removed, sends only the id.
            /// </summary>
            public AudioNode ToNode(DataItemState state)
            {
                AudioNode node = new AudioNode();
                node.id = this.id;

                switch (state)
                {
                    case DataItemState.Added:
                    {
                        node.name = this.name;
                        node.path = this.path;
                        // The cast applies to duration before the multiply, so 2.5 seconds becomes
                        // 2 and then 2000.
                        node.duration = (long)this.duration*1000;
                        node.size = this.fileSize;
                        node.addtime = AndroidUtils.DateTimeToUTC(this.addedTime);
                        node.lastmodified = AndroidUtils.DateTimeToUTC(this.modifiedTime);                        
                        node.mimetype = this.mimeType;
                        goto case DataItemState.Modified;
                    }
                    case DataItemState.Modified:
                    {
                        node.name = this.name;
                        
                        // A null field leaves the node's category unset, while an empty string
                        // still sends a category node with an empty name.
                        if (this.album != null) 
                        {
                            node.album = new MediaCategoryNode();
                            node.album.name = this.album;
                        }

                        if (this.artist != null) 
                        {
                            node.artist = new MediaCategoryNode();
                            node.artist.name = this.artist;
                        }

                        if (this.genre != null) 
                        {
                            node.genre = new MediaCategoryNode();
                            node.genre.name = this.genre;
                        }                        
                        node.year = this.year;
                        break;
                    }
                }
                return node;
            }
        }

        #endregion MusicRecord Class

        /// <summary>
        /// Supplies the Device for file operations and the Session on which save tasks start.
        /// </summary>
        private MusicManager owner;
        /// <summary>
        /// Default capability flags. The new-item constructor adds IsNew, Put adds
        /// PutContentChanged, and OnAddCompleted clears both.
        /// </summary>
        private MediaAttributes attrs = MediaAttributes.CanCopyAnywhere|MediaAttributes.CanDelete|
                                        MediaAttributes.CanReadThumbnail|MediaAttributes.CanWriteThumbnail;
        /// <summary>
        /// Wraps an entry already listed on the device.
        /// </summary>
        internal Music(MusicManager owner, AudioNode node, MusicCategory album, MusicCategory artist, MusicCategory genre)            
        {
            this.owner = owner;
            this.Load(node, album, artist, genre);
        }

        internal void Load(AudioNode node, MusicCategory album, MusicCategory artist, MusicCategory genre)
        {
            this.Record.FromNode(node, album, artist, genre);
        }

        internal void Load(MediaScanResponse.MediaNode node)
        {
            this.Record.FromNode(node);
        }

        /// <summary>
        /// Creates an item that exists only locally so far and marks it IsNew until a put completes
        /// or changes are accepted.
        /// </summary>
        internal Music(MusicManager owner, int newId, string fileName, string path, DateTime addedTime, DateTime modifiedTime): base()        
        {
            this.owner = owner;
            Record = new MusicRecord(newId, fileName, path, addedTime, modifiedTime);
            this.attrs |= MediaAttributes.IsNew;
        }

        /// <summary>
        /// Size and Extension are set before the upload because the Extension setter also rewrites
        /// Path, which is the destination. A multicast delegate runs its handlers in order, so
        /// OnAddCompleted updates the record before the caller's handler sees it.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, Object userState)
        {
            this.Record.fileSize = source.Length;
            this.Extension = source.GetFileExtension();
            this.attrs |= MediaAttributes.PutContentChanged;
            
            return this.owner.Device.FileManager.PutMediaFile(this.Path, source, 
                                                               new SyncCompletedHandler(this.OnAddCompleted)+completed,
                                                               userState);
        }

        /// <summary>
        /// Shared by Put and Scan. It reloads the record from the scan data in the response.
        /// </summary>
        private void OnAddCompleted(Object sender, SyncCompletedEventArgs e)
        {
            //Tips: resets the attributes of putting media file no matter whether success
            this.attrs &= ~MediaAttributes.IsNew;
            this.attrs &= ~MediaAttributes.PutContentChanged;
            // A Detached item is not reloaded or accepted. A success response without scan data
            // still accepts the pending changes.
            if (e.Result == SyncResult.Success && this.ItemState != DataItemState.Detached)
            {
                IQResponsePacket response = e.Response as IQResponsePacket;
                if (response != null)
                {
                    MediaScanResponse t = response.GetResponse<MediaScanResponse>();
                    if (t != null && t.mediascanner != null)
                    {
                        this.Load(t.mediascanner);
                    }
                } 

                AcceptChanges();                                        
            }
        }

        /// <summary>
        /// Asks the device to rescan Path and then settles the item through the same OnAddCompleted
        /// path as Put.
        /// </summary>
        public IAsyncTask Scan(SyncCompletedHandler completed, object userState)
        {            
            return this.owner.Device.FileManager.MediaFileScan(this.Path, 
                                                               new SyncCompletedHandler(this.OnAddCompleted)+completed,
                                                               userState);
        }

        /// <summary>
        /// Passes both the record id and the path, together with the media type, so the device can
        /// locate the thumbnail.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, Object userState)
        {            
            return this.owner.Device.FileManager.GetThumbnail(this.Record.id, resolution, 
                                                              this.Path, storage, this.MediaType, completed, userState);            
        }
        
        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, Object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, Object userState)
        {
            return this.owner.Device.FileManager.GetFile(this.Path, storage, completed, userState);
        }

        public System.IO.Stream Open(FileStreamAccess mode, System.IO.FileOptions options)
        {
            return this.owner.Device.FileManager.Open(this.Path, mode, options);
        }

        public IFileProvider GetFileProvider(bool buffered)
        {
            return new DeviceFileProvider(this, buffered);
        }

        public IFileConsumer GetFileConsumer(bool buffered)
        {
            return new FileMediaConsumer(this.owner.Device, this, true);
        }

        /// <summary>
        /// Accepting changes also ends the IsNew state.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            ResetNewAdded();
        }

        internal void ResetNewAdded()
        {
            this.attrs &= ~MediaAttributes.IsNew;
        }

        /// <summary>
        /// The task starts only when GetSaveTask returns one. A null result means nothing was sent,
        /// either because there was no change or because the removal finished locally.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, Object userState)
        {
            IQQueryTask task = this.GetSaveTask(completed, userState);
            if (task != null) task.Start(this.owner.Session);
            return task;
        }

        /// <summary>
        /// Chooses the device action from ItemState. Removed with a nonzero Id sends remove, and
        /// Modified with a nonzero Id sends update. Every other case returns null.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (ItemState)
            {
                case DataItemState.Removed:
                    {
                        // if has not saved, then delete it directly.
                        if (this.Id != 0)
                        {
                            return GetSaveTask(MediaAction.remove, this.OnDeleted, completed, userState);
                        }
                        // if downloaded song is not finished, it will have the record but no file.
                        if (this.owner.Device.Connection.IsLocalConnection)
                        {
                            // The local file is deleted only when the connection is local.
                            this.owner.Device.FileManager.Delete(this.Path);
                        }
                        this.AcceptChanges();
                        //Complete the task with success.
                        if (completed != null)
                        {
                            // The caller's handler is called here, synchronously, as a successful
                            // delete, before Save returns null.
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                        }
                            
                    }break;
                case DataItemState.Modified:
                    if (this.Id != 0)
                    {
                        return this.GetSaveTask(MediaAction.update, this.OnSaveChanged, completed, userState);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Wraps ToNode's output, built for the current ItemState, in a set IQ packet whose
        /// response goes to the given handler before completion.
        /// </summary>
        private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler response, SyncItemCompletedHandler completed, object userState)
        {
            AudioNode node = this.Record.ToNode(this.ItemState);

            IQPacket packet = new IQPacket(IQPacketType.set, new AudioQuery(action, node));
            return  new DataItemIQQueryTask(this,packet, response, completed, userState);
        }
        
        /// <summary>
        /// Treats a remove error saying the content URI was not found as success. It changes the
        /// response state and accepts the removal, so a file already gone from the device still
        /// leaves the list.
        /// </summary>
        private void OnDeleted(Object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.error)
            {
                String text = e.ErrorText;
                if (!string.IsNullOrEmpty(text))
                {
                    bool not_exist = text.StartsWith("content://", StringComparison.InvariantCultureIgnoreCase)
                                    && text.EndsWith(" not found");

                    //File is not found.
                    if (not_exist)
                    {
                        e.State = IQResponseType.response;
                        this.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// After a successful update, the device path follows the saved title. The new path keeps
        /// the old directory and extension but uses the title as the file name.
        /// </summary>
        private void OnSaveChanged(Object sender, IQResponseEventArgs e)
        {
            //Tips: if the title is modified and saved, the path should be changed with the title of music.
            if(e.State == IQResponseType.response)
            {
                String ext = UnixPath.GetExtension(this.Record.path);
                String path = UnixPath.Combine(UnixPath.GetDirectoryName(this.Record.path), UnixPath.ChangeExtension(this.Record.name, ext));
                // The edit block and the extra AcceptChanges keep this path change from showing up
                // as a new pending modification.
                if (path != this.Record.path)
                {
                    this.BeginEdit();
                    this.Record.path = path;
                    this.EndEdit();                                        
                    AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Only marks the item deleted. The device is contacted when a later Save sends the remove.
        /// </summary>
        public void Erase()
        {
            this.Delete();
        }

        #region IMusic Members
        /// <summary>
        /// Boxes the int id for the key-based interface, so key lookups compare against a boxed
        /// int.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.id; }
        }

        public int Id
        {
            get { return this.Record.id; }
        }

        public String Title
        {
            get { return this.Record.name; }
            set { this.Record.name = value; }
        }

        public String FileName
        {
            get { return this.Record.filename; }
        }

        /// <summary>
        /// An empty or unchanged value is ignored. Otherwise the setter changes the extension of
        /// filename and path and replaces mimeType with the one looked up for the new extension.
        /// </summary>
        public String Extension
        {
            get { return this.Record.extension; }
            set
            {
                if (!string.IsNullOrEmpty(value) &&
                    value != this.Record.extension)
                {
                    this.Record.extension = value;
                    this.Record.filename = UnixPath.ChangeExtension(this.Record.filename,value);
                    this.Record.path = UnixPath.ChangeExtension(this.Record.path, value);
                    this.Record.mimeType = MimeTypes.MimeTypeByExtension(value);
                }
            }
        }

        public String Path
        {
            get { return this.Record.path; }
        }        

        public double Duration
        {
            get { return this.Record.duration; }
        }
        
        public Int64 Size
        {
            get { return this.Record.fileSize; }
            set { this.Record.fileSize = value; }
        }

        public String MimeType
        {
            get { return this.Record.mimeType; }
        }

        public StoreMedium StoreMedium
        {
            get { return this.Record.storeMedium; }
        }

        public DateTime AddedTime
        {
            get { return this.Record.addedTime; }
        }
        
        public DateTime ModifiedTime
        {
            get { return this.Record.modifiedTime; }
        }
        #endregion //IMusic Members

        #region IAudio Members
        public string Artist
        {
            get { return this.Record.artist; }
            set { this.Record.artist = value; }
        }

        public string Album
        {
            get { return this.Record.album; }
            set { this.Record.album = value; }
        }
        public string Genre
        {
            get { return this.Record.genre; }
            set { this.Record.genre = value; }
        }
        public int Year
        {
            get { return this.Record.year; }
            set { this.Record.year = value; }
        }
        #endregion

        #region IMedia Members

        public MediaType MediaType
        {
            get { return this.Record.type; }
        }

        public MediaAttributes Attributes
        {
            get { return this.attrs; }
        }

        public MediaCategoryType Category
        {
            get { return this.Record.cateType; }
        }
        #endregion
    }
}
