using System;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The device's backup service (mobilebackup2) over its DeviceLink framing: binary plist arrays
    /// whose first item names the message, each with a 4-byte big-endian length. File contents
    /// go raw in between: 4-byte big-endian lengths, then a one-byte code and the data.
    /// </summary>
    public class BackupService : Service
    {
        public const string ServiceName = "com.apple.mobilebackup2";

        /// <summary>
        /// Codes of the raw file blocks.
        /// </summary>
        public const byte CODE_SUCCESS = 0x00;
        public const byte CODE_ERROR_LOCAL = 0x06;
        public const byte CODE_ERROR_REMOTE = 0x0b;
        public const byte CODE_FILE_DATA = 0x0c;

        /// <summary>
        /// The text that stands for an empty parameter in DeviceLink messages.
        /// </summary>
        public const string EmptyParameterString = "___EmptyParameterString___";

        private const int DeviceLinkVersionMajor = 300;
        private static readonly double[] SupportedProtocolVersions = { 2.0, 2.1 };


        public BackupService(AMDevice device)
            : base(device, ServiceName)
        {
        }

        /// <summary>
        /// The service is started with the escrow bag when the device wants one (iOS 7 and
        /// later), so it can be used while the device is locked.
        /// </summary>
        protected override bool Start(Session session, bool sendEscrowBag)
        {
            return base.Start(session, sendEscrowBag || (this.id != null && this.id.NeedSendEscrowBag));
        }

        /// <summary>
        /// The name a backup gives the file at relativePath of domain: the SHA-1 of
        /// "domain-relativePath".
        /// </summary>
        public static string GetBackupFileId(string domain, string relativePath)
        {
            return MbdbFileParser.ComputeKey(domain, relativePath);
        }

        /// <summary>
        /// The DeviceLink version exchange, then the backup protocol's Hello. errorCode is the
        /// device's Hello error (0 when it was accepted).
        /// </summary>
        public bool VersionExchange(out int errorCode)
        {
            errorCode = -1;
            NSArray message;
            string name;
            if (!this.ReceiveMessage(out message, out name) || name != "DLMessageVersionExchange" || message.Count < 3)
            {
                Loger.WriteLine("mobilebackup2: no version exchange from the device", LogLevel.Error);
                return false;
            }
            long major = Convert.ToInt64(message[1]);
            if (major > DeviceLinkVersionMajor)
            {
                Loger.WriteLine(string.Format("mobilebackup2: DeviceLink version {0} is newer than {1}", major, DeviceLinkVersionMajor), LogLevel.Error);
                return false;
            }
            if (!this.SendBinaryPacket("DLMessageVersionExchange", "DLVersionsOk", (long)DeviceLinkVersionMajor))
            {
                return false;
            }
            if (!this.ReceiveMessage(out message, out name) || name != "DLMessageDeviceReady")
            {
                Loger.WriteLine("mobilebackup2: the device did not get ready", LogLevel.Error);
                return false;
            }

            NSDictionary hello = new NSDictionary();
            hello["MessageName"] = "Hello";
            hello["SupportedProtocolVersions"] = new NSArray(SupportedProtocolVersions);
            if (!this.SendMessage(hello))
            {
                return false;
            }
            if (!this.ReceiveMessage(out message, out name) || name != "DLMessageProcessMessage" || message.Count < 2)
            {
                return false;
            }
            NSDictionary response = message[1] as NSDictionary;
            if (response == null || response.TryGetString("MessageName") != "Response")
            {
                return false;
            }
            errorCode = response.TryGetValue("ErrorCode", -1);
            Loger.WriteLine(string.Format("mobilebackup2: protocol version {0}", response.TryGetValue("ProtocolVersion", 0.0)), LogLevel.Debug);
            return errorCode == 0;
        }

        /// <summary>
        /// Sends an operation request (Backup, Restore, ChangePassword, EraseDevice, Info) for the
        /// target device; sourceIdentifier names the backup's device when it is another one.
        /// </summary>
        public bool SendRequest(string request, string targetIdentifier, string sourceIdentifier, NSDictionary options)
        {
            NSDictionary message = new NSDictionary();
            message["MessageName"] = request;
            message["TargetIdentifier"] = targetIdentifier;
            if (!string.IsNullOrEmpty(sourceIdentifier))
            {
                message["SourceIdentifier"] = sourceIdentifier;
            }
            if (options != null)
            {
                message["Options"] = options;
            }
            return this.SendMessage(message);
        }

        /// <summary>
        /// Sends a DLMessageProcessMessage carrying the dictionary.
        /// </summary>
        public bool SendMessage(NSDictionary message)
        {
            return this.SendBinaryPacket("DLMessageProcessMessage", message);
        }

        /// <summary>
        /// Receives the next DeviceLink message; name is its first item.
        /// </summary>
        public bool ReceiveMessage(out NSArray message, out string name)
        {
            name = null;
            if (!this.ReceivePacket(out message) || message == null || message.Count == 0)
            {
                message = null;
                return false;
            }
            name = message[0] as string;
            return name != null;
        }

        /// <summary>
        /// Answers a device request: the status code, a text (or the empty parameter) and a
        /// value (an empty dictionary when null).
        /// </summary>
        public bool SendStatusResponse(int statusCode, string status, object value)
        {
            return this.SendBinaryPacket("DLMessageStatusResponse", (long)statusCode,
                string.IsNullOrEmpty(status) ? EmptyParameterString : status,
                value ?? new NSDictionary());
        }

        public bool SendDisconnect()
        {
            return this.SendBinaryPacket("DLMessageDisconnect", EmptyParameterString);
        }

        public bool SendRaw(byte[] data, int offset, int count)
        {
            return count == 0 || this.Socket.FixSizeSend(data, offset, count) == count;
        }

        public bool ReceiveRaw(byte[] buffer, int offset, int count)
        {
            return count == 0 || this.Socket.FixSizeReceive(buffer, offset, count) == count;
        }

        public bool SendUInt32(uint value)
        {
            return this.Send(value);
        }

        public bool ReceiveUInt32(out uint value)
        {
            return this.Receive(out value);
        }
    }
}
