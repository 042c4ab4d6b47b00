// Stand-in phone (see iPhone.csproj): the framing the phone's services share. Lockdown, the app
// installer and the backup service send property lists behind a 4-byte big-endian length; the
// backup service's raw file blocks use the same big-endian numbers.
using System;
using System.IO;
using System.Text;
using Claunia.PropertyList;

namespace StandIn.Phone
{
	/// <summary>
	/// Reads and writes the length-prefixed property lists and big-endian numbers of one
	/// connection.
	/// </summary>
	internal class PlistStream
	{
		private const int MaxPacket = 0x8000000;
		private readonly Stream stream;

		public PlistStream(Stream stream)
		{
			this.stream = stream;
		}

		public Stream BaseStream
		{
			get { return this.stream; }
		}

		/// <summary>
		/// The next property list; null when the other side closed the connection.
		/// </summary>
		public NSObject Receive()
		{
			uint length;
			if (!this.TryReadUInt32(out length))
			{
				return null;
			}
			if (length > MaxPacket)
			{
				throw new InvalidDataException("Packet too large: " + length);
			}
			byte[] data = this.ReadExactly((int)length);
			return PropertyListParser.Parse(data);
		}

		public void SendXml(NSObject plist)
		{
			this.SendPacket(new UTF8Encoding(false).GetBytes(plist.ToXmlPropertyList()));
		}

		public void SendBinary(NSObject plist)
		{
			this.SendPacket(BinaryPropertyListWriter.WriteToArray(plist));
		}

		private void SendPacket(byte[] data)
		{
			byte[] packet = new byte[4 + data.Length];
			WriteUInt32(packet, 0, (uint)data.Length);
			Buffer.BlockCopy(data, 0, packet, 4, data.Length);
			this.stream.Write(packet, 0, packet.Length);
			this.stream.Flush();
		}

		public void WriteUInt32(uint value)
		{
			byte[] data = new byte[4];
			WriteUInt32(data, 0, value);
			this.stream.Write(data, 0, 4);
		}

		public void WriteRaw(byte[] data, int offset, int count)
		{
			this.stream.Write(data, offset, count);
		}

		public void Flush()
		{
			this.stream.Flush();
		}

		public uint ReadUInt32()
		{
			uint value;
			if (!this.TryReadUInt32(out value))
			{
				throw new EndOfStreamException();
			}
			return value;
		}

		private bool TryReadUInt32(out uint value)
		{
			value = 0;
			byte[] data = new byte[4];
			int read = 0;
			while (read < 4)
			{
				int n = this.stream.Read(data, read, 4 - read);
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
			value = ((uint)data[0] << 24) | ((uint)data[1] << 16) | ((uint)data[2] << 8) | data[3];
			return true;
		}

		public byte[] ReadExactly(int count)
		{
			byte[] data = new byte[count];
			ReadExactly(this.stream, data, 0, count);
			return data;
		}

		public static void ReadExactly(Stream stream, byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int n = stream.Read(buffer, offset, count);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				offset += n;
				count -= n;
			}
		}

		public static void WriteUInt32(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}
	}

	/// <summary>
	/// Typed reads from property-list dictionaries.
	/// </summary>
	internal static class Plist
	{
		public static string GetString(NSDictionary dict, string key)
		{
			NSObject value;
			if (dict != null && dict.TryGetValue(key, out value) && value is NSString)
			{
				return ((NSString)value).Content;
			}
			return null;
		}

		public static long GetLong(NSDictionary dict, string key, long defaultValue)
		{
			NSObject value;
			if (dict != null && dict.TryGetValue(key, out value) && value is NSNumber)
			{
				return ((NSNumber)value).ToLong();
			}
			return defaultValue;
		}

		public static double GetDouble(NSDictionary dict, string key, double defaultValue)
		{
			NSObject value;
			if (dict != null && dict.TryGetValue(key, out value) && value is NSNumber)
			{
				return ((NSNumber)value).ToDouble();
			}
			return defaultValue;
		}

		public static bool GetBool(NSDictionary dict, string key, bool defaultValue)
		{
			NSObject value;
			if (dict != null && dict.TryGetValue(key, out value) && value is NSNumber)
			{
				return ((NSNumber)value).ToBool();
			}
			return defaultValue;
		}

		public static byte[] GetData(NSDictionary dict, string key)
		{
			NSObject value;
			if (dict != null && dict.TryGetValue(key, out value) && value is NSData)
			{
				return ((NSData)value).Bytes;
			}
			return null;
		}

		public static NSDictionary GetDict(NSDictionary dict, string key)
		{
			NSObject value;
			if (dict != null && dict.TryGetValue(key, out value))
			{
				return value as NSDictionary;
			}
			return null;
		}

		public static NSDictionary Load(string path)
		{
			return File.Exists(path) ? PropertyListParser.Parse(File.ReadAllBytes(path)) as NSDictionary : null;
		}

		public static void SaveXml(NSObject plist, string path)
		{
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir))
			{
				Directory.CreateDirectory(dir);
			}
			File.WriteAllText(path, plist.ToXmlPropertyList(), new UTF8Encoding(false));
		}

		/// <summary>
		/// A deep copy (dictionaries and arrays are copied, leaves shared).
		/// </summary>
		public static NSObject Copy(NSObject value)
		{
			NSDictionary dict = value as NSDictionary;
			if (dict != null)
			{
				NSDictionary copy = new NSDictionary();
				foreach (var pair in dict)
				{
					copy[pair.Key] = Copy(pair.Value);
				}
				return copy;
			}
			NSArray array = value as NSArray;
			if (array != null)
			{
				NSArray copy = new NSArray();
				foreach (NSObject item in array)
				{
					copy.Add(Copy(item));
				}
				return copy;
			}
			return value;
		}
	}
}
