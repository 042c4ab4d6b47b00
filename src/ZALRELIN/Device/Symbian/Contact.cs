/*
 * Converts Symbian contacts between the native CA_DATA_CONTACT layout and a managed Contact. The
 * native side holds four count-and-pointer arrays of CA_DATA_ITEM fields. On the managed side,
 * scalar fields live in a ContactRecord and repeating fields live in one property list per kind.
 * Reading walks each native array in the constructor, sends every item by its field type and
 * subtype into a name part, a list or a staging field, and then folds any staged company data into
 * one organization entry. Writing goes the other way: GetCADataContact builds fresh CoTaskMem
 * arrays from the current values, and named entries reuse their Name as the native subtype when it
 * parses as an integer. Every list reports its edits to SubItemChanged, which marks the contact
 * modified; a save runs as a SymbianTask that calls the owner's SDK and then accepts or rejects
 * changes on the contact and all of its lists together.
 */
namespace ZALRELIN.Device.Symbian
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using ZALRELIN.Device;
    using ZALRELIN.ThirdParty.Nokia;
    using DORLAVIO.Localization;

    /// <summary>
    /// A contact read from or written to the phone. It keeps its scalar fields in a ContactRecord
    /// through DataItem and holds one property list for each repeating kind of field; each list is
    /// hooked so that its edits mark the whole contact modified.
    /// </summary>
    internal class Contact : DataItem<Contact.ContactRecord>, IContact, IDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync, IPIMItem
    {
        /// <summary>
        /// Manager that supplies the SDK used by OnSaveContact and the group collection that
        /// GroupProperty.Name searches.
        /// </summary>
        private ContactManager owner;
        /// <summary>
        /// Every list is created and hooked in InitAllList and replaced by copies in Clone. The
        /// save path reads these fields directly, while callers reach the same objects through the
        /// interface-typed properties further down.
        /// </summary>
        private GroupPropertyList groups;
        private NormalPropertyList emails;
        private NormalPropertyList numbers;
        private IMPropertyList ims;
        private NormalPropertyList sip;
        private AddressPropertyList addresses;
        private OrganizationPropertyList organizations;
        private DatePropertyList dates;
        private NormalPropertyList websites;
        private StringPropertyList nicknames;
        private StringPropertyList notes;
        /// <summary>
        /// Staging values filled only while PI items are read. The constructor merges them into a
        /// single OrganizationProperty once all arrays are read, and no other member reads them, so
        /// later edits must go through Organizations.
        /// </summary>
        private string company;
        private string department;
        private string title;
        private string jobTitle;
        private string companyNamePronunciation;

        /// <summary>
        /// Field id of the picture item as read, reused as the field id of the picture item that
        /// GetPIFieldsCountAndBuffer writes; it stays 0 when no picture was read.
        /// </summary>
        private int pictureDataFieldId;

        /// <summary>
        /// Builds a contact from a native record: it copies the temporary id and the UID bytes,
        /// creates the lists, and feeds every element of the four item arrays to
        /// PIMItems2SymbianContact before merging organization data and accepting the loaded state.
        /// </summary>
        public unsafe Contact(ContactManager owner, CA_DATA_CONTACT dataContact, CA_ITEM_ID caId)
        {
            this.owner = owner;

            // ItemId shares Record.id with Id, so the native temporary id replaces the random id
            // that the new record started with.
            ItemId = caId.iTemporaryID;
            // The UID array is allocated even when its length is zero, so a contact built here
            // never has a null ItemUID; DoSaveContact's reload check tests for null.
            ItemUID = new byte[caId.iUidLen];
            if (caId.iUidLen > 0)
            {
                Marshal.Copy(caId.pbUid, ItemUID, 0, caId.iUidLen);
            }

            // The lists must exist and be hooked before the loops below add to them; otherwise the
            // Add calls would hit null fields.
            InitAllList();

            int i = 0;
            // ptrData++ advances by one CA_DATA_ITEM, so each native block must hold count
            // consecutive structs. An item's destination depends only on its own iFieldType and
            // not on the array it came from, so a misplaced item still lands in the right list.
            var ptrData = (CA_DATA_ITEM*)(void*)dataContact.pPIFields;
            for (i = 0; i < dataContact.bPICount; i++)
            {
                this.PIMItems2SymbianContact(*ptrData);
                ptrData++;
            }

            // Same walk over the number array; with bNumberCount 0 the loop body never runs and
            // the pointer is never dereferenced.
            ptrData = (CA_DATA_ITEM*)(void*)(dataContact.pNumberFields);
            for (i = 0; i < dataContact.bNumberCount; i++)
            {
                this.PIMItems2SymbianContact(*ptrData);
                ptrData++;
            }

            ptrData = (CA_DATA_ITEM*)(void*)(dataContact.pAddressFields);
            for (i = 0; i < dataContact.bAddressCount; i++)
            {
                this.PIMItems2SymbianContact(*ptrData);
                ptrData++;
            }

            ptrData = (CA_DATA_ITEM*)(void*)(dataContact.pGeneralFields);
            for (i = 0; i < dataContact.bGeneralCount; i++)
            {
                this.PIMItems2SymbianContact(*ptrData);
                ptrData++;
            }

            // Organization fields arrive as separate PI items in any order, so they are merged
            // only after every array has been read. When all five staged values are null or empty,
            // no organization is created and Organizations stays empty.
            if (!string.IsNullOrEmpty(this.company) || !string.IsNullOrEmpty(this.title) || !string.IsNullOrEmpty(this.companyNamePronunciation) || !string.IsNullOrEmpty(this.jobTitle) || !string.IsNullOrEmpty(this.department))
            {
                var organ = new OrganizationProperty(ML.GetText("INF_Work", "Work"), this.company, this.title); // "Work"
                organ.CompanyPronunciation = this.companyNamePronunciation;
                organ.Job = this.jobTitle;
                organ.Department = this.department;
                this.Organizations.Add(organ);
            }

            // These are the same AcceptChanges calls that OnSaveContact makes after a successful
            // save, applied here to the lists just filled from the phone.
            this.groups.AcceptChanges();
            this.emails.AcceptChanges();
            this.numbers.AcceptChanges();
            this.ims.AcceptChanges();
            this.sip.AcceptChanges();
            this.addresses.AcceptChanges();
            this.organizations.AcceptChanges();
            this.dates.AcceptChanges();
            this.websites.AcceptChanges();
            this.nicknames.AcceptChanges();
            this.notes.AcceptChanges();
        }

        /// <summary>
        /// Sends one native item to its converter by iFieldType. Items with any field type other
        /// than 1 through 4 are dropped without error, so they are not part of the record if the
        /// contact is later written back.
        /// </summary>
        private void PIMItems2SymbianContact(CA_DATA_ITEM pimData)
        {
            switch (pimData.iFieldType)
            { 
                case 1:
                    this.PIItem2SymbianContact(pimData);
                    break;
                case 2:
                    this.NumberItem2SymbianContact(pimData);
                    break;
                case 3:
                    this.AddressItem2SymbianContact(pimData);
                    break;
                case 4:
                    this.GeneralItem2SymbianContact(pimData);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps a type-1 item by subtype onto a name part, a staging field, the picture, a nickname
        /// or a date; subtypes without a case are ignored. Repeated single-valued subtypes
        /// overwrite each other, so the last one read wins, while nicknames and dates accumulate.
        /// </summary>
        private void PIItem2SymbianContact(CA_DATA_ITEM pimData)
        {
            int fieldSubType = pimData.iFieldSubType;
            CA_DATA_PICTURE pictureFromPIMData;
            StringProperty item; 
            switch (fieldSubType)
            {
                case 2:    // fist name
                    this.GivenName = PCSuitFormat.GetStringFromPIMData(pimData);
                    break;
                case 3:   // middle name
                    this.MiddleName = PCSuitFormat.GetStringFromPIMData(pimData);
                    break;
                case 4:   // last name
                    this.FamilyName = PCSuitFormat.GetStringFromPIMData(pimData);
                    break;
                case 5:   // prefix(title)
                    // Subtype 5 goes into the staging title and ends up as the organization's
                    // Title, which is also where GetPIFieldsCountAndBuffer reads subtype 5 from
                    // when saving.
                    this.title = PCSuitFormat.GetStringFromPIMData(pimData);
                    break;
                case 6:   //surfix
                    this.Suffix = PCSuitFormat.GetStringFromPIMData(pimData);
                    break;
                case 7:  // company
                    this.company = PCSuitFormat.GetStringFromPIMData(pimData);
                    break;
                case 8:  // jobtitle
                    this.jobTitle = PCSuitFormat.GetStringFromPIMData(pimData);
                    break;
                case 10:      // picture
                    // The picture struct's bytes are copied into a managed array, so PictureData
                    // does not depend on the native buffer after this returns.
                    pictureFromPIMData = PCSuitFormat.GetPictureFromPIMData(pimData);
                    // A zero iDataLen yields an empty array, which the save path treats the same
                    // as having no picture.
                    PictureData = new byte[pictureFromPIMData.iDataLen];
                    Marshal.Copy(pictureFromPIMData.pbData, PictureData, 0, pictureFromPIMData.iDataLen);
                    // Remembered so the picture is written back under the field id it was read
                    // with.
                    this.pictureDataFieldId = pimData.iFieldId;
                    break;
                // Each subtype-11 item becomes a separate nickname entry, but only the first
                // nickname is written back by GetPIFieldsCountAndBuffer.
                case 11:
                    item = new StringProperty(pimData);
                     this.NickNames.Add(item);
                     break;
                case 12:
                    this.FormalName = PCSuitFormat.GetStringFromPIMData(pimData);
                     break;
                case 15:
                     this.companyNamePronunciation = PCSuitFormat.GetStringFromPIMData(pimData);
                     break;
                case 13:
                     this.GivenPronunciation = PCSuitFormat.GetStringFromPIMData(pimData);
                     break;
                case 14:
                     this.FamilyPronunciation = PCSuitFormat.GetStringFromPIMData(pimData);
                     break;
                case 20:
                    this.department = PCSuitFormat.GetStringFromPIMData(pimData);
                    break;
                // Subtypes 9 and 19 are both stored as dates whose Name records the subtype as
                // text. On saving, DateProperty.ToPIMData parses that Name back and falls back to
                // 0x13, which is 19.
                case 9:
                case 19:
                    DateProperty date = new DateProperty(pimData);
                    this.Dates.Add(date);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Every type-2 item becomes a phone number whatever its subtype; the subtype survives as
        /// the property's Name, for example subtype 32 becomes "32".
        /// </summary>
        private void NumberItem2SymbianContact(CA_DATA_ITEM pimData)
        {
            NormalProperty item = new NormalProperty(pimData);
            this.PhoneNumbers.Add(item);
        }

        /// <summary>
        /// Splits type-3 items by subtype: 0x100 to 0x102 become postal addresses, 0x103 to 0x105
        /// emails (260 is 0x104), 0x110 to 0x112 websites, and 0x120, 0x121 and 0x130 SIP entries.
        /// Any other subtype has no case and is dropped.
        /// </summary>
        private void AddressItem2SymbianContact(CA_DATA_ITEM pimData)
        {
            AddressProperty item;
            int fieldSubType = pimData.iFieldSubType;
            switch (fieldSubType)
            {
                case 0x100:
                case 0x101:
                case 0x102:
                    // The subtype is kept as the property's Name, for example 0x101 becomes "257",
                    // which AddressProperty2DataItem parses back when saving.
                    item = new AddressProperty(pimData);
                    this.Addresses.Add(item);
                    break;

                case 0x103:
                case 260:
                case 0x105:
                    {
                        NormalProperty email = new NormalProperty(pimData);
                        this.Emails.Add(email);
                        break;
                    }

                case 0x110:
                case 0x111:
                case 0x112:
                    {
                        NormalProperty website = new NormalProperty(pimData);
                        this.Websites.Add(website);
                        break;
                    }

                case 0x120:
                case 0x121:
                case 0x130:
                    {
                        NormalProperty sipAddress = new NormalProperty(pimData);
                        this.Sips.Add(sipAddress);
                        break;
                    }
            }
        }

        /// <summary>
        /// Only subtype 0x200 is kept, as a note; every other type-4 item is dropped.
        /// </summary>
        private void GeneralItem2SymbianContact(CA_DATA_ITEM pimData)
        {
            int fieldSubType = pimData.iFieldSubType;
            if (fieldSubType == 0x200)
            {
                StringProperty item = new StringProperty(pimData);
                this.Notes.Add(item);
            }
        }

        /// <summary>
        /// Builds a new native record from the current values. Each call allocates new CoTaskMem
        /// blocks for arrays, strings and nested structs; this class does not release any of them.
        /// </summary>
        public CA_DATA_CONTACT GetCADataContact()
        {
            return this.SymbianContact2CADataContact(this);
        }

        /// <summary>
        /// Fills the four count-and-pointer pairs in the same order the constructor reads them. A
        /// group with no items gets count 0 and a zero pointer.
        /// </summary>
        private CA_DATA_CONTACT SymbianContact2CADataContact(Contact symbianContact)
        {
            CA_DATA_CONTACT contact = new CA_DATA_CONTACT();
            // The native side receives the marshaled size of the structure in iSize; each nested
            // struct built below sets its own iSize the same way.
            contact.iSize = Marshal.SizeOf(contact);
            this.GetPIFieldsCountAndBuffer(ref contact.bPICount, ref contact.pPIFields);
            this.GetNumberFieldsCountAndBuffer(ref contact.bNumberCount, ref contact.pNumberFields);
            this.GetAddressFieldsCountAndBuffer(ref contact.bAddressCount, ref contact.pAddressFields);
            this.GetGeneralFieldsCountAndBuffer(ref contact.bGeneralCount, ref contact.pGeneralFields);
            return contact;
        }

        /// <summary>
        /// Collects the type-1 items in order: name parts, the first existing organization's
        /// fields, the first nickname, every date, and the picture last. It then stores them in one
        /// native array and reports their count.
        /// </summary>
        private void GetPIFieldsCountAndBuffer(ref byte count, ref nint bufDataItem)
        {
            // With no existing organization this empty one is used instead. Its empty Company and
            // Title and its null Job, CompanyPronunciation and Department are all skipped by
            // String2DataItem, so no organization fields are written.
            var firstOrg = new OrganizationProperty("", "", "");
            // Only the first organization whose ItemExists is set is written; any later ones have
            // no native slot in the PI array.
            foreach (OrganizationProperty organization in this.Organizations)
            {
                if (organization.ItemExists)
                {
                    firstOrg = organization;
                    break;
                }
            }
            var items = new List<CA_DATA_ITEM>();
            // It is requisite that the Name for some properties should be "subTypes" used by Symbian.
            // Otherwise, the phone will crash when saving contact(s) because of the strange subType such as "fName".
            this.String2DataItem(items, 1, 2, this.GivenName);
            // Subtypes match the reading switch in PIItem2SymbianContact, so a round trip keeps
            // each value in its field. Null or empty values add no item at all.
            this.String2DataItem(items, 1, 3, this.MiddleName);
            this.String2DataItem(items, 1, 4, this.FamilyName);
            this.String2DataItem(items, 1, 5, firstOrg.Title);
            this.String2DataItem(items, 1, 6, this.Suffix);
            this.String2DataItem(items, 1, 7, firstOrg.Company);
            this.String2DataItem(items, 1, 8, firstOrg.Job);

            // Only the first nickname goes out, and only when it is non-empty; an empty first
            // nickname suppresses subtype 11 even if later ones have text.
            if (this.NickNames.Count > 0 && !string.IsNullOrEmpty(this.NickNames[0].Value))
            {
                this.String2DataItem(items, 1, 11, this.NickNames[0].Value);
            }

            this.String2DataItem(items, 1, 12, this.FormalName);
            this.String2DataItem(items, 1, 13, this.GivenPronunciation);
            this.String2DataItem(items, 1, 14, this.FamilyPronunciation);
            this.String2DataItem(items, 1, 15, firstOrg.CompanyPronunciation);
            this.String2DataItem(items, 1, 20, firstOrg.Department);

            // Each date the list enumerates is offered to ToPIMData, which rejects dates whose
            // ItemExists is false and dates equal to DateTime.MinValue.
            foreach (DateProperty prop in this.dates)
            {
                CA_DATA_ITEM dataItem;
                // ToPIMData allocates a CoTaskMem date struct only when it returns true, so a
                // skipped date leaves nothing allocated.
                if (prop.ToPIMData(out dataItem))
                {
                    items.Add(dataItem);
                }
            }

            // Add picture data in the last, because the phone often crashes when the picture data is put in the ahead of parameters list.
            byte[] buffer = this.PictureData;
            // A picture item is written only when PictureData holds at least one byte; null and
            // empty arrays both skip it.
            if (buffer != null && buffer.Length > 0)
            {
                CA_DATA_PICTURE structure;
                structure = default(CA_DATA_PICTURE);
                structure.iSize = Marshal.SizeOf(structure);
                // With a null file name the picture travels only as the inline byte block set
                // below.
                structure.pstrFileName = null;
                structure.iDataLen = buffer.Length;
                // Two CoTaskMem blocks are used: one for the raw bytes and one for the marshaled
                // CA_DATA_PICTURE that points at them; the data item carries a pointer to the
                // second.
                structure.pbData = Marshal.AllocCoTaskMem(buffer.Length);
                Marshal.Copy(buffer, 0, structure.pbData, buffer.Length);
                nint ptrPictureData = Marshal.AllocCoTaskMem(structure.iSize);
                // fDeleteOld is false because ptrPictureData was just allocated and holds no
                // earlier structure to free.
                Marshal.StructureToPtr(structure, ptrPictureData, false);
                CA_DATA_ITEM item;
                item = default(CA_DATA_ITEM);
                // The picture item has type 1, subtype 10 and the remembered field id, which is 0
                // for a contact that had no picture when loaded.
                InitDataItem(ref item, this.pictureDataFieldId, 1, 10, ptrPictureData);
                items.Add(item);
            }

            // The cast keeps only the low 8 bits of the count: for example, 300 items would report
            // 44 while the buffer still holds all 300.
            count = (byte)items.Count;
            this.GetCADataPtr(items.ToArray(), ref bufDataItem);
        }

        /// <summary>
        /// Every existing phone number is written as type 2; a Name that parses as an integer
        /// supplies the subtype, and otherwise 0x20 is used.
        /// </summary>
        private void GetNumberFieldsCountAndBuffer(ref byte count, ref nint bufDataItem)
        {
            List<CA_DATA_ITEM> items = new List<CA_DATA_ITEM>();
            foreach (NormalProperty prop in this.numbers)
            {
                if (prop.ItemExists)
                {
                    // prop.Id is the native field id for entries read from the phone, but for
                    // entries created here it is the random id from NormalRecord's constructor.
                    this.String2DataItem(items, 2, 0x20, prop);
                }
            }
            count = (byte)items.Count;
            this.GetCADataPtr(items.ToArray(), ref bufDataItem);
        }

        /// <summary>
        /// Rebuilds the type-3 array in a fixed order: postal addresses, then emails, websites and
        /// SIP entries, each filtered on ItemExists. The defaults 0x103, 0x110 and 0x120 are the
        /// first subtype of the range AddressItem2SymbianContact accepts for each kind.
        /// </summary>
        private void GetAddressFieldsCountAndBuffer(ref byte count, ref nint bufDataItem)
        {
            List<CA_DATA_ITEM> items = new List<CA_DATA_ITEM>();
            foreach (AddressProperty property in this.addresses)
            {
                if (property.ItemExists)
                {
                    // Addresses with an empty Name are skipped inside AddressProperty2DataItem
                    // even when they exist.
                    this.AddressProperty2DataItem(items, property);
                }
            }
            foreach (NormalProperty email in this.emails)
            {
                if (email.ItemExists)
                {
                    this.String2DataItem(items, 3, 0x103, email);
                }
            }
            foreach (NormalProperty website in this.websites)
            {
                if (website.ItemExists)
                {
                    this.String2DataItem(items, 3, 0x110, website);
                }
            }
            foreach (NormalProperty sipAddress in this.sip)
            {
                if (sipAddress.ItemExists)
                {
                    this.String2DataItem(items, 3, 0x120, sipAddress);
                }
            }
            count = (byte)items.Count;
            this.GetCADataPtr(items.ToArray(), ref bufDataItem);
        }

        /// <summary>
        /// Notes go out as type 4 with subtype 0x200. Because the string overload is used, each
        /// note is written with field id 0 rather than its own Id.
        /// </summary>
        private void GetGeneralFieldsCountAndBuffer(ref byte count, ref nint bufDataItem)
        {
            List<CA_DATA_ITEM> items = new List<CA_DATA_ITEM>();
            foreach (StringProperty property in this.notes)
            {
                if (property.ItemExists)
                {
                    this.String2DataItem(items, 4, 0x200, property.Value);
                }
            }
            count = (byte)items.Count;
            this.GetCADataPtr(items.ToArray(), ref bufDataItem);
        }

        /// <summary>
        /// Adds a native item with field id 0 that holds value as a UTF-16 string in CoTaskMem;
        /// null or empty values add nothing.
        /// </summary>
        private bool String2DataItem(List<CA_DATA_ITEM> items, int type, int subType, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                CA_DATA_ITEM item;
                item = default(CA_DATA_ITEM);
                // Values longer than 0x200 (512) characters are cut to their first 512: a
                // 600-character note is written as characters 0 through 511.
                if (value.Length > 0x200)
                {
                    value = value.Substring(0, 0x200);
                }
                InitDataItem(ref item, 0, type, subType, Marshal.StringToCoTaskMemUni(value));
                items.Add(item);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Works like the string overload but keeps the property's own field id and takes the
        /// subtype from its Name. It returns false when the value is null or empty, in which case
        /// nothing is added.
        /// </summary>
        private bool String2DataItem(List<CA_DATA_ITEM> items, int type, int defaultSubType, IContactNormalProperty prop)
        {
            string text = prop.Value;
            if (!string.IsNullOrEmpty(text))
            {
                CA_DATA_ITEM item;
                item = default(CA_DATA_ITEM);
                int subType = defaultSubType;
                // int.TryParse sets subType to 0 on failure, so the default must be restored here.
                // For example, Name "261" gives subtype 261, while a Name such as "Home" falls
                // back to defaultSubType.
                if (!int.TryParse(prop.Name, out subType))
                {
                    subType = defaultSubType;
                }
                // StringToCoTaskMemUni allocates a UTF-16 copy; no 512-character cut is applied on
                // this path.
                InitDataItem(ref item, prop.Id, type, subType, Marshal.StringToCoTaskMemUni(text));
                items.Add(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills the native header fields. iSize is the marshaled size of CA_DATA_ITEM, and data is
        /// stored as the item's pCustomData pointer without being copied.
        /// </summary>
        public static void InitDataItem(ref CA_DATA_ITEM dataItem, int fieldId, int type, int subType, nint data)
        {
            dataItem.iSize = Marshal.SizeOf(typeof(CA_DATA_ITEM));
            dataItem.iFieldId = fieldId;
            dataItem.iFieldType = type;
            dataItem.iFieldSubType = subType;
            dataItem.pCustomData = data;
        }

        /// <summary>
        /// Marshals a structure, here a date or a postal address, into a new CoTaskMem block and
        /// points the item at it; the subtype comes from propName as in String2DataItem. It returns
        /// true on every path.
        /// </summary>
        public static bool InitDataItem(ref CA_DATA_ITEM dataItem, int fieldId, int type, string propName, int defaultSubType, object data)
        {
            // Marshal.SizeOf on the boxed value gives the unmanaged size of its structure type, so
            // the block exactly fits what StructureToPtr writes.
            nint ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, ptr, false);
            int subType = defaultSubType;
            // This fallback is needed for the same reason as in String2DataItem: TryParse zeroes
            // the out value when parsing fails.
            if (!int.TryParse(propName, out subType))
            {
                subType = defaultSubType;
            }
            InitDataItem(ref dataItem, fieldId, type, subType, ptr);
            return true;
        }

        /// <summary>
        /// Packs the collected items into one contiguous CoTaskMem block. Three items of size S
        /// take 3*S bytes, with item i at offset i*S. An empty array yields a zero pointer instead
        /// of an allocation.
        /// </summary>
        private unsafe void GetCADataPtr(CA_DATA_ITEM[] caData, ref nint bufDataItem)
        {
            if (caData.Length == 0)
            {
                bufDataItem = IntPtr.Zero;
            }
            else
            {
                int bufferSize = caData.Length * Marshal.SizeOf(typeof(CA_DATA_ITEM));
                bufDataItem = Marshal.AllocCoTaskMem(bufferSize);

                var ptrData = (CA_DATA_ITEM*)(void*)(bufDataItem);
                for (int i = 0; i < caData.Length; i++)
                {
                    *(ptrData) = caData[i];
                    ptrData++;
                }
            }
        }

        /// <summary>
        /// Writes a postal address only when its Name is non-empty. StructureToPtr marshals the
        /// struct's string fields into unmanaged memory, and the subtype comes from Name with 0x100
        /// as fallback; Address, SubLocality and CountryCode have no slot in the native struct.
        /// </summary>
        private bool AddressProperty2DataItem(List<CA_DATA_ITEM> items, AddressProperty value)
        {
            if (!string.IsNullOrEmpty(value.Name))
            {
                int type = 3;
                CA_DATA_POSTAL_ADDRESS structure;
                structure = default(CA_DATA_POSTAL_ADDRESS);
                structure.iSize = Marshal.SizeOf(structure);
                structure.pstrPOBox = value.POBox;
                structure.pstrPostalCode = value.PostalCode;
                structure.pstrStreet = value.Street;
                structure.pstrCity = value.City;
                structure.pstrState = value.Province;
                structure.pstrCountry = value.Country;
                structure.pstrExtendedData = value.ExtendedData;
                CA_DATA_ITEM dataItem;
                dataItem = default(CA_DATA_ITEM);
                // InitDataItem returns true on every path, so every address that reaches this
                // point is added.
                if (InitDataItem(ref dataItem, value.Id, type, value.Name, 0x100, structure))
                {
                    items.Add(dataItem);
                }
                return true;
            }
            return false;
        }

        #region basic members
        /// <summary>
        /// Creates an empty contact with the current local time as CreateTime. Its record id stays
        /// random until OnItemNotify stores a reported id, and ItemUID stays null until a non-empty
        /// UID is reported.
        /// </summary>
        internal Contact(ContactManager owner)
        {
            this.owner = owner;
            this.CreateTime = DateTime.Now;
            this.InitAllList();
        }

        /// <summary>
        /// Creates fresh empty lists for every kind and subscribes the contact to each.
        /// GroupPropertyList receives this contact as owner so that its entries can resolve group
        /// names.
        /// </summary>
        private void InitAllList()
        {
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
        /// Handlers are attached to the list objects and not to the fields, so this must run again
        /// whenever the lists are replaced, as Clone does.
        /// </summary>
        private void HookSubChanged()
        {
            this.groups.ItemChanged += SubItemChanged;
            this.emails.ItemChanged += SubItemChanged;
            this.numbers.ItemChanged += SubItemChanged;
            this.ims.ItemChanged += SubItemChanged;
            this.sip.ItemChanged += SubItemChanged;
            this.addresses.ItemChanged += SubItemChanged;
            this.organizations.ItemChanged += SubItemChanged;
            this.websites.ItemChanged += SubItemChanged;
            this.nicknames.ItemChanged += SubItemChanged;
            this.notes.ItemChanged += SubItemChanged;
            this.dates.ItemChanged += SubItemChanged;
        }

        /// <summary>
        /// Marks the contact Modified on the first add, delete or edit in any list. A contact that
        /// is New or Removed keeps that state, so GetSaveTask still chooses add or remove; other
        /// actions are ignored.
        /// </summary>
        private void SubItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Added:
                case DataItemAction.Deleted:
                case DataItemAction.Edited:
                    if (this.ItemState == DataItemState.UnChanged)
                    {
                        this.SetModified();
                    }
                    break;
            }
        }

        /// <summary>
        /// Produces a separate contact: the record is cloned and each list is rebuilt from clones
        /// of its items, which start out accepted; the new lists are then hooked to the copy.
        /// </summary>
        public virtual object Clone()
        {
            // This constructor already builds and hooks a set of empty lists and sets CreateTime;
            // the assignments below replace both the lists and the record.
            Contact contact = new Contact(owner);
            contact.Record = (ContactRecord)this.Record.Clone();
            contact.groups = new GroupPropertyList(this, this.groups);
            contact.emails = new NormalPropertyList(this.emails);
            contact.addresses = new AddressPropertyList(this.addresses);
            contact.numbers = new NormalPropertyList(this.numbers);
            contact.ims = new IMPropertyList(this.ims);
            contact.organizations = new OrganizationPropertyList(this.organizations);
            contact.websites = new NormalPropertyList(this.websites);
            contact.nicknames = new StringPropertyList(this.nicknames);
            contact.notes = new StringPropertyList(this.notes);
            contact.dates = new DatePropertyList(this.dates);
            contact.sip = new NormalPropertyList(this.sip);
            // Needed because the lists assigned above are new objects that have no handler
            // attached yet.
            contact.HookSubChanged();

            return contact;
        }

        /// <summary>
        /// Maps the contact's state to a sync action: New adds, Removed deletes, Modified updates,
        /// and any other state gives SyncItemAction.None. The task runs OnSaveContact once started;
        /// it is not started here.
        /// </summary>
        public AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            SyncItemAction syncAction = SyncItemAction.None;
            switch (this.ItemState)
            {
                case DataItemState.New:
                    syncAction = SyncItemAction.Add;
                    break;

                case DataItemState.Removed:
                    syncAction = SyncItemAction.Remove;
                    break;

                case DataItemState.Modified:
                    syncAction = SyncItemAction.Update;
                    break;
            }
            var asyncTask = new SymbianTask(syncAction, this.OnSaveContact, null, completed, userState);
            return asyncTask;
        }

        /// <summary>
        /// Runs one save against the owner's SDK and then settles change tracking. On success every
        /// list and the contact accept their changes; otherwise all of them reject. With no SDK,
        /// ret stays false and everything is rejected.
        /// </summary>
        internal bool OnSaveContact(AsyncTask task, object userState)
        {
            bool ret = false;
            // The SDK is fetched from the owner at run time, so a null SDK skips both the save and
            // the commit.
            var sdk = this.owner.SDK;
            if (sdk != null)
            {
                ret = DoSaveContact(((SymbianTask)task).Action, sdk);
                // While sdk.InTrasaction is true no commit happens here; the commit is made only
                // outside a transaction.
                if (!sdk.InTrasaction)
                {
                    sdk.CommitTransaction();
                }
            }
            
            if (ret)
            {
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

                this.AcceptChanges();
            }
            else
            {
                this.groups.RejectChanges();
                this.emails.RejectChanges();
                this.numbers.RejectChanges();
                this.ims.RejectChanges();
                this.sip.RejectChanges();
                this.addresses.RejectChanges();
                this.organizations.RejectChanges();
                this.websites.RejectChanges();
                this.nicknames.RejectChanges();
                this.notes.RejectChanges();
                this.dates.RejectChanges();
                this.RejectChanges();
            }

            return ret;
        }

        /// <summary>
        /// Installs OnItemNotify as the SDK callback before any call so that ids reported for this
        /// item are copied into the contact. SyncItemAction.None matches no case and returns false,
        /// which OnSaveContact treats as a failed save.
        /// </summary>
        private bool DoSaveContact(SyncItemAction action, ContactSDK sdk)
        {
            bool ret = false;
            sdk.ItemNotify = OnItemNotify;

            switch (action)
            {
                case SyncItemAction.Add:
                    ret = sdk.AddContact(this);
                    // ItemUID stays null on a contact created empty unless OnItemNotify received a
                    // non-empty UID; a successful add without one asks the owner to reload.
                    if (ret && this.ItemUID == null)
                    {
                        this.owner.NeedReload();
                    }
                    break;

                case SyncItemAction.Remove:
                    ret = sdk.DeleteItem(this);
                    break;

                case SyncItemAction.Update:
                    ret = sdk.ModifyContact(this);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// For an added, updated or replaced item, copies the reported temporary id, folder id and,
        /// when present, the UID into the record. Id and ItemId change together because both use
        /// Record.id; Deleted and Moved leave the contact unchanged.
        /// </summary>
        private void OnItemNotify(CAItemNotifyReason reason, CA_ITEM_ID itemId)
        {
            switch (reason)
            {
                case CAItemNotifyReason.Added:
                case CAItemNotifyReason.Updated:
                case CAItemNotifyReason.Replaced:
                    this.ItemId = itemId.iTemporaryID;
                    this.FolderId = itemId.iFolderId;
                    // A zero length or a zero pointer keeps the previous ItemUID, including null
                    // on a contact created empty.
                    if (itemId.iUidLen > 0 && itemId.pbUid != IntPtr.Zero)
                    {
                        byte[] bytes = new byte[itemId.iUidLen];
                        Marshal.Copy(itemId.pbUid, bytes, 0, bytes.Length);
                        this.ItemUID = bytes;
                    }
                    break;

                case CAItemNotifyReason.Deleted:
                case CAItemNotifyReason.Moved:
                    break;
            }
        }

        /// <summary>
        /// Creates the save task from the current state and starts it at once; completed and
        /// userState are handed to the task.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            AsyncTask task = this.GetSaveTask(callback, userState);
            task.Start();
            return task;
        }
        #endregion

        #region Property
        public ContactManager Owner
        {
            get
            {
                return this.owner;
            }
        }
        /// <summary>
        /// Id and ItemId read and write the same Record.id.
        /// </summary>
        public int Id
        {
            get
            {
                return this.Record.id;
            }
            set
            {
                this.Record.id = value;
            }
        }

        public string AccountName
        {
            get
            {
                return this.Record.accountname;
            }
            set
            {
                this.Record.accountname = value;
            }
        }

        public int NameId
        {
            get
            {
                return this.Record.nameid;
            }
            set
            {
                this.Record.nameid = value;
            }
        }

        /// <summary>
        /// The name parts live in Record.name and map to native PI subtypes 2, 3 and 4 for given,
        /// middle and family name.
        /// </summary>
        public string GivenName
        {
            get
            {
                return this.Record.name.First;
            }
            set
            {
                this.Record.name.First = value;
            }
        }
        public string MiddleName
        {
            get
            {
                return this.Record.name.Middle;
            }
            set
            {
                this.Record.name.Middle = value;
            }
        }

        public string FamilyName
        {
            get
            {
                return this.Record.name.Last;
            }
            set
            {
                this.Record.name.Last = value;
            }
        }

        public string FullName
        {
            get
            {
                return this.Record.name.Full;
            }
            set
            {
                this.Record.name.Full = value;
            }
        }

        /// <summary>
        /// Round-trips through PI subtype 12.
        /// </summary>
        public string FormalName
        {
            get
            {
                return this.Record.formalName;
            }
            set
            {
                this.Record.formalName = value;
            }
        }

        public string Picture
        {
            get
            {
                return this.Record.picture;
            }
            set
            {
                this.Record.picture = value;
            }
        }

        /// <summary>
        /// Raw picture bytes copied in by the loading constructor; a null or empty array means no
        /// picture item is written.
        /// </summary>
        public byte[] PictureData
        {
            get
            {
                return this.Record.pictureData;
            }
            set
            {
                this.Record.pictureData = value;
            }
        }

        public string RingTone
        {
            get
            {
                return this.Record.ringTone;
            }
            set
            {
                this.Record.ringTone = value;
            }
        }

        /// <summary>
        /// Set to the local time by the empty-contact constructor.
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return this.Record.createTime;
            }
            set
            {
                this.Record.createTime = value;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return this.Record.modifyTime;
            }
            set
            {
                this.Record.modifyTime = value;
            }
        }

        public string Prefix 
        {
            get
            {
                return this.Record.prefix;
            }
            set
            {
                this.Record.prefix = value;
            }            
        }
        public string Suffix 
        {
            get
            {
                return this.Record.suffix;
            }
            set
            {
                this.Record.suffix = value;
            }
        }

        /// <summary>
        /// Given and family pronunciations map to PI subtypes 13 and 14; MiddlePronunciation has no
        /// subtype in the conversion code.
        /// </summary>
        public string GivenPronunciation 
        {
            get
            {
                return this.Record.givenPronunciation;
            }
            set
            {
                this.Record.givenPronunciation = value;
            }            
        }
        public string FamilyPronunciation 
        {
            get
            {
                return this.Record.familyPronunciation;
            }
            set
            {
                this.Record.familyPronunciation = value;
            }
        }
        public string MiddlePronunciation 
        {
            get
            {
                return this.Record.middlePronunciation;
            }
            set
            {
                this.Record.middlePronunciation = value;
            }
        }
        public bool Favorited 
        {
            get
            {
                return this.Record.favorited;
            }
            set
            {
                this.Record.favorited = value;
            }
        }
        public string AccountType
        {
            get
            {
                return Record.accountType;
            }
            set
            {
                Record.accountType = value;
            }
        }     

        /// <summary>
        /// The list accessors return the live lists, so changes made through them raise
        /// SubItemChanged on this contact.
        /// </summary>
        public IContactGroupPropertyList Groups
        {
            get
            {
                return this.groups;
            }
        }
        public IContactNormalPropertyList Emails
        {
            get
            {
                return this.emails;
            }
        }
        public IContactNormalPropertyList PhoneNumbers
        {
            get
            {
                return this.numbers;
            }
        }
        public IContactIMPropertyList IMAddresses
        {
            get
            {
                return this.ims;
            }
        }
        public IContactAddressPropertyList Addresses
        {
            get
            {
                return this.addresses;
            }
        }
        public IContactOrganizationPropertyList Organizations
        {
            get
            {
                return this.organizations;
            }
        }
        public IContactNormalPropertyList Websites
        {
            get
            {
                return this.websites;
            }
        }
        public IContactStringPropertyList NickNames
        {
            get
            {
                return this.nicknames;
            }
        }
        public IContactStringPropertyList Notes
        {
            get
            {
                return this.notes;
            }
        }
        public IContactDatePropertyList Dates
        {
            get
            {
                return this.dates;
            }
        }
        public IContactNormalPropertyList Sips
        {
            get
            {
                return this.sip;
            }
        }

        /// <summary>
        /// Shares Record.id with Id; the loading constructor and OnItemNotify set it from the
        /// native temporary id.
        /// </summary>
        public int ItemId
        {
            get
            {
                return this.Record.id;
            }
            set
            {
                this.Record.id = value;
            }
        }

        /// <summary>
        /// Within this class, set only from the folder id reported to OnItemNotify.
        /// </summary>
        public int FolderId
        {
            get
            {
                return this.Record.folderid;
            }
            set
            {
                this.Record.folderid = value;
            }
        }

        /// <summary>
        /// Null for a contact created empty until a UID is reported; a loaded contact always has an
        /// array, which may be empty.
        /// </summary>
        public byte[] ItemUID
        {
            get
            {
                return this.Record.itemUID;
            }
            set
            {
                this.Record.itemUID = value;
            }
        }

        #endregion

        #region internal class

        #region ContactRecord
        /// <summary>
        /// Holds the contact's scalar fields; every scalar property of Contact reads and writes one
        /// of these fields directly.
        /// </summary>
        internal class ContactRecord : DataRecord
        {
            // Contact info
            public int id;
            public int nameid;
            public string accountname;   // account name
            public ContactName name;
            public string formalName;
            public string picture;              // The filename for the picture contact (don't really set it)
            public byte[] pictureData;          // picture data

            // The filename of the contact RingTone (don't set it).
            public string ringTone;
            public DateTime createTime;
            public DateTime modifyTime;

            public string prefix;               // title
            public string suffix;               // suffix
            public string givenPronunciation;   // first name pronunciation
            public string familyPronunciation;  // last name pronunciastion
            public string middlePronunciation;  // middle name pronunciation
            public bool favorited;  // favorited

            public string accountType;

            // Other properties
            public int folderid;    // folder id.
            public byte[] itemUID;       // item uid

            /// <summary>
            /// Starts each record with a random non-negative id from Random.Next, below
            /// int.MaxValue, using a generator seeded from a new Guid's hash so that each record
            /// gets its own seed.
            /// </summary>
            public ContactRecord()
            {
                Random ran = new Random(Guid.NewGuid().GetHashCode());
                this.id = ran.Next();
            }

            /// <summary>
            /// Delegates to DataRecord.Clone and casts the result back to ContactRecord.
            /// </summary>
            public override object Clone()
            {
                ContactRecord record = (ContactRecord)base.Clone();
                return record;
            }
        }
        #endregion

        #region property list
        /// <summary>
        /// Lets an item's id be replaced in any list type; every implementation below changes the
        /// first item carrying oldid and does nothing when none matches.
        /// </summary>
        internal interface IContactPropertyCollection
        {
            void UpdateId(int oldid, int newid);
        }

        /// <summary>
        /// Base list for contact properties. T is the concrete item type and TI the interface
        /// callers see, so Add and Find return T internally and TI through the explicit interface
        /// members.
        /// </summary>
        internal class PropertyList<T, TI> : DataItemList<T, TI>, IContactPropertyList<TI>, IList<TI>, ICollection<TI>, IEnumerable<TI>, IEnumerable
            where T : class, IDataItem, TI, new()
            where TI : class, IContactProperty
        {
            /// <summary>
            /// Set only by the constructors that take an owner; GroupPropertyList uses it to assign
            /// an owner to its items.
            /// </summary>
            protected Contact owner;

            public PropertyList()
            {
            }

            public PropertyList(Contact owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Copy constructor: adds a clone of every item and then accepts changes so the copies
            /// start out unchanged. Each item must implement ICloneable, or the cast throws
            /// InvalidCastException.
            /// </summary>
            public PropertyList(IEnumerable<TI> collection)
            {
                foreach (TI value in collection)
                {
                    TI clone = (TI)((ICloneable)value).Clone();
                    this.Add(clone);
                }
                this.AcceptChanges();
            }

            /// <summary>
            /// Creates a default T through new() and appends it; the item's record starts with a
            /// random id.
            /// </summary>
            public virtual T Add()
            {
                T t = new T();
                this.Add(t);
                return t;
            }

            TI IContactPropertyList<TI>.Add()
            {
                return this.Add();
            }

            TI IContactPropertyList<TI>.Find(int id)
            {
                return this.Find(id);
            }

            /// <summary>
            /// Linear search by IIntIdKeyDataItem.Id that returns the first match, or null when no
            /// item has that id.
            /// </summary>
            public T Find(int id)
            {
                foreach (TI item in this)
                {
                    T t = (T)item;
                    if (((IIntIdKeyDataItem)t).Id == id)
                    {
                        return t;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Adds creation and lookup by label for properties that carry a Name.
        /// </summary>
        internal class NamedPropertyList<T, TI> : PropertyList<T, TI>, INamedPropertyList<TI>, IContactPropertyList<TI>, IList<TI>, ICollection<TI>, IEnumerable<TI>, IEnumerable
            where T : class, TI, new()
            where TI : class, INamedProperty
        {
            public NamedPropertyList()
            {
            }

            public NamedPropertyList(IEnumerable<TI> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Stores the label as its decimal text, for example 3 becomes "3", which is the form
            /// the save path parses back into a native subtype.
            /// </summary>
            public TI Add(int labelId)
            {
                return this.Add(labelId.ToString());
            }

            public TI Add(string name)
            {
                TI item = this.Add();
                item.Name = name;
                return item;
            }

            /// <summary>
            /// Returns the first item whose Name equals name under ordinal string equality, or
            /// null.
            /// </summary>
            public TI FindByName(string name)
            {
                foreach (TI item in this)
                {
                    T t = (T)item;
                    if (t.Name == name)
                    {
                        return t;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Generic list for named properties that also hold a Value; IMPropertyList builds on it.
        /// </summary>
        internal class NormalPropertyList<T, TI> : NamedPropertyList<T, TI>
            where T : class, TI, new()
            where TI : class, IContactNormalProperty
        {
            public NormalPropertyList()
            {
            }

            public NormalPropertyList(IEnumerable<TI> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Creates the item through Add(name), so it carries the label, and then sets its
            /// Value.
            /// </summary>
            public TI Add(string name, string value)
            {
                TI item = this.Add(name);
                item.Value = value;
                return item;
            }

            public TI Add(int labelId, string value)
            {
                return this.Add(labelId.ToString(), value);
            }
        }        

        #region Date property
        /// <summary>
        /// One dated entry. For items read from the phone, Name holds the native subtype as text,
        /// for example "19".
        /// </summary>
        internal class DateProperty : DataItem<DateProperty.ContactDateRecord>, IContactDateProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            public DateProperty()
            {
            }

            public DateProperty(string name, DateTime value)
            {
                this.Record.name = name;
                this.Record.value = value;
            }

            /// <summary>
            /// Reads a native date item and keeps its field id and its subtype as the Name.
            /// </summary>
            public DateProperty(CA_DATA_ITEM pimData)
            {
                this.Record.id = pimData.iFieldId;
                this.Record.name = pimData.iFieldSubType.ToString();
                CA_DATA_DATE dateFromPIMData = PCSuitFormat.GetDateFromPIMData(pimData);
                DateTime time;
                try
                {
                    // Hour is capped at 23 and minute and second at 59 (0x3b). An invalid year,
                    // month or day still makes the DateTime constructor throw, and the catch turns
                    // that into DateTime.MinValue; for example, month 0 gives MinValue, and
                    // ToPIMData then skips the date on saving.
                    time = new DateTime((int)dateFromPIMData.wYear, (int)dateFromPIMData.bMonth, (int)dateFromPIMData.bDay, Math.Min((byte)23, dateFromPIMData.bHour), Math.Min((byte)0x3b, dateFromPIMData.bMinute), Math.Min((byte)0x3b, dateFromPIMData.bSecond));
                }
                catch
                {
                    time = DateTime.MinValue;
                }
                this.Value = time;
            }

            public virtual object Clone()
            {
                // MemberwiseClone copies the wrapper, and the record is cloned separately so that
                // the two properties do not share one record.
                var property = (DateProperty)this.MemberwiseClone();
                property.Record = (ContactDateRecord)this.Record.Clone();
                return property;
            }

            /// <summary>
            /// Converts to a native type-1 date item, or returns false with a default item when the
            /// property no longer exists or its Value is DateTime.MinValue. The subtype comes from
            /// Name, with 0x13 (19) as fallback.
            /// </summary>
            public bool ToPIMData(out CA_DATA_ITEM pimData)
            {
                pimData = default(CA_DATA_ITEM);
                DateTime time = this.Value;
                if (this.ItemExists && (time != DateTime.MinValue))
                {
                    CA_DATA_DATE pimDate;
                    pimDate = default(CA_DATA_DATE);
                    pimDate.iSize = Marshal.SizeOf(pimDate);
                    // Years 1 to 9999 fit a ushort, and month, day, hour, minute and second each
                    // fit a byte, so these casts keep the full value.
                    pimDate.wYear = (ushort)time.Year;
                    pimDate.bMonth = (byte)time.Month;
                    pimDate.bDay = (byte)time.Day;
                    pimDate.bHour = (byte)time.Hour;
                    pimDate.bMinute = (byte)time.Minute;
                    pimDate.bSecond = (byte)time.Second;
                    return InitDataItem(ref pimData, this.Id, 1, this.Name, 0x13, pimDate);
                }
                return false;
            }

            public DateTime Value
            {
                get
                {
                    return this.Record.value;
                }
                set
                {
                    this.Record.value = value;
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
                    return this.Record.name;
                }
                set
                {
                    this.Record.name = value;
                }
            }

            public override string ToString()
            {
                string label = ML.GetText("INF_Date", "Date");	// can't get global 
                // Formats as the label in brackets, a colon, the Name, and the value's long date
                // string in the current culture.
                return string.Format("[{0}]:{1} {2}", label, this.Name, this.Value.ToLongDateString());
            }

            public class ContactDateRecord : DataRecord
            {
                public int id;
                public string name;
                public DateTime value;
                public bool primary;

                /// <summary>
                /// New date records get a random id, which the native constructor overwrites with
                /// the field id.
                /// </summary>
                public ContactDateRecord()
                {
                    Random ran = new Random(Guid.NewGuid().GetHashCode());
                    this.id = ran.Next();
                }
            }
        }

        /// <summary>
        /// Date list. Its copy constructor clones and accepts each item itself instead of chaining
        /// to the base copy constructor, with the same result.
        /// </summary>
        internal class DatePropertyList : NamedPropertyList<DateProperty, IContactDateProperty>, IContactDatePropertyList, INamedPropertyList<IContactDateProperty>, IContactPropertyList<IContactDateProperty>, IList<IContactDateProperty>, ICollection<IContactDateProperty>, IEnumerable<IContactDateProperty>, IEnumerable, IContactPropertyCollection
        {
            public DatePropertyList()
            {
            }

            public DatePropertyList(IEnumerable<IContactDateProperty> collection)
            {
                foreach (IContactDateProperty prop in collection)
                {
                    IContactDateProperty item = (IContactDateProperty)((ICloneable)prop).Clone();
                    this.Add(item);
                }
                this.AcceptChanges();
            }

            /// <summary>
            /// Creates a date with the given label and value and appends it.
            /// </summary>
            public IContactDateProperty Add(string name, DateTime value)
            {
                var property = new DateProperty(name, value);
                base.Add(property);
                return property;
            }

            public IContactDateProperty Add(int labelId, DateTime value)
            {
                return this.Add(labelId.ToString(), value);
            }

            public void UpdateId(int oldid, int newid)
            {
                DateProperty item = base.Find(oldid);
                if (item != null)
                {
                    item.Id = newid;
                }
            }
        }
        #endregion

        #region address property
        /// <summary>
        /// One postal address. For items read from the phone, Name holds the subtype as decimal
        /// text, from "256" to "258".
        /// </summary>
        internal class AddressProperty : DataItem<AddressProperty.AddressRecord>, IAddressProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            public AddressProperty()
            {
            }

            public AddressProperty(string name)
            {
                this.Record.name = name;
            }

            /// <summary>
            /// Copies each string of the native postal struct. Address is set from the same
            /// extended data as ExtendedData.
            /// </summary>
            public AddressProperty(CA_DATA_ITEM pimData)
            {
                CA_DATA_POSTAL_ADDRESS addressFromPIMData = PCSuitFormat.GetAddressFromPIMData(pimData);
                this.Name = pimData.iFieldSubType.ToString();
                this.Id = pimData.iFieldId;
                this.Country = addressFromPIMData.pstrCountry;
                this.Province = addressFromPIMData.pstrState;
                this.City = addressFromPIMData.pstrCity;
                this.Street = addressFromPIMData.pstrStreet;
                this.POBox = addressFromPIMData.pstrPOBox;
                this.PostalCode = addressFromPIMData.pstrPostalCode;
                this.ExtendedData = addressFromPIMData.pstrExtendedData;
                this.Address = addressFromPIMData.pstrExtendedData;
            }

            public virtual object Clone()
            {
                var property = (AddressProperty)this.MemberwiseClone();
                property.Record = (AddressRecord)this.Record.Clone();
                return property;
            }

            #region Property
            public int Id
            {
                get
                {
                    return this.Record.id;
                }
                set
                {
                    this.Record.id = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.Record.name;
                }
                set
                {
                    this.Record.name = value;
                }
            }

            public string Address
            {
                get
                {
                    return this.Record.address;
                }
                set
                {
                    this.Record.address = value;
                }
            }

            public string Country
            {
                get
                {
                    return this.Record.country;
                }
                set
                {
                    this.Record.country = value;
                }
            }

            public string Province
            {
                get
                {
                    return this.Record.province;
                }
                set
                {
                    this.Record.province = value;
                }
            }

            public string City
            {
                get
                {
                    return this.Record.city;
                }
                set
                {
                    this.Record.city = value;
                }
            }

            /// <summary>
            /// Not stored: the getter always returns an empty string and the setter discards its
            /// value.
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
                get
                {
                    return this.Record.street;
                }
                set
                {
                    this.Record.street = value;
                }
            }

            public string PostalCode
            {
                get
                {
                    return this.Record.postcode;
                }
                set
                {
                    this.Record.postcode = value;
                }
            }

            public string POBox
            {
                get
                {
                    return this.Record.pobox;
                }
                set
                {
                    this.Record.pobox = value;
                }
            }

            public string ExtendedData
            {
                get
                {
                    return this.Record.extendedData;
                }
                set
                {
                    this.Record.extendedData = value;
                }
            }

            /// <summary>
            /// Not stored either: always empty, and assignments are discarded.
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

            public class AddressRecord : DataRecord
            {
                public int id;
                public string name;
                public string address;
                public string country;
                public string province;
                public string city;
                public string street;
                public string postcode;
                public string pobox;
                public string extendedData;

                /// <summary>
                /// The random id is replaced by the native field id when an address is read from
                /// the phone.
                /// </summary>
                public AddressRecord()
                {
                    Random ran = new Random(Guid.NewGuid().GetHashCode());
                    this.id = ran.Next();
                }
            }
            #endregion
        }

        internal class AddressPropertyList : NamedPropertyList<AddressProperty, IAddressProperty>, IContactAddressPropertyList, INamedPropertyList<IAddressProperty>, IContactPropertyList<IAddressProperty>, IList<IAddressProperty>, ICollection<IAddressProperty>, IEnumerable<IAddressProperty>, IEnumerable, IContactPropertyCollection
        {
            public AddressPropertyList()
            {
            }

            public AddressPropertyList(IEnumerable<IAddressProperty> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Changes the id of the first address carrying oldid; nothing happens when none
            /// matches.
            /// </summary>
            public void UpdateId(int oldid, int newid)
            {
                AddressProperty item = base.Find(oldid);
                if (item != null)
                {
                    item.Id = newid;
                }
            }
        }
        #endregion

        #region Organization property
        /// <summary>
        /// One organization. A loaded contact gets at most one, assembled by the Contact
        /// constructor, and only the first existing organization is saved.
        /// </summary>
        internal class OrganizationProperty : DataItem<OrganizationProperty.OrganizationRecord>, IOrganizationProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            public OrganizationProperty()
            {
            }

            /// <summary>
            /// Name is the label; Department, Job and the remaining strings start out null.
            /// </summary>
            public OrganizationProperty(string name, string company, string title)
            {
                this.Record.name = name;
                this.Record.company = company;
                this.Record.title = title;
            }

            public virtual object Clone()
            {
                var property = (OrganizationProperty)this.MemberwiseClone();
                property.Record = (OrganizationRecord)this.Record.Clone();
                return property;
            }

            public int Id
            {
                get
                {
                    return this.Record.id;
                }
                set
                {
                    this.Record.id = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.Record.name;
                }
                set
                {
                    this.Record.name = value;
                }
            }

            public string Department 
            {
                get
                {
                    return this.Record.department;
                }
                set
                {
                    this.Record.department = value;
                }
            }

            public string Company
            {
                get
                {
                    return this.Record.company;
                }
                set
                {
                    this.Record.company = value;
                }
            }

            public string Job
            {
                get
                {
                    return this.Record.job;
                }
                set
                {
                    this.Record.job = value;
                }
            }

            public string Title 
            {
                get
                {
                    return this.Record.title;
                }
                set
                {
                    this.Record.title = value;
                }
            }

            public string Symbol 
            {
                get
                {
                    return this.Record.symbol;
                }
                set
                {
                    this.Record.symbol = value;
                }
            }

            /// <summary>
            /// Stored in Record.pronunciation; it is written as PI subtype 15 when this is the
            /// first existing organization.
            /// </summary>
            public string CompanyPronunciation 
            {
                get
                {
                    return this.Record.pronunciation;
                }
                set
                {
                    this.Record.pronunciation = value;
                }
            }

            public string OfficeLocation 
            {
                get
                {
                    return this.Record.officelocation;
                }
                set
                {
                    this.Record.officelocation = value;
                }
            }

            public override string ToString()
            {
                string label = ML.GetText("INF_LabelOrganization", "Organization");   // can't get global
                // Lists the label, then Title, Company, Department and Job, each followed by a
                // space; null parts appear empty.
                return string.Format("[{0}]:{1} {2} {3} {4} ", new object[] { label, this.Title, this.Company, this.Department, this.Job });
            }

            public class OrganizationRecord : DataRecord
            {
                public int id;
                public string name;
                public string company;
                public string department;
                public string job;
                public string title;
                public string symbol;
                public string pronunciation;
                public string officelocation;

                public OrganizationRecord()
                {
                    Random ran = new Random(Guid.NewGuid().GetHashCode());
                    this.id = ran.Next();
                }
            }
        }

        internal class OrganizationPropertyList : NamedPropertyList<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList, INamedPropertyList<IOrganizationProperty>, IContactPropertyList<IOrganizationProperty>, IList<IOrganizationProperty>, ICollection<IOrganizationProperty>, IEnumerable<IOrganizationProperty>, IEnumerable, IContactPropertyCollection
        {
            public OrganizationPropertyList()
            {
            }

            public OrganizationPropertyList(IEnumerable<IOrganizationProperty> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Creates an organization and appends it in one step.
            /// </summary>
            public IOrganizationProperty Add(string name, string company, string title)
            {
                var property = new OrganizationProperty(name, company, title);
                base.Add(property);
                return property;
            }

            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                return this.Add(labelId.ToString(), company, title);
            }

            /// <summary>
            /// Changes the id of the first organization carrying oldid; nothing happens when none
            /// matches.
            /// </summary>
            public void UpdateId(int oldid, int newid)
            {
                OrganizationProperty item = base.Find(oldid);
                if (item != null)
                {
                    item.Id = newid;
                }
            }
        }
        #endregion

        #region normal property
        /// <summary>
        /// Named string entry used for phone numbers, emails, websites and SIP entries; the four
        /// kinds are told apart only by the list that holds them.
        /// </summary>
        internal class NormalProperty : DataItem<NormalProperty.NormalRecord>, IContactNormalProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            public NormalProperty()
            {
            }

            public NormalProperty(string name, string value)
            {
                this.Record.name = name;
                this.Record.value = value;
            }

            /// <summary>
            /// Keeps the field id, the subtype text and the string value of a native item, so that
            /// saving can reuse both the id and the subtype.
            /// </summary>
            public NormalProperty(CA_DATA_ITEM pimData)
            {
                this.Record.id = pimData.iFieldId;
                this.Record.name = pimData.iFieldSubType.ToString();
                this.Record.value = PCSuitFormat.GetStringFromPIMData(pimData);
            }

            public virtual object Clone()
            {
                var property = (NormalProperty)this.MemberwiseClone();
                property.Record = (NormalRecord)this.Record.Clone();
                return property;
            }

            public int Id
            {
                get
                {
                    return this.Record.id;
                }
                set
                {
                    this.Record.id = value;
                }
            }

            public string Name 
            {
                get
                {
                    return this.Record.name;
                }
                set
                {
                    this.Record.name = value;
                }
            }

            public string Value 
            {
                get
                {
                    return this.Record.value;
                }
                set
                {
                    this.Record.value = value;
                }
            }

            public int Primary
            {
                get
                {
                    return this.Record.primary;
                }
                set
                {
                    this.Record.primary = value;
                }
            }

            public class NormalRecord : DataRecord
            {
                public int id;
                public string name;
                public string value;
                public int primary;

                /// <summary>
                /// The random id remains only for entries created here; it is what gets written as
                /// the field id for such entries when saving.
                /// </summary>
                public NormalRecord()
                {
                    Random ran = new Random(Guid.NewGuid().GetHashCode());
                    this.id = ran.Next();
                }
            }
        }

        /// <summary>
        /// List of NormalProperty items with shortcuts that create and append an entry from a label
        /// and a value.
        /// </summary>
        internal class NormalPropertyList : NamedPropertyList<NormalProperty, IContactNormalProperty>, IContactNormalPropertyList, IContactNormalPropertyList<IContactNormalProperty>, INamedPropertyList<IContactNormalProperty>, IContactPropertyList<IContactNormalProperty>, IList<IContactNormalProperty>, ICollection<IContactNormalProperty>, IEnumerable<IContactNormalProperty>, IEnumerable, IContactPropertyCollection
        {
            public NormalPropertyList()
            {
            }

            public NormalPropertyList(IEnumerable<IContactNormalProperty> collection)
                : base(collection)
            {
            }

            public IContactNormalProperty Add(string name, string value)
            {
                var property = new NormalProperty(name, value);
                base.Add(property);
                return property;
            }

            public IContactNormalProperty Add(int labelId, string value)
            {
                return this.Add(labelId.ToString(), value);
            }

            /// <summary>
            /// Changes the id of the first entry carrying oldid; nothing happens when none matches.
            /// </summary>
            public void UpdateId(int oldid, int newid)
            {
                NormalProperty item = base.Find(oldid);
                if (item != null)
                {
                    item.Id = newid;
                }
            }
        }
        #endregion

        #region IM property
        /// <summary>
        /// Entry for IMAddresses with the same shape as NormalProperty; its record type is its own
        /// nested NormalRecord.
        /// </summary>
        internal class IMProperty : DataItem<IMProperty.NormalRecord>, IContactIMProperty, IContactNormalProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            public IMProperty()
            {
            }

            public IMProperty(string name, string value)
            {
                this.Record.name = name;
                this.Record.value = value;
            }

            public virtual object Clone()
            {
                var property = (IMProperty)this.MemberwiseClone();
                property.Record = (NormalRecord)this.Record.Clone();
                return property;
            }

            #region Property
            public int Id
            {
                get
                {
                    return this.Record.id;
                }
                set
                {
                    this.Record.id = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.Record.name;
                }
                set
                {
                    this.Record.name = value;
                }
            }

            /// <summary>
            /// Returns Name; the setter discards its value, so a provider can only be changed
            /// through Name.
            /// </summary>
            public string ServiceProvider
            {
                get
                {
                    return this.Record.name;
                }
                set
                {
                }
            }

            public string Value
            {
                get
                {
                    return this.Record.value;
                }
                set
                {
                    this.Record.value = value;
                }
            }

            public int Primary
            {
                get
                {
                    return this.Record.primary;
                }
                set
                {
                    this.Record.primary = value;
                }
            }
            #endregion

            public override string ToString()
            {
                string label = ML.GetText("INF_IM", "IM");  // can't get global
                // Formats as the label in brackets, a colon, the Name and the Value.
                return string.Format("[{0}]:{1} {2}", label, this.Name, this.Value);
            }

            public class NormalRecord : DataRecord
            {
                public int id;
                public string name;
                public string value;
                public int primary;

                public NormalRecord()
                {
                    Random ran = new Random(Guid.NewGuid().GetHashCode());
                    this.id = ran.Next();
                }
            }
        }

        /// <summary>
        /// List of IMProperty items built on the generic NormalPropertyList, which adds the
        /// name-and-value Add shortcuts.
        /// </summary>
        internal class IMPropertyList : NormalPropertyList<IMProperty, IContactIMProperty>, IContactIMPropertyList, IContactNormalPropertyList<IContactIMProperty>, INamedPropertyList<IContactIMProperty>, IContactPropertyList<IContactIMProperty>, IList<IContactIMProperty>, ICollection<IContactIMProperty>, IEnumerable<IContactIMProperty>, IEnumerable, IContactPropertyCollection
        {
            public IMPropertyList()
            {
            }

            public IMPropertyList(IEnumerable<IContactIMProperty> collection)
                : base(collection)
            {
            }

            public void UpdateId(int oldid, int newid)
            {
                IMProperty item = base.Find(oldid);
                if (item != null)
                {
                    item.Id = newid;
                }
            }
        }
        #endregion

        #region group property
        /// <summary>
        /// Membership of the contact in one group, keyed by GroupId; owner is needed to look up the
        /// group's name.
        /// </summary>
        internal class GroupProperty : DataItem<GroupProperty.ContactGroupRecord>, IContactGroupProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            internal Contact owner;

            public GroupProperty()
            {
            }

            /// <summary>
            /// Sets owner directly, so an item made here can resolve Name before it is added to any
            /// list.
            /// </summary>
            public GroupProperty(Contact owner, int groupId)
            {
                this.Record.groupid = groupId;
                this.owner = owner;
            }

            public virtual object Clone()
            {
                var property = (GroupProperty)this.MemberwiseClone();
                property.Record = (ContactGroupRecord)this.Record.Clone();
                return property;
            }

            public int Id
            {
                get
                {
                    return this.Record.id;
                }
                set
                {
                    this.Record.id = value;
                }
            }

            public int GroupId
            {
                get
                {
                    return this.Record.groupid;
                }
                set
                {
                    this.Record.groupid = value;
                }
            }

            /// <summary>
            /// Looks up the group by GroupId in the owning manager's Groups on every read and
            /// returns null when no such group exists; owner must be set, as Add(GroupProperty)
            /// ensures.
            /// </summary>
            public string Name
            {
                get
                {
                    IContactGroup group = owner.Owner.Groups.Find(this.GroupId);
                    if (group != null)
                    {
                        return group.Name;
                    }
                    return null;
                }
            }

            public class ContactGroupRecord : DataRecord
            {
                public int id;
                public int groupid;

                public ContactGroupRecord()
                {
                    Random ran = new Random(Guid.NewGuid().GetHashCode());
                    this.id = ran.Next();
                }
            }
        }

        /// <summary>
        /// Group list owned by a contact; it assigns that contact as owner to items passed to
        /// Add(GroupProperty).
        /// </summary>
        internal class GroupPropertyList : PropertyList<GroupProperty, IContactGroupProperty>, IContactGroupPropertyList, IContactPropertyList<IContactGroupProperty>, IList<IContactGroupProperty>, ICollection<IContactGroupProperty>, IEnumerable<IContactGroupProperty>, IEnumerable, IContactPropertyCollection
        {
            public GroupPropertyList(Contact owner)
                : base(owner)
            {
            }

            /// <summary>
            /// The base copy constructor clones and accepts the items first, and only then is the
            /// list's owner set.
            /// </summary>
            public GroupPropertyList(Contact owner, IEnumerable<IContactGroupProperty> collection)
                : base(collection)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Sets the item's owner before adding it, so that its Name can resolve the group
            /// through the manager.
            /// </summary>
            public override void Add(GroupProperty item)
            {
                item.owner = this.owner;
                base.Add(item);
            }

            public IContactGroupProperty Add(int groupid)
            {
                IContactGroupProperty property = new GroupProperty(this.owner, groupid);
                this.Add(property);
                return property;
            }

            /// <summary>
            /// True if any entry has the given group id, checked by a linear scan; entry ids play
            /// no part.
            /// </summary>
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

            /// <summary>
            /// Changes the id of the first membership carrying oldid; nothing happens when none
            /// matches.
            /// </summary>
            public void UpdateId(int oldid, int newid)
            {
                GroupProperty item = base.Find(oldid);
                if (item != null)
                {
                    item.Id = newid;
                }
            }
        }
        #endregion
        #region sting property
        /// <summary>
        /// Plain string entry used for nicknames and notes. Unlike NormalProperty it has no Name,
        /// so no subtype travels with it.
        /// </summary>
        internal class StringProperty : DataItem<StringProperty.StringRecord>, IContactStringProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            public StringProperty()
            {
            }

            public StringProperty(string value)
            {
                this.Record.value = value;
            }

            /// <summary>
            /// Keeps the native field id and the string value; the item's subtype is not stored.
            /// </summary>
            public StringProperty(CA_DATA_ITEM pimData)
            {
                this.Record.id = pimData.iFieldId;
                this.Record.value = PCSuitFormat.GetStringFromPIMData(pimData);
            }

            public virtual object Clone()
            {
                var property = (StringProperty)this.MemberwiseClone();
                property.Record = (StringRecord)this.Record.Clone();
                return property;
            }

            #region Property
            public int Id
            {
                get
                {
                    return this.Record.id;
                }
                set
                {
                    this.Record.id = value;
                }
            }

            public string Value
            {
                get
                {
                    return this.Record.value;
                }
                set
                {
                    this.Record.value = value;
                }
            }

            public class StringRecord : DataRecord
            {
                public int id;
                public string value;

                public StringRecord()
                {
                    Random ran = new Random(Guid.NewGuid().GetHashCode());
                    this.id = ran.Next();
                }
            }
            #endregion
        }

        /// <summary>
        /// String list. Its copy constructor clones and accepts each item, with the same result as
        /// the base copy constructor.
        /// </summary>
        internal class StringPropertyList : PropertyList<StringProperty, IContactStringProperty>, IContactStringPropertyList, IContactPropertyList<IContactStringProperty>, IList<IContactStringProperty>, ICollection<IContactStringProperty>, IEnumerable<IContactStringProperty>, IEnumerable, IContactPropertyCollection
        {
            public StringPropertyList()
            {
            }

            public StringPropertyList(IEnumerable<IContactStringProperty> collection)
            {
                foreach (IContactStringProperty prop in collection)
                {
                    IContactStringProperty item = (IContactStringProperty)((ICloneable)prop).Clone();
                    this.Add(item);
                }
                this.AcceptChanges();
            }

            /// <summary>
            /// Creates an entry holding value and appends it.
            /// </summary>
            public IContactStringProperty Add(string value)
            {
                var property = new StringProperty(value);
                base.Add(property);
                return property;
            }

            /// <summary>
            /// Changes the id of the first entry carrying oldid; nothing happens when none matches.
            /// </summary>
            public void UpdateId(int oldid, int newid)
            {
                StringProperty item = base.Find(oldid);
                if (item != null)
                {
                    item.Id = newid;
                }
            }
        }
        #endregion

        #endregion

        #endregion
    }
}
