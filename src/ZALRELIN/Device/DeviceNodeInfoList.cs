/*
 * Holds the direct child device nodes of one parent node and searches the subtree below it. Update
 * re-enumerates the children through DeviceHelper.EnumChildNode and reuses the existing node
 * object for each id that reappears, refreshing it, so references held elsewhere stay valid; the
 * constructor runs it once. Every Find overload checks the parent first, then each child in order,
 * and with recursion descends depth-first into child.Children, returning the first match. Update,
 * Find and CopyTo lock SyncRoot, while the indexer, Count, ToArray and GetEnumerator read the list
 * without locking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device
{
    //================================================
    public class DeviceNodeInfoList : IDeviceNodeInfoList
    {
        /// <summary>
        /// May be null; Update then leaves the list empty and the Find overloads skip the parent
        /// check.
        /// </summary>
        private IDeviceNodeInfo parent;
        /// <summary>
        /// Replaced in place by Update; the list object itself is never swapped, so SyncRoot stays
        /// the same for the lifetime of this instance.
        /// </summary>
        private List<IDeviceNodeInfo> items;

        //------------------------------------------------
        public DeviceNodeInfoList(IDeviceNodeInfo parent)
        {
            this.parent = parent;
            this.items = new List<IDeviceNodeInfo>();
            Update();
        }

        //------------------------------------------------
        /// <summary>
        /// 重新取得当前设备节点的所有子节点信息
        /// </summary>
        public void Update()
        {
            if (parent == null) return;

            lock (SyncRoot)
            {
                // Old children are indexed by id, with the first one kept for duplicates. The
                // dictionary compares ids with case, so an id that comes back in different letter
                // case gets a new node object.
                Dictionary<string, IDeviceNodeInfo> info = new Dictionary<string, IDeviceNodeInfo>();
                foreach (IDeviceNodeInfo child in this.items)
                {
                    if (!info.ContainsKey(child.Id))
                        info.Add(child.Id, child);
                }
                // Cleared before enumerating. If every attempt returns null and Relocate gives up,
                // the list stays empty and all old children are dropped.
                items.Clear();

                IEnumerable<SafeHandle> handles;
                // When EnumChildNode returns null, the parent is asked to Relocate and enumeration
                // is retried while it returns true. The first non-null result is used and the loop
                // breaks.
                do
                {
                    handles = DeviceHelper.EnumChildNode(parent.Id, true);
                    if (handles != null)
                    {
                        foreach (SafeHandle handle in handles)
                        {
                            string newId = DeviceHelper.GetDeviceNodeId(handle);
                            // Handles whose node id cannot be read are skipped rather than added.
                            if (string.IsNullOrEmpty(newId)) continue;

                            IDeviceNodeInfo node;
                            // A reused node is refreshed rather than rebuilt, keeping its
                            // identity; only unseen ids create a new DeviceNodeInfo.
                            if (info.TryGetValue(newId, out node))
                                node.Refresh(false);
                            else
                                node = new DeviceNodeInfo(newId);
                            items.Add(node);
                        }
                        break;
                    }
                }
                while (parent.Relocate());
            }
        }

        //------------------------------------------------
        /// <summary>
        /// 根据ID取得设备节点信息。
        /// </summary>
        public IDeviceNodeInfo Find(string id, bool recursion)
        {
            // The parent is compared ignoring case, so a Find on this list can return the parent
            // node itself, not only a child.
            if (parent != null)
            {
                if (string.Equals(parent.Id, id, StringComparison.OrdinalIgnoreCase))
                    return parent;
            }

            lock (SyncRoot)
            {
                foreach (IDeviceNodeInfo child in this.items)
                {
                    // Case-insensitive comparison. With recursion, each child's own list repeats
                    // this search below it before the next sibling is tried.
                    if (string.Compare(child.Id, id, true) == 0)
                        return child;
                    if (recursion)
                    {
                        IDeviceNodeInfo node = child.Children.Find(id, recursion);
                        if (node != null)
                            return node;
                    }
                }
                return null;
            }
        }

        //------------------------------------------------
        /// <summary>
        /// 通过接口类别、子类别和协议取得设备节点信息。
        /// </summary>
        public IDeviceNodeInfo Find(int classId, int subClassId, int protId, bool recursion)
        {
            // Because the parent is checked before any child, a compatible parent wins over
            // compatible children.
            if (parent != null)
            {
                if (parent.IsCompatible(classId, subClassId, protId))
                    return parent;
            }

            lock (SyncRoot)
            {
                foreach (IDeviceNodeInfo child in this.items)
                {
                    if (child.IsCompatible(classId, subClassId, protId))
                        return child;
                    if (recursion)
                    {
                        IDeviceNodeInfo node = child.Children.Find(classId, subClassId, protId, recursion);
                        if (node != null)
                            return node;
                    }
                }
                return null;
            }
        }

        //------------------------------------------------
        /// <summary>
        /// 通过指定的设备类别、接口类别、子类别和协议寻找设备节点信息。
        /// </summary>
        public IDeviceNodeInfo Find(Guid classGuid, int classId, int subClassId, int protId, bool recursion)
        {
            // Same order as the overloads above: parent, then each child followed by its subtree.
            if (parent != null)
            {
                if (parent.IsCompatible(classGuid, classId, subClassId, protId))
                    return parent;
            }

            lock (SyncRoot)
            {
                foreach (IDeviceNodeInfo child in this.items)
                {
                    if (child.IsCompatible(classGuid, classId, subClassId, protId))
                        return child;
                    if (recursion)
                    {
                        IDeviceNodeInfo node = child.Children.Find(classGuid, classId, subClassId, protId, recursion);
                        if (node != null)
                            return node;
                    }
                }
                return null;
            }
        }
        //------------------------------------------------
        /// <summary>
        /// 通过指定的设备类别寻找设备节点信息。
        /// </summary>
        public IDeviceNodeInfo Find(Guid classGuid, bool recursion)
        {
            // Defaults to also trying the system interface enumeration when the tree walk finds
            // nothing.
            return Find(classGuid, recursion, true);
        }
        //------------------------------------------------
        /// <summary>
        /// 通过指定的设备类别寻找设备节点信息。
        /// </summary>
        public IDeviceNodeInfo Find(Guid classGuid, bool recursion, bool enumInterface)
        {
            if (parent != null)
            {
                if (classGuid == parent.ClassGuid)
                    return parent;
            }

            lock (SyncRoot)
            {
                foreach (DeviceNodeInfo child in this.items)
                {
                    if (child.ClassGuid == classGuid)
                        return child;
                    if (recursion)
                    {
                        // Nested searches pass enumInterface false, so the interface enumeration
                        // runs only once, at the top-level call.
                        IDeviceNodeInfo node = child.Children.Find(classGuid, recursion, false);
                        if (node != null)
                            return node;
                    }
                }

                // Fallback when no node in the tree has the class GUID: enumerate device
                // interfaces of that class and map each instance id back into this subtree. It is
                // skipped for Guid.Empty.
                if (enumInterface && classGuid != Guid.Empty)
                {
                    IEnumerable<IEnumDevNodeInfo> iter = DeviceHelper.SetupEnumDeviceInterfaces(classGuid, null, true, true, true);
                    foreach (IEnumDevNodeInfo nodeInfo in iter)
                    {
                        if (nodeInfo == null) continue;

                        if (parent != null)
                        {
                            if (string.Equals(nodeInfo.InstanceId, parent.Id, StringComparison.OrdinalIgnoreCase))
                                return parent;
                        }
                        // Returns the first enumerated interface whose instance lies in this
                        // subtree; interfaces elsewhere are ignored. The nested lock taken by Find
                        // is re-entrant for the same thread.
                        IDeviceNodeInfo dn = Find(nodeInfo.InstanceId, true);
                        if (dn != null)
                            return dn;
                    }
                }

                return null;
            }
        }

        //------------------------------------------------
        /// <summary>
        /// 取得指定索引处的子节点
        /// </summary>
        public IDeviceNodeInfo this[int index]
        {
            // Not locked, so reading during an Update can observe a partly rebuilt list; an index
            // out of range throws.
            get { return items[index]; }
        }

        //------------------------------------------------
        /// <summary>
        /// 将当前列表复制到一个数组中。
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            lock (SyncRoot)
            {
                ((ICollection)items).CopyTo(array, index);
            }
        }
        //------------------------------------------------
        public IDeviceNodeInfo[] ToArray()
        {
            // Copies the current items without taking the lock.
            return items.ToArray();
        }
        //------------------------------------------------
        public int Count
        {
            get { return items.Count; }
        }
        //------------------------------------------------
        public bool IsSynchronized
        {
            get { return ((ICollection)items).IsSynchronized; }
        }
        //------------------------------------------------
        public object SyncRoot
        {
            // The list's own SyncRoot, so locking here and locking the list through ICollection
            // use the same object.
            get { return ((ICollection)items).SyncRoot; }
        }
        //------------------------------------------------
        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
        //------------------------------------------------
    }
    //================================================
}
