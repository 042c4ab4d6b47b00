using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ZALRELIN.Apple.CoreFoundation
{
	// Managed/Native CFString marshaler that releases the native string after the call
	[Obfuscation(ApplyToMembers = false)]
	public sealed class CFStringMarshaler : ICustomMarshaler
	{
		static CFStringMarshaler instance;

		public CFStringMarshaler(string cookie)
		{
		}
			

		// The C# object is being passed to unmanaged code
		public IntPtr MarshalManagedToNative(Object managedObj)
		{
			if (managedObj == null)
				return IntPtr.Zero;
			
			string s = managedObj as string;
			if (!string.IsNullOrEmpty(s))
			{
				// This creates a new native string for the call. Null, empty and non-string inputs
				// all marshal as a zero pointer.
				return CFLibrary.CFStringCreateWithCharacters(IntPtr.Zero, s, s.Length);
			}
				
			{
				return IntPtr.Zero;
			}
		}


		// The unmanaged pointer to a CFString is being passed to managed code
		public Object MarshalNativeToManaged(IntPtr pNativeData)
		{
			if (pNativeData != IntPtr.Zero)
				return new CFString(pNativeData).ToString();
			return null;

		}

		// The unmanaged data is no longer needed
		public void CleanUpNativeData(IntPtr pNativeData)
		{
			// This releases the string created in MarshalManagedToNative once the call returns.
			// Native code must retain it if it keeps the string.
			if (pNativeData != IntPtr.Zero)
				CFLibrary.CFRelease(pNativeData);
		}
			
			
		// The managed object is no longer needed
		public void CleanUpManagedData(Object managedObj)
		{
			
		}

		// The size of the data to passed to unmanaged code
		public int GetNativeDataSize()
		{
			// A value of -1 tells the runtime the native data has no fixed size.
			return -1;
		}

		//// <summary>
		//// Returns the shared marshaler instance, creating it on first use.
		//// </summary>
		//// <param name="cookie">The cookie passed in the MarshalCookie of the MarshalAs attribute.</param>
		[Obfuscation]
		public static ICustomMarshaler GetInstance(string cookie)
		{
			// One shared instance serves every cookie, and the cookie itself is ignored.
			if (instance == null)
				instance = new CFStringMarshaler(cookie);
			return instance;
		}
	}
}
