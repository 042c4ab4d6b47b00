// Stand-in for VirtualFS's System.Runtime.InteropServices.WSTRMarshaler: the custom marshaler the
// media engine's IStreamInfo names for a zero-terminated UTF-16 string. Mono builds every member
// of a COM interface when an object is first cast to it, so the type has to be there. Strings the
// engine returns stay the engine's.
namespace System.Runtime.InteropServices
{
	public class WSTRMarshaler : ICustomMarshaler
	{
		private static readonly WSTRMarshaler instance = new WSTRMarshaler();

		public static ICustomMarshaler GetInstance(string cookie)
		{
			return instance;
		}

		public IntPtr MarshalManagedToNative(object managedObj)
		{
			string text = managedObj as string;
			return text == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUni(text);
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			return pNativeData == IntPtr.Zero ? null : Marshal.PtrToStringUni(pNativeData);
		}

		public void CleanUpNativeData(IntPtr pNativeData)
		{
		}

		public void CleanUpManagedData(object managedObj)
		{
		}

		public int GetNativeDataSize()
		{
			return -1;
		}
	}
}
