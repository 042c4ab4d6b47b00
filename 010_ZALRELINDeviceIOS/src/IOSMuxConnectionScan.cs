using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.IOS.Protocols;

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
        private const int PullTimeout = 10000;

        public static void Scan(IAsyncTaskExecution parentTask, IList<IWirelessConnectionInfo> list)
        {
            if (!DeviceListener.Start(null))
            {
                return;
            }
            // The listener learns of devices as the service announces them; the list is asked
            // for now so that a device already attached is seen by this scan.
            IAsyncTask pull = DeviceListener.PullDevices(null, null);
            bool pulled = parentTask != null ? parentTask.WaitTaskDone(pull, PullTimeout) : pull.WaitDone();
            if (!pulled)
            {
                Loger.WriteLine("usbmuxd: the device list could not be read", LogLevel.NetError);
            }
            AMDeviceId[] ids;
            lock (DeviceListener.Devices.SyncRoot)
            {
                ids = DeviceListener.Devices.ToArray();
            }
            foreach (AMDeviceId id in ids)
            {
                if (!string.IsNullOrEmpty(id.PSN))
                {
                    list.Add(new IOSMuxConnectionInfo(id.PSN));
                }
            }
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
            return new IOSUSBConnection(new IOSMuxDeviceBaseInfo(this.udid));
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
