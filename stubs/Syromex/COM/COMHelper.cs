// Stand-in for Syromex.COM.COMHelper: releasing objects that may be COM wrappers, remoting proxies
// or plain managed objects.
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;

namespace Syromex.COM
{
	public static class COMHelper
	{
		/// <summary>
		/// Releases obj the way it needs: a COM wrapper drops its native reference, a remoting proxy
		/// or a managed object is disposed when it is IDisposable. A server that has already ended
		/// (the proxy's process is gone) counts as released. Null is ignored.
		/// </summary>
		public static void DisposeComObject(object obj)
		{
			if (obj == null)
				return;
			if (RemotingServices.IsTransparentProxy(obj))
			{
				IDisposable disposable = obj as IDisposable;
				if (disposable != null)
				{
					try
					{
						disposable.Dispose();
					}
					catch (RemotingException ex)
					{
						System.Diagnostics.Trace.WriteLine("Release of a remote object whose server has ended: " + ex.Message);
					}
					catch (SocketException ex)
					{
						System.Diagnostics.Trace.WriteLine("Release of a remote object whose server has ended: " + ex.Message);
					}
				}
			}
			else if (Marshal.IsComObject(obj))
			{
				Marshal.FinalReleaseComObject(obj);
			}
			else
			{
				IDisposable disposable = obj as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		}

		/// <summary>
		/// The object behind a native interface pointer, or null for a null pointer.
		/// </summary>
		public static object SafeGetObjectForIUnknown(IntPtr unknown)
		{
			if (unknown == IntPtr.Zero)
				return null;
			return Marshal.GetObjectForIUnknown(unknown);
		}
	}
}
