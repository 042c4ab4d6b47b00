using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ZALRELIN.Common;
using ZALRELIN.Serialization;
using System.ComponentModel;

namespace ZALRELIN.Device.Android.Protocols.Packets{
    #region queries

	[Serializable]
    public class BookmarkgQuery : IQQuery {
        public MediaAction action;

        [XmlElement("bookmark")]
        public BookmarkItem item;

        /// <summary>
        /// Sent under the "bookmark" namespace; the action chooses the operation on the item.
        /// </summary>
        public BookmarkgQuery( MediaAction action,BookmarkItem node ) : base("bookmark") {
            this.action = action;
            this.item = node;
        }

    }

    [Serializable]
    public class BookmarkResponse : IQResponse {
        [XmlElement("bookmark")]
        public BookmarkItem[] items;
    }

    [Serializable]
    public class BookmarkItem {

        [XmlAttribute]
        public int id;

        /// <summary>
        /// DefaultValue(0) lets the serializer leave out oldid when it is zero.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int oldid;

        public string title;
        public string url;
        [DefaultValue(0)]
        public int bookmark;
    }

    #endregion

}
