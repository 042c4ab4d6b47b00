using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ZALRELIN.Common
{
	/// <summary>
	/// File deletion that survives briefly locked files, and handing files and links to the desktop.
	/// </summary>
	public static class FileUtils
	{
		const int RetryDelay = 200;

		/// <summary>
		/// Deletes the file, trying up to <paramref name="tryCount"/> times with a short pause between tries
		/// (a file just closed by another process may still be locked). Read-only files are deleted too.
		/// True when the file is gone.
		/// </summary>
		public static bool SafeDeleteFile(string fileName, int tryCount)
		{
			if (string.IsNullOrEmpty(fileName))
				return false;
			for (int i = 0; i < Math.Max(1, tryCount); i++)
			{
				try
				{
					if (!File.Exists(fileName))
						return true;
					File.SetAttributes(fileName, FileAttributes.Normal);
					File.Delete(fileName);
					return true;
				}
				catch (Exception ex)
				{
					Loger.WriteLine(string.Format("FileUtils.SafeDeleteFile({0}) try {1}: ", fileName, i + 1), ex);
				}
				if (i + 1 < tryCount)
					Thread.Sleep(RetryDelay);
			}
			return !File.Exists(fileName);
		}

		/// <summary>
		/// Deletes the folder (with its content when <paramref name="recursive"/>), trying up to
		/// <paramref name="tryCount"/> times. True when the folder is gone.
		/// </summary>
		public static bool SafeDeleteDirectory(string path, bool recursive, int tryCount)
		{
			if (string.IsNullOrEmpty(path))
				return false;
			for (int i = 0; i < Math.Max(1, tryCount); i++)
			{
				try
				{
					if (!Directory.Exists(path))
						return true;
					if (recursive)
						ClearReadOnly(new DirectoryInfo(path));
					Directory.Delete(path, recursive);
					return true;
				}
				catch (Exception ex)
				{
					Loger.WriteLine(string.Format("FileUtils.SafeDeleteDirectory({0}) try {1}: ", path, i + 1), ex);
				}
				if (i + 1 < tryCount)
					Thread.Sleep(RetryDelay);
			}
			return !Directory.Exists(path);
		}

		static void ClearReadOnly(DirectoryInfo directory)
		{
			foreach (FileInfo file in directory.GetFiles("*", SearchOption.AllDirectories))
			{
				if ((file.Attributes & FileAttributes.ReadOnly) != 0)
					file.Attributes = FileAttributes.Normal;
			}
		}

		/// <summary>Opens the link with the desktop's default handler.</summary>
		public static bool OpenUrl(string url)
		{
			return OpenUrl(url, false);
		}

		/// <summary>
		/// Opens the link with the desktop's default handler, falling back to Internet Explorer on Windows.
		/// An empty link opens nothing and gives false.
		/// </summary>
		public static bool OpenUrl(string url, bool openInNewWindow)
		{
			if (string.IsNullOrEmpty(url))
				return false;
			try
			{
				if (OSUtils.IsWindows)
					Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
				else
					Process.Start(new ProcessStartInfo(DesktopOpener, Quote(url)) { UseShellExecute = false });
				return true;
			}
			catch (Exception ex)
			{
				Loger.WriteLine("FileUtils.OpenUrl: ", ex);
				return OSUtils.IsWindows && OpenUrlWithIE(url, openInNewWindow);
			}
		}

		/// <summary>Opens the link in Internet Explorer (Windows only), in a new window when asked.</summary>
		public static bool OpenUrlWithIE(string url, bool openInNewWindow)
		{
			if (string.IsNullOrEmpty(url) || !OSUtils.IsWindows)
				return false;
			try
			{
				Process.Start(new ProcessStartInfo("iexplore.exe", (openInNewWindow ? "-new " : string.Empty) + Quote(url)));
				return true;
			}
			catch (Exception ex)
			{
				Loger.WriteLine("FileUtils.OpenUrlWithIE: ", ex);
				return false;
			}
		}

		/// <summary>
		/// Shows the file in the desktop's file browser: selected in Explorer on Windows, revealed in the
		/// Finder on macOS, its folder opened elsewhere. A folder path opens that folder.
		/// </summary>
		public static void ExplorerFile(string path)
		{
			if (string.IsNullOrEmpty(path))
				return;
			try
			{
				bool isFile = File.Exists(path);
				if (OSUtils.IsWindows)
					Process.Start("explorer.exe", isFile ? "/select," + Quote(path) : Quote(path));
				else if (OSUtils.IsMacOSX)
					Process.Start("open", isFile ? "-R " + Quote(path) : Quote(path));
				else
					Process.Start(DesktopOpener, Quote(isFile ? Path.GetDirectoryName(path) : path));
			}
			catch (Exception ex)
			{
				Loger.WriteLine("FileUtils.ExplorerFile: ", ex);
			}
		}

		static string DesktopOpener
		{
			get { return OSUtils.IsMacOSX ? "open" : "xdg-open"; }
		}

		static string Quote(string text)
		{
			return "\"" + text.Replace("\"", "\\\"") + "\"";
		}
	}
}
