/*
 * Base for protocol sessions. It holds the remote address, as either an IPEndPoint or a host name
 * with a port, plus a separate remote port, and hands out packet ids. BeginSession, DisConnected
 * and ReplacePort events are posted through SynchronizingObject.BeginInvoke when one is set, so
 * raising them does not wait. EndSession, PacketLog and Error always run on the calling thread.
 * Dispose(bool) is empty here, and both Dispose and the finalizer funnel into it for subclasses to
 * override.
 */
using System;
using System.Net;
using System.IO;
using System.ComponentModel;

namespace ZALRELIN.Device.Android.Protocols {
	internal class SessionBase : IDisposable {
        public const string SessionNodeName = "session";

		#region construtor
		~SessionBase() {
			// 如果没有显式的关闭此通道则在析构时手动关闭Socket
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
            System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
		}
		#endregion

		#region prop
		public void Init(IPEndPoint remoteEP) {
			this.ipEP = remoteEP;
			this.hostname = null;
			this.port = remoteEP.Port;
		}

		public void Init(string newhost, int newport) {
			this.ipEP = null;
			this.hostname = newhost;
			this.port = newport;
		}

		/// <summary>
		/// Copies the address of another session but takes new local and remote ports. The
		/// IPEndPoint object is shared, not copied, so a later ReplaceBindPort on either session
		/// changes the port both see.
		/// </summary>
		public void Init(SessionBase session, int newPort, int remotePort) {
			this.ipEP = session.ipEP;
			this.hostname = session.hostname;
			this.port = newPort;
			this.remotePort = remotePort;
		}

		/// <summary>
		/// Updates the stored port and the endpoint's port, raises ReplacePort, and always returns
		/// true.
		/// </summary>
		public bool ReplaceBindPort(int newPort) {
			this.port = newPort;
			if (ipEP != null) {
				ipEP.Port = newPort;
			}
			OnReplacePort(newPort);
			return true;
		}

		/// <summary>
		/// Ids increase by one per call, starting from lastpid; the first id from a new session is
		/// "PC1".
		/// </summary>
		public String GenID() {
			lastpid += 1;
			return String.Format("PC{0}", lastpid);
		}

		public bool InSession {
			get { return inSession; }
		}

		public ISynchronizeInvoke SynchronizingObject {
			get { return synchronizingObject; }
			set { synchronizingObject = value; }
		}

		public int Port {
			get { return this.port; }
		}

		public int RemotePort {
			get { return this.remotePort; }
		}
		#endregion

		#region event
		protected virtual void OnBeginSession(EventArgs args) {
			EventHandler handler = BeginSession;
			if (handler != null) {
				if (synchronizingObject != null) {
					synchronizingObject.BeginInvoke(handler, new object[] { this, args });
				}
				else {
					handler(this, args);
				}
			}
		}

		protected virtual void OnEndSession(EventArgs args) {
			EventHandler handler = EndSession;
			if (handler != null) {
				handler(this, args);
			}
		}

		internal void InvokePackLog(string value, PacketDirection dir) {
			OnPacketLog(value, dir);
		}

		protected void OnPacketLog(string value, PacketDirection dir) {
			if (PacketLog != null) {
				PacketLog(value, dir);
			}
		}

		protected virtual void OnDisconnect(EventArgs e) {
			if (DisConnected != null) {
				if (synchronizingObject != null) {
					synchronizingObject.BeginInvoke(DisConnected, new object[] { this, e });
				}
				else {
					DisConnected(this, e);
				}
			}
		}


		/// <summary>
		/// The exception message is logged as an Error-direction packet before the Error handlers
		/// run.
		/// </summary>
		protected virtual void OnError(ErrorEventArgs e) {
			Exception ex = e.GetException();
			if (ex != null)
				OnPacketLog(ex.Message, PacketDirection.Error);
			if (this.Error != null) {
				Error(this, e);
			}
		}

		protected virtual void OnReplacePort(int newPort) {
			ReplacePortHandler handler = ReplacePort;
			if (handler != null) {
				if (synchronizingObject != null) {
					synchronizingObject.BeginInvoke(handler, new object[] { this, newPort });
				}
				else {
					handler(this, newPort);
				}
			}
		}

		public event EventHandler BeginSession;
		public event EventHandler EndSession;
		public event PacketLogHandler PacketLog;
		public event EventHandler DisConnected;
		public event ErrorEventHandler Error;
		public event ReplacePortHandler ReplacePort;
		#endregion

		#region field
		protected string hostname;
		protected int port, remotePort;
		protected IPEndPoint ipEP;
		protected bool inSession;
		protected int lastpid;
		protected ISynchronizeInvoke synchronizingObject;
		#endregion
	}
}
