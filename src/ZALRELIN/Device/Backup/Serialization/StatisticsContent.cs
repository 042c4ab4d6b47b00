using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    internal class StatisticsContent
    {
        public StatRecord[] Stats;
    }

    /// <summary>
    /// XmlSerializer needs a parameterless constructor, which this class lacks, so
    /// StatisticsContent cannot go through XmlSerializer as written.
    /// </summary>
    internal class StatRecord
    {
        [Obfuscation]
        public string Name;

        [Obfuscation]
        public MobileDataType Type;

        [Obfuscation]
        public int Count;

        [Obfuscation]
        public long Size;

        /// <summary>
        /// Count and Size are read through IStatItem because IStatItem2 does not supply them under
        /// these names.
        /// </summary>
        public StatRecord(IStatItem2 item)
        {
            Name = item.Name;
            Type = item.Type;
            Count = ((IStatItem)item).Count;
            Size = ((IStatItem)item).Size;
        }

        /// <summary>
        /// Marks the item as clean and completed, so a restored statistic is not treated as needing
        /// a fresh scan.
        /// </summary>
        public void Fill(StatItem item)
        {
            item.Name = Name;
            item.Type = Type;
            item.Count = Count;
            item.Size = Size;
            item.IsDirtied = false;
            item.statState = SyncState.Completed;
        }
    }
}
