/*
 * Keeps a ContactManager's contact groups, reading them from and writing them to a property list
 * through the device's FileManager. OnLoad wraps each record in a ContactGroup and tracks the
 * highest id in maxId, so Add can hand out the next one. OnSave collects the records from the base
 * list and accepts pending changes only after a successful write. Groups are found by id or by
 * exact name.
 */
namespace ZALRELIN.Device.Backup {
    using ZALRELIN.Device;
    using ZALRELIN.Device.Backup.Serialization;

    /// <summary>
    /// Group list stored as "Groups.list"; like the contact list, OnLoad clears existing items
    /// first, so loading twice replaces the groups.
    /// </summary>
    internal class ContactGroupList : ReadWriteSyncItemList<ContactGroup, IContactGroup>, IContactGroupList {
        private const string GroupListName = "Groups.list";

        private ContactManager owner;
        /// <summary>
        /// Never lowered, not even by a reload, so new ids stay above every id seen before.
        /// </summary>
        private int maxId;

        public ContactGroupList(ContactManager owner) {
            this.owner = owner;
        }

        /// <summary>
        /// For example, loaded ids 3 and 7 leave maxId at 7, so the next Add gives 8. A null result
        /// from LoadPList leaves the list empty but still reports success.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState) {
            ListClear();
            GroupContent content = owner.Device.FileManager.LoadPList<GroupContent>(GroupListName);
            if (content != null) {
                foreach (ContactGroupRecord r in content.Groups) {
                    ContactGroup g = new ContactGroup(owner, r);
                    if (g.Id > maxId) {
                        maxId = g.Id;
                    }
                    ListAdd(g);
                    // Marks the group just loaded as unchanged, so it is not seen as a pending
                    // edit.
                    g.AcceptChanges();
                }
                return true;
            }
            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState) {
            GroupContent content = new GroupContent();
            content.Groups = base.GetRecords<ContactGroupRecord>();
            bool result = owner.Device.FileManager.SavePList(GroupListName, content);
            // A failed save leaves change tracking as it was, so the edits are still pending for
            // the next save.
            if (result) {
                AcceptChanges();
            }
            return result;
        }

        public IContactGroup Add() {
            ContactGroup c = new ContactGroup(owner);
            // New ids count up from the highest id seen so far, including the loaded ids.
            c.Id = ++maxId;
            Add(c);
            return c;
        }

        public IContactGroup Add(string name) {
            IContactGroup c = Add();
            // The group already has its id and is in the list when the name is set.
            c.Name = name;
            return c;
        }

        public IContactGroup Find(int id) {
            foreach (IContactGroup g in this) {
                if (g.Id == id) {
                    return g;
                }
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive comparison, unlike the case-insensitive account lookup; the first
        /// match in list order wins.
        /// </summary>
        public IContactGroup Find(string name) {
            foreach (IContactGroup g in this) {
                if (g.Name == name) {
                    return g;
                }
            }
            return null;
        }
    }
}
