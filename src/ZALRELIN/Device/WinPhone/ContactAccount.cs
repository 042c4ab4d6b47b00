/*
 * Holds one contact account's name, type, kind, add permission and sync value as plain fields
 * behind read-write properties. Assign copies values in from any IContactAccount, and Clone gives
 * a shallow copy of all fields.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device.WinPhone.Serialization;
using System.Security.Cryptography;

namespace ZALRELIN.Device.WinPhone
{
    class ContactAccount : IContactAccount, IMobileAssignable
    {
        protected string name;
        protected string type;
        protected int sync;
        protected AccountKind kind;
        protected bool canAdd;

        public ContactAccount()
        {
        }

        public ContactAccount(string name, string type, AccountKind kind, bool canAdd)
        {
            this.name = name;
            this.type = type;
            this.kind = kind;
            this.canAdd = canAdd;
        }

        /// <summary>
        /// Copies Name, Type, Kind and CanAdd from src when it implements IContactAccount; Sync is
        /// left as it was, and a null or other src changes nothing.
        /// </summary>
        public void Assign(object src)
        {
            IContactAccount a = src as IContactAccount;
            if (a != null)
            {
                this.name = a.Name;
                this.type = a.Type;
                this.kind = a.Kind;
                this.canAdd = a.CanAdd;
            }
        }

        /// <summary>
        /// MemberwiseClone copies every field, Sync included, so the clone shares the same string
        /// instances, and a derived account is cloned as its own runtime type.
        /// </summary>
        public virtual object Clone()
        {
            ContactAccount a = (ContactAccount)this.MemberwiseClone();
            return a;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }


        public AccountKind Kind
        {
            get { return kind; }
            set { kind = value; }
        }

        public int Sync
        {
            get { return sync; }
            set { sync = value; }
        }

        public bool CanAdd
        {
            get { return canAdd; }
            set { canAdd = value; }
        }
    }
}
