using System.Reflection;

using ZALRELIN.Common;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Same shape as AppDocumentContent, with a DomainName on each app.
    /// </summary>
    internal class WeChatAppDocumentContent
    {
        [Obfuscation]
        public WeChatAppDocumentRecord[] Apps;
    }

    internal class WeChatAppDocumentRecord : ThumbnailMediaRecord
    {
        [Obfuscation]
        public int Id;

        [Obfuscation]
        public string AppId;

        [Obfuscation]
        public string AppName;

        [Obfuscation]
        public string SandBoxName;

        [Obfuscation]
        public string RootPath;

        /// <summary>
        /// Only field that AppDocumentRecord lacks; Documents reuses AppDocumentFileRecord.
        /// </summary>
        [Obfuscation]
        public string DomainName;

        [Obfuscation]
        public AppDocumentFileRecord[] Documents;
    }
}
