using System.Collections.Generic;
using System.Drawing;

namespace ZALRELIN.UI.Properties
{
	/// <summary>
	/// The program's built-in pictures: the default phone glyphs the connect page shows until a
	/// device's own picture has loaded. The artwork isn't part of the sources, so each is a blank
	/// (transparent) phone-sized placeholder, made once and shared.
	/// </summary>
	internal static class Resources
	{
		private const int GlyphWidth = 120;
		private const int GlyphHeight = 240;
		private static readonly Dictionary<string, Image> images = new Dictionary<string, Image>();

		internal static Image DefaultIOS
		{
			get { return GetImage("DefaultIOS"); }
		}

		internal static Image DefaultAndroid
		{
			get { return GetImage("DefaultAndroid"); }
		}

		internal static Image DefaultSymbian
		{
			get { return GetImage("DefaultSymbian"); }
		}

		internal static Image DefaultWindowPhone
		{
			get { return GetImage("DefaultWindowPhone"); }
		}

		internal static Image DefaultPhone
		{
			get { return GetImage("DefaultPhone"); }
		}

		private static Image GetImage(string name)
		{
			lock (images)
			{
				Image image;
				if (!images.TryGetValue(name, out image))
				{
					image = new Bitmap(GlyphWidth, GlyphHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					images.Add(name, image);
				}
				return image;
			}
		}
	}
}
