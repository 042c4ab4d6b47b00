using System;
using System.IO;
using System.Text;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Something that can be written as property-list bytes.
	/// </summary>
	public interface INSPropertyList
	{
		byte[] GetBytes(NSPropertyListFormat format);
	}

	/// <summary>
	/// A whole property list: one root value of any property-list kind (dictionary, array, string,
	/// number, bool, date, data or UID), read from or written to bytes, a stream or a file.
	/// </summary>
	public class NSPropertyList : INSPropertyList
	{
		private readonly object content;

		/// <summary>
		/// Wraps a root value; null gives an empty list whose ContectType is None.
		/// </summary>
		public NSPropertyList(object content)
		{
			this.content = content;
		}

		public object ContentObject
		{
			get { return content; }
		}

		/// <summary>
		/// The root as a dictionary, or null when it is not one.
		/// </summary>
		public NSDictionary ContentDict
		{
			get { return content as NSDictionary; }
		}

		/// <summary>
		/// The root as an array, or null when it is not one.
		/// </summary>
		public NSArray ContentArray
		{
			get { return content as NSArray; }
		}

		public NSDataType ContectType
		{
			get
			{
				if (content == null) return NSDataType.None;
				if (content is NSDictionary) return NSDataType.Dictionary;
				if (content is NSArray) return NSDataType.Array;
				if (content is string || content is char) return NSDataType.String;
				if (content is bool) return NSDataType.Boolean;
				if (content is DateTime) return NSDataType.Date;
				if (content is byte[]) return NSDataType.Data;
				if (content is NSUID) return NSDataType.UID;
				if (content is float || content is double || content is decimal) return NSDataType.Real;
				if (content is IConvertible) return NSDataType.Integer;
				return NSDataType.None;
			}
		}

		public byte[] GetBytes(NSPropertyListFormat format)
		{
			return PListCodec.GetBytes(content, format);
		}

		public void Save(Stream stream, NSPropertyListFormat format)
		{
			PListCodec.Save(content, stream, format);
		}

		public void Save(string path, NSPropertyListFormat format)
		{
			PListCodec.Save(content, path, format);
		}

		/// <summary>
		/// The XML text of the list; an empty string for an empty list.
		/// </summary>
		public override string ToString()
		{
			return content == null ? string.Empty : Encoding.UTF8.GetString(GetBytes(NSPropertyListFormat.Xml));
		}

		#region Reading

		public static NSPropertyList FromData(byte[] data)
		{
			return FromData(data, 0, data.Length, NSPropertyListFormat.Default);
		}

		public static NSPropertyList FromData(byte[] data, NSPropertyListFormat format)
		{
			return FromData(data, 0, data.Length, format);
		}

		/// <summary>
		/// Reads count bytes from offset. The data's own header decides between binary and XML.
		/// </summary>
		public static NSPropertyList FromData(byte[] data, int offset, int count, NSPropertyListFormat format)
		{
			return new NSPropertyList(PListCodec.Parse(data, offset, count));
		}

		public static NSPropertyList FromStream(Stream stream)
		{
			return new NSPropertyList(PListCodec.Parse(stream));
		}

		public static NSPropertyList FromStream(Stream stream, NSPropertyListFormat format)
		{
			return FromStream(stream);
		}

		public static NSPropertyList FromFile(string path)
		{
			return new NSPropertyList(PListCodec.ParseFile(path));
		}

		public static NSPropertyList FromFile(string path, NSPropertyListFormat format)
		{
			return FromFile(path);
		}

		#endregion
	}
}
