using System;

namespace ZALRELIN.Device.WinPhone
{
    class StorageSpaceInfo : IStorageSpaceInfo
    {
        long total;
        long available;
        long used;

        StoreMedium storeMedium;
        bool canWrite;
        string rootPath = string.Empty;

        public StorageSpaceInfo()
        {

        }

        public StorageSpaceInfo(StoreMedium storeMedium, string rootPath)
        {
            this.storeMedium = storeMedium;
            this.rootPath = rootPath;
        }


        /// <summary>
        /// Negative sizes are clamped to 0. For example, total 100 with available 30 gives used 70.
        /// Available can exceed total, which makes used negative.
        /// </summary>
        public void Load(StoreMedium storeMedium, long total, long available, string rootPath)
        {
            this.storeMedium = storeMedium;
            this.total = Math.Max(0, total);
            this.available = Math.Max(0, available);
            this.used = this.total - this.available;
            this.rootPath = rootPath;
        }

        #region IStorageSpaceInfo 成员

        /// <summary>
        /// Gets the name of the media.
        /// </summary>
        /// <value>The name of the media.</value>
        public string Name
        {
            get { return this.rootPath; }
        }

        /// <summary>
        /// Gets total size.
        /// </summary>
        /// <value>The total.</value>
        public long Total
        {
            get
            {
                return total;
            }
            set
            {
                total = value;
            }
        }

        /// <summary>
        /// Gets available size.
        /// </summary>
        /// <value>The available.</value>
        public long Available
        {
            get
            {
                return available;
            }
            set
            {
                available = value;
            }
        }

        /// <summary>
        /// Gets used size.
        /// </summary>
        /// <value>The used.</value>
        public long Used
        {
            get
            {
                return used;
            }
            set
            {
                used = value;
            }
        }

        /// <summary>
        /// Gets StoreMedium.
        /// </summary>
        /// <value>The store medium.</value>
        public StoreMedium StoreMedium
        {
            get { return this.storeMedium; }
        }

        public string RootPath
        {
            get { return this.rootPath; }
            set { this.rootPath = value; }
        }
        /// <summary>
        /// Gets the state of the mount.
        /// </summary>
        /// <value>The state of the mount.</value>
        public StorageMountState MountState
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Gets a value indicating whether this file system supports write operator.
        /// </summary>
        /// <value><c>true</c> if this instance can write; otherwise, <c>false</c>.</value>
        public bool CanWrite
        {
            get
            {
                return this.canWrite;
            }
            set
            {
                this.canWrite = value;
            }
        }


        #endregion
    }
}
