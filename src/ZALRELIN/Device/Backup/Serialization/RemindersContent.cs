using System;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the reminders backup: a flat list.
    /// </summary>
    internal class RemindersContent
    {
        [Obfuscation]
        public ReminderRecord[] Reminders;
    }

    internal class ReminderRecord : DataRecord
    {
        [Obfuscation]
        public int Id;

        [Obfuscation]
        public string Title;

        [Obfuscation]
        public string Description;

        [Obfuscation]
        public DateTime AddedTime;

        [Obfuscation]
        public DateTime ModifiedTime;

        /// <summary>
        /// DueTime, CompletionTime and EndRepeatTime are value types, so a reminder without one of
        /// them still carries DateTime.MinValue.
        /// </summary>
        [Obfuscation]
        public DateTime DueTime;

        [Obfuscation]
        public DateTime CompletionTime;

        [Obfuscation]
        public DateTime EndRepeatTime;

        [Obfuscation]
        public ReminderRepeatType Repeat;

        [Obfuscation]
        public int RepeatInterval;

        [Obfuscation]
        public int RepeatCount;

        /// <summary>
        /// RepeatDays, RepeatWeekOfMonth and RepeatWeekDay are stored alongside Repeat with no rule
        /// here tying which ones apply to which repeat type.
        /// </summary>
        [Obfuscation]
        public int[] RepeatDays;

        [Obfuscation]
        public ReminderRepeatWeekOfMonth RepeatWeekOfMonth;

        [Obfuscation]
        public DayOfWeek RepeatWeekDay;

        [Obfuscation]
        public ReminderPriorityLevel Priority;

        [Obfuscation]
        public string List;

        /// <summary>
        /// The lower-case name becomes the XML element name, so renaming it would break reading
        /// files that were already saved.
        /// </summary>
        [Obfuscation]
        public string locationTitle;

        [Obfuscation]
        public string Location;
    }
}
