using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's contacts, read from its address book (AddressBook.sqlitedb, with the images
    /// database and the accounts database) through ContactDB. Added, changed and removed
    /// contacts and groups are written into the backed-up address book (IOSContactWriter) and
    /// restored to the device on Save.
    /// </summary>
    internal class IOSContactManager : IOSWritableContentManager, IContactManager
    {
        private const string HomeDomain = "HomeDomain";
        private readonly ContactList contacts;
        private readonly GroupList groups;
        private readonly AccountList accounts = new AccountList();
        private readonly LabelList labels = new LabelList();

        public IOSContactManager(IOSDevice device)
            : base(device)
        {
            this.contacts = new ContactList(this);
            this.groups = new GroupList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.Contacts; }
        }

        public IContactList Contacts
        {
            get { return this.contacts; }
        }

        public IContactGroupList Groups
        {
            get { return this.groups; }
        }

        public IContactAccountList Accounts
        {
            get { return this.accounts; }
        }

        public IContactPropertyLabelList Labels
        {
            get { return this.labels; }
        }

        public ContactCapacitabilities Capacitabibities
        {
            get
            {
                return ContactCapacitabilities.Groups | ContactCapacitabilities.Accounts | ContactCapacitabilities.Labels
                    | ContactCapacitabilities.PhoneType | ContactCapacitabilities.EmailType | ContactCapacitabilities.AddressType
                    | ContactCapacitabilities.UrlType | ContactCapacitabilities.NickName | ContactCapacitabilities.Note;
            }
        }

        private const string AddressBookPath = "Library/AddressBook/AddressBook.sqlitedb";
        private const string ImagesPath = "Library/AddressBook/AddressBookImages.sqlitedb";

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            string addressBook = this.GetDBFile(HomeDomain, AddressBookPath);
            if (addressBook == null)
            {
                task.ErrorText = "The device has no address book.";
                return false;
            }
            List<Contact> changed = new List<Contact>();
            foreach (Contact contact in this.contacts.GetChanges())
            {
                changed.Add(contact);
            }
            foreach (Contact contact in this.contacts)
            {
                if (contact.ItemState == DataItemState.NotChanged && contact.HasValueChanges)
                {
                    changed.Add(contact);
                }
            }
            Group[] groupChanges = this.groups.GetChanges();
            if (changed.Count == 0 && groupChanges.Length == 0)
            {
                return true;
            }
            string images = this.GetDBFile(HomeDomain, ImagesPath);
            bool imagesChanged;
            using (IOSContactWriter writer = new IOSContactWriter(addressBook, images))
            {
                writer.Begin();
                foreach (Group group in groupChanges)
                {
                    switch (group.ItemState)
                    {
                        case DataItemState.New:
                            writer.InsertGroup(group);
                            break;
                        case DataItemState.Modified:
                            writer.UpdateGroup(group);
                            break;
                        case DataItemState.Deleted:
                            writer.DeleteGroup(group);
                            break;
                    }
                }
                foreach (Contact contact in changed)
                {
                    if (task.IsCancelled)
                    {
                        return false;
                    }
                    switch (contact.ItemState)
                    {
                        case DataItemState.New:
                            writer.InsertContact(contact);
                            break;
                        case DataItemState.Deleted:
                            writer.DeleteContact(contact);
                            break;
                        default:
                            writer.UpdateContact(contact);
                            break;
                    }
                }
                writer.Commit();
                imagesChanged = writer.ImagesChanged;
            }
            files.Add(new KeyValuePair<string, string>(HomeDomain, AddressBookPath));
            if (imagesChanged)
            {
                files.Add(new KeyValuePair<string, string>(HomeDomain, ImagesPath));
            }
            return true;
        }

        protected override void OnClear()
        {
            this.contacts.Clear();
        }

        protected override void OnAccepted()
        {
            this.groups.AcceptChanges();
            this.contacts.AcceptChanges();
            this.statItem.Set(this.contacts.Count, 0);
        }

        internal string GroupName(int groupId)
        {
            IContactGroup group = this.groups.Find(groupId);
            return group != null ? group.Name : null;
        }

        protected override bool OnLoad(AsyncTask task)
        {
            string addressBook = this.GetDBFile(HomeDomain, "Library/AddressBook/AddressBook.sqlitedb");
            if (addressBook == null)
            {
                // A device without an address book has no contacts.
                this.contacts.Reload(new Contact[0]);
                this.groups.Reload(new Group[0]);
                this.accounts.Clear();
                this.labels.Clear();
                this.statItem.Set(0, 0);
                return true;
            }
            string images = this.GetDBFile(HomeDomain, "Library/AddressBook/AddressBookImages.sqlitedb");
            string accountDB = this.GetDBFile(HomeDomain, "Library/Accounts/Accounts3.sqlite") ?? this.GetDBFile(HomeDomain, "Library/Accounts/Accounts.sqlite");

            List<Group> groupItems = new List<Group>();
            List<Contact> contactItems = new List<Contact>();
            Dictionary<int, string> accountNames = new Dictionary<int, string>();
            this.accounts.Clear();
            this.labels.Clear();
            using (ContactDB db = new ContactDB(accountDB, addressBook, images, this.IOSVersion))
            {
                if (!db.Exists)
                {
                    return false;
                }
                foreach (DBContactAccount account in db.GetAccounts(SelectDataKind.All))
                {
                    // The phone's own (local) store has no name.
                    string name = !string.IsNullOrEmpty(account.AccountName) ? account.AccountName : account.Name ?? string.Empty;
                    accountNames[account.Id] = name;
                    this.accounts.Add(new Account(name, account.AccountIdentifier, account.Type == 0 ? AccountKind.Local : AccountKind.Online, true));
                }
                foreach (DBContactGroupItem item in db.GetGroups(SelectDataKind.All))
                {
                    Group group = new Group();
                    group.Record.id = item.Id;
                    group.Record.name = item.Name;
                    group.Record.memberCount = item.members != null ? item.members.Count : 0;
                    string accountName;
                    if (accountNames.TryGetValue(item.StoreID, out accountName))
                    {
                        group.Record.accountName = accountName;
                    }
                    groupItems.Add(group);
                }
                this.groups.Reload(groupItems);

                foreach (DBContactItem item in db.GetContacts(SelectDataKind.All))
                {
                    if (task.IsCancelled)
                    {
                        return false;
                    }
                    contactItems.Add(this.ReadContact(db, item, accountNames));
                }
            }
            this.contacts.Reload(contactItems);
            this.statItem.Set(contactItems.Count, 0);
            return true;
        }

        private Contact ReadContact(ContactDB db, DBContactItem item, Dictionary<int, string> accountNames)
        {
            Contact contact = new Contact(this);
            ContactRecord r = contact.Record;
            r.id = item.Id;
            r.givenName = item.First;
            r.familyName = item.Last;
            r.middleName = item.Middle;
            r.givenPronunciation = item.FirstPro;
            r.familyPronunciation = item.LastPro;
            r.middlePronunciation = item.MiddlePro;
            r.prefix = item.Prefix;
            r.suffix = item.Suffix;
            r.maidenName = item.Maiden;
            r.pictureData = item.PictureData;
            r.createTime = item.createTime > 0 ? DateTimeUtils.DateTimeFrom2001(item.createTime) : DateTime.MinValue;
            r.modifiedTime = item.modifyTime > 0 ? DateTimeUtils.DateTimeFrom2001(item.modifyTime) : r.createTime;
            string accountName;
            if (accountNames.TryGetValue(item.accountId, out accountName))
            {
                r.accountName = accountName;
            }
            r.fullName = JoinName(item.Prefix, item.First, item.Middle, item.Last, item.Suffix);

            if (!string.IsNullOrEmpty(item.Nickname))
            {
                contact.NickNames.Add(item.Nickname);
            }
            if (!string.IsNullOrEmpty(item.note))
            {
                contact.Notes.Add(item.note);
            }
            if (!string.IsNullOrEmpty(item.org) || !string.IsNullOrEmpty(item.JobTitle) || !string.IsNullOrEmpty(item.depart))
            {
                IOrganizationProperty org = contact.Organizations.Add("work", item.org, item.JobTitle);
                org.Department = item.depart;
            }
            if (item.Birthday != 0)
            {
                contact.Dates.Add("Birthday", DateTimeUtils.DateTimeFrom2001(item.Birthday));
                this.labels.Ensure("Birthday", "Birthday", PropertyLabelType.Date);
            }
            foreach (DBContactGroupPropertyItem group in db.GetGroupProperties(item))
            {
                contact.Groups.Add(group.Id);
            }
            this.AddNormal(contact.PhoneNumbers, db.GetNormalProperties(item, PropertyKind.PhoneNumber), PropertyLabelType.Phone);
            this.AddNormal(contact.Emails, db.GetNormalProperties(item, PropertyKind.EmailAddress), PropertyLabelType.Email);
            this.AddNormal(contact.Websites, db.GetNormalProperties(item, PropertyKind.Url), PropertyLabelType.Website);
            this.AddNormal(contact.RelatedNames, db.GetNormalProperties(item, PropertyKind.RelatedName), PropertyLabelType.Unknown);
            foreach (DBContactDatePropertyItem date in db.GetDateProperties(item, PropertyKind.Date))
            {
                IContactDateProperty p = contact.Dates.Add(this.LabelOf(date, PropertyLabelType.Date), DateTimeUtils.DateTimeFrom2001(date.Value));
                p.Id = date.UID;
            }
            this.AddIM(contact.IMAddresses, db.GetIMProperties(item, PropertyKind.IM));
            this.AddIM(contact.SocialProfiles, db.GetIMProperties(item, PropertyKind.Social));
            foreach (DBContactAddressPropertyItem address in db.GetAddressProperties(item, PropertyKind.StreetAddress))
            {
                IAddressProperty p = contact.Addresses.Add(this.LabelOf(address, PropertyLabelType.Address));
                p.Id = address.UID;
                p.Address = address.Address;
                p.City = address.City;
                p.Country = address.Country;
                p.CountryCode = address.CountryCode;
                p.ExtendedData = address.ExtendedData;
                p.POBox = address.POBox;
                p.PostalCode = address.PostalCode;
                p.Province = address.Province;
                p.Street = address.Street;
                p.SubLocality = address.SubLocality;
            }
            return contact;
        }

        private string LabelOf(DBContactBasePropertyItem item, PropertyLabelType type)
        {
            string name = item.Name;
            if (!string.IsNullOrEmpty(name))
            {
                this.labels.Ensure(item.label, name, type);
            }
            return name;
        }

        private void AddNormal(IContactNormalPropertyList list, IEnumerable<DBContactNormalPropertyItem> items, PropertyLabelType type)
        {
            foreach (DBContactNormalPropertyItem item in items)
            {
                IContactNormalProperty p = list.Add(this.LabelOf(item, type));
                p.Id = item.UID;
                p.Value = item.Value;
            }
        }

        private void AddIM(IContactIMPropertyList list, IEnumerable<DBContactIMPropertyItem> items)
        {
            foreach (DBContactIMPropertyItem item in items)
            {
                IContactIMProperty p = list.Add(this.LabelOf(item, PropertyLabelType.IM));
                p.Id = item.UID;
                p.Value = item.Value;
                p.ServiceProvider = item.ServiceProvider;
            }
        }

        internal static string JoinName(params string[] parts)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string part in parts)
            {
                if (!string.IsNullOrEmpty(part))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(' ');
                    }
                    sb.Append(part);
                }
            }
            return sb.ToString();
        }

        #region contacts

        internal class ContactRecord : DataRecord
        {
            public int id;
            public string accountName;
            public string accountType;
            public DateTime createTime;
            public DateTime modifiedTime;
            public string familyName;
            public string familyPronunciation;
            public bool favorited;
            public string formalName;
            public string fullName;
            public string givenName;
            public string givenPronunciation;
            public string middleName;
            public string middlePronunciation;
            public string picture;
            public byte[] pictureData;
            public string prefix;
            public string ringTone;
            public string suffix;
            public string maidenName;
        }

        internal class Contact : DataItem<ContactRecord>, IContact, IContact2
        {
            private readonly NormalList phoneNumbers = new NormalList();
            private readonly NormalList emails = new NormalList();
            private readonly NormalList websites = new NormalList();
            private readonly NormalList sips = new NormalList();
            private readonly NormalList relatedNames = new NormalList();
            private readonly IMList imAddresses = new IMList();
            private readonly IMList socialProfiles = new IMList();
            private readonly StringList nickNames = new StringList();
            private readonly StringList notes = new StringList();
            private readonly DateList dates = new DateList();
            private readonly AddressList addresses = new AddressList();
            private readonly OrganizationList organizations = new OrganizationList();
            private readonly GroupPropertyList groups;

            public Contact(IOSContactManager owner)
            {
                this.groups = new GroupPropertyList(owner);
            }

            public int Id
            {
                get { return this.Record.id; }
            }

            public string AccountName { get { return this.Record.accountName; } set { this.Record.accountName = value; } }
            public string AccountType { get { return this.Record.accountType; } set { this.Record.accountType = value; } }
            public DateTime CreateTime { get { return this.Record.createTime; } set { this.Record.createTime = value; } }
            public DateTime ModifiedTime { get { return this.Record.modifiedTime; } set { this.Record.modifiedTime = value; } }
            public string FamilyName { get { return this.Record.familyName; } set { this.Record.familyName = value; } }
            public string FamilyPronunciation { get { return this.Record.familyPronunciation; } set { this.Record.familyPronunciation = value; } }
            public bool Favorited { get { return this.Record.favorited; } set { this.Record.favorited = value; } }
            public string FormalName { get { return this.Record.formalName; } set { this.Record.formalName = value; } }
            public string FullName { get { return this.Record.fullName; } set { this.Record.fullName = value; } }
            public string GivenName { get { return this.Record.givenName; } set { this.Record.givenName = value; } }
            public string GivenPronunciation { get { return this.Record.givenPronunciation; } set { this.Record.givenPronunciation = value; } }
            public string MiddleName { get { return this.Record.middleName; } set { this.Record.middleName = value; } }
            public string MiddlePronunciation { get { return this.Record.middlePronunciation; } set { this.Record.middlePronunciation = value; } }
            public string Picture { get { return this.Record.picture; } set { this.Record.picture = value; } }
            public byte[] PictureData { get { return this.Record.pictureData; } set { this.Record.pictureData = value; } }
            public string Prefix { get { return this.Record.prefix; } set { this.Record.prefix = value; } }
            public string RingTone { get { return this.Record.ringTone; } set { this.Record.ringTone = value; } }
            public string Suffix { get { return this.Record.suffix; } set { this.Record.suffix = value; } }
            public string MaidenName { get { return this.Record.maidenName; } set { this.Record.maidenName = value; } }

            public IContactAddressPropertyList Addresses { get { return this.addresses; } }
            public IContactDatePropertyList Dates { get { return this.dates; } }
            public IContactNormalPropertyList Emails { get { return this.emails; } }
            public IContactGroupPropertyList Groups { get { return this.groups; } }
            public IContactIMPropertyList IMAddresses { get { return this.imAddresses; } }
            public IContactStringPropertyList NickNames { get { return this.nickNames; } }
            public IContactStringPropertyList Notes { get { return this.notes; } }
            public IContactOrganizationPropertyList Organizations { get { return this.organizations; } }
            public IContactNormalPropertyList PhoneNumbers { get { return this.phoneNumbers; } }
            public IContactNormalPropertyList Sips { get { return this.sips; } }
            public IContactNormalPropertyList Websites { get { return this.websites; } }
            public IContactNormalPropertyList RelatedNames { get { return this.relatedNames; } }
            public IContactIMPropertyList SocialProfiles { get { return this.socialProfiles; } }

            /// <summary>
            /// Saves the contact with its list's other changes.
            /// </summary>
            public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
            {
                return IOSContentManager.SaveItemOf(this, completed, userState);
            }

            public override string ToString()
            {
                return this.FullName;
            }

            private IValueList[] ValueLists
            {
                get
                {
                    return new IValueList[]
                    {
                        this.phoneNumbers, this.emails, this.websites, this.sips, this.relatedNames, this.imAddresses,
                        this.socialProfiles, this.nickNames, this.notes, this.dates, this.addresses, this.organizations, this.groups,
                    };
                }
            }

            /// <summary>
            /// Whether a value of the contact was added, changed or removed.
            /// </summary>
            public bool HasValueChanges
            {
                get
                {
                    foreach (IValueList list in this.ValueLists)
                    {
                        if (list.HasChanges)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// The contact's values are accepted with it.
            /// </summary>
            public override void AcceptChanges()
            {
                base.AcceptChanges();
                foreach (IValueList list in this.ValueLists)
                {
                    list.AcceptChanges();
                }
            }

            public override void RejectChanges()
            {
                base.RejectChanges();
                foreach (IValueList list in this.ValueLists)
                {
                    list.RejectChanges();
                }
            }
        }

        internal class ContactList : IOSItemList<Contact, IContact>, IContactList
        {
            private readonly IOSContactManager owner;

            public ContactList(IOSContactManager owner)
                : base(owner)
            {
                this.owner = owner;
            }

            public IContact Add()
            {
                Contact contact = new Contact(this.owner);
                this.Add(contact);
                return contact;
            }

            public IContact Add(string givenName, string middleName, string familyName)
            {
                Contact contact = new Contact(this.owner);
                contact.GivenName = givenName;
                contact.MiddleName = middleName;
                contact.FamilyName = familyName;
                contact.FullName = JoinName(givenName, middleName, familyName);
                this.Add(contact);
                return contact;
            }

            IContact IContactList.Find(int id)
            {
                return this.Find(id);
            }

            /// <summary>
            /// The first contact with that phone number, compared by its digits.
            /// </summary>
            public IContact FindByNumber(string number)
            {
                string wanted = Digits(number);
                if (wanted.Length == 0)
                {
                    return null;
                }
                foreach (Contact contact in this)
                {
                    foreach (IContactNormalProperty phone in contact.PhoneNumbers)
                    {
                        string digits = Digits(phone.Value);
                        if (digits.Length > 0 && (digits.EndsWith(wanted, StringComparison.Ordinal) || wanted.EndsWith(digits, StringComparison.Ordinal)))
                        {
                            return contact;
                        }
                    }
                }
                return null;
            }

            private static string Digits(string number)
            {
                StringBuilder sb = new StringBuilder();
                if (number != null)
                {
                    foreach (char c in number)
                    {
                        if (char.IsDigit(c))
                        {
                            sb.Append(c);
                        }
                    }
                }
                return sb.ToString();
            }
        }

        #endregion

        #region properties

        internal class PropertyRecord : DataRecord
        {
            public int id;
            public string name;
            public int primary;
            public string value;
            public string serviceProvider;
            public DateTime date;
            public int groupId;
            public string address;
            public string city;
            public string country;
            public string countryCode;
            public string extendedData;
            public string poBox;
            public string postalCode;
            public string province;
            public string street;
            public string subLocality;
            public string company;
            public string companyPronunciation;
            public string department;
            public string job;
            public string officeLocation;
            public string symbol;
            public string title;
        }

        internal abstract class Property : DataItem<PropertyRecord>, IContactProperty
        {
            public int Id { get { return this.Record.id; } set { this.Record.id = value; } }

            public string Name { get { return this.Record.name; } set { this.Record.name = value; } }

            public object Clone()
            {
                return this.MemberwiseCloneItem();
            }

            protected abstract Property NewInstance();

            private Property MemberwiseCloneItem()
            {
                Property copy = this.NewInstance();
                copy.Record = (PropertyRecord)this.Record.Clone();
                return copy;
            }
        }

        internal class NormalProperty : Property, IContactIMProperty
        {
            public int Primary { get { return this.Record.primary; } set { this.Record.primary = value; } }
            public string Value { get { return this.Record.value; } set { this.Record.value = value; } }
            public string ServiceProvider { get { return this.Record.serviceProvider; } set { this.Record.serviceProvider = value; } }

            protected override Property NewInstance()
            {
                return new NormalProperty();
            }
        }

        internal class StringProperty : Property, IContactStringProperty
        {
            public string Value { get { return this.Record.value; } set { this.Record.value = value; } }

            protected override Property NewInstance()
            {
                return new StringProperty();
            }
        }

        internal class DateProperty : Property, IContactDateProperty
        {
            public DateTime Value { get { return this.Record.date; } set { this.Record.date = value; } }

            protected override Property NewInstance()
            {
                return new DateProperty();
            }
        }

        internal class GroupProperty : Property, IContactGroupProperty
        {
            private readonly IOSContactManager owner;

            public GroupProperty(IOSContactManager owner)
            {
                this.owner = owner;
            }

            public int GroupId { get { return this.Record.groupId; } set { this.Record.groupId = value; } }

            /// <summary>
            /// The group's name as the manager lists it.
            /// </summary>
            public new string Name
            {
                get { return this.owner.GroupName(this.GroupId); }
            }

            protected override Property NewInstance()
            {
                return new GroupProperty(this.owner);
            }
        }

        internal class AddressProperty : Property, IAddressProperty
        {
            public string Address { get { return this.Record.address; } set { this.Record.address = value; } }
            public string City { get { return this.Record.city; } set { this.Record.city = value; } }
            public string Country { get { return this.Record.country; } set { this.Record.country = value; } }
            public string CountryCode { get { return this.Record.countryCode; } set { this.Record.countryCode = value; } }
            public string ExtendedData { get { return this.Record.extendedData; } set { this.Record.extendedData = value; } }
            public string POBox { get { return this.Record.poBox; } set { this.Record.poBox = value; } }
            public string PostalCode { get { return this.Record.postalCode; } set { this.Record.postalCode = value; } }
            public string Province { get { return this.Record.province; } set { this.Record.province = value; } }
            public string Street { get { return this.Record.street; } set { this.Record.street = value; } }
            public string SubLocality { get { return this.Record.subLocality; } set { this.Record.subLocality = value; } }

            protected override Property NewInstance()
            {
                return new AddressProperty();
            }
        }

        internal class OrganizationProperty : Property, IOrganizationProperty
        {
            public string Company { get { return this.Record.company; } set { this.Record.company = value; } }
            public string CompanyPronunciation { get { return this.Record.companyPronunciation; } set { this.Record.companyPronunciation = value; } }
            public string Department { get { return this.Record.department; } set { this.Record.department = value; } }
            public string Job { get { return this.Record.job; } set { this.Record.job = value; } }
            public string OfficeLocation { get { return this.Record.officeLocation; } set { this.Record.officeLocation = value; } }
            public string Symbol { get { return this.Record.symbol; } set { this.Record.symbol = value; } }
            public string Title { get { return this.Record.title; } set { this.Record.title = value; } }

            protected override Property NewInstance()
            {
                return new OrganizationProperty();
            }
        }

        /// <summary>
        /// A list of a contact's values, accepted and rejected with the contact.
        /// </summary>
        internal interface IValueList
        {
            bool HasChanges { get; }
            void AcceptChanges();
            void RejectChanges();
        }

        internal abstract class PropertyList<T, TI> : DataItemList<T, TI>, IContactPropertyList<TI>, IValueList
            where T : Property, TI
        {
            protected abstract T NewItem();

            public TI Add()
            {
                T item = this.NewItem();
                this.Add(item);
                return item;
            }

            TI IContactPropertyList<TI>.Find(int id)
            {
                return this.Find(id);
            }
        }

        internal abstract class NamedList<T, TI> : PropertyList<T, TI>, INamedPropertyList<TI>
            where T : Property, TI
        {
            public TI Add(string name)
            {
                T item = this.NewItem();
                item.Name = name;
                this.Add(item);
                return item;
            }

            public TI Add(int labelId)
            {
                return this.Add(labelId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        internal class NormalList : NamedList<NormalProperty, IContactNormalProperty>, IContactNormalPropertyList
        {
            protected override NormalProperty NewItem()
            {
                return new NormalProperty();
            }

            public IContactNormalProperty Add(string name, string value)
            {
                NormalProperty item = new NormalProperty();
                item.Name = name;
                item.Value = value;
                this.Add(item);
                return item;
            }
        }

        internal class IMList : NamedList<NormalProperty, IContactIMProperty>, IContactIMPropertyList
        {
            protected override NormalProperty NewItem()
            {
                return new NormalProperty();
            }

            public IContactIMProperty Add(string name, string value)
            {
                NormalProperty item = new NormalProperty();
                item.Name = name;
                item.Value = value;
                this.Add(item);
                return item;
            }
        }

        internal class StringList : PropertyList<StringProperty, IContactStringProperty>, IContactStringPropertyList
        {
            protected override StringProperty NewItem()
            {
                return new StringProperty();
            }

            public IContactStringProperty Add(string value)
            {
                StringProperty item = new StringProperty();
                item.Value = value;
                this.Add(item);
                return item;
            }
        }

        internal class DateList : NamedList<DateProperty, IContactDateProperty>, IContactDatePropertyList
        {
            protected override DateProperty NewItem()
            {
                return new DateProperty();
            }

            public IContactDateProperty Add(string name, DateTime value)
            {
                DateProperty item = new DateProperty();
                item.Name = name;
                item.Value = value;
                this.Add(item);
                return item;
            }
        }

        internal class AddressList : NamedList<AddressProperty, IAddressProperty>, IContactAddressPropertyList
        {
            protected override AddressProperty NewItem()
            {
                return new AddressProperty();
            }
        }

        internal class OrganizationList : NamedList<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList
        {
            protected override OrganizationProperty NewItem()
            {
                return new OrganizationProperty();
            }

            public IOrganizationProperty Add(string name, string company, string title)
            {
                OrganizationProperty item = new OrganizationProperty();
                item.Name = name;
                item.Company = company;
                item.Title = title;
                this.Add(item);
                return item;
            }

            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                return this.Add(labelId.ToString(System.Globalization.CultureInfo.InvariantCulture), company, title);
            }
        }

        internal class GroupPropertyList : PropertyList<GroupProperty, IContactGroupProperty>, IContactGroupPropertyList
        {
            private readonly IOSContactManager owner;

            public GroupPropertyList(IOSContactManager owner)
            {
                this.owner = owner;
            }

            protected override GroupProperty NewItem()
            {
                return new GroupProperty(this.owner);
            }

            public IContactGroupProperty Add(int groupid)
            {
                GroupProperty item = new GroupProperty(this.owner);
                item.GroupId = groupid;
                item.Id = groupid;
                this.Add(item);
                return item;
            }

            public bool Contains(int groupid)
            {
                foreach (GroupProperty item in this)
                {
                    if (item.GroupId == groupid)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #endregion

        #region groups, accounts, labels

        internal class GroupRecord : DataRecord
        {
            public int id;
            public string accountName;
            public string accountType;
            public int memberCount;
            public string name;
            public string note;
        }

        internal class Group : DataItem<GroupRecord>, IContactGroup
        {
            public int Id { get { return this.Record.id; } }
            public string AccountName { get { return this.Record.accountName; } set { this.Record.accountName = value; } }
            public string AccountType { get { return this.Record.accountType; } set { this.Record.accountType = value; } }
            public int MemberCount { get { return this.Record.memberCount; } set { this.Record.memberCount = value; } }
            public string Name { get { return this.Record.name; } set { this.Record.name = value; } }
            public string Note { get { return this.Record.note; } set { this.Record.note = value; } }
        }

        internal class GroupList : IOSItemList<Group, IContactGroup>, IContactGroupList
        {
            public GroupList(IOSContactManager owner)
                : base(owner)
            {
            }

            public IContactGroup Add()
            {
                Group group = new Group();
                this.Add(group);
                return group;
            }

            public IContactGroup Add(string name)
            {
                Group group = new Group();
                group.Name = name;
                this.Add(group);
                return group;
            }

            public IContactGroup Find(string name)
            {
                foreach (Group group in this)
                {
                    if (string.Equals(group.Name, name, StringComparison.Ordinal))
                    {
                        return group;
                    }
                }
                return null;
            }

            IContactGroup IContactGroupList.Find(int id)
            {
                return this.Find(id);
            }
        }

        internal class Account : IContactAccount
        {
            private readonly AccountKind kind;

            public Account(string name, string type, AccountKind kind, bool canAdd)
            {
                this.Name = name;
                this.Type = type;
                this.kind = kind;
                this.CanAdd = canAdd;
            }

            public bool CanAdd { get; set; }

            public AccountKind Kind
            {
                get { return this.kind; }
            }

            public string Name { get; set; }

            /// <summary>
            /// The device's accounts are synced by the device itself.
            /// </summary>
            public int Sync
            {
                get { return this.kind == AccountKind.Local ? 0 : 1; }
            }

            public string Type { get; set; }
        }

        internal class AccountList : List<IContactAccount>, IContactAccountList
        {
            public IContactAccount Add()
            {
                return this.Add(string.Empty);
            }

            public IContactAccount Add(string name)
            {
                Account account = new Account(name, null, AccountKind.Local, true);
                base.Add(account);
                return account;
            }

            public IContactAccount Find(string accountName)
            {
                foreach (IContactAccount account in this)
                {
                    if (string.Equals(account.Name, accountName, StringComparison.Ordinal))
                    {
                        return account;
                    }
                }
                return null;
            }
        }

        internal class Label : IContactPropertyLabel
        {
            public Label(int id, string labelName, string name, PropertyLabelType labelType, PropertyLabelKind kind)
            {
                this.Id = id;
                this.LabelName = labelName;
                this.Name = name;
                this.LabelType = labelType;
                this.Kind = kind;
            }

            public int Id { get; private set; }
            public PropertyLabelKind Kind { get; private set; }
            public string LabelName { get; private set; }
            public PropertyLabelType LabelType { get; private set; }
            public string Name { get; private set; }
        }

        /// <summary>
        /// The labels the contacts use: the device's own ("_$!&lt;Mobile&gt;!$_", System kind) and
        /// the user's.
        /// </summary>
        internal class LabelList : List<IContactPropertyLabel>, IContactPropertyLabelList
        {
            public IContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
            {
                Label label = new Label(id, labelName, dispName, labelType, kind);
                base.Add(label);
                return label;
            }

            internal void Ensure(string rawLabel, string name, PropertyLabelType type)
            {
                if (this.Find(name, type) != null)
                {
                    return;
                }
                bool system = rawLabel != null && rawLabel.StartsWith("_$!<", StringComparison.Ordinal);
                this.Add(this.Count + 1, rawLabel ?? name, name, type, system ? PropertyLabelKind.System : PropertyLabelKind.User);
            }

            public IContactPropertyLabel Find(int id, PropertyLabelType type)
            {
                foreach (IContactPropertyLabel label in this)
                {
                    if (label.Id == id && (type == PropertyLabelType.Any || label.LabelType == type))
                    {
                        return label;
                    }
                }
                return null;
            }

            public IContactPropertyLabel Find(string idName, PropertyLabelType type)
            {
                foreach (IContactPropertyLabel label in this)
                {
                    if ((string.Equals(label.Name, idName, StringComparison.OrdinalIgnoreCase) || string.Equals(label.LabelName, idName, StringComparison.Ordinal))
                        && (type == PropertyLabelType.Any || label.LabelType == type))
                    {
                        return label;
                    }
                }
                return null;
            }
        }

        #endregion
    }
}
