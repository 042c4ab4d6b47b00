/*
 * Owns the account, group, contact and label lists of one SymbianDevice, together with the
 * ContactSDK that talks to the phone. The SDK is created lazily, either by the SDK property or by
 * BeginTransaction, under a lock on this object, and it is released by Dispose or the finalizer.
 * Load and ClearAll start tasks built by ContactList and attach OnLoad, which marks the manager OK
 * and bumps its syncVersion. Every commit with an SDK present calls NeedReload first, which marks
 * both the manager and its contact list Modified, so the next PrepareSave for a move or merge
 * reloads.
 */
using System;
using System.Collections.Generic;
using MELVAVEL.ForSymbian.PBDataTypeDeclaration;

namespace ZALRELIN.Device.Symbian
{
    internal class ContactManager : IContactManager, IMobileTransaction
    {
        SymbianDevice device;
        ContactAccountList accountList;
        ContactGroupList groupList;
        ContactList contactList;
        ContactPropertyLabelList labelList;
        SyncState syncState;
        int syncVersion;
        ContactSDK sdk;

        public ContactManager(SymbianDevice device)
        {
            this.device = device;
            accountList = new ContactAccountList(device);
            groupList = new ContactGroupList(this);
            contactList = new ContactList(this, device);
            labelList = new ContactPropertyLabelList();
        }

        /// <summary>
        /// The finalizer also disposes the SDK, because Dispose(false) does not check its flag.
        /// </summary>
        ~ContactManager()
        {
            Dispose(false);
        }

        #region IDisposable member
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The field is copied and set to null before disposing, so a second Dispose call finds
            // null and does nothing.
            ContactSDK tempSdk = sdk;
            if (tempSdk != null)
            {
                sdk = null;
                tempSdk.Dispose();
            }
        }

        #endregion

        #region IMobileResManager 成员

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Loading;
            AsyncTask loadTask = contactList.GetLoadAndClearTask(callback, userState);
            // OnClearAll runs when the task completes and treats a clear exactly like a load for
            // the manager's state.
            loadTask.Completed += new SyncCompletedHandler(OnClearAll);

            loadTask.Start();
            return loadTask;
        }

        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            OnLoad(sender, e);
        }

        #endregion

        #region IMobileReadSync 成员
        /// <summary>
        /// Re-Read all datas from mobile
        /// </summary>
        /// <param name="userState"></param>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Loading;
            AsyncTask loadTask = contactList.GetLoadTask(callback, userState);
            loadTask.Completed += new SyncCompletedHandler(OnLoad);

            loadTask.Start();
            return loadTask;
        }

        /// <summary>
        /// Sets OK whatever e.Result holds; the contact list keeps the separate state it set in
        /// LoadContacts.
        /// </summary>
        void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            syncState = SyncState.OK;
            syncVersion++;
        }
        #endregion

        /// <summary>
        /// Marks both the manager and the contact list Modified so that a later PrepareSave for
        /// MoveTo or Merge reloads instead of reusing the list.
        /// </summary>
        internal void NeedReload()
        {
            syncState = SyncState.Modified;
            contactList.SyncState = SyncState.Modified;
            syncVersion++;
        }

        #region IMobilePrepareSave members
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // CopyTo and Overwrite need nothing loaded and return a success task at once. MoveTo
            // and Merge need current contacts and reload only when the state is not OK. MoveFrom
            // and Clear load and then delete every contact on the phone. Any other value throws.
            switch (purpose)
            {
                case PurposeOfPrepareSave.CopyTo:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.MoveTo:
                case PurposeOfPrepareSave.Merge:
                    {
                        if (SyncState == SyncState.OK)
                            return new DummyAsyncTask(true, completed, userState);
                        return Load(completed, userState);
                    }    
                case PurposeOfPrepareSave.MoveFrom:
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion

        #region IMobileTransaction members

        public bool InTransaction
        {
            get { return sdk.InTrasaction; }
        }

        public int BatchCount
        {
            // A fixed value reported to callers; Commit does not use its batchCount argument.
            get { return 50; }
        }

        /// <summary>
        /// With no SDK, one is created. Otherwise the open work is committed first, which also
        /// calls NeedReload, and then a new SDK transaction begins. The method returns what
        /// BeginTrasaction returns.
        /// </summary>
        public bool BeginTransaction()
        {
            lock (this)
            {
                if (sdk == null)
                {
                    sdk = new ContactSDK(this);
                }
                else
                    Commit(-1, null, null);

                return sdk.BeginTrasaction();
            }
        }

        public void Rollback()
        {
            lock (this)
            {
                ContactSDK tmpSdk = sdk;
                if (tmpSdk != null)
                {
                    tmpSdk.RollbackTrasaction();
                }
            }
        }

        public IAsyncTask Commit()
        {
            return Commit(-1, null, null);
        }

        /// <summary>
        /// Without an SDK there is nothing to commit, and the returned task reports true. Otherwise
        /// the DummyAsyncTask carries the result of CommitTransaction along with the caller's
        /// callback and userState.
        /// </summary>
        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            lock (this)
            {
                bool result = true;
                ContactSDK tmpSdk = sdk;
                if (tmpSdk != null)
                {
                    NeedReload();
                    result = tmpSdk.CommitTransaction();
                }
                return new DummyAsyncTask(result, callback, userState);
            }
        }

        #endregion

        /// <summary>
        /// Creates the SDK under the same lock the transaction methods use, so concurrent first
        /// reads get a single instance.
        /// </summary>
        internal ContactSDK SDK
        {
            get
            {
                lock (this)
                {
                    if (sdk == null)
                    {
                        sdk = new ContactSDK(this);
                    }
                    return sdk;
                }
            }
        }

        #region IContactManager 成员

        /// <summary>
        /// Account List
        /// </summary>
        public IContactAccountList Accounts
        {
            get { return accountList; }
        }

        /// <summary>
        /// Contact List
        /// </summary>
        public ContactList Contacts
        {
            get { return contactList; }
        }
        IContactList IContactManager.Contacts
        {
            get { return contactList; }
        }

        /// <summary>
        /// Contact's Group List
        /// </summary>
        public IContactGroupList Groups
        {
            get { return groupList; }
        }

        /// <summary>
        /// Label List
        /// </summary>
        public IContactPropertyLabelList Labels
        {
            get { return labelList; }
        }

        #endregion

        #region IMobileListReadSync members
        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        #endregion

        #region IMobileItemReadSync members
        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Delete | MobileSyncSupports.Write;
            }
        }
        #endregion

        internal SymbianDevice Device
        {
            get { return device; }
        }

        #region IContactManager member

        public ContactCapacitabilities Capacitabibities
        {
            get
            {
                return (
                    ContactCapacitabilities.AddressType
                    | ContactCapacitabilities.EmailType
                    | ContactCapacitabilities.UrlType
                    | ContactCapacitabilities.PhoneType
                    );
            }
        }

        #endregion
    }
}
