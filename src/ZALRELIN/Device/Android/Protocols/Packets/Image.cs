/*
 * Defines the media packets for images, video and audio. Each query type carries an action and a
 * single node under its media namespace. Each response returns an array of nodes as sibling
 * elements. Nodes expose id as an attribute and group their media under folder or category nodes,
 * whose id is an attribute and whose name is the element text.
 */
using System;
using ZALRELIN.Device.Android.Protocols;
using System.Xml.Serialization;
using System.ComponentModel;
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [Serializable]
    public class ImageQuery : IQQuery
    {
        public MediaAction action;

        [XmlElement("image")]
        public ImageNode item;

        public ImageQuery(MediaAction action, ImageNode item)
            : base("image")
        {
            this.action = action;
            this.item = item;
        }
    }

    [Serializable]
    public class VideoQuery : IQQuery
    {
        public MediaAction action;

        [XmlElement("video")]
        public VideoNode item;

        public VideoQuery(MediaAction action, VideoNode item)
            : base("video")
        {
            this.action = action;
            this.item = item;
        }
    }

    [Serializable]
    public class AudioQuery : IQQuery
    {
        public MediaAction action;
        
        /// <summary>
        /// Despite its plural name, this field holds a single audio node, written as one
        /// &lt;audio&gt; element.
        /// </summary>
        [XmlElement("audio")]
        public AudioNode items;


        public AudioQuery(MediaAction action, AudioNode items)
            : base("audio")
        {
            this.action = action;
            this.items = items;
        }
    }

    [Serializable]
    public class ImageResponse : IQResponse
    {
        [XmlElement("image")]
        public ImageNode[] items;
    }


    [Serializable]
    [XmlRoot("image")]
    public class ImageNode
    {
        /// <summary>
        /// The id is an XML attribute on &lt;image&gt;; the other members are child elements.
        /// </summary>
        [XmlAttribute("id")]
        public int id;

        public string path;

        public string name;

        [DefaultValue(0)]
        public long size;

        public MediaFolderNode folder;

        public ImageOrientation orientation;

        /// <summary>
        /// storeMedia is XmlIgnore, so it is set locally and never sent or received.
        /// </summary>
        [XmlIgnore]
        public StoreMedium storeMedia;

        /// <summary>
        /// addtime, lastmodified and size are omitted from the XML when they are 0.
        /// </summary>
        [XmlElement("addtime")]
        [DefaultValue(0)]
        public long addtime;

        [DefaultValue(0)]
        public long lastmodified;
        public string mimetype;
    }

    [Serializable]
    public class AudioResponse : IQResponse
    {
        [XmlElement("audio")]
        public AudioNode[] items;
    }

    [Serializable]
    [XmlRoot("audio")]
    public class AudioNode
    {
        [XmlAttribute("id")]
        public int id;
        public string name;
        public string path;
        [DefaultValue(0)]
        public long size;
        /// <summary>
        /// filesize has no DefaultValue, so it is always written, unlike size just above.
        /// </summary>
        public long filesize;
        [DefaultValue(0d)]
        public double duration;

        [XmlElement("addtime")]
        [DefaultValue(0)]
        public long addtime;

        [DefaultValue(0)]
        public long lastmodified;
        /// <summary>
        /// album, artist and genre are each written as an element whose id is an attribute and
        /// whose category name is the text.
        /// </summary>
        public MediaCategoryNode album;
        public MediaCategoryNode artist;
        public MediaCategoryNode genre;
        [DefaultValue(0)]
        public int year;
        public string mimetype;
    }

    /// <summary>
    /// XmlRoot names the root &lt;video&gt; only when this response is serialized as the top-level
    /// object; the items are still sibling &lt;video&gt; elements.
    /// </summary>
    [Serializable]
    [XmlRoot("video")]
    public class VideoResponse : IQResponse
    {
        [XmlElement("video")]
        public VideoNode[] items;
    }

    
    [Serializable]
    public class VideoNode
    {
        [XmlAttribute("id")]
        public int id;
        public string name;
        public string path;
        [DefaultValue(0d)]
        public double duration;

        [XmlElement("addtime")]
        [DefaultValue(0)]
        public long addtime;

        [DefaultValue(0)]
        public long lastmodified;
        public MediaFolderNode folder;

        public string resolution;
        [DefaultValue(0)]
        public long size;
        public string mimetype;
    }

    [Serializable]
    public class MediaCategoryNode
    {
        [XmlAttribute("id")]
        public int id;
       
        [XmlText]
        public string name;
    }

    [Serializable]
    public class MediaFolderNode
    {
        [XmlAttribute("id")]
        public int id;

        [XmlText]
        public string name;
    }
}
