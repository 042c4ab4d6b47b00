/*
 * Defines the contact group packets and the account list response. A ContactGroupQuery sends an
 * action with one group node under the namespace constant for contact groups. ContactGroupResponse
 * returns the groups as sibling <contactgroup> elements. ContactAccountResponse returns one
 * <account> element per account.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using ZALRELIN.Settings;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
     [Serializable]
    public class ContactGroupResponse : IQResponse
    {
        [XmlElement("contactgroup")]
        public ContactGroupNode[] items;
    }

     [Serializable]
     public class ContactGroupQuery : IQQuery
     {
         const string ContactNS = AndroidQuery.contactgroup;

         public MediaAction action;

         [XmlElement("contactgroup")]
         public ContactGroupNode item;

         public ContactGroupQuery(MediaAction action, ContactGroupNode item)
             : base(ContactNS)
         {
             this.action = action;
             this.item = item;
         }
     }

     [Serializable]
     public class ContactGroupNode
     {
         [XmlAttribute]
         public int id;

         /// <summary>
         /// oldid is dropped from the XML when it is 0. version and dirty below carry no
         /// DefaultValue, so they are always written, including zeros.
         /// </summary>
         [XmlAttribute]
         [DefaultValue(0)]
         public int oldid;

         public string name;

        public string note;

         public string systemid;
         public string accountname;
         public string accounttype;
         public string sourceid;
        public int version;
        public int dirty;

     }

     [Serializable]
     public class ContactAccountResponse : IQResponse
     {
         [XmlElement("account")]
         public AccountNode[] items;

         [Serializable]
         public class AccountNode
         {
             public string name;
             public string type;

             /// <summary>
             /// sync is a plain int element on each account entry.
             /// </summary>
             public int sync;
             
         }


     }

}
