using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using ZALRELIN.Xml;
using ZALRELIN.Xml.Serialization;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Reads and writes objects as XML elements inside an existing document, following the
	/// System.Xml.Serialization attributes on their members the way XmlSerializer does:
	/// XmlRoot names the element, XmlAttribute, XmlText, XmlElement, XmlArray and XmlArrayItem
	/// place and name members, XmlEnum names enum values, XmlIgnore leaves a member out and a
	/// member equal to its DefaultValue is not written. Unlike XmlSerializer it needs no
	/// parameterless constructor, writes into a given parent element, and can write only the
	/// members that changed against an original (XmlKey members are always written).
	/// </summary>
	public class SimpleXmlSerializer
	{
		/// <summary>
		/// Appends a child element for obj to parent, named by obj's XmlRoot, and writes obj's
		/// members into it. Returns the new element so the caller can add more content.
		/// </summary>
		public XmlElement SerializeToNewChild(XmlElement parent, object obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			return SerializeToNewChild(parent, obj.GetType(), obj, null);
		}

		/// <summary>
		/// Appends a child element for obj, read as the given type, to parent. With an original,
		/// only the value members whose value differs from the original's are written, together
		/// with the XmlKey members; list and nested members are written in full. With a null
		/// original every member is written as usual.
		/// </summary>
		public XmlElement SerializeToNewChild(XmlElement parent, Type type, object obj, object original)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			XmlElement child = parent.OwnerDocument.CreateElement(XmlMemberMap.GetRootName(type));
			parent.AppendChild(child);
			WriteMembers(child, type, obj, original);
			return child;
		}

		/// <summary>
		/// Builds an object of the given type from the element's attributes, text and children.
		/// Names match without regard to case; unknown content is ignored, and members with no
		/// matching content keep the value the new object starts with.
		/// </summary>
		public object Deserialize(XmlElement node, Type type)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			return ReadValue(node, type);
		}

		#region Write

		private void WriteMembers(XmlElement element, Type type, object obj, object original)
		{
			foreach (XmlMember member in XmlMemberMap.Get(type).Members)
			{
				object value = member.GetValue(obj);
				if (original != null && member.IsValue && !member.IsKey)
				{
					if (object.Equals(value, member.GetValue(original)))
					{
						continue;
					}
				}
				else if (member.IsDefault(value) && !(original != null && member.IsKey))
				{
					continue;
				}
				if (value == null)
				{
					continue;
				}

				switch (member.Kind)
				{
					case XmlMemberKind.Attribute:
						element.SetAttribute(member.XmlName, XmlValueText.ToText(value));
						break;
					case XmlMemberKind.Text:
						string text = XmlValueText.ToText(value);
						if (!string.IsNullOrEmpty(text))
						{
							element.AppendChild(element.OwnerDocument.CreateTextNode(text));
						}
						break;
					case XmlMemberKind.Element:
						WriteElement(element, member.XmlName, value);
						break;
					case XmlMemberKind.UnwrappedList:
						foreach (object item in (IEnumerable)value)
						{
							if (item != null)
							{
								WriteElement(element, member.XmlName, item);
							}
						}
						break;
					case XmlMemberKind.WrappedList:
						XmlElement wrapper = element.OwnerDocument.CreateElement(member.XmlName);
						element.AppendChild(wrapper);
						foreach (object item in (IEnumerable)value)
						{
							if (item != null)
							{
								WriteElement(wrapper, member.ItemName, item);
							}
						}
						break;
				}
			}
		}

		private void WriteElement(XmlElement parent, string name, object value)
		{
			XmlElement child = parent.OwnerDocument.CreateElement(name);
			parent.AppendChild(child);
			if (XmlValueText.IsValueType(value.GetType()))
			{
				string text = XmlValueText.ToText(value);
				if (!string.IsNullOrEmpty(text))
				{
					child.AppendChild(parent.OwnerDocument.CreateTextNode(text));
				}
			}
			else
			{
				WriteMembers(child, value.GetType(), value, null);
			}
		}

		#endregion

		#region Read

		private object ReadValue(XmlElement element, Type type)
		{
			if (XmlValueText.IsValueType(type))
			{
				object value;
				XmlValueText.TryFromText(element.InnerText, type, out value);
				return value;
			}
			object obj = XmlMemberMap.CreateInstance(type);
			ReadMembers(element, type, obj);
			return obj;
		}

		private void ReadMembers(XmlElement element, Type type, object obj)
		{
			foreach (XmlMember member in XmlMemberMap.Get(type).Members)
			{
				object value;
				switch (member.Kind)
				{
					case XmlMemberKind.Attribute:
						XmlAttribute attr = FindAttribute(element, member.XmlName);
						if (attr != null && XmlValueText.TryFromText(attr.Value, member.MemberType, out value))
						{
							member.SetValue(obj, value);
						}
						break;
					case XmlMemberKind.Text:
						string text = GetOwnText(element);
						if (text != null && XmlValueText.TryFromText(text, member.MemberType, out value))
						{
							member.SetValue(obj, value);
						}
						break;
					case XmlMemberKind.Element:
						XmlElement child = FindChild(element, member.XmlName);
						if (child != null)
						{
							if (member.IsValue)
							{
								if (XmlValueText.TryFromText(child.InnerText, member.MemberType, out value))
								{
									member.SetValue(obj, value);
								}
							}
							else
							{
								member.SetValue(obj, ReadValue(child, member.MemberType));
							}
						}
						break;
					case XmlMemberKind.UnwrappedList:
						List<object> items = ReadItems(element, member.XmlName, member.ItemType);
						// With no matching element the member keeps its starting value, null for
						// an array field.
						if (items.Count > 0)
						{
							member.SetValue(obj, XmlMemberMap.MakeList(member.MemberType, member.ItemType, items));
						}
						break;
					case XmlMemberKind.WrappedList:
						XmlElement wrapper = FindChild(element, member.XmlName);
						if (wrapper != null)
						{
							List<object> wrapped = ReadItems(wrapper, member.ItemName, member.ItemType);
							member.SetValue(obj, XmlMemberMap.MakeList(member.MemberType, member.ItemType, wrapped));
						}
						break;
				}
			}
		}

		private List<object> ReadItems(XmlElement parent, string name, Type itemType)
		{
			List<object> items = new List<object>();
			foreach (XmlNode node in parent.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child != null && XmlUtils.SameText(child.LocalName, name))
				{
					items.Add(ReadValue(child, itemType));
				}
			}
			return items;
		}

		private static XmlElement FindChild(XmlElement parent, string name)
		{
			XmlElement match = null;
			foreach (XmlNode node in parent.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child != null)
				{
					if (child.LocalName == name)
					{
						return child;
					}
					if (match == null && XmlUtils.SameText(child.LocalName, name))
					{
						match = child;
					}
				}
			}
			return match;
		}

		private static XmlAttribute FindAttribute(XmlElement element, string name)
		{
			XmlAttribute attr = element.GetAttributeNode(name);
			if (attr == null)
			{
				foreach (XmlAttribute a in element.Attributes)
				{
					if (XmlUtils.SameText(a.LocalName, name))
					{
						return a;
					}
				}
			}
			return attr;
		}

		/// <summary>
		/// The element's own text: its direct text and CDATA children, without the text of child
		/// elements. Null when it has none.
		/// </summary>
		private static string GetOwnText(XmlElement element)
		{
			string text = null;
			foreach (XmlNode node in element.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Text || node.NodeType == XmlNodeType.CDATA
					|| node.NodeType == XmlNodeType.SignificantWhitespace || node.NodeType == XmlNodeType.Whitespace)
				{
					text = text == null ? node.Value : text + node.Value;
				}
			}
			return text;
		}

		#endregion
	}
}
