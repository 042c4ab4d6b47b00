/*
 * Wraps a ContactGroupRecord, so the group's name, note, id and account fields read and write that
 * record directly. Members is not stored: each read scans the owning ContactManager's contacts for
 * a group property carrying this group's id. MemberCount is a separate value, changed only through
 * its setter.
 */
namespace ZALRELIN.Device.Backup {
    using System.Collections.Generic;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Backup.Serialization;

    internal class ContactGroup : DeviceObject<ContactGroupRecord>, IContactGroup {
        private ContactManager owner;
        private int memberCount;

        public ContactGroup(ContactManager owner) {
            this.owner = owner;
        }

        public ContactGroup(ContactManager owner, ContactGroupRecord record) : this(owner) {
            this.Record = record;
        }

        #region IContactGroup Member

        public string Name {
            get { return Record.Name; }
            set { Record.Name = value; }
        }

        public string Note {
            get { return Record.Note; }
            set { Record.Note = value; }
        }

        public int MemberCount {
            get { return memberCount; }
            set { memberCount = value; }
        }

        /// <summary>
        /// Builds a new list on every read, so changing that list does not affect any contact. The
        /// cost grows with the number of contacts times their group entries.
        /// </summary>
        public ICollection<IContact> Members {
            get {
                int id = Id;
                List<IContact> list = new List<IContact>();
                foreach (Contact c in owner.Contacts) {
                    foreach (IContactGroupProperty p in c.Groups) {
                        if (p.GroupId == id) {
                            list.Add(c);
                            // break keeps a contact that lists the same group twice from being
                            // added twice.
                            break;
                        }
                    }
                }
                return list;
            }
        }

        #endregion

        #region IIntIdKeyDataItem Member

        public int Id {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        #endregion

        #region IAccount Member

        public string AccountName {
            get {
                return Record.AccountName;
            }
            set {
                Record.AccountName = value;
            }
        }

        public string AccountType {
            get {
                return Record.AccountType;
            }
            set {
                Record.AccountType = value;
            }
        }

        #endregion
    }
}
