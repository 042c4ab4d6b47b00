using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
    /// <summary>
    /// The XML codes are 1, 2 and 4, but Alarm's numeric value is 3, so for Alarm the number and
    /// the XML code are not the same.
    /// </summary>
    [Serializable]
    public enum RingTonetype {
        [XmlEnum("1")]
        Call = 0x0000000001,
        [XmlEnum("2")]
        SMS = 0x0000000002,
        [XmlEnum("4")]
        Alarm = 0x0000000003
    }
}
