using System;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Little-endian conversions, whatever the host's byte order (AFC and usbmuxd headers are little-endian).
	/// </summary>
	public static class LEBitConverter
	{
		/// <summary>Writes the low <paramref name="count"/> bytes of <paramref name="value"/>, least significant first.</summary>
		static void Write(ulong value, byte[] buffer, int index, int count)
		{
			for (int i = 0; i < count; i++)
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
			for (int i = count - 1; i >= 0; i--)
				value = (value << 8) | buffer[index + i];
			return value;
		}

		static byte[] Bytes(ulong value, int count)
		{
			byte[] buffer = new byte[count];
			Write(value, buffer, 0, count);
			return buffer;
		}

		/// <summary>Writes the low <paramref name="count"/> bytes of <paramref name="value"/> into <paramref name="buffer"/> at <paramref name="index"/>.</summary>
		public static void GetBytes(ulong value, byte[] buffer, int index, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (count < 0 || count > 8 || index < 0 || index + count > buffer.Length)
				throw new ArgumentOutOfRangeException("count");
			Write(value, buffer, index, count);
		}

		public static byte[] GetBytes(short value) { return Bytes((ulong)(ushort)value, 2); }
		public static byte[] GetBytes(ushort value) { return Bytes(value, 2); }
		public static byte[] GetBytes(int value) { return Bytes((ulong)(uint)value, 4); }
		public static byte[] GetBytes(uint value) { return Bytes(value, 4); }
		public static byte[] GetBytes(long value) { return Bytes((ulong)value, 8); }
		public static byte[] GetBytes(ulong value) { return Bytes(value, 8); }

		public static uint ToUInt32(byte[] value, int startIndex) { return (uint)Read(value, startIndex, 4); }
		public static long ToInt64(byte[] value, int startIndex) { return (long)Read(value, startIndex, 8); }
	}
}
