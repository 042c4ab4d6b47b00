/*
 * Holds the contacts of a ContactManager, filled from the device's cloud content when the device
 * has a token. Loading clears the list, wraps each ContactRecord in a Contact, tracks the highest
 * id and calls AcceptChanges on each contact; saving only reports success. Added contacts take the
 * next id after the highest seen, and lookups scan the list by id or by phone number.
 */
using System;
using ZALRELIN.Device.Backup;
using ZALRELIN.Common;
using ZALRELIN.Device.WinPhone.Serialization;
using System.Security.Cryptography;

namespace ZALRELIN.Device.WinPhone
{
    class ContactList : ReadWriteSyncItemList<Contact, IContact>, IContactList
    {
        const string ContactListName = "Contacts.list";
        ContactManager owner;
        int maxId;
        public ContactList(ContactManager owner)
        {
            this.owner = owner;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Clearing first makes a reload replace the list; with an empty token nothing is
            // fetched, the list stays empty and is still marked Loaded.
            ListClear();
            try
            {
                if (!string.IsNullOrEmpty(owner.Device.Token))
                {
                    ContactRecord[] contacts = owner.Device.CloudServeManager.LoadContent<ContactRecord>();
                    if (contacts != null)
                    {
                        foreach (ContactRecord r in contacts)
                        {
                            Contact contact = new Contact(owner, r);
                            ListAdd(contact);
                            maxId = Math.Max(maxId, contact.Id);
                            contact.AcceptChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A cloud failure is logged and fails the load, so the contacts added before the
                // error are not taken as the whole list.
                Console.WriteLine("CloudServeManager.loadContent Error:" + ex);
                return false;
            }
            syncState = SyncState.Loaded;
            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            return true;
        }

        public Contact Add()
        {
            var result = new Contact(owner);
            // maxId is raised to the highest id among loaded records, so new ids do not repeat ids
            // of contacts already loaded from the cloud.
            result.Id = ++maxId;
            Add(result);
            return result;
        }

        IContact IContactList.Add()
        {
            return Add();
        }

        /// <summary>
        /// The contact is created and added with its new id before the three name parts are set on
        /// it.
        /// </summary>
        public IContact Add(string givenName, string middleName, string familyName)
        {
            Contact contact = Add();
            contact.GivenName = givenName;
            contact.MiddleName = middleName;
            contact.FamilyName = familyName;
            return contact;
        }

        public IContact Find(int id)
        {
            foreach (IContact contact in this)
            {
                if (contact.Id == id)
                    return contact;
            }
            return null;
        }

        /// <summary>
        /// Returns the first contact, in list order, with any phone number that
        /// PhoneNumberUtils.compare matches to number, or null if none does.
        /// </summary>
        public IContact FindByNumber(string number)
        {
            foreach (Contact c in this)
            {
                foreach (IContactNormalProperty p in c.PhoneNumbers)
                {
                    if (PhoneNumberUtils.compare(p.Value, number, false))
                        return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Reports what the base list supports with the Reset flag cleared, so Reset is never
        /// advertised for contacts.
        /// </summary>
        public override MobileSyncSupports SyncSupports
        {
            get
            {
                return base.SyncSupports & ~MobileSyncSupports.Reset;
            }
        }
    }
}
