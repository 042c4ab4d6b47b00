/*
 * Represents one document file that belongs to an app-document entry. It is built from a full path
 * for a new file or from a stored record on load. File operations go through the device
 * FileManager reached via the owner chain, and RemotePath returns the path stored in the record.
 */
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class AppDocumentFile : FileMedia<AppDocumentFileRecord>, IAppDocumentFile
    { 
        AppDocumentItem owner;
        public AppDocumentFile(AppDocumentItem owner, string fullName) : base(fullName)
        {
            this.owner = owner;
        }

        public AppDocumentFile(AppDocumentItem owner, AppDocumentFileRecord record) : base(record) 
        {
            this.owner = owner;
        }

        /// <summary>
        /// Explicit interface member that returns the same owner as the public Owner property,
        /// typed as the interface.
        /// </summary>
        IAppDocumentItem IAppDocumentFile.Owner
        {
            get { return owner; }
        }

        public AppDocumentItem Owner { get { return owner; } }

        public override FileManager FileManager { get { return owner.Owner.Device.FileManager; } }

        public string RemotePath
        {
            get { return Record.Path; }
        }
    }
}
