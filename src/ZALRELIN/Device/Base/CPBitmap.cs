using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The phone's wallpaper files (.cpbitmap): the raw pixels, 4 bytes each in B, G, R, A order,
	/// row after row, each row padded to a multiple of 8 pixels; then a footer of five
	/// little-endian 32-bit numbers: width, height, the number of images (1) and two words of
	/// flags (0).
	/// </summary>
	public static class CPBitmap
	{
		private const int FooterSize = 20;
		private const int RowAlignment = 8;

		/// <summary>
		/// Decodes a .cpbitmap file into a 32-bit bitmap.
		/// </summary>
		public static Bitmap FromFile(string path)
		{
			byte[] data = File.ReadAllBytes(path);
			if (data.Length < FooterSize)
			{
				throw new InvalidDataException(path + " is too short for a cpbitmap file.");
			}
			int width = BitConverter.ToInt32(data, data.Length - FooterSize);
			int height = BitConverter.ToInt32(data, data.Length - FooterSize + 4);
			int stride = AlignedWidth(width) * 4;
			if (width <= 0 || height <= 0 || (long)stride * height > data.Length - FooterSize)
			{
				throw new InvalidDataException(string.Format("{0} holds no {1}x{2} cpbitmap image.", path, width, height));
			}
			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < height; y++)
				{
					Marshal.Copy(data, y * stride, new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), width * 4);
				}
			}
			finally
			{
				bitmap.UnlockBits(bits);
			}
			return bitmap;
		}

		/// <summary>
		/// Writes the image as a .cpbitmap file for a phone of the given system version (all
		/// versions read this same layout).
		/// </summary>
		public static void SaveToFile(Image image, string path, Version version)
		{
			int width = image.Width;
			int height = image.Height;
			int stride = AlignedWidth(width) * 4;
			byte[] data = new byte[stride * height + FooterSize];
			using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.DrawImage(image, 0, 0, width, height);
				}
				BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				try
				{
					for (int y = 0; y < height; y++)
					{
						Marshal.Copy(new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), data, y * stride, width * 4);
					}
				}
				finally
				{
					bitmap.UnlockBits(bits);
				}
			}
			int footer = stride * height;
			LEBytes(width).CopyTo(data, footer);
			LEBytes(height).CopyTo(data, footer + 4);
			LEBytes(1).CopyTo(data, footer + 8);
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			File.WriteAllBytes(path, data);
		}

		/// <summary>
		/// Saves the .cpbitmap file at srcPath as an image file of the given format. False (and
		/// no file) when srcPath is empty, missing or no cpbitmap file.
		/// </summary>
		public static bool ConvertTo(string srcPath, string destPath, ImageFormat format)
		{
			if (string.IsNullOrEmpty(srcPath) || string.IsNullOrEmpty(destPath) || !File.Exists(srcPath))
			{
				return false;
			}
			try
			{
				using (Bitmap bitmap = FromFile(srcPath))
				{
					bitmap.Save(destPath, format);
				}
				return true;
			}
			catch (Exception ex)
			{
				Loger.WriteLine(string.Format("Convert {0} from cpbitmap error: ", srcPath), ex);
				return false;
			}
		}

		private static int AlignedWidth(int width)
		{
			return (width + RowAlignment - 1) / RowAlignment * RowAlignment;
		}

		private static byte[] LEBytes(int value)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			return bytes;
		}
	}
}
