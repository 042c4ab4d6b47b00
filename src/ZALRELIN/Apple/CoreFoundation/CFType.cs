using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Apple.CoreFoundation
{
	/// <summary>
	/// A CoreFoundation object reference. Disposing it releases the reference, so only objects the
	/// caller created or copied are disposed.
	/// </summary>
	public class CFType : IDisposable
	{
		protected IntPtr handle;

		public CFType()
		{ }

		public CFType(IntPtr handle)
		{
			this.handle = handle;
		}

		public IntPtr Handle
		{
			get { return handle; }
		}

		/// <summary>
		/// Copies the bytes of a CFData object.
		/// </summary>
		public byte[] ToByteArray()
		{
			int length = (int)CFLibrary.CFDataGetLength(handle);
			byte[] bytes = new byte[length];
			if (length > 0)
			{
				Marshal.Copy(CFLibrary.CFDataGetBytePtr(handle), bytes, 0, length);
			}
			return bytes;
		}

		public void Dispose()
		{
			if (handle != IntPtr.Zero)
			{
				CFLibrary.CFRelease(handle);
				handle = IntPtr.Zero;
			}
		}

	}
}
