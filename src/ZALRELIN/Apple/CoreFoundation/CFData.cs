/*
 * Wraps a Core Foundation data handle, reports its length and type ID check, and converts
 * implicitly to and from a raw IntPtr.
 */
using System;

namespace ZALRELIN.Apple.CoreFoundation
{
	public class CFData : CFType
	{

		public CFData()
		{ }

		public CFData(IntPtr handle)
			: base(handle)
		{ }

		//// <summary>
		//// Returns the length of a CFData object.
		//// </summary>
		public long Length()
		{
			return CFLibrary.CFDataGetLength(handle);
		}

		public bool isData()
		{
			// Compares the handle's runtime Core Foundation type ID with a fixed constant.
			return CFLibrary.CFGetTypeID(handle) == 19;
		}

		public static implicit operator CFData(IntPtr value)
		{
			return new CFData(value);
		}

		public static implicit operator IntPtr(CFData value)
		{
			return value.handle;
		}

	}
}
