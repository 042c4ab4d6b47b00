using System;

namespace Syromex.Multimedia.Interfaces
{
	public static partial class WSInterfaceFactory
	{
		/// <summary>
		/// The form callers use with a CLSCTX value.
		/// </summary>
		public static int CreateInstance(Guid clsid, object unkOuter, uint dwClsContext, Guid iid, out IntPtr pv)
		{
			return CreateInstance(clsid, unkOuter, unchecked((int)dwClsContext), iid, out pv);
		}
	}
}
