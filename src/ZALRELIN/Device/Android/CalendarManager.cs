/*
 * Coordinates a phone's calendars and calendar events as one syncable unit over the device
 * session. Load fetches both in one MultiIQQueryTask, skipping calendars when that list is already
 * Synced, and the manager's own SyncState follows the combined result. ClearAll removes all events
 * and calendars on the phone in one combined task and clears each local list as its reply arrives.
 * Save gathers the changed calendars and then the changed events into one task, and Reset and
 * MarkDirty pass down to both lists.
 */
using System;
using System.Security.Cryptography;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
	internal class CalendarManager : ICalendarManager
	{
		private AndroidDevice device;

		private CalendarEventList eventList;
		private CalendarList calendarList;

		private SyncState syncState;

		public CalendarManager(AndroidDevice device)
		{
			this.device = device;
			this.calendarList = new CalendarList(this);
			this.eventList = new CalendarEventList(this);
		}

		internal void Reset()
		{
			this.calendarList.Reset();
			this.eventList.Reset();
			this.syncState =SyncState.Unsynced;
		}

		internal void MarkDirty()
		{
			this.calendarList.MarkDirty();
			this.eventList.MarkDirty();
			this.syncState =SyncState.Dirty;
		}

        #region IMobileReadSync 成员

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			return this.Load(100, null, completed, userState);
		}

		/// <summary>
		/// Only the event query receives pageSize and pageCompleted; the calendar query has
		/// neither. The one-argument Load uses a page size of 100.
		/// </summary>
		public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
		{
			this.syncState =SyncState.Loading;

			MultiIQQueryTask task = new MultiIQQueryTask(device.Session,
				new SyncCompletedHandler(this.OnLoad), completed, userState);

			if (calendarList.SyncState !=SyncState.Synced)
			{
				task.Add(new IQPacket(IQPacketType.get, new IQQuery("calendar")),
					new IQResponseEventHandler(calendarList.OnLoad), userState, 3);
			}
			task.Add(new IQPacket(IQPacketType.get, new IQQuery("event", pageSize)),
				new IQResponseEventHandler(eventList.OnLoad), pageCompleted, userState, 9);
			task.Start();
			return task;
		}

		private void OnLoad(object sender, SyncCompletedEventArgs args)
		{
			if (args.Result == SyncResult.Success)
			{
				syncState =SyncState.Synced;
			}
			else
			{
				syncState =SyncState.LoadFailed;
			}
		}
		#endregion

		#region IResManager 成员

		/// <summary>
		/// OnClearAll is combined after the caller's handler, so completed runs before the manager
		/// state changes; a null completed leaves OnClearAll alone. Event removal is queued before
		/// calendar removal.
		/// </summary>
		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			completed += new SyncCompletedHandler(this.OnClearAll);
			MultiIQQueryTask task = new MultiIQQueryTask(device.Session, completed, userState);

			task.Add(new IQPacket(IQPacketType.set, new MediaIQQuery("event", MediaAction.remove)),
				new IQResponseEventHandler(this.OnEventClearAll), userState);

			task.Add(new IQPacket(IQPacketType.set, new MediaIQQuery("calendar", MediaAction.remove)),
				new IQResponseEventHandler(this.OnCalendarClearAll), userState);

			task.Start();

			return task;
		}

		/// <summary>
		/// Unlike BookmarkManager, Restore reloads as Merge does and Backup clears as Clear does.
		/// The Synced check reads the manager's state, which only a successful Load or ClearAll
		/// sets to Synced.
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
				case PurposeOfPrepareSave.Restore:
					// IntegrityForSave
					if (SyncState ==SyncState.Synced)
					{
						return new DummyAsyncTask(true, completed, userState);
					}
					return this.Load(completed, userState);

				case PurposeOfPrepareSave.SynchronizeFirst:
				case PurposeOfPrepareSave.Clear:
				case PurposeOfPrepareSave.Backup:
					// SynchronizeFirst
					return this.ClearAll(completed, userState);

				default: throw new ArgumentOutOfRangeException("Purpose");
			}
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		#endregion

		private void OnClearAll(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Success)
			{
				syncState =SyncState.Synced;
			}
			else
			{
				syncState =SyncState.LoadFailed;
			}
		}

		/// <summary>
		/// Each list is updated from its own reply, so one can end Synced while the other ends
		/// LoadFailed; OnClearAll then sets the manager state from the combined result.
		/// </summary>
		private void OnEventClearAll(object sender, IQResponseEventArgs e)
		{
			if (e.State ==IQResponseType.response)
			{
				this.eventList.ListClear();
				this.eventList.SyncState =SyncState.Synced;
			}
			else
			{
				this.eventList.SyncState =SyncState.LoadFailed;
			}
		}

		private void OnCalendarClearAll(object sender, IQResponseEventArgs e)
		{
			if (e.State ==IQResponseType.response)
			{
				this.calendarList.ListClear();
				this.calendarList.SyncState =SyncState.Synced;
			}
			else
			{
				this.calendarList.SyncState =SyncState.LoadFailed;
			}
		}

		public AndroidDevice Device
		{
			get { return this.device; }
		}

		public Session Session
		{
			get { return this.device.Session; }
		}

		public ICalendarEventList Events
		{
			get { return this.eventList; }
		}

		public CalendarList Calendars
		{
			get { return this.calendarList; }
		}

		ICalendarList ICalendarManager.Calendars
		{
			get { return this.calendarList; }
		}

		public CalendarEventList CalendarEventList
		{
			get { return this.eventList; }
		}

		public CalendarList CalendarList
		{
			get { return this.calendarList; }
		}

		public SyncState SyncState
		{
			get { return this.syncState; }
		}

		/// <summary>
		/// A change in either list's version changes this sum.
		/// </summary>
		public int SyncVersion
		{
			get { return this.eventList.SyncVersion + this.calendarList.SyncVersion; }
		}
		
		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Read | MobileSyncSupports.Write; }
		}
		
		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Synchronous | MobileSyncMethods.Asynchronous; }
		}

		/// <summary>
		/// Passes null callbacks to every item task, so only completed reports the outcome, and the
		/// manager's SyncState is not changed here.
		/// </summary>
		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			MultiIQQueryTask task = new MultiIQQueryTask(this.device.Session, completed, userState);
			foreach (Calendar calendar in this.CalendarList.GetChanges())
			{
				IQQueryTask resourceTask = calendar.GetSaveTask(null, null);
				task.Add(resourceTask);
			}
			foreach (CalendarEvent event2 in this.CalendarEventList.GetChanges())
			{
				IQQueryTask resourceTask = event2.GetSaveTask(null, null);
				task.Add(resourceTask);
			}
			task.Start();
			return task;
		}
	}
}
