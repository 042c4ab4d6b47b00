using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Apple.CoreFoundation
{
	public class CFString : CFType
	{

		public CFString()
		{ }

		public CFString(IntPtr handle)
			: base(handle)
		{ }

		public CFString(string value)
		{
			handle = CFLibrary.CFStringCreateWithCharacters(IntPtr.Zero, value, value.Length);
		}

		public static implicit operator IntPtr(CFString value)
		{
			return value.handle;
		}

		public override string ToString()
		{
			if (handle == IntPtr.Zero)
				return null;

			int length = (int)CFLibrary.CFStringGetLength(handle);
			char[] buffer = new char[length];
			if (length > 0)
			{
				CFLibrary.CFStringGetCharacters(handle, new CFRange(0, length), buffer);
			}
			return new string(buffer);
		}

	}

	[StructLayout(LayoutKind.Sequential)]
	public struct CFRange
	{
		public IntPtr Location;
		public IntPtr Length;

		public CFRange(long location, long length)
		{
			Location = new IntPtr(location);
			Length = new IntPtr(length);
		}
	}
}
