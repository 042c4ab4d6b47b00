/*
 * Defines the packets for device information, daemon version, account, wallpaper, storage, sound
 * and date-time settings. Queries pair an action with an optional settings node. Responses wrap
 * one node named after the setting. StorageInfoMsgBody is a message body that carries a media
 * mount state. In SoundSettingNode, only the three ringtone strings are serialized.
 */
using System;
using ZALRELIN.Device.Android.Protocols;
using System.Xml.Serialization;
using ZALRELIN.Xml.Serialization;

using ZALRELIN.Serialization;
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [Serializable]
    public class DeviceInfoQuery : IQQuery
    {
        public MediaAction action;

        public DeviceInfoQuery(MediaAction action)
            :base("deviceinfo")
        {
            this.action = action;
        }

        /// <summary>
        /// Lets the caller pick the namespace instead of "deviceinfo".
        /// </summary>
        public DeviceInfoQuery(MediaAction action, string ns)
            : base(ns)
        {
            this.action = action;
        }
    }

    [Serializable]
    public class DeviceinfoResponse : IQResponse
    {
        public DeviceInfoNode deviceinfo;
        [Serializable]
        public class DeviceInfoNode
        {
            public string manufacturer;
            public string brand;
            public string model;
            public string number;
            public string imei;
            public string bootloader;
            /// <summary>
            /// These fields use XML names that differ from their field names: baseband is read from
            /// &lt;radio&gt; and carrier from &lt;operator&gt;.
            /// </summary>
            [XmlElement("radio")]
            public string baseband;
            [XmlElement("operator")]
            public string carrier;
            public string osversion;
            public int heightpixels;
            public int widthpixels;

            public string locale;

            public string batterylevel;

            public int phoneroot;

            public int myroot;

            public string deviceid;

            public string googleaccount;
            public string processor;
            public string memtotal;
            public string memfree;
            public int sdk;

            public bool haspermanent;
        }
    }

    /// <summary>
    /// Although named as a packet, it derives from IQResponse and carries the daemon's version name
    /// and numeric version code.
    /// </summary>
    [Serializable]
    public class DaemonPacket : IQResponse
    {
        public Daemon daemon;

        [Serializable]
        public class Daemon
        {
            public string versionname;
            public int versioncode;
        }
    }
    /// <summary>
    /// This derives from IQQuery but declares no constructor and sets no namespace or action; it
    /// carries only an account element. Note that sync is a string here, whereas it is an int in
    /// ContactAccountResponse.AccountNode.
    /// </summary>
    [Serializable]
    public class AccountPacket : IQQuery
    {
        public Account account;

        [Serializable]
        public class Account
        {
            public string name;
            public string type;
            public string sync;
            public string label;
        }
    }
    [Serializable]
    public class WallpaperPacket : IQQuery
    {
        public string update;
    }

    /// <summary>
    /// Storage info response packet.
    /// </summary>
    [Serializable]
    public class StorageInfoResponse : IQResponse
    {
        /// <summary>
        /// Totals and available amounts are longs for internal memory, the SD card and an extra SD
        /// card. Each storage path comes with a flag saying whether it can be written.
        /// </summary>
        public StorageInfoNode storageinfo;
        [Serializable]
        public class  StorageInfoNode
        {
            public long memtotal;
            public long memavailable;
            public long sdtotal;
            public long sdavailable;
            public StorageType state;
            public string path;
            public bool pathcanwrite;
            public long sdexttotal;
            public long sdextavail;
            public string sdextpath;
            public bool sdextpathcanwrite;
        }
    }

    /// <summary>
    /// Storage info advise. 
    /// </summary>
    [Serializable]
    public class StorageInfoMsgBody : MsgBody
    {
        public Media media;

        /// <summary>
        /// The body carries only the mount state, nested under a &lt;media&gt; element.
        /// </summary>
        [Serializable]
        public struct Media
        {
            public MediaMountState state;
        }
    }

    [Serializable]
    public class SoundSettingResponse : IQResponse
    {
        [XmlElement("soundsetting")]
        public SoundSettingNode soundsetting;
    }

    [Serializable]
    public class SoundSettingQuery : IQQuery
    {
        public MediaAction action;
        public SoundSettingNode soundsetting;

        public SoundSettingQuery(MediaAction action, SoundSettingNode node)
            : base("soundsetting")
        {
            this.soundsetting = node;
            this.action = action; 
        }
    }

    [Serializable]
    public class SoundSettingNode
    {
        public string smsringtone;

        public string alarmringtone;

        public string callringtone;

        /// <summary>
        /// slientvibrate, ringervol, mediavol and ringvibrate are XmlIgnore, so a SoundSettingQuery
        /// sends only the ringtone strings and a response fills in only those.
        /// </summary>
        [XmlIgnore]
        public bool slientvibrate;

        [XmlIgnore]
        public int ringervol;

        [XmlIgnore]
        public int mediavol;

        [XmlIgnore]
        public bool ringvibrate;
   }

    [Serializable]
    public class DatetimeSettingResponse : IQResponse
    {
        [XmlElement("datetimesetting")]
        public DatetimeSettingNode datetimesetting;
        [Serializable]
        public class DatetimeSettingNode
        {
            /// <summary>
            /// The date and time are sent as separate long values, alongside the date format and
            /// the networktime flag.
            /// </summary>
            public DateTimeSettingFormat dateformat;
            public long date;
            public long time;
            public bool networktime;
        }
    }
}
