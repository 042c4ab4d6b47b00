using System;
using System.Xml.Serialization;


namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// This is the only member. It is written as "1", even though its numeric value is 0.
    /// </summary>
    [Serializable]
    public enum ConfirmOnPhoneType
    {
        [XmlEnum("1")]
        ElevationRoot
    }
}
