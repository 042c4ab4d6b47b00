using System.Drawing;
using System.ComponentModel;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the photo backup, grouped by folder.
    /// </summary>
    internal class PhotoContent
    {
        [Obfuscation]
        public PhotoFolderRecord[] Folders;
    }

    internal class PhotoFolderRecord : MediaFolderRecord
    {
        [Obfuscation]
        public PhotoRecord[] Items;
    }

    internal class PhotoRecord : MediaRecord
    {
        [Obfuscation]
        public long Id;

        /// <summary>
        /// Default values are omitted when written and restored on read, which keeps files for
        /// photos without location or orientation data small.
        /// </summary>
        [Obfuscation, DefaultValue(PhotoOrientation.None)]
        public PhotoOrientation Orientation;

        [Obfuscation, DefaultValue(0d)]
        public double Longitude;

        [Obfuscation, DefaultValue(0d)]
        public double Latitude;

        /// <summary>
        /// A Size built from an empty string is treated as the "no resolution" default, so an
        /// unknown Resolution is omitted.
        /// </summary>
        [Obfuscation, DefaultValue(typeof(Size), "")]
        public Size Resolution;
    }
}
