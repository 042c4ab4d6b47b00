using System;

namespace ZALRELIN.Common
{
	/// <summary>
	/// UUIDs as Apple's databases and plists hold them: text in upper case with dashes, bytes in
	/// network (RFC 4122) order rather than the mixed order of <see cref="Guid.ToByteArray"/>.
	/// </summary>
	public static class GuidHelper
	{
		/// <summary>Swaps between RFC 4122 byte order and <see cref="Guid"/>'s (the first three fields are little-endian there).</summary>
		static byte[] SwapOrder(byte[] bytes)
		{
			byte[] result = (byte[])bytes.Clone();
			Array.Reverse(result, 0, 4);
			Array.Reverse(result, 4, 2);
			Array.Reverse(result, 6, 2);
			return result;
		}

		/// <summary>E.g. "0F8FAD5B-D9CB-469F-A165-70867728950E".</summary>
		public static string ToUUIDString(Guid guid)
		{
			return guid.ToString("D").ToUpperInvariant();
		}

		/// <summary>The Guid of 16 bytes in network order.</summary>
		public static Guid Parse(byte[] bytes)
		{
			if (bytes == null)
				throw new ArgumentNullException("bytes");
			if (bytes.Length != 16)
				throw new ArgumentException("A UUID is 16 bytes.", "bytes");
			return new Guid(SwapOrder(bytes));
		}

		/// <summary>The 16 bytes of the Guid in network order.</summary>
		public static byte[] GetBytes(this Guid guid)
		{
			return SwapOrder(guid.ToByteArray());
		}

		/// <summary>The 16 bytes, in network order, of a UUID given as text.</summary>
		public static byte[] GetBytes(string uuid)
		{
			return GetBytes(new Guid(uuid));
		}
	}
}
