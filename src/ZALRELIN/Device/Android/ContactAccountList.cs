/*
 * Holds the contact accounts read from an Android device and exposes them through
 * IContactAccountList. Load marks the list as syncing and passes OnLoadAccounts to
 * ContactOperator.LoadAccounts as the response handler. That handler rebuilds the list from the
 * reply and sets the final sync state. Callers cannot add accounts, and lookups go through Find.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;

namespace ZALRELIN.Device.Android
{
    class ContactAccountList : List<IContactAccount>, IContactAccountList
    {
        private AndroidDevice device;
        private SyncState syncState;
        /// <summary>
        /// Starts at 0 and rises by one after each successful load, so callers can compare it to
        /// tell whether the contents were replaced.
        /// </summary>
        private int syncVersion;

        internal ContactAccountList(AndroidDevice device)
        {
            this.device = device;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Syncing;
            return ContactOperator.LoadAccounts(device.Session,
                new IQResponseEventHandler(OnLoadAccounts),
                callback,
                userState);
        }

        /// <summary>
        /// On a response the old entries are cleared before the rebuild, so a reply with no items
        /// leaves an empty list. On any other state the current entries stay and only the state
        /// becomes Failured.
        /// </summary>
        internal void OnLoadAccounts(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                this.Clear();
                ContactAccountResponse response = args.GetResponse<ContactAccountResponse>();
                if (response.items != null)
                {
                    foreach (ContactAccountResponse.AccountNode item in response.items)
                    {
                        ContactAccount account = new ContactAccount(item);
                        base.Add(account);
                    }
                }
                syncVersion++;
                syncState = SyncState.Success;
            }
            else
            {
                syncState = SyncState.Failured;
            }
        }

        #region IContactAccountList 成员

        /// <summary>
        /// Accounts come only from the device reply, so both Add overloads throw
        /// NotSupportedException.
        /// </summary>
        public IContactAccount Add()
        {
            throw new NotSupportedException();
        }

        public IContactAccount Add(string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Matches Name without regard to case and returns the first hit, or null when nothing
        /// matches.
        /// </summary>
        public IContactAccount Find(string accountName)
        {
            foreach (IContactAccount account in this)
            {
                if (string.Compare(account.Name, accountName, true) == 0)
                    return account;
            }
            return null;
        }

        #endregion IContactAccountList 成员

        #region IMobileReadSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.Save; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
            internal set { syncState = value; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Csv; }
        }

        #endregion IMobileReadSync 成员
    }
}
