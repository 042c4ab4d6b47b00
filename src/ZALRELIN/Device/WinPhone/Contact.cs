/*
 * Wraps a ContactRecord as an editable contact. Single-valued fields read and write the record
 * directly. Each multi-valued field (groups, emails, phone numbers, IM and SIP addresses, postal
 * addresses, organizations, websites, nicknames, notes and dates) is held in its own typed list of
 * nested property items. The loading constructor copies the record's arrays into those lists, and
 * the Record getter writes the lists back into the record on every read. Change events from every
 * list mark the contact modified, and AcceptChanges cascades from the contact to all eleven lists.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ZALRELIN.Device.WinPhone
{
    internal class Contact : DeviceObject<ContactRecord>, IContact
    {
        /// <summary>
        /// Manager that holds this contact. GroupProperty.Name reaches it through
        /// owner.owner.Groups to turn a stored group id into a group name.
        /// </summary>
        private ContactManager owner;
        /// <summary>
        /// Builds all eleven empty lists before hooking their events; HookSubChanged would
        /// dereference null fields if it ran earlier. Only the group list receives this contact,
        /// because group entries are the only ones that look back through it.
        /// </summary>
        public Contact(ContactManager owner)
        {
            this.owner = owner;
            this.groups = new GroupPropertyList(this);
            this.emails = new NormalPropertyList();
            this.numbers = new NormalPropertyList();
            this.ims = new IMPropertyList();
            this.sip = new NormalPropertyList();
            this.addresses = new AddressPropertyList();
            this.organizations = new OrganizationPropertyList();
            this.websites = new NormalPropertyList();
            this.nicknames = new StringPropertyList();
            this.notes = new StringPropertyList();
            this.dates = new DatePropertyList();
            this.HookSubChanged();
        }

        /// <summary>
        /// Loading path. The constructor chain has already created and hooked every list, then the
        /// base record is set. For each array present in the record, Add() creates an empty item
        /// and its Record is replaced by the loaded entry. A null array leaves that list empty.
        /// </summary>
        public Contact(ContactManager owner, ContactRecord record)
            : this(owner)
        {
            this.Record = record;
            if (record.Groups != null) foreach (var item in record.Groups) this.groups.Add().Record = item;
            // Emails and phone numbers whose Value is null are skipped. The next read of Record
            // overwrites these arrays with lists built from the sub-items, so skipped entries do
            // not appear there again.
            if (record.Emails != null) foreach (var item in record.Emails) if (item.Value != null) this.emails.Add().Record = item;
            if (record.PhoneNumbers != null) foreach (var item in record.PhoneNumbers) if (item.Value != null) this.numbers.Add().Record = item;
            if (record.IMAddresses != null) foreach (var item in record.IMAddresses) this.ims.Add().Record = item;
            if (record.Sips != null) foreach (var item in record.Sips) this.sip.Add().Record = item;
            // Addresses with any part set are kept, so an address with only a city or postal code
            // is loaded too; an address with every part null is dropped.
            if (record.Addresses != null) foreach (var item in record.Addresses) if (item.Street != null || item.City != null || item.Province != null || item.PostalCode != null || item.Country != null) this.addresses.Add().Record = item;
            if (record.Organizations != null) foreach (var item in record.Organizations) this.organizations.Add().Record = item;
            if (record.Websites != null) foreach (var item in record.Websites) this.websites.Add().Record = item;
            if (record.NickNames != null) foreach (var item in record.NickNames) this.nicknames.Add().Record = item;
            if (record.Notes != null) foreach (var item in record.Notes) this.notes.Add().Record = item;
            if (record.Dates != null) foreach (var item in record.Dates) this.dates.Add().Record = item;
        }

        /// <summary>
        /// Subscribes the same handler to every list, so a change to an entry of any kind reaches
        /// SubItemChanged with the list as sender.
        /// </summary>
        private void HookSubChanged()
        {
            this.groups.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            this.emails.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            this.numbers.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            this.ims.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            this.sip.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            this.addresses.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            this.organizations.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            this.websites.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            this.nicknames.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            this.notes.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            this.dates.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
        }

        /// <summary>
        /// Only Change, Remove and Restore actions affect the contact; any other action leaves its
        /// state as it is. The switch happens only from Unmodified, so a contact in any other
        /// state, such as one not yet saved, keeps that state.
        /// </summary>
        private void SubItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Change:
                case DataItemAction.Remove:
                case DataItemAction.Restore:
                    if (ItemState == DataItemState.Unmodified) SetModified();
                    break;
            }
        }

        /// <summary>
        /// Each read takes the base record and replaces its eleven sub-arrays with records gathered
        /// from the lists. Every scalar property below goes through this getter too, so even
        /// reading GivenName rebuilds all eleven arrays first.
        /// </summary>
        public override ContactRecord Record
        {
            get
            {
                ContactRecord item = base.Record;
                item.Groups = this.groups.GetRecords<ContactRecord.GroupPropertyRecord>();
                item.Emails = this.emails.GetRecords<ContactRecord.NormalPropertyRecord>();
                item.PhoneNumbers = this.numbers.GetRecords<ContactRecord.NormalPropertyRecord>();
                item.IMAddresses = this.ims.GetRecords<ContactRecord.IMAddressPropertyRecord>();
                item.Sips = this.sip.GetRecords<ContactRecord.NormalPropertyRecord>();
                item.Addresses = this.addresses.GetRecords<ContactRecord.AddressPropertyRecord>();
                item.Organizations = this.organizations.GetRecords<ContactRecord.OrganizationPropertyRecord>();
                item.Websites = this.websites.GetRecords<ContactRecord.NormalPropertyRecord>();
                item.NickNames = this.nicknames.GetRecords<ContactRecord.StringPropertyRecord>();
                item.Notes = this.notes.GetRecords<ContactRecord.StringPropertyRecord>();
                item.Dates = this.dates.GetRecords<ContactRecord.DatePropertyRecord>();

                return item;
            }
        }

        /// <summary>
        /// The contact's own state is accepted first, then each list in turn, so after the call
        /// neither the contact nor any of its entries reports pending changes through these
        /// objects.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            this.groups.AcceptChanges();
            this.emails.AcceptChanges();
            this.numbers.AcceptChanges();
            this.ims.AcceptChanges();
            this.sip.AcceptChanges();
            this.addresses.AcceptChanges();
            this.organizations.AcceptChanges();
            this.websites.AcceptChanges();
            this.nicknames.AcceptChanges();
            this.notes.AcceptChanges();
            this.dates.AcceptChanges();
        }

        #region IContact 成员

        /// <summary>
        /// Root of the entry types. Each entry wraps a PropertyRecord subtype T, and T's
        /// parameterless-constructor constraint lets the base item create a fresh record. Id is
        /// read from and written to that record.
        /// </summary>
        internal class Property<T> : DataItem<T>, IContactProperty where T : ContactRecord.PropertyRecord, new()
        {
            public int Id
            {
                get { return this.Record.Id; }
                set { this.Record.Id = value; }
            }

            /// <summary>
            /// Replaces this entry's record with a clone of the source's record cast to T, so later
            /// edits to the source record do not reach this entry through a shared instance.
            /// </summary>
            public virtual void Assign(Property<T> source)
            {
                this.Record = (T)source.Record.Clone();
            }

            public virtual object Clone()
            {
                // Creates an instance of the runtime type, not Property<T>, so a cloned
                // GroupProperty or DateProperty keeps its own type. That type needs a
                // parameterless constructor, which each nested entry class declares or gets by
                // default.
                Property<T> item = (Property<T>)Activator.CreateInstance(this.GetType());
                item.Assign(this);

                return item;
            }
        }

        internal class NamedProperty<T> : Property<T>, INamedProperty where T : ContactRecord.NamedPropertyRecord, new()
        {
            public string Name
            {
                get { return this.Record.Name; }
                set { this.Record.Name = value; }
            }
        }

        internal class NormalProperty<T> : NamedProperty<T>, IContactNormalProperty where T : ContactRecord.NormalPropertyRecord, new()
        {
            public string Value
            {
                get { return this.Record.Value; }
                set { this.Record.Value = value; }
            }

            public int Primary
            {
                get { return this.Record.Primary; }
                set { this.Record.Primary = value; }
            }
        }

        /// <summary>
        /// Non-generic closing of NormalProperty over the plain record; the email, phone number,
        /// website and SIP lists all hold this type.
        /// </summary>
        internal class NormalProperty : NormalProperty<ContactRecord.NormalPropertyRecord>
        {
        }

        internal class StringProperty : Property<ContactRecord.StringPropertyRecord>, IContactStringProperty
        {
            public StringProperty() { }

            /// <summary>
            /// Sets the text straight into the record created by the base item, with no name, which
            /// the string-only record kind does not carry.
            /// </summary>
            public StringProperty(string value)
            {
                this.Record.Value = value;
            }

            #region IContactStringProperty 成员

            public string Value
            {
                get { return this.Record.Value; }
                set { this.Record.Value = value; }
            }

            #endregion
        }

        internal class GroupProperty : Property<ContactRecord.GroupPropertyRecord>, IContactGroupProperty
        {
            /// <summary>
            /// Internal so GroupPropertyList can attach the owning contact to entries created
            /// through the parameterless constructor.
            /// </summary>
            internal Contact owner;
            public GroupProperty() { }
            public GroupProperty(Contact owner)
            {
                this.owner = owner;
            }

            #region IContactGroupProperty 成员

            public int GroupId
            {
                get { return this.Record.GroupId; }
                set { this.Record.GroupId = value; }
            }

            /// <summary>
            /// Read-only; the group's name is looked up on every read instead of being stored.
            /// owner must be set before this is read, which the list's Add overloads do. An id with
            /// no matching group yields an empty string, not null.
            /// </summary>
            public string Name
            {
                get
                {
                    var item = this.owner.owner.Groups.Find(this.GroupId);

                    if (item != null) return item.Name;
                    else return string.Empty;
                }
            }

            #endregion
        }

        /// <summary>
        /// IM entries add a service provider field to the name, value and primary fields of a
        /// normal entry.
        /// </summary>
        internal class IMAddressProperty : NormalProperty<ContactRecord.IMAddressPropertyRecord>, IContactIMProperty
        {
            #region IContactIMProperty 成员

            public string ServiceProvider
            {
                get { return this.Record.ServiceProvider; }
                set { this.Record.ServiceProvider = value; }
            }

            #endregion
        }

        internal class AddressProperty : NamedProperty<ContactRecord.AddressPropertyRecord>, IAddressProperty
        {
            public AddressProperty() { }
            public AddressProperty(string name)
            {
                this.Record.Name = name;
            }

            #region IAddressProperty 成员

            public string Country
            {
                get { return this.Record.Country; }
                set { this.Record.Country = value; }
            }

            public string Province
            {
                get { return this.Record.Province; }
                set { this.Record.Province = value; }
            }

            public string City
            {
                get { return this.Record.City; }
                set { this.Record.City = value; }
            }

            /// <summary>
            /// Not backed by the record: the getter always returns an empty string and the setter
            /// discards the value.
            /// </summary>
            public string SubLocality
            {
                get
                {
                    return string.Empty;
                }
                set
                {

                }
            }

            public string Street
            {
                get { return this.Record.Street; }
                set { this.Record.Street = value; }
            }

            public string Address
            {
                get { return this.Record.Address; }
                set { this.Record.Address = value; }
            }

            public string PostalCode
            {
                get { return this.Record.PostalCode; }
                set { this.Record.PostalCode = value; }
            }

            public string POBox
            {
                get { return this.Record.POBox; }
                set { this.Record.POBox = value; }
            }

            public string ExtendedData
            {
                get { return this.Record.ExtendedData; }
                set { this.Record.ExtendedData = value; }
            }

            /// <summary>
            /// Like SubLocality, this always reads as an empty string and ignores assignment.
            /// </summary>
            public string CountryCode
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                }
            }

            #endregion
        }

        internal class OrganizationProperty : NamedProperty<ContactRecord.OrganizationPropertyRecord>, IOrganizationProperty
        {
            public OrganizationProperty() { }
            /// <summary>
            /// Fills only name, company and title; department, job and the other fields keep
            /// whatever the new record starts with.
            /// </summary>
            public OrganizationProperty(string name, string company, string title)
            {
                this.Record.Name = name;
                this.Record.Company = company;
                this.Record.Title = title;
            }

            #region IOrganizationProperty 成员

            public string Company
            {
                get { return this.Record.Company; }
                set { this.Record.Company = value; }
            }

            public string Department
            {
                get { return this.Record.Department; }
                set { this.Record.Department = value; }
            }

            public string Job
            {
                get { return this.Record.Job; }
                set { this.Record.Job = value; }
            }

            public string Title
            {
                get { return this.Record.Title; }
                set { this.Record.Title = value; }
            }

            public string Symbol
            {
                get { return this.Record.Symbol; }
                set { this.Record.Symbol = value; }
            }

            public string CompanyPronunciation
            {
                get { return this.Record.CompanyPronunciation; }
                set { this.Record.CompanyPronunciation = value; }
            }

            public string OfficeLocation
            {
                get { return this.Record.OfficeLocation; }
                set { this.Record.OfficeLocation = value; }
            }

            #endregion
        }

        internal class DateProperty : NamedProperty<ContactRecord.DatePropertyRecord>, IContactDateProperty
        {
            public DateProperty() { }
            /// <summary>
            /// The supplied value is taken as local time and stored in UTC, the same form the Value
            /// setter writes, so both paths leave the record in one time base.
            /// </summary>
            public DateProperty(string name, DateTime value)
            {
                this.Record.Name = name;
                this.Record.Value = ZALRELIN.Device.Base.Utility.DateTimeUtility.LocalToUtc(value);
            }


            #region IContactDateProperty 成员

            /// <summary>
            /// Converted on every access: the record holds UTC, and callers see and assign local
            /// time.
            /// </summary>
            public DateTime Value
            {
                get { return ZALRELIN.Device.Base.Utility.DateTimeUtility.UtcToLocal(this.Record.Value); }
                set { this.Record.Value = ZALRELIN.Device.Base.Utility.DateTimeUtility.LocalToUtc(value); }
            }

            #endregion
        }

        /// <summary>
        /// T is the concrete entry class the list stores and creates; TI is the interface callers
        /// see. The constraints require T to implement TI and have a parameterless constructor so
        /// Add() can build it.
        /// </summary>
        internal class PropertyList<T, TI> : DataItemList<T, TI>, IContactPropertyList<TI>
            where T : class, IDataItem, TI, new()
            where TI : class, IContactProperty
        {
            protected Contact owner;
            public PropertyList() { }
            public PropertyList(Contact owner) : this() { this.owner = owner; }

            /// <summary>
            /// Copy constructor. Each source item is cloned through ICloneable, so an item that
            /// does not implement it throws InvalidCastException. The copies become this list's
            /// entries, and AcceptChanges then treats them as the list's starting state.
            /// </summary>
            public PropertyList(IEnumerable<TI> collection)
                : this()
            {
                foreach (var item in collection)
                {
                    TI target = (TI)((ICloneable)item).Clone();
                    base.Add(target);
                }
                base.AcceptChanges();
            }

            /// <summary>
            /// Calls the overridable Add(T), so GroupPropertyList's override still attaches the
            /// owner when entries are created this way, as the loading constructor does.
            /// </summary>
            public virtual T Add()
            {
                T item = new T();
                this.Add(item);

                return item;
            }

            /// <summary>
            /// Explicit interface members forward to the public ones so callers holding the
            /// interface get the same creation and lookup behaviour.
            /// </summary>
            TI IContactPropertyList<TI>.Add()
            {
                return this.Add();
            }

            TI IContactPropertyList<TI>.Find(int id)
            {
                return Find(id);
            }

            /// <summary>
            /// Linear scan that returns the first entry whose Id matches, or null when none does.
            /// Each entry must implement IIntIdKeyDataItem or the cast throws.
            /// </summary>
            public T Find(int id)
            {
                foreach (var item in this)
                {
                    T target = item;
                    if (((IIntIdKeyDataItem)target).Id == id) return target;
                }
                return default(T);
            }
        }

        internal class GroupPropertyList : PropertyList<GroupProperty, IContactGroupProperty>, IContactGroupPropertyList
        {
            public GroupPropertyList(Contact owner) : base(owner) { }

            /// <summary>
            /// Every path that adds an entry here, including the base Add(), passes through this
            /// override and binds the entry to the owning contact.
            /// </summary>
            public override void Add(GroupProperty item)
            {
                item.owner = this.owner;
                base.Add(item);
            }
            #region IContactGroupPropertyList 成员

            /// <summary>
            /// Adds a new membership with its owner already set. Repeated ids are not checked;
            /// Contains can be used to avoid duplicates.
            /// </summary>
            public IContactGroupProperty Add(int groupid)
            {
                GroupProperty item = new GroupProperty(this.owner);
                item.GroupId = groupid;
                base.Add(item);
                return item;
            }

            /// <summary>
            /// True as soon as any entry carries the given group id, false for an empty list.
            /// </summary>
            public bool Contains(int groupid)
            {
                foreach (GroupProperty item in this)
                {
                    if (item.GroupId == groupid) return true;
                }
                return false;
            }

            #endregion
        }

        internal class NamedPropertyList<T, TI> : PropertyList<T, TI>, INamedPropertyList<TI>
            where T : class, IDataItem, TI, new()
            where TI : class, INamedProperty
        {
            /// <summary>
            /// The label number is stored as its decimal text, so label 2 becomes the name "2", and
            /// FindByName("2") finds it later.
            /// </summary>
            public TI Add(int labelId)
            {
                return this.Add(labelId.ToString());
            }

            [System.Reflection.Obfuscation]
            public TI Add(string name)
            {
                TI item = base.Add();
                item.Name = name;

                return item;
            }

            /// <summary>
            /// Returns the first entry whose name equals the argument by case-sensitive, ordinal
            /// string comparison, or null. A null argument matches an entry whose name is null.
            /// </summary>
            public TI FindByName(string name)
            {
                foreach (var item in this)
                {
                    T target = item;
                    if (target.Name == name) return target;
                }
                return default(TI);
            }

            #region INamedPropertyList<TI> 成员

            TI INamedPropertyList<TI>.Add(string name)
            {
                return this.Add(name);
            }
            TI INamedPropertyList<TI>.Add(int labelId)
            {
                return this.Add(labelId);
            }

            #endregion
        }

        internal class NormalPropertyList<T, TI> : NamedPropertyList<T, TI>
            where T : class, IDataItem, TI, new()
            where TI : class, IContactNormalProperty
        {
            /// <summary>
            /// Creates the entry through the named Add, so it is already in the list when its value
            /// is set.
            /// </summary>
            public TI Add(string name, string value)
            {
                TI item = base.Add(name);
                item.Value = value;

                return item;
            }

            public TI Add(int labelId, string value)
            {
                return this.Add(labelId.ToString(), value);
            }
        }

        internal class NormalPropertyList : NormalPropertyList<NormalProperty, IContactNormalProperty>, IContactNormalPropertyList { }

        internal class IMPropertyList : NormalPropertyList<IMAddressProperty, IContactIMProperty>, IContactIMPropertyList
        {
            #region IContactIMPropertyList 成员

            /// <summary>
            /// Renumbers the first IM entry carrying oldid; if none carries it, nothing changes.
            /// The same holds for the other UpdateId methods below.
            /// </summary>
            public void UpdateId(int oldid, int newid)
            {
                IMAddressProperty item = this.Find(oldid);
                if (item != null) item.Id = newid;
            }

            #endregion
        }

        internal class AddressPropertyList : NamedPropertyList<AddressProperty, IAddressProperty>, IContactAddressPropertyList
        {
            #region IContactAddressPropertyList 成员

            public void UpdateId(int oldid, int newid)
            {
                AddressProperty item = this.Find(oldid);
                if (item != null) item.Id = newid;
            }

            #endregion
        }

        internal class StringPropertyList : PropertyList<StringProperty, IContactStringProperty>, IContactStringPropertyList
        {
            /// <summary>
            /// Bypasses the parameterless Add() and inserts an entry built with its text already
            /// set.
            /// </summary>
            public IContactStringProperty Add(string value)
            {
                StringProperty item = new StringProperty(value);
                base.Add(item);

                return item;
            }

            #region IContactStringPropertyList 成员

            public void UpdateId(int oldid, int newid)
            {
                StringProperty item = this.Find(oldid);
                if (item != null) item.Id = newid;
            }

            #endregion
        }

        internal class OrganizationPropertyList : NamedPropertyList<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList
        {
            #region IContactOrganizationPropertyList 成员

            /// <summary>
            /// Builds the entry with its three fields before inserting it, unlike the named Add,
            /// which inserts first and sets the name after.
            /// </summary>
            public IOrganizationProperty Add(string name, string company, string title)
            {
                OrganizationProperty item = new OrganizationProperty(name, company, title);
                base.Add(item);
                return item;
            }
            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                return this.Add(labelId.ToString(), company, title);
            }
            public void UpdateId(int oldid, int newid)
            {
                OrganizationProperty item = this.Find(oldid);
                if (item != null) item.Id = newid;
            }
            #endregion
        }

        internal class DatePropertyList : NamedPropertyList<DateProperty, IContactDateProperty>, IContactDatePropertyList
        {
            #region IContactDatePropertyList 成员

            /// <summary>
            /// Goes through DateProperty's constructor, so the given local time is stored as UTC. A
            /// label number is passed on as its decimal text.
            /// </summary>
            public IContactDateProperty Add(string name, DateTime value)
            {
                IContactDateProperty item = new DateProperty(name, value);
                base.Add(item);

                return item;
            }

            public IContactDateProperty Add(int labelId, System.DateTime value)
            {
                return this.Add(labelId.ToString(), value);
            }

            public void UpdateId(int oldid, int newid)
            {
                DateProperty item = this.Find(oldid);
                if (item != null) item.Id = newid;
            }

            #endregion
        }

        #endregion


        #region IContact 成员

        /// <summary>
        /// Like every scalar property here, this reads or writes a field on the object returned by
        /// Record, and each access runs the full getter above.
        /// </summary>
        public string GivenName
        {
            get { return this.Record.GivenName; }
            set { this.Record.GivenName = value; }
        }

        public string MiddleName
        {
            get { return this.Record.MiddleName; }
            set { this.Record.MiddleName = value; }
        }

        public string FamilyName
        {
            get { return this.Record.FamilyName; }
            set { this.Record.FamilyName = value; }
        }

        public string FormalName
        {
            get { return this.Record.FormalName; }
            set { this.Record.FormalName = value; }
        }

        public byte[] PictureData
        {
            get { return this.Record.PictureData; }
            set { this.Record.PictureData = value; }
        }

        public string Picture
        {
            get { return this.Record.Picture; }
            set { this.Record.Picture = value; }
        }

        public string RingTone
        {
            get { return this.Record.RingTone; }
            set { this.Record.RingTone = value; }
        }

        public DateTime CreateTime
        {
            // The record keeps creation and modification times in UTC, and these properties
            // convert to and from local time on each access.
            get { return ZALRELIN.Device.Base.Utility.DateTimeUtility.UtcToLocal(this.Record.CreateTime); }
            set { this.Record.CreateTime = ZALRELIN.Device.Base.Utility.DateTimeUtility.LocalToUtc(value); }
        }

        public DateTime ModifiedTime
        {
            get { return ZALRELIN.Device.Base.Utility.DateTimeUtility.UtcToLocal(this.Record.ModifiedTime); }
            set { this.Record.ModifiedTime = ZALRELIN.Device.Base.Utility.DateTimeUtility.LocalToUtc(value); }
        }

        public string Prefix
        {
            get { return this.Record.Prefix; }
            set { this.Record.Prefix = value; }
        }

        public string Suffix
        {
            get { return this.Record.Suffix; }
            set { this.Record.Suffix = value; }
        }

        public string GivenPronunciation
        {
            get { return this.Record.GivenPronunciation; }
            set { this.Record.GivenPronunciation = value; }
        }

        public string FamilyPronunciation
        {
            get { return this.Record.FamilyPronunciation; }
            set { this.Record.FamilyPronunciation = value; }
        }

        public string MiddlePronunciation
        {
            get { return this.Record.MiddlePronunciation; }
            set { this.Record.MiddlePronunciation = value; }
        }

        public bool Favorited
        {
            get { return this.Record.Favorited; }
            set { this.Record.Favorited = value; }
        }

        /// <summary>
        /// Each list field below is assigned once in the constructor and never replaced, so event
        /// handlers hooked there stay attached for the contact's lifetime.
        /// </summary>
        private GroupPropertyList groups;
        public IContactGroupPropertyList Groups
        {
            get { return this.groups; }
        }

        private NormalPropertyList numbers;
        public IContactNormalPropertyList PhoneNumbers
        {
            get { return this.numbers; }
        }

        private NormalPropertyList emails;
        public IContactNormalPropertyList Emails
        {
            get { return this.emails; }
        }

        private IMPropertyList ims;
        public IContactIMPropertyList IMAddresses
        {
            get { return this.ims; }
        }

        private AddressPropertyList addresses;
        public IContactAddressPropertyList Addresses
        {
            get { return this.addresses; }
        }

        private OrganizationPropertyList organizations;
        public IContactOrganizationPropertyList Organizations
        {
            get { return this.organizations; }
        }

        private NormalPropertyList websites;
        public IContactNormalPropertyList Websites
        {
            get { return this.websites; }
        }

        private StringPropertyList nicknames;
        public IContactStringPropertyList NickNames
        {
            get { return this.nicknames; }
        }

        private StringPropertyList notes;
        public IContactStringPropertyList Notes
        {
            get { return this.notes; }
        }

        private DatePropertyList dates;
        public IContactDatePropertyList Dates
        {
            get { return this.dates; }
        }

        private NormalPropertyList sip;
        public IContactNormalPropertyList Sips
        {
            get { return this.sip; }
        }

        #endregion

        #region IIntIdKeyDataItem 成员

        /// <summary>
        /// Shares storage with the record's Id, so renumbering the contact changes the record that
        /// Record returns.
        /// </summary>
        public int Id
        {
            get { return this.Record.Id; }
            set { this.Record.Id = value; }
        }

        #endregion

        #region IAccount 成员

        public string AccountName
        {
            get { return this.Record.AccountName; }
            set { this.Record.AccountName = value; }
        }

        public string AccountType
        {
            get { return this.Record.AccountType; }
            set { this.Record.AccountType = value; }
        }

        #endregion

        #region IContact 成员

        /// <summary>
        /// A stored full name that is neither null nor empty is returned as is. Otherwise the name
        /// is composed by ContactName from the given, middle and family parts. The setter stores
        /// the value unchanged, so assigning an empty string brings back the composed form.
        /// </summary>
        public string FullName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Record.FullName)) return this.Record.FullName;

                return new ContactName(this.Record.FullName,
                    this.Record.GivenName, this.Record.MiddleName, this.Record.FamilyName).Full;
            }
            set
            {
                this.Record.FullName = value;
            }
        }

        #endregion
    }
}
