/*
 * Represents a user video folder stored as a playlist in the media database, holding its movies in
 * a MovieList. Adding, removing or clearing movies marks an unchanged folder as modified, so a
 * folder Save also covers its changed movies. GetSaveTask groups the folder's own SaveAsyncTask
 * and each changed movie's save task into one MultiAsyncTask. The folder's task suspends library
 * syncing while it executes and performs it afterwards, and the folder's attributes decide whether
 * it may be deleted or renamed.
 */
using System;
using System.IO;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    class MovieFolder : DataItem<MovieFolder.FolderRecord>, IVideoFolder
    {
        public class FolderRecord : DataRecord
        {
            public long id = 0;
            public string title = null;            

            /// <summary>
            /// Copies only the id and the title.
            /// </summary>
            public void FromNode(IPlayListInfo node)
            {
                id = node.Id;
                title = node.Title;
            }
        }

        /// <summary>
        /// Set by MovieFolderList; MovieManager dereferences it.
        /// </summary>
        MovieFolderList parent;
        MovieList movies;
        /// <summary>
        /// Camera marks the folder that MovieFolderList.CameraFolder returns.
        /// </summary>
        MediaFolderCategory category;
        MediaAttributes attrs;

        /// <summary>
        /// Used for new folders; the list exists before its handler is attached.
        /// </summary>
        public MovieFolder(long id, string title, MediaFolderCategory category, MediaAttributes attrs)
        {
            Record.id = id;
            Record.title = title;
            this.category = category;
            this.attrs = attrs;
            movies = new MovieList(this);

            movies.ItemChanged += photos_ItemChanged;
        }

        /// <summary>
        /// Assign sets Video and FileFlags|Input, so a loaded folder lacks Deletable and Renamable
        /// and is never found as the camera folder.
        /// </summary>
        public MovieFolder(IPlayListInfo playlistInfo)
        {
            movies = new MovieList(this);
            Assign(playlistInfo);
            movies.ItemChanged += photos_ItemChanged;
        }

        /// <summary>
        /// Only membership changes count, and only an unchanged folder is marked, so an Add, Remove
        /// or Update state is kept.
        /// </summary>
        void photos_ItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Remove:
                case DataItemAction.Clear:
                    if (ItemState == DataItemState.Unchanged)
                        SetModified();
                    break;
            }
        }
        
        internal void Assign(IPlayListInfo playlistInfo)
        {
            Record.id = playlistInfo.Id;
            Record.title = playlistInfo.Title;
            category = MediaFolderCategory.Video;
            attrs = MediaAttributes.FileFlags | MediaAttributes.Input;
        }

        public void SetNewAdded(bool newAdded)
        {
            if (newAdded)
                attrs |= MediaAttributes.NewAdded;
            else
                attrs &= ~MediaAttributes.NewAdded;
        }

        #region IMobileItemSync Members
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            AsyncTask task = GetSaveTask(callback, userState);
            MovieManager.WriteConn.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// Returns null for any other state. A new folder with two changed movies gives [folder,
        /// movie1, movie2]; an updated one gives [movie1, movie2, folder].
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler itemCompleted, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(null, userState);

            switch (ItemState)
            {
                case DataItemState.Add:
                    task.Add(new SaveAsyncTask(this, itemCompleted, userState));

                    foreach (Movie item in Items.GetChanges())
                    {
                        task.Add(item.GetSaveTask(itemCompleted, userState));
                    }
                    break;

                case DataItemState.Remove:
                case DataItemState.Update:
                    foreach (Movie item in Items.GetChanges())
                    {
                        task.Add(item.GetSaveTask(itemCompleted, userState));
                    }

                    task.Add(new SaveAsyncTask(this, itemCompleted, userState));
                    break;

                default:
                    return null;
            }

            return task;
        }
        #endregion

        class SaveAsyncTask : AsyncExecuteTask
        {
            MovieFolder folder;
            SyncItemAction action;
            SyncItemCompletedHandler callback;                       

            /// <summary>
            /// The base gets no completed handler; results go out only through callback, with the
            /// folder as sender.
            /// </summary>
            public SaveAsyncTask(MovieFolder movieFolder, SyncItemCompletedHandler callback, object userState)
                : base(movieFolder, userState, null)
            {
                if (movieFolder == null)
                    throw new ArgumentNullException("movieFolder");

                folder = movieFolder;
                this.callback = callback;
            }

            protected override void OnExecuting(EventArgs e)
            {
                base.OnExecuting(e);
                folder.MovieManager.MediaDB.SuspendSync();
            }

            protected override void OnExecuted(EventArgs e)
            {
                base.OnExecuted(e);
                folder.MovieManager.MediaDB.PerformSync();
            }

            protected override void OnExecute()
            {
                IMediaDB mediaDB = folder.MovieManager.MediaDB;

                switch (folder.ItemState)
                {
                    case DataItemState.Add:
                        IPlayListInfo playlistInfo;
                        // Assign then takes the stored id and title but also resets the category
                        // to Video and the attributes to FileFlags|Input, dropping Deletable,
                        // Renamable and NewAdded.
                        mediaDB.AddPlaylist(folder.Id, folder.Title, out playlistInfo, this);
                        folder.Assign(playlistInfo);
                        action = SyncItemAction.Added;
                        break;

                    case DataItemState.Remove:
                        // An id of zero was never stored, so the task completes without a database
                        // call.
                        if (folder.Id == 0)
                        {
                            FireComplete();
                        }
                        else if ((folder.attrs & MediaAttributes.Deletable) == MediaAttributes.Deletable)
                        {
                            mediaDB.DeletePlaylist(folder.Id, this);
                        }
                        else
                        {
                            syncResult = SyncResult.Failed;
                            errorText = "Folder Can not Be Remove";
                            FireComplete();
                        }

                        action = SyncItemAction.Removed;
                        break;

                    case DataItemState.Update:
                        // Renames only a Renamable folder whose title differs from the accepted
                        // one. An unchanged title succeeds without a call, and a changed title on
                        // another folder fails.
                        if ((folder.attrs & MediaAttributes.Renamable) == MediaAttributes.Renamable && String.Equals(folder.OriginalRecord.title, folder.Title) == false)
                        {
                            mediaDB.EditPlaylist(folder.Id, folder.Title, this);
                        }
                        else
                        {
                            if (String.Equals(folder.OriginalRecord.title, folder.Title))
                            {
                                syncResult = SyncResult.Succeed;
                            }
                            else
                            {
                                syncResult = SyncResult.Failed;
                                errorText = "Folder Can not Be Rename";
                            }

                            FireComplete();
                        }
                        break;
                }
            }

            /// <summary>
            /// Accepts changes only on success.
            /// </summary>
            protected override void OnComplete(EventArgs e)
            {
                if (syncResult == SyncResult.Succeed)
                    folder.AcceptChanges();

                if (callback != null)
                    callback(folder, new SyncItemCompletedEventArgs(AsyncState, folder, syncResult, 0, errorText, action));

                base.OnComplete(e);
            }
        }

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
            get { return Record.title; }
            set
            {
                if (value != Record.title)
                {
                    Record.title = value;
                }
            }
        }

        public string Path
        {
            // The id in decimal text: id 42 gives "42", which MovieFolderList.Find compares
            // against.
            get { return Id.ToString(); }
        }

        public MediaFolderCategory Category
        {
            get { return category; }
        }

        public MediaFolderKind Kind
        {
            get { return MediaFolderKind.User; }
        }

        public bool IsNewAdded
        {
            get { return (attrs & MediaAttributes.NewAdded) == MediaAttributes.NewAdded; }
        }

        public MediaAttributes Attributes
        {
            get { return attrs; }
        }

        public MovieList Items
        {
            get { return movies; }
        }

        IVideoList IVideoFolder.Items { get { return movies; } }

        public IOSMovieManager MovieManager
        {
            get { return parent.MovieManager; }
        }

        public MovieFolderList Parent
        {
            get { return ((parent)); }
            internal set { parent = value; }
        }
    }
}
