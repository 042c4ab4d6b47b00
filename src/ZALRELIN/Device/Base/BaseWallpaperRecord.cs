using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// A wallpaper of the lock screen or the home screen and its picture file.
	/// </summary>
	public class BaseWallpaperRecord : DataRecord
	{
		public WallpaperType Type;
		public WallpaperKind Kind;
		public string Title;
		public string Path;
		public string FileName;
		public string Extension;
		public string MimeType;
		public MediaType MediaType;
		public StoreMedium StoreMedium;
		public DateTime AddedTime;
		public DateTime ModifiedTime;
		public long Size;

		public BaseWallpaperRecord()
		{
		}

		/// <summary>
		/// A record of the picture at path: its name, type, size and times are taken from the file
		/// (size and times only when it is there). An empty path gives an empty record.
		/// </summary>
		public BaseWallpaperRecord(string path)
		{
			this.Path = path;
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			this.FileName = System.IO.Path.GetFileName(path);
			this.Extension = System.IO.Path.GetExtension(path).TrimStart('.');
			this.MimeType = MimeTypes.MimeTypeByExtension(this.Extension);
			this.MediaType = MediaTypeHelper.MediaTypeByExtension(this.Extension);
			FileInfo file = new FileInfo(path);
			if (file.Exists)
			{
				this.Size = file.Length;
				this.AddedTime = file.CreationTime;
				this.ModifiedTime = file.LastWriteTime;
			}
		}
	}
}
