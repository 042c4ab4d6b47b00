using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
    [Collection("usbmuxd")]
    public class IOSProtocolTests
    {
        /// <summary>
        /// The test plays usbmuxd (16-byte little-endian header, XML plist body) and then, on the
        /// same connection, lockdownd (4-byte big-endian length, XML plist).
        /// </summary>
        [Fact]
        public void LockdownRequestGoesThroughUsbmuxdConnect()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            EndPoint saved = USBMuxdClient.EndPoint;
            USBMuxdClient.EndPoint = listener.LocalEndpoint;
            NSDictionary connectRequest = null;
            List<NSDictionary> lockdownRequests = new List<NSDictionary>();
            Thread server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    byte[] header = ReadExactly(stream, 16);
                    int length = BitConverter.ToInt32(header, 0);
                    int tag = BitConverter.ToInt32(header, 12);
                    connectRequest = NSPropertyList.FromData(ReadExactly(stream, length - 16)).ContentDict;

                    NSDictionary result = new NSDictionary();
                    result["MessageType"] = "Result";
                    result["Number"] = 0;
                    byte[] body = new NSPropertyList(result).GetBytes(NSPropertyListFormat.Xml);
                    stream.Write(BitConverter.GetBytes(16 + body.Length), 0, 4);
                    stream.Write(BitConverter.GetBytes(1), 0, 4);
                    stream.Write(BitConverter.GetBytes(8), 0, 4);
                    stream.Write(BitConverter.GetBytes(tag), 0, 4);
                    stream.Write(body, 0, body.Length);

                    for (int i = 0; i < 2; i++)
                    {
                        NSDictionary request = NSPropertyList.FromData(ReadExactly(stream, BEBitConverter.ToInt32(ReadExactly(stream, 4), 0))).ContentDict;
                        lockdownRequests.Add(request);
                        NSDictionary reply = new NSDictionary();
                        reply["Request"] = request.TryGetString("Request");
                        if (i == 0)
                        {
                            reply["Type"] = "com.apple.mobile.lockdown";
                        }
                        else
                        {
                            reply["Value"] = "Test iPhone";
                        }
                        byte[] data = new NSPropertyList(reply).GetBytes(NSPropertyListFormat.Xml);
                        stream.Write(BEBitConverter.GetBytes((uint)data.Length), 0, 4);
                        stream.Write(data, 0, data.Length);
                    }
                }
            });
            server.IsBackground = true;
            server.Start();
            try
            {
                using (LockdownClient lockdown = new LockdownClient(new AMDeviceId(7, 0x12a8, "0123456789abcdef", 0)))
                {
                    Assert.Equal(LockdownErrorCode.Success, lockdown.Connect());
                    object value;
                    Assert.Equal(LockdownErrorCode.Success, lockdown.GetValue(null, "DeviceName", out value));
                    Assert.Equal("Test iPhone", value);
                }
                Assert.True(server.Join(5000));
            }
            finally
            {
                USBMuxdClient.EndPoint = saved;
                listener.Stop();
            }

            Assert.Equal("Connect", connectRequest.TryGetString("MessageType"));
            Assert.Equal(7, connectRequest.TryGetValue("DeviceID", 0));
            // The lockdown port 62078 goes in network byte order.
            Assert.Equal(0x7EF2, connectRequest.TryGetValue("PortNumber", 0));
            Assert.Equal("QueryType", lockdownRequests[0].TryGetString("Request"));
            Assert.Equal("GetValue", lockdownRequests[1].TryGetString("Request"));
            Assert.Equal("DeviceName", lockdownRequests[1].TryGetString("Key"));
        }

        /// <summary>
        /// A Manifest.mbdb written by hand (header, one record with big-endian fields) is read
        /// with its key computed from domain and path.
        /// </summary>
        [Fact]
        public void MbdbRecordIsParsedWithItsComputedKey()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mbdb-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "Manifest.mbdb");
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(new byte[] { 0x6D, 0x62, 0x64, 0x62, 0x05, 0x00 }, 0, 6);
                    WriteString(ms, "HomeDomain");
                    WriteString(ms, "Library/SMS/sms.db");
                    WriteString(ms, null);
                    WriteString(ms, null);
                    WriteString(ms, null);
                    Write(ms, BEBitConverter.GetBytes((ushort)0x81A4));
                    Write(ms, new byte[4]);
                    Write(ms, BEBitConverter.GetBytes(42u));
                    Write(ms, BEBitConverter.GetBytes(501u));
                    Write(ms, BEBitConverter.GetBytes(501u));
                    Write(ms, BEBitConverter.GetBytes(1500000000u));
                    Write(ms, BEBitConverter.GetBytes(1500000000u));
                    Write(ms, BEBitConverter.GetBytes(1400000000u));
                    Write(ms, BEBitConverter.GetBytes(123456UL));
                    ms.WriteByte(3);
                    ms.WriteByte(0);
                    File.WriteAllBytes(path, ms.ToArray());
                }

                MbdbFileParser parser = new MbdbFileParser(path);

                Assert.Single(parser.Files);
                MBFileRecord record = parser.Files["3d0d7e5fb2ce288813306e4d4636395e047a3d28"];
                Assert.Equal("HomeDomain", record.Domain);
                Assert.Equal("Library/SMS/sms.db", record.Path);
                Assert.Equal(MbdbFileType.File, record.FileType);
                Assert.Equal(123456L, record.FileLength);
                Assert.Equal(42u, record.inode);
                Assert.Equal(MbdbProtectionClass.AccessAfterFirstUserAuth, record.ProtectionClass);
                Assert.Equal("/var/mobile/Library/SMS/sms.db", record.FullName);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static void WriteString(Stream stream, string value)
        {
            if (value == null)
            {
                Write(stream, new byte[] { 0xFF, 0xFF });
                return;
            }
            byte[] data = Encoding.UTF8.GetBytes(value);
            Write(stream, BEBitConverter.GetBytes((ushort)data.Length));
            Write(stream, data);
        }

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }
    }
}
