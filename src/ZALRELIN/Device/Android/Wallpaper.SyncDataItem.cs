/*
 * Wraps one wallpaper record, which holds the image path and the screen the image applies to, and
 * is owned by a wallpaper setting manager. One constructor adopts a loaded record, and the other
 * fills a new one from a path and a type. Path and Type read and write that record directly.
 */
namespace ZALRELIN.Device.Android
{
	using Protocols.Packets;
	using Serialization;
	using System;

    public class Wallpaper : ZALRELIN.Device.Backup.SyncDataItem<WallpaperRecord>, ZALRELIN.Device.IWallpaper
	{
		private WallpaperSettingManager owner;

		/// <summary>
		/// new Wallpaper
		/// </summary>
		internal Wallpaper(WallpaperSettingManager owner, WallpaperRecord wallpaper)
		{
			this.owner = owner;
			Record = wallpaper;
		}

        /// <summary>
        /// new Wallpaper
        /// </summary>
        internal Wallpaper(WallpaperSettingManager owner, string path, WallpaperType wallpaperType)
        {
            this.owner = owner;
            this.Record.Path = path;
            this.Record.WallpaperType = wallpaperType;
        }

		public string Path
		{
			get
            {
                return this.Record.Path;
            }
			set
			{
                this.Record.Path = value;
			}
		}

        public WallpaperType Type
        {
            get
            {
                return this.Record.WallpaperType;
            }
            set
            {
                this.Record.WallpaperType = value;
            }
        }
    }
}
