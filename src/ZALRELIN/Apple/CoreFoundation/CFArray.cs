/*
 * Wraps a Core Foundation array handle. It can build the array from a pointer array or adopt an
 * existing handle, and it reads the count and items through CFLibrary calls.
 */
using System;

namespace ZALRELIN.Apple.CoreFoundation
{
	public class CFArray : CFType
	{

		public CFArray()
		{ }

		public CFArray(IntPtr handle)
			: base(handle)
		{ }

		public CFArray(IntPtr[] values)
		{
			try
			{
				handle = CFLibrary.CFArrayCreate(IntPtr.Zero, values, values.Length, IntPtr.Zero);
			}
			catch
			{
				// If creation throws, the wrapper keeps a zero handle instead of passing the
				// exception on.
				handle = IntPtr.Zero;
			}
		}

		//// <summary>
		//// Gets the number of values contained in the CFArray.
		//// </summary>
		public int Count
		{
			get
			{
				return CFLibrary.CFArrayGetCount(handle);
			}
		}

		public CFType GetValue(int index)
		{
			// An index at or past Count returns a zero-handle wrapper without a library call. For
			// example, with Count 3, index 3 gives the zero wrapper.
			if (index >= this.Count)
			{
				return new CFType(IntPtr.Zero);
			}

			return new CFType(CFLibrary.CFArrayGetValueAtIndex(handle, index));
		}

		public bool RemoveAllValues()
		{
			try
			{
				CFLibrary.CFArrayRemoveAllValues(handle);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
