/*
 * Defines the contact packets. ContactQuery either asks for a page of contacts or sends one
 * ContactNode with an action. ContactXmlQuery instead carries a Contact object that writes itself
 * into the XML element in Save. ContactResponse returns ContactNode entries, each holding several
 * repeated data lists. List items derive from DataSubNode, which gives every item an id, an oldid
 * and an update state as attributes. Zero or default values marked with DefaultValue are left out
 * of the output.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using ZALRELIN.Settings;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// The Contact is XmlIgnore and private, so it never passes through XmlSerializer's field
    /// handling; it reaches the XML only through the Save override.
    /// </summary>
    [Serializable]
    internal class ContactXmlQuery : IQQuery
    {
        const string ContactNS = AndroidQuery.contact;

        public MediaAction action;

        [XmlIgnore]
        private Contact item;

        public ContactXmlQuery(MediaAction action,Contact item)
            : base(ContactNS)
        {
            this.action = action;
            this.item = item;
        }

        /// <summary>
        /// base.Save runs first on the element, and item.Serialize then writes the contact into
        /// that same element, so the contact data follows whatever the base writes.
        /// </summary>
        public override void Save(System.Xml.XmlElement node)
        {
            base.Save(node);
            item.Serialize(node);
        }
    }

    [Serializable]
    class ContactQuery : IQQuery
    {
        const string ContactNS = AndroidQuery.contact;

        public MediaAction action;

        [XmlElement("contact")]
        public ContactResponse.ContactNode item;


        /// <summary>
        /// This is the paging form: pageSize goes to the base constructor and item stays null, so
        /// no &lt;contact&gt; element is sent.
        /// </summary>
        public ContactQuery(MediaAction action, int pageSize)
            : base(ContactNS, pageSize)
        {
            this.action = action;
        }


        /// <summary>
        /// This is the single-record form: it carries one node for the action to apply to, and no
        /// page size is passed.
        /// </summary>
        public ContactQuery(MediaAction action, ContactResponse.ContactNode item)
            : base(ContactNS)
        {
            this.action = action;
            this.item = item;
        }
    }


    [Serializable]
    public class ContactResponse : IQResponse
    {
        const string ContactNS = AndroidQuery.contact;

        /// <summary>
        /// Each contact becomes a sibling &lt;contact&gt; element with no wrapper.
        /// </summary>
        [XmlElement("contact")]
        public ContactNode[] items;

        [Serializable]
        [XmlRoot("contact")]
        public class ContactNode : DataSubNode
        {
            [XmlAttribute]
            public string sourceid;
            /// <summary>
            /// contactid, nameid, version, dirty and stared all use DefaultValue(0), so a zero
            /// value is dropped from the XML and reads back as zero.
            /// </summary>
            [DefaultValue(0)]
            public int contactid;
            [XmlKey]
            [DefaultValue(0)]
            public int nameid;
            [DefaultValue(0)]
            public int version;
            public string accountname;
            public string accounttype;
            public string name;
            public string familyname;
            public string givenname;
            public string middlename;
            public string prefix;
            public string suffix;
            public string phoneticfamily;
            public string phoneticmiddle;
            public string phoneticgiven;
            public string ringtone;
            public string icondata;
            public string icon;

            [DefaultValue(0)]
            public int dirty;
            [DefaultValue(0)]
            public int stared;

            /// <summary>
            /// Each kind of contact data gets its own wrapper element, such as &lt;number&gt; or
            /// &lt;email&gt;, with one &lt;item&gt; child per entry; a null array writes no
            /// wrapper.
            /// </summary>
            [XmlArray("number")]
            [XmlArrayItem(ElementName = "item")]
            public TextItem[] numbers;

            [XmlArray("email")]
            [XmlArrayItem(ElementName = "item")]
            public TextItem[] emails;

            [XmlArray(ElementName="im")]
            [XmlArrayItem(ElementName = "item")]
            public TextItem[] ims;

            [XmlArray(ElementName="groups")]
            [XmlArrayItem(ElementName = "item")]
            public GroupItem[] groups;

            [XmlArray(ElementName = "address")]
            [XmlArrayItem(ElementName = "item")]
            public AddressItem[] addresses;

            [XmlArray(ElementName = "organization")]
            [XmlArrayItem(ElementName = "item")]
            public OrganizationItem[] organizations;

            [XmlArray(ElementName = "nickname")]
            [XmlArrayItem(ElementName = "item")]
            public NamelessItem[] nicknames;

            [XmlArray(ElementName = "website")]
            [XmlArrayItem(ElementName = "item")]
            public NamelessItem[] websites;

            [XmlArray(ElementName = "note")]
            [XmlArrayItem(ElementName = "item")]
            public NamelessItem[] notes;

            [XmlArray(ElementName = "date")]
            [XmlArrayItem(ElementName = "item")]
            public TextItem[] dates;

            [XmlArray(ElementName = "sip")]
            [XmlArrayItem(ElementName = "item")]
            public TextItem[] sip;

               

        }

        /// <summary>
        /// The group id is the item's text content, for example &lt;item id="…"&gt;7&lt;/item&gt;
        /// for group 7, alongside the id attributes inherited from DataSubNode.
        /// </summary>
        [Serializable]
        public class GroupItem : DataSubNode
        {
            [XmlText]
            public int groupid;
        }

        [Serializable]
        public class AddressItem : DataSubNode
        {
            [XmlAttribute]
            public string name;
            public string address;
            public string street;
            public string city;
            public string province;
            public string country;
            public string postcode;
            public string pobox;
            public string neighborhood;
        }

        [Serializable]
        [XmlRoot("item")]
        public class NamelessItem : DataSubNode
        {
            [XmlText]
            public string value;
        }

        /// <summary>
        /// name and primary are attributes and value is the element text. primary has no
        /// DefaultValue, so it is always written, including as 0.
        /// </summary>
        [Serializable]
        [XmlRoot("item")]
        public class TextItem : DataSubNode
        {
            [XmlAttribute]
            public string name;
            [XmlText]
            public string value;
            [XmlAttribute]
            public int primary;
        }

        [Serializable]
        public class OrganizationItem : DataSubNode
        {

            [XmlAttribute]
            public string name;
            public string company;
            public string title;
            public string department;
            public string jobdescription;
            public string symbol;
            public string phoneticname;
            public string officelocation;
            
        }
    }

    /// <summary>
    /// Base type for every repeated contact, playlist and calendar item. state is omitted when it
    /// equals DataUpdateState.None, and oldid is omitted when it is 0; id is always written.
    /// </summary>
    [Serializable]
    public class DataSubNode
    {
        [XmlAttribute]
        [XmlKey]
        public int id;
        [XmlAttribute]
        [DefaultValue(0)]
        public int oldid;
        [XmlAttribute]
        [DefaultValue(DataUpdateState.None)]
        public DataUpdateState state;
    }
}
