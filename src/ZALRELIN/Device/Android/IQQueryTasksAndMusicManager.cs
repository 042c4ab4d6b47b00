/*
 * Defines device query tasks that tie a request packet to data-item sync callbacks, plus the music
 * manager that loads, saves and clears music on an Android device through those tasks.
 * DataIQQueryTask keeps a lock-guarded set of item-completed handlers and fires them when the last
 * page of a response arrives. DataItemIQQueryTask can also delete or rename the item's file over
 * ADB, refresh the media scanner, and then accept or reject the item's pending changes. The delay
 * variants build their packet the first time Query is read. MultiIQQueryTask runs queued tasks one
 * after another on one session, with weighted progress and one combined completion. MusicManager
 * tracks a sync state and rebuilds its music and category lists from paged load responses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;

using ZALRELIN.Collections.Generic;
using ZALRELIN.Threading;
using ZALRELIN.Utilities;
using ZALRELIN.Utilities.IO;
using ZALRELIN.Utilities.CA;

using ZALRELIN.Device.Android.Exceptions;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// An IQ query task that also carries a sync object and a sync action, and reports item-level
    /// completion to any number of registered handlers.
    /// </summary>
    internal class DataIQQueryTask : IQQueryTask
    {
        /// <summary>
        /// Fixed at construction and copied into every SyncItemCompletedEventArgs this task builds.
        /// </summary>
        private SyncItemAction action;
        /// <summary>
        /// Guards completedCallbacks only; handlers are never invoked while it is held.
        /// </summary>
        private object synclock = new object();
        /// <summary>
        /// Maps each item-completed handler to the userState it was registered with; the delegate
        /// is the key, so a handler is stored at most once.
        /// </summary>
        private Dictionary<SyncItemCompletedHandler, object> completedCallbacks = new Dictionary<SyncItemCompletedHandler, object>();

        /// <summary>
        /// The first handler goes to the base IQ task and receives every page; the second is
        /// registered as an item-completed handler and is only called on the last page.
        /// </summary>
        public DataIQQueryTask(IQPacket query, IQResponseEventHandler completed, SyncItemCompletedHandler completed2, object userState, object syncObject, SyncItemAction action)
            : base(query, completed, userState)
        {
            this.AddCompleteEvent(completed2, userState);
            this.SyncObject = syncObject;
            this.action = action;
        }

        /// <summary>
        /// The base handler runs first on every page. Item handlers fire only when IsLastPage is
        /// true, and all of them get the same args built from the task's own userState.
        /// </summary>
        protected internal override void OnIQCompleted(object sender, IQResponseEventArgs e)
        {
            base.OnIQCompleted(sender, e);
            if (e.IsLastPage)
            {
                this.FireCompletedCallbacks(e.ToSyncItemCompletedEventArgs(this, userState, this.SyncObject, this.action));
            }
        }

        /// <summary>
        /// A null handler is ignored. A handler that is already registered keeps its first
        /// userState. When the task has already completed, the handler is invoked asynchronously
        /// through BeginInvoke with args rebuilt from the stored result, so a late subscriber still
        /// gets one notification.
        /// </summary>
        public void AddCompleteEvent(SyncItemCompletedHandler completed, object userState)
        {
            if (completed != null)
            {
                lock (synclock)
                {
                    if (!completedCallbacks.ContainsKey(completed))
                        completedCallbacks.Add(completed, userState);
                }

                // This check does not depend on whether the handler was just added, so a duplicate
                // registration made after completion still triggers an invocation.
                if (base.IsCompleted)
                    completed.BeginInvoke(this, new SyncItemCompletedEventArgs(userState, this.SyncObject, this.SyncResult, this.ErrorCode, this.ErrorText, this.action), null, null);
            }
        }
        
        /// <summary>
        /// Null is ignored, and removing a handler that was never registered changes nothing.
        /// </summary>
        public void RemoveCompleteEvent(SyncItemCompletedHandler value)
        {
            if (value != null)
            {
                lock (synclock)
                {
                    completedCallbacks.Remove(value);
                }
            }
        }

        /// <summary>
        /// The map is copied under the lock and enumerated outside it. Handlers may therefore add
        /// or remove handlers without changing the collection being enumerated, and cannot block
        /// other threads on synclock. Handlers run synchronously on the calling thread.
        /// </summary>
        public void FireCompletedCallbacks(SyncItemCompletedEventArgs e)
        {
            Dictionary<SyncItemCompletedHandler, object> dict;
            lock (synclock)
            {
                dict = new Dictionary<SyncItemCompletedHandler, object>(completedCallbacks);
            }
            foreach (KeyValuePair<SyncItemCompletedHandler, object> p in dict)
            {
                if (p.Key != null)
                    p.Key.Invoke(this, e);
            }
        }

        public SyncItemAction Action
        {
            get { return this.action; }
        }
    }

    /// <summary>
    /// An IQ task whose packet is created on demand: the base receives a null packet, and getQuery
    /// supplies it later.
    /// </summary>
    internal class IQDelayQueryTask : IQQueryTask
    {
        private GetIQQueryHandler getQuery;

        public IQDelayQueryTask(GetIQQueryHandler getQuery, IQResponseEventHandler completed1, SyncCompletedHandler completed2, object userState)
            : base(null, completed1, completed2, userState)
        {
            this.getQuery = getQuery;
        }

        /// <summary>
        /// On the first read, getQuery(null) builds the packet and it is cached in the query field.
        /// If getQuery returns null, the next read calls it again.
        /// </summary>
        public override IQPacket Query 
        { 
            get
            {
                if (query == null && getQuery != null)
                {
                    query = getQuery(null);
                }
                return base.Query;
            }             
        }
    }

    /// <summary>
    /// An IQ task whose sync object is an IDataItem. Its action is taken from the item's state when
    /// the task is constructed, and its completion commits or rolls back the item's pending
    /// changes.
    /// </summary>
    internal class DataItemIQQueryTask : DataIQQueryTask, ITransactionAsyncTask
    {
        /// <summary>
        /// Added maps to Add, Deleted to Delete and Modified to Modify. Any other state maps to
        /// None, which gets no file handling in OnIQCompleted.
        /// </summary>
        private static SyncItemAction ItemStateToSyncAction(DataItemState state)
        {
            switch (state)
            {
                case DataItemState.Added:
                    return SyncItemAction.Add;
                case DataItemState.Deleted:
                    return SyncItemAction.Delete;
                case DataItemState.Modified:
                    return SyncItemAction.Modify;
                default:
                    return SyncItemAction.None;
            }
        }

        /// <summary>
        /// dataItem must not be null, because its ItemState is read while the base-constructor
        /// arguments are evaluated.
        /// </summary>
        public DataItemIQQueryTask(IDataItem dataItem, IQPacket packet, SyncItemCompletedHandler completed, object userState)
            : base(packet, null, completed, userState, dataItem, ItemStateToSyncAction(dataItem.ItemState))
		{}
		
		public DataItemIQQueryTask(IDataItem dataItem, IQPacket packet, IQResponseEventHandler completed1, SyncItemCompletedHandler completed2, object userState)
			: base(packet, completed1, completed2, userState, dataItem, ItemStateToSyncAction(dataItem.ItemState))
		{}

        /// <summary>
        /// The file step runs only for file media when the session has a device serial. On success
        /// it forces e.State to response, whatever the device reported. This runs for every page
        /// delivered to the task.
        /// </summary>
        protected internal override void OnIQCompleted(object sender, IQResponseEventArgs e)
        {
            if (this.DataItem is IFileMedia && session != null && !string.IsNullOrEmpty(this.session.DeviceSN))
            {
				IFileMedia m = (IFileMedia)this.DataItem;
				IAsyncTask task;
				switch (this.Action)
				{
				// The file is deleted over ADB. A null task or a failed wait leaves e.State as the
				// device reported it.
				case SyncItemAction.Delete:
					    task = ADBFileHelper.DeleteFile(session.DeviceSN, m.Path);
					    if (task == null) break;
					    if (!this.WaitTaskDone(task))
						    break;
                        e.State = IQResponseType.response;
						break;
					case SyncItemAction.Modify:
						string from = m.Path;
						// The new name is built from Title and Extension and placed in the old
						// file's directory. For example, a file at "/sdcard/Music/a.mp3" becomes a
						// file named from the item's title inside "/sdcard/Music".
						string to = UnixPath.Combine(UnixPath.GetDirectoryName(from), UnixPath.ChangeExtension(m.Title, m.Extension));
                        task = ADBFileHelper.RenameFile(session.DeviceSN, from, to);
						if (!this.WaitTaskDone(task))
							break;
						
						// The new path is scanned first. Only if that scan succeeds is the old
						// path scanned, with its result ignored, and the state marked as response.
						if(this.ExecuteTask(Protocols.MediaOperator.GetMediaScannerTask(session, to, null, null)))
						{
							this.ExecuteTask(Protocols.MediaOperator.GetMediaScannerTask(session, from, null, null));
							e.State = IQResponseType.response;
						}
						break;
				}
            }

            // Changes are accepted before the base call, so item handlers fired in the base see
            // the committed item. Rejection happens after the base call, so on failure the
            // handlers still see the pending values.
            if(e.State == IQResponseType.response)
                DataItem.AcceptChanges();
			
            base.OnIQCompleted(sender, e);
			
			if(e.State != IQResponseType.response)
                DataItem.RejectChanges();
        }
		
		/// <summary>
		/// After the base cancellation, the item's pending changes are rolled back so it returns to
		/// its last accepted state.
		/// </summary>
		public override void Cancel()
		{
			base.Cancel();
	        if (this.DataItem != null)
                this.DataItem.RejectChanges();
		}	

        public IDataItem DataItem
        {
            get { return (IDataItem)this.SyncObject; }
        }

        /// <summary>
        /// True only when the task adds the item.
        /// </summary>
        public bool WithCount
        {
            get { return this.Action == SyncItemAction.Add; }
        }
    }
	
	/// <summary>
	/// A folder-rename task for photos. When the device reports success, each photo in the folder
	/// is rescanned at its old path and at its path under the folder's new location before the base
	/// commits the folder.
	/// </summary>
	internal class PhotoFolderRenameIQQueryTask : DataItemIQQueryTask
    {
		public PhotoFolderRenameIQQueryTask(PhotoFolder dataItem, IQPacket packet, IQResponseEventHandler completed1, SyncItemCompletedHandler completed2, object userState)
			: base(dataItem, packet, completed1, completed2, userState)
		{}
		
		protected internal override void OnIQCompleted(object sender, IQResponseEventArgs e)
        {
			if(e.State == IQResponseType.response)
			{
				PhotoFolder dataItem = this.DataItem as PhotoFolder;
				
				if(dataItem != null)
				{
					foreach(Photo photo in dataItem.Items)
					{
						// Delete old photo's Media item from media database
						this.ExecuteTask(Protocols.MediaOperator.GetMediaScannerTask(dataItem.Owner.Device.Session, photo.Path, null, null));
						
						// Insert new photo's Media item to media database
						string newpath = UnixPath.Combine(dataItem.Path, photo.FileName);
						bool success = this.ExecuteTask(Protocols.MediaOperator.GetMediaScannerTask(dataItem.Owner.Device.Session, newpath, null, null));
						// Path is updated only for photos whose new location scanned successfully.
						// AcceptChanges then keeps the update from counting as a pending change.
						if(success)
						{
							photo.BeginEdit();		// Don't indicate added, modified or deleted event.
							photo.Path = newpath;
							photo.EndEdit();
							photo.AcceptChanges();
						}
					}
				}
			}
			
			// The base runs after the path updates, so its accept or reject step and its callbacks
			// see photos that already point into the renamed folder.
			base.OnIQCompleted(sender, e);
		}
	}
	
	/// <summary>
	/// The same rename handling as the photo folder task, applied to the videos of a video folder.
	/// </summary>
	internal class VideoFolderRenameIQQueryTask : DataItemIQQueryTask
    {
		public VideoFolderRenameIQQueryTask(VideoFolder dataItem, IQPacket packet, IQResponseEventHandler completed1, SyncItemCompletedHandler completed2, object userState)
			: base(dataItem, packet, completed1, completed2, userState)
		{}
		
		protected internal override void OnIQCompleted(object sender, IQResponseEventArgs e)
        {
			if(e.State == IQResponseType.response)
			{
				VideoFolder dataItem = this.DataItem as VideoFolder;
				
				if(dataItem != null)
				{
					// Each video is rescanned at its old path and at its new path. Path is changed
					// only when the new path scans successfully.
					foreach(Video video in dataItem.Items)
					{
						// Delete old video's Media item from media database
						this.ExecuteTask(Protocols.MediaOperator.GetMediaScannerTask(dataItem.Owner.Device.Session, video.Path, null, null));
						
						// Insert new video's Media item to media database
						string newpath = UnixPath.Combine(dataItem.Path, video.FileName);
						bool success = this.ExecuteTask(Protocols.MediaOperator.GetMediaScannerTask(dataItem.Owner.Device.Session, newpath, null, null));
						if(success)
						{
							video.BeginEdit();		// Don't indicate added, modified or deleted event.
							video.Path = newpath;
							video.EndEdit();
							video.AcceptChanges();
						}
					}
				}
			}
			
			base.OnIQCompleted(sender, e);
		}
	}

    /// <summary>
    /// A data-item task whose packet is built from the item when Query is first read, not at
    /// construction. The sync action is still fixed at construction from the item's state.
    /// </summary>
    internal class DataItemDelayIQQueryTask : DataItemIQQueryTask
    {
        private GetIQQueryHandler getQuery;

        public DataItemDelayIQQueryTask(IDataItem dataItem, GetIQQueryHandler getQuery, IQResponseEventHandler completed1, SyncItemCompletedHandler completed2, object userState)
            : base(dataItem, null, completed1, completed2, userState)
        {
            this.getQuery = getQuery;
        }

        public override IQPacket Query
        {
            get
            {
                if (query == null && getQuery != null)
                {
                    // getQuery receives the item itself, so the packet reflects any edits made
                    // between construction and the first read.
                    query = getQuery(this.DataItem);
                }
                return base.Query;
            }
        }
    }

    /// <summary>
    /// Runs a list of IQ query tasks strictly one after another on one session, reporting progress
    /// weighted by each task's progressWeight and a single completion for the batch.
    /// </summary>
    internal class MultiIQQueryTask : BaseAsyncTask, IAsyncTask
    {
        private Session session;
        private List<IQQueryTask> tasks;
        private IAsyncTask asyncTask;
        /// <summary>
        /// Position of the task now running; OnTaskCompleted, progress reporting and Cancel all
        /// read tasks at this index.
        /// </summary>
        private int index;
        /// <summary>
        /// Sum of the weights of the tasks that have finished; it is added to when a task delivers
        /// its last page.
        /// </summary>
        private int completedWeight;
        /// <summary>
        /// Computed once, when Start(0) runs, as the sum of all task weights.
        /// </summary>
        private int totalWeight;
        private IQResponseType responseState = IQResponseType.response;
        /// <summary>
        /// An optional second completion handler, called after the base completion with the same
        /// args.
        /// </summary>
        private SyncCompletedHandler completed2;

        public MultiIQQueryTask(Session session, SyncCompletedHandler completed, object userState)
            : this(session, completed, null, userState)
        { }

        public MultiIQQueryTask(Session session, SyncCompletedHandler completed, SyncCompletedHandler completed2, object userState)
            : base(completed, userState)
        {
            this.session = session;
            this.tasks = new List<IQQueryTask>();
            this.completed2 = completed2;
        }

        public void Add(IQPacketType iqType, IQQuery query, IQResponseEventHandler handler, object userState)
        {
            this.Add(new IQPacket(iqType, query), handler, userState);
        }

        /// <summary>
        /// Tasks are only queued here; nothing runs until Start. A task appended while the batch is
        /// running still runs if it is added before the last queued task finishes, because the
        /// count is re-read after each task.
        /// </summary>
        public void Add(IQPacket query, IQResponseEventHandler handler, object userState)
        {
            IQQueryTask task = new IQQueryTask(query, handler, userState);
            tasks.Add(task);
        }

        public void Add(IQPacket query, IQResponseEventHandler handler, object userState, int progressWeight)
        {
            this.Add(query, handler, null, userState, progressWeight);
        }

        public void Add(IQPacket query, IQResponseEventHandler handler, SyncPageReadHandler pageCompleted, object userState, int progressWeight)
        {
            IQQueryTask task = new IQQueryTask(query, handler, pageCompleted, null, userState, progressWeight);
            tasks.Add(task);
        }

        public void Add(IQQueryTask task)
        {
            if (task != null)
            {
                tasks.Add(task);
            }
        }

        /// <summary>
        /// Every page is forwarded to the running task. On the last page the batch adds that task's
        /// weight, reports progress, and then stops on cancellation, starts the next task, or
        /// finishes using the final task's args. For example, with weights 1 and 3, the first task
        /// finishing reports 1*100/4 = 25.
        /// </summary>
        private void OnTaskCompleted(object sender, IQResponseEventArgs e)
        {
            IQQueryTask task = CurrentTask;
            task.OnIQCompleted(sender, e);
            if (e.IsLastPage)
            {
                int i = this.index + 1;
                this.completedWeight += task.progressWeight;
                base.OnProgress(completedWeight * 100 / totalWeight);
                // Overwritten after each task. Only the cancellation path builds its completion
                // args from this value; the normal path passes e through.
                responseState = e.State;
                if (IsCancelled)
                {
                    responseState = IQResponseType.cancelled;
                    OnAllCompleted(this, new IQResponseEventArgs(responseState, userState));
                }
                else
                {
                    if (i < tasks.Count)
                        Start(i);
                    else
                        OnAllCompleted(sender, e);
                }
            }
        }

        /// <summary>
        /// The args are converted once and shared by both handlers. Complete runs last, after both
        /// handlers have returned.
        /// </summary>
        private void OnAllCompleted(object sender, IQResponseEventArgs e)
        {
            SyncCompletedEventArgs args = e.ToSyncCompletedEventArgs(this, userState);
            base.OnCompleted(args);
            if (this.completed2 != null)
                this.completed2(this, args);
            base.Complete();
        }

        /// <summary>
        /// Only a task in the Ready state can start, so a second call is ignored.
        /// </summary>
        public void Start()
        {
            if (this.State != AsyncTaskState.Ready)
                return;
            this.State = AsyncTaskState.Running;
            this.Start(0);
        }

        private void Start(int index)
        {
            if (index < tasks.Count)
            {
                // The total weight is summed only when the first task starts, so later additions
                // do not change it.
                if (index == 0)
                {
                    this.totalWeight = 0;
                    foreach (IQQueryTask task in tasks)
                    {
                        totalWeight += task.progressWeight;
                    }
                }
                this.index = index;
                IQQueryTask currentTask = tasks[index];
                // The sub-task reports back through OnTaskCompleted, which chains on to the next
                // task. Its progress events are relayed through currentTaskProgressChanged.
                asyncTask = currentTask.Start(session, new IQResponseEventHandler(OnTaskCompleted));
                asyncTask.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(currentTaskProgressChanged);

                if (index == 0)
                    base.OnProgress(0);
            }
            else
            {
                // Only reached with an empty list. Completion is queued on the thread pool, so it
                // is raised after Start returns, with full progress and a response state.
                ThreadPool.QueueUserWorkItem(new WaitCallback(AllCompleted), userState);
            }
        }

        private void AllCompleted(object userState)
        {
            base.OnProgress(100);
            OnAllCompleted(null, new IQResponseEventArgs(IQResponseType.response, userState));
        }

        /// <summary>
        /// Scales the running task's percentage into overall progress. For example, with weights 1
        /// and 3, the first task done and the second at 50%: (1 + 50*3/100)*100/4 = (1+1)*100/4 =
        /// 50, using integer division throughout.
        /// </summary>
        private void currentTaskProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            IQQueryTask task = tasks[index];
            base.OnProgress((completedWeight + e.ProgressPercentage * task.progressWeight / 100) * 100 / totalWeight);
        }

        /// <summary>
        /// Cancels the running sub-task and marks every queued task after it as cancelled. The
        /// batch notices the cancellation through IsCancelled when the running task delivers its
        /// last page.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            if (asyncTask != null)
                asyncTask.Cancel();

            for (int i = this.index + 1; i < tasks.Count; ++i)
            {
                IQQueryTask t = tasks[i];
                t.Cancel();
            }
        }

        private IQQueryTask CurrentTask
        {
            get { return tasks[this.index]; }
        }
    }

    /// <summary>
    /// Maps a data item's state to the media action used in device requests: Added to add, Modified
    /// to update, Deleted to remove, and anything else to none.
    /// </summary>
    internal static class MediaActionHelper
    {
        public static MediaAction ToAction(this DataItemState state)
        {
            switch (state)
            {
                case DataItemState.Added:
                    return MediaAction.add;
                case DataItemState.Modified:
                    return MediaAction.update;
                case DataItemState.Deleted:
                    return MediaAction.remove;
                default:
                    return MediaAction.none;
            }
        }
    }

    #region Music
    /**************************************************************************/
    internal class MusicManager : IMusicManager, IMobilePrepareSaveSync
    {
        /// <summary>
        /// The full extension list, which includes flac; it is used when the OS version is unknown,
        /// cannot be read, or is 3.1 or later.
        /// </summary>
        private static string[] supportFileExtensions = new string[] { "mp3", "aac", "ogg", "m4a", "flac", "wav" };
        /// <summary>
        /// The same list without flac, used for OS versions below 3.1.
        /// </summary>
        private static string[] supportFileNoFlacExtensions = new string[] { "mp3", "aac", "ogg", "m4a", "wav" };

        /// <summary>
        /// Cached result of SupportFileExtensions; it stays null until a nonzero OS version has
        /// been read.
        /// </summary>
        private string[] supportExtensions = null;

        private AndroidDevice device;
        private MusicList musicList;
        private MusicCategoryList albums, genres, artists;
        private Playlists playlists;

        /// <summary>
        /// Set to NOTLOAD by Reset, LOADING or SAVING while work runs, and LOADED, FAILED or DIRTY
        /// by the handlers and MarkDirty.
        /// </summary>
        private SyncState syncState;

        /// <summary>
        /// During a load, holds local musics flagged IsNew, keyed by lower-cased path, so device
        /// entries can be matched to them case-insensitively.
        /// </summary>
        private Dictionary<string, Music> loadSyncMusics = new Dictionary<string, Music>();
        /// <summary>
        /// Category lookups keyed by node id. They are cleared on the first page of each load and
        /// kept for the later pages.
        /// </summary>
        private Dictionary<int, MusicCategory> loadAlbumDict = new Dictionary<int, MusicCategory>();
        private Dictionary<int, MusicCategory> loadArtistDict = new Dictionary<int, MusicCategory>();
        private Dictionary<int, MusicCategory> loadGenreDict = new Dictionary<int, MusicCategory>();

        public MusicManager(AndroidDevice device)
        {
            this.device = device;

            this.musicList = new MusicList(this);
            this.albums = new MusicCategoryList();
            this.artists = new MusicCategoryList();
            this.genres = new MusicCategoryList();

            this.playlists = new Playlists(device);
        }

        /// <summary>
        /// Empties the music and category lists and resets the playlists, marking the music data as
        /// not loaded.
        /// </summary>
        internal void Reset()
        {
            syncState = SyncState.NOTLOAD;

            this.musicList.ListClear();
            this.albums.Clear();
            this.genres.Clear();
            this.artists.Clear();

            this.playlists.Reset();
        }

        /// <summary>
        /// Marks both the music data and the playlists as out of date.
        /// </summary>
        internal void MarkDirty()
        {
            syncState = SyncState.DIRTY;
            this.playlists.MarkDirty();
        }
        
        /********************************IMusicManager********************************/
        #region IMusicManager Members

        public Protocols.Session Session
        {
            get { return device.Session; }
        }

        public AndroidDevice Device
        {
            get { return device; }
        }

		/// <summary>
		/// Loads with a page size of 20 and no per-page callback.
		/// </summary>
		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return this.Load(20, null, callback, userState);
        }

        /// <summary>
        /// Every page returned by the device passes through OnLoadMusics, which rebuilds the lists
        /// and sets syncState.
        /// </summary>
        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            syncState = SyncState.LOADING;
            return Protocols.MediaOperator.LoadMusics(device.Session, pageSize, OnLoadMusics, pageCompleted, completed, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return this.Save(callback, null, userState);
        }

        /// <summary>
        /// Each changed music adds its own save task, and the batch runs them in order.
        /// OnSaveMusices is the batch's main handler and allcompleted its second one. With no
        /// changes, the empty batch completes on the thread pool with a response.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allcompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            syncState = SyncState.SAVING;
            MultiIQQueryTask task = new MultiIQQueryTask(device.Session, OnSaveMusices, allcompleted, userState);
            foreach (Music m in this.musicList.GetChanges())
            {
                task.Add(m.GetSaveTask(itemCompleted, userState));
            }

            task.Start();
            return task;
        }

        /// <summary>
        /// Only a Completed result moves the state to LOADED; any other result leaves it at SAVING.
        /// </summary>
        private void OnSaveMusices(object sender, SyncCompletedEventArgs args)
        {
            if (args.Result == SyncResult.Completed)
                this.syncState = SyncState.LOADED;
        }

        /// <summary>
        /// Returns null for a null node. Otherwise it returns the category already seen with that
        /// id, or creates one and appends it to both the lookup and the visible list.
        /// </summary>
        private MusicCategory CheckAddCategory(MediaCategoryNode node, Dictionary<int, MusicCategory> dict, MusicCategoryList list)
        {
            MusicCategory category = null;
            if (node != null && !dict.TryGetValue(node.id, out category))
            {
                category = new MusicCategory(node.id, node.name);
                dict.Add(node.id, category);
                list.Add(category);
            }
            return category;
        }

        /// <summary>
        /// The first page strips the list and keeps aside only musics flagged IsNew. Each device
        /// node then reuses a kept music with the same lower-cased path, or creates a new one. All
        /// kept musics are added back after the first page's nodes, so local additions survive the
        /// reload. Any failed page sets FAILED.
        /// </summary>
        private void OnLoadMusics(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                Dictionary<string, Music> dict = this.loadSyncMusics;

                if (args.IsFirstPage)
                {
                    dict.Clear();
                    this.loadAlbumDict.Clear();
                    this.loadArtistDict.Clear();
                    this.loadGenreDict.Clear();
                    // Iterating from the end keeps the remaining indices valid while items are
                    // removed.
                    for (int i = this.musicList.Count - 1; i >= 0; --i)
                    {
                        Music music = (Music)this.musicList[i];
                        this.musicList.ListRemoveAt(i);
                        if ((music.Attributes & MediaAttributes.IsNew) == MediaAttributes.IsNew)
                        {
                            // Lower-casing makes "/sdcard/Music/A.mp3" and "/sdcard/music/a.mp3"
                            // match the same entry.
                            dict.Add(music.Path.ToLower(), music);
                        }
                    }

                    this.musicList.Clear();
                    this.albums.Clear();
                    this.artists.Clear();
                    this.genres.Clear();
                }

                AudioResponse response = args.GetResponse<AudioResponse>();
                if (response.items != null)
                {
                    // These lookups are kept across the pages of one load, so they merge duplicates
                    // from every page.
                    Dictionary<int, MusicCategory> albumDict = this.loadAlbumDict;
                    Dictionary<int, MusicCategory> artistDict = this.loadArtistDict;
                    Dictionary<int, MusicCategory> genreDict = this.loadGenreDict;

                    foreach (AudioNode node in response.items)
                    {
                        MusicCategory album = this.CheckAddCategory(node.album, albumDict, this.albums);
                        MusicCategory artist = this.CheckAddCategory(node.artist, artistDict, this.artists);
                        MusicCategory genre = this.CheckAddCategory(node.genre, genreDict, this.genres);

                        Music music;
                        // A match means a locally added music now exists on the device. Its new
                        // flag is cleared and it takes the device's data, but it is not appended
                        // here; it was already re-added on the first page.
                        if (dict.TryGetValue(node.path.ToLower(), out music))
                        {
                            music.ResetNewAdded();
                            music.Load(node, album, artist, genre);
                        }
                        else
                        {
                            music = new Music(this, node, album, artist, genre);
                            this.musicList.ListAdd(music);
                        }
                        
                        // Marks the freshly loaded state as the baseline, so loading does not
                        // count as pending changes.
                        music.AcceptChanges();
                    }
                }

                if (args.IsFirstPage)
                {
                    foreach (Music m in dict.Values)
                    {
                        ((DataItemList<Music, IAudio>)this.musicList).Add(m);
                    }
                }

                // LOADED is set only after the last page, so the state stays LOADING between
                // pages.
                if (args.IsLastPage)
                {
                    this.syncState = SyncState.LOADED;
                }
            }
            else
            {
                this.syncState = SyncState.FAILED;
            }
        }

        /// <summary>
        /// Sends a remove-all request for playlists and then one for audio, in that order.
        /// OnClearPlaylists handles the first response, and OnClearAll handles the batch result.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            MultiIQQueryTask task = new MultiIQQueryTask(device.Session, OnClearAll, completed, userState);
            task.Add(new IQPacket(IQPacketType.set, new MediaIQQuery("playlist", MediaAction.remove)), OnClearPlaylists, null);
            task.Add(new IQPacket(IQPacketType.set, new MediaIQQuery("audio", MediaAction.remove)), null, null);
            task.Start();
            return task;
        }

        /// <summary>
        /// Runs inside the batch's callback and blocks on the playlist load and save. In both
        /// branches the local playlists end up empty and marked LOADED.
        /// </summary>
        private void OnClearPlaylists(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                IAsyncTask task;
                // Playlists are loaded first if needed, so the Clear and Save that follow operate
                // on the device's actual list.
                if (this.Playlists.SyncState != SyncState.LOADED)
                {
                    task = this.Playlists.Load(null, null);
                    task.WaitDone();
                    task = null;
                }

                this.Playlists.Clear();
                task = this.Playlists.Save(null, null);
                if (task.WaitDone())
                    e.State = IQResponseType.response;
                task = null;

                this.playlists.ListClear();
                this.playlists.SyncState = SyncState.LOADED;
            }
            else
            {
                this.playlists.ListClear();
                this.playlists.SyncState = SyncState.LOADED;
            }
        }

        /// <summary>
        /// A completed batch empties every local list and marks the data LOADED; any other result
        /// marks it FAILED.
        /// </summary>
        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed)
            {
                this.musicList.ListClear();
                this.playlists.ListClear();
                this.artists.Clear();
                this.albums.Clear();
                this.genres.Clear();
                syncState = SyncState.LOADED;
            }
            else
            {
                syncState = SyncState.FAILED;
            }
        }

        /// <summary>
        /// None and Overwrite need no work. Load, Merge and PrepareSave load only when the data is
        /// not already LOADED. The clean and clear purposes wipe the device. DifferenceSave returns
        /// null, and any other value throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.None:
                case PurposeOfPrepareSave.Overwrite:
                    // A DummyAsyncTask stands in as an already-finished task, so callers always
                    // get a task object back.
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Load:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.PrepareSave:
                    if (SyncState == SyncState.LOADED)
                        return new DummyAsyncTask(true, completed, userState);
                    else
                        return this.Load(completed, userState);
                case PurposeOfPrepareSave.CleanSave:
                case PurposeOfPrepareSave.Clear:
                case PurposeOfPrepareSave.CleanBeforeRestore:
                    return this.ClearAll(completed, userState);
            }

            if (purpose != PurposeOfPrepareSave.DifferenceSave)
                throw new ArgumentOutOfRangeException("Purpose");

            return null;
        }

        /// <summary>
        /// No check is performed for any purpose; callers always receive null.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Update | MobileSyncMethods.Replace; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        /// <summary>
        /// The sum of the sync versions of the music list and the playlists.
        /// </summary>
        public int SyncVersion
        {
            get
            {
                return ((DataItemListInternal)this.musicList).SyncVersion + ((DataItemListInternal)this.playlists).SyncVersion;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Music | MobileSyncSupports.Playlist | MobileSyncSupports.ReadWrite; }
        }

        #region IMusicManager Members

        /// <summary>
        /// The cached list is returned when present. A Major version of 0, or an exception while
        /// reading the version, returns the full list without caching it, so a later call tries
        /// again. For example, version 2.3 caches the list without flac, while 3.1 or 4.0 caches
        /// the full list.
        /// </summary>
        public string[] SupportFileExtensions
        {
            get
            {
                if (supportExtensions != null)
                    return supportExtensions;

                try
                {
					Version systemVersion = this.device.DeviceInfo.OSVersionCode;
					if(systemVersion.Major == 0)
                		return supportFileExtensions;

                	if (systemVersion.CompareTo(new Version(3, 1)) >= 0)
                    	this.supportExtensions = supportFileExtensions;
                    else
                        this.supportExtensions = supportFileNoFlacExtensions;
                    return this.supportExtensions;
                }
                catch { }
				
                return supportFileExtensions;
            }
        }

        public IEncodeParams EncodeParams
        {
            // A new parameter object is built on every read.
            get { return ZALRELIN.Conversion.EPEncodeParams.BuildAudioEncodeParams(MobilePlatformID.Android); }
        }

        #endregion

        #region IMediaCategoryManager Members

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Music | MediaCapacitability.Videos | MediaCapacitability.Photos; }
        }

        #endregion

        #region IAudioManager Members

        public IAudioList Musics
        {
            get { return this.musicList; }
        }

        public IAudioCategoryList Artists
        {
            get { return this.artists; }
        }

        public IAudioCategoryList Albums
        {
            get { return this.albums; }
        }

        public IAudioCategoryList Genres
        {
            get { return this.genres; }
        }

        #endregion

        #region IPlaylistManager Members

        /// <summary>
        /// The explicit interface property and the public Playlists property return the same
        /// instance.
        /// </summary>
        IPlaylists IPlaylistManager.Playlists
        {
            get { return this.playlists; }
        }

        public Playlists Playlists
        {
            get { return this.playlists; }
        }

        #endregion

        #endregion
    }
    #endregion
}
