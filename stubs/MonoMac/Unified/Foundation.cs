// Stand-in for the unified-API Foundation types that the SyroMex.DraveBexBackpMac binding uses
// (NSObject with the generated-binding members, NSString, NSFileManager, NSTask, NSLocale). There
// is no Objective-C runtime here: a binding whose native init fails gets no handle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Foundation
{
	public sealed class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = null;

		private NSObjectFlag()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name, bool isWrapper)
		{
			Name = name;
			IsWrapper = isWrapper;
		}

		public string Name { get; private set; }

		public bool IsWrapper { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute(string selector)
		{
			Selector = selector;
		}

		public string Selector { get; private set; }
	}

	public class NSObject
	{
		private static long lastHandle;
		private IntPtr handle;

		public NSObject()
		{
			InitializeHandle(new IntPtr(System.Threading.Interlocked.Increment(ref lastHandle)), "init");
		}

		protected NSObject(NSObjectFlag x)
		{
		}

		protected internal NSObject(IntPtr handle)
		{
			this.handle = handle;
			ObjCRuntime.Runtime.Register(this);
		}

		public IntPtr Handle
		{
			get { return handle; }
		}

		/// <summary>
		/// The native class; a managed-only object has none.
		/// </summary>
		public virtual IntPtr ClassHandle
		{
			get { return IntPtr.Zero; }
		}

		/// <summary>
		/// The receiver for messages to the superclass's implementation.
		/// </summary>
		public IntPtr SuperHandle
		{
			get { return handle; }
		}

		protected bool IsDirectBinding { get; set; }

		/// <summary>
		/// Takes the handle a native init returned; a null handle means the init failed.
		/// </summary>
		protected void InitializeHandle(IntPtr handle, string initSelector)
		{
			if (handle == IntPtr.Zero)
				throw new Exception(string.Format("Could not create an native instance of the type '{0}': the native '{1}' method returned nil.", GetType().FullName, initSelector));
			this.handle = handle;
			ObjCRuntime.Runtime.Register(this);
		}
	}

	public class NSString : NSObject
	{
		private readonly string value;

		public NSString(string str)
		{
			if (str == null)
				throw new ArgumentNullException("str");
			value = str;
		}

		public static implicit operator string(NSString str)
		{
			return str == null ? null : str.value;
		}

		public NSString AppendPathComponent(NSString str)
		{
			if (str == null)
				throw new ArgumentNullException("str");
			return new NSString(Path.Combine(value, str.value));
		}

		public override string ToString()
		{
			return value;
		}
	}

	public class NSError : NSObject
	{
		internal NSError(string domain, int code, string description)
		{
			Domain = domain;
			Code = code;
			LocalizedDescription = description;
		}

		public string Domain { get; private set; }

		public int Code { get; private set; }

		public string LocalizedDescription { get; private set; }
	}

	public class NSFileSystemAttributes
	{
		internal NSFileSystemAttributes(ulong freeSize)
		{
			FreeSize = freeSize;
		}

		public ulong FreeSize { get; private set; }
	}

	public class NSFileManager : NSObject
	{
		private static readonly NSFileManager defaultManager = new NSFileManager();

		[DllImport("libc", SetLastError = true)]
		private static extern int symlink(string target, string linkpath);

		private NSFileManager()
		{
		}

		public static NSFileManager DefaultManager
		{
			get { return defaultManager; }
		}

		/// <summary>
		/// Makes a symbolic link at path that points to destPath.
		/// </summary>
		public bool CreateSymbolicLink(string path, string destPath, out NSError error)
		{
			error = null;
			if (symlink(destPath, path) == 0)
				return true;
			int errno = Marshal.GetLastWin32Error();
			error = new NSError("NSPOSIXErrorDomain", errno, string.Format("Could not link {0} to {1} (errno {2}).", path, destPath, errno));
			return false;
		}

		/// <summary>
		/// The free space of the file system that holds the path; null when the path is
		/// not there.
		/// </summary>
		public NSFileSystemAttributes GetFileSystemAttributes(string path)
		{
			if (!File.Exists(path) && !Directory.Exists(path))
				return null;
			string full = Path.GetFullPath(path);
			DriveInfo best = null;
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				string root = drive.RootDirectory.FullName;
				if (full.StartsWith(root, StringComparison.Ordinal) && (best == null || root.Length > best.RootDirectory.FullName.Length))
				{
					try
					{
						if (drive.IsReady)
							best = drive;
					}
					catch (IOException)
					{
					}
				}
			}
			if (best == null)
				return null;
			return new NSFileSystemAttributes((ulong)best.AvailableFreeSpace);
		}
	}

	public class NSTask : NSObject
	{
		public string LaunchPath { get; set; }

		public string[] Arguments { get; set; }

		/// <summary>
		/// Starts the program at LaunchPath with Arguments.
		/// </summary>
		public void Launch()
		{
			if (string.IsNullOrEmpty(LaunchPath))
				throw new InvalidOperationException("NSTask: launch path not set");
			ProcessStartInfo info = new ProcessStartInfo(LaunchPath);
			info.UseShellExecute = false;
			if (Arguments != null)
			{
				List<string> quoted = new List<string>();
				foreach (string arg in Arguments)
					quoted.Add("\"" + arg.Replace("\"", "\\\"") + "\"");
				info.Arguments = string.Join(" ", quoted.ToArray());
			}
			Process.Start(info).Dispose();
		}
	}

	public class NSLocale : NSObject
	{
		/// <summary>
		/// The user's languages, most preferred first (from LANGUAGE, then the UI culture), in
		/// the "en-US" form.
		/// </summary>
		public static string[] PreferredLanguages
		{
			get
			{
				List<string> result = new List<string>();
				string languages = Environment.GetEnvironmentVariable("LANGUAGE");
				if (!string.IsNullOrEmpty(languages))
				{
					foreach (string lang in languages.Split(':'))
					{
						string name = lang.Split('.')[0].Replace('_', '-');
						if (name.Length > 0 && name != "C" && name != "POSIX" && !result.Contains(name))
							result.Add(name);
					}
				}
				string culture = CultureInfo.CurrentUICulture.Name;
				if (culture.Length > 0 && !result.Contains(culture))
					result.Add(culture);
				if (result.Count == 0)
					result.Add("en");
				return result.ToArray();
			}
		}
	}
}
