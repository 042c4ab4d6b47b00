using System;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the browser history backup: a flat list.
    /// </summary>
    internal class BrowserHistoryContent
    {
        [Obfuscation]
        public BrowserHistoryRecord[] Histories;
    }

    internal class BrowserHistoryRecord : ThumbnailMediaRecord
    {
        [Obfuscation]
        public int Id;

        [Obfuscation]
        public string Title;

        [Obfuscation]
        public string Url;

        [Obfuscation]
        public DateTime VisitTime;

        /// <summary>
        /// VisitTime is presumably the latest visit, with VisitCount counting all of them; nothing
        /// here enforces that.
        /// </summary>
        [Obfuscation]
        public int VisitCount;

        [Obfuscation]
        public bool LoadSuccessful;
    }
}
