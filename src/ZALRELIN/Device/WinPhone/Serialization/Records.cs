using System;

namespace ZALRELIN.Device.WinPhone.Serialization
{
    /// <summary>
    /// A contact as the Windows Phone managers hold it: the names and times as fields, each kind
    /// of detail as an array of property records.
    /// </summary>
    class ContactRecord : DataRecord
    {
        public int Id;
        public string AccountName;
        public string AccountType;
        public string GivenName;
        public string MiddleName;
        public string FamilyName;
        public string FullName;
        public string FormalName;
        public byte[] PictureData;
        public string Picture;
        public string RingTone;
        public DateTime CreateTime;
        public DateTime ModifiedTime;
        public string Prefix;
        public string Suffix;
        public string GivenPronunciation;
        public string FamilyPronunciation;
        public string MiddlePronunciation;
        public bool Favorited;
        public GroupPropertyRecord[] Groups;
        public NormalPropertyRecord[] Emails;
        public NormalPropertyRecord[] PhoneNumbers;
        public IMAddressPropertyRecord[] IMAddresses;
        public AddressPropertyRecord[] Addresses;
        public OrganizationPropertyRecord[] Organizations;
        public NormalPropertyRecord[] Websites;
        public StringPropertyRecord[] NickNames;
        public StringPropertyRecord[] Notes;
        public NormalPropertyRecord[] Sips;
        public DatePropertyRecord[] Dates;

        /// <summary>
        /// Base of every detail of a contact; the id is the detail's own within the contact.
        /// </summary>
        internal class PropertyRecord : DataRecord
        {
            public int Id;
        }

        internal class GroupPropertyRecord : PropertyRecord
        {
            public int GroupId;
        }

        internal class StringPropertyRecord : PropertyRecord
        {
            public string Value;
        }

        internal class NamedPropertyRecord : PropertyRecord
        {
            public string Name;
        }

        internal class NormalPropertyRecord : NamedPropertyRecord
        {
            public string LabelName;
            public string Value;
            public int Primary;
        }

        internal class IMAddressPropertyRecord : NormalPropertyRecord
        {
            public string ServiceProvider;
        }

        internal class AddressPropertyRecord : NormalPropertyRecord
        {
            public string Country;
            public string Province;
            public string City;
            public string Street;
            public string Address;
            public string PostalCode;
            public string POBox;
            public string ExtendedData;
        }

        internal class OrganizationPropertyRecord : NormalPropertyRecord
        {
            public string Company;
            public string Department;
            public string Job;
            public string Title;
            public string Symbol;
            public string CompanyPronunciation;
            public string OfficeLocation;
        }

        internal class DatePropertyRecord : NamedPropertyRecord
        {
            public DateTime Value;
        }
    }

    class ContactGroupRecord : DataRecord
    {
        public int Id;
        public string Name;
        public string Note;
        public string AccountName;
        public string AccountType;
    }

    /// <summary>
    /// One call; Time is kept in UTC and Duration in seconds.
    /// </summary>
    class CalllogRecord : DataRecord
    {
        public int Id;
        public string UID;
        public string Number;
        public DateTime Time;
        public double Duration;
        public CallType CallType;
        public int ContactId;
        public string ContactName;
        public string Location;
        public bool Read;
    }

    /// <summary>
    /// One conversation with its messages; Time is the last message's, in UTC.
    /// </summary>
    class MsgThreadRecord : DataRecord
    {
        public int Id;
        public int MessageCount;
        public int UnReadCount;
        public bool AllRead;
        public string Snippet;
        public DateTime Time;
        public string[] Numbers;
        public string DisplayName;
        public MsgItemRecord[] Items;
    }

    /// <summary>
    /// One message; ThreadId is the Id of the thread it belongs to, Time is in UTC.
    /// </summary>
    class MsgItemRecord : DataRecord
    {
        public int Id;
        public string Number;
        public string Content;
        public SmsType SmsType;
        public DateTime Time;
        public SmsSendState SendState;
        public string ContactId;
        public int ThreadId;
        public bool Locked;
        public bool Read;
    }
}
