// Stand-in for MonoMac.AppKit.NSWorkspace: opens URLs with the desktop's opener (xdg-open) and
// launches applications found on the PATH; false when there is none.
using System;
using System.Diagnostics;
using System.IO;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public class NSWorkspace : NSObject
	{
		private static readonly NSWorkspace sharedWorkspace = new NSWorkspace();

		private NSWorkspace()
		{
		}

		public static NSWorkspace SharedWorkspace
		{
			get { return sharedWorkspace; }
		}

		public bool OpenUrl(NSUrl url)
		{
			if (url == null)
				throw new ArgumentNullException("url");
			return Start("xdg-open", url.AbsoluteString);
		}

		public bool LaunchApplication(string appName)
		{
			if (string.IsNullOrEmpty(appName))
				return false;
			return Start(appName, string.Empty);
		}

		private static bool Start(string program, string arguments)
		{
			string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
			foreach (string dir in path.Split(Path.PathSeparator))
			{
				if (dir.Length == 0)
					continue;
				string file = Path.Combine(dir, program);
				if (!File.Exists(file))
					continue;
				try
				{
					ProcessStartInfo info = new ProcessStartInfo(file, arguments);
					info.UseShellExecute = false;
					using (Process.Start(info))
					{
						return true;
					}
				}
				catch (System.ComponentModel.Win32Exception)
				{
					return false;
				}
			}
			return false;
		}
	}
}
