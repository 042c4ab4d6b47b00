// Stand-in for Syromex.COM's ICOMStream: the COM stream interface (IStream layout) that device
// data streams derive from.
using System;
using System.Runtime.InteropServices;

namespace Syromex.COM
{
	/// <summary>
	/// The COM stream interface; methods are declared in vtable order (ISequentialStream, then
	/// IStream).
	/// </summary>
	[ComImport]
	[Guid("0000000C-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICOMStream
	{
		void Read([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pv, int cb, IntPtr pcbRead);

		void Write([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pv, int cb, IntPtr pcbWritten);

		void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition);

		void SetSize(long libNewSize);

		void CopyTo(ICOMStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten);

		void Commit(int grfCommitFlags);

		void Revert();

		void LockRegion(long libOffset, long cb, int dwLockType);

		void UnlockRegion(long libOffset, long cb, int dwLockType);

		void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag);

		void Clone(out ICOMStream ppstm);
	}
}
