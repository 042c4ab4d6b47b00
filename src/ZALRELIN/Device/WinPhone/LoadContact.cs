/*
 * Decodes one contact record from a byte buffer into an InnerContactRecord, which pairs a
 * serialization ContactRecord with a list of groups. ParseBlock reads the record header and walks
 * its top-level properties. It decodes the nested field entries of the fourth property into holder
 * objects kept as instance fields. AddDetail then copies the holders that carry data into the
 * record's arrays, and Data hands the result to the caller as T. All multi-byte integers are read
 * with BitConverter, so their byte order follows the host machine. Errors are logged and
 * swallowed, and the returned offset shows where reading stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ZALRELIN.Device.WinPhone
{
    /// <summary>
    /// Parses one contact record. The per-field holders and lists are instance fields and are not
    /// cleared between ParseBlock calls.
    /// </summary>
    class LoadContactBlock<T> : BaseLoadBlock<T>
        where T : class
    {
        /// <summary>
        /// Stays null until a qualifying property is parsed. While it is null, AddDetail does
        /// nothing and Data returns null.
        /// </summary>
        private InnerContactRecord contact;
        /// <summary>
        /// Each list collects the holders that AddDetail finds non-empty. Its ToArray result
        /// becomes the matching array on the record.
        /// </summary>
        private List<ContactRecord.AddressPropertyRecord> address = new List<ContactRecord.AddressPropertyRecord>();
        private List<ContactRecord.NormalPropertyRecord> emails = new List<ContactRecord.NormalPropertyRecord>();
        private List<ContactRecord.OrganizationPropertyRecord> organizations = new List<ContactRecord.OrganizationPropertyRecord>();
        private List<ContactRecord.NormalPropertyRecord> websites = new List<ContactRecord.NormalPropertyRecord>();
        private List<ContactRecord.NormalPropertyRecord> phones = new List<ContactRecord.NormalPropertyRecord>();
        private List<ContactRecord.DatePropertyRecord> dates = new List<ContactRecord.DatePropertyRecord>();
        /// <summary>
        /// Filled directly during parsing, one entry per 0x56 or 0xD6 tag, rather than through a
        /// holder that AddDetail checks.
        /// </summary>
        private List<ContactRecord.StringPropertyRecord> nickNames = new List<ContactRecord.StringPropertyRecord>();

        /// <summary>
        /// Holds one object per kind of field. Parsing writes into it, and AddDetail decides
        /// whether to keep it. Because each holder is a single object, a repeated tag overwrites
        /// its values instead of making a new entry.
        /// </summary>
        private ContactRecord.AddressPropertyRecord home = new ContactRecord.AddressPropertyRecord();
        private ContactRecord.AddressPropertyRecord work = new ContactRecord.AddressPropertyRecord();
        private ContactRecord.NormalPropertyRecord email = new ContactRecord.NormalPropertyRecord();
        private ContactRecord.OrganizationPropertyRecord organization = new ContactRecord.OrganizationPropertyRecord();
        private ContactRecord.NormalPropertyRecord website = new ContactRecord.NormalPropertyRecord();
        private ContactRecord.NormalPropertyRecord phonework = new ContactRecord.NormalPropertyRecord();
        private ContactRecord.NormalPropertyRecord phonework2 = new ContactRecord.NormalPropertyRecord();
        private ContactRecord.NormalPropertyRecord phonehome = new ContactRecord.NormalPropertyRecord();
        private ContactRecord.NormalPropertyRecord phonehome2 = new ContactRecord.NormalPropertyRecord();
        private ContactRecord.NormalPropertyRecord mobile = new ContactRecord.NormalPropertyRecord();
        private ContactRecord.NormalPropertyRecord mobile2 = new ContactRecord.NormalPropertyRecord();
        private ContactRecord.NormalPropertyRecord workfax = new ContactRecord.NormalPropertyRecord();
        private ContactRecord.NormalPropertyRecord homefax = new ContactRecord.NormalPropertyRecord();
        private ContactRecord.NormalPropertyRecord phoneother = new ContactRecord.NormalPropertyRecord();
        /// <summary>
        /// A date holder is set only when its text parses as a date, so a badly formed date leaves
        /// the earlier value in place.
        /// </summary>
        private ContactRecord.DatePropertyRecord birthday = new ContactRecord.DatePropertyRecord();
        private ContactRecord.DatePropertyRecord anniversary = new ContactRecord.DatePropertyRecord();
        /// <summary>
        /// Only passes the database name to the base class. All per-record state comes from the
        /// field initialisers above.
        /// </summary>
        public LoadContactBlock(string databaseName)
            : base(databaseName)
        {

        }
        /// <summary>
        /// if解析失败,返回失败之前的下标位置start
        /// </summary>
        public override int ParseBlock(byte[] datas, int start)
        {
            // Any exception, such as reading past the end of datas, skips AddDetail and leaves
            // start at the position reached so far.
            try
            {
                // A negative length marks a variant header that has 6 extra bytes to skip before
                // the record proper.
                Int16 tempLength = BitConverter.ToInt16(datas, start);
                start += 2;
                if (tempLength < 0)
                {
                    start += 6;
                    // Too few bytes remain for the fixed record header that follows, so parsing
                    // stops here.
                    if (start + 13 >= datas.Length)
                    {
                        // Returns an offset 8 bytes past the original start, the 2-byte length
                        // plus the 6 skipped bytes, without creating a contact.
                        return start;
                    }
                }

                // Read as the total record length. The loop stops once recordLength reaches it.
                int totalRecordLength = BitConverter.ToInt32(datas, start);
                start += 4;
                // The header after the total length is 7 bytes: 1 type byte, 2 flag bytes and 4
                // picture-length bytes. Together with the 4-byte total, start moves 11 bytes here.
                byte type = datas[start];
                start++;
                Int16 flagType = BitConverter.ToInt16(datas, start);
                start += 2;
                Int32 pictureLength = BitConverter.ToInt32(datas, start);
                start += 4;
                Int16 childLength = 0;
                // Starts at 7 and grows by 3 + body length per property, as in the SMS parser.
                int recordLength = 7;
                // Counts properties from 1, so the contact body can be recognised by its position.
                int propertyIndex = 0;
                // recordLength only grows from 7, so this condition stays true. The loop ends
                // through one of the breaks or an exception.
                while (recordLength > 0)
                {
                    propertyIndex++;
                    // Each top-level property is a 2-byte length and a 1-byte type, followed by a
                    // body of that length.
                    childLength = BitConverter.ToInt16(datas, start);
                    start += 2;
                    byte propertyType = datas[start];
                    start++;

                    // A zero, negative or overrunning body length ends the property walk.
                    // AddDetail still runs afterwards.
                    if (start + childLength > datas.Length || childLength <= 0)
                    {
                        break;
                    }
                    // Only the fourth property, and only when its type is 0x0A, carries the
                    // contact fields. A new contact is created just for it, so records without it
                    // leave contact as it was.
                    if (propertyIndex == 4 && propertyType == 0x0A)
                    {
                        // tempStart walks the nested entries while start stays at the beginning of
                        // the body. This lets start += childLength below skip the whole body,
                        // however many bytes the entries used. addLength adds 3 for each prefix
                        // plus the value length. For example, entries of 5 and 10 bytes give 8 +
                        // 13 = 21.
                        int addLength = 0, tempStart = start;
                        // Replaces any contact from an earlier call. The holders and lists are not
                        // reset, so their values can carry over into this one.
                        contact = new InnerContactRecord();
                        // Walks nested entries inside the 0x0A body. Each entry is a 2-byte
                        // length, a 1-byte tag, then the value.
                        while (addLength < childLength)
                        {
                            // Reuses tempLength as the value length of this entry. A negative
                            // value makes the byte array allocation throw, which ends the whole
                            // parse through the catch.
                            tempLength = BitConverter.ToInt16(datas, tempStart);
                            tempStart += 2;
                            byte t = datas[tempStart];
                            tempStart++;
                            addLength += tempLength + 3;
                            //该方法不太科学:不一定是小端
                            string temp = "";
                            // bytes keeps the raw value. It is the text source for the default
                            // decoding and is stored unchanged for the picture tag.
                            byte[] bytes = new byte[tempLength];
                            Array.Copy(datas, tempStart, bytes, 0, tempLength);
                            // Default decoding maps each byte to one char, which fits single-byte
                            // text only.
                            for (int i = 0; i < bytes.Length; i++)
                            {
                                temp += (char)bytes[i];
                            }
                            //如果是UTF8编码
                            if (t == 0xA0 || t == 0xA1
                                || t == 0xC5 || t == 0xA3 || t == 0xA6 || t == 0xA7 || t == 0xA9
                                || t == 0xAA || t == 0xC6 || t == 0xC7 || t == 0xC8 || t == 0xBB || t == 0xD6)
                            {
                                // For these tags the first value byte selects the encoding: 0x01
                                // means big-endian UTF-16, and any other value means UTF-8. That
                                // byte is left out of the decoded text. For example, 0x01 0x00
                                // 0x41 decodes to "A".
                                if (bytes[0] == 0x01)
                                {
                                    temp = Encoding.BigEndianUnicode.GetString(datas, tempStart + 1, tempLength - 1);
                                }
                                else
                                {
                                    temp = Encoding.UTF8.GetString(datas, tempStart + 1, tempLength - 1);
                                }
                            }
                            // Trims NUL characters from both ends, which removes padding whichever
                            // decoding was used.
                            temp = temp.Trim('\0');
                            // Moves past the value so the next prefix can be read. Tags with no
                            // case below are skipped this way.
                            tempStart += tempLength;
                            switch (t)
                            {
                                case 0x20:
                                case 0xA0:
                                    // The first name entry fills GivenName and the second fills
                                    // FamilyName. Any further ones are ignored.
                                    if (string.IsNullOrEmpty(contact.Record.GivenName) || contact.Record.GivenName == "\0")
                                    {
                                        contact.Record.GivenName = temp;
                                    }
                                    else if (string.IsNullOrEmpty(contact.Record.FamilyName))
                                    {
                                        contact.Record.FamilyName = temp;
                                    }
                                    break;
                                case 0x3D://Home Street/Address
                                    // Only the first street entry is kept.
                                    if (string.IsNullOrEmpty(home.Address))
                                    {
                                        home.Address = temp;
                                    }
                                    break;
                                case 0x3E://Home ExtendData
                                    // Extended data fills Address if no street has been seen yet.
                                    // Otherwise it goes to ExtendedData.
                                    if (string.IsNullOrEmpty(home.Address))
                                    {
                                        home.Address = temp;
                                    }
                                    else
                                    {
                                        home.ExtendedData = temp;
                                    }
                                    break;
                                case 0x45:
                                case 0xC5://Home city
                                    // City, province, postcode and country keep the last value
                                    // seen. The street keeps the first.
                                    home.City = temp;
                                    break;
                                case 0x46:
                                case 0xC6://Home Province
                                    home.Province = temp;
                                    break;
                                case 0x47:
                                case 0xC7://Home postcode
                                    home.PostalCode = temp;
                                    break;
                                case 0x48:
                                case 0xC8://Home Country
                                    home.Country = temp;
                                    break;
                                case 0x23:
                                case 0xA3://Work street/address
                                    if (string.IsNullOrEmpty(work.Address))
                                    {
                                        work.Address = temp;
                                    }
                                    break;
                                case 0x24://Work ExtendData 
                                    // Uses the same rule as the home extended data: fill Address
                                    // first, then ExtendedData.
                                    if (string.IsNullOrEmpty(work.Address))
                                    {
                                        work.Address = temp;
                                    }
                                    else
                                    {
                                        work.ExtendedData = temp;
                                    }
                                    break;
                                case 0x26:
                                case 0xA6://Work city 
                                    work.City = temp;
                                    break;
                                case 0x27:
                                case 0xA7://Work Province 
                                    work.Province = temp;
                                    break;
                                // Only tag 0x28 sets the work postcode. No second tag is listed
                                // for it.
                                case 0x28://Work postcode
                                    work.PostalCode = temp;
                                    break;
                                case 0x29:
                                case 0xA9://Work Country 
                                    work.Country = temp;
                                    break;
                                case 0x01://email
                                    // One email is kept per record, so a second 0x01 entry
                                    // overwrites the first.
                                    email.Value = temp;
                                    break;
                                case 0x21:
                                case 0xA1://organization
                                    // Company, job and title all go onto one organization holder,
                                    // so each call adds at most one organization.
                                    organization.Company = temp;
                                    break;
                                case 0x2A:
                                case 0xAA://job 
                                    organization.Job = temp;
                                    break;
                                case 0x36://URL
                                    website.Value = temp;
                                    break;
                                case 0x37://就是Title值
                                    organization.Title = temp;
                                    break;
                                case 0x3B:
                                case 0xBB:
                                    string[] groups = null;
                                    // A comma-separated value becomes one group per part, with no
                                    // trimming. For example, "A,B" gives groups "A" and "B".
                                    if (temp.Contains(","))
                                    {
                                        // Split keeps empty parts, so "A,,B" gives three groups,
                                        // one of them empty.
                                        groups = temp.Split(',');
                                    }
                                    else
                                    {
                                        groups = new string[] { temp };
                                    }
                                    foreach (var group in groups)
                                    {
                                        // Groups go straight onto the contact. They do not depend
                                        // on AddDetail, and duplicates are not checked.
                                        ContactGroupRecord cgr = new ContactGroupRecord();
                                        cgr.Name = group;
                                        contact.Groups.Add(cgr);
                                    }
                                    break;
                                case 0x06:
                                    // Each phone slot holds one value. A later entry with the same
                                    // tag replaces the earlier one.
                                    phonework.LabelName = "PhoneWork";
                                    // The label is also used as the name, and every phone slot is
                                    // marked Primary = 1 whatever its kind.
                                    phonework.Value = temp;
                                    phonework.Name = phonework.LabelName;
                                    phonework.Primary = 1;
                                    break;
                                case 0x10:
                                    phonework2.LabelName = "PhoneWork2";
                                    phonework2.Value = temp;
                                    phonework2.Name = phonework2.LabelName;
                                    phonework2.Primary = 1;
                                    break;
                                case 0x07:
                                    phonehome.LabelName = "PhoneHome";
                                    phonehome.Value = temp;
                                    phonehome.Name = phonehome.LabelName;
                                    phonehome.Primary = 1;
                                    break;
                                case 0x11:
                                    phonehome2.LabelName = "PhoneHome2";
                                    phonehome2.Value = temp;
                                    phonehome2.Name = phonehome2.LabelName;
                                    phonehome2.Primary = 1;
                                    break;
                                case 0x08:
                                    mobile.LabelName = "Mobile";
                                    mobile.Value = temp;
                                    mobile.Name = mobile.LabelName;
                                    mobile.Primary = 1;
                                    break;
                                case 0x13:
                                    mobile2.LabelName = "Mobile2";
                                    mobile2.Value = temp;
                                    mobile2.Name = mobile2.LabelName;
                                    mobile2.Primary = 1;
                                    break;
                                case 0x12:
                                    phoneother.LabelName = "PhoneOther";
                                    phoneother.Value = temp;
                                    phoneother.Name = phoneother.LabelName;
                                    phoneother.Primary = 1;
                                    break;
                                case 0x14:
                                    homefax.LabelName = "Home Fax";
                                    homefax.Value = temp;
                                    homefax.Name = homefax.LabelName;
                                    homefax.Primary = 1;
                                    break;
                                case 0x03:
                                    workfax.LabelName = "Work Fax";
                                    workfax.Value = temp;
                                    workfax.Name = workfax.LabelName;
                                    workfax.Primary = 1;
                                    break;
                                case 0x52:
                                    DateTime tempbirth;
                                    // Dates are expected as day/month/year, such as "25/12/1990".
                                    // Text that does not parse leaves the value unchanged.
                                    if (DateTime.TryParseExact(temp, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out tempbirth))
                                    {
                                        birthday.Value = tempbirth;
                                    }
                                    break;
                                case 0x53:
                                    DateTime tempanniversary;
                                    if (DateTime.TryParseExact(temp, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out tempanniversary))
                                    {
                                        anniversary.Value = tempanniversary;
                                    }
                                    break;
                                case 0x56:
                                case 0xD6:
                                    // Every nickname entry is kept, including one whose text is
                                    // empty after trimming, because no emptiness check is made.
                                    ContactRecord.StringPropertyRecord sr = new ContactRecord.StringPropertyRecord();
                                    sr.Value = temp;
                                    this.nickNames.Add(sr);
                                    break;
                                case 0x4D:
                                    // The raw bytes are stored without the encoding step, because
                                    // tag 0x4D is not in the UTF-8 tag set.
                                    contact.Record.PictureData = bytes;
                                    break;
                            }
                        }

                    }
                    // Advances past the whole body, whether or not it was decoded.
                    start += childLength;
                    // For example, bodies of 10 and 20 bytes after the initial 7 give 7 + 13 + 23
                    // = 43. With a totalRecordLength of 40, the walk stops after the second
                    // property.
                    recordLength += 3 + childLength;
                    if (recordLength >= totalRecordLength)
                    {
                        break;
                    }

                }
                // Reached after either break. start is then just past the last full property or,
                // for a rejected length, just past that property's 3-byte prefix.
                AddDetail();
            }
            catch (Exception ex)
            {
                // Errors are reported only through Trace. The caller sees them only as an offset
                // that stopped early.
                Trace.WriteLine("wp Parse BBB Contact error:" + ex.Message);
            }
            // The caller can use this offset after the last consumed byte as the starting point
            // for the next record.
            return start;
        }

        /// <summary>
        /// Moves the filled holders into the contact's arrays. Address, email, organisation,
        /// website and phone entries are added only when they hold data.
        /// </summary>
        private void AddDetail()
        {
            // Without a contact nothing is copied, so the holders filled in this call stay as they
            // are for a later call.
            if (contact != null)
            {
                #region Addresses
                // An address is added if any of its parts is non-empty.
                if (!string.IsNullOrEmpty(home.Address) || !string.IsNullOrEmpty(home.City) || !string.IsNullOrEmpty(home.Country)
                    || !string.IsNullOrEmpty(home.Province) || !string.IsNullOrEmpty(home.Street) || !string.IsNullOrEmpty(home.PostalCode)
                    || !string.IsNullOrEmpty(home.POBox) || !string.IsNullOrEmpty(home.ExtendedData))
                {
                    // The holder itself is added, the same object that parsing writes to, not a
                    // copy.
                    this.address.Add(home);
                }
                if (!string.IsNullOrEmpty(work.Address) || !string.IsNullOrEmpty(work.City) || !string.IsNullOrEmpty(work.Country)
                    || !string.IsNullOrEmpty(work.Province) || !string.IsNullOrEmpty(work.Street) || !string.IsNullOrEmpty(work.PostalCode)
                    || !string.IsNullOrEmpty(work.POBox) || !string.IsNullOrEmpty(work.ExtendedData))
                {
                    this.address.Add(work);
                }
                // ToArray copies the list as it stands. Because the list is not cleared, entries
                // added by earlier calls on this instance are included.
                this.contact.Record.Addresses = this.address.ToArray();
                #endregion
                #region Emails
                if (!string.IsNullOrEmpty(email.Value))
                {
                    this.emails.Add(email);
                }
                contact.Record.Emails = this.emails.ToArray();
                #endregion
                #region Organizations
                // An organisation is added only with a company name. A job or title alone is
                // dropped.
                if (!string.IsNullOrEmpty(organization.Company))
                {
                    this.organizations.Add(organization);
                }
                contact.Record.Organizations = this.organizations.ToArray();
                #endregion
                #region Websites
                if (!string.IsNullOrEmpty(website.Value))
                {
                    this.websites.Add(website);
                }
                contact.Record.Websites = this.websites.ToArray();
                #endregion
                #region Phones
                // Phones are added in a fixed order: home, home2, work, work2, mobile, mobile2,
                // work fax, home fax, then other. The order in which their tags appeared does not
                // matter.
                if (!string.IsNullOrEmpty(phonehome.Value))
                {
                    this.phones.Add(phonehome);
                }
                if (!string.IsNullOrEmpty(phonehome2.Value))
                {
                    this.phones.Add(phonehome2);
                }
                if (!string.IsNullOrEmpty(phonework.Value))
                {
                    this.phones.Add(phonework);
                }
                if (!string.IsNullOrEmpty(phonework2.Value))
                {
                    this.phones.Add(phonework2);
                }
                if (!string.IsNullOrEmpty(mobile.Value))
                {
                    this.phones.Add(mobile);
                }
                if (!string.IsNullOrEmpty(mobile2.Value))
                {
                    this.phones.Add(mobile2);
                }
                if (!string.IsNullOrEmpty(workfax.Value))
                {
                    this.phones.Add(workfax);
                }
                if (!string.IsNullOrEmpty(homefax.Value))
                {
                    this.phones.Add(homefax);
                }
                if (!string.IsNullOrEmpty(phoneother.Value))
                {
                    this.phones.Add(phoneother);
                }
                contact.Record.PhoneNumbers = this.phones.ToArray();
                #endregion
                #region Dates
                // Birthdays on or before 1800-01-01 are dropped. Anniversaries are dropped only
                // when left at DateTime's default value.
                if (birthday.Value > new DateTime(1800, 1, 1))
                {
                    this.dates.Add(birthday);
                }
                if (anniversary.Value > new DateTime(1, 1, 1))
                {
                    this.dates.Add(anniversary);
                }
                contact.Record.Dates = this.dates.ToArray();
                #endregion
                // The account name and type are fixed strings, not values read from the record.
                contact.Record.AccountName = "BlackBerry";
                contact.Record.AccountType = "BlackBerry";
                // Both timestamps are the local time at parsing, not values taken from the record.
                contact.Record.CreateTime = DateTime.Now;
                contact.Record.ModifiedTime = DateTime.Now;
                // Replaces the empty array set in Record's getter with every nickname collected.
                contact.Record.NickNames = this.nickNames.ToArray();
            }
        }

        internal override T Data
        {
            // The as cast gives null when InnerContactRecord does not convert to T. It also gives
            // null when no contact has been parsed.
            get { return this.contact as T; }
        }
    }

    /// <summary>
    /// Pairs the serialization record with its group list. Both are created on first access, so a
    /// new instance needs no setup.
    /// </summary>
    class InnerContactRecord
    {
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord record;

        /// <summary>
        /// Groups are kept apart from Record, so consumers read them from Groups rather than from
        /// the serialization record.
        /// </summary>
        private List<ContactGroupRecord> groups;

        public InnerContactRecord()
        { }

        /// <summary>
        /// Created on first access with empty arrays for the fields this parser never fills, so
        /// consumers do not see null for them.
        /// </summary>
        public ZALRELIN.Device.WinPhone.Serialization.ContactRecord Record
        {
            get
            {
                // Checked on every access, so whichever caller reaches Record first, parsing or
                // AddDetail, creates the object.
                if (this.record == null)
                {
                    this.record = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord();
                    this.record.IMAddresses = new ContactRecord.IMAddressPropertyRecord[0];
                    this.record.Sips = new ContactRecord.NormalPropertyRecord[0];
                    this.record.Notes = new ContactRecord.StringPropertyRecord[0];
                    this.record.NickNames = new ContactRecord.StringPropertyRecord[0];
                }
                return this.record;
            }
        }

        public List<ContactGroupRecord> Groups
        {
            get
            {
                // Created on first access, so a contact with no group entries still returns an
                // empty list instead of null.
                if (this.groups == null)
                {
                    this.groups = new List<ContactGroupRecord>();
                }
                return this.groups;
            }
        }
    }
}
