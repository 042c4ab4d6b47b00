/*
 * Holds a ContactManager's contact accounts and persists them as a property list of
 * ContactAccountRecord entries through the owner device's FileManager. OnLoad and OnSave are the
 * hooks the ReadWriteSyncList base calls, and they convert between records and ContactAccount
 * objects field by field. Add creates blank accounts for callers to fill in, and Find matches
 * names without regard to case.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup {
    /// <summary>
    /// Accounts stored as "Accounts.list"; loading replaces the current contents.
    /// </summary>
    internal class ContactAccountList : ReadWriteSyncList<IContactAccount>, IContactAccountList {
        private const string AccountListName = "Accounts.list";
        private ContactManager owner;

        internal ContactAccountList(ContactManager owner) {
            this.owner = owner;
        }

        /// <summary>
        /// When LoadPList returns null, the current accounts are left as they are and the load
        /// still reports success.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState) {
            AccountContent content = owner.Device.FileManager.LoadPList<AccountContent>(AccountListName);
            if (content != null) {
                this.Clear();
                foreach (var r in content.Accounts) {
                    ContactAccount a = new ContactAccount(r.Name, r.Type, r.Kind, r.CanAdd);
                    this.Add(a);
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Builds a fresh record array from the current items in list order; the result is whatever
        /// SavePList returns.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState) {
            AccountContent content = new AccountContent();
            List<ContactAccountRecord> list = new List<ContactAccountRecord>();
            foreach (IContactAccount a in this) {
                // Only Name, Type, Kind and CanAdd go into the record.
                ContactAccountRecord r = new ContactAccountRecord();
                r.Name = a.Name;
                r.Type = a.Type;
                r.Kind = a.Kind;
                r.CanAdd = a.CanAdd;
                list.Add(r);
            }
            content.Accounts = list.ToArray();
            return owner.Device.FileManager.SavePList(AccountListName, content); 
        }

        /// <summary>
        /// Appends an account with every field at its default, so Name is null until set.
        /// </summary>
        public ContactAccount Add() {
            ContactAccount a = new ContactAccount();
            this.Add(a);
            return a;
        }

        IContactAccount IContactAccountList.Add() {
            return this.Add();
        }

        /// <summary>
        /// The account is already in the list when its name is assigned.
        /// </summary>
        public IContactAccount Add(string name) {
            ContactAccount a = this.Add();
            a.Name = name;
            return a;
        }

        #region IContactAccountList Members

        /// <summary>
        /// Linear scan that returns the first account, in list order, whose name equals accountName
        /// ignoring case; for example, "Work" finds "work". Returns null when none match.
        /// </summary>
        public IContactAccount Find(string accountName) {
            foreach (IContactAccount a in this) {
                if (String.Compare(a.Name, accountName, true) == 0) {
                    return a;
                }
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Plain mutable account, used both for loaded entries and for the new ones made by Add.
    /// </summary>
    internal class ContactAccount : IContactAccount, IMobileAssignable {
        protected string name;
        protected string type;
        protected int sync;
        protected AccountKind kind;
        protected bool canAdd;

        public ContactAccount() {
        }

        public ContactAccount(string name, string type, AccountKind kind, bool canAdd) {
            this.name = name;
            this.type = type;
            this.kind = kind;
            this.canAdd = canAdd;
        }

        #region IMobileAssignable Members

        /// <summary>
        /// Copies four fields from any IContactAccount and leaves Sync unchanged; other objects are
        /// ignored.
        /// </summary>
        public void Assign(object src) {
            IContactAccount s = src as IContactAccount;
            if (s != null) {
                name = s.Name;
                type = s.Type;
                kind = s.Kind;
                canAdd = s.CanAdd;
            }
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy of all five fields.
        /// </summary>
        public virtual object Clone() {
            return this.MemberwiseClone() as ContactAccount;
        }

        #endregion

        #region IContactAccount Member

        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        public string Type {
            get {
                return type;
            }
            set {
                type = value;
            }
        }

        public AccountKind Kind {
            get {
                return kind;
            }
            set {
                kind = value;
            }
        }

        public int Sync {
            get {
                return sync;
            }
            set {
                sync = value;
            }
        }

        public bool CanAdd {
            get {
                return canAdd;
            }
            set {
                canAdd = value;
            }
        }
        #endregion
    }
}
