// Stand-in for MonoMac.ObjCRuntime.Dlfcn: hands dlopen on to the system's dynamic loader, so a
// library that is not there gives a null handle, as on macOS.
using System;
using System.Runtime.InteropServices;

namespace MonoMac.ObjCRuntime
{
	public static class Dlfcn
	{
		[DllImport("libdl.so.2", EntryPoint = "dlopen")]
		private static extern IntPtr NativeDlopen(string path, int mode);

		public static IntPtr dlopen(string path, int mode)
		{
			try
			{
				return NativeDlopen(path, mode);
			}
			catch (DllNotFoundException)
			{
				return IntPtr.Zero;
			}
			catch (EntryPointNotFoundException)
			{
				return IntPtr.Zero;
			}
		}
	}
}
