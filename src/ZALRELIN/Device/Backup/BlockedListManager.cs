/*
 * Connects a BackupDevice's blocked-call list to the prepare-save steps of a sync. PrepareSave
 * answers Backup and Overwrite with an already-successful task. For Restore and Merge it loads the
 * list unless the list is already saved or completed, and for Clear it empties the list. Clearing
 * runs in an AsyncTask that drops every item, marks the list as saved and increments its version.
 */
using System;

namespace ZALRELIN.Device.Backup
{
    internal class BlockedListManager : IBlockedListManager
    {
        private BackupDevice device;
        private BlockedCallList blockedList;

        public BlockedListManager(BackupDevice device)
        {
            this.device = device;
            this.blockedList = new BlockedCallList(this);
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(ClearWork), null, completed, userState);
        }

        /// <summary>
        /// Once the list is marked Saved here, a later Restore or Merge prepare skips reloading it
        /// from the device.
        /// </summary>
        private bool ClearWork(AsyncTask task, object userState)
        {
            this.blockedList.ListClear();
            this.blockedList.SyncState = SyncState.Saved;
            blockedList.IncVersion();
            return true;
        }

        #region IMobilePrepareSaveSync

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch(purpose)
            {
                case PurposeOfPrepareSave.Backup:
                case PurposeOfPrepareSave.Overwrite:
                {
                    return new DummyAsyncTask(true, completed, userState);
                }

                case PurposeOfPrepareSave.Restore:
                case PurposeOfPrepareSave.Merge:
                {
                    // For example, a list in state Saved gets a DummyAsyncTask that reports
                    // success, while any other state starts a load through the list's Load.
                    if (blockedList.SyncState == SyncState.Saved || blockedList.SyncState == SyncState.Completed)
                        return new DummyAsyncTask(true, completed, userState);
                    else 
                        return blockedList.Load(completed, userState);
                }

                case PurposeOfPrepareSave.Clear:
                {
                    return ClearAll(completed, userState);
                }

                default:
                    // Any purpose outside the five handled values throws.
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // This manager returns no check task for any purpose.
            return null;
        }

        #endregion

        public BackupDevice Device
        {
            get { return this.device; }
        }

        public IBlockedCallList BlockedList
        {
            get { return this.blockedList; }
        }
    }
}
