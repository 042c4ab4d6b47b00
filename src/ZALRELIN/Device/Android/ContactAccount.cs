/*
 * Wraps an account entry from a contact account response, copying its name, type and sync value
 * and classing it as Online or Local; Name and Type can be changed later, while Sync and Kind keep
 * the values the constructor gave them.
 */
#region Using Directives

using System;
using DORLAVIO.Localization;
using ZALRELIN.Device.Android.Protocols.Packets;

#endregion

namespace ZALRELIN.Device.Android
{
    class ContactAccount : IContactAccount
    {
        protected string name;
        protected string type;
        protected int sync;
        protected AccountKind kind;

        public ContactAccount(ContactAccountResponse.AccountNode node)
        {
            this.name = node.name;
            this.type = node.type;
            // A name with an @ sign anywhere in it makes the account Online; a null, empty or
            // other name, such as "Phone", makes it Local. Kind does not follow later Name
            // changes.
            if (!string.IsNullOrEmpty(node.name) && node.name.Contains("@"))
                this.kind = AccountKind.Online;
            else this.kind = AccountKind.Local;
            this.sync = node.sync;
        }

        public virtual object Clone()
        {
            // The copy is shallow, but every field is a string, an int or an enum, so the copy
            // shares nothing that can change.
            ContactAccount account = (ContactAccount)this.MemberwiseClone();
            return account;
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public int Sync
        {
            get { return this.sync; }
        }

        public AccountKind Kind
        {
            get { return this.kind; }
        }

        public bool CanAdd
        {
            get { return true; }
            set { }
        }
    }
}
