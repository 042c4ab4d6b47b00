using System;
using System.IO;
using System.Security.Principal;

namespace ZALRELIN.Common
{
	/// <summary>Word size of the operating system.</summary>
	public enum OSBits
	{
		Unknown = 0,
		_16 = 16, Bits16 = _16,
		_32 = 32, Bits32 = _32,
		_64 = 64, Bits64 = _64, X64 = _64,
	}

	/// <summary>The host's operating system release; the number goes to the driver service and statistics.</summary>
	public enum OSVersionType
	{
		Unknown = 0,
		Win2000 = 1,
		WinXP = 2,
		Win2003 = 3,
		WinVista = 4,
		Win7 = 5,
		Win8 = 6,
		Win81 = 7,
		Win10 = 8,
		MacOSX = 20,
		Linux = 30,
		Android = 40,
	}

	/// <summary>The host's operating system family.</summary>
	public enum OSType
	{
		Unknown = 0,
		Windows,
		MacOSX,
		Linux,
		Android,
	}

	/// <summary>
	/// What the program runs on, worked out once from the runtime.
	/// </summary>
	public static class OSUtils
	{
		static readonly OSType osType = DetectOSType();

		static OSType DetectOSType()
		{
			switch (Environment.OSVersion.Platform)
			{
				case PlatformID.Win32NT:
				case PlatformID.Win32Windows:
				case PlatformID.Win32S:
				case PlatformID.WinCE:
					return OSType.Windows;
				case PlatformID.MacOSX:
					return OSType.MacOSX;
				case PlatformID.Unix:
					// Mono reports Unix on macOS and Android too.
					if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ANDROID_ROOT")) && Directory.Exists("/system"))
						return OSType.Android;
					if (Directory.Exists("/System/Library/CoreServices") && Directory.Exists("/Applications"))
						return OSType.MacOSX;
					return OSType.Linux;
				default:
					return OSType.Unknown;
			}
		}

		public static OSType OSType
		{
			get { return osType; }
		}

		public static bool IsWindows
		{
			get { return osType == OSType.Windows; }
		}

		public static bool IsMacOSX
		{
			get { return osType == OSType.MacOSX; }
		}

		public static bool IsAndroid
		{
			get { return osType == OSType.Android; }
		}

		/// <summary>True when running on Mono rather than Microsoft's runtime.</summary>
		public static bool IsMonoCS
		{
			get { return Type.GetType("Mono.Runtime") != null; }
		}

		/// <summary>Windows XP (5.1) or later.</summary>
		public static bool IsWindowsXPOrUp
		{
			get
			{
				Version v = Environment.OSVersion.Version;
				return IsWindows && (v.Major > 5 || (v.Major == 5 && v.Minor >= 1));
			}
		}

		/// <summary>Windows Vista (6.0) or later.</summary>
		public static bool IsVistaOrUp
		{
			get { return IsWindows && Environment.OSVersion.Version.Major >= 6; }
		}

		/// <summary>Whether the user runs with administrator (on Unix: root) rights.</summary>
		public static bool IsAdminUser
		{
			get
			{
				if (!IsWindows)
					return Environment.UserName == "root";
				try
				{
					using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
					{
						return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
					}
				}
				catch (Exception ex)
				{
					Loger.WriteLine("OSUtils.IsAdminUser: ", ex);
					return false;
				}
			}
		}

		public static OSBits OSBits
		{
			get { return Environment.Is64BitOperatingSystem ? OSBits._64 : OSBits._32; }
		}

		public static OSVersionType OSVersion
		{
			get
			{
				switch (osType)
				{
					case OSType.MacOSX:
						return OSVersionType.MacOSX;
					case OSType.Linux:
						return OSVersionType.Linux;
					case OSType.Android:
						return OSVersionType.Android;
					case OSType.Windows:
						Version v = Environment.OSVersion.Version;
						if (v.Major >= 10)
							return OSVersionType.Win10;
						if (v.Major == 6)
							return v.Minor >= 3 ? OSVersionType.Win81 : v.Minor == 2 ? OSVersionType.Win8 : v.Minor == 1 ? OSVersionType.Win7 : OSVersionType.WinVista;
						if (v.Major == 5)
							return v.Minor >= 2 ? OSVersionType.Win2003 : v.Minor == 1 ? OSVersionType.WinXP : OSVersionType.Win2000;
						return OSVersionType.Unknown;
					default:
						return OSVersionType.Unknown;
				}
			}
		}
	}
}
