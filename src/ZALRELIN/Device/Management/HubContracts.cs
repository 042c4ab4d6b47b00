namespace ZALRELIN.Device.Management
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The connections the hub holds, as another process sees them through the hub service.
    /// </summary>
    public interface IDeviceConnectionCollect : IEnumerable<IDeviceConnection>
    {
        int Count { get; }
        IDeviceConnection this[int index] { get; }
        IDeviceConnection[] ToArray();
        IDeviceConnection Find(string deviceId, DeviceConnectionMode mode);
        bool Contains(string deviceId, DeviceConnectionMode mode);
    }

    /// <summary>
    /// The connection hub: its connections, the current one, scans and the system's device
    /// notifications.
    /// </summary>
    public interface IDeviceConnectionHub
    {
        IDeviceConnectionCollect Connections { get; }
        IDeviceConnection CurrentConnection { get; set; }
        bool Loaded { get; }
        IAsyncTask Scan(bool rescan, SyncCompletedHandler completed, object userState);
        IAsyncTask WirelessScan(SyncCompletedHandler completed, object userState);
        bool RegisterUSBDevicesNotify(HandleRef hRecipient);
        void WmDeviceChange(int Msg, IntPtr WParam, IntPtr LParam);
    }

    /// <summary>
    /// What the connection hub tells its listeners.
    /// </summary>
    public interface IDeviceConnectionHubEvents
    {
        event EventHandler CurrentConnectionChanged;
        event DeviceConnectionChangedEventHandler ConnectionInserted;
        event DeviceConnectionChangedEventHandler ConnectionRemoved;
        event DeviceConnectionChangedEventHandler ConnectionDisposed;
        event UnsupportDeviceEventHandler UnsupportDeviceInserted;
        event UnsupportDeviceEventHandler UnsupportDeviceRemoved;
    }
}
