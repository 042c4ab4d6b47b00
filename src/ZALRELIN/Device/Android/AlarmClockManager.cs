/*
 * Holds the alarm list of one Android device and answers prepare-save requests for it. Backup,
 * save-sync, overwrite and merge load the list through the list itself. Restore and clear empty
 * the list locally without any device call.
 */
using System;

using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Utils;

namespace ZALRELIN.Device.Android
{
	class AlarmClockManager : IAlarmClockManager, IMobileResManager, IMobilePrepareSaveSync
	{
		readonly AndroidDevice device;
		readonly AlarmClockList items;
		public AlarmClockManager(AndroidDevice device)
		{
			this.device = device;
			// The list gets this manager as its owner, so it exists for as long as the manager
			// does.
			items = new AlarmClockList(this);
		}
		internal void MarkDirty()
		{
			this.items.MarkDirty();
		}
		public AndroidDevice Device => device;

        public IAlarmClockList Alarms => items;

        /// <summary>
        /// Clears only the local list and never contacts the device. SyncState passes through
        /// Clearing to Complete around the version bump, and the returned DummyAsyncTask is already
        /// built with its result.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
		{
			items.ListClear();
			items.SyncState = SyncState.Clearing;
			items.IncVersion();
			items.SyncState = SyncState.Complete;
			return new DummyAsyncTask(true, callback, userState);
		}

		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			// Any purpose not listed here falls through to the ArgumentOutOfRangeException below.
			switch (purpose)
			{
				case PurposeOfPrepareSave.Backup:
				case PurposeOfPrepareSave.SaveSync:
				case PurposeOfPrepareSave.Overwrite:
				case PurposeOfPrepareSave.Merge:
					return items.Load(completed, userState);
				case PurposeOfPrepareSave.Restore:
				case PurposeOfPrepareSave.Clear:
					return ClearAll(completed, userState);
			}
			throw new ArgumentOutOfRangeException("Purpose");
		}
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

    }
}
