// Stand-in for VirtualFS's System.Runtime.InteropServices.BSTRMarshaler: the custom marshaler the
// media engine's interfaces (IPlayDecMgr, IStreamInfo) name for strings that cross as BSTRs. A
// string goes to the engine as a BSTR made by the runtime and comes back from one the engine made,
// which is then freed.
namespace System.Runtime.InteropServices
{
	public class BSTRMarshaler : ICustomMarshaler
	{
		private static readonly BSTRMarshaler instance = new BSTRMarshaler();

		public static ICustomMarshaler GetInstance(string cookie)
		{
			return instance;
		}

		public IntPtr MarshalManagedToNative(object managedObj)
		{
			string text = managedObj as string;
			return text == null ? IntPtr.Zero : Marshal.StringToBSTR(text);
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			return pNativeData == IntPtr.Zero ? null : Marshal.PtrToStringBSTR(pNativeData);
		}

		public void CleanUpNativeData(IntPtr pNativeData)
		{
			if (pNativeData != IntPtr.Zero)
			{
				Marshal.FreeBSTR(pNativeData);
			}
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
