using System;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the message backup: a list of threads, each carrying its own messages.
    /// </summary>
    internal class MessageContent
    {
        [Obfuscation]
        public MsgThreadRecord[] Threads;
    }

    /// <summary>
    /// Id and UID both identify the thread; MsgItemRecord.ThreadId refers back to an Id.
    /// </summary>
    internal class MsgThreadRecord : DataRecord
    {
        [Obfuscation]
        public int Id;

        [Obfuscation]
        public string UID;

        /// <summary>
        /// Stored as read from the device, with no check against Items.Length.
        /// </summary>
        [Obfuscation]
        public int MessageCount;

        [Obfuscation]
        public int UnReadCount;

        [Obfuscation]
        public bool AllRead;

        [Obfuscation]
        public string Snippet;

        [Obfuscation]
        public DateTime Time;

        /// <summary>
        /// Numbers and NumberInfos are separate arrays with no link between them, so their lengths
        /// are not required to match.
        /// </summary>
        [Obfuscation]
        public string[] Numbers;

        [Obfuscation]
        public MsgNumberRecord[] NumberInfos;

        [Obfuscation]
        public string DisplayName;

        [Obfuscation]
        public MsgItemRecord[] Items;
    }

    internal class MsgNumberRecord
    {
        [Obfuscation]
        public string Number;

        [Obfuscation]
        public string UnCanonNumber;

        [Obfuscation]
        public string Country;
    }

    internal class MsgItemRecord : DataRecord
    {
        [Obfuscation]
        public int Id;

        [Obfuscation]
        public string UID;

        [Obfuscation]
        public string Number;

        [Obfuscation]
        public string Subject;

        [Obfuscation]
        public string Content;

        [Obfuscation]
        public SmsType SmsType;

        [Obfuscation]
        public DateTime Time;

        [Obfuscation]
        public SmsSendState SendState;

        [Obfuscation]
        public string ContactId;

        /// <summary>
        /// Holds the Id of the owning MsgThreadRecord, even though the item is already nested
        /// inside that thread.
        /// </summary>
        [Obfuscation]
        public int ThreadId;

        [Obfuscation]
        public bool Locked;

        [Obfuscation]
        public bool Read;

        [Obfuscation]
        public string MimeType;

        /// <summary>
        /// XmlSerializer writes byte arrays as base64, so large payloads make the file about a
        /// third larger.
        /// </summary>
        [Obfuscation]
        public byte[] Payload;

        [Obfuscation]
        public MsgAttachmentRecord[] Attachments;
    }

    internal class MsgAttachmentRecord : FileMediaRecord
    {
        [Obfuscation]
        public long Id;

        [Obfuscation]
        public string UID;
    }
}
