// Stand-in phone (see iPhone.csproj): the start. Usage:
//   mono iPhone.exe [-data DIR]... [-port N] [-seed FILE] [-stdin]
// -data   a phone's folder (made and seeded at first start; default ./phone-data); each -data
//         plugs in one more phone (multiplexer device ids 1, 2, ...); the multiplexer keeps its
//         pair records in the first one
// -port   the multiplexer's TCP port on 127.0.0.1 (default 27015; 0 takes a free one)
// -seed   the seed the first start builds a phone from (default seed.json beside the program)
// Once listening it prints "usbmuxd listening on 127.0.0.1:PORT" and a line "device ID UDID" for
// each phone; it runs until killed or, with -stdin, until its standard input ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace StandIn.Phone
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			List<string> dataDirs = new List<string>();
			int port = 27015;
			string seedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
			bool watchInput = false;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "-data":
						dataDirs.Add(args[++i]);
						break;
					case "-port":
						port = int.Parse(args[++i]);
						break;
					case "-seed":
						seedPath = args[++i];
						break;
					case "-stdin":
						watchInput = true;
						break;
					default:
						Console.Error.WriteLine("Usage: iPhone.exe [-data DIR] [-port N] [-seed FILE] [-stdin]");
						return 2;
				}
			}

			StreamWriter output = new StreamWriter(Console.OpenStandardOutput());
			output.AutoFlush = true;
			Console.SetOut(output);

			if (dataDirs.Count == 0)
			{
				dataDirs.Add("phone-data");
			}
			List<Phone> phones = new List<Phone>();
			foreach (string dataDir in dataDirs)
			{
				phones.Add(new Phone(dataDir, phones.Count + 1));
			}
			MuxServer mux = new MuxServer(phones, phones[0].DataDir, port);
			foreach (Phone phone in phones)
			{
				phone.Open(seedPath, mux.SystemBuid);
			}
			mux.Start();
			Console.WriteLine("usbmuxd listening on 127.0.0.1:{0}", mux.Port);
			foreach (Phone phone in phones)
			{
				Console.WriteLine("device {0} {1}", phone.DeviceId, phone.Udid);
			}

			if (watchInput)
			{
				// The phone is unplugged when the starting process closes the pipe.
				while (Console.In.ReadLine() != null)
				{
				}
				mux.Stop();
				Environment.Exit(0);
			}
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
