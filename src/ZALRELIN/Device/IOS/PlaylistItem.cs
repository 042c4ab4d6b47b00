/*
 * Represents one entry of a playlist on an iOS device, keeping its id, order and media id in a
 * change-tracked record. An entry can be saved on its own: Save queues a task on the owning
 * playlist's write connection. That task adds, removes or replaces this one media reference in the
 * playlist according to the entry's state, then accepts the entry on success and reports through
 * the item callback.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using ZALRELIN.Design;

    internal class PlaylistItem : DataItem<PlaylistItem.ItemRecord>, IPlaylistItem
    {
        private Playlist parent;
        /// <summary>
        /// Set only through Media. It is not part of the record, so it is neither tracked nor
        /// saved.
        /// </summary>
        private IPlayableMedia music;
        private MediaAttributes attrs;

        /// <summary>
        /// The record id is set to the media id, so Id and MediaId start equal. The shorter
        /// overload passes order 0.
        /// </summary>
        public PlaylistItem(Playlist parent, long mediaId, int order)
        {
            this.parent = parent;
            this.Record = new ItemRecord(mediaId, mediaId, order);
        }

        public PlaylistItem(Playlist parent, long mediaId)
            : this(parent, mediaId, 0)
        {
        }

        #region 类型

        public class ItemRecord : DataRecord
        {
            public Int64 id;
            public Int32 order;
            public Int64 mediaid;

            public ItemRecord()
            { }
            public ItemRecord(Int64 id, Int64 mediaid, Int32 order)
            {
                this.id = id;
                this.order = order;
                this.mediaid = mediaid;
            }
        }

        #endregion

        #region IPlaylistItem

        /// <summary>
        /// Same flag mapping as the playlist's save, and OnComplete clears these flags again.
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
            return new SavePlayListAsyncTask(parent, this, callback, userState);
        }

        /// <summary>
        /// Needs a parent playlist whose own parent is set, since WriteConn is reached through
        /// both.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            AsyncTask task = GetSaveTask(callback, userState);
            parent.WriteConn.AddTaskDelayCommit(task);
            return task;
        }

        Object IObjectIdKeyDataItem.Id
        {
            get { return Record.id; }
        }

        public long Id
        {
            get { return Record.id; }
        }


        public Int64 MediaId { get { return Record.mediaid; } }
        Object IPlaylistItem.MediaId
        {
            get { return Record.mediaid; }
        }
        public Int32 Order
        {
            get
            {
                return Record.order;
            }
            set
            {
                Record.order = value;
            }
        }

        public bool Checked { get; set; }

        public IPlayableMedia Media
        {
            get { return this.music; }
            set { music = value; }
        }
        #endregion

        /// <summary>
        /// The base gets no completion handler. callback runs from OnComplete with the entry as
        /// sender and the playlist in the event args.
        /// </summary>
        class SavePlayListAsyncTask : AsyncExecuteTask
        {
            private Playlist playlist;
            private PlaylistItem playlistItem;
            private SyncItemCompletedHandler callback;

            private SyncItemAction action;

            public SavePlayListAsyncTask(Playlist playlist, PlaylistItem playlistItem, SyncItemCompletedHandler callback, object userState)
                : base(playlist, userState, null)
            {
                if (playlist == null)
                    throw new ArgumentNullException("playlist");

                this.playlist = playlist;
                this.playlistItem = playlistItem;
                this.callback = callback;
            }

            protected override void OnExecute()
            {
                IMediaDB mediaDB = playlist.MediaDB;
                // The action is chosen from this entry's own state, not the playlist's state.
                switch (playlistItem.ItemState)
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
                    // Nothing to write, so the task completes at once.
                    case DataItemState.Nochanged:
                        //如果状态是DataItemState.Nochanged就不继续执行了
                        FireComplete();
                        break;
                }
            }
            protected override void OnComplete(EventArgs e)
            {
                // Flags are cleared even on failure, and only a success accepts the entry.
                playlistItem.attrs &= ~(MediaAttributes.Dirty | MediaAttributes.Added | MediaAttributes.Modified);

                if (this.SyncResult == SyncResult.SUCCEEDED)
                {
                    playlistItem.AcceptChanges();
                }
                if (this.callback != null)
                    callback(playlistItem, new SyncItemCompletedEventArgs(this.userState, playlist, this.SyncResult, 0, this.errorText, action));

                base.OnComplete(e);
            }

            /// <summary>
            /// Looks up the playlist by its id and adds this entry's media to it. It then replaces
            /// the playlist record with the info read, which resets fields not copied from
            /// IPlayListInfo.
            /// </summary>
            private void AddAction(IMediaDB mediaDB, IProgress progress)
            {
                IPlayListInfo pl = mediaDB.GetPlaylist(playlist.Id);
                mediaDB.AddMediaToPlaylist(pl.Id, playlistItem.MediaId, progress);
                playlist.Assign(pl);
            }
            private void DeleteAction(IMediaDB mediaDB, IProgress progress)
            {
                // With playlist id 0 there is nothing in the database to remove from, so the task
                // just completes.
                if (playlist.Id == 0)
                {
                    progress.FireComplete();
                    return;
                }
                mediaDB.RemoveMediaFromPlaylist(playlist.Id, playlistItem.MediaId, progress);
            }
            /// <summary>
            /// Two steps, one performed before removing the original media id and one before adding
            /// the current one.
            /// </summary>
            private void ModifiedAction(IMediaDB mediaDB, IProgress progress)
            {
                StepsProgress steps = new StepsProgress(progress, 2);
                steps.PerformStep();
                mediaDB.RemoveMediaFromPlaylist(playlist.Id, playlistItem.OriginalRecord.mediaid, steps);
                steps.PerformStep();
                mediaDB.AddMediaToPlaylist(playlist.Id, playlistItem.MediaId, steps);
                steps.FireComplete();
            }
        }
    }
}
