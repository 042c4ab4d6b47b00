using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Wraps a single settings record, not an array.
    /// </summary>
    internal class SoundSettingContent
    {
        [Obfuscation]
        public SoundSettingRecord SoundSetting;
    }

    /// <summary>
    /// Each ringtone field is a string naming the tone, not a RingtoneRecord; the spellings of the
    /// names are part of the XML, so renaming a field breaks older files.
    /// </summary>
    internal class SoundSettingRecord : DataRecord
    {
        [Obfuscation]
        public string CallRingtone;

        [Obfuscation]
        public string SmsRingtone;

        [Obfuscation]
        public string NewmailRingtone;

        [Obfuscation]
        public string VoicemailRingtone;

        [Obfuscation]
        public string SentMailRingtone;

        [Obfuscation]
        public string CalendarAlartRingtone;

        [Obfuscation]
        public string ReminderAlertRingtone;

        [Obfuscation]
        public string SentTweetRingtone;

        [Obfuscation]
        public string FacebookPostRingtone;

        [Obfuscation]
        public string AirDropRingtone;

        /// <summary>
        /// The four flags are read as false when their elements are missing.
        /// </summary>
        [Obfuscation]
        public bool RingVibrate;

        [Obfuscation]
        public bool SilentVibrate;

        [Obfuscation]
        public bool LockSound;

        [Obfuscation]
        public bool KeyboardSound;
    }
}
