using System;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Marks a member that identifies its node. SimpleXmlSerializer writes key members in every
	/// change-only write, even when they equal the original, so the receiver knows which item the
	/// changed members belong to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class XmlKeyAttribute : Attribute
	{
	}
}
