/*
 * Decides which USB device nodes count as supported phones and which platform each one runs. It
 * also routes wireless scans and add-connection requests to per-platform handlers. Node checks
 * combine USB class codes, vendor and product IDs, removability, speed, eject state and child
 * nodes, and FixOSPlatformID then rewrites a detected OSPlatform from ID ranges. The static
 * platformFilter mask gates IsSupportPlatform and decides which wireless handlers
 * RegisterCustomScan installs. Blacklist lookups read DCList.ini files whose config objects are
 * created lazily under a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Interop;
using ZALRELIN.Configuration;
using DORLAVIO.Configuration;

namespace ZALRELIN.Device.Management
{
    public static class ConnectionFilter
    {
        #region static members
        /// <summary>
        /// Subscribers append what they find to the list passed in, and DoWirelessScan raises this
        /// event and returns that list. RegisterCustomScan adds and removes the Android subscriber.
        /// </summary>
        public static event ZALRELIN.Device.Connection.WirelessConnectionScanHandler WirelessConnectionScan;
        /// <summary>
        /// A platform passes IsSupportPlatform only if all its bits lie inside this mask.
        /// BlackBerry is not in the default mask, so a device set to BlackBerry fails
        /// IsSupportPlatform unless the mask is widened.
        /// </summary>
        private static MobilePlatformID platformFilter =
            MobilePlatformID.Android |
            MobilePlatformID.iOS |
            MobilePlatformID.Symbian |
            MobilePlatformID.WindowsPhone |
            MobilePlatformID.Udisk;//所有安装平台连接支持
        /// <summary>
        /// DoAddConnection looks up its handler here. Only the Android entry is ever written, by
        /// RegisterCustomScan, and a missing key makes DoAddConnection return null.
        /// </summary>
        private static Dictionary<MobilePlatformID, AddWirelessConnectionHandler> addConnectionHanders =
            new Dictionary<MobilePlatformID, AddWirelessConnectionHandler>();
        #endregion

        #region private members
        /// <summary>
        /// 通过USB结点信息判断是否为手机设备
        /// </summary>
        /// <param name="usbInfo"></param>
        /// <returns></returns>
        internal static bool CheckIsMobileDevice(IDeviceNodeInfo usbInfo)
        {
            // A zero PID or VID fails at once, so nodes without IDs never reach the class check.
            if (usbInfo.PID != 0 && usbInfo.VID != 0)
            {
                if (IsIncludeUSBNode(usbInfo))
                {
                    // Both the removable flag and a speed other than Low are required. For
                    // example, a removable low-speed node with class 0xff still returns false.
                    if ((usbInfo.Capacility & DeviceCapabilities.Removable) == DeviceCapabilities.Removable
                         && usbInfo.DeviceSpeed != USBDeviceSpeed.Low)
                    {   //符合Link协议的设备，一定是高速设备
                        //USBHub 通过判断信息注册的时候需要判断一下是否为高速设备。目前说不定有些其他的USB设备也会符合，这里没有建立准确的判断。
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 判断是否为手机设备结点信息
        /// </summary>
        /// <param name="usbNode"></param>
        /// <returns></returns>
        private static bool IsIncludeUSBNode(IDeviceNodeInfo usbNode)
        {
            bool ret = false;
            // Only the listed class codes count. Any other code, such as 0x03, falls through and
            // returns false.
            switch (usbNode.ClassId)
            {
                case 0:     //Interface-defined
                case 2:     //Communications
                case 0x06:  //Still Image
                case 0x08:  //Mass Storage Device
                case 0x0a:  //CDC Data
                case 0xfe:  //Application Specific
                case 0xff:  //vendor specific
                    {
                        return true;
                    }
            }
            return ret;
        }

        /// <summary>
        /// 判断是否为过滤掉的非手机设备结点
        /// </summary>
        /// <param name="usbNode"></param>
        /// <returns></returns>
        private static bool IsExcludeUSBNode(IDeviceNodeInfo usbNode)
        {
            int id = usbNode.ClassId;
            // Class codes are tried first. For any other code the node's Class string decides, and
            // only exact, case-sensitive matches exclude it.
            switch (id)
            {
                case 0x01: //Audio Device
                case 0x03: //HID
                case 0x07: //Printer
                case 0x09: //Hub
                case 0x0e: //Multimedia Device
                    return true;
                default:
                    {
                        string cl = usbNode.Class;
                        if (cl == "HIDClass" || cl == "Net")
                        {
                            return true;
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// 结点的子结点是否有过滤掉的非手机设备
        /// </summary>
        /// <param name="nodeInfo"></param>
        /// <returns></returns>
        private static bool CheckChildrenIsExclude(IDeviceNodeInfo nodeInfo)
        {
            // An excluded child condemns the node only when no child has an includable class. For
            // example, children with classes 0x03 and 0xff give false, while 0x03 and 0x01 give
            // true, and a node with no children gives false.
            bool include = false;
            bool exlude = false;
            foreach (IDeviceNodeInfo child in nodeInfo.Children)
            {
                if (IsExcludeUSBNode(child))
                {
                    exlude = true;
                }
                else if (IsIncludeUSBNode(child))
                {
                    include = true; //Include优先
                }
            }
            return exlude && !include;
        }

        /// <summary>
        /// 判断USB设备是否为非手机设备
        /// </summary>
        /// <param name="usbInfo"></param>
        /// <returns></returns>
        internal static bool IsExcludeUSBDevice(IDeviceNodeInfo usbInfo)
        {
            // The checks run in order and the first match wins. The later branches cover a
            // vendor-ID match on the node or its Id string, class and child exclusion, VID 0x05AC
            // with a serial shorter than 40 characters on an ejected node, and one specific VID,
            // class and PID triple.
            if (usbInfo.PID == 0 && usbInfo.VID == 0)
            {
                return true;
            }
            else if (usbInfo.VID == 0xe0f || string.Equals(ZALRELIN.Device.Interop.DeviceHelper.GetVid(usbInfo.Id), "0e0f", StringComparison.OrdinalIgnoreCase))
            {   //VMware Virtual USB Hub
                return true;
            }
            else if (IsExcludeUSBNode(usbInfo))
            {
                return true;
            }
            else if (CheckChildrenIsExclude(usbInfo))
            {
                return true;
            }
            else if (usbInfo.VID == 0x05AC && !string.IsNullOrEmpty(usbInfo.SerialNumber) && usbInfo.SerialNumber.Length < 40 && IsDeviceEjected(usbInfo))
            {
                //Apple iPhone device with no icc card.
                return true;
            }
            else if (usbInfo.VID == 0x12d1 && usbInfo.ClassId == 0x08 && usbInfo.PID == 0x1446)
            {   //Huawei 3G UDisk
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断设备是否已被Windows弹出
        /// </summary>
        /// <param name="nodeInfo"></param>
        /// <returns></returns>
        internal static bool IsDeviceEjected(IDeviceNodeInfo nodeInfo)
        {
            // A null node counts as ejected, so callers treat a missing node like a removed one.
            // Only the node and its direct children are checked, not deeper descendants.
            if (nodeInfo == null)
            {
                return true;
            }
            else if (nodeInfo.Status == DeviceNodeStatus.HeldForEject)
            {
                return true;//已弹出
            }
            // The loop variable is typed DeviceNodeInfo, so each child is cast to that concrete
            // type as it is read.
            foreach (DeviceNodeInfo sub in nodeInfo.Children)
            {
                if (sub.Status == DeviceNodeStatus.HeldForEject)
                {
                    return true;//已弹出
                }
            }
            return false;
        }

        //不支持的WP机型(U8220(0x1564ff4),U8130(0x553c3606))
        public static bool IsSupportPlatform(USBDeviceBaseInfo info)
        {
            // The checks short-circuit left to right: first a platform inside the filter, then a
            // node not excluded by IsExcludeUSBDevice, then a non-empty serial number.
            // info.DeviceNode is therefore read only after the platform passes.
            return IsSupportPlatform(info.OSPlatform) && !IsExcludeUSBDevice(info.DeviceNode) && !string.IsNullOrEmpty(info.DeviceNode.SerialNumber);
        }

        public static bool IsSupportPlatform(MobilePlatformID platform)
        {
            // Combined flags are allowed; for example, Android|iOS passes when both bits are in
            // the mask. None is rejected explicitly because a zero value is always a subset of the
            // mask.
            return platform != MobilePlatformID.None && (platform & platformFilter) == platform;
        }

        internal static bool CheckIsAndroidPlatform(USBDeviceBaseInfo info)
        {
            //通过接口类型识别Android
            if (info.DeviceNode != null && info.ContainsExpertInterface(MobilePlatformID.Android))
            {
                // OSPlatform is set only on success and left untouched otherwise.
                info.OSPlatform = MobilePlatformID.Android;
                return true;
            }
            return false;
        }

        internal static bool CheckIsWindowsPhonePlatform(USBDeviceBaseInfo info)
        {
            if (info.DeviceNode != null)
            {
                // All three flags must hold for a true result. OSPlatform can still be set to
                // WindowsPhone when only one of them holds.
                bool vid = false, wp = false, expert = false;
                //客户说它机器不是微软的lumia，也不是诺基亚的Lumia，微软收购后原机器还没适配好
                //导致在设备管理器中显示的是诺基亚(VID = 0x421),但是在WDK中把adb认到mtp的device id中添加了VID_0421，导致连接失败
                //加上下面的判断是根据客户提供的log来验证的。log中没有“microsoft”字段，只有“lumia”字段
                vid = Enum.IsDefined(typeof(WindowsPhoneVenderIds), info.DeviceNode.VID);
                // expert can only become true when the vendor check has already passed.
                if (vid && info.ContainsExpertInterface(MobilePlatformID.WindowsPhone))
                {
                    expert = true;
                    info.OSPlatform = MobilePlatformID.WindowsPhone;
                }
                if (info.DisplayName != null)
                {
                    // The name, model, brand and manufacturer are joined, lowercased and stripped
                    // of spaces, so "Windows Phone" or "LUMIA 950" still match. Null parts format
                    // as empty text.
                    string sl = string.Format("{0}{1}{2}{3}", info.DisplayName, info.Model, info.Brand, info.Manufacturer);
                    sl = sl.ToLower().Replace(" ", string.Empty);
                    if (sl.Contains("windowsphone") || sl.Contains("lumia") || sl.Contains("microsoft"))
                    {
                        info.OSPlatform = MobilePlatformID.WindowsPhone;
                        wp = true;
                    }
                }
                // OSPlatform may already be WindowsPhone here even when the result is false, for
                // example for a name containing "lumia" with a vendor ID outside
                // WindowsPhoneVenderIds.
                return vid && expert && wp;
            }
            return false;
        }

        internal static bool CheckIsBlackBerryPlatform(USBDeviceBaseInfo info)
        {
            // The vendor ID alone decides BlackBerry.
            if (info.DeviceNode != null && Enum.IsDefined(typeof(BlackBerryVenderIds), info.DeviceNode.VID))
            {
                info.OSPlatform = MobilePlatformID.BlackBerry;
                return true;
            }
            return false;
        }
        #endregion

        #region public members
        public static MobilePlatformID PlatformFilter
        {
            get { return platformFilter; }
            set
            {
                // Assigning the same mask does nothing. A new mask re-registers the Android
                // wireless handlers and, if ConnectionHub is loaded, starts a full rescan.
                if (value != platformFilter)
                {
                    platformFilter = value;
                    RegisterCustomScan();
                    if (ConnectionHub.Loaded)
                    {
                        ConnectionHub.Scan(null, null);
                    }
                }
            }
        }

        //指定连接设备的扫描方式
        internal static void RegisterCustomScan()
        {
            // Removing first keeps repeated calls from stacking duplicate subscriptions. It also
            // stops Dictionary.Add from throwing on an existing Android key.
            WirelessConnectionScan -= WirelessADBConnectionScan.Scan;
            addConnectionHanders.Remove(MobilePlatformID.Android);
            if (IsSupportPlatform(MobilePlatformID.Android))
            {
                WirelessConnectionScan += WirelessADBConnectionScan.Scan;
                addConnectionHanders.Add(MobilePlatformID.Android, WirelessADBConnectionScan.AddConnection);
            }
        }

        internal static IAsyncTaskControl DoAddConnection(MobilePlatformID osplatform, string address, string argument2, SyncCompletedHandler completed, object userState)
        {
            AddWirelessConnectionHandler addhanlder = null;
            // Whatever the handler returns is passed straight back, and an unregistered platform
            // yields null.
            if (addConnectionHanders.TryGetValue(osplatform, out addhanlder))
            {
                return addhanlder(osplatform, address, argument2, completed, userState);
            }
            return null;
        }

        private static void OnWirelessConnectionScan(IAsyncTaskExecution task, List<IWirelessConnectionInfo> list)
        {
            // Copying the delegate to a local keeps an unsubscribe on another thread from nulling
            // it between the check and the call.
            var evt = WirelessConnectionScan;
            if (evt != null)
            {
                evt(task, list);
            }
        }

        internal static IList<IWirelessConnectionInfo> DoWirelessScan(IAsyncTaskExecution task)
        {
            // Every call gets a fresh list, which subscribers fill in place in subscription order.
            // With no subscribers the empty list is returned.
            List<IWirelessConnectionInfo> list = new List<IWirelessConnectionInfo>();
            OnWirelessConnectionScan(task, list);
            return list;
        }
        #endregion

        #region DeviceFix
        /// <summary>
        /// The PID ranges are inclusive and tested in order, and the first hit decides. For
        /// example, 0x1290 gives iOS, 0x1210 gives Udisk, and 0x1251 matches nothing and gives
        /// None.
        /// </summary>
        private static MobilePlatformID FixAppleDevicePlatFormID(int pid, MobilePlatformID osPlatform)
        {
            if (pid >= 0x1200 && pid <= 0x121f) return MobilePlatformID.Udisk;
            if (pid >= 0x1260 && pid <= 0x1267) return MobilePlatformID.Udisk;
            if (pid >= 0x1300 && pid <= 0x1303) return MobilePlatformID.Udisk;
            if (pid >= 0x1290 && pid <= 0x12af) return MobilePlatformID.iOS;
            if (pid >= 0x1280 && pid <= 0x1283) return MobilePlatformID.iOS;
            if (pid >= 0x1220 && pid <= 0x1234) return MobilePlatformID.iOS;
            if (pid >= 0x1240 && pid <= 0x1250) return MobilePlatformID.iOS;
            if (pid >= 0x1700 && pid <= 0x1701) return MobilePlatformID.iOS;
            return MobilePlatformID.None;
        }

        //修正ios，wp，android
        internal static bool FixOSPlatformID(USBDeviceBaseInfo info, DeviceNodeInfo usbInfo)
        {
            // An iOS or Udisk result is kept under the PID lookup only for VID 0x5ac. Any other
            // vendor is moved to Android and the method returns at once.
            if (info.OSPlatform == MobilePlatformID.iOS || info.OSPlatform == MobilePlatformID.Udisk)
            {
                if (usbInfo.VID == 0x5ac)
                {
                    // This branch does not return. The rewritten value falls through to the later
                    // checks, and the method returns false unless a later step fires.
                    info.OSPlatform = FixAppleDevicePlatFormID(usbInfo.PID, info.OSPlatform);
                }
                else
                {
                    info.OSPlatform = MobilePlatformID.Android;
                    return true;
                }
            }
            if (info.OSPlatform == MobilePlatformID.Android)
            {
                // Only vendor IDs 0x45e and 0x421 are rechecked. CheckIsWindowsPhonePlatform can
                // set WindowsPhone yet return false; the last step below then runs it again and
                // resets OSPlatform to None.
                if (usbInfo.VID == 0x45e || usbInfo.VID == 0x421) //Microsoft,Nokia
                {
                    if (CheckIsWindowsPhonePlatform(info))
                    {
                        info.OSPlatform = MobilePlatformID.WindowsPhone;
                        return true;
                    }
                }
            }
            if (info.OSPlatform == MobilePlatformID.None)
            {   //空平台修正
                // Both ranges are inclusive. For example, VID 0x04dd with PID 0x9abc, or VID
                // 0x0482 with PID 0x0600, becomes Android.
                if ((usbInfo.VID == 0x04dd && usbInfo.PID >= 0x9000 && usbInfo.PID <= 0x9fff) ||
                    (usbInfo.VID == 0x0482 && usbInfo.PID >= 0x500 && usbInfo.PID <= 0xfff))
                {   //Sharp 9000-9fff or Kyocera 0500-0fff->android
                    info.OSPlatform = MobilePlatformID.Android;
                    return true;
                }
            }
            // A WindowsPhone result must again pass all three checks in
            // CheckIsWindowsPhonePlatform, or the platform is cleared to None.
            if (info.OSPlatform == MobilePlatformID.WindowsPhone && !CheckIsWindowsPhonePlatform(info))
            {
                info.OSPlatform = MobilePlatformID.None;
                return true;
            }
            // A false result means no step reported a change, though the PID lookup above may
            // still have rewritten OSPlatform.
            return false;
        }
        #endregion DeviceFix

        #region DCListConfig
        /// <summary>
        /// This object guards the lazy creation of both IniConfig objects.
        /// </summary>
        private static readonly object syncRoot = new object();
        private static IniConfig dclistConfig;      //DClist.ini
        private static IniConfig dclistConfigApp;   //MyApp/DClist.ini

        private static void InitDCListConfig()
        {
            // Testing for null inside the lock means concurrent callers create the data-path
            // config only once.
            lock (syncRoot)
            {
                if (dclistConfig == null)
                    dclistConfig = new IniConfig(System.IO.Path.Combine(BaseConfig.MyAppDataPath, "DCList.ini"));
            }
        }

        public static bool CheckAndroidBlackList(int vid, int pid)
        {
            // Keys use lowercase hex zero-padded to four digits. For example, vid 0x1234 with pid
            // 0xab gives vid_1234 and vid_1234_pid_00ab.
            string vid_all = string.Format("vid_{0:x4}", vid);
            string vid_pid_all = string.Format("vid_{0:x4}_pid_{1:x4}", vid, pid);

            // The data-path file's android section is read first, and either key being true blocks
            // the device. Missing keys default to false.
            InitDCListConfig();
            if (dclistConfig.ReadBool("android", vid_all, false) || dclistConfig.ReadBool("android", vid_pid_all, false))
            {
                return true;
            }
            // The copy beside the application is created under the same lock and consulted only
            // when the data-path file had no match.
            lock (syncRoot)
            {
                if (dclistConfigApp == null)
                    dclistConfigApp = new IniConfig(System.IO.Path.Combine(BaseConfig.AppPath, "DCList.ini"));
            }
            if (dclistConfigApp.ReadBool("android", vid_all, false) || dclistConfigApp.ReadBool("android", vid_pid_all, false))
            {
                return true;
            }
            return false;
        }

        public static bool CheckBlackList(int vid, int pid)
        {
            string vid_all = string.Format("vid_{0:x4}", vid);
            string vid_pid_all = string.Format("vid_{0:x4}_pid_{1:x4}", vid, pid);

            // Only the data-path file and its all section are consulted here, using the same key
            // format as the Android check.
            InitDCListConfig();
            if (dclistConfig.ReadBool("all", vid_all, false) || dclistConfig.ReadBool("all", vid_pid_all, false))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
