using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A content list of an iOS device read from the device's database: Load brings the
    /// database with a custom backup and reads it on a task. The lists are read only; changes to
    /// them are not written back to the device.
    /// </summary>
    internal abstract class IOSContentManager : IMobileReadSync, IMobileStatistics
    {
        protected const string ReadOnlyText = "The device's content is read only.";

        protected readonly IOSDevice device;
        protected readonly IOSStatItem statItem = new IOSStatItem();
        private SyncState syncState = SyncState.Empty;
        private int syncVersion;

        protected IOSContentManager(IOSDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The backup content types the list is read from.
        /// </summary>
        protected abstract CustomContentTypes ContentTypes { get; }

        /// <summary>
        /// Reads the list from the backed-up database; the count goes to the statistic.
        /// </summary>
        protected abstract bool OnLoad(AsyncTask task);

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            this.syncState = SyncState.Pending;
            AsyncTask task = AsyncTask.NewTask(this.GetType().Name + " load", this.DoLoad, null, completed, userState);
            task.Start();
            return task;
        }

        private bool DoLoad(AsyncTask task, object userState)
        {
            bool ok = false;
            try
            {
                ok = this.device.BackupSource.Prepare(task, this.ContentTypes) && this.OnLoad(task);
            }
            finally
            {
                this.syncState = ok ? SyncState.Completed : SyncState.Failed;
                this.syncVersion++;
            }
            return ok;
        }

        /// <summary>
        /// The local path of a backed-up database file, or null.
        /// </summary>
        protected string GetDBFile(string domain, string relativePath)
        {
            return this.device.BackupSource.GetFile(domain, relativePath);
        }

        protected Version IOSVersion
        {
            get { return this.device.ProductVersion; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        public virtual MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public IStatItem StatItem
        {
            get { return this.statItem; }
        }

        /// <summary>
        /// The count is that of the loaded list, so the list is loaded when it is not yet.
        /// </summary>
        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            if (this.syncState == SyncState.Completed && !this.statItem.IsDirtied)
            {
                return new DummyAsyncTask(true, completed, userState);
            }
            return this.Load(completed, userState);
        }

        /// <summary>
        /// Reading purposes load the list; purposes that change the device fail, the list being
        /// read only.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Sync:
                case PurposeOfPrepareSave.Load:
                case PurposeOfPrepareSave.Backup:
                    if (this.syncState == SyncState.Completed)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return this.Load(completed, userState);
                default:
                    return new DummyAsyncTask(false, ReadOnlyText, completed, userState);
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, ReadOnlyText, completed, userState);
        }

        /// <summary>
        /// The device's content cannot be removed through its databases' copies.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, ReadOnlyText, completed, userState);
        }
    }

    /// <summary>
    /// A list of read items: Load replaces the items with those read.
    /// </summary>
    internal class IOSItemList<T, TI> : DataItemList<T, TI>
        where T : class, TI
    {
        /// <summary>
        /// Replaces the items with the given ones, all unchanged.
        /// </summary>
        public void Reload(System.Collections.Generic.IEnumerable<T> items)
        {
            this.ListClear();
            foreach (T item in items)
            {
                this.ListAdd(item);
                IDataItem dataItem = item as IDataItem;
                if (dataItem != null)
                {
                    dataItem.AcceptChanges();
                }
            }
            this.IncVersion();
        }
    }
}
