using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Whole-buffer reads and writes on streams, structures on the wire, and sockets from native handles.
	/// </summary>
	public static class SocketHelper
	{
		/// <summary>
		/// Reads until <paramref name="count"/> bytes have come or the stream ends; returns the number read.
		/// A failing read ends the loop early.
		/// </summary>
		public static int FixSizeReceive(Stream stream, byte[] buffer, int offset, int count)
		{
			int total = 0;
			try
			{
				while (total < count)
				{
					int read = stream.Read(buffer, offset + total, count - total);
					if (read <= 0)
						break;
					total += read;
				}
			}
			catch (IOException ex)
			{
				Loger.WriteLine("SocketHelper.FixSizeReceive: ", ex);
			}
			catch (ObjectDisposedException ex)
			{
				Loger.WriteLine("SocketHelper.FixSizeReceive: ", ex);
			}
			return total;
		}

		/// <summary>Writes the bytes; returns <paramref name="count"/>, or 0 when the write failed.</summary>
		public static int FixSizeSend(Stream stream, byte[] buffer, int offset, int count)
		{
			try
			{
				stream.Write(buffer, offset, count);
				return count;
			}
			catch (IOException ex)
			{
				Loger.WriteLine("SocketHelper.FixSizeSend: ", ex);
			}
			catch (ObjectDisposedException ex)
			{
				Loger.WriteLine("SocketHelper.FixSizeSend: ", ex);
			}
			return 0;
		}

		/// <summary>Writes the structure in its native layout; true when all of it went out.</summary>
		public static bool Send(Stream stream, object structure)
		{
			int size = Marshal.SizeOf(structure);
			byte[] data = new byte[size];
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
			}
			finally
			{
				handle.Free();
			}
			return FixSizeSend(stream, data, 0, size) == size;
		}

		/// <summary>Reads one structure in its native layout; false (and a default value) when the stream ended first.</summary>
		public static bool Receive<T>(Stream stream, out T structure)
		{
			int size = Marshal.SizeOf(typeof(T));
			byte[] data = new byte[size];
			if (FixSizeReceive(stream, data, 0, size) != size)
			{
				structure = default(T);
				return false;
			}
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				structure = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
			}
			finally
			{
				handle.Free();
			}
			return true;
		}

		/// <summary>
		/// A <see cref="Socket"/> over a native socket handle. The framework has no public way to do
		/// this, so the runtime's own handle constructor is used: Mono's (family, type, protocol, handle).
		/// </summary>
		public static Socket SocketFromHandle(IntPtr handle, AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, bool owned)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
			foreach (ConstructorInfo ctor in typeof(Socket).GetConstructors(flags))
			{
				ParameterInfo[] ps = ctor.GetParameters();
				if (ps.Length != 4 || ps[0].ParameterType != typeof(AddressFamily) || ps[1].ParameterType != typeof(SocketType) || ps[2].ParameterType != typeof(ProtocolType))
					continue;
				Type handleType = ps[3].ParameterType;
				object handleArg = null;
				if (handleType == typeof(IntPtr))
				{
					handleArg = handle;
				}
				else if (typeof(SafeHandle).IsAssignableFrom(handleType))
				{
					ConstructorInfo handleCtor = handleType.GetConstructor(flags, null, new Type[] { typeof(IntPtr), typeof(bool) }, null);
					if (handleCtor != null)
						handleArg = handleCtor.Invoke(new object[] { handle, owned });
				}
				if (handleArg != null)
					return (Socket)ctor.Invoke(new object[] { addressFamily, socketType, protocolType, handleArg });
			}
			throw new NotSupportedException("This runtime can't make a Socket from a native handle.");
		}
	}
}
