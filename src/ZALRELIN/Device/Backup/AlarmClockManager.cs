/*
 * Backup-device side of the alarm feature: it owns one AlarmClockList and answers the prepare-save
 * protocol for it. For each purpose, PrepareSave decides whether the list needs nothing, needs
 * loading from the device file, or must be emptied. Clearing runs in a handler chained ahead of
 * the caller's handler on an already-completed DummyAsyncTask.
 */
using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup
{
    internal class AlarmClockManager : IAlarmClockManager
    {

        BackupDevice device;
        AlarmClockList items;

        public AlarmClockManager(BackupDevice device)
        {
            this.device = device;
            items = new AlarmClockList(this);
        }

        public BackupDevice Device { get { return device; } }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            // OnClear is combined before callback, so the list is already emptied and marked
            // synchronized when the caller's handler runs.
            return new DummyAsyncTask(true,
                OnClear + callback,
                userState);
        }

        private void OnClear(object sender, SyncCompletedEventArgs e)
        {
            items.ListClear();
            // Marking the list Synchronized after clearing keeps a later Add or Merge PrepareSave
            // from reloading the old file over the empty list; IncVersion records that the content
            // changed.
            items.SyncState = SyncState.Synchronized;
            items.IncVersion();
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.ScanAll:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Add:
                case PurposeOfPrepareSave.Merge:
                    // Loading is skipped when the list is already Synchronized or Completed, so
                    // OnLoad's ListClear cannot throw away the current in-memory items.
                    if (items.SyncState == SyncState.Synchronized || items.SyncState == SyncState.Completed)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return items.Load(completed, userState);
                case PurposeOfPrepareSave.Sync:
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    // Any purpose not handled above, including ReadContent, ends here with an
                    // exception.
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Returns null, so callers get no save-check task from this manager.
            return null;
        }

        public IStatItem StatItem
        {
            get { return items.StatItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            return items.LoadStat(completed, userState);
        }

        #region --闹钟--

        public IAlarmClockList Alarms
        {
            get { return items; }
        }

        #endregion --闹钟--
    }
}
