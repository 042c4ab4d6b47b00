/*
 * Wraps a Core Foundation boolean, mapping a bool onto the library's shared true or false value.
 */
using System;

namespace ZALRELIN.Apple.CoreFoundation
{
	public class CFBoolean : CFType
	{

		public CFBoolean()
		{ }

		public CFBoolean(bool value)
			: base(value ? CFLibrary.kCFBooleanTrue : CFLibrary.kCFBooleanFalse)
		{ }

		public CFBoolean(IntPtr handle)
			: base(handle)
		{ }

	}
}
