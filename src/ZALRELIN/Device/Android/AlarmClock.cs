/*
 * Keeps a phone's alarms as a local list and syncs them over the device session.
 * AlarmClockList.Load asks AlarmClockOperator for the phone's alarms and rebuilds the list from
 * the reply, while Add creates alarms locally and each item tracks its own change state.
 * AlarmClockList.Save runs one query task per changed item inside a single MultiIQQueryTask, and
 * AlarmClockItem.Save runs one item alone. Both types reach the session through the shared
 * AlarmClockManager owner.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace ZALRELIN.Device.Android
{
	#region AlarmClockItem

	internal class AlarmClockItem : BaseAlarmClockItem<BaseAlarmClockRecord>, IAlarmClock
	{
		private AlarmClockManager owner;

		public AlarmClockItem(AlarmClockManager owner, string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate)
			: base(label, hour, minutes, repeats, snooze, vibrate)
        {
			this.owner = owner;
		}

		/// <summary>
		/// Picks the phone action from ItemState: Added sends add, Modified sends update, and
		/// Deleted sends remove only when Id is nonzero. A deleted item with Id 0 is accepted
		/// locally and completed is called at once with Success, with no task returned. Every other
		/// state also returns null, so callers must handle a null task.
		/// </summary>
		public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			switch (this.ItemState)
			{
				case DataItemState.Added:
					return this.GetSaveTask(MediaAction.add, null, completed, userState);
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
		/// Combining OnSave with a null callback leaves only OnSave. The task receives
		/// GetAlarmQuery as a handler rather than a built packet, so the packet is made from the
		/// item's fields when the task calls it.
		/// </summary>
		private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
		{
			return new DataItemDelayIQQueryTask(this,
				new GetIQQueryHandler(this.GetAlarmQuery),
				new IQResponseEventHandler(this.OnSave) + callback,
				completed,
				userState);
		}

		/// <summary>
		/// Blocks the thread running this response handler for 3000 ms; no response data is read.
		/// </summary>
		private void OnSave(object sender, IQResponseEventArgs e)
		{
			AsyncTask.ThreadSleep(3000);
		}

		/// <summary>
		/// The action sent comes from the item's ItemState at the moment the packet is built.
		/// </summary>
		private IQPacket GetAlarmQuery(IDataItem item)
		{
			IQPacket packet = new IQPacket(IQPacketType.set,
				new AlarmClockQuery(MediaActionHelper.ToAction(item.ItemState), this.GetAlarmPacket()));
			return packet;
		}

		private AlarmPacket GetAlarmPacket()
		{
			AlarmPacket packet = new AlarmPacket();
			packet.title = this.Label;
			packet.hour = this.Hour;
			packet.minutes = this.Minutes;
			packet.ringtone = this.RingTone;
			packet.vibrate = this.Vibrate;
			// Each set flag becomes a day number from Sun = 1 to Sat = 7 in week order; for
			// example Mon | Wed | Fri gives [2, 4, 6], and no flags give an empty array. ToRepeats
			// below reverses this mapping.
			List<int> days = new List<int>();
			if ((this.Repeat & AlarmRepeats.Sun) == AlarmRepeats.Sun)
				days.Add(1);
			if ((this.Repeat & AlarmRepeats.Mon) == AlarmRepeats.Mon)
				days.Add(2);
			if ((this.Repeat & AlarmRepeats.Tue) == AlarmRepeats.Tue)
				days.Add(3);
			if ((this.Repeat & AlarmRepeats.Wed) == AlarmRepeats.Wed)
				days.Add(4);
			if ((this.Repeat & AlarmRepeats.Thu) == AlarmRepeats.Thu)
				days.Add(5);
			if ((this.Repeat & AlarmRepeats.Fri) == AlarmRepeats.Fri)
				days.Add(6);
			if ((this.Repeat & AlarmRepeats.Sat) == AlarmRepeats.Sat)
				days.Add(7);
			packet.DAYS = days.ToArray();
			return packet;
		}

		/// <summary>
		/// Returns null without contacting the phone when GetSaveTask has nothing to send.
		/// </summary>
		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			IQQueryTask task = this.GetSaveTask(completed, userState);
			if (task == null)
				return null;
			return task.Start(this.owner.Device.Session);
		}
	}

	#endregion AlarmClockItem

    #region AlarmClockList
    
    internal class AlarmClockList : DataItemList<AlarmClockItem, IAlarmClock>, IAlarmClockList
	{
		private AlarmClockManager owner;
		private SyncState syncState;

		/// <summary>
		/// Local ids count up from the highest handed out by Add or by loading from the phone.
		/// </summary>
		private int maxId;

		public AlarmClockList(AlarmClockManager owner)
        {
			this.owner = owner;
		}

		/// <summary>
		/// Also calls IncVersion, which the load handler here does not.
		/// </summary>
		internal void MarkDirty()
		{
			this.syncState =SyncState.Dirty;
			this.IncVersion();
		}

		#region IAlarmClockList Members

		/// <summary>
		/// maxId starts at 0 and is pre-incremented, so the first id is 1.
		/// </summary>
		public IAlarmClock Add(string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate)
		{
			AlarmClockItem item = new AlarmClockItem(this.owner, label, hour, minutes, repeats, snooze, vibrate);
			item.Id = ++this.maxId;
			this.Add(item);
			return item;
		}

		public IAlarmClock Find(int id)
		{
			foreach (IAlarmClock item in this)
			{
				if (item.Id == id)
					return item;
			}

			return null;
		}

		#endregion

		#region IMobileReadSync Members

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			return this.Load(50, null, callback, userState);
		}

		public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler callback, object userState)
		{
			this.syncState = SyncState.Loading;
			return AlarmClockOperator.LoadAlarmClocks(this.owner.Device.Session, pageSize,
				new IQResponseEventHandler(this.OnLoadAlarmClocks),
				pageCompleted, callback, userState);
		}

		/// <summary>
		/// maxId is never reset, so loading two alarms twice gives ids 1, 2 and then 3, 4. Any
		/// reply other than a response keeps the current items and sets LoadFailed.
		/// </summary>
		private void OnLoadAlarmClocks(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				this.ListClear();
				AlarmClockResponse response = e.GetResponse<AlarmClockResponse>();
				if (response.items != null)
				{
					foreach (AlarmPacket node in response.items)
					{
						// Loaded alarms take their repeat days and vibrate flag from the packet,
						// snooze is false, and each gets a fresh local id; ringtone is not read.
						AlarmClockItem item = new AlarmClockItem(owner, node.title, node.hour, node.minutes, ToRepeats(node.DAYS), false, node.vibrate);
						item.Id = ++this.maxId;
						this.ListAdd(item);
						// Accepted after adding, so a later Save does not send loaded alarms back
						// as new ones.
						item.AcceptChanges();
					}
				}
				this.syncState =SyncState.Synced;
			}
			else
			{
				this.syncState =SyncState.LoadFailed;
			}
		}
		#endregion

		#region IMobileWriteSync Members

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			return this.Save(callback, null, userState);
		}

		/// <summary>
		/// Only items returned by GetChanges get a task; the per-item callback goes to each item's
		/// task, while OnSaveItems and allCompleted go to the combined task.
		/// </summary>
		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
		{
			this.syncState =SyncState.Saving;

			MultiIQQueryTask task = new MultiIQQueryTask(this.owner.Device.Session,
				new SyncCompletedHandler(this.OnSaveItems), allCompleted, userState);
			foreach (AlarmClockItem item in this.GetChanges())
			{
				task.Add(item.GetSaveTask(callback, userState));
			}
			task.Start();
			return task;
		}

		#endregion

		/// <summary>
		/// Unknown day numbers are skipped and a null array gives no repeats; for example [1, 7]
		/// gives Sun | Sat.
		/// </summary>
		private static AlarmRepeats ToRepeats(int[] days)
		{
			AlarmRepeats repeats = (AlarmRepeats)0;
			if (days == null)
				return repeats;
			foreach (int day in days)
			{
				switch (day)
				{
					case 1: repeats |= AlarmRepeats.Sun; break;
					case 2: repeats |= AlarmRepeats.Mon; break;
					case 3: repeats |= AlarmRepeats.Tue; break;
					case 4: repeats |= AlarmRepeats.Wed; break;
					case 5: repeats |= AlarmRepeats.Thu; break;
					case 6: repeats |= AlarmRepeats.Fri; break;
					case 7: repeats |= AlarmRepeats.Sat; break;
				}
			}
			return repeats;
		}

		/// <summary>
		/// Any result other than Success sets LoadFailed, the same state a failed load leaves.
		/// </summary>
		private void OnSaveItems(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Success)
			{
				this.syncState =SyncState.Synced;
			}
			else
			{
				this.syncState =SyncState.LoadFailed;
			}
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
			get { return MobileSyncSupports.Write | MobileSyncSupports.Read; }
		}
		#endregion
    }
    #endregion AlarmClockList
}
