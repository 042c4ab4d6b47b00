// Stand-in for Syromex.Remoting.RemotingObject: the base of objects a server process hands to the
// program over .NET Remoting.
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using Syromex.COM;

namespace Syromex.Remoting
{
	/// <summary>
	/// An object served to another process. It lives until its client releases it (Dispose); the
	/// release of the last object a server handed out raises <see cref="RemotingServer.LastRelease"/>.
	/// </summary>
	public abstract class RemotingObject : MarshalByRefObject, IDisposable, IComObjectAlive, IComObjectRegistration
	{
		protected ComRegistrationConnectionType connectionType = ComRegistrationConnectionType.Local;
		private bool disposed;
		private bool served;

		~RemotingObject()
		{
			Dispose(false);
		}

		/// <summary>
		/// Registers type with this process's remoting server, which creates it for clients. Every
		/// kind of registration is served single-use: one object per server process.
		/// </summary>
		protected static bool RegisterClassFactory(Type type, RegistrationConnectionType connectionType)
		{
			return RemotingServer.RegisterClassFactory(type, connectionType);
		}

		/// <summary>
		/// Called by the server when it hands this object to a client.
		/// </summary>
		internal void MarkServed()
		{
			served = true;
			ComServer.AddRef();
		}

		/// <summary>
		/// The object lives until it is released, however long its client works with it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public ComRegistrationConnectionType ConnectionType
		{
			get { return connectionType; }
		}

		public int IsAlive()
		{
			return disposed ? HRESULT.E_FAIL : HRESULT.S_OK;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;
			disposed = true;
			if (served)
			{
				served = false;
				RemotingServices.Disconnect(this);
				RemotingServer.OnObjectReleased();
			}
		}
	}
}
