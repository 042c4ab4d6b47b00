/*
 * Holds the call log entries of one device and tracks their sync state through load and save.
 * Loading requests pages of entries from the device and rebuilds the list from the replies. Saving
 * gathers the save task of each changed item into one multi-query task. Reset clears both the
 * items and the state, while MarkDirty only sets the Dirty state.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
	internal class CallItemList : DataItemList<CallItem, ICallItem>, ICallItemList, IMobilePageReadSync, IMobileListSync
	{
		private CallManager owner;
		private SyncState syncState;

		public CallItemList(CallManager owner)
		{
			this.owner = owner;
		}

		internal void Reset()
		{
			this.syncState = SyncState.None;
			base.ListClear();
		}

		internal void MarkDirty()
		{
			this.syncState = SyncState.Dirty;
		}

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			// The default page size is 50 entries, with no per-page callback.
			return Load(50, null, callback, userState);
		}

		public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler callback, object userState)
		{
			// The state stays Loading until a reply arrives; only OnLoadCalllogs sets Value or
			// Error.
			this.syncState = SyncState.Loading;
			return CallLogOperator.LoadCallLogs(this.owner.Session, pageSize, OnLoadCalllogs, pageCompleted, callback, userState);
		}

		/// <summary>
		/// A load's first page replaces the whole list and later pages add to it; each item is
		/// accepted at once so freshly loaded rows do not count as changes.
		/// </summary>
		private void OnLoadCalllogs(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				CallLogResponse response = e.GetResponse<CallLogResponse>();
				if (response.IsFirstPage)
				{
					base.ListClear();
				}
				if (response.items != null)
				{
					foreach (CallLogNode node in response.items)
					{
						CallItem item = new CallItem(this.owner, node);
						base.ListAdd(item);
						item.AcceptChanges();
					}
				}
				this.syncState = SyncState.Value;
				return;
			}
			// Any reply other than a response leaves the items as they were and marks the list
			// Error.
			this.syncState = SyncState.Error;
		}

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			return Save(callback, null, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
		{
			this.syncState = SyncState.Saving;
			MultiIQQueryTask task = new MultiIQQueryTask(this.owner.Session, OnSaveItems, allCompleted, userState);
			// Each changed item adds its own task; callback reports per item, and allCompleted
			// reports once for the whole batch.
			foreach (CallItem item in this.GetChanges())
			{
				task.Add(item.GetSaveTask(callback, userState));
			}
			task.Start();
			return task;
		}

		private void OnSaveItems(object sender, SyncCompletedEventArgs e)
		{
			// A failed save leaves the state at Saving rather than reverting it.
			if (e.Result == SyncResult.Success)
				this.syncState = SyncState.Value;
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Load | MobileSyncMethods.Save; }
		}

		public SyncState SyncState
		{
			get { return this.syncState; }
			internal set { this.syncState = value; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Load | MobileSyncSupports.Save; }
		}

		public ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype)
		{
			CallItem item = new CallItem(this.owner, number, time, duration, calltype);
			this.Add(item);
			return item;
		}

		public CallItem Find(int id)
		{
			// Linear scan through the list; the first item with the id wins, and null is returned
			// when none has it.
			foreach (CallItem item in (IEnumerable<ICallItem>)this)
			{
				if (item.Id == id)
					return item;
			}
			return null;
		}

		ICallItem ICallItemList.Find(int id)
		{
			return Find(id);
		}
	}
}
