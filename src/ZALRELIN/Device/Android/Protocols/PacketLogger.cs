/*
 * Direction tags for logged packets, plus delegate types for logging, for receiving XML nodes and
 * packets, and for switching to a new port.
 */
using System.Xml;

namespace ZALRELIN.Device.Android.Protocols
{
    internal enum PacketDirection
    {
        Error,
        Info,
        Send,
        Recv
    };

    internal delegate void PacketLogHandler(string value, PacketDirection dir);
    internal delegate void ReceiveNodeHandler(object sender, XmlElement Node);
    internal delegate void ReceivePacketHandler(object sender, XmlElement packet);

    internal delegate void ReplacePortHandler(object sender, int newPort);
}
