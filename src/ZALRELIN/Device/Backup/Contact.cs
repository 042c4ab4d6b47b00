/*
 * Wraps a serialized ContactRecord as an editable contact. Scalar fields are read and written
 * straight through the record, while each multi-valued field (phones, emails, addresses, groups
 * and so on) lives in its own property list of item objects that each wrap one sub-record. Loading
 * a contact copies every non-null record list into the matching property list. Reading Record goes
 * the other way and rebuilds each list field of the record from the live lists. Every list's
 * ItemChanged event is routed to the contact, so an edit to any entry marks an unchanged contact
 * as modified, and AcceptChanges clears state on the contact first and then on every list.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// Contact state is split in two: scalar values sit in the base record, and multi-valued values
    /// sit in the thirteen list fields below. The two are joined only when the Record getter runs.
    /// </summary>
    class Contact : DeviceObject<ContactRecord>, IContact, IContact2
    {
        /// <summary>
        /// Manager this contact belongs to. GroupProperty.Name reaches through it
        /// (owner.owner.Groups) to turn a stored group id into a group name.
        /// </summary>
        ContactManager owner;
        // Property
        GroupPropertyList groups;
        /// <summary>
        /// Each list below feeds exactly one list field of ContactRecord in the Record getter.
        /// Adding a fourteenth list means touching the constructor loops, HookSubChanged, the
        /// Record getter and AcceptChanges together.
        /// </summary>
        NormalPropertyList numbers;
        NormalPropertyList emails;
        AddressPropertyList addresses;
        NormalPropertyList websites;
        IMPropertyList ims;
        OrganizationPropertyList organizations;
        DatePropertyList dates;
        StringPropertyList nicknames;
        StringPropertyList notes;
        NormalPropertyList sip;
        NormalPropertyList relatedNames;
        IMPropertyList socialProfiles;

        /// <summary>
        /// Builds an empty contact with every list present and subscribed, so no accessor or the
        /// Record getter ever meets a null list.
        /// </summary>
        public Contact(ContactManager owner)
        {
            this.owner = owner;

            // Only the group list is given the contact. Its entries need this back reference to
            // resolve group names, and the other lists have no use for it.
            groups = new GroupPropertyList(this);
            emails = new NormalPropertyList();
            numbers = new NormalPropertyList();
            ims = new IMPropertyList();
            sip = new NormalPropertyList();
            addresses = new AddressPropertyList();
            organizations = new OrganizationPropertyList();
            websites = new NormalPropertyList();
            nicknames = new StringPropertyList();
            notes = new StringPropertyList();
            dates = new DatePropertyList();
            socialProfiles = new IMPropertyList();
            relatedNames = new NormalPropertyList();

            // Hooking runs after all thirteen lists exist and before the loading constructor fills
            // them. Any ItemChanged raised while entries are loaded therefore already reaches
            // SubItemChanged.
            HookSubChanged();
        }
        /// <summary>
        /// Chains to the empty constructor first, then adopts the record and mirrors each of its
        /// sub-record arrays into the matching list, one list entry per sub-record.
        /// </summary>
        public Contact(ContactManager owner, ContactRecord record)
            : this(owner)
        {
            // The record is stored before the lists are filled. Its own list fields are
            // overwritten from the lists on the next Record read, so the lists, not these arrays,
            // become the source of truth.
            this.Record = record;
            // A null array in the record simply leaves that list empty. The same guard repeats for
            // every list below.
            if (record.Groups != null)
            {
                foreach (ContactRecord.GroupPropertyRecord item in record.Groups)
                {
                    // Add() creates the entry through the list's virtual Add, so
                    // GroupPropertyList's override sets the entry's owner before the sub-record is
                    // attached.
                    groups.Add().Record = item;
                }
            }
            if (record.Emails != null)
            {
                foreach (ContactRecord.NormalPropertyRecord item in record.Emails)
                {
                    emails.Add().Record = item;
                }
            }
            if (record.PhoneNumbers != null)
            {
                foreach (ContactRecord.NormalPropertyRecord item in record.PhoneNumbers)
                {
                    numbers.Add().Record = item;
                }
            }
            if (record.IMAddresses != null)
            {
                foreach (ContactRecord.IMAddressPropertyRecord item in record.IMAddresses)
                {
                    ims.Add().Record = item;
                }
            }
            if (record.Sips != null)
            {
                foreach (ContactRecord.NormalPropertyRecord item in record.Sips)
                {
                    sip.Add().Record = item;
                }
            }
            if (record.Addresses != null)
            {
                foreach (ContactRecord.AddressPropertyRecord item in record.Addresses)
                {
                    addresses.Add().Record = item;
                }
            }
            if (record.Organizations != null)
            {
                foreach (ContactRecord.OrganizationPropertyRecord item in record.Organizations)
                {
                    organizations.Add().Record= item;
                }
            }
            if (record.Websites != null)
            {
                foreach (ContactRecord.NormalPropertyRecord item in record.Websites)
                {
                    websites.Add().Record = item;
                }
            }
            if (record.NickNames != null)
            {
                foreach (ContactRecord.StringPropertyRecord item in record.NickNames)
                {
                    nicknames.Add().Record = item;
                }
            }
            if (record.Notes != null)
            {
                foreach (ContactRecord.StringPropertyRecord item in record.Notes)
                {
                    notes.Add().Record = item;
                }
            }
            if (record.Dates != null)
            {
                foreach (ContactRecord.DatePropertyRecord item in record.Dates)
                {
                    dates.Add().Record = item;
                }
            }
            if (record.RelatedNames != null)
            {
                foreach (ContactRecord.NormalPropertyRecord item in record.RelatedNames)
                {
                    relatedNames.Add().Record = item;
                }
            }
            if (record.SocialProfiles != null)
            {
                foreach (ContactRecord.IMAddressPropertyRecord item in record.SocialProfiles)
                {
                    socialProfiles.Add().Record = item;
                }
            }
        }

        /// <summary>
        /// The same handler is attached to all thirteen lists. The handler never looks at the
        /// sender, so every list counts alike toward the contact's modified state.
        /// </summary>
        private void HookSubChanged()
        {
            groups.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            emails.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            numbers.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            ims.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            sip.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            addresses.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            organizations.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            websites.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            nicknames.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            notes.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            dates.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            relatedNames.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
            socialProfiles.ItemChanged += new DataItemChangeEventHandler(SubItemChanged);
        }
        /// <summary>
        /// Reacts only to Add, Remove and Modify actions; any other action is ignored. The contact
        /// is switched to modified only when it is currently Unchanged, so any other state it is in
        /// is left as it is. For example, an edit to a phone number on an unchanged contact marks
        /// the contact modified, while a second edit does nothing more.
        /// </summary>
        private void SubItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Remove:
                case DataItemAction.Modify:
                    if (this.ItemState == DataItemState.Unchanged)
                    {
                        this.SetModified();
                    }
                    break;
            }
        }

        /// <summary>
        /// Each read returns the base record after overwriting its thirteen list fields with fresh
        /// arrays collected from the live lists. Callers thus always see list edits made since the
        /// last read.
        /// </summary>
        public override ContactRecord Record
        {
            get
            {
                // The base record object itself is modified and returned, not a copy, so the list
                // fields written here persist on it.
                ContactRecord rec = base.Record;

                rec.Groups = groups.GetRecords<ContactRecord.GroupPropertyRecord>();
                rec.Emails = emails.GetRecords<ContactRecord.NormalPropertyRecord>();
                rec.PhoneNumbers = numbers.GetRecords<ContactRecord.NormalPropertyRecord>();
                rec.IMAddresses = ims.GetRecords<ContactRecord.IMAddressPropertyRecord>();
                rec.Sips = sip.GetRecords<ContactRecord.NormalPropertyRecord>();
                rec.Addresses = addresses.GetRecords<ContactRecord.AddressPropertyRecord>();
                rec.Organizations = organizations.GetRecords<ContactRecord.OrganizationPropertyRecord>();
                rec.Websites = websites.GetRecords<ContactRecord.NormalPropertyRecord>();
                rec.NickNames = nicknames.GetRecords<ContactRecord.StringPropertyRecord>();
                rec.Notes = notes.GetRecords<ContactRecord.StringPropertyRecord>();
                rec.Dates = dates.GetRecords<ContactRecord.DatePropertyRecord>();
                rec.RelatedNames = relatedNames.GetRecords<ContactRecord.NormalPropertyRecord>();
                rec.SocialProfiles = socialProfiles.GetRecords<ContactRecord.IMAddressPropertyRecord>();
                return rec;
            }
        }

        /// <summary>
        /// The contact's own state is accepted before its lists, so afterwards neither the contact
        /// nor any entry reports pending changes.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            groups.AcceptChanges();
            emails.AcceptChanges();
            numbers.AcceptChanges();
            ims.AcceptChanges();
            sip.AcceptChanges();
            addresses.AcceptChanges();
            organizations.AcceptChanges();
            websites.AcceptChanges();
            nicknames.AcceptChanges();
            notes.AcceptChanges();
            dates.AcceptChanges();
            relatedNames.AcceptChanges();
            socialProfiles.AcceptChanges();
        }

        #region IContact 成员

        /// <summary>
        /// All scalar accessors below go through the Record getter, so each get or set also
        /// re-collects all thirteen lists into the record before touching the single field.
        /// </summary>
        public string GivenName
        {
            get
            {
                return this.Record.GivenName;
            }
            set
            {
                this.Record.GivenName = value;
            }
        }

        public string MiddleName
        {
            get
            {
                return this.Record.MiddleName;
            }
            set
            {
                this.Record.MiddleName = value;
            }
        }

        public string FamilyName
        {
            get
            {
                return this.Record.FamilyName;
            }
            set
            {
                this.Record.FamilyName = value;
            }
        }

        public string MaidenName
        {
            get
            {
                return this.Record.MaidenName;
            }
            set
            {
                this.Record.MaidenName = value;
            }
        }

        public string FormalName
        {
            get
            {
                return this.Record.FormalName;
            }
            set
            {
                this.Record.FormalName = value;
            }
        }

        public byte[] PictureData
        {
            get
            {
                return this.Record.PictureData;
            }
            set
            {
                this.Record.PictureData = value;
            }
        }

        public string Picture
        {
            get
            {
                return this.Record.Picture;
            }
            set
            {
                this.Record.Picture = value;
            }
        }

        public string RingTone
        {
            get
            {
                return this.Record.RingTone;
            }
            set
            {
                this.Record.RingTone = value;
            }
        }

        /// <summary>
        /// The record holds UTC. The getter converts to local time and the setter converts back, so
        /// callers work in local time only.
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return DateTimeUtility.UtcToLocal(this.Record.CreateTime);
            }
            set
            {
                this.Record.CreateTime = DateTimeUtility.LocalToUtc(value);
            }
        }

        /// <summary>
        /// Same UTC-in-record, local-at-accessor rule as CreateTime.
        /// </summary>
        public DateTime ModifiedTime
        {
            get
            {
                return DateTimeUtility.UtcToLocal(this.Record.ModifiedTime);
            }
            set
            {
                this.Record.ModifiedTime = DateTimeUtility.LocalToUtc(value);
            }
        }

        public string Prefix
        {
            get
            {
                return this.Record.Prefix;
            }
            set
            {
                this.Record.Prefix = value;
            }
        }

        public string Suffix
        {
            get
            {
                return this.Record.Suffix;
            }
            set
            {
                this.Record.Suffix = value;
            }
        }

        public string GivenPronunciation
        {
            get
            {
                return this.Record.GivenPronunciation;
            }
            set
            {
                this.Record.GivenPronunciation = value;
            }
        }

        public string FamilyPronunciation
        {
            get
            {
                return this.Record.FamilyPronunciation;
            }
            set
            {
                this.Record.FamilyPronunciation = value;
            }
        }

        public string MiddlePronunciation
        {
            get
            {
                return this.Record.MiddlePronunciation;
            }
            set
            {
                this.Record.MiddlePronunciation = value;
            }
        }

        public bool Favorited
        {
            get
            {
                return this.Record.Favorited;
            }
            set
            {
                this.Record.Favorited = value;
            }
        }

        public IContactGroupPropertyList Groups
        {
            get
            {
                return groups;
            }
        }

        public IContactNormalPropertyList PhoneNumbers
        {
            get
            {
                return numbers;
            }
        }

        public IContactNormalPropertyList Emails
        {
            get
            {
                return emails;
            }
        }

        public IContactIMPropertyList IMAddresses
        {
            get
            {
                return ims;
            }
        }

        public IContactAddressPropertyList Addresses
        {
            get
            {
                return addresses;
            }
        }

        public IContactOrganizationPropertyList Organizations
        {
            get
            {
                return organizations;
            }
        }

        public IContactNormalPropertyList Websites
        {
            get
            {
                return websites;
            }
        }

        public IContactStringPropertyList NickNames
        {
            get
            {
                return nicknames;
            }
        }

        public IContactStringPropertyList Notes
        {
            get
            {
                return notes;
            }
        }

        public IContactDatePropertyList Dates
        {
            get
            {
                return dates;
            }
        }

        public IContactNormalPropertyList Sips
        {
            get
            {
                return sip;
            }
        }

        public IContactIMPropertyList SocialProfiles
        {
            get
            {
                return socialProfiles;
            }
        }

        public IContactNormalPropertyList RelatedNames
        {
            get
            {
                return relatedNames;
            }
        }

        #endregion

        #region IIntIdKeyDataItem 成员

        /// <summary>
        /// Integer key of the contact, kept in the record's Id field.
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
            get
            {
                return this.Record.AccountName;
            }
            set
            {
                this.Record.AccountName = value;
            }
        }

        public string AccountType
        {
            get
            {
                return this.Record.AccountType;
            }
            set
            {
                this.Record.AccountType = value;
            }
        }

        #endregion

        #region IMobileItemSync 成员

        /// <summary>
        /// The getter does not simply return the stored value. It passes the stored full name
        /// together with the given, middle and family names, prefix and suffix to
        /// ContactName.GetFullName with given-name-first ordering. The setter only stores the raw
        /// value, so a read after a write may differ from what was written.
        /// </summary>
        public string FullName
        {
            get 
            { 
                return ContactName.GetFullName(this.Record.FullName, this.GivenName,
                    this.MiddleName, this.FamilyName, this.Prefix, this.Suffix,
                    true, NameOrder.GivenFirst); 
            }
            set { this.Record.FullName = value; }
        }

        #endregion

        #region item definations
        
        /// <summary>
        /// base property impl
        /// </summary>
        /// <typeparam name="T"></typeparam>
        internal class Property<T> : DataItem<T>, IContactProperty
            where T : ContactRecord.PropertyRecord, new()
        {
            /// <summary>
            /// Entry key, stored in the sub-record. PropertyList.Find and the UpdateId methods
            /// match on it.
            /// </summary>
            public int Id
            {
                get { return base.Record.Id; }
                set { base.Record.Id = value; }
            }

            /// <summary>
            /// Takes a deep copy of the source's record.
            /// </summary>
            /// <param name="source"></param>
            public virtual void Assign(Property<T> source)
            {
                // The cast is needed because Clone on the record returns a less specific type. The
                // result replaces this entry's record entirely rather than merging into it.
                this.Record = (T)source.Record.Clone();
            }
            /// <summary>
            /// Builds an entry of the same runtime type as this one and then deep-copies the record
            /// into it. Every entry class therefore needs a public parameterless constructor, which
            /// each class here provides.
            /// </summary>
            public virtual object Clone()
            {
                // Activator.CreateInstance on GetType keeps the subclass, so cloning an
                // IMAddressProperty yields an IMAddressProperty rather than a bare Property.
                Property<T> obj = (Property<T>)Activator.CreateInstance(this.GetType());
                obj.Assign(this);
                return obj;
            }
        }

        /// <summary>
        /// Adds a Name label on top of the keyed entry. NamedPropertyList searches by it and writes
        /// it when an entry is created from a label.
        /// </summary>
        internal class NamedProperty<T> : Property<T>, INamedProperty
            where T : ContactRecord.NamedPropertyRecord, new()
        {
            public string Name
            {
                get
                {
                    return Record.Name;
                }
                set
                {
                    Record.Name = value;
                }
            }
        }

        /// <summary>
        /// Name, value and primary flag stored in one sub-record. Phone numbers, emails, websites,
        /// SIP entries and related names all use this shape.
        /// </summary>
        internal class NormalProperty<T> : NamedProperty<T>, IContactNormalProperty
            where T : ContactRecord.NormalPropertyRecord, new()
        {
            public string Value
            {
                get
                {
                    return Record.Value;
                }
                set
                {
                    Record.Value = value;
                }
            }

            /// <summary>
            /// Stored as an int taken from the record as it is; the accessor places no limit on its
            /// range.
            /// </summary>
            public int Primary
            {
                get
                {
                    return Record.Primary;
                }
                set
                {
                    Record.Primary = value;
                }
            }
        }
        /// <summary>
        /// Closed over NormalPropertyRecord so the list types can create entries with new T().
        /// </summary>
        internal class NormalProperty : NormalProperty<ContactRecord.NormalPropertyRecord>
        {
        }

        /// <summary>
        /// Entry holding a single string with no label, used for nicknames and notes.
        /// </summary>
        internal class StringProperty : Property<ContactRecord.StringPropertyRecord>,
            IContactStringProperty
        {
            public StringProperty()
            {
            }
            /// <summary>
            /// Writes the value into the record that the base constructor already prepared, so the
            /// entry is ready before it is added to a list.
            /// </summary>
            public StringProperty(string value)
            {
                this.Record.Value = value;
            }
            public string Value
            {
                get
                {
                    return Record.Value;
                }
                set
                {
                    Record.Value = value;
                }
            }
        }

        /// <summary>
        /// Membership of the contact in one group, stored only as a group id. The group's name is
        /// looked up on demand, never stored.
        /// </summary>
        internal class GroupProperty : Property<ContactRecord.GroupPropertyRecord>,
            IContactGroupProperty
        {
            /// <summary>
            /// Internal so that GroupPropertyList can set it on entries made with the parameterless
            /// constructor.
            /// </summary>
            internal Contact owner;
            public GroupProperty()
            {
            }
            public GroupProperty(Contact owner)
            {
                this.owner = owner;
            }
            public int GroupId
            {
                get
                {
                    return base.Record.GroupId;
                }
                set
                {
                    base.Record.GroupId = value;
                }
            }
            /// <summary>
            /// Read-only. It resolves the stored group id through the owning contact's manager on
            /// every read, so the owner must be set first. If the manager has no group with that
            /// id, it returns an empty string rather than null.
            /// </summary>
            public string Name
            {
                get
                {
                    IContactGroup group = owner.owner.Groups.Find(this.GroupId);
                    if (group!=null)
                        return group.Name;
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// IM and social-profile entry: a normal name/value/primary entry plus the service
        /// provider.
        /// </summary>
        internal class IMAddressProperty : NormalProperty<ContactRecord.IMAddressPropertyRecord>,
            IContactIMProperty
        {
            public string ServiceProvider
            {
                get
                {
                    return this.Record.ServiceProvider;
                }
                set
                {
                    this.Record.ServiceProvider = value;
                }
            }
        }

        /// <summary>
        /// Postal address entry with a label and separate address parts.
        /// </summary>
        internal class AddressProperty : NamedProperty<ContactRecord.AddressPropertyRecord>,
            IAddressProperty
        {
            public AddressProperty()
            {
            }
            /// <summary>
            /// Sets only the label. Every address part keeps the record's default.
            /// </summary>
            public AddressProperty(string name)
            {
                this.Record.Name = name;
            }

            public string Country
            {
                get
                {
                    return Record.Country;
                }
                set
                {
                    Record.Country = value;
                }
            }

            public string Province
            {
                get
                {
                    return Record.Province;
                }
                set
                {
                    Record.Province = value;
                }
            }

            public string City
            {
                get
                {
                    return Record.City;
                }
                set
                {
                    Record.City = value;
                }
            }

            public string SubLocality
            {
                get
                {
                    return Record.SubLocality;
                }
                set
                {
                    Record.SubLocality = value;
                }
            }

            public string Street
            {
                get
                {
                    return Record.Street;
                }
                set
                {
                    Record.Street = value;
                }
            }

            public string Address
            {
                get
                {
                    return Record.Address;
                }
                set
                {
                    Record.Address = value;
                }
            }

            public string PostalCode
            {
                get
                {
                    return Record.PostalCode;
                }
                set
                {
                    Record.PostalCode = value;
                }
            }

            public string POBox
            {
                get
                {
                    return Record.POBox;
                }
                set
                {
                    Record.POBox = value;
                }
            }

            public string ExtendedData
            {
                get
                {
                    return Record.ExtendedData;
                }
                set
                {
                    Record.ExtendedData = value;
                }
            }

            public string CountryCode
            {
                get
                {
                    return Record.CountryCode;
                }
                set
                {
                    Record.CountryCode = value;
                }
            }
        }

        internal class OrganizationProperty : NamedProperty<ContactRecord.OrganizationPropertyRecord>,IOrganizationProperty
        {
            public OrganizationProperty()
            {
            }
            /// <summary>
            /// Fills name, company and title only. Department, job, symbol and the other fields
            /// keep the record's defaults.
            /// </summary>
            public OrganizationProperty(string name, string company, string title)
            {
                Record.Name = name;
                Record.Company = company;
                Record.Title = title;
            }

            public string Company
            {
                get
                {
                    return Record.Company;
                }
                set
                {
                    Record.Company = value;
                }
            }

            public string Department
            {
                get
                {
                    return Record.Department;
                }
                set
                {
                    Record.Department = value;
                }
            }

            public string Job
            {
                get
                {
                    return Record.Job;
                }
                set
                {
                    Record.Job = value;
                }
            }

            public string Title
            {
                get
                {
                    return Record.Title;
                }
                set
                {
                    Record.Title = value;
                }
            }

            public string Symbol
            {
                get
                {
                    return Record.Symbol;
                }
                set
                {
                    Record.Symbol = value;
                }
            }

            public string CompanyPronunciation
            {
                get
                {
                    return Record.CompanyPronunciation;
                }
                set
                {
                    Record.CompanyPronunciation = value;
                }
            }

            public string OfficeLocation
            {
                get
                {
                    return Record.OfficeLocation;
                }
                set
                {
                    Record.OfficeLocation = value;
                }
            }
        }

        /// <summary>
        /// Labelled date entry whose record stores the date in UTC.
        /// </summary>
        internal class DateProperty : NamedProperty<ContactRecord.DatePropertyRecord>,
            IContactDateProperty
        {
            public DateProperty()
            {
            }
            /// <summary>
            /// The passed value is treated as local time and converted to UTC before storing,
            /// matching the Value setter.
            /// </summary>
            public DateProperty(string name, DateTime value)
            {
                this.Record.Name = name;
                this.Record.Value = DateTimeUtility.LocalToUtc(value);
            }
            /// <summary>
            /// Converted on every access. For example, writing a local value and reading it back
            /// goes LocalToUtc then UtcToLocal.
            /// </summary>
            public DateTime Value
            {
                get
                {
                    return DateTimeUtility.UtcToLocal(Record.Value);
                }
                set
                {
                    Record.Value = DateTimeUtility.LocalToUtc(value);
                }
            }
        }
        #endregion

        #region Property List
        /// <summary>
        /// Base list of contact entries. T is the concrete entry class that the list creates, and
        /// TI is the interface that callers see. The owner field is only filled by the constructor
        /// that takes a contact, which in this file is used only by the group list.
        /// </summary>
        internal class PropertyList<T, TI> : DataItemList<T, TI>, IContactPropertyList<TI>
            where T : class, TI, new()
            where TI: class,IContactProperty
        {
            protected Contact owner;
            public PropertyList()
            {
            }
            public PropertyList(Contact owner) : this()
            {
                this.owner = owner;
            }

            /// <summary>
            /// Copy constructor. It adds a clone of each source entry rather than the entry itself,
            /// so later edits to either list do not reach the other. AcceptChanges at the end makes
            /// the copied entries start as unchanged rather than as pending additions.
            /// </summary>
            public PropertyList(IEnumerable<TI> collection)
                : this()
            {
                foreach (TI item in collection)
                {
                    TI value = (TI)item.Clone();
                    this.Add(value);
                }
                this.AcceptChanges();
            }

            #region IContactPropertyList(this should be called in sub-class's method impl) member
            /// <summary>
            /// Creates a fresh entry with the parameterless constructor and adds it through
            /// this.Add(item). That call is virtual where a subclass overrides Add(T), as
            /// GroupPropertyList does, so the subclass hook runs for each created entry.
            /// </summary>
            public virtual T Add()
            {
                T item = new T();
                this.Add(item);
                return item;
            }

            /// <summary>
            /// Explicit interface form. Since T derives from TI, the as-conversion only yields null
            /// if Add itself returned null.
            /// </summary>
            TI IContactPropertyList<TI>.Add()
            {
                return Add() as TI;
            }
            TI IContactPropertyList<TI>.Find(int id)
            {
                return Find(id);
            }
            #endregion
            /// <summary>
            /// Linear scan that returns the first entry whose Id equals the given id, or null when
            /// none does. With duplicate ids, later entries are never found.
            /// </summary>
            public T Find(int id)
            {
                foreach (TI o in this)
                {
                    T p = o as T;
                    if (p.Id == id)
                        return p;
                }
                return default(T);
            }
        }

        /// <summary>
        /// Group entries for this contact. Every entry in this list ends up holding the contact as
        /// its owner.
        /// </summary>
        internal class GroupPropertyList : PropertyList<GroupProperty,IContactGroupProperty>,
            IContactGroupPropertyList
        {
            public GroupPropertyList(Contact owner) : base(owner)
            {
            }

            /// <summary>
            /// Stamps the list's contact onto the entry before it is added. Entries created through
            /// Add() or by external callers can then resolve their group name.
            /// </summary>
            public override void Add(GroupProperty item)
            {
                item.owner = this.owner;
                base.Add(item);
            }

            /// <summary>
            /// Builds the entry with the owner already set and calls the base Add directly. A group
            /// id that is already present is added again, so callers who want one entry per group
            /// should check Contains first.
            /// </summary>
            public IContactGroupProperty Add(int groupid)
            {
                GroupProperty prop = new GroupProperty(this.owner);
                prop.GroupId = groupid;
                base.Add(prop);
                return prop;
            }

            /// <summary>
            /// Linear scan; true as soon as any entry carries the given group id.
            /// </summary>
            public bool Contains(int groupid)
            {
                foreach (GroupProperty item in this)
                {
                    if (item.GroupId == groupid)
                        return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Adds creation and lookup by the Name label to the keyed list.
        /// </summary>
        internal class NamedPropertyList<T, TI> : PropertyList<T, TI>, INamedPropertyList<TI>
            where T : class, TI, new()
            where TI :class,INamedProperty
        {
            /// <summary>
            /// Ordinal string comparison through ==, first match wins, and null when nothing
            /// matches. A null name matches entries whose label is null.
            /// </summary>
            public TI FindByName(string name)
            {
                foreach (TI o in this)
                {
                    T p = o as T;
                    if (p.Name == name)
                        return p;
                }
                return default(TI);
            }

            /// <summary>
            /// Creates the entry through the virtual Add() and then sets its label, so
            /// list-specific hooks still run for it.
            /// </summary>
            public TI Add(string name)
            {
                TI prop = base.Add();
                prop.Name = name;
                return prop;
            }
            /// <summary>
            /// A numeric label is stored as its decimal string. For example, label 2 becomes Name
            /// "2", and FindByName("2") then finds it.
            /// </summary>
            public TI Add(int labelId)
            {
                return Add(labelId.ToString());
            }

            #region INamedPropertyList 成员

            TI INamedPropertyList<TI>.Add(string name)
            {
                return Add(name);
            }

            /// <summary>
            /// Explicit interface forms that forward to the public overloads above.
            /// </summary>
            TI INamedPropertyList<TI>.Add(int labelId)
            {
                return Add(labelId);
            }

            #endregion
        }

        internal class NormalPropertyList<T, TI> : NamedPropertyList<T, TI>
            where T : class, TI, new()
            where TI :class,IContactNormalProperty
        {
            /// <summary>
            /// Creates a labelled entry through Add(name) and then sets its value. Primary keeps
            /// the record's default.
            /// </summary>
            public TI Add(string name, string value)
            {
                TI prop = Add(name);
                prop.Value = value;
                return prop ;
            }
            /// <summary>
            /// Label id converted to its decimal string, so Add(1, "x") equals Add("1", "x").
            /// </summary>
            public TI Add(int labelId, string value)
            {
                return Add(labelId.ToString(), value);
            }
        }

        /// <summary>
        /// Concrete list for plain name/value entries, backing phones, emails, websites, SIP
        /// entries and related names.
        /// </summary>
        internal class NormalPropertyList:NormalPropertyList<NormalProperty,IContactNormalProperty>,
            IContactNormalPropertyList
        {
        }
        /// <summary>
        /// List for IM addresses and social profiles. It also offers re-keying of entries.
        /// </summary>
        internal class IMPropertyList : NormalPropertyList<IMAddressProperty,IContactIMProperty>,
            IContactIMPropertyList
        {
            /// <summary>
            /// for use by owner
            /// </summary>
            /// <param name="oldid"></param>
            /// <param name="newid"></param>
            public void UpdateId(int oldid, int newid)
            {
                // Changes the key of the first entry carrying oldid; when no entry matches,
                // nothing happens. Other entries already holding newid are not checked.
                IMAddressProperty prop = Find(oldid);
                if (prop != null)
                    prop.Id = newid;
            }
        }
        internal class AddressPropertyList : NamedPropertyList<AddressProperty,IAddressProperty>,
            IContactAddressPropertyList
        {
            /// <summary>
            /// for use by owner
            /// </summary>
            /// <param name="oldid"></param>
            /// <param name="newid"></param>
            public void UpdateId(int oldid, int newid)
            {
                // Same re-keying rule as the IM list: first match only, and a silent no-op when
                // oldid is absent.
                AddressProperty prop = Find(oldid);
                if (prop != null)
                    prop.Id = newid;
            }
        }

        /// <summary>
        /// Unlabelled string list used for nicknames and notes.
        /// </summary>
        internal class StringPropertyList : PropertyList<StringProperty,IContactStringProperty>,
            IContactStringPropertyList
        {
            #region IContactStringPropertyList 成员

            /// <summary>
            /// Builds the entry with its value already set and adds it through the base Add,
            /// leaving its key at the record's default.
            /// </summary>
            public IContactStringProperty Add(string value)
            {
                StringProperty prop = new StringProperty(value);
                base.Add(prop);
                return prop;
            }

            /// <summary>
            /// for use by owner
            /// </summary>
            /// <param name="oldid"></param>
            /// <param name="newid"></param>
            public void UpdateId(int oldid, int newid)
            {
                // Re-keys the first string entry with oldid, and does nothing when there is none.
                StringProperty prop = Find(oldid);
                if (prop != null)
                    prop.Id = newid;
            }

            #endregion
        }
        internal class OrganizationPropertyList : NamedPropertyList<OrganizationProperty,IOrganizationProperty>,
            IContactOrganizationPropertyList
        {
            #region IContactOrganizationPropertyList 成员

            /// <summary>
            /// Creates the entry with name, company and title set and adds it through the base Add.
            /// Other organization fields stay at their defaults.
            /// </summary>
            public IOrganizationProperty Add(string name, string company, string title)
            {
                OrganizationProperty prop = new OrganizationProperty(name, company, title);
                base.Add(prop);
                return prop;
            }
            /// <summary>
            /// Label id converted to its decimal string. For example, label 0 gives Name "0".
            /// </summary>
            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                return Add(labelId.ToString(), company, title);
            }
            /// <summary>
            /// for use by owner
            /// </summary>
            /// <param name="oldid"></param>
            /// <param name="newid"></param>
            public void UpdateId(int oldid, int newid)
            {
                // Re-keys the first organization entry with oldid, and does nothing when there is
                // none.
                OrganizationProperty prop = Find(oldid);
                if (prop != null)
                    prop.Id = newid;
            }
            #endregion
        }
        internal class DatePropertyList : NamedPropertyList<DateProperty,IContactDateProperty>,
            IContactDatePropertyList
        {
            #region IContactDatePropertyList 成员

            /// <summary>
            /// The value is taken as local time and stored in UTC by the DateProperty constructor.
            /// </summary>
            public IContactDateProperty Add(string name, DateTime value)
            {
                IContactDateProperty prop = new DateProperty(name, value);
                base.Add(prop);
                return prop;
            }
            /// <summary>
            /// Label id converted to its decimal string before delegating, so Add(3, d) stores Name
            /// "3".
            /// </summary>
            public IContactDateProperty Add(int labelId, DateTime value)
            {
                return Add(labelId.ToString(), value);
            }

            /// <summary>
            /// for use by owner
            /// </summary>
            /// <param name="oldid"></param>
            /// <param name="newid"></param>
            public void UpdateId(int oldid, int newid)
            {
                // Re-keys the first date entry with oldid, and does nothing when there is none.
                DateProperty prop = Find(oldid);
                if (prop != null)
                    prop.Id = newid;
            }
            #endregion
        }
        #endregion
    }
}
