/*
 * Drives loading, saving, clearing and statistics for the reminders list. It tracks its own sync
 * state, which is set to Loading when a load starts and to Succeed or Failed when the load task
 * completes. ClearAll and the Clear purpose mark it Succeed right away. PrepareSave uses that
 * state to decide whether a load is needed before a save. Persistence itself happens in
 * RemindersList through the device's file manager.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// Reminder item management
	/// </summary>
	class ReminderManager : IReminderManager
	{
        /// <summary>
        /// Internal so that RemindersList can reach the device's file manager through its owner.
        /// </summary>
        internal BackupDevice device;
        private SyncState syncState;
        private RemindersList remindersList;
        public ReminderManager(BackupDevice device)
        {
            this.device = device;
            remindersList = new RemindersList(this);
        }

        #region ISyncListManager membhers
        /// <summary>
        /// Wraps the list's load task in a MultiAsyncTask. The list's own task gets no callback, so
        /// OnLoaded and then the caller's handler run when the combined task finishes.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            syncState = SyncState.Loading;
            MultiAsyncTask task = new MultiAsyncTask(OnLoaded, completed, userState);
            task.Add(remindersList.GetLoadTask(null, null));
            task.Start();
            return task;
        }

        /// <summary>
        /// Any result other than Completed counts as failure, so a later PrepareSave for Load or
        /// Merge will try loading again.
        /// </summary>
        private void OnLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed)
            {
                syncState = SyncState.Succeed;
            }
            else
            {
                syncState = SyncState.Failed;
            }
        }
        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return remindersList.SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Local | MobileSyncSupports.Manual | MobileSyncSupports.ReadWrite;
            }
        }

        /// <summary>
        /// Runs synchronously. It empties the list, marks the list and the manager Succeed, and
        /// bumps the list version so that observers can see the change. It then returns a dummy
        /// task built with a true result.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            remindersList.ListClear();
            remindersList.SyncState = SyncState.Succeed;
            remindersList.IncVersion();
            syncState = SyncState.Succeed;
            return new DummyAsyncTask(true, callback, userState);
        }

        /// <summary>
        /// Sync and Overwrite need no preparation. Load and Merge reuse the data already loaded
        /// once the state is Succeed, and otherwise trigger Load. Clear empties the list. Any other
        /// purpose throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Sync:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Load:
                case PurposeOfPrepareSave.Merge:
                    if (this.SyncState == SyncState.Succeed)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return this.Load(completed, userState);
                    }
                case PurposeOfPrepareSave.Clear:
                    return this.ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
		#endregion

        #region IReminderManager members
        public IReminderList Reminders
        {
            get { return remindersList; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Write; }
        }

        /// <summary>
        /// Wraps the list's save in a MultiAsyncTask without a local completion hook, so the
        /// manager's syncState is left unchanged by a save.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            task.Add(remindersList.Save(null, null));
            task.Start();
            return task;
        }
        #endregion

        #region IMobileStatistics Members

        public IStatItem StatItem
        {
            get { return remindersList.StatItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            return remindersList.LoadStat(completed, userState);
        }

        #endregion
    }
}
