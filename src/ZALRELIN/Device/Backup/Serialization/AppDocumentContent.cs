using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the app document backup: one record per app, with its files nested under it.
    /// </summary>
    internal class AppDocumentContent
    {
        [Obfuscation]
        public AppDocumentRecord[] Apps;
    }

    internal class AppDocumentRecord : ThumbnailMediaRecord
    {
        [Obfuscation]
        public int Id;

        [Obfuscation]
        public string AppId;

        [Obfuscation]
        public string AppName;

        [Obfuscation]
        public string SandBoxName;

        /// <summary>
        /// RootPath is the base under which the app's files live.
        /// </summary>
        [Obfuscation]
        public string RootPath;

        [Obfuscation]
        public AppDocumentFileRecord[] Documents;
    }

    /// <summary>
    /// Adds no fields; the type marks these as app document files.
    /// </summary>
    internal class AppDocumentFileRecord : FileMediaRecord
    {

    }
}
