namespace System.Xml
{
	/// <summary>
	/// Finding and adding child elements by name.
	/// </summary>
	public static class XmlElementHelper
	{
		/// <summary>
		/// The first child of node named name that is a T, or null.
		/// </summary>
		public static T FindChild<T>(XmlElement node, string name) where T : XmlNode
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				T found = child as T;
				if (found != null && child.Name == name)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The child element of node named name, added when there is none.
		/// </summary>
		public static XmlElement CheckAddChild(XmlElement node, string name)
		{
			XmlElement child = FindChild<XmlElement>(node, name);
			if (child == null)
			{
				child = node.OwnerDocument.CreateElement(name);
				node.AppendChild(child);
			}
			return child;
		}
	}
}
