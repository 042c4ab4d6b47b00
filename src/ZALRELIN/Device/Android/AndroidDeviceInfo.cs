/*
 * Holds the property set of a connected Android device, filled from the device's reply to a
 * "deviceinfo" query and kept current by pushed notifications. Construction registers three packet
 * handlers on the session dispatcher, so battery, screen and service-status messages update state
 * and raise events from then on. Load sends the query, and OnLoadDeviceInfo parses the reply into
 * the base class's string dictionary and typed properties. It derives version, memory, language
 * and country values, then advances SyncVersion and reports completion. SyncState moves from
 * Syncing to Synced or Error across that round trip, and Reset and MarkDirty set it from outside.
 */
using System;
using System.Xml;
using ZALRELIN.Device.Android.Protocols;
using System.Globalization;
using System.Drawing;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Windows.WPD;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Localization;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android
{
    internal class AndroidDeviceInfo : DeviceInfo, IAndroidDeviceInfo
    {
        AndroidDevice device;

        /// <summary>
        /// Wi-Fi and ADB connections take the address from the base info, and only ADB connections
        /// also take the IMEI from its Id. USB connections set neither. Handlers are registered
        /// last, so notifications can arrive at any time after construction.
        /// </summary>
        public AndroidDeviceInfo(AndroidDevice device, IDeviceBaseInfo baseInfo)
            : base(baseInfo)
        {
            this.device = device;
            SyncState = SyncState.None;
            if (device.Connection.Mode != DeviceConnectionMode.USB)
            {
                WiFiAddress = baseInfo.Address;
                if (device.Connection.Mode == DeviceConnectionMode.ADB)
                {
                    IMEI = baseInfo.Id;
                }
            }
            RegisterNotification();
        }

        /// <summary>
        /// Copies the current IMEI property into SerialNumber and registers the same notification
        /// handlers as the other constructor.
        /// </summary>
        public AndroidDeviceInfo(AndroidDevice device, DeviceBaseInfo baseInfo, String imei)
            : base(baseInfo)
        {
            this.device = device;
            this.SyncState = SyncState.None;
            this.SerialNumber = this.IMEI;
            
            RegisterNotification();
        }

        /// <summary>
        /// Returns the sync state to None so the data counts as never loaded, whereas MarkDirty
        /// flags loaded data as stale.
        /// </summary>
        internal void Reset()
        {
            this.SyncState = SyncState.None;
        }

        internal void MarkDirty()
        {
            this.SyncState = SyncState.Dirty;
        }

        /// <summary>
        /// Seeds the known keys with empty strings so getters return "" before the first load. Keys
        /// such as AndroidId, EmuiVersion and DaemonVersionCode are not seeded here and are created
        /// by their indexer writes.
        /// </summary>
        protected override void InitDict()
        {
            dict.Add("Manufacturer", string.Empty);
            dict.Add("Brand", string.Empty);
            dict.Add("Model", string.Empty);
            dict.Add("Alias", string.Empty);
            dict.Add("OSVersion", string.Empty);
            dict.Add("Processor", string.Empty);
            dict.Add("MemoryCapacity", string.Empty);
            dict.Add("AvailableMemory", string.Empty);
            dict.Add("ScreenSize", string.Empty);
            dict.Add("BaseBand", string.Empty);
            dict.Add("BootLoader", string.Empty);
            dict.Add("SerialNumber", string.Empty);
            dict.Add("Carrier", string.Empty);
            dict.Add("PhoneNumber", string.Empty);
            dict.Add("IMEI", string.Empty);
            dict.Add("IMSI", string.Empty);
            dict.Add("Language", string.Empty);
            dict.Add("BatteryLevel", string.Empty);
            dict.Add("DaemonVersion", string.Empty);
			dict.Add("TimeZone", string.Empty);
        }

        /// <summary>
        /// Each handler is matched by XPath on the message body's ns attribute, receives the raw
        /// XmlElement and builds its own typed body from it.
        /// </summary>
        private void RegisterNotification()
        {
            device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='battery']", OnBatteryNotify);
            device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='screen']", OnScreenStausNotify);
            device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='deviceinfo']", OnNotifySeviceNotify);
        }

        /// <summary>
        /// Service-status push: it updates IsNotifySeviceRuning and raises
        /// NotifySeviceStatusChanged with null args. A null packet, body or item changes nothing.
        /// </summary>
        void OnNotifySeviceNotify(object sender, XmlElement packet)
        {
            if (packet == null)
            {
                return;
            }
            MsgResponsePacket response = new MsgResponsePacket(packet, typeof(MGNotifySeviceBody));
            MGNotifySeviceBody body = response.Body as MGNotifySeviceBody;
            if (body != null && body.item != null)
            {
                this.IsNotifySeviceRuning = body.item.isrunning;
                if (this.NotifySeviceStatusChanged != null)
                {
                    NotifySeviceStatusChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Screen push: the raw screenstate integer is cast straight to ScreenStatus and handed to
        /// subscribers, and no property stores it.
        /// </summary>
        private void OnScreenStausNotify(object sender, XmlElement packet)
        {
            if (packet == null)
            {
                return;
            }
            MsgResponsePacket resp = new MsgResponsePacket(packet, typeof(ScreenStatusNotifyMsgBody));
            ScreenStatusNotifyMsgBody body = resp.Body as ScreenStatusNotifyMsgBody;
            if (body != null && body.item != null)
            {
                int status = body.item.screenstate;
                if (this.ScreenStatusChanged != null)
                {
                    ScreenStatusChanged((ScreenStatus)status);
                }
            }
        }

        private void OnBatteryNotify(object sender, XmlElement packet)
        {
            if (packet == null)
            {
                return;
            }
            MsgResponsePacket resp = new MsgResponsePacket(packet, typeof(BatteryNotifyMsgBody));
            BatteryNotifyMsgBody body = resp.Body as BatteryNotifyMsgBody;
            string level;
            ZALRELIN.Device.BatteryStatus status;
            if (body != null && body.item != null)
            {
                level = body.item.batterylevel;
                // The wire status is one higher than the enum, so a batterystatus of 1 maps to
                // enum value 0.
                status = (BatteryStatus)(body.item.batterystatus - 1);
                // Status is stored before the level is checked, so it updates even when the level
                // text is bad.
                base.BatteryStatus = status;
                int intLevel;
                // The level must parse as an integer after a trailing percent sign is dropped; for
                // example, "85%" gives 85. If it does not parse, BatteryLevel keeps its old value
                // and no event is raised.
                if (!String.IsNullOrEmpty(level) && int.TryParse(level.TrimEnd('%'), out intLevel))
                {
                    base.BatteryLevel = level;
                    this.OnBatteryNotification(new BatteryNotifyEventArgs(
                        (BatteryNotifyType)body.item.batterystate, status, intLevel));
               }
            }
        }

        /// <summary>
        /// Marks the state as Syncing before sending, and the reply goes to OnLoadDeviceInfo, which
        /// moves it to Synced or Error.
        /// </summary>
        public override IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            this.SyncState = SyncState.Syncing;
            return device.Session.SendIQPacket(
                new IQPacket(IQPacketType.get, new IQQuery("deviceinfo")),
                OnLoadDeviceInfo, callback, userState);
        }

        /// <summary>
        /// Runs on the IQ reply. Any reply that is not a plain response sets Error. A response
        /// without a deviceinfo node still counts as Synced but changes nothing and leaves
        /// SyncVersion as is. In every case OnLoaded fires, and if the reply's user state is a
        /// completion handler, it is invoked with the same args.
        /// </summary>
        void OnLoadDeviceInfo(object sender, IQResponseEventArgs e)
        {
            SyncCompletedEventArgs evt;
            if (e.State == IQResponseType.response)
            {
                this.SyncState = SyncState.Synced;

                DeviceinfoResponse body = e.GetResponse<DeviceinfoResponse>();
                DeviceinfoResponse.DeviceInfoNode info = body.deviceinfo;
                if (info != null)
                {
                    string brand = AndroidUtils.UpperFirstLetter(info.brand);
                    this.Brand = brand;
                    String manu = this.Manufacturer;
                    // Manufacturer is taken from the reply only when the base info has not already
                    // detected it. A reply value of "unknown", in any case, keeps the current
                    // value.
                    if (baseInfo == null || !baseInfo.ManufacturerDetected)
                    {
                        if (String.Compare(info.manufacturer, "unknown", true) != 0)
                        { manu = AndroidUtils.UpperFirstLetter(info.manufacturer); }
                        this.Manufacturer = manu;
                    }
                    // Model comes from the reply only when the USB base info has no WPD name. A
                    // leading manufacturer name is cut off case-insensitively and the rest is
                    // trimmed; for example, manufacturer "Acme" and model "Acme X1" give "X1".
                    if (baseInfo == null || !(baseInfo is IUSBDeviceBaseInfo) ||
                        !((IUSBDeviceBaseInfo)baseInfo).HasWpdName)
                    {
                        String model = info.model;
                        if (model != null && model.ToLower().StartsWith(manu.ToLower()))
                        { model = model.Substring(manu.Length); }
                        if (model != this.Model)
                        {
                            this.Model = model.Trim();
                        }
                    }
                    this.Processor = info.processor;
                    // Both memory figures are converted to whole megabytes by CapacityToMB.
                    this.MemoryCapacity = CapacityToMB(info.memtotal);
                    this.AvailableMemory = CapacityToMB(info.memfree);
                    this.IMEI = info.imei;
                    this.Bootloader = info.bootloader;
                    this.Baseband = info.baseband;
                    this.BatteryLevel = info.batterylevel;
                    this.PhoneNumber = info.number;

                    this.HasRoot = info.phoneroot != 0;
                    // The daemon's own root flag goes to the daemon manager, separately from the
                    // phone root flag above.
                    device.DaemonManager.HasRootPower = info.myroot != 0;

                    this.Carrier = info.carrier;
                    this.OSVersion = info.osversion;

                    Haspermanent = info.haspermanent;
                    try
                    {
                        // System.Version needs at least a major and a minor part, so a
                        // one-character version such as "9" becomes "9.0". Any parse failure,
                        // including a null or non-digit version, is swallowed and leaves
                        // OSVersionCode as it was.
                        if (!string.IsNullOrEmpty(info.osversion) && info.osversion.Length == 1)
                        {
                            info.osversion += ".0";
                        }
                        if (Char.IsDigit(info.osversion, 0))
                        {
                            this.OSVersionCode = new Version(info.osversion);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Falls back on the SDK level when no usable version was parsed: 20 or 21 give
                    // 5.0, 22 gives 5.1, any other level of 20 or more gives 5.0, and anything
                    // lower gives 2.2.
                    if (this.OSVersionCode == null || this.OSVersionCode.Major == 0)
                    {
                        switch (info.sdk)
                        {
                            case 20:
                            case 21:
                                this.OSVersionCode = new Version(5, 0);
                                break;
                            case 22:
                                this.OSVersionCode = new Version(5, 1);
                                break;
                            default:
                                if (info.sdk >= 20)
                                {
                                    this.OSVersionCode = new Version(5, 0);
                                }
                                else 
                                {
                                    this.OSVersionCode = new Version(2, 2);
                                }
                                break;
                        }
                    }
                    this.ScreenSize = new Size(info.widthpixels, info.heightpixels);

                    this.AndroidId = info.deviceid;
                    this.GoogleAccount = info.googleaccount;
                    this.DaemonVersion = device.DaemonManager.Version;
                    // DaemonVersionCode is written straight into the dictionary, which adds the
                    // key on the first load.
                    this.dict["DaemonVersionCode"] = device.DaemonManager.DeviceVersionInfo.VersionCode;

                    // Only on ADB-capable connections, the time zone is read as a device property,
                    // with "UTC" used when the read fails or returns empty. On other connections
                    // TimeZone is left untouched.
                    if (device.Connection.IsSupportADB)
                    {
                        string timeZone;
                        if (AdbHelper.GetDeviceProp(null, this.PSN,
                            "persist.sys.timezone", 20000, out timeZone) && !string.IsNullOrEmpty(timeZone))
                        {
                            TimeZone = timeZone;
                        }
                        else
                        {
                            TimeZone = "UTC";
                        }
                    }

                    // The raw locale is kept in Locale and then split at its first '-' or '_'. For
                    // "en-US", the part "en" gives the CultureInfo native name for Language and
                    // "US" is kept for the region lookup. An unknown language code leaves the raw
                    // language part in Language.
                    String locale = this.Locale = info.locale;
                    if (!String.IsNullOrEmpty(locale))
                    {
                        String country = String.Empty;
                        try
                        {
                            int index = locale.IndexOfAny(new char[] { '-', '_', });//en-US
                            if (index > 0)
                            {
                                country = locale.Substring(index + 1, locale.Length - index - 1);
                                locale = locale.Substring(0, index);
                            }
                            CultureInfo ci = new CultureInfo(locale);
                            this.Language = ci.NativeName;
                        }
                        catch (Exception)
                        {
                            this.Language = locale;
                        }

                        // Country gets the RegionInfo native name. An invalid region code is
                        // logged and leaves Country unchanged.
                        if (!string.IsNullOrEmpty(country))
                        {
                            try
                            {
                                RegionInfo regionInfo = new RegionInfo(country);
                                if (regionInfo != null)
                                    this.Country = regionInfo.NativeName;
                                else
                                    this.Country = country;
                            }
                            catch (Exception ex)
                            {
                                Loger.WriteLine("Parse RegionInfo Error: ", ex);
                            }
                        }

                    }

                    // For ADB connections whose manufacturer matches one fixed name, a build
                    // property is read. When it starts with the fixed prefix, the remainder
                    // becomes EmuiVersion.
                    if (this.device.Connection.IsSupportADB
                        && string.Equals(this.device.Connection.DeviceInfo.Manufacturer, "Huawei", StringComparison.OrdinalIgnoreCase))
                    {
                        string emuiVersion;
                        if (AdbHelper.GetDeviceProp(null, this.device.Connection.DeviceInfo.PSN,
                            "ro.build.version.emui", 20000, out emuiVersion))
                        {
                            const string cStartsWith = "EmotionUI_";
                            if (!String.IsNullOrEmpty(emuiVersion) && emuiVersion.StartsWith(cStartsWith, StringComparison.OrdinalIgnoreCase))
                            {
                                this.EmuiVersion = emuiVersion.Substring(cStartsWith.Length);
                            }
                        }
                    }

                    // SyncVersion advances once per parsed deviceinfo node, before OnChanged
                    // notifies listeners.
                    SyncVersion = SyncVersion + 1;
                    OnChanged(e);
                }
            }
            else
            {
                this.SyncState = SyncState.Error;
            }

            evt = e.ToSyncCompletedEventArgs(sender as IAsyncTask, device, this);
            OnLoaded(evt);
            if (e.UserState is SyncCompletedHandler)
            {
                ((SyncCompletedHandler)e.UserState)(this, evt);
            }
        }

        /// <summary>
        /// Returns whole megabytes with invariant formatting, dividing bytes by 1024 twice and
        /// dropping the remainder. For example, "2048KB" is 2097152 bytes and gives "2MB", and
        /// "3GB" gives "3072MB".
        /// </summary>
        String CapacityToMB(String value)
        {
            long capacity = ParseCapacityStr(value);
            return string.Format(NumberFormatInfo.InvariantInfo, "{0}MB", capacity / 1024 / 1024);
        }

        /// <summary>
        /// Reads an integer with a KB, MB or GB suffix in any case and returns bytes. Missing
        /// values, unsuffixed values and non-integers such as "1.5GB" return 0, which CapacityToMB
        /// shows as "0MB".
        /// </summary>
        long ParseCapacityStr(String value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                long cap;
                if (value.EndsWith("KB", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (long.TryParse(value.Substring(0, value.Length - 2), out cap))
                    {
                        return cap * 1024;
                    }
                }
                else if (value.EndsWith("MB", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (long.TryParse(value.Substring(0, value.Length - 2), out cap))
                    {
                        return cap * 1024 * 1024;
                    }
                }
                else if (value.EndsWith("GB", StringComparison.InvariantCultureIgnoreCase)
                    && long.TryParse(value.Substring(0, value.Length - 2), out cap))
                {
                    return cap * 1024 * 1024 * 1024;
                }
            }
            return 0;
        }

        /// <summary>
        /// Requires the connection's base info to be USB info, because the cast throws otherwise.
        /// </summary>
        public IDeviceNodeInfo DeviceNode
        {
            get
            {
                return ((IUSBDeviceBaseInfo)(device.Connection.DeviceInfo)).DeviceNode;
            }
        }

        public string PSN
        {
            get
            {
                return device.Connection.DeviceInfo.PSN;
            }
        }

        public override string CustomName
        {
            get
            {
                return base.CustomName;
            }
            // In USB mode the new name is also written as the friendly name of the device's WPD
            // object, when one can be created. The base value is set in every mode.
            set
            {
                if (device.Connection.Mode == DeviceConnectionMode.USB)
                {
                    IUSBDeviceBaseInfo deviceInfo = device.Connection.DeviceInfo as IUSBDeviceBaseInfo;
                    if (deviceInfo != null)
                    {
                        IDeviceNodeInfo wpdNodeInfo = deviceInfo.DeviceNode.WpdNode;
                        if (wpdNodeInfo != null)
                        {
                            WpdObject wpdObj = PortableDeviceHelper.CreateDevice(wpdNodeInfo.Id, deviceInfo.PSN);
                            if (wpdObj != null)
                            {
                                wpdObj.FriendlyName = value;
                            }
                        }
                    }
                }
                base.CustomName = value;
            }
        }

        public int MajorVersion
        {
            get
            {
                return OSVersionCode.Major;
            }
        }

        public int MinorVersion
        {
            get
            {
                return OSVersionCode.Minor;
            }
        }

        /// <summary>
        /// Maps the parsed major and minor version to a release code. Major 0 gives the same code
        /// as 2.2. Versions 2.0 and 2.1 give Eclair and higher 2.x minors give Gingerbread.
        /// Versions 4.1 to 4.3 give JellyBean and 4.4 and up give KitKat. Majors above 9 give
        /// Unknown.
        /// </summary>
        public AndroidVersionCode AndroidVersionCode
        {
            get
            {
                switch(MajorVersion)
                {
                    case 0: return AndroidVersionCode.Froyo;
                    case 1: 
                        switch (MinorVersion)
                        {
                            case 5: return AndroidVersionCode.Cupcake;
                            case 6: return AndroidVersionCode.Donut;
                            default: return AndroidVersionCode.First; 
                        }
                    case 2:
                        switch (MinorVersion)
                        {
                            case 0:
                            case 1: return AndroidVersionCode.Eclair;
                            case 2: return AndroidVersionCode.Froyo;
                            default: return AndroidVersionCode.Gingerbread;                                
                        }
                    case 3: return AndroidVersionCode.Honeycomb;
                    case 4: 
                        switch (MinorVersion)
                        {
                            case 0: return AndroidVersionCode.IceCreamSandwich;
                            case 1:
                            case 2:
                            case 3: return AndroidVersionCode.JellyBean;
                            default: return AndroidVersionCode.KitKat;
                        }
                    case 5: return AndroidVersionCode.Lollipop;
                    case 6: return AndroidVersionCode.Marshmallow;
                    case 7: return AndroidVersionCode.Nougat;
                    case 8: return AndroidVersionCode.Oreo;
                    case 9: return AndroidVersionCode.Pie;
                       
                    default:
                        return AndroidVersionCode.Unknown;
                }
            }
            // Writes a representative OSVersion string only, and OSVersionCode is not updated
            // here. Codes without a case, such as Unknown, leave OSVersion unchanged.
            internal set
            {
                switch (value)
                {
                    case AndroidVersionCode.PetitFour: this.OSVersion = "1.1"; break;
                    case AndroidVersionCode.Cupcake: this.OSVersion = "1.5"; break;
                    case AndroidVersionCode.Donut: this.OSVersion = "1.6"; break;
                    case AndroidVersionCode.Eclair: this.OSVersion = "2.1"; break;
                    case AndroidVersionCode.Froyo: this.OSVersion = "2.2"; break;
                    case AndroidVersionCode.Gingerbread: this.OSVersion = "2.3"; break;
                    case AndroidVersionCode.Honeycomb: this.OSVersion = "3.0"; break;
                    case AndroidVersionCode.IceCreamSandwich: this.OSVersion = "4.0"; break;
                    case AndroidVersionCode.JellyBean: this.OSVersion = "4.1"; break;
                    case AndroidVersionCode.KitKat: this.OSVersion = "4.4"; break;                    
                    case AndroidVersionCode.Lollipop: this.OSVersion = "5.0"; break;
                    case AndroidVersionCode.Marshmallow: this.OSVersion = "6.0"; break;
                    case AndroidVersionCode.Nougat: this.OSVersion = "7.0"; break;
                    case AndroidVersionCode.Oreo: this.OSVersion = "8.0"; break;
                    case AndroidVersionCode.Pie: this.OSVersion = "9.0"; break;
                }
            }
        }

        public string GoogleAccount { get; set; }

        public String AndroidId
        {
            get { return GetDictString("AndroidId", String.Empty); }
            set { dict["AndroidId"] = value; }
        }

        public string Processor
        {
            get { return GetDictString("Processor", String.Empty); }
            set { this.dict["Processor"] = value; }
        }

        public string MemoryCapacity
        {
            get { return GetDictString("MemoryCapacity", String.Empty); }
            set { dict["MemoryCapacity"] = value; }
        }

        public string AvailableMemory
        {
            get { return GetDictString("AvailableMemory", String.Empty); }
            set { dict["AvailableMemory"] = value; }
        }

        public string DaemonVersion
        {
            get { return GetDictString("DaemonVersion", String.Empty); }
            set { dict["DaemonVersion"] = value; }
        }

        public string EmuiVersion
        {
            get { return GetDictString("EmuiVersion", String.Empty); }
            set { dict["EmuiVersion"] = value; }
        }

        /// <summary>
        /// Parses EmuiVersion, and an empty or malformed value yields version 0.0 instead of
        /// throwing.
        /// </summary>
        public Version EmuiVersionCode
        {
            get
            {
                try
                {
                    return new Version(this.EmuiVersion);
                }
                catch
                {
                    return new Version();
                }
            }
        }

        public bool Haspermanent { get; private set; }

        public ScreenRotation ScreenRotation { get; private set; }

        public bool IsNotifySeviceRuning { get; private set; }

        /// <summary>
        /// True when the connection's manufacturer contains a fixed name in any case, so longer
        /// manufacturer strings still match.
        /// </summary>
        public bool IsSamsung
        {
            get 
            { 
                String manufacturer = this.device.Connection.DeviceInfo.Manufacturer;
                return !String.IsNullOrEmpty(manufacturer)
                    && manufacturer.IndexOf("SAMSUNG", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// 屏幕状态发生改变时发生的消息
        /// </summary>
        public event ScreenStatusChangedEventHandler ScreenStatusChanged;

        /// <summary>
        /// Asks the daemon for the screen rotation. Only a successful response with a rotation node
        /// updates ScreenRotation, by casting the raw value.
        /// </summary>
        public IAsyncTask CheckScreenRotation(SyncCompletedHandler completed, object userState)
        {
            return device.Session.SendIQPacket(
                new IQPacket(IQPacketType.get, new DeviceInfoQuery(MediaAction.screen)),
                OnloadScreenRotation, completed, userState);

        }

        private void OnloadScreenRotation(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                DeviceScreenRotation resp = e.GetResponse<DeviceScreenRotation>();
                if (resp != null && resp.screenRotation != null)
                {
                    this.ScreenRotation = (ScreenRotation)resp.screenRotation.rotation;
                }
            }
        }

        /// <summary>
        /// Asks whether the notification service is running. A response sets the flag, but unlike
        /// the push handler, no event is raised.
        /// </summary>
        public IAsyncTask CheckNotifySevice(SyncCompletedHandler completed, object userState)
        {
            return device.Session.SendIQPacket(
                new IQPacket(IQPacketType.get, new NotifyQuery(NotifyAction.isrunning)),
                OnCheckNotifySevice, completed, userState);
        }
        private void OnCheckNotifySevice(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                NotifyResponse resp = e.GetResponse<NotifyResponse>();
                this.IsNotifySeviceRuning = resp.isrunning;
            }
        }

        /// <summary>
        /// Sends the jump request with no response handler, so only the completion callback sees
        /// the result.
        /// </summary>
        public IAsyncTask OpenNotifyView(SyncCompletedHandler completed, object userState)
        {
            return device.Session.SendIQPacket(
                new IQPacket(IQPacketType.get, new NotifyQuery(NotifyAction.appjump)),
                null, completed, userState);
        }
        public event EventHandler NotifySeviceStatusChanged;
    }
}
