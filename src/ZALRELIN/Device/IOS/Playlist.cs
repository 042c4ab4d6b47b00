/*
 * Represents one playlist on an iOS device as a change-tracked data item, with a record holding
 * its fields and a list of its entries. The record is either filled for a new playlist from an id
 * and title or copied from an IPlayListInfo read from the media database. Save queues a
 * SavePlayListAsyncTask on the parent's write connection. That task adds, deletes or edits the
 * playlist according to ItemState, then accepts changes and reports through the per-item callback.
 * PlaylistItems marks its owner modified when entries change, so entry edits are saved through the
 * playlist's modify path.
 */
using System;
using System.Linq.Expressions;
using System.Drawing;
using System.Runtime.CompilerServices;

using ZALRELIN.Design;

namespace ZALRELIN.Device.IOS
{
    internal class Playlist : ZALRELIN.Device.DataItem<Playlist.PlaylistRecord>,ZALRELIN.Device.IPlaylist
    {
        /// <summary>
        /// Plain field storage held as Record. Assign replaces the whole record, so fields not
        /// copied from IPlayListInfo, such as smartInfo and type, go back to their defaults.
        /// </summary>
        internal class PlaylistRecord : DataRecord
        {
            public Int64 id;
            public Int64 parentid;
            public string name;
            public Int32 playOrder;

            public byte[] smartCriteria;
            public byte[] smartInfo;

            public MediaFolderKind kind;
            public PlaylistType type;

            public DateTime addedTime;
            public DateTime modifiedTime;

            public Boolean shuffled;
            public Boolean shuffleItems;

            public long storecloudid;

            public PlaylistRecord() { }

            /// <summary>
            /// Used for playlists created locally: kind is Normal, and both timestamps take the
            /// local current time.
            /// </summary>
            public PlaylistRecord(Int64 id, String title)
            {
                this.id = id;
                name = title;
                kind = MediaFolderKind.Normal;
                addedTime = DateTime.Now;
                modifiedTime = DateTime.Now;
            }
            /// <summary>
            /// parentid is always 0, and kind becomes Smart only when the info's Smart flag is set.
            /// </summary>
            public PlaylistRecord(IPlayListInfo playListInfo)
            {
                id = playListInfo.Id;
                parentid = 0;
                name = playListInfo.Title;
                kind = (playListInfo.Smart ? MediaFolderKind.Smart : MediaFolderKind.Normal);
                smartCriteria = playListInfo.SmartCriteria;
                addedTime = playListInfo.CreateTime;
                modifiedTime = playListInfo.ModifiedTime;
                playOrder = playListInfo.PlayOrder;
                shuffled = playListInfo.Shuffled;
                shuffleItems = playListInfo.ShuffleItems;
                storecloudid = playListInfo.StoreCloudId;
            }
        }

        private Playlists parent;
        private PlaylistItems items;
        /// <summary>
        /// Local save flags. They start as Dirty for a new playlist and as no flags for one read
        /// from the database.
        /// </summary>
        private MediaAttributes attrs;

        public Playlist(Int64 id, String title)
        {
            Record = new PlaylistRecord(id, title);
            items = new PlaylistItems(this);
            attrs = MediaAttributes.Dirty;
        }
        public Playlist(IPlayListInfo playListInfo)
        {
            // Assign sets the record first. items starts empty and is not filled from the database
            // here.
            this.Assign(playListInfo);
            items = new PlaylistItems(this);
        }

        public void Assign(IPlayListInfo playListInfo)
        {
            Record = new PlaylistRecord(playListInfo);
        }

        #region IPlaylist 成员

