/*
 * Owns the reminder list and the lookup of the reminder calendar, and answers the prepare-save
 * steps of device sync: push and overwrite need no work, pull and merge load the list unless it is
 * already synchronized, and clear empties it locally.
 */
using System;
using ZALRELIN;
using ZALRELIN.Device.Android.Serialization;


namespace ZALRELIN.Device.Android
{
	internal partial class ReminderManager : IReminderManager
	{
		internal const string reminderCalendarName = "Reminders";
		private AndroidDevice device;
		private ReminderList list;

		private Calendar reminderCalender;
		internal bool reminderSaved;

		public ReminderManager(AndroidDevice androidDevice) {
			this.device = androidDevice;
			this.list = new ReminderList(this);
		}

		internal void Reset() {
			// Reset marks the list unsynced and empties it, so the next pull or merge reloads it.
			this.list.SyncState = SyncState.Unsync;
			this.list.ListClear();
		}
		internal void MarkDirty() {
			this.list.SyncState = SyncState.Dirty;
		}
		#region IReminderManager
		public AndroidDevice Device {
			get { return device; }
		}

		public IReminderList Reminders {
			get { return this.list; }
		}

		public Calendar GetReminderCalender() {
			// The calendar is resolved once and cached for the life of the manager, so Reset does
			// not drop it.
			if (null == this.reminderCalender) {
				reminderCalender = device.CalendarManager.Calendars.CheckAdd(
					reminderCalendarName);
			}
			return reminderCalender;
		}

		#endregion

		#region IMobilePrepareSaveSync Members

		/// <summary>
		/// Clears only the local list and marks it synchronized; no device request is made and a
		/// dummy task reports success.
		/// </summary>
		public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState) {
			this.list.ListClear();
			this.list.SyncState = SyncState.Synchronized;
			this.list.IncVersion();
			this.list.SyncState = SyncState.Synchronized;
			return new DummyAsyncTask(true, callback, userState);
		}

		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose,
			SyncCompletedHandler completed, object userState) {
			switch (purpose) {
				case PurposeOfPrepareSave.Push:
				case PurposeOfPrepareSave.Overwrite:
					return new DummyAsyncTask(true, completed, userState);
				case PurposeOfPrepareSave.Pull:
				case PurposeOfPrepareSave.Merge:
					if (this.list.SyncState == SyncState.Synchronized) {
						return new DummyAsyncTask(true, completed, userState);
					} else {
						return this.list.Load(completed, userState);
					}
				case PurposeOfPrepareSave.Clear:
					return this.ClearAll(completed, userState);
				default:
					throw new ArgumentOutOfRangeException("Purpose");
			}
		}
		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose,
			SyncCompletedHandler completed, object userState) {
			// CheckSave returns null, giving the caller no task to wait on.
			return null;
		}
		#endregion
	}
}
