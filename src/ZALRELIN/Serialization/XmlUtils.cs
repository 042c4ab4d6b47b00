using System;
using System.Globalization;
using System.Xml;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Small helpers for reading and writing packet XML by hand.
	/// </summary>
	public static class XmlUtils
	{
		/// <summary>
		/// Sets the attribute, adding it when the node does not have it yet.
		/// </summary>
		public static void SetXmlNodeAttribute(XmlNode node, string name, string value)
		{
			XmlElement element = node as XmlElement;
			if (element != null)
			{
				element.SetAttribute(name, value);
				return;
			}
			XmlAttribute attr = node.Attributes[name];
			if (attr == null)
			{
				attr = node.OwnerDocument.CreateAttribute(name);
				node.Attributes.Append(attr);
			}
			attr.Value = value;
		}

		/// <summary>
		/// The attribute's value, or null when the node is null or has no such attribute.
		/// </summary>
		public static string GetXmlNodeAttribute(XmlNode node, string name)
		{
			if (node == null || node.Attributes == null)
			{
				return null;
			}
			XmlAttribute attr = node.Attributes[name];
			return attr != null ? attr.Value : null;
		}

		/// <summary>
		/// The first child element whose name matches without regard to case, or null.
		/// </summary>
		public static XmlNode FindChildNode(XmlNode node, string name)
		{
			if (node == null)
			{
				return null;
			}
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element && SameText(child.Name, name))
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads a decimal integer, or a hexadecimal one written with a "0x" or "$" prefix; gives
		/// defaultValue for null, empty or unreadable text.
		/// </summary>
		public static int StrToIntDef(string s, int defaultValue)
		{
			if (string.IsNullOrEmpty(s))
			{
				return defaultValue;
			}
			s = s.Trim();
			int value;
			string hex = null;
			if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			{
				hex = s.Substring(2);
			}
			else if (s.StartsWith("$"))
			{
				hex = s.Substring(1);
			}
			if (hex != null)
			{
				return int.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
			}
			return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Equal without regard to case; two nulls are the same text.
		/// </summary>
		public static bool SameText(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
