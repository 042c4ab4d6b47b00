/*
 * Internal interface that exposes a connection status callers can both read and assign.
 */
using VFS;
using ZALRELIN.Common.VFS;

namespace ZALRELIN.Device.Connection
{
    internal interface IDeviceConnectionInner
    {
        DeviceConnectionStatus Status { get; set; }
    }
}
