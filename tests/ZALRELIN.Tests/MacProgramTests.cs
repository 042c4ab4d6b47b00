extern alias MobileTransExe;

using System;
using System.Reflection;
using System.Threading;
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
	/// and the program ends when the host is told to terminate. (The program is referenced under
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

				app.BeginInvokeOnMainThread(() => app.Terminate(app));
				Assert.True(appThread.Join(30000), "Main did not return after Terminate");
				Assert.Null(failure);
			}
			finally
			{
				Environment.CurrentDirectory = currentDirectory;
			}
		}
	}
}
