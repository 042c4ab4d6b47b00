using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ZALRELIN.Apple.CoreFoundation
{
	/// <summary>
	/// Managed/Native CFString marshaler
	/// </summary>
	[Obfuscation(ApplyToMembers = false)]
	public sealed class CFStringRefMarshaler : ICustomMarshaler
	{
		static CFStringRefMarshaler instance;

		public CFStringRefMarshaler(string cookie)
		{
		}

		/// <summary>
		/// The C# object is being passed to unmanaged code
		/// </summary>
		/// <param name="managedObj"></param>
		public IntPtr MarshalManagedToNative(Object managedObj)
		{
			if (managedObj == null)
				return IntPtr.Zero;
			string s = managedObj as string;
			if (!string.IsNullOrEmpty(s))
			{
				// This creates a native string for the call. Null, empty and non-string inputs all
				// marshal as a zero pointer.
				return CFLibrary.CFStringCreateWithCharacters(IntPtr.Zero, s, s.Length);
			}
			{
				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// The unmanaged pointer to a CFString is being passed to managed code
		/// </summary>
		/// <param name="pNativeData"></param>
		public Object MarshalNativeToManaged(IntPtr pNativeData)
		{
			if (pNativeData != IntPtr.Zero)
				return new CFString(pNativeData).ToString();
			return null;
		}

		/// <summary>
		/// The unmanaged data is no longer needed
		/// </summary>
		/// <param name="pNativeData"></param>
		public void CleanUpNativeData(IntPtr pNativeData)
		{
			// Unlike CFStringMarshaler, nothing is released here, so a native string created for a
			// call outlives that call.
			return;
		}

		/// <summary>
		/// The managed object is no longer needed
		/// </summary>
		/// <param name="managedObj"></param>
		public void CleanUpManagedData(Object managedObj)
		{

		}

		/// <summary>
		/// The size of the data to passed to unmanaged code
		/// </summary>
		public int GetNativeDataSize()
		{
			// A value of -1 tells the runtime the native data has no fixed size.
			return -1;
		}

		/// <summary>
		/// Returns the shared marshaler instance, creating it on first use.
		/// </summary>
		/// <param name="cookie">The cookie passed in the MarshalCookie of the MarshalAs attribute.</param>
		[Obfuscation]
		public static ICustomMarshaler GetInstance(string cookie)
		{
			// One shared instance serves every cookie, and the cookie itself is ignored.
			if (instance == null)
				instance = new CFStringRefMarshaler(cookie);
			return instance;
		}
	}
}
