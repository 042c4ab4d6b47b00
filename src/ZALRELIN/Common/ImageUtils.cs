using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace ZALRELIN.Common
{
	/// <summary>How an image is fitted to a new size.</summary>
	public enum StretchSizeMode
	{
		/// <summary>Scaled to fill the size exactly, the aspect ratio not kept.</summary>
		Stretch,
	}

	/// <summary>
	/// Image resizing and encoding.
	/// </summary>
	public static class ImageUtils
	{
		/// <summary>A new bitmap of <paramref name="size"/> holding the image fitted by <paramref name="mode"/>.</summary>
		public static Bitmap StretchImage(Image image, Size size, StretchSizeMode mode)
		{
			if (image == null)
				throw new ArgumentNullException("image");
			Bitmap bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;
				g.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
			return bitmap;
		}

		/// <summary>The image encoded in <paramref name="format"/>.</summary>
		public static byte[] GetImageData(Image image, ImageFormat format)
		{
			if (image == null)
				throw new ArgumentNullException("image");
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, format);
				return stream.ToArray();
			}
		}
	}
}
