using System;

namespace ZALRELIN.Device.IOS.iPod
{
    /// <summary>
    /// A playlist made on this side, before the database holds it.
    /// </summary>
    internal class PlayListBase : IPlayListInfo
    {
        private readonly long id;
        private readonly string title;
        private readonly string description;
        private readonly DateTime createTime;
        private readonly DateTime modifiedTime;
        private readonly bool smart;
        private readonly bool hidden;
        private readonly bool isMaster;
        private readonly byte[] smartCriteria;
        private readonly byte[] smartInfo;
        private readonly DistinguishedKind distinguishedKind;

        public PlayListBase(long id, string title, string description, DateTime createTime, DateTime modifiedTime,
            bool smart, bool hidden, bool isMaster, byte[] smartCriteria, byte[] smartInfo, DistinguishedKind distinguishedKind)
        {
            this.id = id;
            this.title = title;
            this.description = description;
            this.createTime = createTime;
            this.modifiedTime = modifiedTime;
            this.smart = smart;
            this.hidden = hidden;
            this.isMaster = isMaster;
            this.smartCriteria = smartCriteria;
            this.smartInfo = smartInfo;
            this.distinguishedKind = distinguishedKind;
        }

        public long Id { get { return id; } }
        public string Title { get { return title; } }
        public string Description { get { return description; } }
        public DateTime CreateTime { get { return createTime; } }
        public DateTime ModifiedTime { get { return modifiedTime; } }
        public byte[] SmartCriteria { get { return smartCriteria; } }
        public byte[] SmartInfo { get { return smartInfo; } }
        public bool Smart { get { return smart; } }
        public bool Hidden { get { return hidden; } }
        public bool IsMaster { get { return isMaster; } }
        public int PlayOrder { get { return 0; } }
        public bool Shuffled { get { return false; } }
        public bool ShuffleItems { get { return false; } }
        public DistinguishedKind DistinguishedKind { get { return distinguishedKind; } }
        public long StoreCloudId { get { return 0; } }
    }
}
