using System.Drawing;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the video backup, grouped by folder.
    /// </summary>
    internal class VideoContent
    {
        [Obfuscation]
        public VideoFolderRecord[] Folders;
    }

    internal class VideoFolderRecord : MediaFolderRecord
    {
        [Obfuscation]
        public VideoRecord[] Items;
    }

    /// <summary>
    /// Adds a pixel size to the common playable fields.
    /// </summary>
    internal class VideoRecord : PlayableMediaRecord
    {
        [Obfuscation]
        public Size Resolution;
    }
}
