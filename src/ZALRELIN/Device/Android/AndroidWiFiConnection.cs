/*
 * Wraps a WiFi device whose base info is built from an address, manufacturer, model and IMEI,
 * enriched from a known-model lookup when one matches. Port forwarding is not supported, so
 * Forward and UnForward report success without doing anything. When the app runs on Android
 * against the loopback address, the connection counts as local and reports fixed transfer rates.
 */
using System.Net.Sockets;
using System.ComponentModel.Design;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Android WiFi 连接
    /// </summary>
    class AndroidWiFiConnection : WirelessConnection, IAndroidDeviceConnection
    {
        public AndroidWiFiConnection(string ipAddress, string manufacturer, string model, string IMEI)
            : base(GetBaseInfo(ipAddress, manufacturer, model, IMEI), DeviceConnectionMode.WiFi)
        {
        }

        /// <summary>
        /// Uses the looked-up entry only for alias, manufacturer, brand, model, icons and unknown
        /// flag; IMEI and ipAddress always come from the arguments. With no match, the given
        /// manufacturer and model are used with empty alias, brand and icons, and the unknown flag
        /// set to false.
        /// </summary>
        static DeviceBaseInfo GetBaseInfo(string ipAddress, string manufacturer, string model, string IMEI)
        {
            DeviceBaseInfo info = ZALRELIN.Device.Connection.USBDriverManager.FindDeviceInfoByModel(manufacturer, model);

            if (info == null)
            {
                info = new DeviceBaseInfo(
                    IMEI,
                    ipAddress,
                    string.Empty,
                    manufacturer,
                    string.Empty,
                    model,
                    MobilePlatformID.Android,
                    string.Empty,
                    string.Empty,
                    false);
            }
            else
            {
                info = new DeviceBaseInfo(
                    IMEI,
                    ipAddress,
                    info.Alias,
                    info.Manufacturer,
                    info.Brand,
                    info.Model,
                    MobilePlatformID.Android,
                    info.SmallIcon,
                    info.LargeIcon,
                    info.IsUnknown);
            }
            // Address is set again after construction, so both branches end with the given IP as
            // the address.
            info.Address = ipAddress;
            return info;
        }

        public bool Forward(IAsyncTaskExecution task, ref int localPort, int remotePort)
        {
            // No forwarding happens; true lets callers proceed.
            return true;
        }

        public bool UnForward(IAsyncTaskExecution task, int localPort)
        {
            return true;
        }

        public bool IsSupportADB
        {
            get { return false; }
        }

        /// <summary>
        /// For a local connection this returns 200 × 1024 × 1024 = 209,715,200; otherwise the base
        /// rate.
        /// </summary>
        public override double ReadTransferRate
        {
            get
            {
                if (this.IsLocalConnection)
                    return 200 * 1024 * 1024;
                return base.ReadTransferRate;
            }
        }

        public override double WriteTransferRate
        {
            get
            {
                if (this.IsLocalConnection)
                    return 200 * 1024 * 1024;
                return base.WriteTransferRate;
            }
        }

        public bool IsLocalConnection
        {
            get
            {
                return OSUtils.IsAndroid && base.DeviceInfo.Address == "127.0.0.1";
            }
        }
    }
}
