// Stand-in for an Android phone + adb server: the adb server side, on 127.0.0.1:5037.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace AndroidPhone
{
	/// <summary>
	/// The adb server with the one phone attached. Each connection carries one request, framed as
	/// four hex digits of length and the text, and is answered with OKAY or FAIL (FAIL followed
	/// by a hex length and the reason). host:... requests are the server's own; after
	/// host:transport:&lt;serial&gt; the connection carries one of the phone's services
	/// (shell:, sync:, tcpip:, usb:, reboot:, root:...).
	/// </summary>
	internal sealed class AdbServer
	{
		/// <summary>
		/// The server version host:version reports (adb 1.0.41).
		/// </summary>
		private const int ServerVersion = 41;

		private static readonly Regex hostSerial = new Regex("^host-serial:((?:[^:]+:\\d+)|[^:]+):(.*)$", RegexOptions.Singleline);

		private readonly Phone phone;
		private readonly int port;
		private readonly Shell shell;
		private readonly Dictionary<int, Forward> forwards = new Dictionary<int, Forward>();
		private TcpListener listener;
		private Thread acceptThread;
		private volatile bool stopped;

		public AdbServer(Phone phone, int port)
		{
			this.phone = phone;
			this.port = port;
			this.shell = new Shell(phone);
		}

		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "adb server" };
			acceptThread.Start();
		}

		public void Stop()
		{
			stopped = true;
			listener.Stop();
			DropTransport();
		}

		private void AcceptLoop()
		{
			while (!stopped)
			{
				Socket socket;
				try
				{
					socket = listener.AcceptSocket();
				}
				catch (SocketException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				Thread thread = new Thread(() => Serve(socket)) { IsBackground = true, Name = "adb client" };
				thread.Start();
			}
		}

		private void Serve(Socket socket)
		{
			try
			{
				socket.NoDelay = true;
				using (NetworkStream stream = new NetworkStream(socket, true))
				{
					string request = ReadRequest(stream);
					if (request != null)
					{
						HandleHost(stream, request);
					}
				}
			}
			catch (IOException)
			{
				// the client went away
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		#region framing

		/// <summary>
		/// One request: four hex digits of byte length, then the text. Null at the end of the
		/// stream.
		/// </summary>
		internal static string ReadRequest(Stream stream)
		{
			byte[] lengthBytes = ReadFully(stream, 4);
			if (lengthBytes == null)
			{
				return null;
			}
			int length;
			if (!int.TryParse(Encoding.ASCII.GetString(lengthBytes), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out length))
			{
				return null;
			}
			byte[] text = ReadFully(stream, length);
			return text == null ? null : Encoding.UTF8.GetString(text);
		}

		internal static byte[] ReadFully(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			int done = 0;
			while (done < count)
			{
				int n = stream.Read(buffer, done, count - done);
				if (n <= 0)
				{
					return null;
				}
				done += n;
			}
			return buffer;
		}

		private static void Write(Stream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
		}

		private static string Framed(string text)
		{
			return Encoding.UTF8.GetByteCount(text).ToString("x4") + text;
		}

		private static void Okay(Stream stream)
		{
			Write(stream, "OKAY");
		}

		private static void OkayWith(Stream stream, string text)
		{
			Write(stream, "OKAY" + Framed(text));
		}

		private static void Fail(Stream stream, string reason)
		{
			Write(stream, "FAIL" + Framed(reason));
		}

		#endregion

		#region host services

		private void HandleHost(NetworkStream stream, string request)
		{
			// host-serial:<serial>:<service> names the device; host:, host-usb: and host-local:
			// name the one there is.
			string target = null;
			string service;
			Match m = hostSerial.Match(request);
			if (m.Success)
			{
				target = m.Groups[1].Value;
				service = m.Groups[2].Value;
			}
			else if (request.StartsWith("host:", StringComparison.Ordinal))
			{
				service = request.Substring(5);
			}
			else if (request.StartsWith("host-usb:", StringComparison.Ordinal) || request.StartsWith("host-local:", StringComparison.Ordinal))
			{
				service = request.Substring(request.IndexOf(':') + 1);
			}
			else
			{
				// A device service without a transport: adb takes any single device.
				if (phone.AdbState == null)
				{
					Fail(stream, "no devices/emulators found");
					return;
				}
				HandleLocal(stream, request);
				return;
			}

			switch (service)
			{
				case "version":
					OkayWith(stream, ServerVersion.ToString("x4"));
					return;
				case "devices":
					OkayWith(stream, DeviceLine(false));
					return;
				case "devices-l":
					OkayWith(stream, DeviceLine(true));
					return;
				case "kill":
					// The server ends: its forwards go. The phone stays attached for the server
					// that is started next.
					Okay(stream);
					DropTransport();
					return;
				case "track-devices":
					OkayWith(stream, DeviceLine(false));
					return;
			}

			if (service.StartsWith("connect:", StringComparison.Ordinal))
			{
				string address = service.Substring("connect:".Length);
				if (address == phone.Serial)
				{
					bool wasListed = phone.AdbState != null;
					phone.SetListed(true);
					OkayWith(stream, (wasListed ? "already connected to " : "connected to ") + address);
				}
				else
				{
					OkayWith(stream, string.Format("failed to connect to {0}", address));
				}
				return;
			}
			if (service.StartsWith("disconnect:", StringComparison.Ordinal))
			{
				string address = service.Substring("disconnect:".Length);
				if (address.Length == 0 || address == phone.Serial)
				{
					phone.SetListed(false);
					DropTransport();
					OkayWith(stream, "disconnected " + (address.Length == 0 ? "everything" : address));
				}
				else
				{
					Fail(stream, string.Format("no such device '{0}'", address));
				}
				return;
			}
			if (service.StartsWith("transport", StringComparison.Ordinal))
			{
				string serial = service.StartsWith("transport:", StringComparison.Ordinal) ? service.Substring("transport:".Length) : null;
				if (CheckDevice(stream, serial, true))
				{
					Okay(stream);
					string local = ReadRequest(stream);
					if (local != null)
					{
						HandleLocal(stream, local);
					}
				}
				return;
			}

			// The rest are about one device.
			if (service.StartsWith("wait-for-", StringComparison.Ordinal))
			{
				// Waits until the phone is there and usable (a second OKAY), as adb does.
				while (!stopped && phone.AdbState != "device")
				{
					Thread.Sleep(250);
				}
				Okay(stream);
				Okay(stream);
				return;
			}
			if (!CheckDevice(stream, target, false))
			{
				return;
			}
			if (service == "get-state")
			{
				OkayWith(stream, phone.AdbState);
			}
			else if (service == "get-serialno")
			{
				OkayWith(stream, phone.Serial);
			}
			else if (service == "get-devpath")
			{
				OkayWith(stream, "unknown");
			}
			else if (service == "features")
			{
				OkayWith(stream, "cmd,stat_v2,shell_v2");
			}
			else if (service.StartsWith("forward:", StringComparison.Ordinal))
			{
				AddForward(stream, service.Substring("forward:".Length));
			}
			else if (service.StartsWith("killforward:", StringComparison.Ordinal))
			{
				RemoveForward(stream, service.Substring("killforward:".Length));
			}
			else if (service == "killforward-all")
			{
				RemoveAllForwards();
				Okay(stream);
				Okay(stream);
			}
			else if (service == "list-forward")
			{
				StringBuilder sb = new StringBuilder();
				lock (forwards)
				{
					foreach (Forward forward in forwards.Values)
					{
						sb.AppendFormat("{0} tcp:{1} tcp:{2}\n", phone.Serial, forward.LocalPort, forward.RemotePort);
					}
				}
				OkayWith(stream, sb.ToString());
			}
			else
			{
				Fail(stream, "unknown host service");
			}
		}

		/// <summary>
		/// FAIL with adb's reason when the named device (or any device, for a null serial) is not
		/// there, or, when a transport is wanted, not authorized.
		/// </summary>
		private bool CheckDevice(Stream stream, string serial, bool forTransport)
		{
			string state = phone.AdbState;
			if (state == null || (serial != null && serial != phone.Serial))
			{
				Fail(stream, serial == null ? "no devices/emulators found" : string.Format("device '{0}' not found", serial));
				return false;
			}
			if (forTransport && state == "unauthorized")
			{
				Fail(stream, "device unauthorized.\nThis adb server's $ADB_VENDOR_KEYS is not set\nTry 'adb kill-server' if that seems wrong.\nOtherwise check for a confirmation dialog on your device.");
				return false;
			}
			return true;
		}

		private string DeviceLine(bool longListing)
		{
			string state = phone.AdbState;
			if (state == null)
			{
				return string.Empty;
			}
			if (!longListing)
			{
				return string.Format("{0}\t{1}\n", phone.Serial, state);
			}
			return string.Format("{0}\t{1} product:{2} model:{3} device:{4} transport_id:1\n", phone.Serial, state,
				phone.GetProp("ro.product.name"), phone.GetProp("ro.product.model").Replace(' ', '_'), phone.GetProp("ro.product.device"));
		}

		#endregion

		#region forwards

		/// <summary>
		/// A forward from a TCP port of this computer to one of the phone's ports.
		/// </summary>
		private sealed class Forward
		{
			public int LocalPort;
			public int RemotePort;
			public TcpListener Listener;
		}

		/// <summary>
		/// The connections made through forwards; they end with the transport.
		/// </summary>
		private readonly List<Socket> forwarded = new List<Socket>();

		/// <summary>
		/// [norebind:]tcp:&lt;local&gt;;tcp:&lt;remote&gt;. Answers OKAY OKAY (and, for local port
		/// 0, the port taken), or OKAY FAIL with the reason.
		/// </summary>
		private void AddForward(Stream stream, string spec)
		{
			bool noRebind = false;
			if (spec.StartsWith("norebind:", StringComparison.Ordinal))
			{
				noRebind = true;
				spec = spec.Substring("norebind:".Length);
			}
			string[] parts = spec.Split(';');
			int local, remote;
			if (parts.Length != 2 || !TryParseTcp(parts[0], out local) || !TryParseTcp(parts[1], out remote))
			{
				Fail(stream, "bad forward: " + spec);
				return;
			}
			Okay(stream);
			lock (forwards)
			{
				Forward existing;
				if (local != 0 && forwards.TryGetValue(local, out existing))
				{
					if (noRebind)
					{
						Fail(stream, "cannot rebind existing socket");
						return;
					}
					existing.RemotePort = remote;
					Okay(stream);
					return;
				}
				Forward forward = new Forward { RemotePort = remote };
				try
				{
					forward.Listener = new TcpListener(IPAddress.Loopback, local);
					forward.Listener.Start();
				}
				catch (SocketException ex)
				{
					Fail(stream, "cannot bind listener: " + ex.Message);
					return;
				}
				forward.LocalPort = ((IPEndPoint)forward.Listener.LocalEndpoint).Port;
				forwards[forward.LocalPort] = forward;
				Thread thread = new Thread(() => ForwardLoop(forward)) { IsBackground = true, Name = "forward tcp:" + forward.LocalPort };
				thread.Start();
				if (local == 0)
				{
					OkayWith(stream, forward.LocalPort.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					Okay(stream);
				}
			}
		}

		private static bool TryParseTcp(string text, out int port)
		{
			port = 0;
			return text.StartsWith("tcp:", StringComparison.Ordinal) && int.TryParse(text.Substring(4), NumberStyles.None, CultureInfo.InvariantCulture, out port);
		}

		private void RemoveForward(Stream stream, string spec)
		{
			int local;
			Forward forward = null;
			if (TryParseTcp(spec, out local))
			{
				lock (forwards)
				{
					if (forwards.TryGetValue(local, out forward))
					{
						forwards.Remove(local);
					}
				}
			}
			if (forward == null)
			{
				Fail(stream, string.Format("listener '{0}' not found", spec));
				return;
			}
			forward.Listener.Stop();
			Okay(stream);
			Okay(stream);
		}

		/// <summary>
		/// The transport to the phone goes (disconnect, server end, reboot): the forwards and the
		/// connections through them are closed.
		/// </summary>
		private void DropTransport()
		{
			RemoveAllForwards();
			List<Socket> open;
			lock (forwarded)
			{
				open = new List<Socket>(forwarded);
				forwarded.Clear();
			}
			foreach (Socket socket in open)
			{
				try
				{
					socket.Shutdown(SocketShutdown.Both);
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
				socket.Close();
			}
		}

		private void RemoveAllForwards()
		{
			List<Forward> all;
			lock (forwards)
			{
				all = new List<Forward>(forwards.Values);
				forwards.Clear();
			}
			foreach (Forward forward in all)
			{
				forward.Listener.Stop();
			}
		}

		/// <summary>
		/// Each connection to the local port goes to the phone's port the forward names at that
		/// moment.
		/// </summary>
		private void ForwardLoop(Forward forward)
		{
			while (true)
			{
				Socket socket;
				try
				{
					socket = forward.Listener.AcceptSocket();
				}
				catch (SocketException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				socket.NoDelay = true;
				lock (forwarded)
				{
					forwarded.RemoveAll(s => !s.Connected);
					forwarded.Add(socket);
				}
				phone.ConnectPort(forward.RemotePort, socket);
			}
		}

		#endregion

		#region device services

		/// <summary>
		/// One of the phone's services, on a connection switched to the phone.
		/// </summary>
		private void HandleLocal(NetworkStream stream, string service)
		{
			int colon = service.IndexOf(':');
			string name = colon < 0 ? service : service.Substring(0, colon);
			string argument = colon < 0 ? string.Empty : service.Substring(colon + 1);
			switch (name)
			{
				case "shell":
					Okay(stream);
					Write(stream, shell.Run(argument));
					break;
				case "exec":
					Okay(stream);
					Write(stream, shell.Run(argument));
					break;
				case "sync":
					Okay(stream);
					using (BufferedStream buffered = new BufferedStream(stream))
					{
						new SyncService(phone, buffered).Run();
					}
					break;
				case "tcpip":
					Okay(stream);
					Write(stream, string.Format("restarting in TCP mode port: {0}\n", argument));
					break;
				case "usb":
					Okay(stream);
					Write(stream, "restarting in USB mode\n");
					break;
				case "root":
					Okay(stream);
					Write(stream, "adbd cannot run as root in production builds\n");
					break;
				case "unroot":
					Okay(stream);
					Write(stream, "adbd not running as root\n");
					break;
				case "remount":
					Okay(stream);
					Write(stream, "remount failed: Operation not permitted\n");
					break;
				case "reboot":
					// The phone restarts: what ran on it stops, and the forwards to it go.
					Okay(stream);
					phone.Shutdown();
					DropTransport();
					break;
				default:
					Fail(stream, "closed");
					break;
			}
		}

		#endregion
	}
}
