namespace ZALRELIN.Device.Management
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using ZALRELIN.Common;

    public delegate void DeviceConnectionChangedEventHandler(IDeviceConnection connection);
    public delegate void UnsupportDeviceEventHandler(IUSBDeviceBaseInfo deviceInfo);
    public delegate void DeviceConnectionCreation(IUSBDeviceBaseInfo deviceInfo, ref IDeviceConnection connection);
    public delegate void DeviceListChangedEventHandler(IMobileDevice device);
    /// <summary>
    /// Lets a subscriber supply the device for a connection that no built-in platform handles.
    /// </summary>
    public delegate void DeviceCreationHandler(IDeviceConnection connection, ref IMobileDevice device);

    /// <summary>
    /// The devices of the program. It follows the connections of ConnectionHub: an inserted
    /// connection becomes a device, a removed connection takes its device out of the list, and a
    /// disposed connection disposes its device. A connection that comes back before it is disposed
    /// gets its old device back.
    /// </summary>
    public static class DeviceManager
    {
        private static readonly MobileDeviceList devices = new MobileDeviceList();
        /// <summary>
        /// Every device not yet disposed, listed or removed, keyed by its connection.
        /// </summary>
        private static readonly Dictionary<IDeviceConnection, IMobileDevice> deviceByConnection = new Dictionary<IDeviceConnection, IMobileDevice>();

        public static event DeviceListChangedEventHandler DeviceInserted;
        public static event DeviceListChangedEventHandler DeviceRemoved;
        public static event DeviceListChangedEventHandler DeviceDisposed;
        public static event DeviceCreationHandler DeviceCreation;

        static DeviceManager()
        {
            ConnectionHub.ConnectionInserted += OnConnectionInserted;
            ConnectionHub.ConnectionRemoved += OnConnectionRemoved;
            ConnectionHub.ConnectionDisposed += OnConnectionDisposed;
            // iOS devices are also found through the device multiplexer service, so a device
            // whose USB node is not enumerated on this host is listed too.
            ConnectionFilter.WirelessConnectionScan += IOS.IOSMuxConnectionScan.Scan;
            // Phones the multiplexer reports plugged in later are found by a wireless scan; the
            // connection of a phone it reports unplugged is lost.
            IOS.Protocols.DeviceListener.Attached += OnMuxDeviceAttached;
            IOS.Protocols.DeviceListener.Detached += OnMuxDeviceDetached;
            // Connections the hub already holds are taken over, so the order of first use does
            // not matter.
            foreach (IDeviceConnection connection in ConnectionHub.Devices.ToArray())
            {
                OnConnectionInserted(connection);
            }
        }

        private static void OnMuxDeviceAttached(IOS.Protocols.AMDeviceListChangeEventArgs e)
        {
            ConnectionHub.WirelessScan(null, null);
        }

        private static void OnMuxDeviceDetached(IOS.Protocols.AMDeviceListChangeEventArgs e)
        {
            foreach (IDeviceConnection connection in ConnectionHub.Devices.ToArray())
            {
                if (connection is IOS.IOSMuxConnection && string.Equals(connection.DeviceInfo.PSN, e.Id.PSN, StringComparison.OrdinalIgnoreCase))
                {
                    ((IConnectionPlugManager)connection).OnLosted();
                }
            }
        }

        public static event UnsupportDeviceEventHandler UnsupportDeviceInserted
        {
            add { ConnectionHub.UnsupportDeviceInserted += value; }
            remove { ConnectionHub.UnsupportDeviceInserted -= value; }
        }

        public static event UnsupportDeviceEventHandler UnsupportDeviceRemoved
        {
            add { ConnectionHub.UnsupportDeviceRemoved += value; }
            remove { ConnectionHub.UnsupportDeviceRemoved -= value; }
        }

        /// <summary>
        /// The devices whose connections are present.
        /// </summary>
        public static MobileDeviceList Devices
        {
            get { return devices; }
        }

        public static bool IsClosedAlldevice
        {
            get { return ConnectionHub.IsClosedAll; }
        }

        public static bool RegisterUSBDevicesNotify(HandleRef hRecipient)
        {
            return ConnectionHub.RegisterUSBDevicesNotify(hRecipient);
        }

        public static void WmDeviceChange(int Msg, IntPtr WParam, IntPtr LParam)
        {
            ConnectionHub.WmDeviceChange(Msg, WParam, LParam);
        }

        /// <summary>
        /// Scans USB and wireless connections; the devices follow through the hub's events.
        /// </summary>
        public static IAsyncTask ScanDevices(SyncCompletedHandler completed, object userState)
        {
            ConnectionHub.WirelessScan(null, null);
            return ConnectionHub.Scan(completed, userState);
        }

        /// <summary>
        /// Closes every connection; each device is disposed through ConnectionDisposed.
        /// </summary>
        public static void CloseAllDevice(bool raiseEvent)
        {
            ConnectionHub.CloseAllConnection(raiseEvent);
        }

        /// <summary>
        /// The device of a connection, listed or not, or null.
        /// </summary>
        public static IMobileDevice FindDevice(IDeviceConnection connection)
        {
            lock (devices.SyncRoot)
            {
                IMobileDevice device;
                if (connection != null && deviceByConnection.TryGetValue(connection, out device))
                    return device;
                return null;
            }
        }

        private static IMobileDevice CreateDevice(IDeviceConnection connection)
        {
            IMobileDevice device = null;
            Android.IAndroidDeviceConnection androidConnection = connection as Android.IAndroidDeviceConnection;
            if (androidConnection != null)
            {
                device = new Android.AndroidDevice(androidConnection);
            }
            else
            {
                Symbian.SymbianUSBConnection symbianConnection = connection as Symbian.SymbianUSBConnection;
                if (symbianConnection != null)
                    device = new Symbian.SymbianDevice(symbianConnection);
                else if (connection is WinPhone.WPConnection)
                    device = new WinPhone.WinPhoneBackupDevice((WinPhone.WPConnection)connection);
                else if (connection is IOS.IOSUSBConnection)
                    device = new IOS.IOSDevice((IOS.IOSUSBConnection)connection);
            }
            if (device == null)
            {
                DeviceCreationHandler creation = DeviceCreation;
                if (creation != null)
                    creation(connection, ref device);
            }
            return device;
        }

        private static void OnConnectionInserted(IDeviceConnection connection)
        {
            IMobileDevice device;
            lock (devices.SyncRoot)
            {
                if (!deviceByConnection.TryGetValue(connection, out device))
                {
                    device = CreateDevice(connection);
                    if (device == null)
                    {
                        Loger.Trace(string.Format("DeviceManager: no device for connection {0}", connection.DeviceInfo.Id));
                        return;
                    }
                    deviceByConnection.Add(connection, device);
                }
                // A connection inserted twice is listed once.
                if (devices.Contains(device))
                    return;
                devices.Add(device);
            }
            DeviceListChangedEventHandler handler = DeviceInserted;
            if (handler != null)
                handler(device);
        }

        private static void OnConnectionRemoved(IDeviceConnection connection)
        {
            IMobileDevice device;
            lock (devices.SyncRoot)
            {
                // The device stays known until its connection is disposed, so a quick replug gets
                // the same device back.
                if (!deviceByConnection.TryGetValue(connection, out device) || !devices.Remove(device))
                    return;
            }
            DeviceListChangedEventHandler handler = DeviceRemoved;
            if (handler != null)
                handler(device);
        }

        private static void OnConnectionDisposed(IDeviceConnection connection)
        {
            IMobileDevice device;
            lock (devices.SyncRoot)
            {
                if (!deviceByConnection.TryGetValue(connection, out device))
                    return;
                deviceByConnection.Remove(connection);
                devices.Remove(device);
            }
            // A device still listed here was closed without a removal notice (CloseAllDevice
            // with raiseEvent false), so it leaves the list silently.
            // Handlers see the device before it is disposed.
            DeviceListChangedEventHandler handler = DeviceDisposed;
            if (handler != null)
                handler(device);
            try
            {
                device.Dispose();
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Device {0} dispose error: ", connection.DeviceInfo.Id), ex);
            }
        }
    }

    /// <summary>
    /// The list of devices. Changes and ToArray lock SyncRoot; enumerating callers lock it
    /// themselves.
    /// </summary>
    public sealed class MobileDeviceList : IEnumerable<IMobileDevice>, System.Collections.ICollection
    {
        private readonly List<IMobileDevice> list = new List<IMobileDevice>();

        internal MobileDeviceList()
        {
        }

        internal void Add(IMobileDevice device)
        {
            lock (this.SyncRoot)
            {
                this.list.Add(device);
            }
        }

        internal bool Remove(IMobileDevice device)
        {
            lock (this.SyncRoot)
            {
                return this.list.Remove(device);
            }
        }

        public bool Contains(IMobileDevice device)
        {
            lock (this.SyncRoot)
            {
                return this.list.Contains(device);
            }
        }

        public IMobileDevice[] ToArray()
        {
            lock (this.SyncRoot)
            {
                return this.list.ToArray();
            }
        }

        public IMobileDevice this[int index]
        {
            get { return this.list[index]; }
        }

        public int Count
        {
            get { return this.list.Count; }
        }

        public object SyncRoot
        {
            get { return ((System.Collections.ICollection)this.list).SyncRoot; }
        }

        public bool IsSynchronized
        {
            get { return true; }
        }

        public void CopyTo(Array array, int index)
        {
            lock (this.SyncRoot)
            {
                ((System.Collections.ICollection)this.list).CopyTo(array, index);
            }
        }

        public IEnumerator<IMobileDevice> GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.list.GetEnumerator();
        }
    }
}
