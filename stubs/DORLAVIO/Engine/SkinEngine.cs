// Stand-in for DORLAVIO.Engine.SkinEngine (the skin image store of the skinned controls). The
// original skin packages are encrypted and are not read; a skin here is a plain folder
// Skins/<skin name>/ beside the program holding image files named after the skin entries
// (e.g. "imgAboutLogo.png"). Without such a folder the controls draw without skin images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace DORLAVIO.Engine
{
	public static class SkinEngine
	{
		private static readonly string[] extensions = new string[] { ".png", ".gif", ".bmp", ".jpg", ".ico" };
		private static readonly object sync = new object();
		private static readonly Dictionary<string, Image> cache = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);
		private static string skinFolder;

		/// <summary>
		/// Makes the named skin active. The key of the original encrypted packages is not used.
		/// </summary>
		public static void ChangeSkin(string name, string encryptKey)
		{
			lock (sync)
			{
				skinFolder = null;
				cache.Clear();
				if (!string.IsNullOrEmpty(name))
				{
					string folder = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skins"), name);
					if (Directory.Exists(folder))
						skinFolder = folder;
				}
			}
		}

		/// <summary>
		/// The image of a skin entry, or null when the active skin has none. An entry written
		/// "Name(n)" falls back to the image "Name".
		/// </summary>
		public static Image GetImage(string entry)
		{
			if (string.IsNullOrEmpty(entry))
				return null;
			lock (sync)
			{
				if (skinFolder == null)
					return null;
				Image image;
				if (cache.TryGetValue(entry, out image))
					return image;
				image = LoadImage(entry);
				if (image == null)
				{
					int open = entry.LastIndexOf('(');
					if (open > 0 && entry.EndsWith(")", StringComparison.Ordinal))
						image = LoadImage(entry.Substring(0, open));
				}
				cache[entry] = image;
				return image;
			}
		}

		private static Image LoadImage(string name)
		{
			foreach (string extension in extensions)
			{
				string file = Path.Combine(skinFolder, name + extension);
				if (File.Exists(file))
				{
					// Read into memory so the file is not held open.
					using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(file)))
					using (Image loaded = Image.FromStream(stream))
					{
						if (loaded.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif))
							return Image.FromStream(new MemoryStream(File.ReadAllBytes(file)));
						return new Bitmap(loaded);
					}
				}
			}
			return null;
		}
	}
}
