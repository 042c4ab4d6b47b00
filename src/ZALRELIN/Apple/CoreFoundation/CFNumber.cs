using System;

namespace ZALRELIN.Apple.CoreFoundation
{
	public class CFNumber : CFType
	{
		/// <summary>kCFNumberSInt32Type.</summary>
		const int SInt32Type = 3;

		public CFNumber(int value)
		{
			handle = CFLibrary.CFNumberCreate(IntPtr.Zero, SInt32Type, ref value);
		}

	}
}
