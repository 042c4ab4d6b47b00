using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Finds iOS devices through the device multiplexer service (usbmuxd): every device it lists
    /// is offered to the connection hub's scan as a USB connection. Where the USB bus itself is
    /// not enumerated (no node for the device), this is how a connected iPhone or iPad is found;
    /// where it is, the device's USB connection is recognised by its serial number and no second
    /// connection is made.
    /// </summary>
    internal static class IOSMuxConnectionScan
    {
        private const int ListTimeout = 10000;
        private const int ListenRetry = 2000;
        private static System.Threading.Timer listenTimer;

        public static void Scan(IAsyncTaskExecution parentTask, IList<IWirelessConnectionInfo> list)
        {
            // The listener follows the devices' arrivals and departures for their connections. The
            // multiplexer may come up only when a phone is plugged in (or go away), so from the
            // first scan on the listener is started again whenever it is not running.
            lock (typeof(IOSMuxConnectionScan))
            {
                if (listenTimer == null)
                {
                    listenTimer = new System.Threading.Timer(delegate { DeviceListener.Start(null); }, null, ListenRetry, ListenRetry);
                }
            }
            if (!DeviceListener.Start(null))
            {
                return;
            }
            foreach (string udid in ListDevices())
            {
                list.Add(new IOSMuxConnectionInfo(udid));
            }
        }

        /// <summary>
        /// The serial numbers (UDIDs) of the devices the multiplexer lists now. The list is asked
        /// for on a connection of its own, so the listener's devices are not announced again.
        /// When the service gives no list, the devices the listener knows are taken.
        /// </summary>
        private static List<string> ListDevices()
        {
            List<string> udids = new List<string>();
            using (USBMuxdClient client = new USBMuxdClient(ListTimeout))
            {
                usbmuxd_result result;
                NSPropertyList reply;
                if (client.Connect() && client.send_list_devices_packet()
                    && client.usbmuxd_get_result(out result, out reply) && result == usbmuxd_result.OK
                    && reply != null && reply.ContentDict != null)
                {
                    NSArray devices = reply.ContentDict.TryGetValue("DeviceList", (NSArray)null);
                    if (devices != null)
                    {
                        foreach (object item in devices)
                        {
                            NSDictionary device = item as NSDictionary;
                            NSDictionary properties = device != null ? device.TryGetDict("Properties", null) : null;
                            string udid = properties != null ? properties.TryGetString("SerialNumber", null) : null;
                            if (!string.IsNullOrEmpty(udid))
                            {
                                udids.Add(udid);
                            }
                        }
                        return udids;
                    }
                }
            }
            Loger.WriteLine("usbmuxd: no device list, the listener's devices are taken", LogLevel.NetInfo);
            lock (DeviceListener.Devices.SyncRoot)
            {
                foreach (AMDeviceId id in DeviceListener.Devices)
                {
                    if (!string.IsNullOrEmpty(id.PSN))
                    {
                        udids.Add(id.PSN);
                    }
                }
            }
            return udids;
        }
    }

    /// <summary>
    /// A device the multiplexer lists; its connection is an IOSUSBConnection for the device's
    /// serial number (its UDID), which the multiplexer connects to.
    /// </summary>
    internal sealed class IOSMuxConnectionInfo : IWirelessConnectionInfo
    {
        private readonly string udid;

        public IOSMuxConnectionInfo(string udid)
        {
            this.udid = udid;
        }

        public string UDID
        {
            get { return this.udid; }
        }

        public MobilePlatformID OSPlatform
        {
            get { return MobilePlatformID.iOS; }
        }

        public DeviceConnectionMode Mode
        {
            get { return DeviceConnectionMode.USB; }
        }

        public bool IsEqual(IDeviceConnection connection)
        {
            return connection != null && connection.DeviceInfo != null
                && connection.DeviceInfo.OSPlatform == MobilePlatformID.iOS
                && string.Equals(connection.DeviceInfo.PSN, this.udid, StringComparison.OrdinalIgnoreCase);
        }

        public IDeviceConnection CreateConnection()
        {
            return new IOSMuxConnection(new IOSMuxDeviceBaseInfo(this.udid));
        }
    }

    /// <summary>
    /// The connection of a device the multiplexer lists. It has no USB node on this host, so
    /// there is no driver to install and no node to wait for: connecting waits for the device to
    /// be ready through the multiplexer and lockdown. An iOS device is connected once it is
    /// paired and unlocked (Escorted), ready when it can be paired, authorized once paired.
    /// </summary>
    internal sealed class IOSMuxConnection : IOSUSBConnection
    {
        public IOSMuxConnection(IOSMuxDeviceBaseInfo baseInfo)
            : base(baseInfo)
        {
        }

        /// <summary>
        /// Connects as USBConnectTask does, without its driver steps: BeginConnected first,
        /// Connected once online, EndConnected always.
        /// </summary>
        public override AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state)
            {
                this.OnBeginConnected(task);
                try
                {
                    return task.ExecuteTask(this.GetConnectTask(toStatus, wndOwner, options, null, null), string.Empty, null, 1D);
                }
                finally
                {
                    DeviceConnectingEventArgs e = new DeviceConnectingEventArgs(task, this.Status, task.IsCancelled);
                    if (this.IsOnline)
                    {
                        this.OnConnected(e);
                    }
                    this.OnEndConnected(e);
                }
            }, null, completed, userState);
        }

        public override AsyncTask GetWaitReadyTask(WaitReadyState expectState, nint wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            if (expectState == WaitReadyState.Connected || expectState == WaitReadyState.PassLock)
            {
                expectState = WaitReadyState.Escorted;
            }
            else if (expectState == WaitReadyState.Authorized)
            {
                expectState = WaitReadyState.Paired;
            }
            else if (expectState == WaitReadyState.Ready)
            {
                expectState = WaitReadyState.Pairable;
            }
            return base.GetWaitReadyTask(expectState, wndOwner, options, completed, userState);
        }
    }

    /// <summary>
    /// The base information of a device the multiplexer lists: it has no USB node on this host,
    /// so there are no descriptors to read; the serial number is the UDID the multiplexer gives,
    /// and the names and model come from lockdown once the device is connected.
    /// </summary>
    internal sealed class IOSMuxDeviceBaseInfo : USBDeviceBaseInfo
    {
        public IOSMuxDeviceBaseInfo(string udid)
            : base("usbmuxd\\" + udid, string.Empty, "Apple", "Apple", string.Empty, MobilePlatformID.iOS, string.Empty, string.Empty, false)
        {
            this.PSN = udid;
        }

        /// <summary>
        /// There are no USB interfaces of the device on this host to look for.
        /// </summary>
        public override bool GetExpectInterfaceCompat(out Guid classGuid, out int classId, out int subClassId, out int protId)
        {
            classGuid = Guid.Empty;
            classId = -1;
            subClassId = -1;
            protId = -1;
            return false;
        }

        public override void Refresh()
        {
            this.BeginUpdate();
            try
            {
                this.InitNames();
            }
            finally
            {
                this.EndUpdate();
            }
        }
    }
}