        /// <summary>
        /// Parent must be set first, because WriteConn is reached through parent and a null parent
        /// throws NullReferenceException. The task is queued with delayed commit, not run.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            AsyncTask task = GetSaveTask(callback, userState);
            parent.WriteConn.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// Sets flags on attrs from ItemState before creating the task, and the task's OnComplete
        /// clears Dirty, Added and Modified again. Nochanged leaves attrs untouched.
        /// </summary>
        public AsyncTask GetSaveTask(SyncItemCompletedHandler callback, object userState)
        {
            switch (this.ItemState)
            {
                case DataItemState.Deleted:
                    attrs |= MediaAttributes.Modified;
                    break;
                case DataItemState.Added:
                    attrs |= MediaAttributes.Added;
                    break;
                case DataItemState.Modified:
                    attrs |= MediaAttributes.Added;
                    break;
            }
            return new SavePlayListAsyncTask(this, callback, userState);
        }

        /// <summary>
        /// Returns null, so no thumbnail task is made for playlists.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public long Id
        {
            get { return Record.id; }
        }

        Object IObjectIdKeyDataItem.Id
        {
            get { return Record.id; }
        }

        public string Title
        {
            get
            {
                return Record.name;
            }
            set
            {
                Record.name = value;
            }
        }

        public MediaFolderCategory Category
        {
            get { return MediaFolderCategory.Playlist; }
        }

        public PlaylistItems Items
        {
            get
            {
                return items;
            }
        }
        IPlaylistItems IPlaylist.Items
        {
            get
            {
                return this.Items;
            }
        }

        public MediaFolderKind Kind { get { return Record.kind; } }

        public PlaylistType Type { get { return Record.type; } }

        public MediaAttributes Attributes
        {
            get
            {
                return attrs;
            }
        }
        #endregion

        #region 业务操作

        internal Playlists Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        /// <summary>
        /// MediaDB, ReadConn and WriteConn all forward to the parent Playlists and need it set.
        /// </summary>
        public IMediaDB MediaDB
        {
            get
            {
                return parent.MediaDB;
            }
        }
        public IAsyncTaskScheduler ReadConn
        {
            get
            {
                return parent.ReadConn;
            }
        }
        public Transaction WriteConn
        {
            get
            {
                return parent.WriteConn;
            }
        }

        /// <summary>
        /// True only when the lowest bit of kind's integer value is set. Other bits are ignored.
        /// </summary>
        public bool IsSmart
        {
            get
            {
                return 1 == ((Int32)this.Record.kind & 1);
            }
        }

        public byte[] SmartCriteria
        {
            get
            {
                return Record.smartCriteria;
            }
        }

        public byte[] SmartInfo
        {
            get
            {
                return Record.smartInfo;
            }
        }

        public DateTime AddedTime
        {
            get
            {
                return Record.addedTime;
            }
        }
        public DateTime ModifiedTime
        {
            get
            {
                return Record.modifiedTime;
            }
        }
        public object ParentId
        {
            get
            {

                return Record.parentid;
            }
        }

