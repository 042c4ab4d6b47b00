using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// A property-list dictionary with string keys. Values are plain values (string, bool, long,
	/// double, DateTime, byte[]), NSUID, NSDictionary or NSArray; any other integer or floating
	/// type may be stored and is written as a number. Reading a key that is not there gives null.
	/// The TryGet lookups take either a key or a path of keys separated by '/', such as
	/// "Entitlements/com.apple.security.application-groups"; a key that itself holds '/' is found
	/// first.
	/// </summary>
	public class NSDictionary : Dictionary<string, object>, INSPropertyList
	{
		/// <summary>
		/// A shared empty dictionary for lookups that want a non-null default; not to be filled.
		/// </summary>
		public static readonly NSDictionary Empty = new NSDictionary();

		public NSDictionary() : base(StringComparer.Ordinal)
		{
		}

		/// <summary>
		/// The value for the key, or null when the key is missing. Setting adds or replaces.
		/// </summary>
		public new object this[string key]
		{
			get
			{
				object value;
				return base.TryGetValue(key, out value) ? value : null;
			}
			set { base[key] = value; }
		}

		#region Lookups

		/// <summary>
		/// The value at key, converted to T when it is stored as another plain type (a long read as
		/// int, a number read as string). Missing, null and unconvertible values give
		/// defaultValue.
		/// </summary>
		public T TryGetValue<T>(string key, T defaultValue)
		{
			object value;
			if (!Find(key, out value) || value == null)
			{
				return defaultValue;
			}
			if (value is T)
			{
				return (T)value;
			}
			object converted;
			if (TryConvert(value, typeof(T), out converted))
			{
				return (T)converted;
			}
			return defaultValue;
		}

		/// <summary>
		/// The value as text; an empty string when missing.
		/// </summary>
		public string TryGetString(string key)
		{
			return TryGetValue(key, string.Empty);
		}

		public string TryGetString(string key, string defaultValue)
		{
			return TryGetValue(key, defaultValue);
		}

		/// <summary>
		/// The value as text from dict; an empty string when dict is null or the key is missing.
		/// </summary>
		public static string TryGetString(NSDictionary dict, string key)
		{
			return dict != null ? dict.TryGetString(key) : string.Empty;
		}

		public NSDictionary TryGetDict(string key, NSDictionary defaultValue)
		{
			return TryGetValue(key, defaultValue);
		}

		public NSArray TryGetArray(string key, NSArray defaultValue)
		{
			return TryGetValue(key, defaultValue);
		}

		/// <summary>
		/// A numeric value as long; 0 when missing or not a number.
		/// </summary>
		public long TryGetDateLong(string key)
		{
			return TryGetValue(key, 0L);
		}

		/// <summary>
		/// Looks the key up as it is, then as a '/'-separated path through nested dictionaries.
		/// </summary>
		private bool Find(string key, out object value)
		{
			if (key == null)
			{
				value = null;
				return false;
			}
			if (base.TryGetValue(key, out value))
			{
				return true;
			}
			if (key.IndexOf('/') < 0)
			{
				return false;
			}
			NSDictionary current = this;
			string[] parts = key.Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				if (current == null || !((Dictionary<string, object>)current).TryGetValue(parts[i], out value))
				{
					value = null;
					return false;
				}
				current = value as NSDictionary;
			}
			return true;
		}

		private static bool TryConvert(object value, Type type, out object result)
		{
			result = null;
			try
			{
				Type target = Nullable.GetUnderlyingType(type) ?? type;
				if (target.IsEnum)
				{
					string s = value as string;
					result = s != null ? Enum.Parse(target, s, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
					return true;
				}
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
				{
					result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (FormatException)
			{
			}
			catch (InvalidCastException)
			{
			}
			catch (OverflowException)
			{
			}
			catch (ArgumentException)
			{
			}
			return false;
		}

		#endregion

		#region Reading and writing

		/// <summary>
		/// Reads a property list whose root is a dictionary; null when the root is something else.
		/// </summary>
		public static NSDictionary FromStream(Stream stream)
		{
			return PListCodec.Parse(stream) as NSDictionary;
		}

		public static NSDictionary FromStream(Stream stream, NSPropertyListFormat format)
		{
			return FromStream(stream);
		}

		public static NSDictionary FromFile(string path)
		{
			return PListCodec.ParseFile(path) as NSDictionary;
		}

		public static NSDictionary FromFile(string path, NSPropertyListFormat format)
		{
			return FromFile(path);
		}

		public static NSDictionary FromData(byte[] data, NSPropertyListFormat format)
		{
			return PListCodec.Parse(data, 0, data.Length) as NSDictionary;
		}

		public byte[] GetBytes(NSPropertyListFormat format)
		{
			return PListCodec.GetBytes(this, format);
		}

		public void Save(Stream stream, NSPropertyListFormat format)
		{
			PListCodec.Save(this, stream, format);
		}

		public void Save(string path, NSPropertyListFormat format)
		{
			PListCodec.Save(this, path, format);
		}

		#endregion
	}
}
