using System;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Big-endian (network order) conversions, whatever the host's byte order (mbdb records are big-endian).
	/// </summary>
	public static class BEBitConverter
	{
		static void Write(ulong value, byte[] buffer, int index, int count)
		{
			for (int i = count - 1; i >= 0; i--)
			{
				buffer[index + i] = (byte)value;
				value >>= 8;
			}
		}

		static ulong Read(byte[] buffer, int index, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (index < 0 || index + count > buffer.Length)
				throw new ArgumentOutOfRangeException("index");
			ulong value = 0;
			for (int i = 0; i < count; i++)
				value = (value << 8) | buffer[index + i];
			return value;
		}

		static byte[] Bytes(ulong value, int count)
		{
			byte[] buffer = new byte[count];
			Write(value, buffer, 0, count);
			return buffer;
		}

		public static byte[] GetBytes(ushort value) { return Bytes(value, 2); }
		public static byte[] GetBytes(uint value) { return Bytes(value, 4); }
		public static byte[] GetBytes(ulong value) { return Bytes(value, 8); }

		public static ushort ToUInt16(byte[] value, int startIndex) { return (ushort)Read(value, startIndex, 2); }
		public static int ToInt32(byte[] value, int startIndex) { return (int)Read(value, startIndex, 4); }
		public static uint ToUInt32(byte[] value, int startIndex) { return (uint)Read(value, startIndex, 4); }
		public static long ToInt64(byte[] value, int startIndex) { return (long)Read(value, startIndex, 8); }
	}
}
