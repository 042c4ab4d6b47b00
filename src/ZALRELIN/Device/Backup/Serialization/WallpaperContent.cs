using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the wallpaper backup: a flat list.
    /// </summary>
    internal class WallpaperContent
    {
        [Obfuscation]
        public WallpaperRecord[] Items;
    }

    internal class WallpaperRecord : MediaRecord
    {
        [Obfuscation]
        public long Id;

        [Obfuscation]
        public WallpaperType Type;

        [Obfuscation]
        public WallpaperKind Kind;
    }
}
