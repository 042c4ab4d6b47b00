/*
 * Keeps the in-memory list of device contacts and moves it to and from the phone through the
 * owning ContactManager's SDK. Loading clears the list, pulls items from the SDK inside an
 * AsyncTask while reporting progress, and marks each loaded contact unchanged. Saving wraps the
 * save task of each changed contact in one MultiAsyncTask. The clear path loads everything,
 * deletes every contact through a batch save inside a manager transaction, and then commits.
 * syncState and syncVersion track this list's own status, and ContactManager can overwrite that
 * state through the internal SyncState setter.
 */
using System;
using System.Collections.Generic;
using MELVAVEL.ForSymbian;
using MELVAVEL.ForSymbian.PBDataTypeDeclaration;
using System.Runtime.InteropServices;
using System.Diagnostics;
using MELVAVEL.ForSymbian.DMCodecCommon;


namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// Contacts are looked up by Id and by phone number with linear scans in list order, and the
    /// first match is returned.
    /// </summary>
    internal class ContactList : DataItemList<Contact, IContact>, IContactList
    {
        ContactManager owner;
        SymbianDevice device;
        SyncState syncState;
        int syncVersion;
        /// <summary>
        /// Every ContactList instance shares this field; Add overwrites it with the latest
        /// generated id and nothing else in this class reads it.
        /// </summary>
        static int randomId = 0;

        internal ContactList(ContactManager owner, SymbianDevice device)
        {
            this.owner = owner;
            this.device = device;
        }

        /// <summary>
        /// The id is random and non-negative, seeded from a Guid hash, and is not checked against
        /// existing contacts. It is also stored in the static randomId, which all lists share.
        /// </summary>
        public IContact Add()
        {
            Contact contact = new Contact(owner);
            // Each call makes a new Random seeded from a new Guid's hash, so quick successive
            // calls do not end up with the same time-based default seed.
            Random random = new Random(Guid.NewGuid().GetHashCode());
            randomId = random.Next();
            contact.Id = randomId;
            this.Add(contact);
            return contact;
        }

        /// <summary>
        /// Hides the base Add with the same signature so the contact first gets a generated id; the
        /// names are set after the contact is already in the list.
        /// </summary>
        public new IContact Add(string givenName, string middleName, string familyName)
        {
            IContact contact = Add();
            contact.GivenName = givenName;
            contact.MiddleName = middleName;
            contact.FamilyName = familyName;
            return contact;
        }

        public IContact FindByNumber(string number)
        {
            foreach (Contact c in this)
            {
                foreach (IContactNormalProperty i in c.PhoneNumbers)
                {
                    // Case-insensitive comparison of the whole stored value, so the same number
                    // written with different spacing or prefixes does not match.
                    if (string.Compare(i.Value, number, true) == 0)
                        return c;
                }
            }
            return null;
        }
        
        #region IContactList 成员

        IContact IContactList.Find(int id)
        {
            return Find(id);
        }

        public Contact Find(int id)
        {
            foreach (Contact contact in this)
            {
                if (contact.Id == id)
                    return contact;
            }
            return null;
        }

        #endregion
        /// <summary>
        /// Get the contact from mobile
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        { 
            // Set before the task starts so callers see Loading while it runs; LoadContacts later
            // moves it to OK or Modified.
            syncState = SyncState.Loading;
            AsyncTask loadTask = GetLoadTask(callback, userState); 
            loadTask.Start();
            return loadTask;
        }

        internal AsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
        {
            AsyncTask loadTask = new AsyncTask(LoadContacts, null, callback, userState);
            return loadTask;
        }

        internal AsyncTask GetLoadAndClearTask(SyncCompletedHandler completed, object userState)
        {
            AsyncTask loadTask = new AsyncTask(LoadAndClearContacts, null, completed, userState);
            return loadTask;
        }

        /// <summary>
        /// Runs as the body of the task built by GetLoadAndClearTask and returns true only when
        /// syncState ends as OK. Any exception sets Modified and is rethrown as an
        /// ArgumentException carrying only the original message.
        /// </summary>
        bool LoadAndClearContacts(AsyncTask task, object userState)
        {
            ListClear();
            try
            {
                // Opens a manager transaction before loading; if the manager already has an SDK,
                // BeginTransaction first commits what was pending.
                owner.BeginTransaction();

                List<Contact> contactList;
                ContactSDK tmpSDK = owner.SDK;
                // While LoadItems runs, the SDK reports progress straight to the task; afterwards
                // this method reports 50 and covers the range from 50 to 100 itself.
                tmpSDK.ProgressChanged = new ItemProgressChanged(task.OnProgress);
                contactList = tmpSDK.LoadItems(0, 50);

                task.OnProgress(50);

                int k = 0;
                int p = 50;
                foreach (Contact item in contactList)
                {
                    k++;

                    ListAdd(item);
                    item.AcceptChanges();
                    // Maps the k-th contact into 50..100 and reports only when the integer value
                    // changes. With 200 contacts, k = 1 gives 50 + 50/200 = 50 (no report) and k =
                    // 4 gives 51. An empty result never enters the loop, so Count is never zero
                    // here.
                    int progress = 50 + k * 50 / contactList.Count;
                    if (progress != p)
                    {
                        task.OnProgress(progress);
                        p = progress;
                    }
                }
                syncVersion++;
                syncState = SyncState.OK;

                // Marks every loaded contact deleted so that GetChanges in Save returns all of
                // them. WaitDone blocks until that batch save finishes, and only then is the list
                // cleared and the transaction committed.
                foreach (Contact contact in this)
                {
                    contact.Delete();
                }
                IAsyncTask al = Save(null, null);
                al.WaitDone();
                al = null;

                ListClear();
                IMobileTransactionHelper.Commit(owner, null, null);
            }
            catch (Exception ex)
            {
                syncState = SyncState.Modified;
                throw new ArgumentException(ex.Message);
            }
            return syncState == SyncState.OK;
        }

        internal bool LoadContacts(AsyncTask task, object userState)
        {
            // Follows the same load sequence as LoadAndClearContacts, without the transaction and
            // deletion. Failures are only traced, which leaves syncState Modified and the task
            // result false.
            ListClear();
			
			try
            {
                List<Contact> contactList;
                ContactSDK tmpSDK = owner.SDK;
                tmpSDK.ProgressChanged = new ItemProgressChanged(task.OnProgress);
                contactList = tmpSDK.LoadItems(0, 50);

                task.OnProgress(50);

                int k = 0;
                int p = 50;
                foreach (Contact item in contactList)
                {
                    k++;

                    ListAdd(item);
                    item.AcceptChanges();
                    int progress = 50 + k * 50 / contactList.Count;
                    if (progress != p)
                    {
                        task.OnProgress(progress);
                        p = progress;
                    }
                }
                syncVersion++;
                syncState = SyncState.OK;
            }
			catch (Exception ex)
            {
                syncState = SyncState.Modified;
                Trace.WriteLine("LoadContact Error: " + ex.Message);
            }
            return syncState == SyncState.OK;
        }
        /// <summary>
        /// save all modified contacts to mobile
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, 
                                object userState)
        {
            // The MultiAsyncTask calls OnSaveContacts once all contact tasks finish. When there
            // are no changes, it is started with no child tasks.
            syncState = SyncState.Saving;
            MultiAsyncTask task = new MultiAsyncTask(OnSaveContacts, allCompleted, itemCompleted, userState);

            foreach (Contact contact in GetChanges())
            {
                AsyncTask contactTask = contact.GetSaveTask(itemCompleted, null);
                task.Add(contactTask);
            }
            
            task.Start();
            return task;
        }

        /// <summary>
        /// Any result other than Success leaves the list Modified, and syncVersion is bumped in
        /// both cases.
        /// </summary>
        void OnSaveContacts(object sender, SyncCompletedEventArgs e)
        {
            SyncResult result = e.Result;
            if (result == SyncResult.Success)
            {
                syncState = SyncState.OK;
            }
            else
            {
                syncState = SyncState.Modified;
            }
            syncVersion++;
        }

        #region IMobileListSync members


        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Sync | MobileSyncMethods.Async | MobileSyncMethods.Batch;
            }
        }


        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
            internal set
            {
                syncState = value;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Delete | MobileSyncSupports.Write;
            }
        }

        #endregion
    }
}
