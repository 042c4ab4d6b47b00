using System;
using Microsoft.Win32.SafeHandles;

namespace ZALRELIN.Apple.CoreFoundation
{
	/// <summary>
	/// Class representing a reference-counted type from Core Foundation.
	/// </summary>
	/// <remarks>
	/// The default constructor sets the handle as invalid.
	/// </remarks>
	public class CFObjectHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// This parameterless constructor lets interop create the handle before a native value is
		/// set. A zero handle marks it invalid, so nothing is released.
		/// </summary>
		private CFObjectHandle()
			: this(IntPtr.Zero, true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CFObjectHandle"/> class with the specified
		/// native handle and handle ownership.
		/// </summary>
		/// <param name="preexistingHandle">The preexisting handle to be wrapped by a
		/// <code>CFObjectHandle</code>.
		/// </param>
		/// <param name="ownsHandle">
		/// <c>true</c> to reliably let <see cref="CFObjectHandle"/> release the handle during the
		/// finalization phase; otherwise, <c>false</c> (not recommended).
		/// </param>
		public CFObjectHandle(IntPtr preexistingHandle, bool ownsHandle)
			: base(ownsHandle)
		{
			SetHandle(preexistingHandle);
		}

		protected override bool ReleaseHandle()
		{
			// This runs only for a valid handle that is owned. The release counts as successful
			// only when CFRelease returns zero.
			return CFLibrary.CFRelease(handle) == 0;
		}
	}
}
