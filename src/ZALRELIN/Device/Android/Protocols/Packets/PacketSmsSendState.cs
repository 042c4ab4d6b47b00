using System;
using System.Xml.Serialization;


namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// Null shares the value 0 with None, so comparing values cannot tell them apart. Both "0" and
    /// "null" read back as 0.
    /// </summary>
    [Serializable]
    public enum PacketSmsSendState {
        [XmlEnum("0")]
        None = 0,
        [XmlEnum("1")]
        InBox = 1,
        [XmlEnum("2")]
        Sent = 2,
        [XmlEnum("3")]
        Draft = 3,
        [XmlEnum("4")]
        Pending = 4,
        [XmlEnum("5")]
        Fail = 5,
        [XmlEnum("6")]
        Sending = 6,
        [XmlEnum("null")]
        Null = 0,
    }

}
