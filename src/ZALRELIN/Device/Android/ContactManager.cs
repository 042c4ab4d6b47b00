/*
 * Owns the account, group, contact and label lists of one Android device and tracks one sync state
 * for all of them. Load and ClearAll each put several IQ queries into one MultiIQQueryTask, send
 * each response to the matching list's handler, and set the overall state in the completion
 * callback. PrepareSave maps each purpose to a no-op task, a load, or a full clear. On local
 * connections, a transaction can hold save tasks back. On commit, the queued ContactSaveTasks are
 * bundled into one BatchContactSaveTask.
 */
using System;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    internal class ContactManager : IContactManager
    {
        private AndroidDevice device;
        private ContactList contacts;
        private ContactGroupList groups;
        private ContactAccountList accounts;
        private ContactPropertyLabelList labels;
        private SyncState syncState;
        private Transaction transaction;

        public ContactManager(AndroidDevice device)
        {
            this.device = device;
            this.accounts = new ContactAccountList(device);
            // Groups receive this manager and contacts receive both the manager and the device, so
            // the lists are created after the device field and the account list.
            this.groups = new ContactGroupList(this);
            this.contacts = new ContactList(this, device);
            this.labels = new ContactPropertyLabelList();
            this.transaction = new Transaction();
            this.transaction.CommitWithEmpty = true;
            // Commit raises Commiting, which runs DoCommit so the queued contact saves are sent as
            // one batch.
            this.transaction.Commiting += new AsyncTaskWorkCallback(OnCommiting);
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Loads in pages of 50 with no per-page callback.
            return Load(50, null, completed, userState);
        }

        /// <summary>
        /// Account, group and contact queries are added in that order, each routed to its own
        /// list's handler. The last numeric argument is passed to MultiIQQueryTask unchanged.
        /// </summary>
        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            MultiIQQueryTask queryTask = new MultiIQQueryTask(device.Session, OnLoadContacts, completed, userState);
            queryTask.Add(new IQPacket(IQPacketType.get, new IQQuery("account")), accounts.OnLoadAccounts, userState, 3);
            queryTask.Add(new IQPacket(IQPacketType.get, new IQQuery("contactgroup")), groups.OnLoadGroups, userState, 9);
            queryTask.Add(new IQPacket(IQPacketType.get, new ContactQuery(MediaAction.sync, pageSize)), contacts.OnLoadContacts, pageCompleted, userState, 100);
            // Set to Syncing before Start so callers see the load in progress; OnLoadContacts
            // replaces it with Synced or Error.
            this.syncState = SyncState.Syncing;
            queryTask.Start();
            return queryTask;
        }

        /// <summary>
        /// Returns the manager and all three lists to the None state and empties them, so the next
        /// PrepareSave that checks for Synced reloads.
        /// </summary>
        internal void Reset()
        {
            syncState = SyncState.None;
            contacts.SyncState = syncState;
            accounts.SyncState = syncState;
            groups.SyncState = syncState;
            accounts.Clear();
            groups.ListClear();
            contacts.ListClear();
        }

        /// <summary>
        /// Only flags the state. The data stays, but PrepareSave will no longer treat it as
        /// current.
        /// </summary>
        internal void MarkDirty()
        {
            syncState = SyncState.Dirty;
            contacts.SyncState = syncState;
            accounts.SyncState = syncState;
            groups.SyncState = syncState;
        }

        private void OnLoadContacts(object sender, SyncCompletedEventArgs args)
        {
            if (args.Result == SyncResult.Success)
                syncState = SyncState.Synced;
            else
                syncState = SyncState.Error;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // Reads the accounts first, then removes all contacts and all groups on the device.
            // Each remove handler clears its local list only when the device answers with a
            // response.
            MultiIQQueryTask queryTask = new MultiIQQueryTask(this.Session, OnClearAll, completed, userState);
            queryTask.Add(new IQPacket(IQPacketType.get, new IQQuery("account")), accounts.OnLoadAccounts, userState);
            queryTask.Add(new IQPacket(IQPacketType.set, new MediaIQQuery("contact", MediaAction.remove)), OnClearContacts, userState);
            queryTask.Add(new IQPacket(IQPacketType.set, new MediaIQQuery("contactgroup", MediaAction.remove)), OnClearGroups, userState);
            queryTask.Start();
            return queryTask;
        }

        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
                syncState = SyncState.Synced;
            else
                syncState = SyncState.Error;
        }

        /// <summary>
        /// Example: Merge after MarkDirty finds the state Dirty, not Synced, and starts Load. Merge
        /// right after a successful load returns an already-successful dummy task. Purpose values
        /// not listed here fall through to the ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.NewData:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState); 
                case PurposeOfPrepareSave.ExistData:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.Normal:
                case PurposeOfPrepareSave.Trial:
                    if (this.SyncState == SyncState.Synced)
                        return new DummyAsyncTask(true, completed, userState); 
                    return Load(completed, userState);
                case PurposeOfPrepareSave.ClearExist:
                case PurposeOfPrepareSave.Clear:
                case PurposeOfPrepareSave.Restore:
                    return ClearAll(completed, userState);
            }
            throw new ArgumentOutOfRangeException("Purpose");
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// On success the local contacts are emptied to match the device, and the list counts as
        /// synced. On any other state, the local list is kept and marked Error.
        /// </summary>
        private void OnClearContacts(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                contacts.ListClear();
                contacts.SyncState = SyncState.Synced;
            }
            else
            {
                contacts.SyncState = SyncState.Error;
            }
        }

        private void OnClearGroups(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                groups.ListClear();
                groups.SyncState = SyncState.Synced;
            }
            else
            {
                groups.SyncState = SyncState.Error;
            }
        }

        public AndroidDevice Device
        {
            get { return device; }
        }

        public Protocols.Session Session
        {
            get { return device.Session; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        /// <summary>
        /// Combines the three lists' counters into one value by adding them.
        /// </summary>
        public int SyncVersion
        {
            get { return accounts.SyncVersion + groups.SyncVersion + contacts.SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Full; }
        }

        public ContactCapacitabilities Capacitabibities
        {
            get { return ContactCapacitabilities.Account | ContactCapacitabilities.Group | ContactCapacitabilities.Photo | ContactCapacitabilities.Ringtone | ContactCapacitabilities.Event; }
        }

        IContactAccountList IContactManager.Accounts
        {
            get { return accounts; }
        }
        public ContactAccountList Accounts
        {
            get { return accounts; }
        }

        public ContactGroupList Groups
        {
            get { return groups; }
        }
        IContactGroupList IContactManager.Groups
        {
            get { return groups; }
        }

        public ContactList Contacts
        {
            get { return contacts; }
        }
        IContactList IContactManager.Contacts
        {
            get { return contacts; }
        }

        public ContactPropertyLabelList Labels
        {
            get { return labels; }
        }
        IContactPropertyLabelList IContactManager.Labels
        {
            get { return labels; }
        }

        public bool InTransaction
        {
            get { return transaction.InTransaction; }
        }

        public int BatchCount
        {
            get { return 50; }
        }

        /// <summary>
        /// Off a local connection, no transaction starts and false is returned, so
        /// AddTaskDelayCommit starts tasks at once.
        /// </summary>
        public bool BeginTransaction()
        {
            if (this.device.Connection.IsLocalConnection)
            {
                transaction.Begin();
                return true;
            }
            return false;
        }

	    public void Rollback()
        {
            transaction.Rollback();
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return transaction.Commit(batchCount, callback, userState);
        }

        /// <summary>
        /// Inside a transaction the query is queued until commit; otherwise it is sent on the
        /// device session now.
        /// </summary>
        internal void AddTaskDelayCommit(IQQueryTask task)
        {
            if (transaction.InTransaction)
            {
                transaction.AddTaskDelayCommit(task);
            }
            else
            {
                task.Start(device.Session);
            }
        }

        /// <summary>
        /// Queued tasks are grouped in batches of BatchCount (50). Outside a transaction, an
        /// IQQueryTask needs the session to start, so it is started with it; other tasks start on
        /// their own.
        /// </summary>
        internal void AddTaskDelayCommit(AsyncTask task)
        {
            if (transaction.InTransaction)
            {
                transaction.AddTaskBatch(task, BatchCount);
            }
            else
            {
                IQQueryTask queryTask = task as IQQueryTask;
                if (queryTask != null)
                    queryTask.Start(device.Session);
                else
                    task.Start();
            }
        }

        private bool OnCommiting(AsyncTask task, object userState)
        {
            return DoCommit(task, null);
        }

        /// <summary>
        /// Collects every queued ContactSaveTask into one BatchContactSaveTask and runs it inside
        /// the committing task; the result is the batch's outcome. userState is not used.
        /// </summary>
        private bool DoCommit(AsyncTask task, object userState)
        {
            var batchSaveTask = new BatchContactSaveTask(transaction.GetCommitingTasks<ContactSaveTask>(), null, null);
            bool result = task.ExecuteTask(batchSaveTask);
            return result;
        }
    }
}
