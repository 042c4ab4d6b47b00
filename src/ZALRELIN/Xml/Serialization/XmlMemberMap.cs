using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ZALRELIN.Serialization;

namespace ZALRELIN.Xml.Serialization
{
	/// <summary>
	/// How one member travels in XML: as an attribute, as the element's text, as one child
	/// element, as repeated child elements with no wrapper, or as a wrapper element holding one
	/// child per item.
	/// </summary>
	internal enum XmlMemberKind
	{
		Attribute,
		Text,
		Element,
		UnwrappedList,
		WrappedList
	}

	/// <summary>
	/// One public field, or one public property with a public getter and setter, read the way
	/// XmlSerializer reads it: XmlIgnore and NonSerialized members are left out, the System.Xml
	/// attributes give the names, DefaultValue gives the value that is not written, and XmlKey
	/// marks the members always written in a change-only write.
	/// </summary>
	internal sealed class XmlMember
	{
		private readonly FieldInfo field;
		private readonly PropertyInfo property;

		public XmlMember(MemberInfo member)
		{
			this.field = member as FieldInfo;
			this.property = member as PropertyInfo;
			this.Name = member.Name;
			this.MemberType = field != null ? field.FieldType : property.PropertyType;
			this.ItemType = XmlMemberMap.GetItemType(this.MemberType);
			this.IsKey = member.IsDefined(typeof(XmlKeyAttribute), true);

			DefaultValueAttribute def = (DefaultValueAttribute)Attribute.GetCustomAttribute(member, typeof(DefaultValueAttribute));
			if (def != null)
			{
				this.HasDefaultValue = true;
				this.DefaultValue = ConvertDefault(def.Value, this.MemberType);
			}

			XmlAttributeAttribute attr = (XmlAttributeAttribute)Attribute.GetCustomAttribute(member, typeof(XmlAttributeAttribute));
			XmlElementAttribute element = (XmlElementAttribute)Attribute.GetCustomAttribute(member, typeof(XmlElementAttribute));
			XmlArrayAttribute array = (XmlArrayAttribute)Attribute.GetCustomAttribute(member, typeof(XmlArrayAttribute));
			XmlArrayItemAttribute arrayItem = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(member, typeof(XmlArrayItemAttribute));

			if (attr != null)
			{
				this.Kind = XmlMemberKind.Attribute;
				this.XmlName = string.IsNullOrEmpty(attr.AttributeName) ? member.Name : attr.AttributeName;
			}
			else if (member.IsDefined(typeof(XmlTextAttribute), true))
			{
				this.Kind = XmlMemberKind.Text;
				this.XmlName = member.Name;
			}
			else if (this.ItemType != null && array == null && element != null)
			{
				// An XmlElement on a list: each item is a sibling element with that name.
				this.Kind = XmlMemberKind.UnwrappedList;
				this.XmlName = string.IsNullOrEmpty(element.ElementName) ? member.Name : element.ElementName;
			}
			else if (this.ItemType != null)
			{
				this.Kind = XmlMemberKind.WrappedList;
				this.XmlName = (array != null && !string.IsNullOrEmpty(array.ElementName)) ? array.ElementName : member.Name;
				this.ItemName = (arrayItem != null && !string.IsNullOrEmpty(arrayItem.ElementName)) ? arrayItem.ElementName : XmlValueText.DefaultElementName(this.ItemType);
			}
			else
			{
				this.Kind = XmlMemberKind.Element;
				this.XmlName = (element != null && !string.IsNullOrEmpty(element.ElementName)) ? element.ElementName : member.Name;
			}
		}

		public string Name { get; private set; }
		public string XmlName { get; private set; }
		/// <summary>
		/// Element name of each item in a wrapped list.
		/// </summary>
		public string ItemName { get; private set; }
		public XmlMemberKind Kind { get; private set; }
		public Type MemberType { get; private set; }
		/// <summary>
		/// Item type when the member is an array or a generic list (byte[] counts as a value, not a
		/// list); otherwise null.
		/// </summary>
		public Type ItemType { get; private set; }
		public bool IsKey { get; private set; }
		public bool HasDefaultValue { get; private set; }
		public object DefaultValue { get; private set; }

		public bool IsValue
		{
			get { return XmlValueText.IsValueType(this.MemberType); }
		}

