/*
 * Finds and adds Android devices reachable through adb's TCP transport. Scan keeps adb device
 * entries that contain a colon and wraps each one in a WirelessADBCustomConnectionInfo.
 * AddConnection builds an adb connect task for an address and sets such an info as the task
 * result. The info matches existing connections by id, platform and WirelessADB mode. It also
 * creates a WirelessADBConnection whose address is the host part of the id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRELIN.Device.Connection;

namespace ZALRELIN.Device.Android
{
    internal static class WirelessADBConnectionScan
    {
        public static void Scan(IAsyncTaskExecution parentTask, IList<IWirelessConnectionInfo> list)
        {
            string[] devices = AdbHelper.GetDevices(parentTask);

            foreach (string item in devices)
            {
                if (item.IndexOf(':') >= 0)
                {
                    WirelessADBCustomConnectionInfo custom = new WirelessADBCustomConnectionInfo(item);
                    list.Add(custom);
                }
            }
        }

        public static IAsyncTaskControl AddConnection(MobilePlatformID osPlatform, string address, string argument2,
            SyncCompletedHandler completed, object userState)
        {
            if (!string.IsNullOrEmpty(address) && osPlatform == MobilePlatformID.Android)
            {
                if (!address.Contains(":"))
                {
                    address += ":5555"; // Add default port
                }

                WirelessADBCustomConnectionInfo info = new WirelessADBCustomConnectionInfo(address);
                
                AsyncTask task = AdbHelper.GetExecuteTask(string.Format("connect {0}", address), string.Empty, completed, userState);
                task.Result = info;

                return task;
            }

            // Null is returned for an empty address or a platform other than Android.
            return null;
        }
    }

    sealed class WirelessADBCustomConnectionInfo : IWirelessConnectionInfo
    {
        private string id;

        public WirelessADBCustomConnectionInfo(string id)
        {
            this.id = id;
        }

        public string Id
        {
            get { return id; }
        }

        public MobilePlatformID OSPlatform
        {
            get { return MobilePlatformID.Android; }
        }

        public bool IsEqual(IDeviceConnection connection)
        {
            Debug.Assert(connection != null);

            IDeviceBaseInfo info = connection.DeviceInfo;

            // The id comparison is ordinal and case-sensitive.
            return (string.Equals(id, info.Id) &&
                info.OSPlatform == OSPlatform &&
                connection.Mode == Mode);
        }

        public DeviceConnectionMode Mode
        {
            get { return DeviceConnectionMode.WirelessADB; }
        }

        public IDeviceConnection CreateConnection()
        {
            DeviceBaseInfo info = new DeviceBaseInfo(id, id, string.Empty, string.Empty,
                string.Empty, string.Format("Android Wireless({0})", id),
                OSPlatform, string.Empty, string.Empty, false);

            // Only the text before the first colon becomes Address; the id itself keeps the port.
            string[] adrs = id.Split(':');

            if (adrs.Length >= 2)
            {
                info.Address = adrs[0];
            }

            return new WirelessADBConnection(info);
        }
    }
}
