// Stand-in for Syromex.COM.ComServer: the count of objects a server process serves to its clients.
using System.Threading;

namespace Syromex.COM
{
	public static class ComServer
	{
		private static int refCount;

		/// <summary>
		/// Objects handed out by this process's class factories and not yet released.
		/// </summary>
		public static int RefCount
		{
			get { return Volatile.Read(ref refCount); }
		}

		internal static int AddRef()
		{
			return Interlocked.Increment(ref refCount);
		}

		internal static int Release()
		{
			return Interlocked.Decrement(ref refCount);
		}

		/// <summary>
		/// Drops every reference at once, when the clients holding them are gone.
		/// </summary>
		internal static void ReleaseAll()
		{
			Interlocked.Exchange(ref refCount, 0);
		}
	}
}