		public object GetValue(object target)
		{
			return field != null ? field.GetValue(target) : property.GetValue(target, null);
		}

		public void SetValue(object target, object value)
		{
			if (field != null)
			{
				field.SetValue(target, value);
			}
			else
			{
				property.SetValue(target, value, null);
			}
		}

		/// <summary>
		/// True when the value equals the member's DefaultValue, so it is not written.
		/// </summary>
		public bool IsDefault(object value)
		{
			return this.HasDefaultValue && object.Equals(value, this.DefaultValue);
		}

		/// <summary>
		/// DefaultValue(0) on a long or an enum member holds an int; it is brought to the member's
		/// type so that the comparison with the member value can match.
		/// </summary>
		private static object ConvertDefault(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			try
			{
				if (type.IsEnum)
				{
					return Enum.ToObject(type, value);
				}
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				{
					return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			catch (Exception)
			{
			}
			return value;
		}
	}

	/// <summary>
	/// The serializable members of a type, base class members first and each class's members in
	/// declaration order (fields, then properties), as XmlSerializer orders them. Maps are built
	/// once per type and shared by the XML and the property-list serializers.
	/// </summary>
	internal sealed class XmlMemberMap
	{
		private static readonly ConcurrentDictionary<Type, XmlMemberMap> maps = new ConcurrentDictionary<Type, XmlMemberMap>();

		private readonly List<XmlMember> members = new List<XmlMember>();

		private XmlMemberMap(Type type)
		{
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				chain.Insert(0, t);
			}
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			foreach (Type t in chain)
			{
				FieldInfo[] fields = t.GetFields(flags);
				Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
				foreach (FieldInfo f in fields)
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || f.IsDefined(typeof(XmlIgnoreAttribute), true))
					{
						continue;
					}
					members.Add(new XmlMember(f));
				}
				PropertyInfo[] properties = t.GetProperties(flags);
				Array.Sort(properties, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
				foreach (PropertyInfo p in properties)
				{
					if (p.GetIndexParameters().Length > 0 || p.GetGetMethod() == null || p.GetSetMethod() == null
						|| p.IsDefined(typeof(XmlIgnoreAttribute), true))
					{
						continue;
					}
					members.Add(new XmlMember(p));
				}
			}
		}

		public IList<XmlMember> Members
		{
			get { return members; }
		}

		public static XmlMemberMap Get(Type type)
		{
			return maps.GetOrAdd(type, t => new XmlMemberMap(t));
		}

		/// <summary>
		/// Root element name: the type's XmlRoot name (inherited from a base class), or the type
		/// name.
		/// </summary>
		public static string GetRootName(Type type)
		{
			XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute), true);
			if (root != null && !string.IsNullOrEmpty(root.ElementName))
			{
				return root.ElementName;
			}
			return type.Name;
		}

		/// <summary>
		/// Item type of an array or of an IList&lt;T&gt; type; null for anything else, byte[] and
		/// string included.
		/// </summary>
		public static Type GetItemType(Type type)
		{
			if (type == typeof(byte[]) || type == typeof(string))
			{
				return null;
			}
			if (type.IsArray)
			{
				return type.GetElementType();
			}
			if (type.IsGenericType && typeof(IList).IsAssignableFrom(type))
			{
				Type[] args = type.GetGenericArguments();
				if (args.Length == 1)
				{
					return args[0];
				}
			}
			return null;
		}

		/// <summary>
		/// Turns the items read for a list member into the member's type: an array, or a new list
		/// of the member's list type.
		/// </summary>
		public static object MakeList(Type listType, Type itemType, IList items)
		{
			if (listType.IsArray)
			{
				Array array = Array.CreateInstance(itemType, items.Count);
				items.CopyTo(array, 0);
				return array;
			}
			Type concrete = listType.IsInterface ? typeof(List<>).MakeGenericType(itemType) : listType;
			IList list = (IList)CreateInstance(concrete);
			foreach (object item in items)
			{
				list.Add(item);
			}
			return list;
		}

		/// <summary>
		/// A new object for reading into: through the parameterless constructor, public or not,
		/// when the type has one; otherwise an uninitialized object, as record classes built only
		/// from other objects have no parameterless constructor.
		/// </summary>
		public static object CreateInstance(Type type)
		{
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null)
			{
				return ctor.Invoke(null);
			}
			return FormatterServices.GetUninitializedObject(type);
		}
	}
}
