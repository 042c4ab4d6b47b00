using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace ZALRELIN.Media
{
	/// <summary>
	/// Reads a media file on the computer for display.
	/// </summary>
	public class FileMediaHelper
	{
		private readonly string path;

		public FileMediaHelper(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// The picture scaled to fit within the resolution, keeping its proportions (never
		/// enlarged); null when the file is missing or is not a picture.
		/// </summary>
		public Image GetThumbnailImage(Size resolution)
		{
			if (string.IsNullOrEmpty(this.path) || !File.Exists(this.path))
			{
				return null;
			}
			try
			{
				using (FileStream stream = new FileStream(this.path, FileMode.Open, FileAccess.Read, FileShare.Read))
				using (Image image = Image.FromStream(stream))
				{
					double scale = 1.0;
					if (resolution.Width > 0 && resolution.Height > 0)
					{
						scale = Math.Min(1.0, Math.Min((double)resolution.Width / image.Width, (double)resolution.Height / image.Height));
					}
					int width = Math.Max(1, (int)Math.Round(image.Width * scale));
					int height = Math.Max(1, (int)Math.Round(image.Height * scale));
					Bitmap thumb = new Bitmap(width, height);
					using (Graphics g = Graphics.FromImage(thumb))
					{
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;
						g.DrawImage(image, 0, 0, width, height);
					}
					return thumb;
				}
			}
			catch (ArgumentException)
			{
				// Not a picture format the drawing library can read.
				return null;
			}
			catch (OutOfMemoryException)
			{
				// GDI+ reports unreadable picture data this way.
				return null;
			}
		}
	}
}
