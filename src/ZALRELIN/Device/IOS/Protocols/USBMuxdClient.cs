using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// One connection to the device multiplexer service (usbmuxd). Every message is a 16-byte
    /// little-endian header (length including the header, protocol version, message type, tag)
    /// followed by its body: a binary structure in protocol version 0, an XML property list in
    /// version 1. Plist replies are turned into the binary message types the callers read
    /// (RESULT, DEVICE_ADD, DEVICE_REMOVE); other plists stay PLIST messages.
    /// </summary>
    public class USBMuxdClient : IDisposable
    {
        private const int HeaderSize = 16;
        private const int LibUSBMuxVersion = 3;
        private const string ClientVersionString = "usbmuxd client 1.0";
        private const string ProgName = "ZALRELIN";

        private static int protocolVersion = 1;
        private static EndPoint endPoint = new IPEndPoint(IPAddress.Loopback, 27015);
        private static int lastTag;

        private AppleSocket socket;
        private readonly int receiveTimeout;

        public USBMuxdClient()
            : this(0)
        {
        }

        /// <summary>
        /// receiveTimeout is in milliseconds; 0 waits without limit.
        /// </summary>
        public USBMuxdClient(int receiveTimeout)
        {
            this.receiveTimeout = receiveTimeout;
        }

        ~USBMuxdClient()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }
        }

        /// <summary>
        /// The protocol version every new request is sent with: 1 sends property lists, 0 binary
        /// structures. Callers switch it when the service answers BADVERSION.
        /// </summary>
        public static int ProtocolVersion
        {
            get { return protocolVersion; }
            set { protocolVersion = value; }
        }

        /// <summary>
        /// Where the multiplexer service listens: 127.0.0.1:27015, the address the device service
        /// serves on the desktop.
        /// </summary>
        public static EndPoint EndPoint
        {
            get { return endPoint; }
            set { endPoint = value; }
        }

        public AppleSocket Socket
        {
            get { return this.socket; }
        }

        public int ReceiveTimeout
        {
            get { return this.receiveTimeout; }
        }

        public bool Connected
        {
            get { return this.socket != null && this.socket.Connected; }
        }

        /// <summary>
        /// Hands the socket over to the caller, who closes it; this client forgets it. After a
        /// successful Connect(deviceId, port) it is a plain pipe to the device port.
        /// </summary>
        public AppleSocket ReleaseSocket
        {
            get
            {
                AppleSocket s = this.socket;
                this.socket = null;
                return s;
            }
        }

        /// <summary>
        /// Opens a new connection to the service, closing any earlier one.
        /// </summary>
        public bool Connect()
        {
            this.Close();
            AppleSocket s = new AppleSocket(endPoint);
            s.Name = "usbmuxd";
            try
            {
                if (!s.Connect())
                {
                    s.Close();
                    return false;
                }
            }
            catch (SocketException ex)
            {
                Loger.WriteLine(string.Format("usbmuxd connect {0} failed: {1}", endPoint, ex.SocketErrorCode), LogLevel.NetError);
                s.Close();
                return false;
            }
            if (this.receiveTimeout > 0)
            {
                s.Stream.ReadTimeout = this.receiveTimeout;
            }
            this.socket = s;
            return true;
        }

        /// <summary>
        /// Asks the service for a connection to a TCP port of a device. On Ok the socket carries
        /// the device's data from then on (see ReleaseSocket).
        /// </summary>
        internal usbmuxd_result Connect(int deviceId, int port)
        {
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (!this.Connect())
                {
                    return usbmuxd_result.NotConnect;
                }
                if (!this.send_connect_packet(deviceId, port))
                {
                    this.Close();
                    return usbmuxd_result.WriteSocketFailed;
                }
                usbmuxd_result res;
                NSPropertyList resData;
                if (!this.usbmuxd_get_result(out res, out resData))
                {
                    this.Close();
                    return res == usbmuxd_result.Timeout ? usbmuxd_result.Timeout : usbmuxd_result.ReadSocketFailed;
                }
                if (res == usbmuxd_result.BADVERSION)
                {
                    // The other protocol version is tried once.
                    ProtocolVersion = ProtocolVersion == 1 ? 0 : 1;
                    continue;
                }
                if (res != usbmuxd_result.OK)
                {
                    this.Close();
                }
                return res;
            }
            this.Close();
            return usbmuxd_result.BADVERSION;
        }

        public void Close()
        {
            AppleSocket s = this.socket;
            if (s != null)
            {
                this.socket = null;
                s.Close();
            }
        }

        #region requests

        public bool send_listen_packet()
        {
            if (ProtocolVersion == 1)
            {
                return this.SendPlist(this.NewRequest("Listen"));
            }
            return this.SendMessage(usbmuxd_msgtype.LISTEN, new byte[0]);
        }

        /// <summary>
        /// Asks the service to end the listening connections it serves.
        /// </summary>
        public bool send_exit_listen_packet()
        {
            return this.SendPlist(this.NewRequest("ExitListen"));
        }

        public bool send_list_devices_packet()
        {
            return this.SendPlist(this.NewRequest("ListDevices"));
        }

        private bool send_connect_packet(int deviceId, int port)
        {
            // The port goes in network byte order in both protocol versions.
            ushort netPort = (ushort)(((port & 0xFF) << 8) | ((port >> 8) & 0xFF));
            if (ProtocolVersion == 1)
            {
                NSDictionary request = this.NewRequest("Connect");
                request["DeviceID"] = deviceId;
                request["PortNumber"] = (int)netPort;
                return this.SendPlist(request);
            }
            byte[] body = new byte[8];
            LEBitConverter.GetBytes((ulong)(uint)deviceId, body, 0, 4);
            LEBitConverter.GetBytes(netPort, body, 4, 2);
            return this.SendMessage(usbmuxd_msgtype.CONNECT, body);
        }

        /// <summary>
        /// Reads the pair record the service keeps for a device (the plist bytes).
        /// </summary>
        public bool usbmuxd_read_pair_record(string udid, out byte[] pairData)
        {
            pairData = null;
            NSDictionary request = this.NewRequest("ReadPairRecord");
            request["PairRecordID"] = udid;
            NSPropertyList reply;
            if (this.Exchange(request, out reply) == usbmuxd_result.OK && reply != null && reply.ContentDict != null)
            {
                pairData = reply.ContentDict.TryGetValue("PairRecordData", (byte[])null);
            }
            return pairData != null;
        }

        public bool usbmuxd_save_pair_record(string udid, byte[] pairData)
        {
            NSDictionary request = this.NewRequest("SavePairRecord");
            request["PairRecordID"] = udid;
            request["PairRecordData"] = pairData;
            NSPropertyList reply;
            return this.Exchange(request, out reply) == usbmuxd_result.OK;
        }

        public bool usbmuxd_delete_pair_record(string udid)
        {
            NSDictionary request = this.NewRequest("DeletePairRecord");
            request["PairRecordID"] = udid;
            NSPropertyList reply;
            return this.Exchange(request, out reply) == usbmuxd_result.OK;
        }

        /// <summary>
        /// Reads the system BUID the service pairs devices with.
        /// </summary>
        public bool usbmuxd_read_buid(out string buid)
        {
            buid = null;
            NSPropertyList reply;
            if (this.Exchange(this.NewRequest("ReadBUID"), out reply) == usbmuxd_result.OK && reply != null && reply.ContentDict != null)
            {
                buid = reply.ContentDict.TryGetString("BUID", null);
            }
            return !string.IsNullOrEmpty(buid);
        }

        /// <summary>
        /// Connects, sends one plist request and reads its reply.
        /// </summary>
        private usbmuxd_result Exchange(NSDictionary request, out NSPropertyList reply)
        {
            reply = null;
            if (!this.Connect())
            {
                return usbmuxd_result.NotConnect;
            }
            try
            {
                if (!this.SendPlist(request))
                {
                    return usbmuxd_result.WriteSocketFailed;
                }
                usbmuxd_result res;
                this.usbmuxd_get_result(out res, out reply);
                return res;
            }
            finally
            {
                this.Close();
            }
        }

        private NSDictionary NewRequest(string messageType)
        {
            NSDictionary request = new NSDictionary();
            request["MessageType"] = messageType;
            request["ClientVersionString"] = ClientVersionString;
            request["ProgName"] = ProgName;
            request["kLibUSBMuxVersion"] = LibUSBMuxVersion;
            return request;
        }

        #endregion

        #region packets

        private bool SendPlist(NSDictionary request)
        {
            return this.SendMessage(usbmuxd_msgtype.PLIST, new NSPropertyList(request).GetBytes(NSPropertyListFormat.Xml));
        }

        private bool SendMessage(usbmuxd_msgtype message, byte[] body)
        {
            AppleSocket s = this.socket;
            if (s == null)
            {
                return false;
            }
            int tag = Interlocked.Increment(ref lastTag);
            this.lastSentTag = tag;
            byte[] packet = new byte[HeaderSize + body.Length];
            LEBitConverter.GetBytes((ulong)(uint)packet.Length, packet, 0, 4);
            LEBitConverter.GetBytes((ulong)(uint)ProtocolVersion, packet, 4, 4);
            LEBitConverter.GetBytes((ulong)(uint)message, packet, 8, 4);
            LEBitConverter.GetBytes((ulong)(uint)tag, packet, 12, 4);
            Buffer.BlockCopy(body, 0, packet, HeaderSize, body.Length);
            bool ok = s.FixSizeSend(packet, 0, packet.Length) == packet.Length;
            if (ok)
            {
                s.Flush();
            }
            return ok;
        }

        private int lastSentTag;

        /// <summary>
        /// Reads the reply to the last request, skipping messages with another tag (events on a
        /// listening connection). A RESULT gives its number; any other plist reply (a device list,
        /// a pair record) counts as OK and is handed back in resData. Returns false when nothing
        /// could be read.
        /// </summary>
        internal bool usbmuxd_get_result(out usbmuxd_result result, out NSPropertyList resData)
        {
            resData = null;
            while (true)
            {
                usbmuxd_header header;
                byte[] packet;
                NSPropertyList prop;
                int length;
                usbmuxd_result res = this.receive_packet(out header, out packet, out prop, out length);
                if (res != usbmuxd_result.OK)
                {
                    result = res;
                    return false;
                }
                if (header.tag != this.lastSentTag)
                {
                    Loger.WriteLine(string.Format("usbmuxd: skipped message {0} with tag {1}, waiting for tag {2}", header.message, header.tag, this.lastSentTag), LogLevel.NetInfo);
                    continue;
                }
                resData = prop;
                if (header.message == usbmuxd_msgtype.RESULT)
                {
                    result = (packet != null && packet.Length >= 4)
                        ? (usbmuxd_result)(int)LEBitConverter.ToUInt32(packet, 0)
                        : usbmuxd_result.BadPacket;
                    return true;
                }
                if (header.message == usbmuxd_msgtype.PLIST && prop != null)
                {
                    result = usbmuxd_result.OK;
                    return true;
                }
                result = usbmuxd_result.BadPacket;
                return true;
            }
        }

        /// <summary>
        /// Reads one message. Plist messages are turned into their binary forms: "Result" into
        /// RESULT with the 4-byte number, "Attached" into DEVICE_ADD with a usbmuxd_device_record,
        /// "Detached" into DEVICE_REMOVE with the 4-byte device id; prop keeps the plist.
        /// </summary>
        internal usbmuxd_result receive_packet(out usbmuxd_header header, out byte[] packet, out NSPropertyList prop, out int packet_length)
        {
            header = new usbmuxd_header();
            packet = null;
            prop = null;
            packet_length = 0;

            AppleSocket s = this.socket;
            if (s == null)
            {
                return usbmuxd_result.NotConnect;
            }
            byte[] head = new byte[HeaderSize];
            int read = s.FixSizeReceive(head, 0, HeaderSize, this.receiveTimeout);
            if (read != HeaderSize)
            {
                return read < 0 && this.receiveTimeout > 0 && s.Connected ? usbmuxd_result.Timeout : usbmuxd_result.NotConnect;
            }
            header.length = (int)LEBitConverter.ToUInt32(head, 0);
            header.version = (int)LEBitConverter.ToUInt32(head, 4);
            header.message = (usbmuxd_msgtype)(int)LEBitConverter.ToUInt32(head, 8);
            header.tag = (int)LEBitConverter.ToUInt32(head, 12);

            int bodyLength = header.length - HeaderSize;
            if (bodyLength < 0 || bodyLength > AppleSocket.SOCKET_SEND_RECV_MAX_SIZE)
            {
                return usbmuxd_result.BadPacket;
            }
            packet_length = header.length;
            if (bodyLength > 0)
            {
                packet = new byte[bodyLength];
                if (s.FixSizeReceive(packet, 0, bodyLength, this.receiveTimeout) != bodyLength)
                {
                    packet = null;
                    return usbmuxd_result.NotConnect;
                }
            }

            if (header.message == usbmuxd_msgtype.PLIST && packet != null)
            {
                try
                {
                    prop = NSPropertyList.FromData(packet, NSPropertyListFormat.Xml);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("usbmuxd: bad plist message: ", ex);
                    return usbmuxd_result.BadPacket;
                }
                NSDictionary dict = prop.ContentDict;
                if (dict != null)
                {
                    switch (dict.TryGetString("MessageType"))
                    {
                        case "Result":
                            header.message = usbmuxd_msgtype.RESULT;
                            packet = LEBitConverter.GetBytes(dict.TryGetValue("Number", (int)usbmuxd_result.BadPacket));
                            break;
                        case "Attached":
                            {
                                NSDictionary props = dict.TryGetDict("Properties", NSDictionary.Empty);
                                usbmuxd_device_record record = new usbmuxd_device_record();
                                record.deviceId = dict.TryGetValue("DeviceID", 0);
                                record.productId = (ushort)props.TryGetValue("ProductID", 0);
                                record.serialNumber = props.TryGetValue("SerialNumber", string.Empty);
                                record.locationId = (int)(uint)props.TryGetValue("LocationID", 0L);
                                header.message = usbmuxd_msgtype.DEVICE_ADD;
                                packet = StructureToBytes(record);
                                break;
                            }
                        case "Detached":
                            header.message = usbmuxd_msgtype.DEVICE_REMOVE;
                            packet = BitConverter.GetBytes(dict.TryGetValue("DeviceID", 0));
                            break;
                    }
                }
            }
            return usbmuxd_result.OK;
        }

        private static byte[] StructureToBytes(object structure)
        {
            int size = Marshal.SizeOf(structure);
            byte[] data = new byte[size];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return data;
        }

        #endregion
    }
}
