/*
 * Entry point for opening and closing MTP devices: CreateDevice asks PlatformAdapter for the
 * platform device and its identity strings and wraps them in an MtpDevice, and CloseMtpDevice
 * hands a device back to PlatformAdapter for release.
 */
using ZALRELIN.Device.MTP;
using System.ServiceProcess;
using ZALRELIN.Device.Info;
using ZALRELIN.Device.Platform;

namespace ZALRELIN.Device.MTP
{
    /// <summary> MTP设备操作帮助类。</summary>
    public static class MtpDeviceHelper
    {
        /// <summary> 根据物理移动存储，创建MTP设备对象。</summary>
        public static MtpDevice CreateDevice(string deviceId, string psn)
        {
            // Each string starts empty and is filled through the ref arguments; any that the
            // adapter leaves alone stay empty.
            string Manufacturer = string.Empty;
            string SerialNumber = string.Empty;
            string Model = string.Empty;
            string FriendlyName = string.Empty;
            string FirmwareVer = string.Empty;

            object device = PlatformAdapter.GetDevice(deviceId, psn,
            ref Manufacturer, ref SerialNumber, ref Model, ref FriendlyName, ref FirmwareVer);
            if (device != null)
            {
                return new MtpDevice(device, deviceId, Manufacturer, SerialNumber, Model, FriendlyName, FirmwareVer);
            }
            // With no platform device, no MtpDevice is built, so callers must check for null.
            return null;
        }

        /// <summary>  断开MTP设备连接，释放资源。</summary>
        public static void CloseMtpDevice(MtpDevice device)
        {
            PlatformAdapter.FreeMtpDevice(device);
        }
    }
}
