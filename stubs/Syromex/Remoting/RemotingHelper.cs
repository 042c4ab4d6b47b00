// Stand-in for Syromex.Remoting.RemotingHelper: starts a helper program (the converter) as a
// remoting server and creates objects in it, over a TCP channel bound to 127.0.0.1.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Syromex.COM;

namespace Syromex.Remoting
{
	public static class RemotingHelper
	{
		/// <summary>
		/// How long a started server may take to publish its class factory.
		/// </summary>
		private const int ServerStartTimeout = 30000;

		private static readonly object syncRoot = new object();
		private static TcpChannel clientChannel;

		/// <summary>
		/// Starts serverFileName (looked for beside the assembly that holds type, then beside the
		/// program) as a remoting server and creates a type object in it. With SingleUse every call
		/// gets a server process of its own, which ends when the object is released.
		/// </summary>
		public static object CreateRemotingInstance(string serverFileName, Type type, RegistrationConnectionType connectionType)
		{
			EnsureClientChannel();
			string serverPath = FindServer(serverFileName, type);
			string factoryUri = StartServer(serverPath);
			IRemotingClassFactory factory = (IRemotingClassFactory)Activator.GetObject(typeof(IRemotingClassFactory), factoryUri);
			return factory.CreateInstance(type.FullName);
		}

		/// <summary>
		/// True for a proxy of an object in another process.
		/// </summary>
		public static bool IsRemotingObject(object obj)
		{
			return obj != null && RemotingServices.IsTransparentProxy(obj);
		}

		/// <summary>
		/// Releases an object made by CreateRemotingInstance (its server then ends), or disposes a
		/// local one.
		/// </summary>
		public static void DisposeRemotingObject(object obj)
		{
			COMHelper.DisposeComObject(obj);
		}

		/// <summary>
		/// A channel of the program's own, so servers can call back objects the program hands them
		/// (progress callbacks).
		/// </summary>
		private static void EnsureClientChannel()
		{
			lock (syncRoot)
			{
				if (clientChannel != null)
					return;
				Hashtable properties = new Hashtable();
				properties["name"] = "remoting-client-" + Guid.NewGuid().ToString("N");
				properties["port"] = 0;
				properties["bindTo"] = "127.0.0.1";
				properties["machineName"] = "127.0.0.1";
				BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
				serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
				TcpChannel channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider);
				ChannelServices.RegisterChannel(channel, false);
				clientChannel = channel;
			}
		}

		private static string FindServer(string serverFileName, Type type)
		{
			string[] folders = new string[]
			{
				Path.GetDirectoryName(type.Assembly.Location),
				AppDomain.CurrentDomain.BaseDirectory,
			};
			foreach (string folder in folders)
			{
				if (string.IsNullOrEmpty(folder))
					continue;
				string path = Path.Combine(folder, serverFileName);
				if (File.Exists(path))
					return path;
			}
			throw new FileNotFoundException("The remoting server program was not found.", serverFileName);
		}

		/// <summary>
		/// Starts the server and waits for the line with its class factory's URI.
		/// </summary>
		private static string StartServer(string serverPath)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo();
			string arguments = RemotingServer.ServerArgument + " " + Process.GetCurrentProcess().Id;
			if (Type.GetType("Mono.Runtime") != null && Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// On this runtime the server is run by the same runtime executable as the program.
				startInfo.FileName = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(RuntimeEnvironment.GetRuntimeDirectory().TrimEnd(Path.DirectorySeparatorChar)))), "bin", "mono");
				if (!File.Exists(startInfo.FileName))
					startInfo.FileName = "mono";
				startInfo.Arguments = "\"" + serverPath + "\" " + arguments;
			}
			else
			{
				startInfo.FileName = serverPath;
				startInfo.Arguments = arguments;
			}
			startInfo.WorkingDirectory = Path.GetDirectoryName(serverPath);
			startInfo.UseShellExecute = false;
			startInfo.CreateNoWindow = true;
			startInfo.RedirectStandardOutput = true;

			Process process = Process.Start(startInfo);
			string factoryUri = null;
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = process.StandardOutput.ReadLine()) != null)
				{
					if (factoryUri == null && line.StartsWith(RemotingServer.ReadyPrefix, StringComparison.Ordinal))
					{
						factoryUri = line.Substring(RemotingServer.ReadyPrefix.Length).Trim();
						lock (process)
						{
							Monitor.PulseAll(process);
						}
					}
				}
				lock (process)
				{
					Monitor.PulseAll(process);
				}
			});
			reader.IsBackground = true;
			reader.Name = "remoting server output";
			lock (process)
			{
				reader.Start();
				Monitor.Wait(process, ServerStartTimeout);
			}
			if (factoryUri == null)
			{
				if (!process.HasExited)
					process.Kill();
				throw new RemotingException("The remoting server " + Path.GetFileName(serverPath) + " did not start.");
			}
			return factoryUri;
		}
	}
}
