/*
 * Represents one video in the device media library as a data item whose record copies the fields
 * of a database Media node. ToNode converts the record back into a node when an edit is written.
 * Every change is written by a SaveAsyncTask queued on the manager's write connection with a
 * delayed commit. Put marks the movie as Editing and stores its upload task, and a Save made while
 * that flag is set returns the stored task instead of a new one. After a successful add, the task
 * ends the database entry, reloads the stored Media and reassigns the record before accepting
 * changes. Thumbnails are read on the read connection, and file data goes through the device's
 * file system.
 */
using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    class Movie : DataItem<Movie.MovieRecord>, IVideo
    {
        public class MovieRecord : DataRecord
        {
            /// <summary>
            /// Zero means no database entry: the save task then skips the delete or edit call but
            /// still reports the action.
            /// </summary>
            public long id = 0;
            public string name;
            public string filename;
            public string extension;
            public string path;
            public long filesize;
            public DateTime addedTime;
            public DateTime modifiedTime;
            /// <summary>
            /// Seconds, while Media.Duration is in milliseconds.
            /// </summary>
            public double duration = 0;
            public Size resolution;
            public StoreMedium storeMedia;
            public MediaType type = MediaType.Movie;
            public MediaCategoryType category = MediaCategoryType.Camera;
            /// <summary>
            /// The node this record was built from. GetValue, SetValue and Year read and write
            /// through it, so records made without a node answer empty or 0.
            /// </summary>
            internal Media media = null;

            public MovieRecord()
            {
            }

            public MovieRecord(Media media)
            {
                id = media.Id;
                name = media.Name;
                path = media.Path;
                filename = System.IO.Path.GetFileName(path);
                // Stored without its dot: "clip.mov" gives "mov", and a path with no extension
                // gives "".
                extension = System.IO.Path.GetExtension(path).TrimStart('.');
                filesize = media.FileSize;
                // Dividing by 1000.0 keeps the fraction: 90500 ms becomes 90.5 s.
                duration = media.Duration / 1000.0;
                resolution = media.Resolution;                
                storeMedia = StoreMedium.Device;
                addedTime = media.AddedTime;
                this.media = media;
                this.category = IOSMediaManager.DBCategoryToCategory(media.Category);
            }

            /// <summary>
            /// Carries only id, name, category, path, size, duration, resolution and added time.
            /// The cast truncates the duration: 1.2345 s gives 1234.5, stored as 1234 ms.
            /// </summary>
            public Media ToNode(DataItemState state)
            {
                return new Media
                {
                    Id = id,
                    Name = name,
                    Category = IOSMediaManager.CategoryToDBCategory(category),
                    Path = path,
                    FileSize = filesize,
                    Duration = (long)(duration * 1000),
                    Resolution = resolution,
                    AddedTime = addedTime,
                };
            }
        }

        /// <summary>
        /// NewAdded marks an item not yet written, and Editing marks a pending Put.
        /// SaveAsyncTask.OnComplete clears both, whatever the result.
        /// </summary>
        MediaAttributes attrs = MediaAttributes.FileFlags | MediaAttributes.Input;
        /// <summary>
        /// Set by MovieList when the movie is added or updated. MovieManager dereferences it, so
        /// Save, Put, GetThumbnail, Get and Open need it set.
        /// </summary>
        MovieFolder parent;

        public Movie(Media node)
        {
            Record = new MovieRecord(node);
        }

        /// <summary>
        /// Builds a movie that is not yet in the library, using an id reserved by MovieList.Add.
        /// For "Videos/clip.mov" the title is "clip", the file name "clip.mov" and the extension
        /// ".mov", which keeps its dot here.
        /// </summary>
        public Movie(long id, string name, MediaCategoryType category, DateTime createTime)
        {
            Record.id = id;
            Record.name = System.IO.Path.GetFileNameWithoutExtension(name);
            Record.filename = System.IO.Path.GetFileName(name);
            Record.extension = System.IO.Path.GetExtension(name);
            Record.path = name;
            Record.addedTime = createTime;
            Record.category = category;
            attrs |= MediaAttributes.NewAdded;
        }

        /// <summary>
        /// Replaces the whole record with the stored entry, as OnComplete does after an add, so the
        /// reserved values give way to the database's.
        /// </summary>
        internal void Assign(Media mediaInfo)
        {
            Record = new MovieRecord(mediaInfo);
            attrs &= ~MediaAttributes.NewAdded;
        }

        /// <summary>
        /// A video added for another's takes its added time; its id and file stay its own (taking
        /// the other's record would enter it under the other's id).
        /// </summary>
        public override void Assign(object source)
        {
            IMedia media = source as IMedia;
            if (media != null)
                Record.addedTime = media.AddedTime;
        }

        public void ResetNewAdded()
        {
            attrs &= ~MediaAttributes.NewAdded;
        }

        #region IMobileItemSync Members
        /// <summary>
        /// The task is queued and also returned, so the caller can follow it.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            MovieManager.WriteConn.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// While a Put is pending, the caller's callback is placed on the stored upload task, so
        /// one task both uploads and reports the save, and no second task writes the item.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler callback, object userState)
        {
            if ((attrs & MediaAttributes.Editing) == MediaAttributes.Editing)
            {
                uploadTask.ItemComplete = callback;
                return uploadTask;
            }
            else
            {
                return new SaveAsyncTask(this, callback, userState);
            }
        }
        #endregion

        void multiTask_Executed(object sender, EventArgs e)
        {            
            MovieManager.MediaDB.PerformSync();
        }

        void multiTask_Executing(object sender, EventArgs e)
        {            
            MovieManager.MediaDB.SuspendSync();
        }        

        #region IFileMedia Members

        /// <summary>
        /// Set by each Put and kept afterwards; GetSaveTask reads it only while Editing is set.
        /// </summary>
        SaveAsyncTask uploadTask;
        /// <summary>
        /// A second Put during a pending upload returns null. Editing is set before the task is
        /// queued, so a Save that follows joins this upload.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            if ((attrs & MediaAttributes.Editing) == MediaAttributes.Editing) return null;
            attrs |= MediaAttributes.Editing;

            uploadTask = new SaveAsyncTask(this, source, completed, userState);
            MovieManager.WriteConn.AddTaskDelayCommit(uploadTask);
            return uploadTask;
        }

        #endregion

        /// <summary>
        /// The source constructor serves uploads and hands the completed handler to the base. The
        /// other reports only through itemComplete.
        /// </summary>
        public class SaveAsyncTask : AsyncExecuteTask
        {
            Movie movie;
            IFileProvider source;
            SyncItemCompletedHandler itemComplete;
            SyncItemAction action;

            public SaveAsyncTask(Movie movie, IFileProvider source, SyncCompletedHandler completed, object userState)
                : base(movie, userState, completed)
            {
                if (movie == null || source == null)
                    throw new ArgumentNullException();

                this.movie = movie;
                this.source = source;
            }

            public SaveAsyncTask(Movie movie, SyncItemCompletedHandler complete, object userState)
                : base(userState)
            {
                if (movie == null)
                    throw new ArgumentNullException("Movie");

                this.movie = movie;
                itemComplete = complete;
            }

            protected override void OnExecute()
            {
                // Starts as success; only the failure branches below overwrite it.
                SyncResult = SyncResult.Succeed;
                IMediaDB mediaDB = movie.MovieManager.MediaDB;
                // An upload writes the library itself before it reports the task complete; the
                // other changes are written once at the end.
                bool upload = movie.ItemState == DataItemState.Add;
                if (!upload)
                    mediaDB.SuspendSync();

                switch (movie.ItemState)
                {
                    // The library call receives the task itself and the source file, and the
                    // database category is mapped from the movie's category.
                    case DataItemState.Add:
                        mediaDB.UploadMedia(movie.Id, movie.Title, movie.FileName, movie.Path, source, IOSMediaManager.CategoryToDBCategory(movie.Category), this);
                        break;

                    case DataItemState.Remove:
                        // With no database id there is nothing to delete, yet the item is still
                        // reported as Removed.
                        if (movie.Id != 0)
                        {
                            if (mediaDB.DeleteMedia(movie.Id, this) == false)
                            {
                                errorText = "Delete Media Error";
                                syncResult = SyncResult.Failed;
                            } 
                        }

                        action = SyncItemAction.Removed;
                        break;

                    case DataItemState.Update:
                        if (movie.Id != 0)
                        {
                            if (mediaDB.EditMedia(movie.Record.ToNode(movie.ItemState), this) == false)
                            {
                                errorText = "Delete Media Error";
                                syncResult = SyncResult.Failed;
                            }

                            // A stored item's edit is reported as updated and synced below.
                            action = SyncItemAction.Updated;
                        }
                        else
                            action = SyncItemAction.Updated;
                        break;

                    // Other states have nothing to write, so the task completes directly.
                    default:
                        FireComplete();
                        break;
                }

                // Pairs with the SuspendSync above, so a remove or update is synced once after its
                // database call.
                if (!upload)
                    mediaDB.PerformSync();
            }

            IMediaDB GetMediaDB()
            {
                return movie.Parent.MovieManager.MediaDB;
            }

            /// <summary>
            /// Flags are cleared first, so after a failure a new Put is accepted again.
            /// </summary>
            protected override void OnComplete(EventArgs e)
            {
                movie.attrs &= ~(MediaAttributes.Editing | MediaAttributes.NewAdded);

                if (SyncResult == SyncResult.Succeed)
                {
                    if (movie.ItemState == DataItemState.Add)
                    {
                        IMediaDB mediaDB = GetMediaDB();
                        long itemId;
                        // EndAddMedia returns the id of the stored entry, which may differ from
                        // the reserved one. If GetMedia finds no entry, the record keeps its
                        // reserved values.
                        mediaDB.EndAddMedia(movie.Id, IOSMediaManager.CategoryToDBCategory(movie.Category), out itemId);

                        Media media = mediaDB.GetMedia(itemId);
                        if (media != null)
                            movie.Assign(media);
                    }                    

                    // Changes are accepted only on success.
                    movie.AcceptChanges();
                }

                // For an add, the action is never set and keeps its default value. The sender
                // passed is the task, not the movie.
                if (itemComplete != null)
                    itemComplete(this, new SyncItemCompletedEventArgs(AsyncState, this, syncResult, 0, errorText, action));

                base.OnComplete(e);
            }

            public SyncItemCompletedHandler ItemComplete
            {
                get { return itemComplete; }
                set { itemComplete = value; }
            }
        }

        /// <summary>
        /// Reads the movie's artwork into the consumer with Int32.MaxValue as both size bounds.
        /// </summary>
        class ThumbnailGetAsyncTask : AsyncExecuteTask
        {
            Movie movie;
            IFileConsumer storage;

            public ThumbnailGetAsyncTask(Movie movie, IFileConsumer storage, SyncCompletedHandler completed, object userState)
                : base(movie, userState, completed)
            {
                if (movie == null || storage == null)
                    throw new ArgumentNullException();

                this.movie = movie;
                this.storage = storage;
            }

            protected override void OnExecute()
            {
                movie.MovieManager.MediaDB.ReadArtwork(movie.Id, storage, Int32.MaxValue, Int32.MaxValue, this);
            }
        }

        #region IMediaInfo
        /// <summary>
        /// Returns the same id as Id, boxed for the keyed-item interface.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return Record.id; }
        }

        public long Id
        {
            get { return Record.id; }
        }

        public string Title
        {
            get { return Record.name; }
            set { Record.name = value; }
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

        public double Duration
        {
            get { return Record.duration; }
        }

        public Size Resolution
        {
            get { return Record.resolution; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.storeMedia; }
        }

        public MediaType MediaType
        {
            get { return Record.type; }
        }

        public MediaAttributes Attributes
        {
            get { return attrs; }
        }
        #endregion

        public string MimeType
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Answers String.Empty when there is no Media node or the key is absent.
        /// </summary>
        protected string GetValue(MediaPropertyKind key)
        {
            string value;

            if (Record.media != null && Record.media.Properties.TryGetValue(key, out value))
            {
                return value;
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// The indexer adds or replaces the key. Without a Media node the value is dropped.
        /// </summary>
        protected void SetValue(MediaPropertyKind key, string value)
        {
            if (Record.media != null)
            {
                Record.media.Properties[key] = value;
            }
        }

        public string Artist
        {
            get { return GetValue(MediaPropertyKind.Artist); }
            set { SetValue(MediaPropertyKind.Artist, value); }
        }

        public string Album
        {
            get { return GetValue(MediaPropertyKind.Album); }
            set { SetValue(MediaPropertyKind.Album, value); }
        }

        public string Genre
        {
            get { return GetValue(MediaPropertyKind.Genre); }
            set { SetValue(MediaPropertyKind.Genre, value); }
        }

        public int Year
        {
            // Like the properties, Year answers 0 without a database record and drops writes.
            get { return Record.media != null ? Record.media.Year : 0; }
            set { if (Record.media != null) Record.media.Year = value; }
        }

        public MediaCategoryType Category
        {
            get { return Record.category; }
        }

        public MovieFolder Parent
        {
            get { return parent; }
            internal set { parent = value; }
        }

        /// <summary>
        /// Throws NullReferenceException when the movie has no folder.
        /// </summary>
        public IOSMovieManager MovieManager
        {
            get { return parent.MovieManager; }
        }

        #region IMediaImage Members
        /// <summary>
        /// Unlike saves, the task goes to the read connection and is started at once rather than
        /// waiting for a commit.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            ThumbnailGetAsyncTask task = new ThumbnailGetAsyncTask(this, storage, completed, userState);
            MovieManager.ReadConn.Add(task);
            task.Start();

            return task;
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IMedia
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            // Copies the file at Path from the device's file system into the consumer.
            return IOSFileManager.GetFile(MovieManager.Device.BaseDevice.FileSystem, Path, storage, completed, userState);
        }

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return MovieManager.Device.FileManager.Open(Path, access, options);
        }

        public void Erase()
        {
            Delete();
        }
        #endregion
    }
}
