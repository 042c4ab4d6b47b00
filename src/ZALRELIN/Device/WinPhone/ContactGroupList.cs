/*
 * Keeps the contact groups of a ContactManager in memory, where load and save only report success.
 * New groups get ids from a counter, and both lookups scan the list in insertion order and return
 * the first match.
 */
using ZALRELIN.Device.Backup;
using System.IO.IsolatedStorage;
using ZALRELIN.Device.WinPhone.Serialization;
using Newtonsoft.Json;

namespace ZALRELIN.Device.WinPhone
{
    class ContactGroupList : ReadWriteSyncItemList<ContactGroup, IContactGroup>, IContactGroupList
    {
        ContactManager owner;
        int maxId;
        public ContactGroupList(ContactManager owner)
        {
            this.owner = owner;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            return true;
        }

        /// <summary>
        /// maxId starts at 0 and is only raised here, so the first group gets id 1, the next 2, and
        /// so on for this list instance.
        /// </summary>
        public IContactGroup Add()
        {
            ContactGroup group = new ContactGroup(owner);
            group.Id = ++maxId;
            Add(group);
            return group;
        }

        public IContactGroup Add(string name)
        {
            IContactGroup group = Add();
            group.Name = name;
            return group;
        }

        public IContactGroup Find(int id)
        {
            foreach (IContactGroup cg in this)
            {
                if (cg.Id == id)
                    return cg;
            }
            return null;
        }

        /// <summary>
        /// The name comparison uses ==, so it is exact and case-sensitive, unlike the account
        /// lookup by name.
        /// </summary>
        public IContactGroup Find(string name)
        {
            foreach (IContactGroup cg in this)
            {
                if (cg.Name == name)
                    return cg;
            }
            return null;
        }
    }
}
