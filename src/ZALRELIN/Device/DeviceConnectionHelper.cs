using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备连接相关的扩展功能。
    /// </summary>
    public static class DeviceConnectionHelper
    {
        /// <summary>
        /// 同步连接设备。(已过时，请改用BeginConnect方法)
        /// </summary>
        [Obsolete]
        public static bool Connect(this IDeviceConnection This)
        {
            // Blocks until the task finishes; a null task counts as failure.
            var task = This.BeginConnect(DeviceConnectionToStatus.Ready, IntPtr.Zero, ConnectionOptions.None, null, null);
            return (task != null && task.WaitDone());
        }

        /// <summary>
        /// 异步连接设备。
        /// </summary>
        public static IAsyncTask BeginConnect(this IDeviceConnection This, SyncCompletedHandler completed, object userState)
        {
            // Connects to the Ready status with no owner window and default options.
            return This.BeginConnect(DeviceConnectionToStatus.Ready, IntPtr.Zero, ConnectionOptions.None, completed, userState);
        }
        /// <summary>
        /// 异步连接设备，不等待结果。
        /// </summary>
        public static IAsyncTask BeginConnect(this IDeviceConnection This)
        {
            return This.BeginConnect(null, null);
        }
        /// <summary>
        /// 同步断开设备。(已过时，请改用DisConnect方法)
        /// </summary>
        [Obsolete]
        public static bool DisConnect(this IDeviceConnection This)
        {
            // Returns false when no task is returned or the task does not finish successfully.
            var task = This.DisConnect(null, null);
            return (task != null && task.WaitDone());
        }

        /// <summary>
        /// 同步重启设备。(已过时，请改用Shutdown(DeviceShutdownKind.Reboot)方法)
        /// </summary>
        [Obsolete]
        public static bool Reboot(this IDeviceConnection This)
        {
            // A reboot is requested as a Shutdown of kind Reboot and waited on synchronously.
            var task = This.Shutdown(DeviceShutdownKind.Reboot, null, null);
            return (task != null && task.WaitDone());
        }

        /// <summary>
        /// Whether the device has every one of the capabilities (none asked: true).
        /// </summary>
        public static bool IsCompatible(IMobileDevice device, DeviceCapacitabilities capacitabilities)
        {
            return device != null && (device.Capacitabilities & capacitabilities) == capacitabilities;
        }

        private const MobilePlatformID PhoneSystems = MobilePlatformID.Android | MobilePlatformID.iOS
            | MobilePlatformID.WindowsPhone | MobilePlatformID.Symbian | MobilePlatformID.BlackBerry;

        /// <summary>
        /// Whether apps of the source run on the destination: both run the same phone system.
        /// </summary>
        public static bool IsAppCompatible(IMobileDevice sourceDevice, IMobileDevice destDevice)
        {
            if (sourceDevice == null || destDevice == null || sourceDevice.DeviceInfo == null || destDevice.DeviceInfo == null)
            {
                return false;
            }
            return (sourceDevice.DeviceInfo.OSPlatform & destDevice.DeviceInfo.OSPlatform & PhoneSystems) != MobilePlatformID.None;
        }

        /// <summary>
        /// Keeps the device's connection from idling out until the returned object is disposed;
        /// null for a device that needs no keep-alive.
        /// </summary>
        public static IMobileKeepAlive BeginKeepAlive(IMobileDevice device)
        {
            IMobileKeepAliveMode mode = device as IMobileKeepAliveMode;
            if (mode == null || mode.KeepAliveManager == null)
            {
                return null;
            }
            return mode.KeepAliveManager.Begin();
        }
    }
}
