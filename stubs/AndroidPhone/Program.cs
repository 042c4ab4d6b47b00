// Stand-in for an Android phone and the adb server it is reached through. It answers, on
// 127.0.0.1:5037, the adb server's requests the program sends (host services, the shell commands,
// the sync file service, port forwards) and, behind the forwards, the phone-side daemon's XML
// protocol and its file stream port, from phone data (properties, packages, files, contacts,
// messages, call logs, calendars) it loads from a seed file and keeps in memory. Writes change
// that data. It runs until it is killed or its standard input closes.
using System;
using System.IO;

namespace AndroidPhone
{
	internal static class Program
	{
		/// <summary>
		/// AndroidPhone.exe [seed.xml]. Without a seed the seed.xml beside the program is read. The
		/// adb server port is 5037 unless ANDROID_ADB_SERVER_PORT names another, as with adb.
		/// Prints "ready &lt;port&gt; &lt;serial&gt;" once it listens. Lines on standard input:
		/// "authorize" accepts the debugging prompt of an unauthorized phone, "revoke" takes the
		/// authorisation back; the end of the input ends the program.
		/// </summary>
		private static int Main(string[] args)
		{
			string seedPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml");
			int port = 5037;
			string portText = Environment.GetEnvironmentVariable("ANDROID_ADB_SERVER_PORT");
			if (!string.IsNullOrEmpty(portText))
			{
				port = int.Parse(portText);
			}

			Phone phone;
			try
			{
				phone = Phone.Load(seedPath);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("cannot read seed {0}: {1}", seedPath, ex.Message);
				return 2;
			}

			AdbServer server = new AdbServer(phone, port);
			try
			{
				server.Start();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("cannot listen on 127.0.0.1:{0}: {1}", port, ex.Message);
				return 3;
			}
			Console.WriteLine("ready {0} {1}", port, phone.Serial);
			Console.Out.Flush();

			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				switch (line.Trim())
				{
					case "authorize":
						phone.SetAuthorized(true);
						break;
					case "revoke":
						phone.SetAuthorized(false);
						break;
				}
			}

			server.Stop();
			phone.Shutdown();
			return 0;
		}
	}
}
