using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Apple.CoreFoundation
{
	[StructLayout(LayoutKind.Sequential)]
	public struct CFUUIDBytes
	{
		public byte byte0, byte1, byte2, byte3, byte4, byte5, byte6, byte7;
		public byte byte8, byte9, byte10, byte11, byte12, byte13, byte14, byte15;
	}

	public class CFUUID : CFType
	{

		public CFUUID(IntPtr handle)
			: base(handle)
		{ }

		/// <summary>
		/// A constant UUID is never released by CoreFoundation, so it can be kept in a static field.
		/// </summary>
		public static CFUUID GetConstantUUID(byte b0, byte b1, byte b2, byte b3, byte b4, byte b5, byte b6, byte b7,
			byte b8, byte b9, byte b10, byte b11, byte b12, byte b13, byte b14, byte b15)
		{
			return new CFUUID(CFLibrary.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, b0, b1, b2, b3, b4, b5, b6, b7,
				b8, b9, b10, b11, b12, b13, b14, b15));
		}

		public CFUUIDBytes GetBytes()
		{
			return CFLibrary.CFUUIDGetUUIDBytes(handle);
		}

	}
}
