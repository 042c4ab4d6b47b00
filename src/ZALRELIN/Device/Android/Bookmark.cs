/*
 * Manages a phone's browser bookmarks. BookmarkManager owns one BookmarkList and answers the
 * prepare and clear steps of a save, while BookmarkList loads, holds and saves Bookmark items.
 * Loading replaces the local list with the phone's bookmarks and keeps their phone ids, and Add
 * gives new bookmarks local ids above those. Save turns each changed bookmark into a set query
 * whose action follows its ItemState and runs them together. ClearAll removes every bookmark on
 * the phone with one request and empties the list only when the phone answers with a response.
 */
using System;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Android
{
    #region BookmarkManager
    internal class BookmarkManager : IBrowserMarkManager
	{
		private AndroidDevice device;

		private BookmarkList bookmarks;

		public BookmarkManager(AndroidDevice device)
		{
			this.device = device;
			this.bookmarks = new BookmarkList(this);
		}

		/// <summary>
		/// Does not call IncVersion, so only SyncState shows the change.
		/// </summary>
		internal void MarkDirty()
		{
			this.bookmarks.SyncState =SyncState.Dirty;
		}
		#region IBookmarkManager 成员
		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			return this.Load(50, null, callback, userState);
		}

		public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler callback, object userState)
		{
			return this.bookmarks.Load(pageSize, pageCompleted, callback, userState);
		}

		/// <summary>
		/// One set packet with a remove action for the whole bookmark type, listing no ids.
		/// </summary>
		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			IQPacket packet = new IQPacket(IQPacketType.set, new MediaIQQuery("bookmark", MediaAction.remove));
			return this.Device.Session.SendIQPacket(packet, new IQResponseEventHandler(this.OnClearAll), completed, userState);
		}

		/// <summary>
		/// A failed clear keeps the local bookmarks but sets LoadFailed.
		/// </summary>
		private void OnClearAll(object sender, IQResponseEventArgs e)
		{
			if (e.State ==IQResponseType.response)
			{
				this.bookmarks.ListClear();
				this.bookmarks.SyncState =SyncState.Synced;
			}
			else
			{
				this.bookmarks.SyncState =SyncState.LoadFailed;
			}
		}
		#endregion

		#region IResManager 成员

		/// <summary>
		/// MoveDown and Overwrite finish at once with success, IntegrityForSave and Merge reload
		/// unless the list is already Synced, and SynchronizeFirst and Clear wipe the phone first.
		/// Every other purpose, such as Restore or Backup, throws ArgumentOutOfRangeException.
		/// </summary>
		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
				case PurposeOfPrepareSave.MoveDown: 
				case PurposeOfPrepareSave.Overwrite:
					// MoveDown
					return new DummyAsyncTask(true, completed, userState);

				case PurposeOfPrepareSave.IntegrityForSave:
				case PurposeOfPrepareSave.Merge:
					// IntegrityForSave
					if (this.bookmarks.SyncState ==SyncState.Synced)
					{
						return new DummyAsyncTask(true, completed, userState);
					}
					return this.bookmarks.Load(completed, userState);

				case PurposeOfPrepareSave.SynchronizeFirst:
				case PurposeOfPrepareSave.Clear:
					// SynchronizeFirst
					return this.ClearAll(completed, userState);

				default: throw new ArgumentOutOfRangeException("Purpose");
			}
		}

		/// <summary>
		/// Returns null for every purpose, so bookmarks have no check step.
		/// </summary>
		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return null;
		}
		#endregion

		public AndroidDevice Device
		{
			get { return this.device; }
		}

		public BookmarkList Bookmarks
		{
			get { return this.bookmarks; }
		}
		
		IBookmarkList IBrowserMarkManager.Bookmarks
		{
			get { return this.bookmarks; }
		}
	}
	#endregion

	internal class Bookmark : BaseBookmark<BaseBookmarkRecord>, IBookmark
	{
		private BookmarkManager owner;

		internal Bookmark(BookmarkManager owner, BaseBookmarkRecord @record)
			: base(@record)
		{
			this.owner = owner;
		}

		/// <summary>
		/// parentId and type are stored on the record, but ToNode does not send them to the phone.
		/// </summary>
		public Bookmark(BookmarkManager owner, string title, string url, int parentId, BookmarkType type)
		{
			this.owner = owner;
			this.Record.title = title;
			this.Record.parentid = parentId;
			this.Record.url = url;
			this.Record.type = type;
		}

		public bool IsLocal { get; set; }

		/// <summary>
		/// Returns the task itself, or null when there is nothing to send.
		/// </summary>
		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			IQQueryTask task = this.GetSaveTask(callback, userState);
			if(task != null)
				task.Start(this.owner.Device.Session);
			return task;
		}

		/// <summary>
		/// Follows the same state rules as AlarmClockItem.GetSaveTask, including the immediate
		/// local completion of a deleted item with Id 0; only an add gets OnAddItem as its response
		/// handler.
		/// </summary>
		public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			switch (this.ItemState)
			{
				case DataItemState.Added:
					return this.GetSaveTask(MediaAction.add, new IQResponseEventHandler(this.OnAddItem), completed, userState);
				case DataItemState.Deleted:
					if (this.Id == 0)
					{
						// Not added. Simple accept
						this.AcceptChanges();
						if (completed != null)
						{
							completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Deleted));
						}
					}
					else
					{
						return this.GetSaveTask(MediaAction.remove, null, completed, userState);
					}
					break;
				case DataItemState.Modified:
					return this.GetSaveTask(MediaAction.update, null, completed, userState);
			}
			return null;
		}

		/// <summary>
		/// The packet is built here, so it holds the field values as they are when GetSaveTask is
		/// called.
		/// </summary>
		private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
		{
			IQPacket packet = new IQPacket(IQPacketType.set, new BookmarkgQuery(action, this.ToNode(action)));

			return new DataItemIQQueryTask(this, packet, callback, completed, userState);
		}

		/// <summary>
		/// A remove sends only the id; add and update also send title and url and set bookmark to
		/// 1.
		/// </summary>
		private BookmarkItem ToNode(MediaAction action)
		{
			BookmarkItem node = new BookmarkItem();
			node.id = this.Id;
			if (action == MediaAction.add || action == MediaAction.update)
			{
				node.title = this.Title;
				node.url = this.Url;
				node.bookmark = 1;
			}
			return node;
		}

		private void OnAddItem(object sender, IQResponseEventArgs e)
		{
		}
	}

	internal class BookmarkList : DataItemList<Bookmark, IBookmark>, IBookmarkList
	{
		private BookmarkManager owner;
		private SyncState syncState;

		private int maxId;

		internal BookmarkList(BookmarkManager owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Returns the list to Unsynced and empty; maxId is kept, so later local ids keep counting
		/// up.
		/// </summary>
		internal void Reset()
		{
			this.syncState =SyncState.Unsynced;
			this.ListClear();
		}

		#region IMediaItemSync Members

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Synchronous | MobileSyncMethods.Asynchronous | MobileSyncMethods.Save; }
		}

		public SyncState SyncState
		{
			get { return this.syncState; }
			set { this.syncState = value; }
		}
		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Read | MobileSyncSupports.Write; }
		}
		#endregion

		#region IBookmarkList 成员

		public IBookmark Add(string title, string url, int parentId, BookmarkType type)
		{
			Bookmark item = new Bookmark(this.owner, title, url, parentId, type);
			// maxId is raised by loading, so a new local id stays above every loaded bookmark's
			// phone id.
			item.Id = ++this.maxId;
			this.Add(item);
			return item;
		}

		public IBookmark Find(int id)
		{
			foreach (Bookmark item in this)
			{
				if (item.Id == id)
				{
					return item;
				}
			}
			return null;
		}
		#endregion

		#region IMobileWriteSync 成员

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			return this.Save(callback, null, userState);
		}

		/// <summary>
		/// OnSaveItems sets Synced only on Success; on any other result SyncState stays Saving.
		/// </summary>
		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
		{
			this.SyncState =SyncState.Saving;

			MultiIQQueryTask task = new MultiIQQueryTask(this.owner.Device.Session,
				new SyncCompletedHandler(this.OnSaveItems), allCompleted, userState);
			foreach (Bookmark item in this.GetChanges())
			{
				task.Add(item.GetSaveTask(callback, userState));
			}
			task.Start();
			return task;
		}

		private void OnSaveItems(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Success)
			{
				this.SyncState =SyncState.Synced;
			}
		}

		#endregion

		#region IMobileReadSync 成员

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			return this.Load(50, null, callback, userState);
		}

		public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler callback, object userState)
		{
			this.SyncState =SyncState.Loading;
			return BookmarkOperator.LoadBookmarks(this.owner.Device.Session, pageSize,
				new IQResponseEventHandler(this.OnLoad), pageCompleted, callback, userState);
		}

		/// <summary>
		/// Sends the same request as Load but does not set SyncState to Loading.
		/// </summary>
		internal IAsyncTask GetLoadTask(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler callback, object userState)
		{
			return BookmarkOperator.LoadBookmarks(this.owner.Device.Session, pageSize,
				new IQResponseEventHandler(this.OnLoad), pageCompleted, callback, userState);
		}

		/// <summary>
		/// On a response the list is rebuilt with the phone's own ids and maxId is raised to the
		/// highest. For ids 4, 9 and 2, maxId becomes 9 and the next Add gets 10, unless maxId was
		/// already higher. Every loaded bookmark gets parentId 0 and type Bookmark, whatever the
		/// phone sent.
		/// </summary>
		private void OnLoad(object sender, IQResponseEventArgs e)
		{
			if (e.State ==IQResponseType.response)
			{
				this.ListClear();
				BookmarkResponse response = e.GetResponse<BookmarkResponse>();
				if (response.items != null)
				{
					foreach (BookmarkItem node in response.items)
					{
						Bookmark bookmark = new Bookmark(this.owner, node.title, node.url, 0, BookmarkType.Bookmark);
						bookmark.Id = node.id;
						if (node.id > this.maxId)
						{
							this.maxId = node.id;
						}
						this.ListAdd(bookmark);
						// Accepted so a later Save does not send loaded bookmarks back as new
						// ones.
						bookmark.AcceptChanges();
					}
				}
				this.SyncState =SyncState.Synced;
				this.IncVersion();
			}
			else
			{
				this.SyncState =SyncState.LoadFailed;
			}
		}

		#endregion
	}
}
