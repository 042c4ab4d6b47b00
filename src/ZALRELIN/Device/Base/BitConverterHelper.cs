using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Byte conversions BitConverter has no form for.
	/// </summary>
	public static class BitConverterHelper
	{
		/// <summary>
		/// The unsigned number held in count bytes (1 to 4) from startIndex, least significant byte
		/// first, as BitConverter reads a whole UInt32 on little-endian machines: { 0x34, 0x12 }
		/// gives 0x1234.
		/// </summary>
		public static uint ToUInt32(byte[] value, int startIndex, int count)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			if (count < 1 || count > 4)
			{
				throw new ArgumentOutOfRangeException("count", "Between 1 and 4 bytes make a UInt32.");
			}
			if (startIndex < 0 || startIndex + count > value.Length)
			{
				throw new ArgumentOutOfRangeException("startIndex");
			}
			uint result = 0;
			for (int i = count - 1; i >= 0; i--)
			{
				result = (result << 8) | value[startIndex + i];
			}
			return result;
		}
	}
}
