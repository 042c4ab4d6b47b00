namespace ZALRELIN.Device.Management
{
    using System;

    /// <summary>
    /// Thread-safe list of device connections. Add, Remove and Clear raise hub notices only when
    /// built with doEvent set. Lookups lock SyncRoot, but the indexer, Count, GetEnumerator and the
    /// explicit ICollection members do not lock.
    /// </summary>
    public sealed class DeviceConnectionList : MarshalByRefObject, System.Collections.ICollection, System.Collections.IEnumerable, System.Collections.Generic.ICollection<IDeviceConnection>, System.Collections.Generic.IEnumerable<IDeviceConnection>, IDeviceConnectionCollect
    {
        private System.Collections.Generic.List<IDeviceConnection> list;
        private bool doEvent;

        /// <summary>
        /// doEvent decides whether Add, Remove, RemoveAt and Clear report to ConnectionHub, so a
        /// list built with false never raises added or removed notices.
        /// </summary>
        internal DeviceConnectionList(bool doEvent)
        {
            this.list = new System.Collections.Generic.List<IDeviceConnection>();
            this.doEvent = doEvent;
        }

        public int Add(IDeviceConnection item)
        {
            lock (this.SyncRoot)
            {
                // Returns the index the item lands at, taken before the add, so an empty list
                // returns 0.
                int count = this.list.Count;
                this.list.Add(item);
                if (doEvent)
                {
                    // The added notice is raised while the lock is still held, so a handler that
                    // touches this list from another thread will wait until Add returns.
                    ConnectionHub.OnAddConnection(item);
                }
                return count;
            }
        }

        public IUSBDeviceConnection Find(IDeviceNodeInfo nodeInfo)
        {
            // A null nodeInfo returns null. Only connections in Usb mode are cast and compared,
            // because only those carry a device node.
            IUSBDeviceConnection connection;
            if (nodeInfo != null)
            {
                lock (this.SyncRoot)
                {
                    foreach (IDeviceConnection item in this)
                    {
                        if (item.Mode == DeviceConnectionMode.USB)
                        {
                            connection = (IUSBDeviceConnection)item;
                            IDeviceNodeInfo deviceNode = connection.DeviceInfo.DeviceNode;
                            if (nodeInfo.Equals(deviceNode))
                            {
                                return connection;
                            }
                        }
                    }
                    return null;
                }
            }
            return null;
        }

        public IDeviceConnection Find(ZALRELIN.Device.Connection.IWirelessConnectionInfo nodeInfo)
        {
            if (nodeInfo != null)
            {
                lock (this.SyncRoot)
                {
                    foreach (IDeviceConnection connection in this)
                    {
                        // Usb connections are skipped, so a wireless info never matches a USB
                        // connection even when it names the same device; an info of a USB
                        // connection (a phone the multiplexer lists) matches its own.
                        if ((connection.Mode != DeviceConnectionMode.USB || nodeInfo.Mode == DeviceConnectionMode.USB) && nodeInfo.IsEqual(connection))
                        {
                            return connection;
                        }
                    }
                    return null;
                }
            }
            return null;
        }

        public IDeviceConnection Find(string deviceId, DeviceConnectionMode mode)
        {
            // An empty or null id returns null without taking the lock. The id is compared
            // ignoring case, and the mode must match exactly.
            if (!string.IsNullOrEmpty(deviceId))
            {
                lock (this.SyncRoot)
                {
                    foreach (IDeviceConnection connection in this)
                    {
                        if (string.Equals(connection.DeviceInfo.Id, deviceId, StringComparison.OrdinalIgnoreCase) && (connection.Mode == mode))
                        {
                            return connection;
                        }
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Same matching rule as Find(string, mode), returning a flag instead of the connection.
        /// </summary>
        public bool Contains(string deviceId, DeviceConnectionMode mode)
        {
            if (!string.IsNullOrEmpty(deviceId))
            {
                lock (this.SyncRoot)
                {
                    foreach (IDeviceConnection connection in this)
                    {
                        if (string.Equals(connection.DeviceInfo.Id, deviceId, StringComparison.OrdinalIgnoreCase) && (connection.Mode == mode))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }

        public void CopyTo(Array array, int index)
        {
            lock (this.SyncRoot)
            {
                ((System.Collections.ICollection)this.list).CopyTo(array, index);
            }
        }

        public int Count
        {
            get
            {
                return this.list.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        public IDeviceConnection[] ToArray()
        {
            lock (this.SyncRoot)
            {
                return this.list.ToArray();
            }
        }

        public object SyncRoot
        {
            get
            {
                return ((System.Collections.ICollection)this.list).SyncRoot;
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        public IDeviceConnection this[int index]
        {
            get
            {
                return this.list[index];
            }
            set
            {
                this.list[index] = value;
            }
        }

        #region interface

        /// <summary>
        /// Unlike the public Add, this adds without the lock and raises no added notice.
        /// </summary>
        void System.Collections.Generic.ICollection<IDeviceConnection>.Add(IDeviceConnection item)
        {
            this.list.Add(item);
        }

        public void Clear()
        {
            // The items are copied and the list is emptied under the lock, and notices go out
            // after the lock is released. Handlers therefore see an empty list and cannot deadlock
            // against it.
            IDeviceConnection[] cons;
            lock (this.SyncRoot)
            {
                cons = this.list.ToArray();
                this.list.Clear();
            }
            if (doEvent)
            {
                foreach (IDeviceConnection con in cons)
                {
                    ConnectionHub.OnConnectionRemoved(con);
                }
            }
        }

        public bool Contains(IDeviceConnection item)
        {
            return this.list.Contains(item);
        }

        public void CopyTo(IDeviceConnection[] array, int arrayIndex)
        {
            this.list.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(IDeviceConnection item)
        {
            lock (this.SyncRoot)
            {
                // The removed notice is raised even when the item was not in the list and removed is
                // false.
                bool removed = this.list.Remove(item);
                if (doEvent)
                {
                    ConnectionHub.OnConnectionRemoved(item);
                }
                return removed;
            }
        }

        public void RemoveAt(int index)
        {
            // This takes no lock and raises the notice for the item that was at the index. An
            // index out of range throws before anything is removed.
            IDeviceConnection item = this.list[index];
            this.list.RemoveAt(index);
            if (doEvent)
            {
                ConnectionHub.OnConnectionRemoved(item);
            }
        }

        System.Collections.Generic.IEnumerator<IDeviceConnection> System.Collections.Generic.IEnumerable<IDeviceConnection>.GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Thread-safe list of USB base infos. It raises no events, and ids are matched ignoring case.
    /// </summary>
    public sealed class USBDeviceBaseInfoList : System.Collections.ICollection, System.Collections.IEnumerable
    {
        private System.Collections.Generic.List<IUSBDeviceBaseInfo> list;

        public USBDeviceBaseInfoList()
        {
            this.list = new System.Collections.Generic.List<IUSBDeviceBaseInfo>();
        }

        public int Add(IUSBDeviceBaseInfo item)
        {
            lock (this.SyncRoot)
            {
                int count = this.list.Count;
                this.list.Add(item);
                return count;
            }
        }

        public bool Remove(IUSBDeviceBaseInfo item)
        {
            lock (this.SyncRoot)
            {
                return this.list.Remove(item);
            }
        }

        public IUSBDeviceBaseInfo Find(string deviceId)
        {
            lock (this.SyncRoot)
            {
                foreach (IUSBDeviceBaseInfo info in this)
                {
                    if (string.Equals(info.Id, deviceId, StringComparison.OrdinalIgnoreCase))
                    {
                        return info;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A null nodeInfo throws on the first item, but returns null when the list is empty.
        /// </summary>
        public IUSBDeviceBaseInfo Find(DeviceNodeInfo nodeInfo)
        {
            lock (this.SyncRoot)
            {
                foreach (IUSBDeviceBaseInfo info in this)
                {
                    if (nodeInfo.Equals(info.DeviceNode))
                    {
                        return info;
                    }
                }
                return null;
            }
        }

        public bool Contains(string deviceId)
        {
            lock (this.SyncRoot)
            {
                foreach (IUSBDeviceBaseInfo info in this)
                {
                    if (string.Equals(info.Id, deviceId, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void CopyTo(Array array, int index)
        {
            lock (this.SyncRoot)
            {
                ((System.Collections.ICollection)this.list).CopyTo(array, index);
            }
        }

        public int Count
        {
            get
            {
                return this.list.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        public IUSBDeviceBaseInfo[] ToArray()
        {
            lock (this.SyncRoot)
            {
                return this.list.ToArray();
            }
        }

        public object SyncRoot
        {
            get
            {
                return ((System.Collections.ICollection)this.list).SyncRoot;
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        public IUSBDeviceBaseInfo this[int index]
        {
            get
            {
                return this.list[index];
            }
            set
            {
                this.list[index] = value;
            }
        }

    }

    /// <summary>
    /// 디바이스 노드 정보 컬렉션 처리.
    /// </summary>
    internal sealed class NodeInfoList : System.Collections.ICollection, System.Collections.IEnumerable
    {
        private System.Collections.Generic.List<DeviceNodeInfo> list;

        public NodeInfoList()
        {
            this.list = new System.Collections.Generic.List<DeviceNodeInfo>();
        }

        /// <summary>
        /// Adds a node for deviceId, or reloads the existing equal node, and returns the one now
        /// stored.
        /// </summary>
        public DeviceNodeInfo Add(string deviceId)
        {
            bool isNew;
            return Add(deviceId, out isNew);
        }

        public DeviceNodeInfo Add(string deviceId, out bool isNew)
        {
            lock (this.SyncRoot)
            {
                isNew = false;
                // A temporary node is built only to compare by Equals. When a match exists, that
                // stored node is reloaded in place and the temporary node is dropped, so no
                // duplicate entry is added.
                DeviceNodeInfo value = new DeviceNodeInfo(deviceId);
                DeviceNodeInfo item = Find(value);
                if (item == null)
                {
                    item = value;
                    this.list.Add(value);
                    isNew = true;
                }
                else
                {
                    item.Load(deviceId);
                }
                return item;
            }
        }

        public int Add(DeviceNodeInfo item)
        {
            lock (this.SyncRoot)
            {
                int count = this.list.Count;
                this.list.Add(item);
                return count;
            }
        }

        public bool Remove(DeviceNodeInfo item)
        {
            lock (this.SyncRoot)
            {
                return this.list.Remove(item);
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift indexes still to be visited. Nodes equal to
        /// the probe, or with the same Id, are removed. Only the first equal node met from the end
        /// is returned, and a node that matched by Id alone is never returned.
        /// </summary>
        public DeviceNodeInfo RemoveAll(string deviceId)
        {
            lock (this.SyncRoot)
            {
                DeviceNodeInfo info = null;
                DeviceNodeInfo probe = new DeviceNodeInfo(deviceId);
                for (int i = this.list.Count - 1; i >= 0; i--)
                {
                    DeviceNodeInfo item = this.list[i];
                    bool sameNode = item.Equals(probe);
                    if (sameNode || (item.Id == probe.Id))
                    {
                        if (sameNode && (info == null))
                        {
                            info = item;
                        }
                        this.list.RemoveAt(i);
                    }
                }
                return info;
            }
        }

        public DeviceNodeInfo Find(string deviceId)
        {
            lock (this.SyncRoot)
            {
                // descInfo is passed by ref and cached across the loop, so the device description
                // is fetched at most once per Find call.
                ZALRELIN.Device.Interop.IUSBDeviceDescInfo descInfo = null;
                foreach (DeviceNodeInfo info in this)
                {
                    if (this.NodeEquals(deviceId, ref descInfo, info))
                    {
                        return info;
                    }
                }
                return null;
            }
        }

        public DeviceNodeInfo Find(string deviceId, ZALRELIN.Device.Interop.IUSBDeviceDescInfo descInfo)
        {
            lock (this.SyncRoot)
            {
                foreach (DeviceNodeInfo info in this)
                {
                    if (this.NodeEquals(deviceId, ref descInfo, info))
                    {
                        return info;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The matching rule depends on the OS. Windows compares ids ignoring case. Android
        /// compares serial number, VID and PID from the device description, and falls back to the
        /// id if no description is found. On other systems the id must match exactly with case,
        /// plus the extra serial check below.
        /// </summary>
        private bool NodeEquals(string deviceId, ref ZALRELIN.Device.Interop.IUSBDeviceDescInfo descInfo, DeviceNodeInfo node)
        {
            bool flag = false;
            if (ZALRELIN.Common.OSUtils.IsWindows)
            {
                return string.Equals(deviceId, node.Id, StringComparison.OrdinalIgnoreCase);
            }
            else if (ZALRELIN.Common.OSUtils.IsAndroid)
            {
                // The description is fetched only when it was not supplied, and the result is
                // written back for the caller to reuse.
                if (descInfo == null)
                {
                    ZALRELIN.Device.Interop.DeviceHelper.GetDeviceDescInfo(deviceId, out descInfo);
                }
                if (descInfo != null)
                {
                    return (((node.SerialNumber == descInfo.SerialNumber) && (node.VID == descInfo.IdVendor)) && (node.PID == descInfo.IdProduct));
                }
                else
                {
                    return string.Equals(deviceId, node.Id, StringComparison.OrdinalIgnoreCase);
                }
            }
            else if (node.Id == deviceId)
            {
                string serialNumber = ZALRELIN.Device.Interop.DeviceHelper.GetSerialNumber(deviceId);
                return (!string.IsNullOrEmpty(serialNumber) && !string.Equals(node.SerialNumber, deviceId, StringComparison.OrdinalIgnoreCase));
            }
            return flag;
        }

        public DeviceNodeInfo Find(DeviceNodeInfo nodeInfo)
        {
            lock (this.SyncRoot)
            {
                foreach (DeviceNodeInfo info in this)
                {
                    if (nodeInfo.Equals(info))
                    {
                        return info;
                    }
                }
                return null;
            }
        }

        public bool Contains(string deviceId)
        {
            lock (this.SyncRoot)
            {
                foreach (DeviceNodeInfo info in this)
                {
                    // descInfo is reset for each node here, so the description may be fetched
                    // again for every node, unlike in Find.
                    ZALRELIN.Device.Interop.IUSBDeviceDescInfo descInfo = null;
                    if (this.NodeEquals(deviceId, ref descInfo, info))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void CopyTo(Array array, int index)
        {
            lock (this.SyncRoot)
            {
                ((System.Collections.ICollection)this.list).CopyTo(array, index);
            }
        }

        public int Count
        {
            get
            {
                return this.list.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        public DeviceNodeInfo[] ToArray()
        {
            lock (this.SyncRoot)
            {
                return this.list.ToArray();
            }
        }

        public object SyncRoot
        {
            get
            {
                return ((System.Collections.ICollection)this.list).SyncRoot;
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        /// <summary>
        /// 인덱서.
        /// </summary>
        public DeviceNodeInfo this[int index]
        {
            get
            {
                return this.list[index];
            }
            set
            {
                this.list[index] = value;
            }
        }
    }
}
