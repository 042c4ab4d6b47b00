using System.ComponentModel;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Shared shape for audio and video entries; videos, ringtones, recordings and voicemails all
    /// derive from it, so a field added here appears in every one of their records.
    /// </summary>
    internal class PlayableMediaRecord : MediaRecord
    {
        [Obfuscation]
        public long Id;

        [Obfuscation]
        public double Duration;

        [Obfuscation]
        public string Artist;

        [Obfuscation]
        public string Album;

        [Obfuscation]
        public string Genre;

        /// <summary>
        /// XmlSerializer omits Year when it is 0, and a missing element reads back as 0, so "no
        /// year" survives a round trip.
        /// </summary>
        [Obfuscation, DefaultValue(0)]
        public int Year;
    }
}
