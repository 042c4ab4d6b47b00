/*
 * Owns the browser history list of a backup device and answers the preparation steps a save needs.
 * PrepareSave picks its step from the purpose: nothing for Add and Overwrite, loading the existing
 * list for Update and Merge unless it is already loaded, and clearing for Delete and Clear.
 * ClearAll empties the list in memory before it returns, and the statistics members pass through
 * to the list.
 */
using System;
using ZALRELIN.Device.Backup;

namespace ZALRELIN.Device.Backup
{
    internal class BrowserHistoryManager : IBrowserHistoryManager
    {
        private BackupDevice device;
        private BrowserHistoryList histories;

        public BrowserHistoryManager(BackupDevice device)
        {
            this.device = device;
            // The list keeps this manager as its owner, so it can reach the device's file manager.
            this.histories = new BrowserHistoryList(this);
        }

        public BackupDevice Device
        {
            get { return device; }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            // The list is marked Completed so a later Update or Merge does not reload the cleared
            // items from file, and its version is raised through DataItemListInternal.
            histories.ListClear();
            histories.SyncState = SyncState.Completed;
            ((DataItemListInternal)histories).IncVersion();
            // The clear has already happened at this point, so the returned task only carries the
            // result true.
            return new DummyAsyncTask(true, callback, userState);
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Update:
                case PurposeOfPrepareSave.Merge:
                    // The reload is skipped when the list is already loaded or was just cleared by
                    // ClearAll.
                    if (histories.SyncState == SyncState.Completed)
                        return new DummyAsyncTask(true, completed, userState);
                    return histories.Load(completed, userState);
                case PurposeOfPrepareSave.Delete:
                case PurposeOfPrepareSave.Clear:
                    {
                        return this.ClearAll(completed, userState);
                    }
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #region IBrowserHistoryManager Members

        public IBrowserHistoryList Histories
        {
            get { return histories; }
        }
        #endregion

        #region IMobileStatistics Members

        public IStatItem StatItem
        {
            get { return histories.StatItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            return histories.LoadStat(completed, userState);
        }
        #endregion
    }
}
