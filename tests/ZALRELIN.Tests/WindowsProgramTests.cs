using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using Syromex.CBS;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.UI.Connection;
using ZALRELIN.UI.Main;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// The Windows program's start (ZALRELIN.UI.Main.Program) up to its main window. These tests
	/// make windows: run them with a display (xvfb-run -a dotnet test).
	/// </summary>
	[Collection("Windows program")]
	public class WindowsProgramTests
	{
		private static readonly object startLock = new object();
		private static bool started;

		/// <summary>
		/// Runs the program's own start steps that come before the main window is made, in
		/// RunApp's order (the ones that hook process-wide handlers or open the log are left out).
		/// </summary>
		internal static void StartProgram()
		{
			lock (startLock)
			{
				if (started)
					return;
				foreach (string step in new[] { "InitConfig", "LoadLanguages", "InitCustomize", "InitRegisterModule", "StartWAF", "InitDraveBex" })
				{
					MethodInfo method = typeof(Program).GetMethod(step, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
					Assert.True(method != null, "Program." + step + " is missing");
					method.Invoke(null, null);
				}
				started = true;
			}
		}

		internal static IEnumerable<T> FindAll<T>(Control root) where T : Control
		{
			foreach (Control child in root.Controls)
			{
				if (child is T)
					yield return (T)child;
				foreach (T inner in FindAll<T>(child))
					yield return inner;
			}
		}

		[Fact]
		public void MainWindowOpensOnPhoneToPhonePageWaitingForPhones()
		{
			StartProgram();
			using (TransferMainForm form = new TransferMainForm())
			{
				form.Show();
				Application.DoEvents();

				GPageControl pages = (GPageControl)form.Controls.Find("mainPageControl", true)[0];
				Assert.IsType<PhoneTransferMainControl>(pages.ActivePage);

				// A source and a destination connection control, both without a phone and on
				// their "connect a phone" page.
				List<ConnectControl> connects = new List<ConnectControl>(FindAll<ConnectControl>(form));
				Assert.Equal(2, connects.Count);
				foreach (ConnectControl connect in connects)
				{
					Assert.Null(connect.Device);
					GPageControl connectPages = (GPageControl)connect.Controls.Find("pages", true)[0];
					Assert.Contains(((Control)connectPages.ActivePage).Name, new[] { "welcomePage", "newWelcomePage" });
				}

				form.Close();
				Application.DoEvents();
				Assert.True(form.IsDisposed || !form.Visible);
			}
		}

		[Fact]
		public void UnpaidLicenceKeepsTheBuyEntriesShown()
		{
			StartProgram();
			// The licence stand-in refuses: no licence, the trial status.
			Assert.False(Program.CheckWafAuth());
			Assert.True(Program.IsTrialVersion());
			using (TransferMainForm form = new TransferMainForm())
			{
				form.Show();
				// The licence state is applied once the window is shown.
				for (int i = 0; i < 20; i++)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				Assert.True(form.Controls.Find("btnBuyNow", true)[0].Visible);
				form.Close();
			}
		}

		[Fact]
		public void SupportMailEndsWithAFailureWithoutAMailService()
		{
			string log = Path.Combine(Path.GetTempPath(), "support-" + Guid.NewGuid().ToString("N") + ".log");
			File.WriteAllText(log, "log line");
			try
			{
				Email mail = new Email();
				mail.From = "user@mail.example";
				mail.To.Add("support@vendor.example");
				mail.Subject = "Feedback";
				mail.Body = "The transfer stopped.";
				mail.Attachments.Add(FileProvider.FromFile(log));

				SyncCompletedEventArgs result = null;
				using (ManualResetEvent done = new ManualResetEvent(false))
				{
					CBSSupportHelper.SendMail(mail, SendMailOptions.SendLog, (s, e) => { result = e; done.Set(); }, null);
					Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)), "the send never completed");
				}
				Assert.False(result.IsSuccessCompleted);
				Assert.False(string.IsNullOrEmpty(result.ErrorText));
			}
			finally
			{
				File.Delete(log);
			}
		}
	}
}
