using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace ZALRELIN.Xml
{
	/// <summary>
	/// Text form of single values in XML, as XmlSerializer writes them: enums by their XmlEnum
	/// name (or member name), booleans as true/false, numbers and dates in invariant form, byte
	/// arrays as base64. Reading is lenient: names match without case, a boolean also reads from
	/// 1/0, an enum also reads from its number, and text that cannot be read is reported rather
	/// than thrown.
	/// </summary>
	internal static class XmlValueText
	{
		/// <summary>
		/// True for the types written as text: strings, primitives, enums, DateTime, decimal and
		/// byte arrays.
		/// </summary>
		public static bool IsValueType(Type type)
		{
			Type t = Nullable.GetUnderlyingType(type) ?? type;
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(DateTime) || t == typeof(decimal) || t == typeof(byte[]);
		}

		/// <summary>
		/// Item element name XmlSerializer uses in a wrapped list without XmlArrayItem.
		/// </summary>
		public static string DefaultElementName(Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.String: return "string";
				case TypeCode.Int32: return "int";
				case TypeCode.Int64: return "long";
				case TypeCode.Int16: return "short";
				case TypeCode.Byte: return "unsignedByte";
				case TypeCode.Boolean: return "boolean";
				case TypeCode.Double: return "double";
				case TypeCode.Single: return "float";
				case TypeCode.DateTime: return "dateTime";
			}
			return type.Name;
		}

		public static string ToText(object value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is string)
			{
				return (string)value;
			}
			if (value is bool)
			{
				return (bool)value ? "true" : "false";
			}
			if (value is Enum)
			{
				return EnumToText((Enum)value);
			}
			if (value is DateTime)
			{
				return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			}
			if (value is byte[])
			{
				return Convert.ToBase64String((byte[])value);
			}
			if (value is double)
			{
				return XmlConvert.ToString((double)value);
			}
			if (value is float)
			{
				return XmlConvert.ToString((float)value);
			}
			IFormattable formattable = value as IFormattable;
			if (formattable != null)
			{
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			}
			return value.ToString();
		}

		/// <summary>
		/// Reads text into a value of the given type. Returns false when the text does not read
		/// as that type; value is then the type's default.
		/// </summary>
		public static bool TryFromText(string text, Type type, out object value)
		{
			Type t = Nullable.GetUnderlyingType(type) ?? type;
			value = t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string))
			{
				value = text ?? string.Empty;
				return true;
			}
			if (text == null)
			{
				return false;
			}
			string s = text.Trim();
			try
			{
				if (t.IsEnum)
				{
					return TryEnumFromText(s, t, out value);
				}
				if (t == typeof(bool))
				{
					if (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase))
					{
						value = true;
						return true;
					}
					if (s == "0" || s.Length == 0 || string.Equals(s, "false", StringComparison.OrdinalIgnoreCase))
					{
						value = false;
						return true;
					}
					return false;
				}
				if (t == typeof(DateTime))
				{
					value = XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.RoundtripKind);
					return true;
				}
				if (t == typeof(byte[]))
				{
					value = Convert.FromBase64String(s);
					return true;
				}
				if (t == typeof(char))
				{
					if (s.Length == 1)
					{
						value = s[0];
						return true;
					}
					return false;
				}
				if (s.Length == 0)
				{
					// An empty number element reads as zero.
					return true;
				}
				if (t == typeof(double))
				{
					value = XmlConvert.ToDouble(s);
					return true;
				}
				if (t == typeof(float))
				{
					value = XmlConvert.ToSingle(s);
					return true;
				}
				value = Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
				return true;
			}
			catch (FormatException)
			{
			}
			catch (OverflowException)
			{
			}
			catch (InvalidCastException)
			{
			}
			return false;
		}

		/// <summary>
		/// The XmlEnum name of the first declared member with this value; for a flags value with no
		/// single member, the names of its set members separated by spaces.
		/// </summary>
		private static string EnumToText(Enum value)
		{
			Type type = value.GetType();
			foreach (KeyValuePair<string, object> pair in GetEnumNames(type))
			{
				if (pair.Value.Equals(value))
				{
					return pair.Key;
				}
			}
			if (type.IsDefined(typeof(FlagsAttribute), false))
			{
				ulong bits = Convert.ToUInt64(value, CultureInfo.InvariantCulture);
				List<string> names = new List<string>();
				foreach (KeyValuePair<string, object> pair in GetEnumNames(type))
				{
					ulong flag = Convert.ToUInt64(pair.Value, CultureInfo.InvariantCulture);
					if (flag != 0 && (bits & flag) == flag)
					{
						names.Add(pair.Key);
						bits &= ~flag;
					}
				}
				if (bits == 0 && names.Count > 0)
				{
					return string.Join(" ", names.ToArray());
				}
			}
			return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

		private static bool TryEnumFromText(string s, Type type, out object value)
		{
			List<KeyValuePair<string, object>> names = GetEnumNames(type);
			// An XmlEnum name matched exactly wins, so "null" and "0" both find their members.
			foreach (KeyValuePair<string, object> pair in names)
			{
				if (pair.Key == s)
				{
					value = pair.Value;
					return true;
				}
			}
			foreach (KeyValuePair<string, object> pair in names)
			{
				if (string.Equals(pair.Key, s, StringComparison.OrdinalIgnoreCase))
				{
					value = pair.Value;
					return true;
				}
			}
			foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (string.Equals(f.Name, s, StringComparison.OrdinalIgnoreCase))
				{
					value = f.GetValue(null);
					return true;
				}
			}
			long number;
			if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				value = Enum.ToObject(type, number);
				return true;
			}
			if (s.IndexOf(' ') > 0 && type.IsDefined(typeof(FlagsAttribute), false))
			{
				ulong bits = 0;
				foreach (string part in s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				{
					object one;
					if (!TryEnumFromText(part, type, out one))
					{
						value = Enum.ToObject(type, 0);
						return false;
					}
					bits |= Convert.ToUInt64(one, CultureInfo.InvariantCulture);
				}
				value = Enum.ToObject(type, bits);
				return true;
			}
			value = Enum.ToObject(type, 0);
			return false;
		}

		/// <summary>
		/// XML names of an enum's members in declaration order: the XmlEnum name where one is
		/// given, otherwise the member name.
		/// </summary>
		private static List<KeyValuePair<string, object>> GetEnumNames(Type type)
		{
			List<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>();
			FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
			Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
			foreach (FieldInfo f in fields)
			{
				XmlEnumAttribute attr = (XmlEnumAttribute)Attribute.GetCustomAttribute(f, typeof(XmlEnumAttribute));
				string name = (attr != null && attr.Name != null) ? attr.Name : f.Name;
				list.Add(new KeyValuePair<string, object>(name, f.GetValue(null)));
			}
			return list;
		}
	}
}
