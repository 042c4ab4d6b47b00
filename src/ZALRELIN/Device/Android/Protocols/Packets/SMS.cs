using System;
using System.Xml.Serialization;


namespace ZALRELIN.Device.Android.Protocols.Packets {
    /// <summary>
    /// None is written as an empty string.
    /// </summary>
    [Serializable]
    public enum SmsAction {
        [XmlEnum("")]
        None,
        [XmlEnum("added")]
        Added
    }

    /// <summary>
    /// Inbox is written as "0" and Outbox as "1", matching their values.
    /// </summary>
    [Serializable]
    public enum SmsDirection {
        [XmlEnum("0")]
        Inbox, 
        [XmlEnum("1")]
        Outbox
    }
}
