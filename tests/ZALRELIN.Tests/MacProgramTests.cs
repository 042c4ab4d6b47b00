extern alias MobileTransExe;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using MobileTrans.UI;
using MonoMac.AppKit;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Management;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// MainClass.Main changes the process's current directory, so no other test runs beside it.
	/// </summary>
	[CollectionDefinition("MacProgram", DisableParallelization = true)]
	public class MacProgramCollection
	{
	}

	/// <summary>
	/// The macOS program's start on the stand-in host: MainClass.Main launches the app delegate
	/// through NSApplication's run loop, the main controller comes up behind the connect window,
	/// two stand-in iPhones plugged in before the start connect once phone-to-phone is picked, and
	/// the program ends when the host is told to terminate. (The program is referenced under
	/// the alias MobileTransExe: its namespaces, such as ZALRELIN.Control, would otherwise hide
	/// names the other tests use.)
	/// </summary>
	[Collection("MacProgram")]
	public class MacProgramTests
	{
		[Fact]
		public void MainLaunchesTheConnectWindowAndEndsOnTerminate()
		{
			string currentDirectory = Environment.CurrentDirectory;
			IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2);
			MethodInfo main = typeof(MobileTransExe::MobileTrans.AppDelegate).Assembly.EntryPoint;
			Exception failure = null;
			Thread appThread = new Thread(() =>
			{
				try
				{
					main.Invoke(null, new object[] { new string[0] });
				}
				catch (Exception ex)
				{
					failure = ex;
				}
			});
			appThread.IsBackground = true;
			appThread.Start();
			try
			{
				// FinishedLaunching orders the connect window front after the controllers are set up.
				NSApplication app = null;
				bool launched = SpinWait.SpinUntil(() =>
				{
					app = NSApplication.SharedApplication;
					return !appThread.IsAlive || (app != null && app.Windows.Length > 0);
				}, 60000);
				Assert.True(launched, "the program did not finish launching");
				Assert.Null(failure);
				Assert.True(appThread.IsAlive, "Main returned before it was told to quit");
				Assert.IsType<MobileTransExe::MobileTrans.AppDelegate>(app.Delegate);
				Assert.Contains(app.Windows, window => window.IsVisible);
				// The platforms the start lets the connection hub take: Android, iPhone and Windows
				// Phone, not Symbian.
				Assert.True(ConnectionFilter.IsSupportPlatform(MobilePlatformID.Android));
				Assert.True(ConnectionFilter.IsSupportPlatform(MobilePlatformID.iOS));
				Assert.True(ConnectionFilter.IsSupportPlatform(MobilePlatformID.WindowsPhone), "Windows Phone is refused");
				Assert.False(ConnectionFilter.IsSupportPlatform(MobilePlatformID.Symbian), "Symbian is taken");

				// Phone-to-phone: both iPhones' controllers get to their Info page by themselves, and
				// Start Copy is offered once the counts have loaded.
				Transface ui = (Transface)typeof(MobileTransExe::MobileTrans.AppDelegate).GetField("transUI", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app.Delegate);
				app.BeginInvokeOnMainThread(() => ui.modeChanged(TransMode.OneClick, RestoreMode.Unassigned));
				Assert.True(SpinWait.SpinUntil(() => ui.Mobile(MobileIdentifier.Source).State == MobileState.Info && ui.Mobile(MobileIdentifier.Destination).State == MobileState.Info, 120000),
					"the iPhones stay " + ui.Mobile(MobileIdentifier.Source).State + ", " + ui.Mobile(MobileIdentifier.Destination).State);
				Assert.True(SpinWait.SpinUntil(() => ui.StartCopyEnabled, 120000), "Start Copy is not offered");
				Assert.True(SpinWait.SpinUntil(() => ui.Content(TransferContent.MUSIC).ItemCount == 1, 60000), "the songs are not counted");
				// Start Copy on the trial path with the photos, songs and videos: each arrives, the
				// copied picture beside (not over) the destination's own of its name.
				app.BeginInvokeOnMainThread(() =>
				{
					foreach (TransferContent content in new[] { TransferContent.CONTACTS, TransferContent.SMS, TransferContent.CALLLOG, TransferContent.CALENDAR })
						ui.Delegate.SetContentTransfering(content, false);
					ui.Delegate.StartTransfer();
				});
				Assert.True(SpinWait.SpinUntil(() => ui.TrialLimitWindow.IsVisible, 60000), "no trial window");
				ui.ChooseTrialLimit(1);
				Assert.True(SpinWait.SpinUntil(() => ui.CurrentTransferState == TransferState.Completed, 120000), "the copy does not end");
				Assert.Equal(4, ui.Tasks.Values.Count(task => task.State == TransferTaskState.Transfered));
				Assert.Equal(new[] { 2, 3 }, new[] { 0, 1 }.Select(i => phones.Query(i, "Media/PhotoData/Photos.sqlite", "SELECT DISTINCT ZFILENAME FROM ZGENERICASSET").Rows.Count).OrderBy(n => n));
				// The destination's library gains the song, the video and the camera roll's video.
				Dictionary<string, string[]> playlists;
				Assert.Equal(new[] { 2, 5 }, new[] { 0, 1 }.Select(i => IPhoneMediaJobTests.ReadLibrary(phones.MediaFile(i, "iTunes_Control/iTunes/iTunesDB"), out playlists).Count).OrderBy(n => n));
				app.BeginInvokeOnMainThread(() => ui.TransferWindow.Close());
				// A copy to the iPhone reads its free space (the data partition's) before it starts.
				IMobileDevice phone = DeviceManager.Devices.ToArray()[0];
				MobileTransExe::MobileTrans.TransferController transfer = new MobileTransExe::MobileTrans.TransferController(phone, null, new MobileTransExe::MobileTrans.TransferParam(), int.MaxValue, ui);
				Assert.True(transfer.CheckDestDeviceFreeSpace());
				Assert.Equal(21000000000L, typeof(MobileTransExe::MobileTrans.TransferController).GetField("destFreeSpace", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(transfer));
				// Back home: the controllers let go of the phones and the device manager's events.
				app.BeginInvokeOnMainThread(() => ui.modeChanged(TransMode.None, RestoreMode.Unassigned));
				Assert.True(SpinWait.SpinUntil(() => ui.Mobile(MobileIdentifier.Source).State == MobileState.Welcome && ui.Mobile(MobileIdentifier.Destination).State == MobileState.Welcome, 30000));

				app.BeginInvokeOnMainThread(() => app.Terminate(app));
				Assert.True(appThread.Join(30000), "Main did not return after Terminate");
				Assert.Null(failure);
			}
			finally
			{
				Environment.CurrentDirectory = currentDirectory;
				phones.Dispose();
			}
		}
	}
}
