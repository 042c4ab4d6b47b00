using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Bus speed of a USB device.
    /// </summary>
    public enum USBDeviceSpeed
    {
        Low = 0,
        Full = 1,
        High = 2,
        Super = 3,
    }

    /// <summary>
    /// Connection state of a USB port.
    /// </summary>
    public enum USBConnectionStatus
    {
        /// <summary>
        /// Nothing connected (or the node is gone).
        /// </summary>
        Null = 0,
        Connected = 1,
        /// <summary>
        /// The port holds a hub, not the device itself.
        /// </summary>
        Hub = 2,
    }

    /// <summary>
    /// Status flags of a device node.
    /// </summary>
    [Flags]
    public enum DeviceCapabilities
    {
        None = 0,
        DriverLoaded = 0x00000002,
        Started = 0x00000008,
        NeedToEnum = 0x00000020,
        /// <summary>
        /// The node may run without a function driver (raw mode).
        /// </summary>
        RawDeviceCanApplied = 0x00000040,
        /// <summary>
        /// The node cannot run until a function driver is installed.
        /// </summary>
        DriverRequired = 0x00000080,
        NeedRestart = 0x00000100,
        HasProblem = 0x00000400,
        Disableable = 0x00002000,
        Removable = 0x00004000,
        WillBeRemoved = 0x00040000,
    }

    /// <summary>
    /// State changes asked of a device node; Stop | Start restarts it.
    /// </summary>
    [Flags]
    public enum DeviceNodeStateChange
    {
        None = 0,
        Stop = 1 << 0,
        Start = 1 << 1,
    }

    /// <summary>
    /// Where the driver installation of a USB device stands.
    /// </summary>
    public enum DeviceDriverInstallState
    {
        None = 0,
        Installing,
        Installed,
        Fail,
        DriverInstalling,
        DriverInstalled,
        Driver_BusDriverInstalled,
        NotMatchDriver,
    }

    /// <summary>
    /// The child nodes of a device node.
    /// </summary>
    public interface IDeviceNodeInfoList : ICollection
    {
        IDeviceNodeInfo this[int index] { get; }
        void Update();
        IDeviceNodeInfo Find(string id, bool recursion);
        IDeviceNodeInfo Find(int classId, int subClassId, int protId, bool recursion);
        IDeviceNodeInfo Find(Guid classGuid, int classId, int subClassId, int protId, bool recursion);
        IDeviceNodeInfo Find(Guid classGuid, bool recursion);
        IDeviceNodeInfo Find(Guid classGuid, bool recursion, bool enumInterface);
        IDeviceNodeInfo[] ToArray();
    }

    /// <summary>
    /// A USB device node (the device or one of its interfaces) as the system sees it.
    /// </summary>
    public interface IDeviceNodeInfo
    {
        string Id { get; }
        string ParentId { get; }
        int PortNum { get; }
        int VID { get; }
        int PID { get; }
        string SerialNumber { get; }
        string Manufacturer { get; }
        string Product { get; }
        string FriendlyName { get; }
        string Description { get; }
        string Class { get; }
        Guid ClassGuid { get; }
        int ClassId { get; }
        int SubClassId { get; }
        int ProtocolId { get; }
        string DevicePath { get; }
        DeviceNodeStatus Status { get; }
        DeviceCapabilities Capacility { get; }
        USBDeviceSpeed DeviceSpeed { get; }
        USBConnectionStatus ConnectionStatus { get; }
        bool IsAvailable { get; }
        IDeviceNodeInfoList Children { get; }
        IDeviceNodeInfo WpdNode { get; }
        string WpdId { get; }
        string WpdName { get; }
        string[] OldIds { get; }
        DriveInfo[] MountDrives { get; }

        void Refresh();
        void Refresh(bool updateChildren);
        bool Relocate();
        bool IsCompatible(int classId, int subClassId, int protId);
        bool IsCompatible(Guid classGuid, int classId, int subClassId, int protId);
        bool EjectUsbStor();
    }

    /// <summary>
    /// A USB device node read through the system device helper. The descriptor values are read
    /// when the node is loaded and on Refresh; the state values are read on each access. Two
    /// nodes are the same device when vendor, product and serial number match (the instance id
    /// changes with the port); nodes without a serial number are matched by id.
    /// </summary>
    public class DeviceNodeInfo : MarshalByRefObject, IDeviceNodeInfo
    {
        private readonly object syncRoot = new object();
        private string id;
        private readonly List<string> oldIds = new List<string>();
        private string parentId = string.Empty;
        private int portNum;
        private int vid;
        private int pid;
        private string serialNumber = string.Empty;
        private string manufacturer = string.Empty;
        private string product = string.Empty;
        private string friendlyName = string.Empty;
        private string description = string.Empty;
        private string className = string.Empty;
        private Guid classGuid;
        private int classId = -1;
        private int subClassId = -1;
        private int protocolId = -1;
        private string devicePath = string.Empty;
        private USBDeviceSpeed deviceSpeed;
        private DeviceNodeInfoList children;

        public DeviceNodeInfo(string id)
        {
            this.Load(id);
        }

        /// <summary>
        /// Points the node at an instance id and reads its values again.
        /// </summary>
        public void Load(string id)
        {
            lock (this.syncRoot)
            {
                this.id = id ?? string.Empty;
                this.ReadValues();
            }
        }

        /// <summary>
        /// Reads the descriptor values again.
        /// </summary>
        public void Refresh()
        {
            this.Refresh(false);
        }

        /// <summary>
        /// Reads the descriptor values again; with updateChildren the child nodes are enumerated
        /// again too.
        /// </summary>
        public void Refresh(bool updateChildren)
        {
            lock (this.syncRoot)
            {
                this.ReadValues();
            }
            if (updateChildren && this.children != null)
            {
                this.children.Update();
            }
        }

        private void ReadValues()
        {
            if (this.id.Length == 0)
            {
                return;
            }
            // A node the system helper cannot read (gone, or no helper on this system) keeps the
            // values it has.
            try
            {
                this.parentId = DeviceHelper.GetParentId(this.id) ?? string.Empty;
                this.portNum = DeviceHelper.GetDeviceNodePortNum(this.id);
                this.vid = ParseHex(DeviceHelper.GetVid(this.id));
                this.pid = ParseHex(DeviceHelper.GetPid(this.id));
                this.serialNumber = DeviceHelper.GetSerialNumber(this.id) ?? string.Empty;
                IUSBDeviceDescInfo desc;
                if (DeviceHelper.GetDeviceDescInfo(this.id, out desc))
                {
                    this.manufacturer = desc.Manufacturer ?? string.Empty;
                    this.product = desc.Product ?? string.Empty;
                    this.deviceSpeed = (USBDeviceSpeed)desc.Speed;
                }
                this.friendlyName = DeviceHelper.GetDeviceNodeFriendlyName(this.id) ?? string.Empty;
                this.description = DeviceHelper.GetDeviceNodeDescription(this.id) ?? string.Empty;
                this.className = DeviceHelper.GetDeviceNodeClass(this.id) ?? string.Empty;
                this.classGuid = DeviceHelper.GetDeviceNodeClassGuid(this.id);
                this.devicePath = DeviceHelper.GetDeviceNodePath(this.id) ?? string.Empty;
                int c, s, p;
                if (DeviceHelper.GetDeviceNodeCompatibleds(this.id, out c, out s, out p))
                {
                    this.classId = c;
                    this.subClassId = s;
                    this.protocolId = p;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Read device node {0} error: ", this.id), ex);
            }
        }

        private static int ParseHex(string text)
        {
            int value;
            if (!string.IsNullOrEmpty(text) && int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Gives the node a new instance id (the same device seen on another port); the old id
        /// is kept in OldIds.
        /// </summary>
        public void ChangeId(string newId)
        {
            lock (this.syncRoot)
            {
                if (string.Equals(this.id, newId, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                string oldId = this.id;
                this.id = newId ?? string.Empty;
                this.AssignOldId(oldId);
                this.children = null;
                this.ReadValues();
            }
        }

        /// <summary>
        /// Records an id the same device had before.
        /// </summary>
        public void AssignOldId(string oldId)
        {
            lock (this.syncRoot)
            {
                if (string.IsNullOrEmpty(oldId) || string.Equals(oldId, this.id, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                foreach (string known in this.oldIds)
                {
                    if (string.Equals(known, oldId, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }
                this.oldIds.Add(oldId);
            }
        }

        /// <summary>
        /// Finds the device again when its id is no longer present: among the USB devices the one
        /// with the same vendor, product and serial number takes its place. False when none is.
        /// </summary>
        public bool Relocate()
        {
            if (this.serialNumber.Length == 0 || this.IsAvailable)
            {
                return false;
            }
            try
            {
                foreach (IEnumDevNodeInfo node in DeviceHelper.SetupEnumClassDevs(Guid.Empty, "USB", true))
                {
                    string nodeId = node.InstanceId;
                    if (string.IsNullOrEmpty(nodeId) || string.Equals(nodeId, this.id, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (ParseHex(DeviceHelper.GetVid(nodeId)) == this.vid
                        && ParseHex(DeviceHelper.GetPid(nodeId)) == this.pid
                        && string.Equals(DeviceHelper.GetSerialNumber(nodeId), this.serialNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        this.ChangeId(nodeId);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Relocate device node {0} error: ", this.id), ex);
            }
            return false;
        }

        /// <summary>
        /// True when the node has this class, subclass and protocol.
        /// </summary>
        public bool IsCompatible(int classId, int subClassId, int protId)
        {
            return this.classId == classId && this.subClassId == subClassId && this.protocolId == protId;
        }

        /// <summary>
        /// As IsCompatible(classId, subClassId, protId), and the node's class Guid must equal
        /// classGuid unless classGuid is empty.
        /// </summary>
        public bool IsCompatible(Guid classGuid, int classId, int subClassId, int protId)
        {
            if (classGuid != Guid.Empty && classGuid != this.classGuid)
            {
                return false;
            }
            return this.IsCompatible(classId, subClassId, protId);
        }

        /// <summary>
        /// Runs the state changes on the node: Stop before Start, each as an installer task.
        /// </summary>
        public IAsyncTask ChangeState(DeviceNodeStateChange change)
        {
            AsyncTask task = AsyncTask.NewTask<DeviceNodeStateChange>("ChangeDeviceNodeState", this.DoChangeState, change);
            task.Start();
            return task;
        }

        private bool DoChangeState(AsyncTask task, DeviceNodeStateChange change)
        {
            string nodeId = this.id;
            if ((change & DeviceNodeStateChange.Stop) == DeviceNodeStateChange.Stop
                && !task.ExecuteTask(DriverInstallerUtils.ChangeDeviceNodeState(nodeId, DriverInstallerUtils.StateChangeCode.Stop), 0.5))
            {
                return false;
            }
            if ((change & DeviceNodeStateChange.Start) == DeviceNodeStateChange.Start
                && !task.ExecuteTask(DriverInstallerUtils.ChangeDeviceNodeState(nodeId, DriverInstallerUtils.StateChangeCode.Start), 0.5))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the system to eject the device; NoLegacyMode ejects without a notice to the user.
        /// </summary>
        public bool Eject(EjectDeviceOptions options)
        {
            try
            {
                return DeviceHelper.EjectDevice(this.id, (options & EjectDeviceOptions.NoLegacyMode) == EjectDeviceOptions.NoLegacyMode);
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Eject device node {0} error: ", this.id), ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the vendor's eject command to the mass-storage interfaces of the device, so a
        /// phone that first shows up as a CD drive switches to its phone mode. True when one of
        /// them took it.
        /// </summary>
        public bool EjectUsbStor()
        {
            bool ejected = false;
            foreach (IDeviceNodeInfo child in this.Children)
            {
                // 08: mass storage.
                if (child.ClassId == 0x08 && USBStorPassthrough.EjectUsbStor(this.vid, child.DevicePath))
                {
                    ejected = true;
                }
            }
            return ejected;
        }

        /// <summary>
        /// Same device: same vendor, product and serial number; without a serial number, the
        /// same instance id (ignoring case).
        /// </summary>
        public override bool Equals(object obj)
        {
            IDeviceNodeInfo other = obj as IDeviceNodeInfo;
            if (other == null)
            {
                return false;
            }
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }
            if (this.serialNumber.Length > 0 && !string.IsNullOrEmpty(other.SerialNumber))
            {
                return this.vid == other.VID && this.pid == other.PID
                    && string.Equals(this.serialNumber, other.SerialNumber, StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(this.id, other.Id, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Vendor and product take part in both kinds of equality.
            return (this.vid << 16) ^ this.pid;
        }

        public override string ToString()
        {
            return this.id;
        }

        public string Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// The ids this device had, the current one first.
        /// </summary>
        public string[] OldIds
        {
            get
            {
                lock (this.syncRoot)
                {
                    List<string> ids = new List<string>();
                    ids.Add(this.id);
                    ids.AddRange(this.oldIds);
                    return ids.ToArray();
                }
            }
        }

        public string ParentId
        {
            get { return this.parentId; }
        }

        /// <summary>
        /// The port number on the parent hub.
        /// </summary>
        public int PortNum
        {
            get { return this.portNum; }
        }

        public int VID
        {
            get { return this.vid; }
        }

        public int PID
        {
            get { return this.pid; }
        }

        public string SerialNumber
        {
            get { return this.serialNumber; }
        }

        /// <summary>
        /// The manufacturer string of the USB descriptor.
        /// </summary>
        public string Manufacturer
        {
            get { return this.manufacturer; }
        }

        /// <summary>
        /// The product string of the USB descriptor.
        /// </summary>
        public string Product
        {
            get { return this.product; }
        }

        public string FriendlyName
        {
            get { return this.friendlyName; }
        }

        public string Description
        {
            get { return this.description; }
        }

        /// <summary>
        /// The system's class name of the node.
        /// </summary>
        public string Class
        {
            get { return this.className; }
        }

        public Guid ClassGuid
        {
            get { return this.classGuid; }
        }

        /// <summary>
        /// The USB class code; -1 when unknown.
        /// </summary>
        public int ClassId
        {
            get { return this.classId; }
        }

        public int SubClassId
        {
            get { return this.subClassId; }
        }

        public int ProtocolId
        {
            get { return this.protocolId; }
        }

        /// <summary>
        /// The path a program opens the device by.
        /// </summary>
        public string DevicePath
        {
            get { return this.devicePath; }
        }

        public USBDeviceSpeed DeviceSpeed
        {
            get { return this.deviceSpeed; }
        }

        /// <summary>
        /// The node's state; (DeviceNodeStatus)(-1) when the node cannot be opened.
        /// </summary>
        public DeviceNodeStatus Status
        {
            get
            {
                DevNodeStatus status = DevNodeStatus.Invalid;
                try
                {
                    status = DeviceHelper.GetDeviceNodeStatus(this.id);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format("Read device node {0} status error: ", this.id), ex);
                }
                switch (status)
                {
                    case DevNodeStatus.SUCCESS:
                        return DeviceNodeStatus.Started;
                    case DevNodeStatus.DN_DRIVER_LOADED:
                        return DeviceNodeStatus.NotRunYet;
                    case DevNodeStatus.None:
                        return DeviceNodeStatus.NotInstalled;
                    default:
                        return (DeviceNodeStatus)(-1);
                }
            }
        }

        public DeviceCapabilities Capacility
        {
            get
            {
                try
                {
                    return (DeviceCapabilities)(int)DeviceHelper.GetDeviceNodeCapacility(this.id);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format("Read device node {0} capabilities error: ", this.id), ex);
                    return DeviceCapabilities.None;
                }
            }
        }

        public USBConnectionStatus ConnectionStatus
        {
            get
            {
                try
                {
                    return DeviceHelper.GetDeviceNodeConnectionStatus(this.id);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format("Read device node {0} connection error: ", this.id), ex);
                    return USBConnectionStatus.Null;
                }
            }
        }

        /// <summary>
        /// True while the node is present in the system.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                if (this.id.Length == 0)
                {
                    return false;
                }
                try
                {
                    return DeviceHelper.IsDeviceExists(this.id);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format("Read device node {0} presence error: ", this.id), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// The child nodes, enumerated on first use.
        /// </summary>
        public IDeviceNodeInfoList Children
        {
            get
            {
                DeviceNodeInfoList list = this.children;
                if (list == null)
                {
                    list = new DeviceNodeInfoList(this);
                    this.children = list;
                }
                return list;
            }
        }

        /// <summary>
        /// The node of the device's portable-device (MTP/PTP) interface, or null.
        /// </summary>
        public IDeviceNodeInfo WpdNode
        {
            get
            {
                if (this.classGuid == DeviceClassGuids.GUID_DEVINTERCLASS_WPD)
                {
                    return this;
                }
                return this.Children.Find(DeviceClassGuids.GUID_DEVINTERCLASS_WPD, true);
            }
        }

        /// <summary>
        /// The id of the portable-device interface; empty when there is none.
        /// </summary>
        public string WpdId
        {
            get
            {
                IDeviceNodeInfo node = this.WpdNode;
                return node != null ? node.Id : string.Empty;
            }
        }

        /// <summary>
        /// The name the portable-device interface gives the device; empty when there is none.
        /// </summary>
        public string WpdName
        {
            get
            {
                IDeviceNodeInfo node = this.WpdNode;
                return node != null ? node.FriendlyName : string.Empty;
            }
        }

        /// <summary>
        /// The file-system drives mounted from this device's storage (a device in disk mode):
        /// the mounted block devices whose USB id names this device's serial number.
        /// </summary>
        public DriveInfo[] MountDrives
        {
            get
            {
                List<DriveInfo> drives = new List<DriveInfo>();
                const string byIdFolder = "/dev/disk/by-id";
                if (this.serialNumber.Length == 0 || !Directory.Exists(byIdFolder) || !File.Exists("/proc/mounts"))
                {
                    return drives.ToArray();
                }
                try
                {
                    // Block devices of this device: /dev/disk/by-id/usb-<vendor>_<product>_<serial>-0:0[-partN].
                    HashSet<string> blockDevices = new HashSet<string>(StringComparer.Ordinal);
                    foreach (string link in Directory.GetFiles(byIdFolder, "usb-*"))
                    {
                        string name = Path.GetFileName(link);
                        if (name.IndexOf("_" + this.serialNumber + "-", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            continue;
                        }
                        string target = UnixLinkTarget(link);
                        if (!string.IsNullOrEmpty(target))
                        {
                            blockDevices.Add(Path.GetFullPath(Path.Combine(byIdFolder, target)));
                        }
                    }
                    foreach (string line in File.ReadAllLines("/proc/mounts"))
                    {
                        string[] fields = line.Split(' ');
                        if (fields.Length > 1 && blockDevices.Contains(fields[0]))
                        {
                            drives.Add(new DriveInfo(fields[1].Replace("\\040", " ")));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format("Read mounted drives of {0} error: ", this.id), ex);
                }
                return drives.ToArray();
            }
        }

        /// <summary>
        /// The target of a symbolic link, read through readlink(1) (the framework has no call for
        /// it).
        /// </summary>
        private static string UnixLinkTarget(string link)
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("readlink", "\"" + link + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
            {
                string target = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return target;
            }
        }
    }
}
