using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
    /// <summary>
    /// Each day is one bit, and its XML code is that bit in decimal. For example, thursday is 0x10
    /// and is written as "16".
    /// </summary>
    [Serializable]
    public enum AlarmRepeatType {
        [XmlEnum("1")]
        sunday = 0x0000001,
        [XmlEnum("2")]
        monday = 0x0000002,
        [XmlEnum("4")]
        tuesday = 0x0000004,
        [XmlEnum("8")]
        wednesday = 0x0000008,
        [XmlEnum("16")]
        thursday = 0x0000010,
        [XmlEnum("32")]
        friday = 0x0000020,
        [XmlEnum("64")]
        saturday = 0x0000040,
        [XmlEnum("128")]
        never = 0x0000080
    }
}
