using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets{
    #region queries

	[Serializable]
    public class BlockedNumberQuery : IQQuery {
        public MediaAction action;

        [XmlElement("blocked")]
        public BlockedNumberItem item;

        /// <summary>
        /// Sent under the "blocked" namespace with no paging parameters.
        /// </summary>
        public BlockedNumberQuery( MediaAction action,BlockedNumberItem node ) : base("blocked") {
            this.action = action;
            this.item = node;
        }

    }

    [Serializable]
    public class BlockedNumberResponse : IQResponse {
        [XmlElement("blocked")]
        public BlockedNumberItem[] items;
    }

    [Serializable]
    public class BlockedNumberItem {

        [XmlAttribute]
        public int id;

        /// <summary>
        /// Carries the previous id of the entry.
        /// </summary>
        [XmlAttribute]
        public int oldid;

        public string originalnumber;
        public string enumber;
    }

    #endregion

}
