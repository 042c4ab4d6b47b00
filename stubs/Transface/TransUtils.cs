// Stand-in for the native transfer framework's helpers: TransUtils (one running instance, the
// registration warning, the system's version, percent encoding) and TunesUtils (the media library's
// automatic-sync setting, kept here because no media library is installed).
using System;
using System.IO;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MobileTrans.UI
{
	public static class TransUtils
	{
		private static FileStream instanceLock;

		/// <summary>
		/// Keeps this the only running copy of the program: a second copy ends at once.
		/// </summary>
		public static void RunOneInstance()
		{
			if (instanceLock != null)
				return;
			string program = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
			string file = Path.Combine(Path.GetTempPath(), program + ".instance.lock");
			try
			{
				instanceLock = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			}
			catch (IOException)
			{
				Console.Error.WriteLine("Another copy of the program is running; this one ends.");
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Tells the user about a failed registration check, in a modal alert that runs until it
		/// is answered (NSApplication.StopModal).
		/// </summary>
		public static void WarnRegistration(string message, bool registrationRemoved)
		{
			NSAlert alert = new NSAlert();
			alert.Window.Title = registrationRemoved ? "Registration removed: " + message : message;
			NSApplication.SharedApplication.InvokeOnMainThread(() =>
			{
				NSApplication.SharedApplication.RunModalForWindow(alert.Window);
				alert.Window.OrderOut(alert);
			});
		}

		public static int MacOSXVersionMajor()
		{
			return Environment.OSVersion.Version.Major;
		}

		public static int MacOSXVersionMinor()
		{
			return Environment.OSVersion.Version.Minor;
		}

		public static int MacOSXVersionBugFix()
		{
			return Math.Max(Environment.OSVersion.Version.Build, 0);
		}

		public static string RemovingPercentEncoding(string txt)
		{
			return Uri.UnescapeDataString(txt);
		}

		public static string AddingPercentEncoding(string txt)
		{
			return Uri.EscapeDataString(txt);
		}
	}

	public static class TunesUtils
	{
		private static bool autoSync = true;

		public static bool IsiTunesAutoSyncOpened()
		{
			return autoSync;
		}

		public static void OpeniTunesAutoSync()
		{
			autoSync = true;
		}

		public static void CloseiTunesAutoSync()
		{
			autoSync = false;
		}
	}
}
