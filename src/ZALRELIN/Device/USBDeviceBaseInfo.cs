/*
 * Describes one USB-attached device built around a DeviceNodeInfo, adding to DeviceBaseInfo the
 * node's serial number, an inferred platform and working mode, and names taken from the node.
 * Refresh re-reads the node, inspects the USB descriptor's interfaces to set OSPlatform and
 * WorkingMode, and then calls InitNames, which fills Manufacturer and Model from the node strings
 * unless they were already detected. The expected-interface methods map OSPlatform to a class GUID
 * plus a class/subclass/protocol triple and search the node and its children for the matching
 * interface node, falling back to a search by class GUID alone. Equality and hash code follow the
 * node, and changes are wrapped in BeginUpdate/EndUpdate pairs.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device
{
    //================================================
    /// <summary>
    /// 所有USB设备类都需要继承此类
    /// </summary>
    public class USBDeviceBaseInfo : DeviceBaseInfo, IUSBDeviceBaseInfo
    {
        /// <summary>
        /// Every node lookup goes through this field; the DeviceNode setter can replace it after
        /// construction.
        /// </summary>
        private DeviceNodeInfo deviceNode;
        private DeviceDriverInstallState driverInstallState;
        private bool hasWpdName;
        /// <summary>
        /// Set once a usable serial has been copied to PSN; from then on Refresh never overwrites
        /// PSN.
        /// </summary>
        private bool hasSN = false;
        private UInt64 ecid;

        //------------------------------------------------
        public USBDeviceBaseInfo(string id, string alias,
            string manufacturer, string brand, string model,
            MobilePlatformID osplatform, string smallIcon, string largeIcon, bool isUnknown)
            : base(id, string.Empty, alias, manufacturer, brand, model, osplatform, smallIcon, largeIcon, isUnknown)
        {
            // Built from the id alone. Here any non-empty serial becomes PSN, without the '&'
            // filter that Refresh applies.
            this.deviceNode = new DeviceNodeInfo(id);
            if (!string.IsNullOrEmpty(deviceNode.SerialNumber))
            {
                PSN = deviceNode.SerialNumber;
            }
            Refresh();
        }
        //------------------------------------------------
        public USBDeviceBaseInfo(DeviceNodeInfo deviceNode, string alias,
            string manufacturer, string brand, string model,
            MobilePlatformID osplatform, string smallIcon, string largeIcon, bool isUnknown)
            : base(deviceNode.Id, deviceNode.SerialNumber, alias, manufacturer, brand, model, osplatform, smallIcon, largeIcon, isUnknown)
        {
            this.deviceNode = deviceNode;
            // Kept apart from Manufacturer/Model, which InitNames may rewrite; the remote report
            // sends these original strings.
            this.OriginalManufacturer = deviceNode.Manufacturer;
            this.OriginalProduct = deviceNode.Product;
            Refresh();
        }

        public override void Refresh()
        {
            // EndUpdate sits in finally, so an exception during refresh still closes the update
            // block.
            BeginUpdate();
            try
            {
                base.Refresh();

                DeviceNodeInfo info = deviceNode;
                if (info != null)
                {
                    // The node is re-read before its serial number and ids are used below.
                    info.Refresh(false);
                    string sn = deviceNode.SerialNumber;
                    // Serials containing '&' are not used; e.g. "ABC123" becomes PSN, while
                    // "5&1a2b&0&1" is ignored.
                    if (!hasSN && !string.IsNullOrEmpty(sn) && !sn.Contains("&"))
                    {
                        hasSN = true;
                        PSN = sn;
                    }
                    IUSBDeviceDescInfo d;
                    // The descriptor is found through the parent id and port number. If that
                    // fails, platform and mode stay as base.Refresh left them, but InitNames still
                    // runs.
                    if (DeviceHelper.GetDeviceDescInfo(info.ParentId, info.PortNum, out d))
                    {

                        // A vendor counts as belonging to a family when its VID is a defined value
                        // of that enum.
                        bool isAndroid = Enum.IsDefined(typeof(AndroidVenderIds), info.VID);
                        bool isWindowsPhone = Enum.IsDefined(typeof(WindowsPhoneVenderIds), info.VID);

                        if (d.Interfaces != null)
                        {
                            foreach (IUSBInterfaceDescInfo inf in d.Interfaces)
                            {
                                // The loop stops at the first interface that matches any of the
                                // four rules, so interface order decides the result. This rule
                                // applies only while the platform is still None.
                                if (isAndroid && OSPlatform == MobilePlatformID.None && inf.InterfaceClass == 0xff && inf.InterfaceSubClass == 0x42 && inf.InterfaceProtocol == 1)
                                {
                                    //Android机器中的设备.
                                    OSPlatform = MobilePlatformID.Android;
                                    WorkingMode = DeviceWorkingMode.Normal;
                                    break;
                                }

                                // Unlike the rule above, this one applies even when the platform
                                // is already known and always forces Recovery mode.
                                if (isAndroid && inf.InterfaceClass == 0xff && inf.InterfaceSubClass == 0x42 && inf.InterfaceProtocol == 0x3)
                                {
                                    //Android机器中的设备.
                                    if (OSPlatform == MobilePlatformID.None) OSPlatform = MobilePlatformID.Android;
                                    WorkingMode = DeviceWorkingMode.Recovery;
                                    break;
                                }

                                // Sets only the platform; WorkingMode is left unchanged.
                                if (isWindowsPhone && OSPlatform == MobilePlatformID.None && inf.InterfaceClass == 0xff && inf.InterfaceSubClass == 0xff && inf.InterfaceProtocol == 0xff)
                                {
                                    // WP 机器中的设备.
                                    OSPlatform = MobilePlatformID.WindowsPhone;
                                    break;
                                }

                                // Needs both this exact VID and an interface of class 0x0A whose
                                // name is exactly "CDC ACM Data"; the platform is not checked or
                                // changed.
                                if (info.VID == (ushort)0x1004 && inf.InterfaceClass == 0x0A && inf.InterfaceName == "CDC ACM Data")
                                {
                                    WorkingMode = DeviceWorkingMode.Preloader;
                                    break;
                                }
                            }
                        }

                        // Runs after the loop and tests the node's own class triple, so it can
                        // turn a Normal mode set at the first rule into Preloader; -1 stands for a
                        // mode not yet set.
                        if ((WorkingMode == DeviceWorkingMode.Normal || (int)WorkingMode == -1)
                            && isAndroid
                            && info.ClassId == 0x02 && info.SubClassId == 0x02 && info.ProtocolId == 0x00)
                        {
                            //ACM:
                            if (OSPlatform == MobilePlatformID.None)
                                OSPlatform = MobilePlatformID.Android;
                            WorkingMode = DeviceWorkingMode.Preloader;
                        }
                    }

                    // Called last because InitNames checks WorkingMode, which must already reflect
                    // the descriptor.
                    InitNames();
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        protected override void InitNames()
        {
            // The base names are applied first, so node strings accepted below override them.
            base.InitNames();

            DeviceNodeInfo info = deviceNode;
            if (info != null)
            {
                BeginUpdate();
                try
                {
                    // In Recovery mode the node's descriptor strings are ignored for naming.
                    if (WorkingMode != DeviceWorkingMode.Recovery)
                    {
                        // for normal mode.

                        if (!string.IsNullOrEmpty(info.Manufacturer)
                            && !this.ManufacturerDetected
                            && !string.Equals(info.Manufacturer, "Android", StringComparison.InvariantCultureIgnoreCase)
                            && !string.Equals(info.Manufacturer, "unknown", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // "Android" and "unknown" in any case are treated as placeholders, and
                            // a manufacturer already detected is never overwritten.
                            this.Manufacturer = info.Manufacturer;
                        }

                        if (!string.IsNullOrEmpty(info.Product)
                            && !this.ModelDetected
                            && !info.Product.StartsWith("Fastboot", StringComparison.OrdinalIgnoreCase)
                            && !info.Product.StartsWith("Android", StringComparison.OrdinalIgnoreCase)
                            && !info.Product.EndsWith("Android", StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(info.Product, "unknown", StringComparison.OrdinalIgnoreCase))
                        {
                            // E.g. "Fastboot X", "Android Phone" and "My Android" are rejected,
                            // while "X1 Pro" becomes the model unless a model was already
                            // detected.
                            this.Model = info.Product;
                        }
                    }
                    // Once a WPD name has been applied, later refreshes skip this step.
                    if (!hasWpdName)
                    {
                        InitNamesByWpd(info);
                    }
                }
                finally
                {
                    EndUpdate();
                }
            }
        }

        private void InitNamesByWpd(IDeviceNodeInfo usbNode)
        {
            // On other systems no WPD names are read and hasWpdName stays false.
            if (OSUtils.IsWindows)
            {
                InitNamesByWpdWorker(usbNode);
            }
        }

        private void InitNamesByWpdWorker(object state)
        {
            IDeviceNodeInfo nodeInfo = (IDeviceNodeInfo)state;

            string y = string.Empty, o = string.Empty, p = string.Empty, m = string.Empty;
            string manufacturer = m,
                friendlyName = p,
                model = o,
                version = y;

            BeginUpdate();
            try
            {
                if (!string.IsNullOrEmpty(manufacturer) && !this.ManufacturerDetected)
                {
                    // The first character is upper-cased, and a detected manufacturer is left
                    // alone.
                    this.Manufacturer = StringUtils.UpperFirstChar(manufacturer);
                }

                // The friendly name is used only when it differs from the model ignoring case;
                // setting it marks the WPD name as found.
                if (!string.IsNullOrEmpty(friendlyName) && !string.Equals(friendlyName, model, StringComparison.CurrentCultureIgnoreCase))
                {
                    //不知道是ipad、iphone、还是ipod和安卓设备能用wpd驱动。
                    this.FriendlyName = friendlyName;
                    hasWpdName = true;
                }

                if (!string.IsNullOrEmpty(model))
                {
                    //Model肯定是有的了
                    this.Model = model;
                    hasWpdName = true;
                }

                //借用Version字段来设置MTP Firmware Version.
                if (!StringUtils.IsNullOrWhiteSpace(version) && Char.IsDigit(version, 0))
                {
                    // A version is applied only when none is set or its major part is 0, and only
                    // if the text starts with a digit.
                    if (this.OSVersion == null || this.OSVersion.Major == 0)//只有当前没有设置过版本号时才设置MTP的版本号.
                    {
                        try
                        {
                            // Version needs at least major.minor: "2.1" parses, while "2" throws
                            // and is logged. On success the return still runs EndUpdate in
                            // finally.
                            this.OSVersion = new Version(version);
                            return;
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("Parse MTP Firmware Version Error: ", ex);
                        }
                    }
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        //------------------------------------------------
        public override bool Equals(object obj)
        {
            // Any IUSBDeviceBaseInfo compares by device node, whatever its concrete type; other
            // objects use base equality.
            IUSBDeviceBaseInfo deviceInfo = obj as IUSBDeviceBaseInfo;
            if (deviceInfo != null)
                return this.deviceNode.Equals(deviceInfo.DeviceNode);
            return base.Equals(obj);
        }
        //------------------------------------------------
        public override int GetHashCode()
        {
            // Hashing the node keeps GetHashCode consistent with Equals.
            if (deviceNode != null)
                return deviceNode.GetHashCode();
            return base.GetHashCode();
        }
        //------------------------------------------------

        public void ChangeId(string newId)
        {
            // The node id is changed first, then the base Id, so both end up holding the same
            // value.
            this.deviceNode.ChangeId(newId);
            this.Id = newId;
        }

        public bool GetExpectInterfaceClassGuid(out Guid classGuid)
        {
            int classId;
            int subClassId;
            int protId;
            // Only the GUID is wanted; the class triple is discarded.
            return this.GetExpectInterfaceCompat(out classGuid, out classId, out subClassId, out protId);
        }

        public virtual bool GetExpectInterfaceCompat(out Guid classGuid, out int classId, out int subClassId, out int protId)
        {
            // Overridable, so a subclass can supply a different expectation than the platform
            // table below.
            return GetExpectInterfaceCompat(this.OSPlatform, out classGuid, out classId, out subClassId, out protId);
        }

        public static bool GetExpectInterfaceCompat(MobilePlatformID platform, out Guid classGuid, out int classId, out int subClassId, out int protId)
        {
            // Returns false with all outputs zero or empty for platforms not listed, including
            // None. BlackBerry and WindowsPhone get no class GUID, so searches by GUID alone are
            // skipped for them.
            switch (platform)
            {
                case MobilePlatformID.Android:
                    classGuid = DeviceClassGuids.AndroidUSBClassId;
                    classId = 0xff; subClassId = 0x42; protId = 1;
                    return true;
                case MobilePlatformID.IOS:
                    classGuid = DeviceClassGuids.IOSUSBInterfaceId;
                    classId = 6; subClassId = 1; protId = 1;
                    return true;
                case MobilePlatformID.Symbian:
                    classGuid = DeviceClassGuids.IOSUSBClassId;
                    classId = 8; subClassId = 6; protId = 80;
                    return true;
                case MobilePlatformID.BlackBerry:
                    classId = 0x02; subClassId = 0x0b; protId = 1;
                    classGuid = Guid.Empty;
                    return true;
                case MobilePlatformID.WindowsPhone:
                    classId = 0xff; subClassId = 0xff; protId = 0xff;
                    classGuid = Guid.Empty;
                    return true;
                default:
                    classId = 0; subClassId = 0; protId = 0;
                    classGuid = Guid.Empty;
                    return false;
            }
        }

        public virtual bool IsCompatible(IDeviceNodeInfo node, Guid gclass, int classId, int subClassId, int protId)
        {
            // Hook used only for the device's own node in FindExpectInterface(Guid, ...); children
            // are matched by their own IsCompatible.
            return node.IsCompatible(gclass, classId, subClassId, protId);
        }

        private bool IsXiaoMiCompatible(IDeviceNodeInfo node)
        {
            // Tests the node's own class triple: class 0xff, subclass 0x43, protocol 0x01.
            return (0xff == node.ClassId) && (0x43 == node.SubClassId) && (0x01 == node.ProtocolId);
        }
        private IDeviceNodeInfo FindXiaoMiInterface()
        {
            IDeviceNodeInfo nodeExp = null;

            // The device's own node is checked first; only then are the children refreshed and
            // searched recursively with an empty GUID.
            if (IsXiaoMiCompatible(this.deviceNode))
            {
                return this.deviceNode;
            }

            this.deviceNode.Children.Update();
            nodeExp = deviceNode.Children.Find(Guid.Empty, 0xff, 0x43, 0x01, true);

            return nodeExp;
        }

        public IDeviceNodeInfo FindExpectInterface()
        {
            IDeviceNodeInfo nodeExp = null;
            Guid classGuid;
            int classid, subClassId, protId;
            if (this.GetExpectInterfaceCompat(out classGuid, out classid, out subClassId, out protId))
            {
                // IOS with a known GUID matches GUID and triple together; every other platform
                // matches the triple alone, first on the device's own node.
                if (this.OSPlatform == MobilePlatformID.IOS && classGuid.CompareTo(Guid.Empty) != 0)
                    nodeExp = this.FindExpectInterface(classGuid, classid, subClassId, protId);
                else
                {
                    if (this.deviceNode.IsCompatible(classid, subClassId, protId))
                    {
                        return this.deviceNode;
                    }
                    // Children are re-enumerated before searching so newly appeared interfaces are
                    // seen; each call therefore enumerates again.
                    this.deviceNode.Children.Update();
                    nodeExp = deviceNode.Children.Find(classid, subClassId, protId, true);
                }
            }
            if (nodeExp == null)
            {
                // If an interface with the XiaoMi triple exists, the result is null and no search
                // by class GUID is tried.
                if (this.FindXiaoMiInterface() != null) return null;
                nodeExp = this.FindExpectInterfaceByClass();
            }

            return nodeExp;
        }


        public IDeviceNodeInfo FindExpectInterface(Guid classGuid, int classId, int subClassId, int protId)
        {
            IDeviceNodeInfo nodeExp = null;
            if (IsCompatible(this.deviceNode, classGuid, classId, subClassId, protId))
            {
                nodeExp = this.deviceNode;
            }
            else
            {
                // Children are refreshed before the recursive search, as in FindExpectInterface().
                this.deviceNode.Children.Update();
                nodeExp = this.deviceNode.Children.Find(classGuid, classId, subClassId, protId, true);
            }

            return nodeExp;
        }

        public bool ContainsExpertInterface()
        {
            return ContainsExpertInterface(OSPlatform);
        }

        public bool ContainsExpertInterface(MobilePlatformID platform)
        {
            Guid classGuid;
            int classId,
                subClassId,
                protId;

            // Checks the descriptor looked up by this.Id, comparing only the interface triple; the
            // class GUID plays no part.
            if (GetExpectInterfaceCompat(platform, out classGuid, out classId, out subClassId, out protId) &&
                this.deviceNode != null)
            {
                IUSBDeviceDescInfo d;
                if (DeviceHelper.GetDeviceDescInfo(this.Id, out d))
                {
                    if (d.Interfaces != null)
                    {
                        foreach (IUSBInterfaceDescInfo inf in d.Interfaces)
                        {
                            if (inf.InterfaceClass == classId && inf.InterfaceSubClass == subClassId && inf.InterfaceProtocol == protId)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        public IDeviceNodeInfo FindExpectInterfaceByClass()
        {
            IDeviceNodeInfo nodeExp = null;
            Guid classGuid;
            // Searches the current child list by GUID without refreshing it first; Guid.Empty or a
            // platform with no mapping yields null.
            if (this.GetExpectInterfaceClassGuid(out classGuid) && classGuid != Guid.Empty)
            {
                nodeExp = this.deviceNode.Children.Find(classGuid, true);

                if (nodeExp == null && this.OSPlatform == MobilePlatformID.Android)
                {
                    nodeExp = this.deviceNode.Children.Find(DeviceClassGuids.AndroidWinUSBClassId, true);
                    // The WinUSB fallback node is accepted only if its subclass is 0x42; any other
                    // subclass gives null.
                    if (nodeExp != null && nodeExp.SubClassId != 0x42)
                    {
                        nodeExp = null;
                        return null;
                    }
                }
            }

            return nodeExp;
        }

        public DeviceNodeStatus ExpectInterfaceStatus
        {
            get
            {
                // Status of the expected interface if one is found. If none is found but the
                // platform has an expectation, the result is -1; e.g. a platform of None falls
                // through to the device node's own status.
                IDeviceNodeInfo nodeInf = FindExpectInterface();
                if (nodeInf != null)
                {
                    return nodeInf.Status;
                }
                Guid classGuid;
                int classId, subClassId, protId;
                if (this.GetExpectInterfaceCompat(out classGuid, out classId, out subClassId, out protId))
                    return (DeviceNodeStatus)(-1);
                return this.deviceNode.Status;
            }
        }

        public bool HasWpdName
        {
            get { return hasWpdName; }
        }

        /// <summary>
        /// Explicit interface view of the same field, typed as IDeviceNodeInfo.
        /// </summary>
        IDeviceNodeInfo IUSBDeviceBaseInfo.DeviceNode
        {
            get { return deviceNode; }
        }

        public DeviceNodeInfo DeviceNode
        {
            get { return deviceNode; }
            set { deviceNode = value; }
        }

        /// <summary>
        /// Only stored here; nothing in this class reads or derives it.
        /// </summary>
        public UInt64 ECID
        {
            get { return ecid; }
            set { ecid = value; }
        }

        public DeviceDriverInstallState DriverInstallState
        {
            get { return driverInstallState; }
            set { driverInstallState = value; }
        }
    }
    //================================================
}
