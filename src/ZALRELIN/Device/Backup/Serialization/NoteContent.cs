using System;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the notes backup: a flat array of folders.
    /// </summary>
    internal class NotesContent
    {
        [Obfuscation]
        public NoteFolderRecord[] Folders;
    }

    internal class NoteFolderRecord : BaseFolderRecord
    {
        [Obfuscation]
        public int Id;

        /// <summary>
        /// Nesting is expressed through ParentId rather than through child arrays.
        /// </summary>
        [Obfuscation]
        public int ParentId;

        [Obfuscation]
        public NoteItemRecord[] Items;
    }

    internal class NoteItemRecord : DataRecord
    {
        [Obfuscation]
        public int Id;

        [Obfuscation]
        public string Title;

        [Obfuscation]
        public string Content;

        [Obfuscation]
        public string Summary;

        [Obfuscation]
        public string Author;

        [Obfuscation]
        public DateTime AddedTime;

        [Obfuscation]
        public DateTime ModifiedTime;

        [Obfuscation]
        public bool Encryption;

        [Obfuscation]
        public NoteAttachmentRecord[] Attachments;
    }

    /// <summary>
    /// ParentId refers to the owning note's Id.
    /// </summary>
    internal class NoteAttachmentRecord : FileMediaRecord
    {
        [Obfuscation]
        public int Id;

        [Obfuscation]
        public int ParentId;
    }
}
