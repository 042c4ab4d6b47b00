using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
    /// <summary>
    /// XML text is the member name, notify or chat.
    /// </summary>
    [Serializable]
    public enum MsgPacketType {
        notify, 
        chat
    }
    public delegate void MsgResponseEventHandler(object sender, MsgResponseEventArgs args);
    /// <summary>
    /// Capitalized members are aliases of the lowercase ones, so only the values 0 to 3 exist.
    /// </summary>
    [Serializable]
    public enum MsgResponseType {
        error, 
        notify, 
        cancelled, 
        timeout, 
        Error = error,
        Notify = notify,
        Cancelled = cancelled,
        Timeout = timeout
    }
}
