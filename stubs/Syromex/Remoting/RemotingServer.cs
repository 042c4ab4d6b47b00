// Stand-in for Syromex.Remoting.RemotingServer: runs a helper process (the converter) as a .NET
// Remoting server on a TCP channel bound to 127.0.0.1, started by RemotingHelper in the program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Syromex.COM;

namespace Syromex.Remoting
{
	/// <summary>
	/// The class factory a server publishes; the client asks it for an object by type name.
	/// </summary>
	public interface IRemotingClassFactory
	{
		MarshalByRefObject CreateInstance(string typeName);
	}

	public static class RemotingServer
	{
		/// <summary>
		/// The argument RemotingHelper starts a server process with, followed by the client's
		/// process id.
		/// </summary>
		public const string ServerArgument = "/RemotingServer";

		/// <summary>
		/// The line a server writes to its standard output before its channel URI.
		/// </summary>
		public const string ReadyPrefix = "REMOTING-SERVER ";

		private static readonly object syncRoot = new object();
		private static readonly Dictionary<string, Type> factories = new Dictionary<string, Type>();
		private static readonly List<WeakReference> servedObjects = new List<WeakReference>();
		private static int createdCount;
		private static int lastReleaseRaised;
		private static Timer idleTimer;
		private static TcpChannel channel;

		/// <summary>
		/// Raised once, on a pool thread, when the last object this process served is released, when
		/// no client asked for an object in the time given to Initialize, or when the client process
		/// has ended.
		/// </summary>
		public static event EventHandler LastRelease;

		/// <summary>
		/// True when this process was started by RemotingHelper to serve objects.
		/// </summary>
		public static bool RunAsRemotingServer()
		{
			return Array.IndexOf(Environment.GetCommandLineArgs(), ServerArgument) > 0;
		}

		internal static bool RegisterClassFactory(Type type, RegistrationConnectionType connectionType)
		{
			if (type == null || !typeof(RemotingObject).IsAssignableFrom(type))
				return false;
			lock (syncRoot)
			{
				factories[type.FullName] = type;
			}
			return true;
		}

		/// <summary>
		/// Opens the channel, publishes the class factory and tells the client where it is (one line
		/// on standard output). If no object is asked for within idleTimeout milliseconds, or the
		/// client process ends, LastRelease is raised.
		/// </summary>
		public static void Initialize(int idleTimeout)
		{
			Hashtable properties = new Hashtable();
			properties["name"] = "remoting-server";
			properties["port"] = 0;
			properties["bindTo"] = "127.0.0.1";
			properties["machineName"] = "127.0.0.1";
			BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
			serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
			channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider);
			ChannelServices.RegisterChannel(channel, false);

			string objectUri = "factory-" + Guid.NewGuid().ToString("N");
			RemotingServices.Marshal(new ClassFactory(), objectUri, typeof(IRemotingClassFactory));

			string channelUri = ((ChannelDataStore)channel.ChannelData).ChannelUris[0];
			idleTimer = new Timer(OnIdleTimeout, null, idleTimeout, Timeout.Infinite);
			WatchClientProcess();

			Console.Out.WriteLine(ReadyPrefix + channelUri + "/" + objectUri);
			Console.Out.Flush();
		}

		private static void WatchClientProcess()
		{
			string[] args = Environment.GetCommandLineArgs();
			int index = Array.IndexOf(args, ServerArgument);
			int clientId;
			if (index < 0 || index + 1 >= args.Length || !int.TryParse(args[index + 1], out clientId))
				return;
			Thread watcher = new Thread(() =>
			{
				// Polled: the client is not this process's child, so it cannot be waited for.
				while (IsRunning(clientId))
				{
					Thread.Sleep(1000);
				}
				ReleaseAll();
			});
			watcher.IsBackground = true;
			watcher.Name = "remoting client watcher";
			watcher.Start();
		}

		private static bool IsRunning(int processId)
		{
			try
			{
				using (Process process = Process.GetProcessById(processId))
				{
					return !process.HasExited;
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		/// <summary>
		/// The client is gone, so the objects it held are released for it.
		/// </summary>
		private static void ReleaseAll()
		{
			List<RemotingObject> alive = new List<RemotingObject>();
			lock (syncRoot)
			{
				foreach (WeakReference reference in servedObjects)
				{
					RemotingObject obj = reference.Target as RemotingObject;
					if (obj != null)
						alive.Add(obj);
				}
				servedObjects.Clear();
			}
			foreach (RemotingObject obj in alive)
			{
				try
				{
					obj.Dispose();
				}
				catch (Exception ex)
				{
					Trace.TraceError("Release of " + obj.GetType().Name + " failed: " + ex.Message);
				}
			}
			ComServer.ReleaseAll();
			RaiseLastRelease();
		}

		private static void OnIdleTimeout(object state)
		{
			if (Volatile.Read(ref createdCount) == 0)
				RaiseLastRelease();
		}

		internal static void OnObjectReleased()
		{
			if (ComServer.Release() <= 0)
				RaiseLastRelease();
		}

		private static void RaiseLastRelease()
		{
			if (Interlocked.Exchange(ref lastReleaseRaised, 1) != 0)
				return;
			// Raised after the release call has returned, so its reply reaches the client before
			// the process may end.
			ThreadPool.QueueUserWorkItem(state =>
			{
				Thread.Sleep(200);
				EventHandler handler = LastRelease;
				if (handler != null)
					handler(null, EventArgs.Empty);
			});
		}

		internal static MarshalByRefObject CreateInstance(string typeName)
		{
			Type type;
			lock (syncRoot)
			{
				if (!factories.TryGetValue(typeName, out type))
					throw new RemotingException("No class factory registered for " + typeName + ".");
				// A single-use factory serves one object; later callers start a process of their own.
				factories.Remove(typeName);
			}
			RemotingObject obj = (RemotingObject)Activator.CreateInstance(type, true);
			obj.MarkServed();
			lock (syncRoot)
			{
				servedObjects.Add(new WeakReference(obj));
			}
			Interlocked.Increment(ref createdCount);
			return obj;
		}

		private class ClassFactory : MarshalByRefObject, IRemotingClassFactory
		{
			public override object InitializeLifetimeService()
			{
				return null;
			}

			public MarshalByRefObject CreateInstance(string typeName)
			{
				return RemotingServer.CreateInstance(typeName);
			}
		}
	}
}
