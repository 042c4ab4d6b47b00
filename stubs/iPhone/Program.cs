// Stand-in phone (see iPhone.csproj): the start. Usage:
//   mono iPhone.exe [-data DIR]... [-port N] [-seed FILE] [-stdin] [-hold]
// -data   a phone's folder (made and seeded at first start; default ./phone-data); each -data
//         plugs in one more phone (multiplexer device ids 1, 2, ...); the multiplexer keeps its
//         pair records in the first one
// -port   the multiplexer's TCP port on 127.0.0.1 (default 27015; 0 takes a free one)
// -seed   the seed the first start builds a phone from (default seed.json beside the program)
// -hold   the phones show "Trust this computer?" to a host they do not trust yet and leave it
//         unanswered (pairing answers PairingDialogResponsePending) until the line "trust" comes
//         on standard input (with -stdin)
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
			bool holdTrust = false;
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
					case "-hold":
						holdTrust = true;
						break;
					default:
						Console.Error.WriteLine("Usage: iPhone.exe [-data DIR] [-port N] [-seed FILE] [-stdin] [-hold]");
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
				phones.Add(new Phone(dataDir, phones.Count + 1) { HoldTrust = holdTrust });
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
				// "trust" answers the phones' trust dialogs; the phone is unplugged when the
				// starting process closes the pipe.
				string line;
				while ((line = Console.In.ReadLine()) != null)
				{
					if (line.Trim() == "trust")
					{
						foreach (Phone phone in phones)
						{
							phone.HoldTrust = false;
						}
					}
				}
				mux.Stop();
				Environment.Exit(0);
			}
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
