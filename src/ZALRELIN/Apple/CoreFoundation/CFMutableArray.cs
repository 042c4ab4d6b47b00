using System;

namespace ZALRELIN.Apple.CoreFoundation
{
	public class CFMutableArray : CFType
	{
		public CFMutableArray(IntPtr handle) : base(handle) { }

		public CFMutableArray() : this(0) { }

		/// <summary>
		/// The standard CFType callbacks make the array retain each appended value and release it
		/// on removal. A capacity of 0 means the array has no fixed size limit.
		/// </summary>
		public CFMutableArray(int capacity)
		{
			handle = CFLibrary.CFArrayCreateMutable(IntPtr.Zero, capacity, CFLibrary.kCFTypeArrayCallBacks);
		}

		//// <summary>
		//// Gets the number of values contained in the CFMutableArray.
		//// </summary>
		public int Count
		{
			get
			{
				return CFLibrary.CFArrayGetCount(handle);
			}
		}

		//// <summary>
		//// Appends a pointer to a value object to the end of an array. 
		//// </summary>
		//// <param name="value">
		//// A pointer to the value object to add to the end of the array. 
		//// The value parameter is treated as an unmutable object.
		//// </param>
		public void AddValue(CFType value)
		{
			CFLibrary.CFArrayAppendValue(handle, value.Handle);
		}

		public void AddValue(string value)
		{
			// The temporary CFString is disposed right after appending. The array's own retain
			// keeps the string alive.
			using (var valuePtr = new CFString(value))
			{
				CFLibrary.CFArrayAppendValue(handle, valuePtr);
			}
		}

		public CFType GetValue(int index)
		{
			// An index at or past Count returns a CFType wrapping a zero handle instead of
			// throwing.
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
