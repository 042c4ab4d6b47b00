/*
 * Contact manager for a backup device. It owns the contact, group, account and label lists and
 * tracks a single sync state and version for all of them. Load fetches labels and contacts
 * together as one composite task whose outcome sets the sync state, while ClearAll empties every
 * list at once. Only loading is advertised as supported, and preparing a save is not implemented.
 */
using System;
using ZALRELIN.Device.Backup;

namespace ZALRELIN.Device.WinPhone
{
    class ContactManager : IContactManager
    {
        private WinPhoneBackupDevice device;
        private ContactList contactList;
        private ContactGroupList groupList;
        private ContactAccountList accountList;
        private ContactPropertyLabelList labelList;

        private SyncState syncState;
        private int syncVersion;

        public ContactManager(WinPhoneBackupDevice device)
        {
            this.device = device;
            contactList = new ContactList(this);
            groupList = new ContactGroupList(this);
            accountList = new ContactAccountList(this);
            labelList = new ContactPropertyLabelList(this);
        }

        #region common
        public IContactList Contacts
        {
            get { return contactList; }
        }

        public IContactGroupList Groups
        {
            get { return groupList; }
        }

        public IContactAccountList Accounts
        {
            get { return accountList; }
        }

        public IContactPropertyLabelList Labels
        {
            get { return labelList; }
        }

        /// <summary>
        /// The capability flags report All, while SyncSupports below offers only Load.
        /// </summary>
        public ContactCapacitabilities Capacitabibities
        {
            get { return ContactCapacitabilities.All; }
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
 
            MultiAsyncTask task;
            // Only labels and contacts are loaded; groups and accounts are left as they are.
            task = new MultiAsyncTask(OnLoaded, callback, null, userState);
            task.Add(labelList.GetLoadTask(null, null));
            task.Add(contactList.GetLoadTask(null, null));
            task.Start();
            return task;
        }

        private void OnLoaded(object sender, SyncCompletedEventArgs e)
        {
            // Any result other than Succeed sets the state to Fail.
            if (e.Result == ZALRELIN.Device.SyncResult.Succeed)
            {
                syncState = ZALRELIN.Device.SyncState.Done;
            }
            else
            {
                syncState = ZALRELIN.Device.SyncState.Fail;
            }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            // Clearing happens synchronously here, before any task exists. The returned
            // DummyAsyncTask is only created with true and the caller's callback.
            accountList.Clear();
            contactList.ListClear();
            groupList.ListClear();
            labelList.Clear();
            syncState = ZALRELIN.Device.SyncState.Done;
            // The version rises on every clear, so observers can tell the lists changed even
            // though the state stays Done.
            ++syncVersion;
            return new DummyAsyncTask(true, callback, userState);
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // No check task is produced; callers receive null.
            return null;
        }

        public WinPhoneBackupDevice Device
        {
            get { return device; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Load; }
        }
        #endregion

    }
}
