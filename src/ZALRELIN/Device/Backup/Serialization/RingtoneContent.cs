using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the ringtone backup: a flat list.
    /// </summary>
    internal class RingtoneContent
    {
        [Obfuscation]
        public RingtoneRecord[] Ringtones;
    }

    internal class RingtoneRecord : PlayableMediaRecord
    {
        [Obfuscation]
        public string UID;

        [Obfuscation]
        public RingtoneType Type;
    }
}
