/*
 * Holds one storage area's capacity figures, root path, medium and mount state as values fixed at
 * construction and read through read-only properties. The constructor does not check that used
 * equals total minus available, so callers must compute it.
 */
using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    internal class StorageSpaceInfo : IStorageSpaceInfo
    {
        public StorageSpaceInfo(long total, long available, long used, string rootPath
            , StoreMedium storeMedium, StorageMountState mountState)
        {
            this.total = total;
            this.available = available;
            this.used = used;
            this.rootPath = rootPath;

            this.storeMedium = storeMedium;
            this.mountState = mountState;
        }

        public string Name
        {
            // Name and RootPath read the same field, so they always agree.
            get { return rootPath; }
        }

        public long Total
        {
            get { return total; }
        }

        public long Available
        {
            get { return available; }
        }

        public long Used
        {
            get { return used; }
        }

        public StoreMedium StoreMedium
        {
            get { return storeMedium; }
        }

        public string RootPath
        {
            get { return rootPath; }
        }

        public StorageMountState MountState
        {
            get { return mountState; }
        }

        #region IStorageSpaceInfo extend

        public bool CanWrite
        {
            get
            {
                // Every read of CanWrite throws NotSupportedException, so callers must not query
                // it on this type.
                throw new NotSupportedException();
            }
        }

        #endregion


        #region Private

        private long total;
        private long available;
        private long used;
        private string rootPath;

        private StoreMedium storeMedium;
        private StorageMountState mountState;

        #endregion

    }
}
