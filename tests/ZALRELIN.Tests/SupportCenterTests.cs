using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using Syromex.Common.SupportCenter;
using Xunit;
using ZALRELIN.UI.Main;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// The Windows program's Support Center, opened from the main window's caption button. Run with
	/// a display (xvfb-run -a dotnet test).
	/// </summary>
	[Collection("Windows program")]
	public class SupportCenterTests
	{
		[Fact]
		public void FeedbackTileShowsTheFeedbackPage()
		{
			WindowsProgramTests.StartProgram();
			using (TransferMainForm main = new TransferMainForm())
			{
				main.Show();
				Application.DoEvents();
				bool guideShown = false, guideHidden = false, feedbackShown = false;
				string title = null;
				WindowsJobsTests.Answer(((Button)main.Controls.Find("btnSupportCenter", true)[0]).PerformClick, f =>
				{
					Control guide = f.Controls.Find("GuidePage", true).Single();
					Control feedback = f.Controls.Find("FeedbackPage", true).Single();
					guideShown = guide.Visible && !feedback.Visible;
					// The user clicks the Feedback tile's title.
					Control tile = guide.Controls.Find("lbTitle", true).Single(c => c.Text == "Feedback");
					typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tile, new object[] { EventArgs.Empty });
					guideHidden = !guide.Visible;
					feedbackShown = feedback.Visible && ((GPageControl)feedback.Parent).ActivePage == feedback;
					title = f.Text;
					f.Close();
				});
				Assert.True(guideShown, "the Support Center did not open on its guide page");
				Assert.True(feedbackShown && guideHidden, "the Feedback tile did not switch to the feedback page");
				Assert.Equal("Support - Feedback", title);
				main.Close();
			}
		}

		[Fact]
		public void FeedbackMailFailsOnAMalformedOrPortlessConfigurationReply()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			using (HttpListener server = new HttpListener())
			{
				server.Prefixes.Add(url);
				server.Start();
				foreach (string reply in new[] { "<cfg><hostname>", "<cfg><hostname>YWJj</hostname></cfg>" })
				{
					bool? sent = null;
					ManualResetEvent done = new ManualResetEvent(false);
					FeedBackToCBS feedback = new FeedBackToCBS();
					feedback.SendEmailComplete += success => { sent = success; done.Set(); };
					feedback.CheckUrl(url);
					IAsyncResult request = server.BeginGetContext(null, null);
					Assert.True(request.AsyncWaitHandle.WaitOne(10000), "no request for " + reply);
					HttpListenerContext context = server.EndGetContext(request);
					byte[] body = Encoding.UTF8.GetBytes(reply);
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
					Assert.True(done.WaitOne(10000), "no completion for " + reply);
					Assert.False(sent.Value, reply);
				}
			}
		}
	}
}
