/*
 * Keeps the blocked-number list for a BlockedListManager and tracks its sync state through loading
 * and saving. Load asks BlockedNumberOperator for pages of blocked numbers, and OnLoadCalllogs
 * replaces the list contents on a successful response, setting Loaded or LoadFailed. Save bundles
 * one save task per changed item into a single MultiIQQueryTask, which sets the state back to
 * Loaded only when the overall result is Ok. On a local connection Save also writes every record
 * to a plist on the device SD card. Reset returns the list to NeverLoad and empties it.
 */
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Serialization;

namespace ZALRELIN.Device.Android
{
	internal class BlockedCallList : DataItemList<BlockedCallItem, IBlockedCallItem>, IBlockedCallList
	{
		public BlockedCallList(BlockedListManager owner)
		{
			this.owner = owner;
		}

		internal void Reset()
		{
			syncState = SyncState.NeverLoad;
			base.ListClear();
		}

		internal void MarkDirty()
		{
			syncState = SyncState.Dirty;
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Page; }
		}

		public SyncState SyncState
		{
			get { return syncState; }
			internal set { syncState = value; }
		}

		public MobileSyncSupports SyncSupports
		{
			get
			{
				// Loading is offered only on Android 4.0 or later; older devices report no sync
				// support at all.
				if (owner.Device.DeviceInfo.AndroidVersionCode >= AndroidVersionCode.Android4_0)
				{
					return MobileSyncSupports.Load;
				}
				return MobileSyncSupports.None;
			}
		}

		public IBlockedCallItem Add(string number, string unCanonNumber)
		{
			BlockedCallItem item = new BlockedCallItem(this.owner, number, unCanonNumber);
			this.Add(item);
			return item;
		}

		public IBlockedCallItem Find(int id)
		{
			foreach (IBlockedCallItem item in this)
			{
				if (item.Id == id)
				{
					return item;
				}
			}
			return null;
		}

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			// Defaults to pages of 50 items with no per-page callback.
			return Load(50, null, callback, userState);
		}

		public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler callback, object userState)
		{
			syncState = SyncState.Loading;
			return BlockedNumberOperator.LoadBlockedNumbers(this.owner.Session, pageSize, this.OnLoadCalllogs, pageCompleted, callback, userState);
		}

		private void OnLoadCalllogs(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				// Cleared before filling, so a repeated load replaces the list rather than
				// appending to it.
				base.ListClear();
				BlockedNumberResponse response = e.GetResponse<BlockedNumberResponse>();
				if (response.items != null)
				{
					foreach (BlockedNumberItem block in response.items)
					{
						BlockedCallItem item = new BlockedCallItem(this.owner, block.originalnumber, block.enumber);
						this.ListAdd(item);
						// AcceptChanges is called on each item built from the response, which the
						// public Add(number, unCanonNumber) path does not do.
						item.AcceptChanges();
					}
				}
				syncState = SyncState.Loaded;
			}
			else
			{
				syncState = SyncState.LoadFailed;
			}
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
		{
			// The state stays Save until OnSaveItems sees an Ok result; any other result leaves it
			// at Save.
			this.syncState = SyncState.Save;
			MultiIQQueryTask task = new MultiIQQueryTask(this.owner.Session, this.OnSaveItems, allCompleted, userState);
			// Only items returned by GetChanges get a save task, and the task is started before
			// the local plist is written.
			foreach (BlockedCallItem entry in this.GetChanges())
			{
				task.Add(entry.GetSaveTask(callback, userState));
			}
			task.Start();

			// for recover
			if (owner.Device.Connection.IsLocalConnection)
			{
				BlockedCallContent content = new BlockedCallContent();
				// The plist holds every record in the list, not only the changed ones.
				content.Items = base.GetRecords<BlockedCallNumberRecord>();
				owner.Device.FileManager.SavePList(BlockedListFilePath, content);
			}
			return task;
		}

		private void OnSaveItems(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Ok)
			{
				this.syncState = SyncState.Loaded;
			}
		}

		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			return Save(completed, null, userState);
		}

		private string BlockedListFilePath
		{
			get
			{
				// Resolves to BlockedNumbers.list under the device's SDCardRootTransfer directory,
				// joined with Unix separators.
				return UnixPath.Combine(owner.Device.SDCardRootTransfer, "BlockedNumbers.list");
			}
		}

		private BlockedListManager owner;

		private SyncState syncState;
	}
}
