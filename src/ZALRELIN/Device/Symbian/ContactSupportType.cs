/*
 * Holds the contact-side catalogues for Symbian devices: the property label table, the group and
 * account lists, and the group and account items. ContactPropertyLabelList fills itself in its
 * constructor with a fixed set of labels for each property type and answers lookups by numeric id
 * plus type. ContactGroupList and ContactAccountList live only in memory: their Load methods
 * return null, both report SyncSupports as None, and the account list rejects Add. ContactGroup
 * keeps its fields in a GroupRecord, whose constructor assigns a random id.
 */
using System;
using System.Collections.Generic;
using MELVAVEL.ForSymbian.PBDataTypeDeclaration;
using DORLAVIO.Localization;
using System.Collections;

namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// Every property is read-only and returns the value passed to the constructor, so a label
    /// cannot change after it is created.
    /// </summary>
    internal class ContactPropertyLabel : IContactPropertyLabel
    {
        private int id;
        private string dispName;
        private PropertyLabelType labelType;
        private PropertyLabelKind kind;
        private string labelName;
        
        public ContactPropertyLabel(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            this.id = id;
            this.dispName = dispName;
            this.labelName = labelName;
            this.labelType = labelType;
            this.kind = kind;
        }

        /// <summary>
        /// Returns the display name of the label.
        /// </summary>
        public override string ToString()
        {
            return dispName;

        }

        #region IContactPropertyLabel member
        /// <summary>
        /// Return the label id
        /// </summary>
        public int Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Label Name.
        /// </summary>
        public string Name
        {
            get
            {
                // Returns the display name, not labelName; LabelName gives the fixed string the
                // table was built with.
                return dispName;
            }
        }

        /// <summary>
        /// Return the label's original name
        /// </summary>
        public string LabelName
        {
            get { return labelName; }
        }

        public PropertyLabelType LabelType
        {
            get { return labelType; }
        }

        public PropertyLabelKind Kind
        {
            get { return kind; }
        }
        #endregion
    }
    /// <summary>
    /// Ids repeat across property types. Home is 33 as a phone label, 258 as an address, 260 as
    /// email and 273 as SIP, so every lookup needs both the id and the type. Lookups scan in
    /// insertion order and the first match wins.
    /// </summary>
    internal class ContactPropertyLabelList : List<IContactPropertyLabel>, IContactPropertyLabelList
    {
        /// <summary>
        /// Builds the fixed table for each new list. Each entry pairs a fixed English labelName
        /// with a display name taken from ML.GetText, and the four-argument Add gives every entry
        /// Kind SmartPhone.
        /// </summary>
        public ContactPropertyLabelList()
        {
            // Phone Type
            this.Add(33,
                "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.PhoneType);
            this.Add(34,
                "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.PhoneType);
            this.Add(64,
                "Mobile", ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.PhoneType);
            this.Add(35,
                "Main", ML.GetText("INF_Main", "Main"), PropertyLabelType.PhoneType);
            this.Add(36,
                "Car", ML.GetText("INF_Car", "Car"), PropertyLabelType.PhoneType);
            this.Add(32,
                "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.PhoneType);
            this.Add(96,
                "Video", ML.GetText("INF_Video", "Video"), PropertyLabelType.PhoneType);
            this.Add(37,
                "Data", ML.GetText("INF_Data", "Data"), PropertyLabelType.PhoneType);
            this.Add(80,
                "Fax", ML.GetText("INF_Fax", "Fax"), PropertyLabelType.PhoneType);
            this.Add(112,
                "Voip", ML.GetText("INF_Voip", "Voip"), PropertyLabelType.PhoneType);
            this.Add(48,
                "Pager", ML.GetText("INF_Pager", "Pager"), PropertyLabelType.PhoneType);
        
            //      Combine label
            this.Add(65, 
                "Home Mobile", ML.GetText("INF_HomeMobile", "Home Mobile"), PropertyLabelType.PhoneType);
            this.Add(81, 
                "Home Fax", ML.GetText("INF_HomeFax", "Home Fax"), PropertyLabelType.PhoneType);
            this.Add(97, 
                "Home Video", ML.GetText("INF_HomeVideo", "Home Video"), PropertyLabelType.PhoneType);
            this.Add(113, 
                "Home Voip", ML.GetText("INF_HomeVoip", "Home Voip"), PropertyLabelType.PhoneType);
            this.Add(66, 
                "Work Mobile", ML.GetText("INF_WorkMobile", "Work Mobile"), PropertyLabelType.PhoneType);
            this.Add(82, 
                "Work Fax", ML.GetText("INF_WorkFax", "Work Fax"), PropertyLabelType.PhoneType);
            this.Add(98, 
                "Work Video", ML.GetText("INF_WorkVideo", "Work Video"), PropertyLabelType.PhoneType);
            this.Add(114, 
                "Work Voip", ML.GetText("INF_WorkVoip", "Work Voip"), PropertyLabelType.PhoneType);
        
            // Address Type
            this.Add(258,
                "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.AddressType);
            this.Add(257,
                "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.AddressType);
            this.Add(256,
                "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.AddressType);

            // Email Type
            this.Add(260,
                "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.EmailType);
            this.Add(261,
                "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.EmailType);
            this.Add(259,
                "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.EmailType);

            // Sip Type
            this.Add(273,
                "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.SipType);
            this.Add(274,
                "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.SipType);
            this.Add(272,
                "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.SipType);

            // Im Type
            this.Add(288,
                "PTT", ML.GetText("INF_PTT", "PTT"), PropertyLabelType.ImType);
            this.Add(289,
                "Sip", ML.GetText("INF_SIP", "Sip"), PropertyLabelType.ImType);
            this.Add(304,
                "SWIS", ML.GetText("INF_SWIS", "SWIS"), PropertyLabelType.ImType);

            // Url Type
            this.Add(1,
                "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.UrlType);

            // Date Type
            this.Add(9,
                "Birthday", ML.GetText("INF_Birthday", "Birthday"), PropertyLabelType.DateType);
            this.Add(19,
                "Anniversary", ML.GetText("INF_Anniversary", "Anniversary"), PropertyLabelType.DateType);
        }

        /// <summary>
        /// Appends without checking for an existing id and type pair. A duplicate is kept, and Find
        /// and GetLabelName return whichever entry was added first.
        /// </summary>
        public ContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            ContactPropertyLabel pPropertyLabel = new ContactPropertyLabel(id, labelName, dispName, labelType, kind);
            this.Add(pPropertyLabel);
            return pPropertyLabel;
        }

        #region IContactPropertyLabelList 成员

        /// <summary>
        /// Lets callers using the interface add labels, while the class overload returns the
        /// concrete ContactPropertyLabel.
        /// </summary>
        IContactPropertyLabel IContactPropertyLabelList.Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            return Add(id, labelName, dispName, labelType, kind);
        }
        #endregion
        public ContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType)
        {
            return Add(id, labelName, dispName, labelType, PropertyLabelKind.SmartPhone);
        }

        /// <summary>
        /// The type must match exactly, so a combined type value matches nothing here, unlike
        /// GetLabels.
        /// </summary>
        public IContactPropertyLabel Find(int id, PropertyLabelType type)
        {
            foreach (IContactPropertyLabel temp in this)
            {
                if (temp.Id == id && temp.LabelType == type)
                    return temp;
            }
            return null;
        }

        /// <summary>
        /// Accepts the id as text, such as "258" with AddressType for the Home address label. Text
        /// that is not an integer returns null instead of throwing.
        /// </summary>
        public IContactPropertyLabel Find(string idName, PropertyLabelType type)
        {
            int id;
            if (int.TryParse(idName, out id))
                return Find(id, type);
            else
                return null;
        }

        /// <summary>
        /// Matches by bitwise AND, so any label whose type shares a bit with the argument is
        /// returned, in table order. Passing several types together returns the labels of all of
        /// them, and a zero type returns an empty array. A new array is built on every call.
        /// </summary>
        public IContactPropertyLabel[] GetLabels(PropertyLabelType type)
        {
            List<IContactPropertyLabel> list = new List<IContactPropertyLabel>();
            foreach (IContactPropertyLabel item in this)
            {
                if ((item.LabelType & type) != 0)
                    list.Add(item);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Uses the same match rule as Find(int, type) but returns the display name, or
        /// string.Empty rather than null when nothing matches.
        /// </summary>
        public string GetLabelName(int id, PropertyLabelType type)
        {
            foreach (IContactPropertyLabel item in this)
            {
                if (item.Id == id && item.LabelType == type)
                    return item.Name;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// A group list kept only in memory. Load and both Save overloads return null, so callers get
    /// no task to wait on, and SupportSyncMethods and SyncSupports are both None.
    /// </summary>
    internal class ContactGroupList : DataItemList<ContactGroup, IContactGroup>, IContactGroupList
    {
        ContactManager owner;
        SymbianDevice device;
        SyncState syncState;

        internal ContactGroupList(ContactManager owner)
        {
            this.owner = owner;
            // Reads the device from the manager, so the manager's device field must already be
            // set. ContactManager's constructor assigns it before creating this list.
            device = owner.Device;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        /// <summary>
        /// The new group takes its id from GroupRecord's constructor, so the id is random and is
        /// not checked against ids already in the list.
        /// </summary>
        public IContactGroup Add()
        {
            ContactGroup group = new ContactGroup(owner);
            Add(group);
            return group;
        }

        public IContactGroup Add(string name)
        {
            ContactGroup group = new ContactGroup(owner, name);
            Add(group);
            return group;
        }

        IContactGroup IContactGroupList.Find(string name)
        {
            return Find(name);
        }

        /// <summary>
        /// Case-insensitive match on Name that returns the first group found. A null name matches a
        /// group whose Name is null, because string.Compare treats two nulls as equal.
        /// </summary>
        public ContactGroup Find(string name)
        {
            foreach (ContactGroup g in this)
            {
                if (string.Compare(g.Name, name, true) == 0)
                    return g;
            }
            return null;
        }

        IContactGroup IContactGroupList.Find(int id)
        {
            return Find(id);
        }

        public ContactGroup Find(int id)
        {
            foreach (ContactGroup g in this)
            {
                if (g.Id == id)
                    return g;
            }
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
        {
            return Save(allCompleted, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }

        #region IMobileListSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.None;
            }
        }

        #endregion

        #region IMobileSync 成员

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
            internal set
            {
                syncState = value;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.None;
            }
        }

        #endregion
	}

    /// <summary>
    /// An account list kept only in memory. Both Add overloads throw NotSupportedException, so
    /// entries can arrive only through the inherited List methods. Load returns null, and
    /// syncVersion stays at 0 within this class.
    /// </summary>
    internal class ContactAccountList : List<IContactAccount>, IContactAccountList
    {
        SymbianDevice device;
        SyncState syncState;
        int syncVersion;

        internal ContactAccountList(SymbianDevice device)
        {
            this.device = device;
            this.syncVersion = 0;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        public IContactAccount Add()
        {
            throw new NotSupportedException();
        }

        public IContactAccount Add(string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Case-insensitive name match where the first account wins; returns null when nothing
        /// matches.
        /// </summary>
        public IContactAccount Find(string accountName)
        {
            foreach (IContactAccount account in this)
            {
                if (string.Compare(account.Name, accountName, true) == 0)
                    return account;
            }
            return null;
        }

        #region IMobileReadSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Sync | MobileSyncMethods.Async;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
            internal set
            {
                syncState = value;
            }
        }

        public int SyncVersion
        {
            get
            {
                return syncVersion;
            }
        }

        #endregion

        #region IMobileItemSync 成员

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.None;
            }
        }

        #endregion
    }

    /// <summary>
    /// Id, Name, Note, AccountName and AccountType read and write the GroupRecord held by the base
    /// class, while MemberCount lives in a field outside the record.
    /// </summary>
    internal class ContactGroup : DataItem<ContactGroup.GroupRecord>, IContactGroup
    {
        ContactManager owner;
		int memberCount;

        internal ContactGroup(ContactManager owner)
        {
            this.owner = owner;
        }

        internal ContactGroup(ContactManager owner, string name)
        {
            this.owner = owner;
            this.Record.name = name;
        }

        #region ICloneable 成员
        /// <summary>
        /// Creates the copy through the name constructor, then copies Id over the random id its new
        /// record drew. Note and the record's systemid, sourceid, version and dirty fields are not
        /// copied.
        /// </summary>
        public object Clone()
        {
            ContactGroup theClone = new ContactGroup(owner, this.Name);
            
            theClone.Id = this.Id;
			theClone.MemberCount = this.memberCount;
            theClone.AccountName = this.AccountName;
            theClone.AccountType = this.AccountType;
            return theClone;
        }
        #endregion

        #region IMobileItemSync 成员

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IContactGroup 成员

        /// <summary>
        /// Returns a new empty array on every read; MemberCount is stored separately and is not
        /// derived from this collection.
        /// </summary>
        public ICollection<IContact> Members
        {
            get
            {
                return new Contact[]{};
            }
        }

        public int Id
        {
            get
            {
                return Record.id;
            }
            set
            {
                Record.id = value;
            }
        }

        public string Name
        {
            get
            {
                return Record.name;
            }
            set
            {
                Record.name = value;
            }
        }

        public string Note
        {
            get
            {
                return Record.note;
            }
            set
            {
                Record.note = value;
            }
        }

        public string AccountName
        {
            get
            {
                return Record.accountname;
            }
            set
            {
                Record.accountname = value;
            }
        }

        public string AccountType
        {
            get
            {
                return Record.accounttype;
            }
            set
            {
                Record.accounttype = value;
            }
        }

        public int MemberCount
        {
            get
            {
                return memberCount;
            }
            set
            {
                memberCount = value;
            }
        }

        #endregion

        /// <summary>
        /// Plain data record for a group. The constructor draws a non-negative random id from a
        /// Random seeded by a new Guid's hash, and that id stays unless Id is set afterwards.
        /// </summary>
        public class GroupRecord : DataRecord
        {
            public int id;
            public string systemid;
            public string name;
            public string note;
            public string accountname;
            public string accounttype;
            public string sourceid;
            public int version;
            public bool dirty;

            public GroupRecord()
            {
                Random random = new Random(Guid.NewGuid().GetHashCode());
                id = random.Next();
            }

            public void FromNode()
            {

            }
        }
    }

    /// <summary>
    /// Account item holding a name, type, kind and sync value. The sync value can be set only from
    /// a subclass, because the field is protected and the Sync property has no setter.
    /// </summary>
    internal class ContactAccount : IContactAccount
    {
        protected string name;
        protected string type;
        protected int sync;
        protected AccountKind kind;

        #region Constructor & Destructor
        public ContactAccount()
        {

        }
        #endregion

        #region ICloneable members
        public virtual object Clone()
        {
            // MemberwiseClone makes a shallow copy of the same runtime type, so a subclass is
            // cloned as its own type.
            ContactAccount newAccount = (ContactAccount)this.MemberwiseClone();
            return newAccount;
        }
        #endregion

        #region IContactAccount members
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
            get
            {
                return kind;
            }
            set
            {
                kind = value;
            }
        }

        public int Sync
        {
            get
            {
                return sync;
            }
        }

        /// <summary>
        /// Always reports true, and the setter discards any value assigned to it.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        #endregion
        
    }
}
