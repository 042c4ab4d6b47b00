using System;
using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A content list of an iOS device read from the device's database: Load brings the
    /// database with a custom backup and reads it on a task. These lists are read only; the
    /// lists that write their changes back derive from IOSWritableContentManager.
    /// </summary>
    internal abstract class IOSContentManager : IMobileReadSync, IMobileStatistics, IMobilePrepareSaveSync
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

        /// <summary>
        /// Marks the sync state after a write: the list now matches the device.
        /// </summary>
        protected void SetSynced(bool ok)
        {
            this.syncState = ok ? SyncState.Completed : SyncState.Failed;
            this.syncVersion++;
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

        /// <summary>
        /// A read-only list is loaded only; a writable one is also saved as a whole (its items
        /// go with the list's save).
        /// </summary>
        public virtual MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        /// <summary>
        /// Writes the list's changes to the device; a read-only list has none it can write.
        /// </summary>
        protected virtual bool DoSave(AsyncTask task, object userState)
        {
            task.ErrorText = ReadOnlyText;
            return false;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask(this.GetType().Name + " save", this.DoSave, null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Saves an item of the list: the list's changes go to the device together (one restore),
        /// and the item's result is reported to completed.
        /// </summary>
        internal IAsyncTask SaveItem(IDataItem item, SyncItemCompletedHandler completed, object userState)
        {
            return this.Save(ReportItems(this, new IDataItem[] { item }, null, completed, userState), null);
        }

        internal static SyncItemAction ActionOf(DataItemState state)
        {
            switch (state)
            {
                case DataItemState.New:
                    return SyncItemAction.Add;
                case DataItemState.Deleted:
                    return SyncItemAction.Delete;
                case DataItemState.Modified:
                    return SyncItemAction.Modify;
                default:
                    return SyncItemAction.NoAction;
            }
        }

        /// <summary>
        /// The completed handler of a list's save that reports the result for each item changed
        /// (with the action its state at the start asked for), then the save's.
        /// </summary>
        internal static SyncCompletedHandler ReportItems(object list, IList<IDataItem> changes, SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            SyncItemAction[] actions = new SyncItemAction[changes.Count];
            for (int i = 0; i < changes.Count; i++)
            {
                actions[i] = ActionOf(changes[i].ItemState);
            }
            return delegate(object sender, SyncCompletedEventArgs e)
            {
                for (int i = 0; itemCompleted != null && i < changes.Count; i++)
                {
                    itemCompleted(list, new SyncItemCompletedEventArgs(userState, changes[i], e.IsSuccessCompleted ? SyncResult.Success : SyncResult.Failed,
                        e.Task.ErrorCode, e.Task.ErrorText, actions[i]));
                }
                if (allCompleted != null)
                {
                    allCompleted(sender, e);
                }
            };
        }

        /// <summary>
        /// Saves an item with the manager of the list it is in.
        /// </summary>
        internal static IAsyncTask SaveItemOf(IDataItem item, SyncItemCompletedHandler completed, object userState)
        {
            return ((IIOSItemList)((IDataItemInternal)item).OwnerList).Owner.SaveItem(item, completed, userState);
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
        public virtual IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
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

        /// <summary>
        /// A read-only list cannot be saved; the check after a transfer (None) finds nothing to
        /// clean up.
        /// </summary>
        public virtual IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            if (purpose == PurposeOfPrepareSave.None)
            {
                return new DummyAsyncTask(true, completed, userState);
            }
            return new DummyAsyncTask(false, ReadOnlyText, completed, userState);
        }

        /// <summary>
        /// The device's content cannot be removed through its databases' copies.
        /// </summary>
        public virtual IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, ReadOnlyText, completed, userState);
        }
    }

    /// <summary>
    /// A content list whose changes go back to the device: Save writes the list's added,
    /// changed and removed items into the backed-up database (OnSave) and restores the changed
    /// database files to the device. PrepareSave loads the list first; for Clear it also removes
    /// every item, so the save that follows empties the device's list.
    /// </summary>
    internal abstract class IOSWritableContentManager : IOSContentManager, IMobileWriteSync
    {
        protected IOSWritableContentManager(IOSDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// Writes the list's changes into the backed-up databases; files gets the (domain,
        /// relative path) of every database file changed.
        /// </summary>
        protected abstract bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files);

        /// <summary>
        /// Removes every item of the list (the removals are written by the next save).
        /// </summary>
        protected abstract void OnClear();

        /// <summary>
        /// Accepts the list's changes once they are on the device.
        /// </summary>
        protected abstract void OnAccepted();

        public override MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read | MobileSyncSupports.Write | MobileSyncSupports.Delete | MobileSyncSupports.Modify; }
        }

        public override MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.Save; }
        }

        public override IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask<PurposeOfPrepareSave>(this.GetType().Name + " prepare save", this.DoPrepareSave, purpose, completed, userState);
            task.Start();
            return task;
        }

        private bool DoPrepareSave(AsyncTask task, PurposeOfPrepareSave purpose)
        {
            if (this.SyncState != SyncState.Completed && !task.ExecuteTask(this.Load(null, null), 0.9))
            {
                return false;
            }
            if (purpose == PurposeOfPrepareSave.Clear)
            {
                this.OnClear();
            }
            return true;
        }

        /// <summary>
        /// Nothing is to be checked before a save: the device takes what the backup service
        /// restores.
        /// </summary>
        public override IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(true, completed, userState);
        }

        public override IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask(this.GetType().Name + " clear", this.DoClearAll, null, completed, userState);
            task.Start();
            return task;
        }

        private bool DoClearAll(AsyncTask task, object userState)
        {
            return this.DoPrepareSave(task, PurposeOfPrepareSave.Clear) && this.DoSave(task, null);
        }

        /// <summary>
        /// The changes with the removed items first, so an item added again in their place is not
        /// taken for one still there.
        /// </summary>
        protected static T[] DeletedFirst<T>(T[] changes) where T : IDataItem
        {
            List<T> ordered = new List<T>(changes.Length);
            ordered.AddRange(Array.FindAll(changes, item => item.ItemState == DataItemState.Deleted));
            ordered.AddRange(Array.FindAll(changes, item => item.ItemState != DataItemState.Deleted));
            return ordered.ToArray();
        }

        /// <summary>
        /// The local path a file new to the device is written to before the restore that brings
        /// it to the device.
        /// </summary>
        protected string GetNewFile(string domain, string relativePath)
        {
            return this.device.BackupSource.GetNewFile(domain, relativePath);
        }

        protected override bool DoSave(AsyncTask task, object userState)
        {
            if (!this.device.BackupSource.Prepare(task, this.ContentTypes))
            {
                return false;
            }
            List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
            bool ok;
            try
            {
                ok = this.OnSave(task, files);
            }
            catch (Exception ex)
            {
                Loger.WriteLine(this.GetType().Name + " write error: ", ex);
                task.ErrorText = ex.Message;
                ok = false;
            }
            if (ok && files.Count > 0)
            {
                ok = this.device.BackupSource.Restore(task, files);
            }
            if (ok)
            {
                this.OnAccepted();
            }
            else
            {
                // The working copies no longer match the device: they are read again next time.
                this.device.BackupSource.Discard(this.ContentTypes, files);
            }
            this.SetSynced(ok);
            return ok;
        }
    }

    /// <summary>
    /// A list read and written with its manager.
    /// </summary>
    internal interface IIOSItemList
    {
        IOSContentManager Owner { get; }
    }

    /// <summary>
    /// A list of read items: Load replaces the items with those read. The list is read and saved
    /// with its manager (the owner), whose sync state it shares.
    /// </summary>
    internal class IOSItemList<T, TI> : DataItemList<T, TI>, IIOSItemList
        where T : class, TI
    {
        private readonly IOSContentManager owner;

        public IOSItemList()
        {
        }

        public IOSItemList(IOSContentManager owner)
        {
            this.owner = owner;
        }

        public IOSContentManager Owner
        {
            get { return this.owner; }
        }

        public SyncState SyncState
        {
            get { return this.owner.SyncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return this.owner.SyncSupports; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return this.owner.SupportSyncMethods; }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return this.owner.Load(completed, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return this.owner.Save(completed, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted)
        {
            return this.Save(allCompleted, itemCompleted, null);
        }

        /// <summary>
        /// Saves the list with its manager, then reports the result for each item that was changed.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            List<IDataItem> changes = new List<IDataItem>();
            foreach (T item in this.GetChanges())
            {
                changes.Add((IDataItem)item);
            }
            return this.owner.Save(IOSContentManager.ReportItems(this, changes, allCompleted, itemCompleted, userState), userState);
        }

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
