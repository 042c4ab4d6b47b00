using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;

namespace Syromex.Multimedia
{
	/// <summary>
	/// Setup of the native media library and FourCC and pixel-format helpers.
	/// </summary>
	public static class MediaUtils
	{
		/// <summary>
		/// The planar YUV 4:2:0 layout the encoder takes ("YV12").
		/// </summary>
		public const uint CompressionYV12 = 0x32315659;

		private static readonly object syncRoot = new object();
		private static bool inited;

		/// <summary>
		/// True once Init has run.
		/// </summary>
		public static bool Inited
		{
			get { return inited; }
		}

		/// <summary>
		/// Tells the native media library where the program lives (rootDirectory, or this assembly's
		/// folder when empty) and where its temporary files go. Where the library is not installed
		/// this is only logged: creating a native component then fails on its own.
		/// </summary>
		public static void Init(string rootDirectory)
		{
			lock (syncRoot)
			{
				if (string.IsNullOrEmpty(rootDirectory))
				{
					rootDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				}
				try
				{
					WSLogFile.SetAppPath(rootDirectory);
					WSLogFile.SetAppResourcePath(rootDirectory);
					WSLogFile.SetAppTmpPath(Path.GetTempPath());
				}
				catch (Exception ex)
				{
					// DllNotFoundException, or a marshaler of the missing library's package.
					Trace.WriteLine("The native media library is not available: " + ex.Message);
				}
				inited = true;
			}
		}

		/// <summary>
		/// Adds directory to the PATH of this process (once), so native libraries in it are found.
		/// </summary>
		public static void AppendEnvironmentPath(string directory)
		{
			string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
			foreach (string part in path.Split(Path.PathSeparator))
			{
				if (string.Equals(part.TrimEnd(Path.DirectorySeparatorChar), directory.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
			}
			Environment.SetEnvironmentVariable("PATH", path.Length > 0 ? path + Path.PathSeparator + directory : directory);
		}

		/// <summary>
		/// The FourCC of up to four characters, the first in the lowest byte; shorter codes are
		/// padded with spaces. Null or empty gives 0.
		/// </summary>
		public static uint MakeFourCC(string fourCC)
		{
			if (string.IsNullOrEmpty(fourCC))
			{
				return 0;
			}
			string code = fourCC.Length >= 4 ? fourCC.Substring(0, 4) : fourCC.PadRight(4);
			return (uint)(byte)code[0] | ((uint)(byte)code[1] << 8) | ((uint)(byte)code[2] << 16) | ((uint)(byte)code[3] << 24);
		}

		/// <summary>
		/// The four characters of a FourCC; 0 gives an empty string.
		/// </summary>
		public static string StringFromFourCC(uint fourCC)
		{
			if (fourCC == 0)
			{
				return string.Empty;
			}
			StringBuilder code = new StringBuilder(4);
			for (int i = 0; i < 4; i++)
			{
				code.Append((char)((fourCC >> (8 * i)) & 0xFF));
			}
			return code.ToString();
		}

		/// <summary>
		/// Bits per pixel of an uncompressed picture layout; 0 for a layout not known here.
		/// </summary>
		public static int FourCCToBpp(uint compression)
		{
			switch (StringFromFourCC(compression))
			{
				case "YV12":
				case "I420":
				case "IYUV":
				case "NV12":
					return 12;
				case "YUY2":
				case "UYVY":
				case "YVYU":
					return 16;
				default:
					return 0;
			}
		}

		public static int PixelFormatToBitCount(PixelFormat pixelFormat)
		{
			return Image.GetPixelFormatSize(pixelFormat);
		}

		/// <summary>
		/// The pixel format of a DIB's bit count; 0 (Undefined) for a count DIBs do not have.
		/// </summary>
		public static PixelFormat BitCountToPixelFormat(int bitCount)
		{
			switch (bitCount)
			{
				case 32:
					return PixelFormat.Format32bppRgb;
				case 24:
					return PixelFormat.Format24bppRgb;
				case 16:
					return PixelFormat.Format16bppRgb555;
				case 8:
					return PixelFormat.Format8bppIndexed;
				case 4:
					return PixelFormat.Format4bppIndexed;
				case 1:
					return PixelFormat.Format1bppIndexed;
				default:
					return PixelFormat.Undefined;
			}
		}
	}
}
