using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Management;
using ZALRELIN.UI.Connection;
using ZALRELIN.UI.Main;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// Phones plugged in (the phone stand-ins started) are found and connect to the screens: the
	/// Windows program's phone-to-phone page takes two iPhones as source and destination, an
	/// Android phone passes the program's platform filter onto the page, and an iPhone waiting
	/// for "Trust this computer?" brings up the page's trust window (its connection's step and
	/// status are the ones the page reads).
	/// </summary>
	[Collection("usbmuxd")]
	public class PhoneConnectionTests
	{
		private const int Wait = 120000;

		/// <summary>
		/// A stand-in started with the arguments; it prints its first line, then its log is read
		/// so it never blocks on a full pipe.
		/// </summary>
		private static Process Start(string exe, string arguments, out string firstLine)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + path + "\" " + arguments);
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			Process process = Process.Start(start);
			firstLine = process.StandardOutput.ReadLine();
			Thread drain = new Thread(() => process.StandardOutput.ReadToEnd());
			drain.IsBackground = true;
			drain.Start();
			return process;
		}

		/// <summary>
		/// iPhones behind one multiplexer on a free port, which the program is pointed at.
		/// </summary>
		private static Process StartIPhones(int count, string options)
		{
			string arguments = "-port 0 -stdin " + options;
			for (int i = 0; i < count; i++)
			{
				arguments += " -data \"" + Path.Combine(Path.GetTempPath(), "phone-connection-" + Guid.NewGuid().ToString("N")) + "\"";
			}
			string line;
			Process process = Start("iPhone.exe", arguments, out line);
			Assert.StartsWith("usbmuxd listening", line);
			USBMuxdClient.EndPoint = new IPEndPoint(IPAddress.Loopback, int.Parse(line.Substring(line.LastIndexOf(':') + 1)));
			return process;
		}

		/// <summary>
		/// Unplugs the phones (the stand-in ends with its input) and waits until the hub has let
		/// their connections go.
		/// </summary>
		private static void Unplug(Process process)
		{
			process.StandardInput.Close();
			if (!process.WaitForExit(10000))
			{
				process.Kill();
			}
			ConnectionHub.WirelessScan(null, null).WaitDone(Wait);
			for (int i = 0; i < 100 && DeviceManager.Devices.Count > 0; i++)
			{
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Runs the window's messages until done, clicking Retry where a connection ended first
		/// (as a user does when a second phone's trust prompt replaced the first one's).
		/// </summary>
		private static bool PumpUntil(Form form, Func<bool> done)
		{
			for (DateTime end = DateTime.Now.AddMilliseconds(Wait); DateTime.Now < end; Thread.Sleep(20))
			{
				Application.DoEvents();
				if (done())
					return true;
				foreach (Button retry in form.Controls.Find("btnReConnect", true).OfType<Button>())
				{
					if (retry.Visible && retry.Enabled)
						retry.PerformClick();
				}
			}
			return false;
		}

		private static ConnectControl Side(Form form, ConnectAs side)
		{
			return WindowsProgramTests.FindAll<ConnectControl>(form).Single(c => c.ConnectAs == side);
		}

		private static bool IsConnected(ConnectControl control)
		{
			return control.Device != null && control.Device.Connection.IsOnline
				&& control.Controls.Find("lbConnected", true).Single().Visible;
		}

		[Fact]
		public void TwoIPhonesConnectAsSourceAndDestinationWithTheirNamesAndFlip()
		{
			WindowsProgramTests.StartProgram();
			Process phones = StartIPhones(2, string.Empty);
			try
			{
				using (TransferMainForm form = new TransferMainForm())
				{
					form.Show();
					ConnectControl source = Side(form, ConnectAs.Source);
					ConnectControl dest = Side(form, ConnectAs.Dest);
					Control contacts = form.Controls.Find("stContacts", true).Single();
					Assert.True(PumpUntil(form, () => IsConnected(source) && IsConnected(dest) && contacts.Text == "Contacts(3)"),
						"source: " + source.Controls.Find("lbPhoneName", true).Single().Text + ", destination: " + dest.Controls.Find("lbPhoneName", true).Single().Text);
					IMobileDevice first = source.Device;
					IMobileDevice second = dest.Device;
					Assert.NotSame(first, second);
					Assert.Equal("Source: Stand-in phone", source.Controls.Find("lbPhoneName", true).Single().Text);
					Assert.Equal("Destination: Stand-in phone", dest.Controls.Find("lbPhoneName", true).Single().Text);

					// Flip swaps the two sides.
					((Button)form.Controls.Find("btnExchange", true).Single()).PerformClick();
					Assert.True(PumpUntil(form, () => Side(form, ConnectAs.Source).Device == second && Side(form, ConnectAs.Dest).Device == first
						&& IsConnected(Side(form, ConnectAs.Source)) && IsConnected(Side(form, ConnectAs.Dest))));
					form.Close();
				}
			}
			finally
			{
				Unplug(phones);
			}
		}

		[Fact]
		public void AnAndroidPhonePassesTheProgramsFilterOntoThePage()
		{
			WindowsProgramTests.StartProgram();
			string line;
			Process phone = Start("AndroidPhone.exe", string.Empty, out line);
			try
			{
				Assert.StartsWith("ready", line);
				using (TransferMainForm form = new TransferMainForm())
				{
					form.Show();
					ConnectControl source = Side(form, ConnectAs.Source);
					Assert.True(PumpUntil(form, () => IsConnected(source)));
					Assert.Equal(MobilePlatformID.Android, source.Device.DeviceInfo.OSPlatform);
					Assert.Equal("Source: nordwind NW-7 Lite", source.Controls.Find("lbPhoneName", true).Single().Text);
					form.Close();
				}
			}
			finally
			{
				Unplug(phone);
			}
		}

		[Fact]
		public void AnIPhoneWaitingForTrustShowsTheTrustWindowAndConnectsOnceTrusted()
		{
			WindowsProgramTests.StartProgram();
			Process phone = StartIPhones(1, "-hold");
			try
			{
				bool asked = false;
				using (TransferMainForm form = new TransferMainForm())
				using (System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 50 })
				{
					// The window is modal: the user, seeing it, taps Trust on the phone.
					user.Tick += delegate
					{
						if (!asked && Application.OpenForms.OfType<iOSAuthForm>().Any(f => f.Visible))
						{
							asked = true;
							phone.StandardInput.WriteLine("trust");
							phone.StandardInput.Flush();
						}
					};
					user.Start();
					form.Show();
					ConnectControl source = Side(form, ConnectAs.Source);
					Assert.True(PumpUntil(form, () => IsConnected(source)));
					Assert.True(asked, "no trust window");
					Assert.DoesNotContain(Application.OpenForms.OfType<iOSAuthForm>(), f => f.Visible);
					form.Close();
				}
			}
			finally
			{
				Unplug(phone);
			}
		}
	}
}
