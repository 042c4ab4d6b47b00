using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using PL = Claunia.PropertyList;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Parses and writes property-list bytes through plist-cil and converts between its object
	/// tree and the plain values held in NSDictionary and NSArray: string, bool, long, double,
	/// DateTime (UTC), byte[], NSUID, NSDictionary and NSArray. Reading detects the format from
	/// the data itself (a "bplist" header means binary, otherwise XML), so a caller that expects
	/// one format still reads the other. In XML a UID is written, as Apple does, as a dictionary
	/// holding only the integer "CF$UID", and such a dictionary reads back as an NSUID.
	/// </summary>
	internal static class PListCodec
	{
		private const string UidKey = "CF$UID";

		public static object Parse(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (count <= 0)
			{
				throw new InvalidDataException("The property list is empty.");
			}
			return FromPList(PL.PropertyListParser.Parse(data, offset, count));
		}

		public static object Parse(Stream stream)
		{
			using (MemoryStream mem = new MemoryStream())
			{
				stream.CopyTo(mem);
				return Parse(mem.GetBuffer(), 0, (int)mem.Length);
			}
		}

		public static object ParseFile(string path)
		{
			byte[] data = File.ReadAllBytes(path);
			return Parse(data, 0, data.Length);
		}

		/// <summary>
		/// Binary for Binary; XML (UTF-8, no byte-order mark) for Xml and Default.
		/// </summary>
		public static byte[] GetBytes(object root, NSPropertyListFormat format)
		{
			if (root == null)
			{
				throw new ArgumentNullException("root", "A property list needs a root value.");
			}
			if (format == NSPropertyListFormat.Binary)
			{
				return PL.BinaryPropertyListWriter.WriteToArray(ToPList(root, false));
			}
			string xml = ToPList(root, true).ToXmlPropertyList();
			return new UTF8Encoding(false).GetBytes(xml);
		}

		public static void Save(object root, Stream stream, NSPropertyListFormat format)
		{
			byte[] data = GetBytes(root, format);
			stream.Write(data, 0, data.Length);
		}

		public static void Save(object root, string path, NSPropertyListFormat format)
		{
			File.WriteAllBytes(path, GetBytes(root, format));
		}

		private static object FromPList(PL.NSObject obj)
		{
			if (obj == null)
			{
				return null;
			}
			PL.NSDictionary dict = obj as PL.NSDictionary;
			if (dict != null)
			{
				PL.NSObject uid;
				if (dict.Count == 1 && dict.TryGetValue(UidKey, out uid) && uid is PL.NSNumber && ((PL.NSNumber)uid).isInteger())
				{
					return new NSUID(((PL.NSNumber)uid).ToLong());
				}
				NSDictionary result = new NSDictionary();
				foreach (var pair in dict)
				{
					result[pair.Key] = FromPList(pair.Value);
				}
				return result;
			}
			PL.NSArray array = obj as PL.NSArray;
			if (array != null)
			{
				NSArray result = new NSArray();
				foreach (PL.NSObject item in array)
				{
					result.Add(FromPList(item));
				}
				return result;
			}
			PL.NSSet set = obj as PL.NSSet;
			if (set != null)
			{
				NSArray result = new NSArray();
				foreach (PL.NSObject item in set.AllObjects())
				{
					result.Add(FromPList(item));
				}
				return result;
			}
			PL.NSString str = obj as PL.NSString;
			if (str != null)
			{
				return str.Content;
			}
			PL.NSNumber number = obj as PL.NSNumber;
			if (number != null)
			{
				if (number.isBoolean())
				{
					return number.ToBool();
				}
				if (number.isInteger())
				{
					return number.ToLong();
				}
				return number.ToDouble();
			}
			PL.NSData data = obj as PL.NSData;
			if (data != null)
			{
				return data.Bytes;
			}
			PL.NSDate date = obj as PL.NSDate;
			if (date != null)
			{
				DateTime d = date.Date;
				return d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : DateTime.SpecifyKind(d, DateTimeKind.Utc);
			}
			PL.UID u = obj as PL.UID;
			if (u != null)
			{
				return new NSUID((long)u.ToUInt64());
			}
			throw new InvalidDataException("Unsupported property-list object " + obj.GetType().Name + ".");
		}

		/// <summary>
		/// Null entries are left out: a property list has no null value.
		/// </summary>
		private static PL.NSObject ToPList(object value, bool xml)
		{
			if (value is string)
			{
				return new PL.NSString((string)value);
			}
			if (value is bool)
			{
				return new PL.NSNumber((bool)value);
			}
			if (value is NSUID)
			{
				NSUID uid = (NSUID)value;
				if (xml)
				{
					PL.NSDictionary d = new PL.NSDictionary();
					d.Add(UidKey, new PL.NSNumber(uid.Value));
					return d;
				}
				return new PL.UID((ulong)uid.Value);
			}
			if (value is byte[])
			{
				return new PL.NSData((byte[])value);
			}
			if (value is DateTime)
			{
				return new PL.NSDate(((DateTime)value).ToUniversalTime());
			}
			if (value is Enum)
			{
				return new PL.NSNumber(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			if (value is char)
			{
				return new PL.NSString(value.ToString());
			}
			if (value is IConvertible)
			{
				switch (((IConvertible)value).GetTypeCode())
				{
					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
						return new PL.NSNumber(Convert.ToInt64(value, CultureInfo.InvariantCulture));
					case TypeCode.UInt64:
						return new PL.NSNumber(unchecked((long)(ulong)value));
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
						return new PL.NSNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture));
				}
			}
			IDictionary dict = value as IDictionary;
			if (dict != null)
			{
				PL.NSDictionary result = new PL.NSDictionary();
				foreach (DictionaryEntry entry in dict)
				{
					if (entry.Value != null)
					{
						result.Add(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), ToPList(entry.Value, xml));
					}
				}
				return result;
			}
			IEnumerable list = value as IEnumerable;
			if (list != null)
			{
				PL.NSArray result = new PL.NSArray(0);
				foreach (object item in list)
				{
					if (item != null)
					{
						result.Add(ToPList(item, xml));
					}
				}
				return result;
			}
			throw new ArgumentException("A " + value.GetType().FullName + " cannot be stored in a property list.");
		}
	}
}
