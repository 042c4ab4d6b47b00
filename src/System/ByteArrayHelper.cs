using System.Runtime.InteropServices;
using System.Text;

namespace System
{
	/// <summary>
	/// Byte-array helpers: hex text, content comparison, raw structures and native copies.
	/// </summary>
	public static class ByteArrayHelper
	{
		/// <summary>Lower-case hex of the whole array, e.g. { 0xAB, 0x01 } gives "ab01".</summary>
		public static string ToHexString(this byte[] data)
		{
			return ToHexString(data, false);
		}

		public static string ToHexString(this byte[] data, bool upperCase)
		{
			if (data == null)
				return null;
			return ToHexString(data, 0, data.Length, upperCase);
		}

		/// <summary>Hex of <paramref name="count"/> bytes from <paramref name="offset"/>, two digits a byte.</summary>
		public static string ToHexString(this byte[] data, int offset, int count, bool upperCase)
		{
			if (data == null)
				return null;
			string format = upperCase ? "X2" : "x2";
			StringBuilder sb = new StringBuilder(count * 2);
			for (int i = offset; i < offset + count; i++)
				sb.Append(data[i].ToString(format));
			return sb.ToString();
		}

		/// <summary>True when both are null, or both hold the same bytes.</summary>
		public static bool ContentEquals(byte[] a, byte[] b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}

		/// <summary>Reads a structure of <paramref name="type"/> laid out in native form at <paramref name="offset"/>.</summary>
		public static object ToStructure(byte[] data, int offset, Type type)
		{
			int size = Marshal.SizeOf(type);
			if (data == null || offset < 0 || offset + size > data.Length)
				throw new ArgumentException("The data is shorter than the structure.", "data");
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				return Marshal.PtrToStructure(new IntPtr(handle.AddrOfPinnedObject().ToInt64() + offset), type);
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>Copies <paramref name="size"/> bytes between native buffers.</summary>
		public static void Copy(IntPtr source, IntPtr destination, int size)
		{
			byte[] buffer = new byte[size];
			Marshal.Copy(source, buffer, 0, size);
			Marshal.Copy(buffer, 0, destination, size);
		}
	}
}
