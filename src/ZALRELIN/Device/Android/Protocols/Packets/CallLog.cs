/*
 * Defines the call log packets. CalllogQuery sends an action with one call log entry, and
 * CallQuery sends only an action under the "call" namespace. CallLogResponse returns entries as
 * sibling <calllog> elements. CallInMsgBody is a message body carrying a reduced entry with just
 * number and name.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using ZALRELIN.Settings;
using ZALRELIN.Xml.Serialization;
using ZALRELIN.Serialization;
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [Serializable]
    public class CalllogQuery : IQQuery
    {
        public MediaAction action;

        [XmlElement("calllog")]
        public CallLogNode item;

        public CalllogQuery(MediaAction action, CallLogNode node)
            : base("calllog")
        {
            this.action = action;
            this.item = node;
        }
    }

    [Serializable]
    public class CallQuery : IQQuery
    {
        public MediaAction action;
        public CallQuery(MediaAction action)
            : base("call")
        {
            this.action = action;
        }
    }

    [Serializable]
    public class CallLogResponse : IQResponse
    {
        [XmlElement("calllog")]
        public CallLogNode[] items;
    }

    [Serializable]
    public class CallLogNode
    {

        [XmlAttribute]
        public int id;

        /// <summary>
        /// With DefaultValue(0), XmlSerializer omits the oldid attribute whenever it is zero;
        /// contactid below follows the same rule.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int oldid;
        public string name;
        public string number;
        public long duration;

        public long time;
        public CallLogType type;

        [DefaultValue(0)]
        public int contactid;

    }


    /// <summary>
    /// The item type is the nested CalllogNode, not the top-level CallLogNode, so the message body
    /// only ever holds a number and a name.
    /// </summary>
    [Serializable]
    public class CallInMsgBody : MsgBody
    {
        public CallInAction action;
        [XmlElement("calllog")]
        public CalllogNode item;

        [Serializable]
        public class CalllogNode
        {
            public string number;
            public string name;
        }
    }

}
