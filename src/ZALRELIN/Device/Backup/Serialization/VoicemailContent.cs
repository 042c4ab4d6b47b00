using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the voicemail backup: a flat list.
    /// </summary>
    internal class VoicemailContent
    {
        [Obfuscation]
        public VoicemailRecord[] Voicemails;
    }

    internal class VoicemailRecord : PlayableMediaRecord
    {
        /// <summary>
        /// Name and Number identify the caller.
        /// </summary>
        [Obfuscation]
        public string Name;

        [Obfuscation]
        public string Number;

        [Obfuscation]
        public VoicemailState State;
    }
}
