using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ZALRELIN.Xml.Serialization;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Maps objects to property-list dictionaries and back, one key per member named after the
	/// member. The members are those XmlSerializer would take: public fields and public read/write
	/// properties, base class first, without XmlIgnore or NonSerialized members; a member equal
	/// to its DefaultValue, or null, is not written, and a key that is missing leaves the member
	/// as it is. Values: strings, bools and numbers as themselves, enums by name, DateTime as
	/// round-trip text so its Kind comes back, byte[] as data, arrays and lists as arrays, and any
	/// other class or struct (Size included) as a nested dictionary of its members. Classes need
	/// no parameterless constructor.
	/// </summary>
	public class PListSerializer
	{
		/// <summary>
		/// Writes content's members, as declared by type, into target.
		/// </summary>
		public void Serialize(NSDictionary target, Type type, object content)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			if (content == null)
			{
				throw new ArgumentNullException("content");
			}
			WriteMembers(target, type, content);
		}

		/// <summary>
		/// A new object of the given type filled from source.
		/// </summary>
		public object Deserialize(NSDictionary source, Type type)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			object content = XmlMemberMap.CreateInstance(type);
			ReadMembers(source, type, content);
			return content;
		}

		/// <summary>
		/// Fills the members type declares on an existing object, which may be of a derived type.
		/// </summary>
		public void Deserialize(NSDictionary source, object content, Type type)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (content == null)
			{
				throw new ArgumentNullException("content");
			}
			ReadMembers(source, type, content);
		}

		#region Write

		private void WriteMembers(NSDictionary target, Type type, object content)
		{
			foreach (XmlMember member in XmlMemberMap.Get(type).Members)
			{
				object value = member.GetValue(content);
				if (value == null || member.IsDefault(value))
				{
					continue;
				}
				object plist = ToPListValue(value, member.MemberType);
				if (plist != null)
				{
					target[member.Name] = plist;
				}
			}
		}

		private object ToPListValue(object value, Type declaredType)
		{
			if (value == null)
			{
				return null;
			}
			if (value is string || value is bool || value is byte[])
			{
				return value;
			}
			if (value is Enum)
			{
				return value.ToString();
			}
			if (value is DateTime)
			{
				return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			}
			if (value is char)
			{
				return value.ToString();
			}
			if (value.GetType().IsPrimitive || value is decimal)
			{
				return value;
			}
			Type itemType = XmlMemberMap.GetItemType(declaredType) ?? XmlMemberMap.GetItemType(value.GetType());
			if (itemType != null)
			{
				NSArray array = new NSArray();
				foreach (object item in (IEnumerable)value)
				{
					object converted = ToPListValue(item, itemType);
					if (converted != null)
					{
						array.Add(converted);
					}
				}
				return array;
			}
			NSDictionary dict = new NSDictionary();
			WriteMembers(dict, declaredType.IsAssignableFrom(value.GetType()) && !declaredType.IsInterface && declaredType != typeof(object) ? declaredType : value.GetType(), value);
			return dict;
		}

		#endregion

		#region Read

		private void ReadMembers(NSDictionary source, Type type, object content)
		{
			foreach (XmlMember member in XmlMemberMap.Get(type).Members)
			{
				object stored;
				if (!source.TryGetValue(member.Name, out stored) || stored == null)
				{
					continue;
				}
				object value;
				if (TryFromPListValue(stored, member.MemberType, out value))
				{
					member.SetValue(content, value);
				}
			}
		}

		/// <summary>
		/// Converts a stored value to the member type; false when it does not fit, and the member
		/// is then left alone.
		/// </summary>
		private bool TryFromPListValue(object stored, Type type, out object value)
		{
			value = null;
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if (target.IsInstanceOfType(stored) && !(stored is NSDictionary) && !(stored is NSArray))
			{
				value = stored;
				return true;
			}
			try
			{
				if (target == typeof(string))
				{
					value = Convert.ToString(stored, CultureInfo.InvariantCulture);
					return true;
				}
				if (target.IsEnum)
				{
					string name = stored as string;
					value = name != null ? Enum.Parse(target, name, true) : Enum.ToObject(target, Convert.ToInt64(stored, CultureInfo.InvariantCulture));
					return true;
				}
				if (target == typeof(DateTime))
				{
					string text = stored as string;
					if (text == null)
					{
						return false;
					}
					value = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
					return true;
				}
				if (target.IsPrimitive || target == typeof(decimal))
				{
					if (!(stored is IConvertible) || stored is NSDictionary)
					{
						return false;
					}
					value = Convert.ChangeType(stored, target, CultureInfo.InvariantCulture);
					return true;
				}
				if (target == typeof(byte[]))
				{
					return false;
				}
				Type itemType = XmlMemberMap.GetItemType(target);
				if (itemType != null)
				{
					NSArray array = stored as NSArray;
					if (array == null)
					{
						return false;
					}
					List<object> items = new List<object>();
					foreach (object item in array)
					{
						object converted;
						if (item != null && TryFromPListValue(item, itemType, out converted))
						{
							items.Add(converted);
						}
					}
					value = XmlMemberMap.MakeList(target, itemType, items);
					return true;
				}
				NSDictionary dict = stored as NSDictionary;
				if (dict == null)
				{
					return false;
				}
				object content = XmlMemberMap.CreateInstance(target);
				ReadMembers(dict, target, content);
				value = content;
				return true;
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
	}
}
