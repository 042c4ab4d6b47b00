using System;
using System.Drawing;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 从手机读取的设备信息的基类。文字类的值保存在 dict 中（子类在 InitDict 中加入自己的键），
    /// 所以 DeviceInfoDict 列出设备报告的全部键值；开始时取连接检测到的基础信息。
    /// </summary>
    public abstract class DeviceInfo : IDeviceInfo
    {
        protected IDeviceBaseInfo baseInfo;
        protected DeviceInfoDictionary dict;

        private SyncState syncState;
        private int syncVersion;
        private string customName;
        private MobilePlatformID osPlatform;
        private Version osVersionCode;
        private Size screenSize;
        private bool hasRoot;
        private BatteryStatus batteryStatus;

        public event EventHandler Changed;
        public event SyncCompletedHandler Loaded;
        public event BatteryNotifyEventHandler BatteryNotification;

        protected DeviceInfo(IDeviceBaseInfo baseInfo)
        {
            this.baseInfo = baseInfo;
            this.dict = new DeviceInfoDictionary();
            this.InitDict();
            if (baseInfo != null)
            {
                this.LoadBaseInfo(baseInfo);
            }
        }

        /// <summary>
        /// 加入子类自己的键（dict.Add）；基类的属性按需写入，不要求预先存在。
        /// </summary>
        protected virtual void InitDict()
        {
        }

        /// <summary>
        /// 取连接检测到的厂商、品牌、型号、别名、平台，以及作为 IMEI 的设备序列号；空值不覆盖。
        /// </summary>
        public virtual void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            if (!string.IsNullOrEmpty(baseInfo.Manufacturer))
            {
                this.Manufacturer = baseInfo.Manufacturer;
            }
            if (!string.IsNullOrEmpty(baseInfo.Brand))
            {
                this.Brand = baseInfo.Brand;
            }
            if (!string.IsNullOrEmpty(baseInfo.Model))
            {
                this.Model = baseInfo.Model;
            }
            if (!string.IsNullOrEmpty(baseInfo.Alias))
            {
                this.Alias = baseInfo.Alias;
            }
            if (baseInfo.OSPlatform != MobilePlatformID.Unknown)
            {
                this.OSPlatform = baseInfo.OSPlatform;
            }
            if (!string.IsNullOrEmpty(baseInfo.PSN))
            {
                this.IMEI = baseInfo.PSN;
            }
        }

        public abstract IAsyncTask Load(SyncCompletedHandler callback, object userState);

        protected virtual void OnChanged(EventArgs e)
        {
            EventHandler handler = this.Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnLoaded(SyncCompletedEventArgs e)
        {
            SyncCompletedHandler handler = this.Loaded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnBatteryNotification(BatteryNotifyEventArgs e)
        {
            BatteryNotifyEventHandler handler = this.BatteryNotification;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected string GetDictString(string key, string defaultValue)
        {
            object value;
            if (this.dict.TryGetValue(key, out value) && value != null)
            {
                return value.ToString();
            }
            return defaultValue;
        }

        protected bool GetDictBool(string key, bool defaultValue)
        {
            object value;
            if (this.dict.TryGetValue(key, out value) && value != null)
            {
                if (value is bool)
                {
                    return (bool)value;
                }
                bool result;
                if (bool.TryParse(value.ToString(), out result))
                {
                    return result;
                }
            }
            return defaultValue;
        }

        #region IMobileReadSync

        public SyncState SyncState
        {
            get { return this.syncState; }
            protected set { this.syncState = value; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
            protected set { this.syncVersion = value; }
        }

        public virtual MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        #endregion

        #region IDeviceInfo

        /// <summary>
        /// 连接所见的设备标识。
        /// </summary>
        public string Id
        {
            get { return this.baseInfo != null ? this.baseInfo.Id : null; }
        }

        /// <summary>
        /// 用户给的名称；没有时为连接的显示名称，再没有时为型号。
        /// </summary>
        public string DisplayName
        {
            get
            {
                string name = this.CustomName;
                if (string.IsNullOrEmpty(name) && this.baseInfo != null)
                {
                    name = this.baseInfo.DisplayName;
                }
                return string.IsNullOrEmpty(name) ? this.Model : name;
            }
        }

        /// <summary>
        /// 用户给设备的名称；改变时触发 Changed。
        /// </summary>
        public virtual string CustomName
        {
            get { return this.customName; }
            set
            {
                if (value != this.customName)
                {
                    this.customName = value;
                    this.OnChanged(EventArgs.Empty);
                }
            }
        }

        public string Manufacturer
        {
            get { return this.GetDictString("Manufacturer", string.Empty); }
            protected set { this.dict["Manufacturer"] = value; }
        }

        public string Brand
        {
            get { return this.GetDictString("Brand", string.Empty); }
            protected set { this.dict["Brand"] = value; }
        }

        public string Model
        {
            get { return this.GetDictString("Model", string.Empty); }
            protected set { this.dict["Model"] = value; }
        }

        public string Alias
        {
            get { return this.GetDictString("Alias", string.Empty); }
            protected set { this.dict["Alias"] = value; }
        }

        public string Carrier
        {
            get { return this.GetDictString("Carrier", string.Empty); }
            protected set { this.dict["Carrier"] = value; }
        }

        public string PhoneNumber
        {
            get { return this.GetDictString("PhoneNumber", string.Empty); }
            protected set { this.dict["PhoneNumber"] = value; }
        }

        public string SerialNumber
        {
            get { return this.GetDictString("SerialNumber", string.Empty); }
            protected set { this.dict["SerialNumber"] = value; }
        }

        public string IMEI
        {
            get { return this.GetDictString("IMEI", string.Empty); }
            protected set { this.dict["IMEI"] = value; }
        }

        public string IMSI
        {
            get { return this.GetDictString("IMSI", string.Empty); }
            protected set { this.dict["IMSI"] = value; }
        }

        public string WiFiAddress
        {
            get { return this.GetDictString("WiFiAddress", string.Empty); }
            protected set { this.dict["WiFiAddress"] = value; }
        }

        public MobilePlatformID OSPlatform
        {
            get { return this.osPlatform; }
            protected set { this.osPlatform = value; }
        }

        public string OSVersion
        {
            get { return this.GetDictString("OSVersion", string.Empty); }
            protected set { this.dict["OSVersion"] = value; }
        }

        public Version OSVersionCode
        {
            get { return this.osVersionCode; }
            protected set { this.osVersionCode = value; }
        }

        public string FirmwareVersion
        {
            get { return this.GetDictString("FirmwareVersion", string.Empty); }
            protected set { this.dict["FirmwareVersion"] = value; }
        }

        public string Baseband
        {
            get { return this.GetDictString("BaseBand", string.Empty); }
            protected set { this.dict["BaseBand"] = value; }
        }

        public string Bootloader
        {
            get { return this.GetDictString("BootLoader", string.Empty); }
            protected set { this.dict["BootLoader"] = value; }
        }

        public string Language
        {
            get { return this.GetDictString("Language", string.Empty); }
            protected set { this.dict["Language"] = value; }
        }

        public string Country
        {
            get { return this.GetDictString("Country", string.Empty); }
            protected set { this.dict["Country"] = value; }
        }

        public string Locale
        {
            get { return this.GetDictString("Locale", string.Empty); }
            protected set { this.dict["Locale"] = value; }
        }

        public string TimeZone
        {
            get { return this.GetDictString("TimeZone", string.Empty); }
            protected set { this.dict["TimeZone"] = value; }
        }

        public string BatteryLevel
        {
            get { return this.GetDictString("BatteryLevel", string.Empty); }
            protected set { this.dict["BatteryLevel"] = value; }
        }

        public BatteryStatus BatteryStatus
        {
            get { return this.batteryStatus; }
            protected set { this.batteryStatus = value; }
        }

        public Size ScreenSize
        {
            get { return this.screenSize; }
            protected set { this.screenSize = value; }
        }

        public bool HasRoot
        {
            get { return this.hasRoot; }
            protected set { this.hasRoot = value; }
        }

        public IDeviceInfoDictionary DeviceInfoDict
        {
            get { return this.dict; }
        }

        #endregion
    }
}
