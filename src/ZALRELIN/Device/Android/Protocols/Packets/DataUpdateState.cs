using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
    /// <summary>
    /// Add and Remove are written as the symbols "+" and "-".
    /// </summary>
    [Serializable]
    public enum DataUpdateState {
        /// <summary>
        /// No name is given, so XML writes the member name None.
        /// </summary>
        [XmlEnum]
        None = 0,
        [XmlEnum("+")]
        Add = 1,
        [XmlEnum("-")]
        Remove = 2
    }
}
