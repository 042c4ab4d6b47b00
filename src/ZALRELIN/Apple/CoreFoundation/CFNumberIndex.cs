using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Apple.CoreFoundation
{
	public class CFNumberIndex : CFType
	{

		public CFNumberIndex()
		{ }

		public CFNumberIndex(IntPtr handle)
			: base(handle)
		{ }

		//// <summary>
		//// read the integer the handle points to
		//// </summary>
		public int ToInteger()
		{
			// This reads four bytes directly at the handle address, so the handle must point to a
			// raw 32-bit integer.
			return Marshal.ReadInt32(handle);
		}

		public static implicit operator CFNumberIndex(IntPtr Index)
		{
			return new CFNumberIndex(Index);
		}

	}

}