        /// <summary>
        /// True only when the lowest bit of type's integer value is set.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                return 1 == ((Int32)this.Record.type & 1);
            }
        }

        public Int32 PlayOrder { get { return Record.playOrder; } }

        /// <summary>
        /// Read from the shuffle fields copied from the phone.
        /// </summary>
        public Boolean Shuffled
        {
            get { return Record.shuffled; }
        }
        public Boolean ShuffleItems
        {
            get { return Record.shuffleItems; }
        }

        /// <summary>
        /// True only for a positive storecloudid. Zero, the default for playlists created locally,
        /// gives false.
        /// </summary>
        public bool IsAppleMusic
        {
            get
            {
                if (Record.storecloudid > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Writes the playlist's pending change to the media database. The base gets no completion
        /// handler. The item callback is called from OnComplete instead, after flags and accepted
        /// state are updated.
        /// </summary>
        class SavePlayListAsyncTask : AsyncExecuteTask
        {
            private Playlist playlist;
            private SyncItemCompletedHandler callback;

            private SyncItemAction action;

            public SavePlayListAsyncTask(Playlist playlist, SyncItemCompletedHandler callback, object userState)
                : base(playlist, userState, null)
            {
                if (playlist == null)
                    throw new ArgumentNullException("playlist");

                this.playlist = playlist;
                this.callback = callback;
            }

            protected override void OnExecute()
            {
                IMediaDB mediaDB = playlist.MediaDB;
                switch (playlist.ItemState)
                {
                    case DataItemState.Added:
                        AddAction(mediaDB, this);
                        action = SyncItemAction.Add;
                        break;
                    case DataItemState.Deleted:
                        DeleteAction(mediaDB, this);
                        action = SyncItemAction.Delete;
                        break;
                    case DataItemState.Modified:
                        action = SyncItemAction.Modify;
                        ModifiedAction(mediaDB, this);
                        break;
                    // Nothing to write, so the task completes at once and action stays at its
                    // default.
                    case DataItemState.Nochanged:
                        //如果状态是DataItemState.Nochanged就不继续执行了
                        FireComplete();
                        break;
                }
            }
            protected override void OnComplete(EventArgs e)
            {
                // Flags are cleared whatever the result, so a failed save also shows no Dirty,
                // Added or Modified flag.
                playlist.attrs &= ~(MediaAttributes.Dirty | MediaAttributes.Added | MediaAttributes.Modified);

                if (this.SyncResult == SyncResult.SUCCEEDED)
                {
                    // For an added playlist, the record is read back under the id that
                    // EndAddPlaylist returns. If that lookup gives null, the current record is
                    // kept.
                    if (playlist.ItemState == DataItemState.Added)
                    {
                        //重读记录
                        IMediaDB mediaDB = playlist.MediaDB;
                        long newPlaylistId;
                        mediaDB.EndAddPlaylist(playlist.Id, out newPlaylistId);
                        IPlayListInfo playListInfo = mediaDB.GetPlaylist(newPlaylistId);

                        if (playListInfo != null)
                            playlist.Assign(playListInfo);
                    }

                    // Entries and then the playlist are accepted only on success, so after a
                    // failure their changes stay pending for another save.
                    playlist.Items.AcceptChanges();
                    playlist.AcceptChanges();
                }

                // The callback gets the final SyncResult and error text, with progress 0 and the
                // action chosen in OnExecute.
                if (callback != null)
                    callback(playlist, new SyncItemCompletedEventArgs(userState, playlist, this.SyncResult, 0, this.errorText, action));

                base.OnComplete(e);
            }

            /// <summary>
            /// Reuses a playlist already in the database under this id, or creates one. If the task
            /// is already completed after that, EndAddPlaylist yields the final id and the playlist
            /// is read again. Each entry is then added with its own Progress, and Assign replaces
            /// the record, so Id becomes the returned playlist's id.
            /// </summary>
            private void AddAction(IMediaDB mediaDB, IProgress progress)
            {
                IPlayListInfo pl = mediaDB.GetPlaylist(playlist.Id);
                if (pl == null)
                {
                    mediaDB.AddPlaylist(playlist.Id, playlist.Title, out pl, progress);
                }

                if (IsCompleted)
                {
                    long itplistId;
                    mediaDB.EndAddPlaylist(playlist.Id, out itplistId);
                    pl = mediaDB.GetPlaylist(itplistId);
                }
                foreach (PlaylistItem plItem in playlist.Items)
                {
                    mediaDB.AddMediaToPlaylist(pl.Id, plItem.MediaId, new Progress());
                }
                playlist.Assign(pl);
            }
            private void DeleteAction(IMediaDB mediaDB, IProgress progress)
            {
                // A playlist with id 0 has nothing to delete in the database, so the task just
                // completes.
                if (playlist.Id == 0)
                {
                    progress.FireComplete();
                    return;
                }
                mediaDB.DeletePlaylist(playlist.Id, progress);
            }
            /// <summary>
            /// Progress is split into one step for the title edit plus one per changed entry, so 3
            /// changed entries give 4 steps. Deleted entries are removed and added ones added. A
            /// modified entry is removed by its original media id and re-added by its current one.
            /// </summary>
            private void ModifiedAction(IMediaDB mediaDB, IProgress progress)
            {
                IProgress childProgress = new Progress();
                PlaylistItem[] rawItems = playlist.items.GetChanges();
                StepsProgress stepProgress = new StepsProgress(progress, rawItems.Length + 1);

                mediaDB.EditPlaylist(playlist.Id, playlist.Title, stepProgress);
                foreach (PlaylistItem playlistItem in rawItems)
                {
                    switch (playlistItem.ItemState)
                    {
                        case DataItemState.Deleted:
                            mediaDB.RemoveMediaFromPlaylist(playlist.Id, playlistItem.MediaId, stepProgress);
                            break;
                        case DataItemState.Added:
                            mediaDB.AddMediaToPlaylist(playlist.Id, playlistItem.MediaId, stepProgress);
                            break;
                        case DataItemState.Modified:
                            // The two database calls in this case report to childProgress, so this
                            // step is set to 20 and 60 by hand and then completed.
                            stepProgress.OnProgress(20);
                            mediaDB.RemoveMediaFromPlaylist(playlist.Id, playlistItem.OriginalRecord.mediaid, childProgress);
                            stepProgress.OnProgress(60);
                            mediaDB.AddMediaToPlaylist(playlist.Id, playlistItem.MediaId, childProgress);
                            stepProgress.FireComplete();
                            break;
                        default:
                            stepProgress.FireComplete();
                            break;
                    }
                }
            }
        }
        #endregion


    }

    /// <summary>
    /// Entry list of one playlist. Lookups and removals are linear scans.
    /// </summary>
    class PlaylistItems : DataItemList<PlaylistItem, IPlaylistItem>, IPlaylistItems
    {
        private Playlist owner;

        public PlaylistItems(Playlist owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Adding, removing or changing an entry marks an unchanged owner Modified. An owner
        /// already Added, Deleted or Modified keeps its state, so a new playlist is still saved
        /// through the add path.
        /// </summary>
        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            switch (e.Action)
            {
                case DataItemAction.ItemAdded:
                case DataItemAction.ItemRemoved:
                case DataItemAction.ChildItemChanged:
                    if (owner.ItemState == DataItemState.Nochanged)
                        owner.SetModified();
                    break;
            }
        }

        #region IPlaylistItems 成员

        /// <summary>
        /// The id must be a boxed long. Any other boxed type, such as an int, makes the unboxing
        /// cast throw InvalidCastException.
        /// </summary>
        IPlaylistItem IPlaylistItems.Add(object mediaId)
        {
            return this.Add((long)mediaId);
        }

        /// <summary>
        /// The new entry's record id equals mediaId and its order is 0.
        /// </summary>
        public IPlaylistItem Add(long mediaId)
        {
            PlaylistItem item = new PlaylistItem(this.owner, mediaId);
            this.Add(item);

            return item;
        }

        /// <summary>
        /// Matches on MediaId and returns the first match, or null when none matches.
        /// </summary>
        public IPlaylistItem FindById(long id)
        {
            foreach (PlaylistItem item in this)
            {
                if (item.MediaId == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the same MediaId search through Find.
        /// </summary>
        IPlaylistItem IPlaylistItems.FindById(object id)
        {
            return Find((long)id);
        }
        public IPlaylistItem Find(long id)
        {
            foreach (PlaylistItem item in this)
            {
                if (item.MediaId == id)
                {
                    return item;
                }
            }
            return null;
        }

        bool IPlaylistItems.RemoveById(object id)
        {
            return this.RemoveById((long)id);
        }

        /// <summary>
        /// Compares the record Id, not MediaId, though entries built from a media id have both
        /// equal. It scans from the end, removes only the last match and returns true, or returns
        /// false when nothing matches.
        /// </summary>
        public bool RemoveById(long id)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (id == (Int64)this[i].Id)
                {
                    this.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
