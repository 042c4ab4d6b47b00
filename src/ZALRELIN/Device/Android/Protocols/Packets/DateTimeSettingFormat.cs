using System;
using System.Xml.Serialization;


namespace ZALRELIN.Device.Android.Protocols.Packets {
    /// <summary>
    /// Values start at 1, and each XML code equals its number.
    /// </summary>
    [Serializable]
    public enum DateTimeSettingFormat {
        [XmlEnum("1")]
        normal = 1,
        [XmlEnum("2")]
        monthdayyear = 2,
        [XmlEnum("3")]
        daymonthyear = 3,
        [XmlEnum("4")]
        yearmonthday = 4
    }
}
