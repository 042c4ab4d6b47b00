using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    internal class RecordingContent
    {
        [Obfuscation]
        public RecordingMediaRecord[] Recordings;
    }

    /// <summary>
    /// Adds no fields; the distinct type keeps recordings separate from other audio in the backup.
    /// </summary>
    internal class RecordingMediaRecord : PlayableMediaRecord
    {

    }
}
