/*
 * Answers device queries on macOS through the IOKit registry and MacUsbNotifier, where a device id
 * is an IORegistry path string. Each path lookup opens the master port, resolves the path to a
 * registry entry and deallocates the port again; any handle handed back to a caller must be closed
 * by that caller. Descriptor values such as vendor, product, serial number, name and class come
 * from MacUsbNotifier.GetDeviceDescInfo, and each getter falls back to an empty string, zero, -1
 * or Guid.Empty when that lookup returns null. Live state comes from IOServiceGetState flags,
 * parent and child walks follow the USB plane, and ids are rendered as service-plane paths.
 * USBIOService opens the user-client device interface through the CFPlugIn mechanism to send
 * control requests. Entry points with no registry equivalent here return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;

using ZALRELIN.Serialization;
using ZALRELIN.Device.Interop.Mac;

namespace ZALRELIN.Device.Interop {
    internal static class DeviceHelper {
        #region 函数：设备变更通知
        /// <summary>
        /// The result is only whether the monitor started; notif is what the monitor is started
        /// with.
        /// </summary>
        public static bool RegisterDevicesNotify(HandleRef hRecipient, USBDeviceArrivalNotification notif,
        EventHandler changed) {
            return MacUsbNotifier.StartMonitor(notif);
        }
        public static void StopDevicesNotify() {
            MacUsbNotifier.StopMonitor();
        }
        public static void WmDeviceChange(int Msg, IntPtr WParam, IntPtr LParam) {

        }
        #endregion

        /// <summary>
        /// Starts the monitor with no notification object, and the caller receives null rather than
        /// an empty list.
        /// </summary>
        public static List<string> Scan() {
            MacUsbNotifier.StartMonitor(null);
            return null;
        }
        /// <summary>
        /// True only when the quiet wait ran out of time; a failed lookup or a failed wait yields
        /// false.
        /// </summary>
        public static bool IsPendingInstallEvents(string deviceId, int dwTimeout) {
            return WaitNoPendingInstallEvents(deviceId, dwTimeout) == WaitResult.Timeout;
        }
        /// <summary>
        /// Waits until IOKit reports the service quiet, meaning it has no busy work outstanding. It
        /// returns Failed for an empty id or an unresolved path, Timeout when the wait expires, and
        /// Object0 when the service is already quiet or becomes quiet in time.
        /// </summary>
        public static WaitResult WaitNoPendingInstallEvents(string deviceId, int dwTimeout) {
            WaitResult result = WaitResult.Failed;
            if (!string.IsNullOrEmpty(deviceId)) {
                IOObjectHandle objHandle = GetDeviceNodeInst(deviceId);
                if(SafeHandleHelper.IsValid(objHandle)) {
                    MacNativeMethods.mach_timespec_t timeout = new MacNativeMethods.mach_timespec_t();
                    // Splits the millisecond timeout into seconds and nanoseconds, so 2500 ms
                    // gives tv_sec 2 and tv_nsec 500 * 1000 * 1000 = 500,000,000.
                    timeout.tv_sec = dwTimeout / 1000;
                    timeout.tv_nsec = dwTimeout % 1000 * 1000 * 1000;
                    kern_return_t kr = MacNativeMethods.IOServiceWaitQuiet(objHandle, ref timeout);
                    // The handle is closed before the result is mapped; only kr is needed after
                    // this point.
                    objHandle.Close();
                    if(kr != kern_return_t.SUCCESS) {
                        result = kr == kern_return_t.Timeout ? WaitResult.Timeout : WaitResult.Failed;
                    }
                    else result = WaitResult.Object0;
                }//if(objHandle != null)
            }
            return result;
        }

        public static bool IsInterfaceLocked(string interface_name) {
            return false;
        }

        #region AndroidVenderIds
        /// <summary>
        /// Enum.GetName returns null when no AndroidVenderIds member has this value, so an unknown
        /// vid yields null. Any exception from the lookup is turned into an empty string.
        /// </summary>
        public static string GetVendorName(int vid) {
            try {
                return Enum.GetName(typeof(AndroidVenderIds), vid);
            }
            catch { return String.Empty; }
        }
        #endregion

        #region Device Info

        #region Vid Pid MI
        public static string GetPid(string deviceInstanceId) {
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceInstanceId);
            // Formats as uppercase hex with no padding, so a product id of 0x0A1F gives "A1F".
            return (nodeInfo != null) ? nodeInfo.IdProduct.ToString("X", CultureInfo.InvariantCulture) : String.Empty;
        }
        public static string GetVid(string deviceInstanceId) {
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceInstanceId);
            return (nodeInfo != null) ? nodeInfo.IdVendor.ToString("X", CultureInfo.InvariantCulture) : String.Empty;
        }
        public static string GetMI(string deviceInstanceId) {
            return String.Empty;
        }

        public static string GetOurHardwareId(string hardId) {
            return hardId;
        }


        /// <summary>
        /// 当前系统ID与仿冒ID的相关联系MAP
        /// </summary>
        /// <param name="busInstanceId"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetBusDeviceMatchIdMap(string busInstanceId) {
            return new Dictionary<string, string>();
        }
        #endregion

        #region Rev
        public static string GetRevId(string deviceHardwareId) {
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceHardwareId);
            // BCDDevice is printed as plain uppercase hex, so 0x0100 becomes "100".
            return (nodeInfo != null) ? nodeInfo.BCDDevice.ToString("X", CultureInfo.InvariantCulture) : String.Empty; ;
        }
        #endregion

        #region Serial Number
        public static string GetSerialNumber(string deviceInstanceId) {
            IUSBDeviceDescInfo device = MacUsbNotifier.GetDeviceDescInfo(deviceInstanceId);
            if(device != null) return device.SerialNumber;
            return String.Empty;
        }
        public static string ParseHardwareId(string deviceInstanceId) {
            return deviceInstanceId;
        }
        #endregion

        #region Device ID
        public static bool IsDeviceIDValid(string deviceId) {
            return true;
        }
        #endregion

        #region Children info
        /// <summary>
        /// Collects the device and its USB-plane children, with a child id added only once. When
        /// skipSucceed is set, nodes whose status is SUCCESS are left out. If nothing was
        /// collected, includeSelf is false and the device itself is not SUCCESS, the device id is
        /// added as the only entry.
        /// </summary>
        public static List<string> GetChildrenIds(string deviceId, bool includeSelf, bool skipSucceed) {
            List<string> ids = new List<string>();
            if(!String.IsNullOrEmpty(deviceId)) {
                if(includeSelf) {
                    if(!skipSucceed || GetDeviceNodeStatus(deviceId) != DevNodeStatus.SUCCESS)
                        ids.Add(deviceId);
                }//if(includeSelf)
                foreach(IOObjectHandle handle in EnumChildNode(deviceId)) {
                    if(!skipSucceed || GetDeviceNodeStatus(handle) != DevNodeStatus.SUCCESS) {
                        // The id of a child is its service-plane path, the same form
                        // GetDeviceNodeInst accepts.
                        string id = GetDeviceNodeId(handle);
                        if(!ids.Contains(id)) {
                            ids.Add(id);
                        }//if(!ids.Contains(id))
                    }//if(!skipSucceed...)
                }//foreach(IOObjectHandle handle in ...)
                if(ids.Count == 0 && !includeSelf && GetDeviceNodeStatus(deviceId) != DevNodeStatus.SUCCESS) ids.Add(deviceId);
            }//if(!String.IsNullOrEmpty(deviceId))
            return ids;
        }
        /// <summary>
        /// Only resolves the path to check that a registry entry exists; the entry is closed again
        /// straight away.
        /// </summary>
        public static bool IsDeviceExists(string deviceId) {
            IntPtr masterPort;
            MacNativeMethods.IOMasterPort(0, out masterPort);
            IOObjectHandle objHandle = MacNativeMethods.IORegistryEntryFromPath(masterPort, deviceId);
            bool exist = SafeHandleHelper.IsValid(objHandle);
            if(exist) SafeHandleHelper.SafeClose(objHandle);
            MacNativeMethods.mach_port_deallocate(MacNativeMethods.mach_task_self(), masterPort);
            return exist;
        }
        /// <summary>
        /// Walks up the USB plane from the device and remembers the Id of the last non-hub node
        /// seen. When a hub is reached, it returns that Id, or deviceId itself if the starting node
        /// is already a hub. If the walk runs out of parents without meeting a hub, the result is
        /// an empty string.
        /// </summary>
        public static string FindHubChildren(string deviceId, bool isNewDev) {

            IOObjectHandle curHandle = GetDeviceNodeInst(deviceId);
            IUSBDeviceDescInfo nodeInfo;
            string retDevId = deviceId;
            IOObjectHandle curParentHandle;
            while(curHandle != null) {
                // Nodes without descriptor info are stepped over without changing retDevId.
                if(GetDeviceDescInfo(curHandle, out nodeInfo)) {
                    if(nodeInfo.DeviceClass == USBConsts.kUSBHubClass) {
                        curHandle.Close();
                        return retDevId;
                    } else {
                        retDevId = nodeInfo.Id;
                    }
                }

                // The parent is fetched before the current handle is closed, because GetParent
                // needs a live handle.
                curParentHandle = GetParent(curHandle);
                curHandle.Close();
                curHandle = curParentHandle;
            }
            return String.Empty;
        }
        /// <summary>
        /// The caller owns the returned handle and must close it. The master port is freed here,
        /// since the registry entry does not depend on it after lookup.
        /// </summary>
        internal static IOObjectHandle GetDeviceNodeInst(string deviceId) {
            IntPtr masterPort;
            MacNativeMethods.IOMasterPort(0, out masterPort);
            IOObjectHandle objHandle = MacNativeMethods.IORegistryEntryFromPath(masterPort, deviceId);
            MacNativeMethods.mach_port_deallocate(MacNativeMethods.mach_task_self(), masterPort);
            return objHandle;
        }

        /// <summary>
        /// Reads the entry's service-plane path into a 512-character buffer; that path is what the
        /// other methods take as a device id.
        /// </summary>
        public static string GetDeviceNodeId(SafeHandle hdev) {
            StringBuilder sb = new StringBuilder(512);
            MacNativeMethods.IORegistryEntryGetPath((IOObjectHandle)hdev, IOKitDefines.kIOServicePlane, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Finds the parent through the USB plane but returns the parent's service-plane path. It
        /// gives an empty string when the path does not resolve or the entry has no USB-plane
        /// parent.
        /// </summary>
        public static string GetParentId(string deviceId) {
            IntPtr masterPort;
            MacNativeMethods.IOMasterPort(0, out masterPort);
            string parentId = String.Empty;
            IOObjectHandle objHandle = MacNativeMethods.IORegistryEntryFromPath(masterPort, deviceId);
            if(SafeHandleHelper.IsValid(objHandle)) {
                IOObjectHandle objHandleParent;
                if(MacNativeMethods.IORegistryEntryGetParentEntry(objHandle, IOKitDefines.kIOUSBPlane, out objHandleParent) == (uint)kern_return_t.SUCCESS) {
                    parentId = GetDeviceNodeId(objHandleParent);
                    SafeHandleHelper.SafeClose(objHandleParent);
                }
                SafeHandleHelper.SafeClose(objHandle);
            }
            MacNativeMethods.mach_port_deallocate(MacNativeMethods.mach_task_self(), masterPort);
            return parentId;
        }

        /// <summary>
        /// Returns null for an invalid handle or a failed parent lookup. FindHubChildren's loop
        /// uses that null to stop.
        /// </summary>
        static IOObjectHandle GetParent(IOObjectHandle handle) {
            IOObjectHandle parentHandle;
            if(SafeHandleHelper.IsValid(handle) && MacNativeMethods.IORegistryEntryGetParentEntry(handle, IOKitDefines.kIOUSBPlane, out parentHandle) == (uint)kern_return_t.SUCCESS) {
                return parentHandle;
            }
            return null;
        }

        #endregion
        #region DevNode
        public static bool IsPendingInstallEvents(int dwTimeout) {
            return false;
        }
        public static Guid GetDeviceNodeClassGuid(string deviceId) {
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceId);
            return nodeInfo != null ? nodeInfo.ClassGuid : Guid.Empty;
        }

        internal static Guid GetDeviceNodeInterfaceGuid(IOObjectHandle handle) {
            USBInterfaceDescInfo nodeInfo = GetDeviceNodeInterfaceInfo(handle);
            return nodeInfo != null ? nodeInfo.ClassGuid : Guid.Empty;
        }

        public static string GetDeviceNodePath(string deviceId) {
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceId);
            return nodeInfo != null ? nodeInfo.Id : String.Empty;
        }

        public static string[] GetDeviceNodeCompatibleds(string deviceId) {
            List<string> compIds = new List<string>();
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceId);
            if(nodeInfo != null) {
                // Builds Windows-style compatible ids in lowercase two-digit hex, so class 0xFF,
                // subclass 0x42 and protocol 1 give "USB\Class_ff&SubClass_42&Prot_01" followed by
                // "USB\Class_ff&SubClass_42". With no descriptor info, the array is empty.
                compIds.Add(String.Format("USB\\Class_{0:x2}&SubClass_{1:x2}&Prot_{2:x2}", nodeInfo.DeviceClass, nodeInfo.DeviceSubClass, nodeInfo.DeviceProtocol));
                compIds.Add(String.Format("USB\\Class_{0:x2}&SubClass_{1:x2}", nodeInfo.DeviceClass, nodeInfo.DeviceSubClass));
            }
            return compIds.ToArray();
        }
        public static bool GetDeviceNodeCompatibleds(string deviceId, out int classId, out int subClassId, out int protId) {
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceId);
            if(nodeInfo != null) {
                classId = nodeInfo.DeviceClass;
                subClassId = nodeInfo.DeviceSubClass;
                protId = nodeInfo.DeviceProtocol;
                return true;
            }
            // -1 marks all three outputs as unknown when no descriptor info is found.
            classId = subClassId = protId = -1;
            return false;
        }

        public static int GetDeviceNodePortNum(string deviceId) {
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceId);
            return nodeInfo != null ? nodeInfo.PortNum : 0;
        }
        public static string GetDeviceNodeDriverKey(string deviceId) {
            return string.Empty;
        }

        public static string GetDeviceNodeFriendlyName(string deviceId) {
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceId);
            return nodeInfo != null ? nodeInfo.Name : String.Empty;
        }
        public static string GetDeviceNodeDescription(string deviceId) {
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceId);
            return nodeInfo != null ? nodeInfo.Name : String.Empty;
        }
        public static string GetDeviceNodeHardwareId(string deviceId) {
            return deviceId;
        }
        public static string GetDeviceNodeClass(string deviceId) {
            IUSBDeviceDescInfo nodeInfo = MacUsbNotifier.GetDeviceDescInfo(deviceId);
            return nodeInfo != null ? nodeInfo.ClientClass : String.Empty;
        }
        /// <summary>
        /// With an id, asks IOKit to re-probe that one service. With a null or empty id, it probes
        /// every device SetupEnumClassDevs yields and returns true if at least one probe succeeded.
        /// </summary>
        public static bool RescanDrivers(string deviceId) {
            bool ret = false;
            if(!String.IsNullOrEmpty(deviceId)) {
                IOObjectHandle objHandle = GetDeviceNodeInst(deviceId);
                if(SafeHandleHelper.IsValid(objHandle)) {
                    ret = kern_return_t.SUCCESS == MacNativeMethods.IOServiceRequestProbe(objHandle, MacNativeMethods.IORequestProbeOptions.None);
                    objHandle.Close();
                }
            }
            else {
                foreach(var hdev in SetupEnumClassDevs(Guid.Empty, "USB", true)) {
                    if(kern_return_t.SUCCESS == MacNativeMethods.IOServiceRequestProbe((IOObjectHandle)hdev.Handle, MacNativeMethods.IORequestProbeOptions.None)) ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Invalid when the path does not resolve; otherwise the handle-based overload decides, and
        /// the handle is closed afterwards.
        /// </summary>
        public static DevNodeStatus GetDeviceNodeStatus(string deviceId) {
            DevNodeStatus status = DevNodeStatus.Invalid;
            IOObjectHandle handle = GetDeviceNodeInst(deviceId);
            if(handle != null) {
                status = GetDeviceNodeStatus(handle);
                SafeHandleHelper.SafeClose(handle);
            }
            return status;
        }
        /// <summary>
        /// A failed state read or the Inactive flag gives WillBeRemoved alone. Otherwise Registered
        /// adds DriverLoaded and Matched adds Started. Removable is checked separately, so an
        /// active, registered, matched, non-built-in device yields DriverLoaded | Started |
        /// Removable.
        /// </summary>
        public static DevNodeCapacility GetDeviceNodeCapacility(string deviceId) {
            DevNodeCapacility capacility = DevNodeCapacility.None;
            IOObjectHandle handle = GetDeviceNodeInst(deviceId);
            if(handle != null) {
                MacNativeMethods.IOServiceState state;
                if(MacNativeMethods.IOServiceGetState(handle, out state) != (uint)kern_return_t.SUCCESS || (state & MacNativeMethods.IOServiceState.Inactive) == MacNativeMethods.IOServiceState.Inactive) {
                    capacility = DevNodeCapacility.WillBeRemoved;
                }
                else {
                    if((state & MacNativeMethods.IOServiceState.Registered) == MacNativeMethods.IOServiceState.Registered) {
                        capacility |= DevNodeCapacility.DriverLoaded;
                    }
                    if((state & MacNativeMethods.IOServiceState.Matched) == MacNativeMethods.IOServiceState.Matched) {
                        capacility |= DevNodeCapacility.Started;
                    }
                }
                IUSBDeviceDescInfo nodeInfo;
                if(GetDeviceDescInfo(deviceId, out nodeInfo)) {
                    // Removable is set when the device is neither marked NonRemovable nor built in.
                    if(!nodeInfo.NonRemovable && !nodeInfo.BuiltIn) {
                        capacility |= DevNodeCapacility.Removable;
                    }
                }

                SafeHandleHelper.SafeClose(handle);
            }
            return capacility;
        }
        /// <summary>
        /// A failed state read or an inactive service maps to DN_DRIVER_LOADED, and any other
        /// non-zero state maps to SUCCESS. A state of exactly None leaves Invalid.
        /// </summary>
        static DevNodeStatus GetDeviceNodeStatus(IOObjectHandle handle) {
            DevNodeStatus status = DevNodeStatus.Invalid;
            if(handle != null) {
                MacNativeMethods.IOServiceState state;
                if(MacNativeMethods.IOServiceGetState(handle, out state) != (uint)kern_return_t.SUCCESS || (state & MacNativeMethods.IOServiceState.Inactive) == MacNativeMethods.IOServiceState.Inactive) status = DevNodeStatus.DN_DRIVER_LOADED;
                else {
                    if(state != MacNativeMethods.IOServiceState.None) status = DevNodeStatus.SUCCESS;
                }
            }
            return status;
        }
        /// <summary>
        /// Connected only for a readable, active, non-None state; everything else, including an
        /// unresolved path, stays Null.
        /// </summary>
        public static USBConnectionStatus GetDeviceNodeConnectionStatus(string deviceId) {
            USBConnectionStatus connectionStatus = USBConnectionStatus.Null;
            IOObjectHandle handle = GetDeviceNodeInst(deviceId);
            if(handle != null) {
                MacNativeMethods.IOServiceState state;
                if(MacNativeMethods.IOServiceGetState(handle, out state) != (uint)kern_return_t.SUCCESS || (state & MacNativeMethods.IOServiceState.Inactive) == MacNativeMethods.IOServiceState.Inactive)
                    connectionStatus = USBConnectionStatus.Null;
                else if(state != MacNativeMethods.IOServiceState.None)
                    connectionStatus = USBConnectionStatus.Connected;

                SafeHandleHelper.SafeClose(handle);
            }
            return connectionStatus;
        }
        public static bool EjectDevice(string deviceId, bool silent) {
            return false;
        }

        #endregion
        /// <summary>
        /// Only CLASS, CLASSGUID, SERVICE, LOWERFILTERS and ADDRESS are handled, and every other
        /// property id throws NotSupportedException. ADDRESS is the USB port number as
        /// invariant-culture text.
        /// </summary>
        public static string GetDeviceNodeInfo(string deviceId, DevPropId CM_DRP) {
            switch(CM_DRP) {
                case DevPropId.CLASS:
                    return GetDeviceNodeClass(deviceId);
                case DevPropId.CLASSGUID:
                    return GetDeviceNodeClassGuid(deviceId).ToString();
                case DevPropId.SERVICE:
                    return String.Empty;
                case DevPropId.LOWERFILTERS:
                    return String.Empty;
                case DevPropId.ADDRESS:
                    return GetDeviceNodePortNum(deviceId).ToString(CultureInfo.InvariantCulture);
            }
            throw new NotSupportedException();
        }
        #endregion

        public static bool GetDeviceDescInfo(string id, out IUSBDeviceDescInfo nodeInfo) {
            nodeInfo = MacUsbNotifier.GetDeviceDescInfo(id);
            return nodeInfo != null;
        }
        public static bool GetDeviceDescInfo(IOObjectHandle handle, out IUSBDeviceDescInfo nodeInfo) {
            nodeInfo = MacUsbNotifier.GetDeviceDescInfo(handle);
            return nodeInfo != null;
        }

        /// <summary>
        /// Returns the first USB-plane child of the hub whose port number equals portNum. Both
        /// numbers must be non-negative, so a negative portNum never matches.
        /// </summary>
        public static bool GetDeviceDescInfo(string hubId, int portNum, out IUSBDeviceDescInfo nodeInfo) {
            foreach(SafeHandle handle in EnumChildNode(hubId)) {
                IUSBDeviceDescInfo info;
                if(GetDeviceDescInfo((IOObjectHandle) handle, out info) && info.PortNum >= 0 && portNum >= 0 && info.PortNum == portNum) {
                    nodeInfo = info;
                    return true;
                }
            }
            nodeInfo = null;
            return false;
        }

        /// <summary>
        /// Returns info only when the properties were read (result 0) and the entry conforms to the
        /// USB interface class; otherwise it returns null.
        /// </summary>
        internal static USBInterfaceDescInfo GetDeviceNodeInterfaceInfo(IOObjectHandle handle) {
            NSDictionary dict;
            if(MacNativeMethods.IORegistryEntryCreateCFProperties(handle, out dict, IOKitDefines.kCFAllocatorDefault, 0) == 0 &&
                MacNativeMethods.IOObjectConformsTo(handle, IOKitDefines.kIOUSBInterfaceClassName)) {
                return new USBInterfaceDescInfo(dict);
            }
            return null;
        }

        public static IEnumerable<SafeHandle> EnumChildNode(string id) {
            return EnumChildNode(id, false);
        }
        /// <summary>
        /// Children come from the USB plane unless isServicePlane is set. If the path does not
        /// resolve, hIterator stays IntPtr.Zero, and that is what the enumerable receives.
        /// </summary>
        public static IEnumerable<SafeHandle> EnumChildNode(string id, bool isServicePlane) {
            IntPtr hIterator = IntPtr.Zero;
            IntPtr masterPort;
            MacNativeMethods.IOMasterPort(0, out masterPort);
            IOObjectHandle objHandle = MacNativeMethods.IORegistryEntryFromPath(masterPort, id);
            if(SafeHandleHelper.IsValid(objHandle)) {
                string plane;
                if(isServicePlane) {
                    plane = IOKitDefines.kIOServicePlane;
                }
                else plane = IOKitDefines.kIOUSBPlane;

                MacNativeMethods.IORegistryEntryGetChildIterator(objHandle, plane, out hIterator);
            }
            MacNativeMethods.mach_port_deallocate(MacNativeMethods.mach_task_self(), masterPort);
            return new IOIteratorEnumerable(hIterator, true);
        }
        /// <summary>
        /// Matches every IOKit USB device service, so guid, enumerator and exclude_not_present do
        /// not change the set returned.
        /// </summary>
        public static IEnumerable<IEnumDevNodeInfo> SetupEnumClassDevs(Guid guid, string enumerator, bool exclude_not_present) {
            IOIteratorHandle iterator;
            IntPtr masterPort;
            MacNativeMethods.IOMasterPort(0, out masterPort);
            MacNativeMethods.IOServiceGetMatchingServices(masterPort, MacNativeMethods.IOServiceMatching(IOKitDefines.kIOUSBDeviceClassName), out iterator);
            MacNativeMethods.mach_port_deallocate(MacNativeMethods.mach_task_self(), masterPort);
            return new DevNodeInfoEnumerable(iterator);
        }
        /// <summary>
        /// Matches USB interface services, and, unlike SetupEnumClassDevs, passes guid on to the
        /// enumerable.
        /// </summary>
        public static IEnumerable<IEnumDevNodeInfo> SetupEnumDeviceInterfaces(Guid guid, string enumerator,
            bool exclude_not_present, bool exclude_removed, bool active_only) {
            IOIteratorHandle iterator;
            IntPtr masterPort;
            MacNativeMethods.IOMasterPort(0, out masterPort);
            MacNativeMethods.IOServiceGetMatchingServices(masterPort, MacNativeMethods.IOServiceMatching(IOKitDefines.kIOUSBInterfaceClassName), out iterator);
            MacNativeMethods.mach_port_deallocate(MacNativeMethods.mach_task_self(), masterPort);
            return new DevNodeInfoEnumerable(iterator, guid);
        }
        public static bool StartListen(string id, IntPtr wndOwner) {
            return false;
        }
        public static IUSBIOInterface GetIOInterface(string path) {
            return new USBIOService(path);
        }
        /// <summary>
        /// Holds an opened IOUSBDeviceInterface pointer and a copy of its vtable; usbInst being
        /// non-zero is the "open" state checked by IOCtl and Close.
        /// </summary>
        class USBIOService : IUSBIOInterface, IDisposable {
            string path;
            IntPtr usbInst;
            MacNativeMethods.IOUSBDeviceInterfaceVtbl usbVtbl;
            public USBIOService(string path) {
                this.path = path;
            }
            ~USBIOService() {
                Dispose(false);
            }
            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            void Dispose(bool disposing) {
                Close();
            }
            /// <summary>
            /// Creates the CFPlugIn for the device's user client, asks it for the device interface
            /// and copies that interface's vtable. The plugin and the registry handle are released
            /// either way, and the method reports success only if usbInst was obtained.
            /// </summary>
            public bool Open(IntPtr wndOwner) {
                IOObjectHandle device = GetDeviceNodeInst(path);
                if(device != null) {
                    int score;
                    IntPtr plugin;
                    if(MacNativeMethods.IOCreatePlugInInterfaceForService(device, MacNativeMethods.kIOUSBDeviceUserClientTypeID.Handle,
                        MacNativeMethods.kIOCFPlugInInterfaceID.Handle, out plugin, out score) == (uint)kern_return_t.SUCCESS) {
                        MacNativeMethods.IOCFPlugInInterfaceStruct plugStruct = (MacNativeMethods.IOCFPlugInInterfaceStruct)Marshal.PtrToStructure(plugin, typeof(MacNativeMethods.IOCFPlugInInterfaceStruct));
                        MacNativeMethods.IOCFPlugInInterfaceVtbl iid = (MacNativeMethods.IOCFPlugInInterfaceVtbl)Marshal.PtrToStructure(plugStruct.pvtbl, typeof(MacNativeMethods.IOCFPlugInInterfaceVtbl));
                        var IID_IOUSBDeviceInterface = MacNativeMethods.kIOUSBDeviceInterfaceID.GetBytes();
                        if(iid.QueryInterface(plugin, IID_IOUSBDeviceInterface, out usbInst) == 0) {
                            MacNativeMethods.IOUSBDeviceInterfaceStruct us = (MacNativeMethods.IOUSBDeviceInterfaceStruct)Marshal.PtrToStructure(usbInst, typeof(MacNativeMethods.IOUSBDeviceInterfaceStruct));
                            usbVtbl = (MacNativeMethods.IOUSBDeviceInterfaceVtbl)Marshal.PtrToStructure(us.pvtbl, typeof(MacNativeMethods.IOUSBDeviceInterfaceVtbl));
                        }
                        iid.Release(plugin);
                    }
                    SafeHandleHelper.SafeClose(device);
                }
                return usbInst != IntPtr.Zero;
            }
            /// <summary>
            /// Pins data and sends a control request whose buffer starts at data[offset] with
            /// length count. The casts keep only the low bits, so values above 255 for the byte
            /// fields or above 65535 for the word fields are cut down.
            /// </summary>
            public unsafe bool IOCtl(int ctlcode, int bmRequestType, int bRequest, int wValue, int wIndex, byte[] data, int offset, int count) {
                IntPtr usb = usbInst;
                if(usb != IntPtr.Zero) {
                    fixed(byte* pData = data) {
                        MacNativeMethods.IOUSBDevRequest devRequest = new MacNativeMethods.IOUSBDevRequest();
                        devRequest.bmRequestType = (byte)bmRequestType;
                        devRequest.bRequest = (byte)bRequest;
                        devRequest.wValue = (ushort)wValue;
                        devRequest.wIndex = (ushort)wIndex;
                        devRequest.pData = (IntPtr)(&pData[offset]);
                        devRequest.wLength = (ushort)count;
                        return usbVtbl.DeviceRequest(usb, ref devRequest) == kern_return_t.SUCCESS;
                    }
                }
                return false;
            }
            /// <summary>
            /// Releases the interface and zeroes usbInst, so repeated Close calls, Dispose and the
            /// finalizer all become no-ops after the first.
            /// </summary>
            public void Close() {
                IntPtr usb = usbInst;
                if(usb != IntPtr.Zero) {
                    usbVtbl.Release(usb);
                    usbInst = IntPtr.Zero;
                    usbVtbl = null;
                }
            }
            public IntPtr Handle {
                get {
                    return usbInst;
                }
            }
        }
    }//public static class DeviceHelper {
}
