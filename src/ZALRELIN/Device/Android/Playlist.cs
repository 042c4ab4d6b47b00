/*
 * Models a device playlist and its entries as change-tracked records that are turned into protocol
 * nodes and sent as set queries. A new playlist or entry gets a random id, while one loaded from a
 * response node takes the node's values. Edits to the entry list mark the playlist Modified.
 * Saving an entry goes through its playlist, which collects requests into one pending task that
 * DoCommit starts later, or that GetSaveTask hands over directly. The packet is built from ToNode
 * when sent, and the add and update responses replace the entry ids the device changed and then
 * accept the changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Drawing;

using ZALRELIN.Common;
using Port = System.UInt16;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    class Playlist : DataItem<Playlist.ListRecord>, IPlaylist, IMobileItemSync
    {
        internal Playlist(AndroidDevice device, string name)
        {
            this.device = device;
            // The id comes from a Random seeded by a fresh Guid's hash, giving a non-negative int
            // that is used until OnAdded stores the id from the device's add response.
            this.Record.id = new System.Random(Guid.NewGuid().GetHashCode()).Next();
            this.Record.name = name;
            this.items = new PlaylistItems(this);
        }

        internal Playlist(AndroidDevice device, PlaylistResponse.PlaylistNode node)
        {
            this.device = device;
            // A playlist built from a node keeps the device's id and name, and its entries come
            // from node.members.
            this.Record.FromNode(this, node);
            this.items = new PlaylistItems(this, node.members);
        }

        public class ListRecord : DataRecord
        {
            public ListRecord()
            { }

            public int id;
            public string name;

            public void FromNode(Playlist owner, PlaylistResponse.PlaylistNode node)
            {
                this.id = node.id;
                this.name = node.name;
            }
        }

        /// <summary>
        /// Every node carries the id, but name and changed members are filled only for New or
        /// Modified; a Deleted playlist is therefore sent as its id alone, which is what the remove
        /// action uses.
        /// </summary>
        public PlaylistResponse.PlaylistNode ToNode()
        {
            PlaylistResponse.PlaylistNode r = new PlaylistResponse.PlaylistNode();
            r.id = this.Id;
            switch (ItemState)
            {
                    case DataItemState.New:
                    case DataItemState.Modified:
                    r.name = this.Title;
                    // Members are filtered by the playlist's own state, and each member is then
                    // written with its own state.
                    r.members = this.items.ToNode(ItemState);
                    break;
                default:
                    break;
            }
            return r;
        }

        AndroidDevice device;

        /// <summary>
        /// Collects saves into one pending task: the first call builds it and schedules DoCommit,
        /// and later calls before the commit only add their callback to that task, so saving three
        /// entries in a row yields a single request.
        /// </summary>
        internal IQQueryTask GetRequestSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            DataItemIQQueryTask task = requestingSaveTask;
            if (task != null)
            {
                // The helper is set only when there is no SynchronizationContext; each further
                // request calls ContinueDelay on it while the task is pending.
                if (delayExecutionHelper != null)
                    delayExecutionHelper.ContinueDelay();
                task.AddCompleteEvent(completed, userState);
                return task;
            }
            task = GetSaveTaskInner(completed, userState);
            requestingSaveTask = task;
            // With a SynchronizationContext, DoCommit is posted to that context; without one, a
            // DelayExecutionHelper created with 500 runs DoCommit later.
            System.Threading.SynchronizationContext sc =
                System.Threading.SynchronizationContext.Current;
            if (sc != null)
                sc.Post(DoCommit, null);
            else
                delayExecutionHelper = new DelayExecutionHelper(500, DoCommit, null);

            return task;
        }

        DataItemIQQueryTask requestingSaveTask;
        DelayExecutionHelper delayExecutionHelper;
        /// <summary>
        /// Clears both fields before starting, so a request that arrives afterwards builds a new
        /// task instead of joining one already sent; if GetSaveTask already took the task,
        /// requestingSaveTask is null and nothing starts here.
        /// </summary>
        void DoCommit(object state)
        {
            DataItemIQQueryTask task = requestingSaveTask;
            if (task != null)
            {
                delayExecutionHelper = null;
                requestingSaveTask = null;
                task.Start(device.Session);
            }
        }

        /// <summary>
        /// Chooses the action from ItemState: New adds with OnAdded, Modified updates with
        /// OnUpdate, and Deleted removes with no response handler; any other state, or Modified
        /// with Id 0, returns null.
        /// </summary>
        public DataItemIQQueryTask GetSaveTaskInner(SyncItemCompletedHandler completed, object userState)
        {
            DataItemIQQueryTask task = null;
            switch (ItemState)
            {
                case DataItemState.New:
                    task = GetSaveTask(MediaAction.add, OnAdded, completed, userState);
                    break;
                case DataItemState.Deleted:
                    // A deleted playlist with Id 0 is settled locally: its changes are accepted,
                    // the callback (if any) gets Success with Removed, and null is returned so no
                    // request is sent.
                    if (Id == 0)
                    {
                        this.AcceptChanges();
                        if (completed != null)
                            completed(this, new SyncItemCompletedEventArgs(
                                userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Removed));
                    }
                    else
                        task = GetSaveTask(MediaAction.remove, null, completed, userState);
                    break;
                case DataItemState.Modified:
                    if (Id != 0)
                        task = GetSaveTask(MediaAction.update, OnUpdate, completed, userState);
                    break;
                default:
                    break;
            }
            return task;
        }

        /// <summary>
        /// Takes over a pending batched task: the callback joins it, the pending field is cleared
        /// and the helper is cancelled, so the caller starts it and DoCommit finds nothing left to
        /// start; if nothing is pending, a new task is built from the current state.
        /// </summary>
        public DataItemIQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            DataItemIQQueryTask task = requestingSaveTask;
            if (task != null)
            {
                task.AddCompleteEvent(completed, userState);
                requestingSaveTask = null;
                DelayExecutionHelper h = delayExecutionHelper;
                if (h != null)
                {
                    delayExecutionHelper = null;
                    h.Cancel();
                }
            }
            else
                task = GetSaveTaskInner(completed, userState);
            return task;
        }

        private DataItemIQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
        {
            // The packet is built when the task is sent, so edits that joined the pending batch
            // go out with it.
            return new DataItemDelayIQQueryTask(this, item => new IQPacket(IQPacketType.set, new PlaylistQuery(action, ToNode())), callback, completed, userState);
        }

        /// <summary>
        /// On a response only the first node is used: its id becomes the playlist id, entries are
        /// remapped through the members, and then entries and playlist are accepted; an error
        /// response or null items leaves the changes unaccepted.
        /// </summary>
        private void OnAdded(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                PlaylistResponse resp = e.GetResponse<PlaylistResponse>();
                if (resp.items != null)
                {
                    foreach (PlaylistResponse.PlaylistNode node in resp.items)
                    {
                        this.Id = node.id;
                        if (node.members != null)
                        {
                            foreach (PlaylistItemNode itemNode in node.members)
                            {
                                // Members with oldid 0 are skipped; for example, a member with
                                // oldid 12 and id 40 changes any entry whose Id is 12 to 40.
                                if (itemNode.oldid != 0)
                                {
                                    foreach (PlaylistItem item in this.Items)
                                    {
                                        if (item.Id == itemNode.oldid)
                                        {
                                            item.Id = itemNode.id;
                                        }
                                    }
                                }
                            }
                        }
                        items.AcceptChanges();
                        this.AcceptChanges();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same id remapping as OnAdded but over every node, and changes are accepted on any
        /// response, even when items is null.
        /// </summary>
        private void OnUpdate(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                PlaylistResponse resp = e.GetResponse<PlaylistResponse>();
                if (resp.items != null)
                {
                    foreach (PlaylistResponse.PlaylistNode node in resp.items)
                    {
                        foreach (PlaylistItemNode itemNode in node.members)
                        {
                            if (itemNode.oldid != 0)
                            {
                                foreach (PlaylistItem item in this.Items)
                                {
                                    if (item.Id == itemNode.oldid)
                                    {
                                        item.Id = itemNode.id;
                                    }
                                }
                            }
                        }
                    }
                }
                Items.AcceptChanges();
                this.AcceptChanges();
            }
        }

        /// <summary>
        /// Starts the task from GetSaveTask on the device session, which also sends any pending
        /// batched save; returns null when there is nothing to send.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            IQQueryTask t = GetSaveTask(callback, userState);
            if (t != null)
                t.Start(device.Session);
            return t;
        }

        #region IMobileItemSync 成员

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion

		#region IMobileItemSync Memebers

		public AndroidDevice Device
		{
			get { return device; }
		}

		#endregion

		#region IPlaylist Members

		object IObjectIdKeyDataItem.Id
		{
			get { return Record.id; }
		}

		public int Id { get => Record.id; set => Record.id = value; }

		public string Title
		{
			get { return Record.name; }
			set { Record.name = value; }
		}

		public MediaFolderKind Kind
		{
			get { return MediaFolderKind.Global; }
		}

		public PlaylistType Type
		{
			get { return PlaylistType.Normal; }
		}

		MediaAttributes attrs = MediaAttributes.Readable | MediaAttributes.Writable | MediaAttributes.Audio | MediaAttributes.Playable;
		public MediaAttributes Attributes
		{
			get { return attrs; }
		}

		public MediaFolderCategory Category
		{
            get { return MediaFolderCategory.Playlist; }
		}

		public PlaylistItems Items
		{
			get { return items; }
		}

		IPlaylistItems IPlaylist.Items
		{
			get { return items; }
		}

		object IPlaylist.ParentId
		{
			get { return 0; }
		}

		PlaylistItems items;

		public byte[] SmartCriteria
		{
			get { return new byte[0]; }
		}

		public byte[] SmartInfo
		{
			get { return new byte[0]; }
		}

		public DateTime AddedTime
		{
			get { return DateTime.MinValue; }
		}

		public DateTime ModifiedTime
		{
			get { return DateTime.MinValue; }
		}

		public bool IsSmart
		{
			get { return false; }
		}

		public bool Shuffled
		{
			get { return false; }
		}

		public bool Reversed
		{
			get { return false; }
		}

		public int PlayOrder
		{
			get { return 0; }
		}

		public bool ShuffleItems
		{
			get { return false; }
		}

		public bool IsAppleMusic
		{
			get { return false; }
		}

		#endregion
	}

    /// <summary>
    /// Entry that points at a media id; its save requests go through the owning playlist.
    /// </summary>
    class PlaylistItem : DataItem<PlaylistItem.ItemRecord>, IPlaylistItem, IMobileItemSync
    {
        public PlaylistItem(Playlist owner, int mediaid)
        {
            this.owner = owner;
            Record.mediaid = mediaid;
            // Same random id scheme as Playlist; the playlist's add or update response can later
            // replace it through oldid.
            Record.id = new System.Random(Guid.NewGuid().GetHashCode()).Next();
        }

        public PlaylistItem(Playlist owner, PlaylistItemNode node)
        {
            this.owner = owner;
            Record.FromNode(node);
        }

        public class ItemRecord : DataRecord
        {
            public int id;
            public int order = 0;
            public int mediaid;
            public ItemRecord()
            { }

            public void FromNode(PlaylistItemNode node)
            {
                id = node.id;
                mediaid = node.mediaid;
                order = node.order;
            }

            /// <summary>
            /// New entries are sent with state Add and their order, Modified ones with their order
            /// and the default state, and Deleted ones with state Remove and no order; any other
            /// state sends only the id and media id.
            /// </summary>
            public PlaylistItemNode ToNode(DataItemState state)
            {
                PlaylistItemNode node = new PlaylistItemNode();
                node.id = id;
                node.mediaid = mediaid;
                switch (state)
                {
                    case DataItemState.New:
                        node.state = DataUpdateState.Add;
                        node.order = order;
                        break;
                    case DataItemState.Modified:
                        node.order = order;
                        break;
                    case DataItemState.Deleted:
                        node.state = DataUpdateState.Remove;
                        break;
                    default:
                        break;
                }
                return node;
            }
        }
        /// <summary>
        /// Delegates to the owner's batched request, so several entries saved together share one
        /// playlist task and one packet.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return owner.GetRequestSaveTask(completed, userState);
        }

        /// <summary>
        /// Unlike Playlist.Save, nothing starts here; the request goes out when the owner's
        /// DoCommit runs or when Playlist.GetSaveTask takes it over.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            return GetSaveTask(callback, userState);
        }

        #region IPlaylistItem 成员

        public object MediaId
        {
            get { return Record.mediaid; }
        }

        public int Order
        {
            get { return Record.order; }
            set
            {
                Record.order = value;
            }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.id; }
        }

		public int Id
		{
			get
			{
				return Record.id;
			}
			set
			{
				Record.id = value;
			}
		}

        public bool Checked
        {
            get;
            set;
        }

        /// <summary>
        /// Media holds only what a caller sets and is not looked up from MediaId.
        /// </summary>
        public IPlayableMedia Media
        {
            get { return music; }
            set { music = value; }
        }

        #endregion

        Playlist owner;
        IPlayableMedia music;
    }

	class PlaylistItems : DataItemList<PlaylistItem, IPlaylistItem>, IPlaylistItems
	{
        public PlaylistItems(Playlist owner)
		{
			this.owner = owner;
        }

		/// <summary>
		/// Adding, removing or reordering entries marks the playlist Modified, but only from
		/// Unchanged, so a New or Deleted playlist keeps its state and its save action.
		/// </summary>
		protected override void OnItemChanged(DataItemChangeEventArgs e)
		{
			base.OnItemChanged(e);
			switch (e.Action)
			{
				case DataItemAction.Added:
				case DataItemAction.Removed:
				case DataItemAction.PropertySortChanged:
					if (owner.ItemState == DataItemState.Unchanged)
						owner.SetModified();
					break;
			}
		}

        Playlist owner;

        /// <summary>
        /// Loaded entries are added and accepted one by one, so they start unchanged.
        /// </summary>
        public PlaylistItems(Playlist owner, PlaylistItemNode[] nodes)
        {
            this.owner = owner;
            if (nodes != null)
            {
                foreach (PlaylistItemNode v in nodes)
                {
                    PlaylistItem item = new PlaylistItem(this.owner, v);
                    ListAdd(item);
                    item.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Includes only the entries that GetSubChanges returns for the given playlist state, and
        /// writes each with its own ItemState.
        /// </summary>
        public PlaylistItemNode[] ToNode(DataItemState state)
        {
            List<PlaylistItemNode> nodelist = new List<PlaylistItemNode>();
            foreach (PlaylistItem itt in GetSubChanges(state))
            {
                nodelist.Add(itt.Record.ToNode(itt.ItemState));
            }
            return nodelist.ToArray();
        }

        IPlaylistItem IPlaylistItems.Add(object mediaId)
        {
            // Convert.ToInt32 accepts any convertible id, for example the string "15" or a long
            // 15, and throws on a value it cannot convert.
            PlaylistItem r = new PlaylistItem(owner, Convert.ToInt32(mediaId));
            Add(r);
            return r;
        }

        #region IPlaylistItems 成员


        /// <summary>
        /// Compares with int.Equals(object), so only a boxed int with the same value matches; a
        /// long or string id gives null.
        /// </summary>
        public IPlaylistItem FindById(object id)
        {
            foreach (PlaylistItem v in this)
            {
                if (v.Id.Equals(id)) return v;
            }
            return null;
        }

        /// <summary>
        /// Scans from the end and removes only the last entry whose Id matches, using the same
        /// boxed-int rule as FindById; returns false when nothing matches.
        /// </summary>
        public bool RemoveById(object id)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                IPlaylistItem v = this[i];
                if (v.Id.Equals(id))
                {
                    RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
