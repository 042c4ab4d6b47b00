/*
 * Holds the device's contacts, loads them page by page and writes changed ones back. Load sends a
 * contact sync query over the session, and OnLoadContacts handles each page. The first page clears
 * the list and resets group member counts through owner.Groups.InitDict, and each contact added
 * raises the count of every group it belongs to. Save batches a save task per contact the same way
 * the group list does. Lookups scan the list by id or by phone number.
 */
using System;
using System.Collections;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android
{
    class ContactList : DataItemList<Contact, IContact>, IContactList, IMobileListSync
    {
        private ContactManager owner;
        private AndroidDevice device;
        private SyncState syncState;

        internal ContactList(ContactManager owner, AndroidDevice device)
        {
            this.owner = owner;
            this.device = device;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Defaults to pages of 100 contacts with no callback per page.
            return this.Load(100, null, completed, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            syncState = SyncState.Syncing;
            IQPacket iq = new IQPacket(IQPacketType.get, new ContactQuery(MediaAction.sync, pageSize));
            return device.Session.SendIQPacket(
                iq,
                new IQResponseEventHandler(OnLoadContacts),
                pageCompleted,
                completed,
                userState);
        }

        /// <summary>
        /// Each page reply is applied under SyncRoot, so other code locking the same object sees
        /// either the whole page or none of it.
        /// </summary>
        internal void OnLoadContacts(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                lock (SyncRoot)
                {
                    ContactResponse response = args.GetResponse<ContactResponse>();
                    bool isPaging = response.IsPaging;
                    // Only the first page wipes the list and rebuilds the group index, and later
                    // pages append, so member counts accumulate across pages. For example, if page
                    // one holds 2 members of group 7 and page two holds 1, group 7 ends at 3.
                    if (response.IsFirstPage)
                    {
                        this.ListClear();
                        owner.Groups.InitDict();
                    }

                    ArrayList pageItems = null;
                    if (response.items != null)
                    {
                        // pageItems stays null unless the reply is paged, so args.PageItems is
                        // null for a single unpaged reply or for a page with no items.
                        if (response.IsPaging)
                            pageItems = new ArrayList(response.items.Length);

                        foreach (ContactResponse.ContactNode item in response.items)
                        {
                            Contact contact = new Contact(owner, item);
                            this.ListAdd(contact);

                            #region 调整分组成员数
                            if (isPaging)
                                pageItems.Add(contact);

                            // Group ids missing from the index, such as groups not in
                            // owner.Groups, are ignored instead of counted.
                            foreach (IContactGroupProperty groupItem in contact.Groups)
                            {
                                ContactGroup group = owner.Groups.FindByDict(groupItem.GroupId);
                                if (group != null)
                                    group.MemberCount++;
                            }
                            #endregion
                            contact.AcceptChanges();
                        }
                    }
                    args.PageItems = pageItems;
                    syncState = SyncState.Success;
                    // The version rises once per applied page, not once per full load.
                    IncVersion();
                }
            }
            else
            {
                syncState = SyncState.Failured;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
        {
            syncState = SyncState.Saving;
            MultiIQQueryTask task = new MultiIQQueryTask(device.Session, OnSaveContacts, allCompleted, userState);
            foreach (Contact contact in GetChanges())
            {
                task.Add(contact.GetSaveTask(callback, userState));
            }
            task.Start();
            return task;
        }

        /// <summary>
        /// Only a Success result changes the state here; any other result leaves it at Saving.
        /// </summary>
        private void OnSaveContacts(object sender, SyncCompletedEventArgs args)
        {
            if (args.Result == SyncResult.Success)
            {
                syncState = SyncState.Success;
            }
        }

        #region IContactList 成员

        /// <summary>
        /// Scans contacts in list order and returns the first one with any phone number that
        /// PhoneNumberUtils.compare matches to number, or null when none match.
        /// </summary>
        public IContact FindByNumber(string number)
        {
            foreach (Contact item in this)
            {
                foreach (IContactNormalProperty phoneItem in item.PhoneNumbers)
                {
                    if (PhoneNumberUtils.compare(phoneItem.Value, number, false))
                        return item;
                }
            }
            return null;
        }

        public string GetContactNameByNumber(string number)
        {
            foreach (Contact item in this)
            {
                foreach (IContactNormalProperty phoneItem in item.PhoneNumbers)
                {
                    if (PhoneNumberUtils.compare(phoneItem.Value, number, false))
                        return item.FullName;
                }
            }

            return null;
        }

        IContact IContactList.Find(int id)
        {
            return this.Find(id);
        }

        public Contact Find(int id)
        {
            // An id of 0 never matches, even if a contact holds it.
            if (id != 0)
            {
                foreach (Contact contact in this)
                {
                    if (contact.Id == id)
                        return contact;
                }
            }

            return null;
        }

        public IContact Add()
        {
            Contact item = new Contact(owner);
            // The id is the hash of a fresh Guid, which gives the new contact a pseudo-random int
            // id before it is saved. It is not checked against the ids already in the list.
            item.Id = Guid.NewGuid().GetHashCode();
            this.Add(item);
            return item;
        }

        public IContact Add(string givenName, string middleName, string familyName)
        {
            IContact contact = this.Add();
            contact.GivenName = givenName;
            contact.MiddleName = middleName;
            contact.FamilyName = familyName;
            return contact;
        }

        #endregion IContactList 成员

        #region IMobileListSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            // Clearing the Sync flag from All leaves every other method available when the
            // connection is not local.
            get { return device.Connection.IsLocalConnection 
                ? MobileSyncMethods.All 
                : MobileSyncMethods.All & ~MobileSyncMethods.Sync; 
            }
        }

        public SyncState SyncState
        {
            get { return syncState; }
            internal set { syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Csv | MobileSyncSupports.vCard; }
        }

        #endregion IMobileListSync 成员
    }
}
