// Stand-in phone (see iPhone.csproj): the device multiplexer service (usbmuxd) on a TCP port of
// 127.0.0.1. Each message is a 16-byte little-endian header (length with the header, protocol
// version, message type, tag) and its body: a property list in version 1 (MessageType Listen,
// ListDevices, Connect, ReadPairRecord, SavePairRecord, DeletePairRecord, ReadBUID), binary
// structures in version 0 (LISTEN, CONNECT). Replies go in the request's version and tag.
// After a successful Connect the connection carries the port of one of the phones plugged in:
// lockdown (62078) or a service lockdown started.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Claunia.PropertyList;

namespace StandIn.Phone
{
	internal class MuxServer
	{
		private const int HeaderSize = 16;
		private const int MessageResult = 1;
		private const int MessageConnect = 2;
		private const int MessageListen = 3;
		private const int MessageDeviceAdd = 4;
		private const int MessagePlist = 8;

		private const int ResultOk = 0;
		private const int ResultBadCommand = 1;
		private const int ResultBadDevice = 2;
		private const int ResultConnectionRefused = 3;
		private const int ResultBadVersion = 6;

		private const int ProductId = 0x12A8;
		private const int LocationId = 0x14200000;

		private readonly List<Phone> phones;
		private readonly string pairRecordDir;
		private readonly TcpListener listener;
		private string systemBuid;

		/// <summary>
		/// The multiplexer of the phones; its pair records and system BUID are kept in
		/// dataDir/usbmuxd.
		/// </summary>
		public MuxServer(List<Phone> phones, string dataDir, int port)
		{
			this.phones = phones;
			this.pairRecordDir = Path.Combine(dataDir, "usbmuxd");
			this.listener = new TcpListener(IPAddress.Loopback, port);
		}

		public int Port
		{
			get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// The multiplexer's system BUID (usbmuxd/SystemConfiguration.plist), made once.
		/// </summary>
		public string SystemBuid
		{
			get
			{
				if (this.systemBuid == null)
				{
					string path = Path.Combine(this.pairRecordDir, "SystemConfiguration.plist");
					NSDictionary config = Plist.Load(path);
					this.systemBuid = Plist.GetString(config, "SystemBUID");
					if (string.IsNullOrEmpty(this.systemBuid))
					{
						this.systemBuid = Guid.NewGuid().ToString().ToUpperInvariant();
						config = new NSDictionary();
						config["SystemBUID"] = new NSString(this.systemBuid);
						Plist.SaveXml(config, path);
					}
				}
				return this.systemBuid;
			}
		}

		public void Start()
		{
			Directory.CreateDirectory(this.pairRecordDir);
			this.listener.Start();
			Thread thread = new Thread(this.AcceptLoop);
			thread.IsBackground = true;
			thread.Name = "usbmuxd accept";
			thread.Start();
		}

		/// <summary>
		/// Unplugs the phone: no new connections are taken.
		/// </summary>
		public void Stop()
		{
			this.listener.Stop();
		}

		private void AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = this.listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				client.NoDelay = true;
				Thread thread = new Thread(() => this.Serve(client));
				thread.IsBackground = true;
				thread.Name = "usbmuxd client";
				thread.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			try
			{
				using (client)
				{
					NetworkStream stream = client.GetStream();
					while (true)
					{
						byte[] header = new byte[HeaderSize];
						if (!TryRead(stream, header))
						{
							return;
						}
						int length = (int)ReadLE(header, 0);
						int version = (int)ReadLE(header, 4);
						int message = (int)ReadLE(header, 8);
						uint tag = ReadLE(header, 12);
						if (length < HeaderSize || length > 0x100000)
						{
							return;
						}
						byte[] body = new byte[length - HeaderSize];
						PlistStream.ReadExactly(stream, body, 0, body.Length);
						if (!this.Handle(stream, version, message, tag, body))
						{
							return;
						}
					}
				}
			}
			catch (IOException)
			{
				// The client went away.
			}
			catch (ThreadAbortException)
			{
				// The program ends.
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("usbmuxd: " + ex);
			}
		}

