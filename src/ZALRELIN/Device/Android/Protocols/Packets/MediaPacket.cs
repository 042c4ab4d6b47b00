/*
 * Asks the device to scan a media path and receives back the scanned media record. The query wraps
 * the single path in a one-element array, so it is written as one <mediascanner> element with a
 * <path> child. The response holds one MediaNode that describes the file, including its album,
 * artist and genre.
 */
using System;
using ZALRELIN.Device.Android.Protocols;
using System.Xml.Serialization;
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [Serializable]
    public class MediaScanerQuery : IQQuery
    {
        [XmlElement("mediascanner")]
        public Mediascanner[] mediascanner;

        /// <summary>
        /// The constructor always produces exactly one entry, so the array's length is 1.
        /// </summary>
        public MediaScanerQuery(string path)
            : base("mediascanner")
        {
            MediaScanerQuery.Mediascanner t = new Mediascanner(path);
            mediascanner = new Mediascanner[] { t };
            
        }

        public struct Mediascanner
        {
            [XmlElement("path")]
            public string path;

            public Mediascanner(string path)
            {
                this.path = path;
            }
        }
    }

    [Serializable]
    public class MediaScanResponse : IQResponse
    {
        /// <summary>
        /// This is a single node rather than an array, so one scan response describes only one
        /// media item.
        /// </summary>
        public MediaNode mediascanner;

        [Serializable]
        public class MediaNode
        {
            public int id;
            public string name;
            public string path;

            public string mediatype;
            public long size;

            public long capturetime;

            [XmlElement("addtime")]
            public long addtime;

            public long lastmodified;

            public double duration;

            public string resolution;

            public int year;

            public MediaCategoryNode album;

            public MediaCategoryNode artist;

            public MediaCategoryNode genre;

        }
    }
}
