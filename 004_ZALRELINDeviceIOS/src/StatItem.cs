namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The number and total size of the media of one kind on the device. A new item that was
    /// never counted reports -1 for both and is dirtied.
    /// </summary>
    internal class StatItem : IStatItem
    {
        private readonly int count;
        private readonly long size;
        private readonly bool dirtied;

        public StatItem()
        {
            count = -1;
            size = -1;
            dirtied = true;
        }

        public StatItem(int count, long size)
        {
            this.count = count;
            this.size = size;
        }

        public int Count
        {
            get { return count; }
        }

        public long Size
        {
            get { return size; }
        }

        public bool IsDirtied
        {
            get { return dirtied; }
        }
    }
}
