using System;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Byte-order swaps between the host and the wire, and bit counting.
	/// </summary>
	public static class BitUtils
	{
		static ulong Swap(ulong value)
		{
			ulong result = 0;
			for (int i = 0; i < 8; i++)
			{
				result = (result << 8) | (value & 0xFF);
				value >>= 8;
			}
			return result;
		}

		/// <summary>The value in little-endian order (unchanged on little-endian hosts).</summary>
		public static ulong HostToLE(ulong value)
		{
			return BitConverter.IsLittleEndian ? value : Swap(value);
		}

		public static long HostToLE(long value)
		{
			return (long)HostToLE((ulong)value);
		}

		/// <summary>A little-endian value in host order (the same swap as <see cref="HostToLE(ulong)"/>).</summary>
		public static ulong LEToHost(ulong value)
		{
			return HostToLE(value);
		}

		public static long LEToHost(long value)
		{
			return (long)HostToLE((ulong)value);
		}

		public static int NetworkToHostOrder(int value)
		{
			return System.Net.IPAddress.NetworkToHostOrder(value);
		}

		/// <summary>The number of bits set in <paramref name="value"/>.</summary>
		public static int BitCount3(int value)
		{
			uint v = (uint)value;
			int count = 0;
			while (v != 0)
			{
				v &= v - 1;
				count++;
			}
			return count;
		}
	}
}
