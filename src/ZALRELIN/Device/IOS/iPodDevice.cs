/*
 * Collects iOS device details into PodDeviceInfo, a DeviceInfo whose extra values live in the
 * inherited dict and a few private fields. Setting BaseDevice pulls OS version, serial number,
 * jailbreak state and a computed screen size. Load runs a LoadAsyncTask that reads several value
 * domains from the device, copies them into typed properties and dict, rebuilds the large icon
 * name from the model and colors, and raises Changed and Loaded. Load calls made while a load is
 * running or within 500 ms of the last start add their callbacks to LoadFinish, which fires once
 * and is cleared when the task completes. DevFileInfo and MediaCase are small standalone types.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Common;
using System.Globalization;
using System.Drawing;
using MobileDevice;
using ZALRELIN.Serialization;
using System.IO;
using MediaTag;

namespace ZALRELIN.Device.IOS
{
    #region PodDeviceInfo
    /// <summary>
    /// 设备信息。
    /// </summary>
    class PodDeviceInfo : DeviceInfo, iPodDeviceInfo
    {
        #region private fields

        /// <summary>
        /// Throttle window in milliseconds: a new load starts only when more than this has passed
        /// since the previous start, as measured by Environment.TickCount.
        /// </summary>
        private const int DEVICEINFO_DELAY_REFRESH_TIME = 500;
        /// <summary>
        /// Environment.TickCount taken when the most recent load task was started; compared against
        /// the current tick count in Load.
        /// </summary>
        private int lastLoadTime;
        /// <summary>
        /// 一个正在执行load的任务。
        /// </summary>
        private LoadAsyncTask lastLoadTask;
        /// <summary>
        /// Callbacks from Load calls that did not start a task; invoked together when the running
        /// task completes, then reset to null.
        /// </summary>
        private event SyncCompletedHandler LoadFinish;
        /// <summary>
        /// True from the moment a task is started until its Complete handler runs; while true, Load
        /// never starts another task.
        /// </summary>
        private bool loading;
        private PodDevice device;
        private IDevice baseDevice;
        /// <summary>
        /// Icon path as given at construction, kept unmodified so each load rebuilds the colored
        /// name from it and suffixes do not pile up across loads.
        /// </summary>
        private string orgLargeIcon;
        /// <summary>
        /// Name last confirmed by the device or read from it; the CustomName getter prefers it over
        /// the base value.
        /// </summary>
        private string customName;
        private ulong ecid;
        private Color enclosureColor;

        /// <summary>
        /// Every load task started by Load is added to this scheduler before Start is called on it.
        /// </summary>
        private IAsyncTaskScheduler synchronizer = new SingleAsyncTaskScheduler();

        #endregion private fields

        #region ctor

        /// <summary>
        /// 初始化类 <see cref="PodDeviceInfo"/> 的新实例。
        /// </summary>
        public PodDeviceInfo(PodDevice device, IDeviceBaseInfo baseInfo)
            : base(baseInfo)
        {
            this.device = device;
            this.baseInfo = baseInfo;
            // Snapshot of the icon before any color rewriting; LoadAsyncTask uses this, not the
            // current baseInfo.LargeIcon, as its starting point.
            this.orgLargeIcon = baseInfo.LargeIcon;
        }

        /// <summary>
        /// Empty override; in this class dict entries come from the property setters and from the
        /// load task's copies.
        /// </summary>
        protected override void InitDict()
        {
        }

        /// <summary>
        /// Splits the id on '_' and parses the first segment starting with "ECID:"
        /// (case-insensitive) as hex into ecid. Example: "ab_ECID:1A2B_cd" gives ecid 0x1A2B =
        /// 6699. Later segments are not examined once a match is found.
        /// </summary>
        private void ParseECID(string id)
        {
            foreach (string value in id.Split('_'))
            {
                if (value.StartsWith("ECID:", StringComparison.InvariantCultureIgnoreCase))
                {
                    //解析出ECID参数.
                    string ECIDstr = value.Substring("ECID:".Length);
                    // On a parse failure TryParse writes 0 into ecid, so a malformed hex value
                    // clears any earlier ECID.
                    UInt64.TryParse(ECIDstr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ecid);
                    return;
                }
            }
        }

        #endregion ctor

        #region IDeviceInfor members

        /// <summary>
        /// Copies only values that are present: empty strings and MobilePlatformID.Unknown leave
        /// the current values in place. The PSN feeds both SerialNumber and UniqueDeviceID, and the
        /// icon path on the passed-in baseInfo object itself is rewritten using the current
        /// SimpleModel and colors.
        /// </summary>
        public override void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            //基本信息不包含file path。
            if (!string.IsNullOrEmpty(baseInfo.Manufacturer))
            {
                this.Manufacturer = baseInfo.Manufacturer;
            }
            if (!string.IsNullOrEmpty(baseInfo.Model))
            {
                this.Model = baseInfo.Model;
            }
            if (baseInfo.OSPlatform != MobilePlatformID.Unknown)
            {
                this.OSPlatform = baseInfo.OSPlatform;
            }
            if (!string.IsNullOrEmpty(baseInfo.PSN))
            {
                this.SerialNumber = baseInfo.PSN;//设备硬件序列号。iPod上填写的SerialNumber值实际信息不确定是否为SN。
                this.UniqueDeviceID = baseInfo.PSN;//设备底层唯一编号。
            }
            if (!string.IsNullOrEmpty(baseInfo.LargeIcon))
            {
                //这里读到了device信息后重新组装了一下图标的名称，加入了配色信息。
                baseInfo.LargeIcon = AppendLargeIconWithColor(SimpleModel, baseInfo.LargeIcon, this.DeviceColor, this.DeviceEnclosureColor);
            }
        }

        /// <summary>
        /// 采用间隔500ms的方法来模拟预加载。在每次加载时都触发一次LoadFinish。忽略callback在第一次加载时才有效的错误。
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public override IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Starts a new task only if the 500 ms window has passed and no load is running.
            // Example: a call 300 ms after the last start, or while loading is true, skips this
            // block and queues its callback instead.
            if (Environment.TickCount - lastLoadTime > DEVICEINFO_DELAY_REFRESH_TIME && !loading)
            {
                lastLoadTime = Environment.TickCount;
                LoadAsyncTask task = new LoadAsyncTask(this, callback, userState);
                // loading and the Complete handler are set before Start so that even a task that
                // finishes immediately resets the flag and drains LoadFinish.
                loading = true;
                task.Complete += new EventHandler(lastTask_Complete);
                lastLoadTask = task;
                synchronizer.Add(task);
                task.Start();

                return task;
            }
            // Queued callbacks are later invoked with the running task's AsyncState and result,
            // not with this call's userState.
            if (callback != null)
            {
                LoadFinish += callback;
            }
            // Returns the task already running or last started, so throttled callers share its
            // outcome; this is null if no task has been started yet.
            return lastLoadTask;
        }

        /// <summary>
        /// Runs when a load task raises Complete; fans its result out to every queued callback,
        /// then reopens Load for new tasks.
        /// </summary>
        private void lastTask_Complete(object sender, EventArgs e)
        {
            LoadAsyncTask lastTask = sender as LoadAsyncTask;
            // The delegate is copied to a local first so the null check and the invocation see the
            // same value.
            SyncCompletedHandler loadTask = this.LoadFinish;
            if (lastTask != null && loadTask != null)
            {
                // Progress is always passed as 0; AsyncState, SyncResult and ErrorText come from
                // the finished task.
                loadTask(sender, new SyncCompletedEventArgs(lastTask.AsyncState, lastTask.SyncResult, 0, lastTask.ErrorText));
            }
            // Cleared even when sender is not a LoadAsyncTask, so queued callbacks are dropped
            // rather than carried over to the next load.
            LoadFinish = null;
            loading = false;
        }

        #endregion IDeviceInfor members

        #region public methods

        /// <summary>
        /// Maps product name and major version to a pixel size; products without a mapping yield
        /// Size.Empty. The minor version is not used in any branch.
        /// </summary>
        public static Size GetScreenSize(IDevice baseDevice)
        {
            // Checked before the plain "iPod" prefix, which would also match "iPod_Shuffle..." and
            // give it a screen size.
            if (baseDevice.Product.StartsWith("iPod_Shuffle"))
            {
                return Size.Empty;
            }
            if (baseDevice.Product.StartsWith("iPod"))
            {
                return new Size(240, 320);
            }

            // Stays Size.Empty unless the iPhone or iPad branch below sets it, so any other
            // product returns Empty.
            Size current = Size.Empty;
            int major = baseDevice.ProductMajor;
            int minor = baseDevice.ProductMinor;

            Size iphone = new Size(320, 480);
            Size iphone4 = new Size(640, 960);
            Size iphone5 = new Size(640, 1136);
            Size ipad = new Size(768, 1024);
            Size ipadretina = new Size(1536, 2048);
            switch (baseDevice.Product)
            {
                case "iPhone":
                    // Majors 1 and 2 give 320x480, 5 and 6 give 640x1136, and every other major,
                    // including 3, 4 and anything newer, gives 640x960.
                    switch (major)
                    {
                        case 1:
                        case 2:
                            current = iphone;
                            break;
                        case 5:
                        case 6:
                            current = iphone5;
                            break;
                        default:
                            current = iphone4;
                            break;
                    }
                    break;
                case "iPad":
                    // Only majors 3 and 4 map to 1536x2048; 1, 2, 5 and all others fall to
                    // 768x1024.
                    switch (major)
                    {
                        case 1:
                        case 2:
                        case 5:
                        default:
                            current = ipad;
                            break;
                        case 3:
                        case 4:
                            current = ipadretina;
                            break;
                    }
                    break;
            }
            return current;
        }

        /// <summary>
        /// 加载基本信息。
        /// </summary>
        private void LoadBaseDeviceInfo()
        {
            if (baseDevice != null)
            {
                // OSVersionCode is copied even when null, but the OSVersion string is only
                // replaced when there is a version, so the two can disagree.
                this.OSVersionCode = baseDevice.OSVersion;
                if (baseDevice.OSVersion != null)
                {
                    this.OSVersion = baseDevice.OSVersion.ToString();
                }

                this.SerialNumber = baseDevice.SerialNumber;
                // Jailbreaked is updated only when the device reports that capability; otherwise
                // the dict value is left as it was.
                if ((baseDevice.Capacitabilities & Capacitabilities.Jailbreaked) == Capacitabilities.Jailbreaked)
                {
                    this.Jailbreaked = baseDevice.Jailbreaked;
                }

                //手动计算屏幕尺寸。
                Size s = GetScreenSize(baseDevice);
                // An Empty size from GetScreenSize is ignored, keeping any screen size already
                // stored.
                if (s.Width != 0 && s.Height != 0)
                {
                    this.ScreenSize = s;
                }
            }
        }

        /// <summary>
        /// Writes the base name directly, bypassing this class's CustomName setter, so nothing is
        /// written back to the device.
        /// </summary>
        internal void SaveBaseCustomName(string value)
        {
            base.CustomName = value;
        }

        /// <summary>
        /// Builds a color-specific icon path: dir + model-or-file name + "_" + enclosure color +
        /// extension. Example: "icons/iPhone.png", simpleModel "iPhone 5s", enclosure color #E1E4E3
        /// gives "icons/iPhone5s_e1e4e3.png". The deviceColor string only gates the rewrite; its
        /// text never appears in the result.
        /// </summary>
        private static string AppendLargeIconWithColor(string simpleModel, string largeIcon, string deviceColor, Color deviceEnclosureColor)
        {
            if (!string.IsNullOrEmpty(largeIcon) && !string.IsNullOrEmpty(deviceColor))
            {
                string fileName = Path.GetFileName(largeIcon);
                // dir keeps everything before the file name, including the trailing separator, so
                // it can be prefixed directly in the format below.
                string dir = largeIcon.Substring(0, largeIcon.Length - fileName.Length);
                // With a simple model, the file name becomes that model with spaces removed and no
                // extension; the extension is taken from the original path instead.
                if (!string.IsNullOrEmpty(simpleModel))
                {
                    fileName = simpleModel.Replace(" ", "");
                }
                // Only the first '#' is removed; largeIcon is rebuilt here so the EndsWith test
                // below sees the cleaned name.
                if (fileName.Contains("#")) {
                    fileName = fileName.Remove(fileName.IndexOf('#'), 1);
                    largeIcon = Path.Combine(dir, fileName);
                }
                string ext = Path.GetExtension(largeIcon);
                // ColorTranslator.ToHtml gives a known color's name or "#RRGGBB"; the '#' is
                // trimmed and the text lowercased. For Color.Empty it returns an empty string,
                // which skips the rename below.
                string enclosureColorName = ColorTranslator.ToHtml(deviceEnclosureColor).TrimStart(new char[] { '#' }).ToLower();
                if (!string.IsNullOrEmpty(enclosureColorName))
                {
                    // Without a simple model, a path that already ends in "_color.ext" is left
                    // alone, so applying this twice does not add a second color suffix.
                    if (!largeIcon.EndsWith(enclosureColorName + ext) || !string.IsNullOrEmpty(simpleModel))
                    {
                        largeIcon = string.Format("{0}{1}_{2}{3}", dir, Path.GetFileNameWithoutExtension(fileName), enclosureColorName, ext);
                    }
                }
            }
            // Returns the input unchanged when largeIcon or deviceColor is empty.
            return largeIcon;
        }
        #endregion public methods

        #region properties

        public IDeviceNodeInfo DeviceNode
        {
            // Reads through the owning device's connection each time; requires device, Connection
            // and its DeviceInfo to be non-null.
            get { return device.Connection.DeviceInfo.DeviceNode; }
        }

        public IDevice BaseDevice
        {
            get { return baseDevice; }
            set
            {
                baseDevice = value;
                // Assigning a device immediately refreshes OS version, serial, jailbreak state and
                // screen size from it.
                LoadBaseDeviceInfo();
            }
        }

        public override string CustomName
        {
            get
            {
                // The confirmed local name wins; the base name is only a fallback when none has
                // been stored.
                string name = customName;
                if (string.IsNullOrEmpty(name))
                {
                    name = base.CustomName;
                }
                return name;
            }
            set
            {
                // Empty values and a value equal to the stored name are ignored, so no device
                // write happens.
                if (string.IsNullOrEmpty(value) || string.Equals(value, customName))
                {
                    return;
                }
                // Before a device is attached the name is only stored locally and is neither
                // written to the device nor raised as a change.
                if (baseDevice == null)
                {
                    customName = value;
                    return;
                }
                // The base name is updated before the device write, so it keeps the new value even
                // if the device does not accept it.
                base.CustomName = value;
                try
                {
                    baseDevice.BeginCopyValue();
                    baseDevice.DeviceName = value;
                    // The name is read back from the device; only if it matches is it stored
                    // locally and Changed raised.
                    if (string.Equals(baseDevice.DeviceName, value))
                    {
                        customName = value;
                        OnChanged(EventArgs.Empty);
                    }
                }
                finally
                {
                    // Runs even when the write or the read-back throws, so every BeginCopyValue is
                    // paired with an EndCopyValue.
                    baseDevice.EndCopyValue();
                }
            }
        }

        /// <summary>
        /// Stored in dict under the same key that the load task fills; the setter and those copies
        /// overwrite one another.
        /// </summary>
        public bool Jailbreaked
        {
            get { return GetDictBool("Jailbreaked", false); }
            set { dict["Jailbreaked"] = value; }
        }

        public bool PasswordProtected
        {
            get { return GetDictBool("PasswordProtected", false); }
            set { dict["PasswordProtected"] = value; }
        }

        /// <summary>
        /// Also set from the device at load time, where both the typed setter and SmartCopyPair
        /// write this dict key.
        /// </summary>
        public string ProductType
        {
            get { return GetDictString("ProductType", string.Empty); }
            set { dict["ProductType"] = value; }
        }

        public string DeviceClass
        {
            get { return GetDictString("DeviceClass", string.Empty); }
            set { dict["DeviceClass"] = value; }
        }

        /// <summary>
        /// Held in a field rather than the dict; its value drives the color suffix in
        /// AppendLargeIconWithColor.
        /// </summary>
        public Color DeviceEnclosureColor
        {
            get { return enclosureColor; }
            private set { enclosureColor = value; }
        }

        public string UniqueDeviceID
        {
            get { return GetDictString("UniqueDeviceID", string.Empty); }
            set { dict["UniqueDeviceID"] = value; }
        }

        public string DeviceColor
        {
            get { return GetDictString("DeviceColor", string.Empty); }
            set { dict["DeviceColor"] = value; }
        }

        public string MinITunesVersion
        {
            get { return GetDictString("MinITunesVersion", string.Empty); }
            set { dict["MinITunesVersion"] = value; }
        }

        public string SimpleModel
        {
            get { return GetDictString("SimpleModel", string.Empty); }
            set { dict["SimpleModel"] = value; }
        }

        /// <summary>
        /// Read-only; the value comes from ParseECID.
        /// </summary>
        public ulong ECID
        {
            get { return ecid; }
        }

        #endregion properties

        /// <summary>
        /// One device-info refresh, run by the scheduler; reports through the owner's Changed and
        /// Loaded and through FireComplete.
        /// </summary>
        private class LoadAsyncTask : AsyncExecuteTask
        {
            PodDeviceInfo deviceInfo;
            public LoadAsyncTask(PodDeviceInfo deviceInfo, SyncCompletedHandler callback, object userState)
                : base(deviceInfo, userState, callback)
            {
                // Checked after the base constructor has already received the same argument.
                if (deviceInfo == null)
                {
                    throw new ArgumentNullException("deviceInfo");
                }
                this.deviceInfo = deviceInfo;
            }
            protected override void OnExecute()
            {
                // Read from BaseDevice when the task runs, so assigning BaseDevice before Load
                // decides which device is queried.
                IDevice device = deviceInfo.BaseDevice;
                try
                {
                    Loger.WriteLine("Begin Load DeviceInfo", LogLevel.Debug);
                    deviceInfo.SyncState = SyncState.Syncing;
                    int progress = 0;
                    NSDictionary dic;
                    NSDictionary batteryDic;
                    NSDictionary localDic;
                    NSDictionary syncDic;
                    try
                    {
                        // All four domains are read inside one Begin/EndCopyValue bracket, closed
                        // in finally even if a read throws.
                        device.BeginCopyValue();
                        // dic supplies DeviceName, ProductType and the other general keys used
                        // below; it is not null-checked, so a failed read here ends in the outer
                        // catch as an Error result.
                        dic = device.CopyValue(string.Empty);
                        batteryDic = device.CopyValue("com.apple.mobile.battery");
                        localDic = device.CopyValue("com.apple.international");
                        syncDic = device.CopyValue("com.apple.mobile.iTunes");
                    }
                    finally
                    {
                        device.EndCopyValue();
                    }
                    if (deviceInfo != null)
                    {
                        #region device.info
                        //Get DeviceName.
                        string deviceName = NSDictionary.TryGetString(dic, "DeviceName");
                        // The device's own name is stored both in the base and in the local field,
                        // without writing back to the device.
                        deviceInfo.SaveBaseCustomName(deviceName);  //CustomName.
                        deviceInfo.customName = deviceName;

                        // Each lookup below updates a property only when its key is present;
                        // missing keys leave earlier values untouched.
                        object obj;
                        //Get PhoneNumber.
                        if (dic.TryGetValue("PhoneNumber", out obj))
                        {
                            deviceInfo.PhoneNumber = obj.ToString();
                        }

                        //Get WiFiAddress.
                        if (dic.TryGetValue("WiFiAddress", out obj))
                        {
                            deviceInfo.WiFiAddress = obj.ToString();
                        }

                        //Get IMEI
                        if (dic.TryGetValue("InternationalMobileEquipmentIdentity", out obj))
                        {
                            deviceInfo.IMEI = obj.ToString();
                        }

                        //Get IMSI
                        if (dic.TryGetValue("MLBSerialNumber", out obj))
                        {
                            deviceInfo.IMSI = obj.ToString();
                        }

                        //Get Bootloader Version
                        if (dic.TryGetValue("BasebandBootloaderVersion", out obj))
                        {
                            deviceInfo.Bootloader = obj.ToString();
                        }

                        //Get Baseband Version
                        if (dic.TryGetValue("BasebandVersion", out obj))
                        {
                            deviceInfo.Baseband = obj.ToString();
                        }

                        //Get Firmware Version
                        if (dic.TryGetValue("FirmwareVersion", out obj))
                        {
                            deviceInfo.FirmwareVersion = obj.ToString();
                        }

                        #region 添加的属性，上一个版本没有显示。
                        //Get Device Color
                        if (dic.TryGetValue("DeviceColor", out obj))
                        {
                            deviceInfo.DeviceColor = obj.ToString();
                        }

                        //Get Unique Device ID
                        if (dic.TryGetValue("UniqueDeviceID", out obj))
                        {
                            deviceInfo.UniqueDeviceID = obj.ToString();
                        }

                        //Get Device Class
                        if (dic.TryGetValue("DeviceClass", out obj))
                        {
                            deviceInfo.DeviceClass = obj.ToString();
                        }

                        //Get Device Class
                        if (dic.TryGetValue("DeviceClass", out obj))
                        {
                            deviceInfo.DeviceClass = obj.ToString();
                        }

                        if (dic.TryGetValue("ProductType", out obj))
                        {
                            deviceInfo.ProductType = obj.ToString();
                        }

                        //ProductVersion
                        if (dic.TryGetValue("ProductVersion", out obj))
                        {
                            // The raw string is always kept; the parsed Version is only updated
                            // when parsing succeeds. Example: "7.1.2" sets both, while "7" throws
                            // inside Version and leaves OSVersionCode as it was.
                            string value = obj.ToString();
                            deviceInfo.OSVersion = value;
                            try
                            {
                                deviceInfo.OSVersionCode = new Version(value);
                            }
                            catch
                            {
                            }
                        }

                        //从过去的dev中加载Model不会获取simple值，这里需要把它们替换一下。
                        string simpleModel = string.Empty;
                        // Model is derived from ProductType. Example: "iPhone6,1" gives Model
                        // "iPhone 5s (GSM)" and simpleModel "iPhone 5s".
                        if (!string.IsNullOrEmpty(deviceInfo.ProductType))
                        {
                            deviceInfo.Model = ProductTypeToModel(deviceInfo.ProductType, out simpleModel);
                        }
                        // A type without a digit yields an empty simpleModel, and SimpleModel then
                        // keeps its previous value.
                        if (!string.IsNullOrEmpty(simpleModel))
                        {
                            deviceInfo.SimpleModel = simpleModel;
                        }

                        //这里把涉及到的属性都copy到dict框架中，并没有特殊的用。主要用于完备地显示信息。
                        //Get Password Protected
                        if (dic.TryGetValue("PasswordProtected", out obj))
                        {
                            // A non-bool value makes the cast throw, which sends the whole load to
                            // the catch block as an Error.
                            deviceInfo.PasswordProtected = (bool)obj;
                        }
                        // Starts from the constructor-time icon and uses this load's simpleModel,
                        // so repeated loads give the same path rather than stacking color
                        // suffixes.
                        string largeIcon = deviceInfo.orgLargeIcon;
                        largeIcon = AppendLargeIconWithColor(simpleModel, largeIcon, deviceInfo.DeviceColor, deviceInfo.DeviceEnclosureColor);
                        deviceInfo.baseInfo.LargeIcon = largeIcon;

                        // Raw values are mirrored into dict under their device key names; keys
                        // absent from dic leave existing entries in place.
                        SmartCopyPair(dic, deviceInfo.dict, "Rotation");
                        SmartCopyPair(dic, deviceInfo.dict, "ProductType");
                        SmartCopyPair(dic, deviceInfo.dict, "UniqueDeviceID");
                        SmartCopyPair(dic, deviceInfo.dict, "ModelNumber");
                        SmartCopyPair(dic, deviceInfo.dict, "BuildVersion");
                        SmartCopyPair(dic, deviceInfo.dict, "HardwareModel");
                        SmartCopyPair(dic, deviceInfo.dict, "DeviceColor");
                        SmartCopyPair(dic, deviceInfo.dict, "RegionInfo");
                        SmartCopyPair(dic, deviceInfo.dict, "CPUArchitecture");
                        SmartCopyPair(dic, deviceInfo.dict, "WiFiAddress");
                        SmartCopyPair(dic, deviceInfo.dict, "BluetoothAddress");
                        SmartCopyPair(dic, deviceInfo.dict, "FirmwareVersion");
                        SmartCopyPair(dic, deviceInfo.dict, "ActivationState");
                        SmartCopyPair(dic, deviceInfo.dict, "ActivationStateAcknowledged");
                        SmartCopyPair(dic, deviceInfo.dict, "MLBSerialNumber");
                        SmartCopyPair(dic, deviceInfo.dict, "MobileSubscriberCountryCode");
                        SmartCopyPair(dic, deviceInfo.dict, "MobileSubscriberNetworkCode");
                        SmartCopyPair(dic, deviceInfo.dict, "PhoneNumber");
                        SmartCopyPair(dic, deviceInfo.dict, "PasswordProtected");
                        SmartCopyPair(dic, deviceInfo.dict, "ProductionSOC");
                        SmartCopyPair(dic, deviceInfo.dict, "ProtocolVersion");
                        SmartCopyPair(dic, deviceInfo.dict, "SIMStatus");
                        SmartCopyPair(dic, deviceInfo.dict, "TimeIntervalSince1970");
                        SmartCopyPair(dic, deviceInfo.dict, "TimeZone");
                        SmartCopyPair(dic, deviceInfo.dict, "TimeZoneOffsetFromUTC");
                        SmartCopyPair(dic, deviceInfo.dict, "UniqueChipID");
                        SmartCopyPair(dic, deviceInfo.dict, "Uses24HourClock");
                        SmartCopyPair(dic, deviceInfo.dict, "iTunesHasConnected");
                        #endregion
                        #endregion
                    }
                    // The locale domain is optional; when it is null, Country, Language and
                    // Keyboard keep their current values.
                    if (localDic != null)
                    {
                        //Get Country
                        deviceInfo.Country = NSDictionary.TryGetString(localDic, "Locale");

                        //Get Language
                        deviceInfo.Language = NSDictionary.TryGetString(localDic, "Language");

                        //Get Keyboards
                        SmartCopyPair(localDic, deviceInfo.dict, "Keyboard");
                    }
                    if (batteryDic != null)
                    {
                        if (batteryDic.ContainsKey("BatteryCurrentCapacity"))
                        {
                            // The capacity is shown as text with a percent sign, e.g. 87 becomes
                            // "87%".
                            deviceInfo.BatteryLevel = batteryDic["BatteryCurrentCapacity"].ToString() + "%";
                        }
                        // Sets Charging or NotCharging; the FullyCharged check after it can
                        // override this.
                        if (batteryDic.ContainsKey("BatteryIsCharging"))
                        {
                            deviceInfo.BatteryStatus = (bool)batteryDic["BatteryIsCharging"]
                                ? BatteryStatus.Charging : BatteryStatus.NotCharging;
                        }
                        // FullyCharged true replaces the status with Fulled; false keeps whatever
                        // the charging check set.
                        if (batteryDic.ContainsKey("FullyCharged"))
                        {
                            deviceInfo.BatteryStatus = (bool)batteryDic["FullyCharged"]
                                ? BatteryStatus.Fulled : deviceInfo.BatteryStatus;
                        }
                    }
                    object temp;
                    if (syncDic != null) {
                        if (syncDic.TryGetValue("MinITunesVersion", out temp))
                        {
                            deviceInfo.MinITunesVersion = temp.ToString();
                        }
                    }
                    SyncResult result = SyncResult;
                    // When this returns true, the result it produced is stored and the load ends
                    // as Error without incrementing SyncVersion; Loaded is raised before Changed
                    // on this path.
                    if (IProgressHelper.Async(this, ref result, ref progress, 50))
                    {
                        SyncResult = result;
                        deviceInfo.SyncState = SyncState.Error;
                        deviceInfo.OnLoaded(new SyncCompletedEventArgs(AsyncState, result, 0, ErrorText));
                        deviceInfo.OnChanged(EventArgs.Empty);
                        FireComplete();
                        return;
                    }

                    // SyncVersion is incremented on success and on an exception, but not on the
                    // Async early-return path above.
                    deviceInfo.SyncVersion++;
                    SyncResult = SyncResult.OK;
                    deviceInfo.SyncState = SyncState.OK;
                    deviceInfo.OnChanged(EventArgs.Empty);
                    deviceInfo.OnLoaded(new SyncCompletedEventArgs(AsyncState, SyncResult.OK, 0, ErrorText));
                    FireComplete();
                }
                catch
                {
                    // Any exception from reading, casting or parsing lands here and is reported as
                    // an Error result; FireComplete still runs so the owner's loading flag gets
                    // reset.
                    Loger.WriteLine("IOSDeviceInfo LoadAsyncTask Error", LogLevel.Error);
                    deviceInfo.SyncVersion++;
                    deviceInfo.SyncState = SyncState.Error;
                    deviceInfo.OnChanged(EventArgs.Empty);
                    SyncResult = SyncResult.Error;
                    deviceInfo.OnLoaded(new SyncCompletedEventArgs(AsyncState, syncResult, 0, ErrorText));
                    FireComplete();
                }
            }

            /// <summary>
            /// Copies under the same key name in source and target.
            /// </summary>
            private void SmartCopyPair(NSDictionary source, Dictionary<string, object> target, string key)
            {
                SmartCopyPair(source, target, key, key);
            }

            private void SmartCopyPair(NSDictionary source, Dictionary<string, object> target, string srcKey, string targetKey)
            {
                object value;
                // Only keys present in source are copied, overwriting any existing target entry;
                // absent keys leave the target unchanged.
                if (source.TryGetValue(srcKey, out value))
                {
                    target[targetKey] = value;
                }
            }

            /// <summary>
            /// Stores the value only when it is non-empty, so an empty string never replaces an
            /// existing entry.
            /// </summary>
            private void SmartSetValue(Dictionary<string, object> dic, string key, string value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    dic[key] = value;
                }
            }

            /// <summary>
            /// Logs the end of the load before running the base completion logic.
            /// </summary>
            protected override void OnComplete(EventArgs e)
            {
                Loger.WriteLine("End Load DeviceInfo", LogLevel.Debug);
                base.OnComplete(e);
            }

            /// <summary>
            /// 解析获取Model.
            /// </summary>
            /// <param name="productType"></param>
            /// <returns></returns>
            private string ProductTypeToModel(string productType, out string simpleModel)
            {
                // Scans for the first digit, stopping before the last character, so a digit only
                // in the final position is not found. Example: "iPod5" returns "iPod5" unchanged,
                // and a type with no digit also comes back unchanged with an empty simpleModel.
                simpleModel = string.Empty;
                //Get Model By ProductType
                for (int i = 0; i < productType.Length - 1; i++)
                {
                    if (char.IsNumber(productType[i]))//找到第一个数字
                    {
                        // The family is the text before the first digit, e.g. "iPad" from
                        // "iPad4,4".
                        string family = productType.Substring(0, i);
                        string suffix = string.Empty;
                        // The rest is split on ',' into major and minor, e.g. "4,4" gives ["4",
                        // "4"].
                        string[] ss = productType.Substring(i).Split(',');
                        int first = 0;
                        int last = 0;
                        // "{0} {1}" places family before suffix; one iPad case swaps the order to
                        // "{1} {0}".
                        string model = "{0} {1}";
                        // A missing minor part leaves suffix empty, so the result is the family
                        // followed by a space.
                        if (ss.Length >= 2)
                        {
                            // A part that fails to parse becomes 0, which falls to each switch's
                            // default or leaves the suffix empty.
                            int.TryParse(ss[0], out first);
                            int.TryParse(ss[1], out last);
                            switch (family)
                            {
                                // Only iPhone3, 5,3 and 6,1 set simpleModel here; for all other
                                // types it is later set equal to the full model name.
                                case "iPhone":
                                    switch (first)
                                    {
                                        case 1:
                                            switch (last)
                                            {
                                                case 1:
                                                    suffix = "1G";
                                                    break;
                                                case 2:
                                                    suffix = "3G";
                                                    break;
                                            }
                                            break;
                                        case 2:
                                            suffix = "3GS";
                                            break;
                                        case 3:
                                            switch (last)
                                            {
                                                case 1:
                                                default:
                                                    suffix = "4";
                                                    break;
                                                case 2:
                                                    suffix = "4 Verizon";
                                                    break;
                                                case 3:
                                                    suffix = "4 CDMA";
                                                    break;
                                            }
                                            // Every iPhone3 variant shares simpleModel "4", so
                                            // "iPhone3,3" gives Model "iPhone 4 CDMA" and
                                            // simpleModel "iPhone 4".
                                            simpleModel = "4";
                                            break;
                                        case 4:
                                            switch (last)
                                            {
                                                default:
                                                    suffix = "4s";
                                                    break;
                                            }
                                            break;
                                        case 5:
                                            switch (last)
                                            {
                                                case 1:
                                                case 2:
                                                default:
                                                    suffix = "5";
                                                    break;
                                                case 3:
                                                    suffix = "5c (GSM)";
                                                    simpleModel = "5c";
                                                    break;
                                                case 4:
                                                    suffix = "5c";
                                                    break;
                                            }
                                            break;
                                        case 6:
                                            switch (last)
                                            {
                                                case 1:
                                                    suffix = "5s (GSM)";
                                                    simpleModel = "5s";
                                                    break;
                                                default:
                                                    suffix = "5s";
                                                    break;
                                            }

                                            break;
                                        default:
                                            suffix = string.Format("{0}", first);
                                            break;
                                    }
                                    break;
                                // Uses only the major number, e.g. "iPod5,1" gives "iPod Touch
                                // 5G".
                                case "iPod":
                                    suffix = string.Format("Touch {0}G", first);
                                    break;
                                case "iPad":
                                    switch (first)
                                    {
                                        case 1:
                                            suffix = string.Empty;
                                            break;
                                        case 2:
                                            switch (last)
                                            {
                                                case 1:
                                                    suffix = "2 (WiFi)";
                                                    simpleModel = "2";
                                                    break;
                                                case 2:
                                                    suffix = "2 (GSM)";
                                                    simpleModel = "2";
                                                    break;
                                                case 3:
                                                    suffix = "2 (CDMA)";
                                                    simpleModel = "2";
                                                    break;
                                                case 5:
                                                    suffix = "mini";
                                                    break;
                                            }
                                            break;
                                        case 3:
                                            switch (last)
                                            {
                                                case 4:
                                                    suffix = "4";
                                                    break;
                                                default:
                                                    // Swaps the order, so any iPad3 type other than 3,4
                                                    // becomes "New iPad".
                                                    model = "{1} {0}";
                                                    suffix = "New";
                                                    break;
                                            }
                                            break;
                                        case 4:
                                            switch (last)
                                            {
                                                case 1:
                                                    model = "{0} {1}";
                                                    suffix = "Air";
                                                    break;
                                                case 4:
                                                    model = "{0} {1}";
                                                    suffix = "mini2";
                                                    simpleModel = "mini2";
                                                    break;
                                                case 8:
                                                    model = "{0} {1}";
                                                    suffix = "mini 3";
                                                    simpleModel = "mini 3";
                                                    break;
                                                default:
                                                    model = "{0} {1}";
                                                    suffix = "Air";
                                                    break;
                                            }
                                            break;
                                        case 5:
                                            switch (last)
                                            {
                                                default:
                                                    model = "{0} {1}";
                                                    suffix = "Air 2";
                                                    simpleModel = "Air 2";
                                                    break;
                                            }
                                            break;
                                        default:
                                            suffix = string.Format("{0}", first);
                                            break;
                                    }
                                    break;
                            }
                        }
                        // Without an explicit simple name it matches the full model; otherwise the
                        // short name is wrapped with the family, e.g. "5c" becomes "iPhone 5c".
                        if (string.IsNullOrEmpty(simpleModel))
                        {
                            simpleModel = string.Format(model, family, suffix);
                        }
                        else
                        {
                            simpleModel = string.Format(model, family, simpleModel);
                        }
                        // A family not handled above keeps an empty suffix, so "Watch1,1" gives
                        // "Watch " with a trailing space.
                        return string.Format(model, family, suffix);
                    }
                }
                // Reached when no digit is found before the last character.
                return productType;
            }
        }
    }
    #endregion


    #region DevFileInfo

    /// <summary>
    /// Public fields with no behavior; Size is a long and the timestamps are plain DateTime values.
    /// </summary>
    class DevFileInfo
    {
        public FileType Type;
        public long Size;
        public string Path;
        public string Name;
        public string ShortCutPath;
        public DateTime createTime;
        public DateTime modifyTime;
    }
    #endregion

    /// <summary>
    /// LoadMedia has an empty body and GetInstance returns null, so callers must handle a null
    /// media instance.
    /// </summary>
    class MediaCase
    {
        public void LoadMedia() { }
        public IMedia GetInstance() { return null; }
    }
}
