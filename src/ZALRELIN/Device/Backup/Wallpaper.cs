/*
 * Represents one wallpaper file whose type and kind are stored in its WallpaperRecord, created
 * either from a loaded record or from a file name and a type. Assign copies both fields after the
 * base copy, and files are reached through the owning manager's device.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class Wallpaper
        : Media<WallpaperRecord>, IWallpaper
    {
        private WallpaperSettingManager owner;
        public Wallpaper(WallpaperSettingManager owner, WallpaperRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        public Wallpaper(WallpaperSettingManager owner, string fileName, WallpaperType type)
            : base(fileName)
        {
            this.owner = owner;
            this.Record.Type = type;
        }

        public override void Assign(object source)
        {
            base.Assign(source);
            // Sources that are not an IWallpaper get only the base copy.
            IWallpaper src = source as IWallpaper;
            if (src != null)
            {
                this.Type = src.Type;
                this.Kind = src.Kind;
            }
        }

        public override FileManager FileManager
        {
            get { return owner.Device.FileManager; }
        }

        #region IWallpaper Members

        public WallpaperType Type
        {
            get { return Record.Type; }
            set { Record.Type = value; }
        }

        public WallpaperKind Kind
        {
            get { return Record.Kind; }
            set { Record.Kind = value; }
        }
        #endregion
    }
}
