namespace ZALRELIN.Apple.CoreFoundation
{
	public static class CFPropertyList
	{
		/// <summary>
		/// XML 1.0 allows no control characters but tab, line feed and carriage return, yet
		/// CoreFoundation writes them into plist text as they are; each one becomes a space so that
		/// the XML can be parsed.
		/// </summary>
		public static void ReplaceInvalidateXmlCharToSpace(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b < 0x20 && b != 0x09 && b != 0x0A && b != 0x0D)
				{
					data[i] = 0x20;
				}
			}
		}
	}
}
