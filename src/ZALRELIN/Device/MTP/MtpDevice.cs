/*
 * Wraps one connected MTP device. It holds the platform handle and the identity strings given at
 * construction, plus caches of the root object, the storage list and the item list, each loaded
 * from PlatformAdapter on first use. Folder creation, path lookup, the lock-screen query and
 * renaming pass straight to PlatformAdapter with this instance. The instance itself is the lock
 * for the storage list, the id counter and the item cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Utilities;
using System.ServiceProcess;
using ZALRELIN.Device.Info;
using ZALRELIN.Device.Platform;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.MTP
{
    public class MtpDevice
    {
        /// <summary>
        /// Opaque platform device object from PlatformAdapter.GetDevice; this class only hands it
        /// back through Device.
        /// </summary>
        private object device;
        private string deviceID;
        private MtpObject entitisInfo;
        private string serialNumber;
        private string model;
        private string firmwareVer;
        private string manufacturer;
        private string friendlyName;
        /// <summary>
        /// Counter behind GetMtpId; it starts at 0, so the first id handed out is "1".
        /// </summary>
        private ulong mtp_id;
        private List<MtpObject> mCacheItems;
        /// <summary>
        /// An empty list means not loaded yet, and StorageMtpObjects loads again for as long as it
        /// stays empty.
        /// </summary>
        private List<MtpStorage> stroageMtpObjects = new List<MtpStorage>();

        public MtpDevice(object platformDevice, string deviceID, string Manufacturer, string SerialNumber, string Model, string FriendlyName, string FirmwareVer)
        {
            this.device = platformDevice;
            this.deviceID = deviceID;
            this.manufacturer = Manufacturer;
            this.serialNumber = SerialNumber;
            this.model = Model;
            this.friendlyName = FriendlyName;
            this.firmwareVer = FirmwareVer;
            this.entitisInfo = null;
            this.mCacheItems = new List<MtpObject>();
            this.mCacheItems.Clear();
            this.stroageMtpObjects.Clear();
        }

        /// <summary> 设备的根对象MTP对象。</summary>
        public MtpObject RootMtpObject
        {
            get
            {
                // The root is fetched once and reused; if the adapter returns null, the next read
                // tries again.
                if (this.entitisInfo == null)
                {
                    this.entitisInfo = PlatformAdapter.GetRootMtpObject(this);
                }

                return this.entitisInfo;
            }
        }

        /// <summary> 存储对象列表。</summary>
        public List<MtpStorage> StorageMtpObjects
        {
            get
            {
                if (this.stroageMtpObjects.Count == 0)
                {
                    lock (this)
                    {
                        // Checked again under the lock so a thread that waited while another
                        // loaded the list does not load it a second time; an adapter result with
                        // no storages leaves it empty, and the next read loads again.
                        if (this.stroageMtpObjects.Count == 0)
                        {
                            stroageMtpObjects = PlatformAdapter.GetStorageMtpObjects(this.RootMtpObject);
                        }
                    }
                }
                return this.stroageMtpObjects;
            }
        }

        public MtpFileObject CreateFolder(string fullPath)
        {
            return PlatformAdapter.CreateFolder(this, fullPath);
        }

        public bool IsLockScreen(ref bool isLock)
        {
            return PlatformAdapter.IsLockScreen(this, ref isLock);
        }

        /// <summary>
        /// Produces local ids for objects created without one, e.g. 1, 2, 3 in call order; the
        /// increment and its read are locked so two callers never get the same number.
        /// </summary>
        public string GetMtpId()
        {
            lock (this)
            {
                mtp_id++;
                return string.Format("{0}", mtp_id);
            }
        }

        public List<MtpObject> GetCacheItems()
        {
            lock (this)
            {
                // A count of zero is what triggers the full load; once the list holds any item,
                // including one added by AddCacheItem, it is returned as is.
                if (this.mCacheItems.Count <= 0)
                {
                    this.mCacheItems = PlatformAdapter.GetAllMtpItems(this);
                }
                // Returns the shared list itself rather than a copy, so callers see later
                // AddCacheItem additions.
                return this.mCacheItems;
            }
        }


        public void AddCacheItem(MtpObject newItem)
        {
            lock (this)
            {
                this.mCacheItems.Add(newItem);
            }
        }

        public MtpFileObject GetMtpFolderByPath(string fullPath)
        {
            return PlatformAdapter.GetMtpFolderByPath(this, fullPath);
        }

        public MtpFileObject GetMtpObjectByPath(string fullPath)
        {
            return PlatformAdapter.GetMtpObjectByPath(this, fullPath);
        }

        //
        // 属性
        //
        public object Device
        {
            get { return device; }
        }

        public string DeviceID
        {
            get { return this.deviceID; }
        }

        public string SerialNumber
        {
            get { return this.serialNumber; }
        }


        public string Model
        {
            get
            {
                return this.model;
            }
        }

        public string FirmwareVer
        {
            get { return this.firmwareVer; }
        }

        public string Manufacturer
        {
            get { return this.manufacturer; }
        }

        public string FriendlyName
        {
            get
            {
                return this.friendlyName;
            }
            set
            {
                this.friendlyName = value;
                // The local field is updated first, then the new name is pushed to the device
                // through PlatformAdapter.
                PlatformAdapter.SetFriendlyName(this, this.friendlyName);
            }
        }
    }
}
