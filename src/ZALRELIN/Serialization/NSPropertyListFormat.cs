namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Property-list formats, numbered as Apple numbers them. Xml and Binary are what is written;
	/// reading always follows the data's own header, so the format given to a reader only names
	/// what the caller expects.
	/// </summary>
	public enum NSPropertyListFormat
	{
		/// <summary>
		/// Read whatever the data holds; write XML.
		/// </summary>
		Default = 0,
		Xml = 100,
		XML = Xml,
		NSPropertyListXMLFormat_v1_0 = Xml,
		Binary = 200
	}

	/// <summary>
	/// Kind of the root value of an NSPropertyList. Dictionary, Dict and NSDictionary are one
	/// kind under the names the callers use.
	/// </summary>
	public enum NSDataType
	{
		None = 0,
		Dictionary,
		Dict = Dictionary,
		NSDictionary = Dictionary,
		Array,
		String,
		Integer,
		Real,
		Boolean,
		Date,
		Data,
		UID
	}
}
