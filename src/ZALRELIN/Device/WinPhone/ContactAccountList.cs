/*
 * Keeps the in-memory list of contact accounts for a ContactManager; load and save only report
 * success, so the list holds just the accounts added through it.
 */
using ZALRELIN.Device.Backup;
using ZALRELIN.Common;

namespace ZALRELIN.Device.WinPhone
{
    class ContactAccountList : ReadWriteSyncList<IContactAccount>, IContactAccountList
    {
        const string AccountListName = "Accounts.list";
        ContactManager owner;
        
        internal ContactAccountList(ContactManager owner)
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
        /// Creates an empty account, appends it through the base list's Add and returns it for the
        /// caller to fill in; Add(name) builds on this.
        /// </summary>
        public ContactAccount Add()
        {
            ContactAccount account = new ContactAccount();
            Add(account);
            return account;
        }

        IContactAccount IContactAccountList.Add()
        {
            return Add();
        }

        public IContactAccount Add(string name)
        {
            ContactAccount account = Add();
            account.Name = name;
            return account;
        }

        /// <summary>
        /// Returns the first account, in list order, whose name equals accountName ignoring case,
        /// or null when none does.
        /// </summary>
        public IContactAccount Find(string accountName)
        {
            foreach (IContactAccount a in this)
            {
                if (string.Compare(a.Name, accountName, true) == 0)
                    return a;
            }
            return null;
        }
    }
}
