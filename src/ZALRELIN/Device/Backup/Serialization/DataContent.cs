using System.Reflection;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Common base of every folder-like record: note folders, favorites folders, playlists and
    /// media folders.
    /// </summary>
    internal class BaseFolderRecord : DataRecord
    {
        [Obfuscation]
        public string Title;

        [Obfuscation]
        public MediaFolderCategory Category;

        [Obfuscation]
        public MediaFolderKind Kind;

        /// <summary>
        /// XmlIgnore keeps Attributes out of the saved file, so it is always at its default after
        /// loading.
        /// </summary>
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    /// <summary>
    /// Adds a numeric Id and a device path; photo and video folders derive from it.
    /// </summary>
    internal class MediaFolderRecord : BaseFolderRecord
    {
        [Obfuscation]
        public long Id;

        [Obfuscation]
        public string Path;
    }
}
