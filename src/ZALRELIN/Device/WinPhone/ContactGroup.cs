/*
 * Wraps a ContactGroupRecord, passing name, note, id and account fields straight through to that
 * record. Membership is not stored on the group: Members scans the owning ContactManager's
 * contacts on each read. MemberCount is a separate field set from outside and is not derived from
 * Members.
 */
using System.Collections.Generic;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ZALRELIN.Device.WinPhone
{
    class ContactGroup : DeviceObject<ContactGroupRecord>, IContactGroup
    {
        ContactManager owner;
        int memberCount;

        public ContactGroup(ContactManager owner)
        {
            this.owner = owner;
        }

        public ContactGroup(ContactManager owner, ContactGroupRecord record)
            : this(owner)
        {
            Record = record;
        }

        public string Name
        {
            get { return Record.Name; }
            set { Record.Name = value; }
        }
        public string Note
        {
            get { return Record.Note; }
            set { Record.Note = value; }
        }
        public int MemberCount
        {
            get { return memberCount; }
            set { memberCount = value; }
        }

        /// <summary>
        /// Builds a new list on each read: a contact is added when any of its group properties
        /// carries this group's Id, and the inner break adds it only once even if it lists the
        /// group twice. Changing the returned list does not change membership.
        /// </summary>
        public System.Collections.Generic.ICollection<IContact> Members
        {
            get
            {
                int id = Id;
                List<IContact> members = new List<IContact>();
                foreach (Contact c in owner.Contacts)
                {
                    foreach (IContactGroupProperty p in c.Groups)
                    {
                        if (p.GroupId == id)
                        {
                            members.Add(c);
                            break;
                        }
                    }
                }
                return members;
            }
        }

        public int Id
        {
            get
            {
                return Record.Id;
            }
            set
            {
                Record.Id = value;
            }
        }
        public string AccountName
        {
            get { return Record.AccountName; }
            set { Record.AccountName = value; }
        }
        public string AccountType
        {
            get { return Record.AccountType; }
            set { Record.AccountType = value; }
        }
    }
}
