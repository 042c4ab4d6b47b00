/*
 * Connects a BackupDevice's bookmark list to the prepare-save steps of a sync and exposes the
 * list's statistics. PrepareSave completes at once for Backup and Overwrite. For Restore and Merge
 * it loads the list unless the list is already saved or completed, and for Clear it clears the
 * list. Clearing is done by a completion handler placed ahead of the caller's callback on a task
 * created as successful.
 */
using System;

namespace ZALRELIN.Device.Backup
{
    internal class BookmarkManager : IBrowserMarkManager 
    {
        private BackupDevice device;
        private BookmarkList bookmarksList;

        public BookmarkManager(BackupDevice device)
        {
            this.device = device;
            this.bookmarksList = new BookmarkList(this);
        }

        public BackupDevice Device
        {
            get { return this.device; }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            SyncCompletedHandler completed = callback;
            // Delegate.Combine puts OnClear first in the invocation list, so the list is already
            // empty and marked saved when the caller's handler runs. A null callback leaves
            // OnClear on its own.
            completed = (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(this.OnClear), completed);
            // ClearAll itself changes nothing; the list is emptied only when this task's
            // completion handler runs.
            DummyAsyncTask task = new DummyAsyncTask(true, completed, userState);

            return task;
        }

        private void OnClear(object sender, SyncCompletedEventArgs e)
        {
            this.bookmarksList.ListClear();

            // Once the list is marked Saved, a later Restore or Merge prepare skips loading it
            // from the device.
            bookmarksList.SyncState = SyncState.Saved;
            bookmarksList.IncVersion();
        }

        #region IMobilePrepareSaveSync

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Backup:
                case PurposeOfPrepareSave.Overwrite:
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }

                case PurposeOfPrepareSave.Restore:
                case PurposeOfPrepareSave.Merge:
                    {
                        // For example, a list in state Completed gets a DummyAsyncTask that
                        // reports success, while any other state starts a load through the list's
                        // Load.
                        if (bookmarksList.SyncState == SyncState.Saved || bookmarksList.SyncState == SyncState.Completed)
                            return new DummyAsyncTask(true, completed, userState);
                        else
                            return bookmarksList.Load(completed, userState);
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

        public IStatItem StatItem
        {
            // The statistics belong to the bookmark list, and LoadStat fills them through the same
            // list.
            get { return bookmarksList.StatItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            return bookmarksList.LoadStat(completed, userState);
        }

        public IBookmarkList Bookmarks
        {
            get { return this.bookmarksList; }
        }
    }
}