		/// <summary>
		/// Serves one request; false ends the connection's message loop (it has been handed to
		/// the phone, or is to be closed).
		/// </summary>
		private bool Handle(NetworkStream stream, int version, int message, uint tag, byte[] body)
		{
			if (version == 0)
			{
				switch (message)
				{
					case MessageListen:
						SendResult(stream, version, tag, ResultOk);
						this.SendAttached(stream, version);
						this.HoldListener(stream);
						return false;
					case MessageConnect:
						{
							int deviceId = (int)ReadLE(body, 0);
							int port = (body[4] << 8) | body[5];
							return this.Connect(stream, version, tag, deviceId, port);
						}
					default:
						SendResult(stream, version, tag, ResultBadCommand);
						return true;
				}
			}
			if (version != 1 || message != MessagePlist)
			{
				SendResult(stream, version, tag, ResultBadVersion);
				return true;
			}
			NSDictionary request = PropertyListParser.Parse(body) as NSDictionary;
			string type = Plist.GetString(request, "MessageType");
			switch (type)
			{
				case "Listen":
					SendResult(stream, version, tag, ResultOk);
					this.SendAttached(stream, version);
					this.HoldListener(stream);
					return false;
				case "ListDevices":
					{
						NSDictionary reply = new NSDictionary();
						NSArray list = new NSArray();
						foreach (Phone phone in this.phones)
						{
							list.Add(this.AttachedMessage(phone));
						}
						reply["DeviceList"] = list;
						SendPlist(stream, tag, reply);
						return true;
					}
				case "Connect":
					{
						int deviceId = (int)Plist.GetLong(request, "DeviceID", 0);
						int port = (int)Plist.GetLong(request, "PortNumber", 0);
						port = ((port & 0xFF) << 8) | ((port >> 8) & 0xFF);
						return this.Connect(stream, version, tag, deviceId, port);
					}
				case "ReadBUID":
					{
						NSDictionary reply = new NSDictionary();
						reply["BUID"] = new NSString(this.SystemBuid);
						SendPlist(stream, tag, reply);
						return true;
					}
				case "ReadPairRecord":
					{
						string path = this.PairRecordPath(Plist.GetString(request, "PairRecordID"));
						if (path == null || !File.Exists(path))
						{
							SendResult(stream, version, tag, ResultBadDevice);
							return true;
						}
						NSDictionary reply = new NSDictionary();
						reply["PairRecordData"] = new NSData(File.ReadAllBytes(path));
						SendPlist(stream, tag, reply);
						return true;
					}
				case "SavePairRecord":
					{
						string path = this.PairRecordPath(Plist.GetString(request, "PairRecordID"));
						byte[] data = Plist.GetData(request, "PairRecordData");
						if (path == null || data == null)
						{
							SendResult(stream, version, tag, ResultBadCommand);
							return true;
						}
						File.WriteAllBytes(path, data);
						SendResult(stream, version, tag, ResultOk);
						return true;
					}
				case "DeletePairRecord":
					{
						string path = this.PairRecordPath(Plist.GetString(request, "PairRecordID"));
						if (path == null || !File.Exists(path))
						{
							SendResult(stream, version, tag, ResultBadDevice);
							return true;
						}
						File.Delete(path);
						SendResult(stream, version, tag, ResultOk);
						return true;
					}
				default:
					SendResult(stream, version, tag, ResultBadCommand);
					return true;
			}
		}

		private string PairRecordPath(string udid)
		{
			if (string.IsNullOrEmpty(udid) || udid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || udid.Contains(".."))
			{
				return null;
			}
			return Path.Combine(this.pairRecordDir, udid + ".plist");
		}

		/// <summary>
		/// Connects the client to a port of the phone: lockdown, or a started service (taken by
		/// this connection). The phone side then runs on this thread until it ends.
		/// </summary>
		private bool Connect(NetworkStream stream, int version, uint tag, int deviceId, int port)
		{
			Phone phone = this.phones.Find(p => p.DeviceId == deviceId);
			if (phone == null)
			{
				SendResult(stream, version, tag, ResultBadDevice);
				return true;
			}
			if (port == Lockdown.Port)
			{
				SendResult(stream, version, tag, ResultOk);
				new Lockdown(phone).Serve(stream);
				return false;
			}
			string service = phone.TakeServicePort(port);
			if (service == null)
			{
				SendResult(stream, version, tag, ResultConnectionRefused);
				return true;
			}
			SendResult(stream, version, tag, ResultOk);
			Services.Serve(phone, service, stream);
			return false;
		}

