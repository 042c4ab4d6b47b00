/*
 * Keeps a ContactManager's contacts, reading them from and writing them to a property list through
 * the device's FileManager. Each loaded record is wrapped in a Contact that is marked unchanged,
 * and the highest loaded id is tracked so Add goes on numbering from it. Save accepts changes only
 * when the write succeeds. Lookups are linear scans by id or by phone number.
 */
namespace ZALRELIN.Device.Backup {
    using ZALRELIN.Device;
    using ZALRELIN.Device.Backup.Serialization;

    /// <summary>
    /// Contact list stored in the archive as "Contacts.list"; ids handed out by Add come from
    /// maxId, which OnLoad raises to the highest loaded id.
    /// </summary>
    internal class ContactList : ReadWriteSyncItemList<Contact, IContact>, IContactList {
        private const string ContactListName = "Contacts.list";

        private ContactManager owner;
        /// <summary>
        /// Only ever raised, so a reload cannot make Add reuse an id it handed out before.
        /// </summary>
        private int maxId;

        public ContactList(ContactManager owner) {
            this.owner = owner;
        }

        /// <summary>
        /// The list is emptied before reading; if LoadPList returns null it stays empty and the
        /// load still reports success. For example, ids 4, 9 and 2 leave maxId at 9.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState) {
            this.ListClear();
            ContactContent content = owner.Device.FileManager.LoadPList<ContactContent>(ContactListName);
            if (content != null) {
                foreach (ContactRecord r in content.Contacts) {
                    Contact c = new Contact(owner, r);
                    ListAdd(c);
                    if (c.Id > maxId) {
                        maxId = c.Id;
                    }
                    // Marks the loaded contact unchanged, so it does not count as an edit.
                    c.AcceptChanges();
                }
                return true;
            }
            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState) {
            ContactContent content = new ContactContent();
            content.Contacts = base.GetRecords<ContactRecord>();
            bool result = owner.Device.FileManager.SavePList(ContactListName, content);
            // On failure the pending changes are kept for a later save.
            if (result) {
                AcceptChanges();
            }
            return result;
        }

        public Contact Add() {
            Contact c = new Contact(owner);
            // Pre-increment makes the first id 1; ids continue past the highest loaded id.
            c.Id = ++maxId;
            Add(c);
            return c;
        }

        IContact IContactList.Add() {
            return this.Add();
        }

        public IContact Add(string givenName, string middleName, string familyName) {
            // The contact is in the list with a fresh id before its names are set.
            Contact c = this.Add();
            c.GivenName = givenName;
            c.MiddleName = middleName;
            c.FamilyName = familyName;
            return c;
        }

        public IContact Find(int id) {
            foreach (IContact c in this) {
                if (c.Id == id) {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first contact, in list order, with any phone number that
        /// PhoneNumberUtils.compare reports as equal to number; null when none does.
        /// </summary>
        public IContact FindByNumber(string number) {
            foreach (Contact c in this) {
                foreach (IContactNormalProperty p in c.PhoneNumbers) {
                    if (Common.PhoneNumberUtils.compare(p.Value, number, false)) {
                        return c;
                    }
                }
            }
            return null;
        }
    }
}
