/*
 * Defines the playlist packets. PlaylistQuery sends an action with one playlist node, and
 * PlaylistResponse returns the playlists as sibling <playlist> elements. Each playlist lists its
 * members as PlaylistItemNode entries: the media id is the text content and order is an attribute.
 * MediaIQQuery sends just an action under a namespace chosen by the caller.
 */
using System;
using ZALRELIN.Device.Android.Protocols;
using System.Xml.Serialization;
using ZALRELIN.Xml.Serialization;
using ZALRELIN.Serialization;
using System.ComponentModel;
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [Serializable]
    public class PlaylistQuery : IQQuery
    {
        public MediaAction action;

        [XmlElement("playlist")]
        public PlaylistResponse.PlaylistNode item;

        public PlaylistQuery(MediaAction action, PlaylistResponse.PlaylistNode item)
            : base("playlist")
        {
            this.action = action;
            this.item = item;
        }
    }

    [Serializable]
    public class PlaylistResponse : IQResponse
    {
        [XmlElement("playlist")]
        public PlaylistNode[] items;

        [Serializable]
        public class PlaylistNode
        {
            [XmlAttribute]
            public int id;
            [XmlAttribute]
            [DefaultValue(0)]
            public int oldid;

            public string name;
            /// <summary>
            /// With no XmlArray attribute, the list is wrapped in an element named after the field,
            /// &lt;members&gt;, with one &lt;item&gt; per entry.
            /// </summary>
            [XmlArrayItem(ElementName = "item")]
            public PlaylistItemNode[] members;
        }
    }

    /// <summary>
    /// For example, &lt;item id="…" order="2"&gt;15&lt;/item&gt; places media 15 second in the
    /// playlist.
    /// </summary>
    [Serializable]
    public class PlaylistItemNode : DataSubNode
    {
        [XmlAttribute]
        public int order;
        [XmlText]
        public int mediaid;
    }

    /// <summary>
    /// This generic query carries only an action and takes the namespace from its caller.
    /// </summary>
    [Serializable]
    public class MediaIQQuery : IQQuery
    {
        public MediaAction action;

        public MediaIQQuery(string ns, MediaAction action)
            : base(ns)
        {
            this.action = action;
        }
    }
}
