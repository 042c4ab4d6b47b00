using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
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
	}
}
