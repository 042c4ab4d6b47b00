/*
 * Holds the backup device's contact data in four in-memory lists: accounts, groups, property
 * labels and contacts, each built with a reference back to this manager. Load runs the four list
 * loads as one combined task, and OnLoaded records in syncState whether that load succeeded.
 * PrepareSave uses the save purpose and syncState to do nothing, reload or clear the lists.
 * SyncVersion and the statistics come from the lists themselves.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// Summary description for ContactManager.
    /// </summary>
    internal class ContactManager : IContactManager
    {
        BackupDevice device;
        ContactList contactList;
        ContactGroupList groupList;
        ContactAccountList accountList;
        ContactPropertyLabelList labelList;
        /// <summary>
        /// Starts at the enum's default value until Load or ClearAll sets it, so the load-type
        /// purposes in PrepareSave reload until a load has succeeded.
        /// </summary>
        SyncState syncState;//默认是运行状态必须重新加载。

        public ContactManager(BackupDevice device)
        {
            this.device = device;
            
            this.contactList = new ContactList(this);
            this.groupList = new ContactGroupList(this);
            this.accountList = new ContactAccountList(this);
            this.labelList = new ContactPropertyLabelList(this);
        }

        #region IDeviceManager Members

        public IContactList Contacts
        {
            get { return this.contactList; }
        }

        public IContactGroupList Groups
        {
            get { return this.groupList; }

        }

        public IContactAccountList Accounts
        {
            get
            {
                return this.accountList;
            }
        }

        public IContactPropertyLabelList Labels
        {
            get
            {
                return this.labelList;
            }
        }

        public ContactCapacitabilities Capacitabibities
        {
            get
            {
                return ContactCapacitabilities.Labels | ContactCapacitabilities.Accounts | ContactCapacitabilities.Groups
                    | ContactCapacitabilities.PicWithMultiSize | ContactCapacitabilities.CompleteProperty;
            }
        }

        #endregion
        #region IMobileResManager Members

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // OnLoaded is handed to the combined task together with the caller's callback, so the
            // sync state is recorded from the overall result.
            MultiAsyncTask task = new MultiAsyncTask(this.OnLoaded, callback, null, userState);

            // The four list loads are added in this order: accounts, groups, labels, then
            // contacts.
            task.Add(this.accountList.GetLoadTask(null, null));
            task.Add(this.groupList.GetLoadTask(null, null));
            task.Add(this.labelList.GetLoadTask(null, null));
            task.Add(this.contactList.GetLoadTask(null, null));
            task.Start();

            return task;
        }

        private void OnLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
            {
                this.syncState = SyncState.Synced;
            }
            else
            {
                // Any result other than Succeeded marks an error, so the next Sync, Merge, Normal
                // or Trial PrepareSave loads again.
                this.syncState = SyncState.ErrorWhenSync;
            }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            ((List<IContactAccount>)this.accountList).Clear();
            // Accounts and labels are emptied through a cast to List<T>; contacts and groups are
            // emptied through ListClear.
            this.contactList.ListClear();
            this.groupList.ListClear();
            ((List<IContactPropertyLabel>)this.labelList).Clear();

            // Marking the lists Synced stops a later load-type PrepareSave from reloading archive
            // data over the cleared lists. The lists are cleared at once, and the returned task is
            // already complete with success.
            this.syncState = SyncState.Synced;

            return new DummyAsyncTask(true, callback, userState);
        }

        #endregion
        #region IMobilePrepareSaveSync Members

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {


            // For example, Merge while syncState is ErrorWhenSync starts Load, Restore empties
            // every list, and a purpose not listed throws ArgumentOutOfRangeException.
            switch (purpose)
            {
                // These purposes need no preparation, so they report success at once.
                case PurposeOfPrepareSave.CheckChanges:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);

                case PurposeOfPrepareSave.Sync:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.Normal:
                case PurposeOfPrepareSave.Trial:

                    if (this.SyncState == SyncState.Synced)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return this.Load(completed, userState);
                    }


                case PurposeOfPrepareSave.ClearBeforeSave:
                case PurposeOfPrepareSave.Clear:
                case PurposeOfPrepareSave.Restore:

                    return this.ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }

        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Returns no task for any purpose.
            return null;
        }

        #endregion

        public BackupDevice Device
        {
            get { return this.device; }
        }

        public SyncState SyncState
        {
            get {
                return this.syncState;
            }
        }

        public int SyncVersion
        {
            // Adds the four list versions, so a change in any list's version changes the total;
            // for example, 2, 1, 0 and 4 give 7. Groups and contacts are read through
            // DataItemListInternal.
            get { return accountList.SyncVersion + ((DataItemListInternal)groupList).SyncVersion + labelList.SyncVersion + ((DataItemListInternal)contactList).SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.SyncList | MobileSyncSupports.ReadWrite; }
        }


        #region IMobileStatistics Members

        public IStatItem StatItem
        {
            // Statistics come only from the contact list.
            get { return contactList.StatItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            return contactList.LoadStat(completed, userState);
        }

        #endregion
    }
}