		/// <summary>
		/// A listening connection stays open (the phone stays attached) until the client closes
		/// it.
		/// </summary>
		private void HoldListener(NetworkStream stream)
		{
			byte[] buffer = new byte[256];
			while (stream.Read(buffer, 0, buffer.Length) > 0)
			{
			}
		}

		private NSDictionary AttachedMessage(Phone phone)
		{
			NSDictionary properties = new NSDictionary();
			properties["ConnectionSpeed"] = new NSNumber(480000000);
			properties["ConnectionType"] = new NSString("USB");
			properties["DeviceID"] = new NSNumber(phone.DeviceId);
			properties["LocationID"] = new NSNumber(LocationId + phone.DeviceId);
			properties["ProductID"] = new NSNumber(ProductId);
			properties["SerialNumber"] = new NSString(phone.Udid);
			properties["USBSerialNumber"] = new NSString(phone.Udid);
			NSDictionary attached = new NSDictionary();
			attached["DeviceID"] = new NSNumber(phone.DeviceId);
			attached["MessageType"] = new NSString("Attached");
			attached["Properties"] = properties;
			return attached;
		}

		private void SendAttached(NetworkStream stream, int version)
		{
			foreach (Phone phone in this.phones)
			{
				if (version == 1)
				{
					SendPlist(stream, 0, this.AttachedMessage(phone));
					continue;
				}
				// usbmuxd_device_record: device id (4), product id (2), serial number (256),
				// padding (2), location id (4).
				byte[] record = new byte[4 + 2 + 256 + 2 + 4];
				WriteLE(record, 0, (uint)phone.DeviceId);
				record[4] = (byte)(ProductId & 0xFF);
				record[5] = (byte)(ProductId >> 8);
				byte[] serial = Encoding.ASCII.GetBytes(phone.Udid);
				Buffer.BlockCopy(serial, 0, record, 6, Math.Min(serial.Length, 255));
				WriteLE(record, 264, (uint)(LocationId + phone.DeviceId));
				SendMessage(stream, 0, MessageDeviceAdd, 0, record);
			}
		}

		private static void SendResult(NetworkStream stream, int version, uint tag, int result)
		{
			if (version == 1)
			{
				NSDictionary reply = new NSDictionary();
				reply["MessageType"] = new NSString("Result");
				reply["Number"] = new NSNumber(result);
				SendPlist(stream, tag, reply);
				return;
			}
			byte[] body = new byte[4];
			WriteLE(body, 0, (uint)result);
			SendMessage(stream, version, MessageResult, tag, body);
		}

		private static void SendPlist(NetworkStream stream, uint tag, NSDictionary plist)
		{
			SendMessage(stream, 1, MessagePlist, tag, new UTF8Encoding(false).GetBytes(plist.ToXmlPropertyList()));
		}

		private static void SendMessage(NetworkStream stream, int version, int message, uint tag, byte[] body)
		{
			byte[] packet = new byte[HeaderSize + body.Length];
			WriteLE(packet, 0, (uint)packet.Length);
			WriteLE(packet, 4, (uint)version);
			WriteLE(packet, 8, (uint)message);
			WriteLE(packet, 12, tag);
			Buffer.BlockCopy(body, 0, packet, HeaderSize, body.Length);
			lock (stream)
			{
				stream.Write(packet, 0, packet.Length);
				stream.Flush();
			}
		}

		private static bool TryRead(Stream stream, byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int n = stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0)
				{
					if (read == 0)
					{
						return false;
					}
					throw new EndOfStreamException();
				}
				read += n;
			}
			return true;
		}

		private static uint ReadLE(byte[] data, int offset)
		{
			return (uint)(data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16) | (data[offset + 3] << 24));
		}

		private static void WriteLE(byte[] data, int offset, uint value)
		{
			data[offset] = (byte)value;
			data[offset + 1] = (byte)(value >> 8);
			data[offset + 2] = (byte)(value >> 16);
			data[offset + 3] = (byte)(value >> 24);
		}
	}
}
