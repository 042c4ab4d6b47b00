/*
 * Exposes a contact record through the IWhatsappContactItem and IContact2 properties.
 * BaseWhatsappContactItem wraps a BaseWhatsappContactRecord held by its DataItem base. It forwards
 * id, uid, account id, phone number, state text and time, the sort fields and the name fields
 * straight to the record's fields. The other IContact2 members and Save throw
 * NotSupportedException, so callers must stick to the forwarded properties.
 */
using System;
using System.Data.SQLite;
using System.Media;
using System.Drawing.Imaging;

using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// T must be a BaseWhatsappContactRecord with a parameterless constructor; every supported
    /// property reads and writes this.Record, and the item declares no fields of its own.
    /// </summary>
    public class BaseWhatsappContactItem<T> : DataItem<T>, IWhatsappContactItem where T : BaseWhatsappContactRecord, new()
    {
        #region Constructors
        public BaseWhatsappContactItem()
		{
		}
        /// <summary>
        /// Hands the record to the DataItem base; the properties below reach it through
        /// this.Record.
        /// </summary>
        public BaseWhatsappContactItem(T record)
            : base(record)
        {
        }
        #endregion Constructors
        #region IWhatsappContactItem 成员

        /// <summary>
        /// Forwarding properties do no checks, so null or empty strings are stored and returned as
        /// given.
        /// </summary>
        public int Id {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        public string UID {
            get { return this.Record.uid; }
            set { this.Record.uid = value; }
        }

        public string WhatsappID {
            get { return this.Record.whatsappid ; }
            set { this.Record.whatsappid = value; }
        }

        public string PhoneNumber {
            get { return this.Record.phonenumber; }
            set { this.Record.phonenumber = value; }
        }

        public string StateText {
            get { return this.Record.statetext; }
            set { this.Record.statetext = value; }
        }

        public DateTime CreateStateTime {
            get { return this.Record.createstatetime; }
            set { this.Record.createstatetime = value; }
        }

        /// <summary>
        /// SortSign is backed by sortorder; the names differ but it is the same value.
        /// </summary>
        public int SortSign {
            get { return this.Record.sortorder; }
            set { this.Record.sortorder = value; }
        }

        public string SortSectionTitle {
            get { return this.Record.sortsectiontitle; }
            set { this.Record.sortsectiontitle = value; }
        }
        #endregion

        #region IContact2 成员

        /// <summary>
        /// Throws on both get and set, like most IContact2 members here; code that walks every
        /// contact property must catch NotSupportedException or skip these.
        /// </summary>
        public string MaidenName {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// List-valued members such as this one have only a getter, and it throws, so none of them
        /// can be enumerated.
        /// </summary>
        public IContactIMPropertyList SocialProfiles {
            get { throw new NotSupportedException(); }
        }

        public IContactNormalPropertyList RelatedNames {
            get { throw new NotSupportedException(); }
        }

        public string GivenName {
            get { return this.Record.givenname; }
            set { this.Record.givenname = value; }
        }

        /// <summary>
        /// Reads give an empty string, never null, but any write throws, so copying a contact into
        /// this item must skip MiddleName.
        /// </summary>
        public string MiddleName {
            get { return string.Empty; }
            set { throw new NotSupportedException(); }
        }

        public string FamilyName {
            get { return this.Record.familyname; }
            set { this.Record.familyname = value; }
        }

        /// <summary>
        /// FullName and FormalName share the fullname field: setting FormalName to "A B" makes
        /// FullName read "A B" too.
        /// </summary>
        public string FullName {
            get { return this.Record.fullname; }
            set { this.Record.fullname = value; }
        }

        public string FormalName {
            get { return this.Record.fullname; }
            set { this.Record.fullname = value; }
        }

        public byte[] PictureData {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string Picture {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string RingTone {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Unlike CreateStateTime, which is backed by createstatetime, CreateTime and ModifiedTime
        /// have no backing field and throw.
        /// </summary>
        public DateTime CreateTime {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public DateTime ModifiedTime {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string Prefix
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string Suffix
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string GivenPronunciation
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string FamilyPronunciation
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string MiddlePronunciation
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool Favorited
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public IContactGroupPropertyList Groups
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The single PhoneNumber string is supported, but the PhoneNumbers list throws.
        /// </summary>
        public IContactNormalPropertyList PhoneNumbers
        {
            get { throw new NotSupportedException(); }
        }

        public IContactNormalPropertyList Emails
        {
            get { throw new NotSupportedException(); }
        }

        public IContactIMPropertyList IMAddresses
        {
            get { throw new NotSupportedException(); }
        }

        public IContactAddressPropertyList Addresses
        {
            get { throw new NotSupportedException(); }
        }

        public IContactOrganizationPropertyList Organizations
        {
            get { throw new NotSupportedException(); }
        }

        public IContactNormalPropertyList Websites
        {
            get { throw new NotSupportedException(); }
        }

        public IContactStringPropertyList NickNames
        {
            get { throw new NotSupportedException(); }
        }

        public IContactStringPropertyList Notes
        {
            get { throw new NotSupportedException(); }
        }

        public IContactDatePropertyList Dates
        {
            get { throw new NotSupportedException(); }
        }

        public IContactNormalPropertyList Sips
        {
            get { throw new NotSupportedException(); }
        }

        public string AccountName
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string AccountType
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        #endregion

        /// <summary>
        /// Save throws, so changes made through these properties stay in the record object.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Plain field holder: the item maps sortorder to SortSign and fullname to both FullName and
    /// FormalName, and its other forwarded fields by matching names.
    /// </summary>
    public class BaseWhatsappContactRecord : DataRecord
    {
        public int id;
        public int sortorder;
        /// <summary>
        /// A DateTime, returned and set unchanged through CreateStateTime.
        /// </summary>
        public DateTime createstatetime;
        public string statetext;
        public string fullname;
        public string givenname;
        public string familyname;
        public string uid;
        public string phonenumber;
        public string label;
        public string searchtoken;
        public string sortsectiontitle;
        public string whatsappid;
    }
}
