/*
 * Represents one wallpaper file backed by a WallpaperRecord, built either from an existing record
 * or from a file name plus a wallpaper type. Type and Kind read and write the record directly.
 * File operations go through the file manager of the owning manager's device.
 */
using System;
using ZALRELIN.Device.Android.Serialization;

namespace ZALRELIN.Device.Android
{
    class Wallpaper : FileMedia<WallpaperRecord>, IWallpaper
    {
        WallpaperSettingManager owner;

        public Wallpaper(WallpaperSettingManager owner, WallpaperRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        public Wallpaper(WallpaperSettingManager owner, System.String fileName, WallpaperType wallpaperType)
            : base(fileName)
        {
            this.owner = owner;
            this.Record.Type = wallpaperType;
        }

        public WallpaperType Type
        {
            get
            {
                return Record.Type;
            }
            set
            {
                Record.Type = value;
            }
        }

        public WallpaperKind Kind
        {
            get
            {
                return Record.Kind;
            }
            set
            {
                Record.Kind = value;
            }
        }

        public override FileManager FileManager
        {
            get
            {
                return owner.Device.FileManager;
            }
        }

    }
}
