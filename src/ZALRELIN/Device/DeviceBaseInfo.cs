using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备连接的基础信息（标识、厂商、型号、平台、图标）。
    /// </summary>
    public interface IDeviceBaseInfo
    {
        event EventHandler Changed;

        string Id { get; }
        string PSN { get; }
        string Alias { get; }
        string Manufacturer { get; }
        string Brand { get; }
        string Model { get; }
        string FriendlyName { get; }
        string DisplayName { get; }
        MobilePlatformID OSPlatform { get; }
        DeviceWorkingMode WorkingMode { get; }
        Version OSVersion { get; }
        string SmallIcon { get; }
        string LargeIcon { get; set; }
        string[] AlternateImages { get; }
        bool IsUnknown { get; }
        string Address { get; }
        /// <summary>
        /// Whether the maker came from the device database or the device itself (not a USB string).
        /// </summary>
        bool ManufacturerDetected { get; }
        /// <summary>
        /// Whether the model came from the device database or the device itself.
        /// </summary>
        bool ModelDetected { get; }

        void BeginUpdate();
        void EndUpdate();
        void Refresh();
    }

    /// <summary>
    /// USB 设备的基础信息：带有设备节点和期望接口的查找。
    /// </summary>
    public interface IUSBDeviceBaseInfo : IDeviceBaseInfo
    {
        IDeviceNodeInfo DeviceNode { get; }
        DeviceDriverInstallState DriverInstallState { get; set; }
        DeviceNodeStatus ExpectInterfaceStatus { get; }
        bool HasWpdName { get; }
        ulong ECID { get; }
        string OriginalManufacturer { get; }
        string OriginalProduct { get; }

        void ChangeId(string newId);
        bool GetExpectInterfaceClassGuid(out Guid classGuid);
        IDeviceNodeInfo FindExpectInterface();
        IDeviceNodeInfo FindExpectInterfaceByClass();
        bool ContainsExpertInterface();
        bool ContainsExpertInterface(MobilePlatformID platform);
    }

    /// <summary>
    /// 设备基础信息。属性的改变在 BeginUpdate/EndUpdate 之间合并为一次 Changed 事件。
    /// </summary>
    public class DeviceBaseInfo : MarshalByRefObject, IDeviceBaseInfo, IMobileAssignable, IDisposable
    {
        private string id;
        private string psn;
        private string alias;
        private string manufacturer;
        private string brand;
        private string model;
        private string friendlyName;
        private string displayName;
        private MobilePlatformID osPlatform;
        private DeviceWorkingMode workingMode = DeviceWorkingMode.Normal;
        private Version osVersion;
        private string smallIcon;
        private string largeIcon;
        private string[] alternateImages;
        private bool isUnknown;
        private string address;
        private string daemonVersion;

        /// <summary>
        /// BeginUpdate 的嵌套层数。
        /// </summary>
        private int updateCount;
        /// <summary>
        /// 更新期间是否有属性改变。
        /// </summary>
        private bool changedInUpdate;
        private bool isDisposed;

        public event EventHandler Changed;

        public DeviceBaseInfo(string id)
            : this(id, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, MobilePlatformID.None, string.Empty, string.Empty, false)
        {
        }

        public DeviceBaseInfo(string id, string psn, string alias, string manufacturer, string brand, string model,
            MobilePlatformID osplatform, string smallIcon, string largeIcon, bool isUnknown)
        {
            this.id = id;
            this.psn = psn;
            this.alias = alias;
            this.manufacturer = manufacturer;
            this.brand = brand;
            this.model = model;
            this.osPlatform = osplatform;
            this.smallIcon = smallIcon;
            this.largeIcon = largeIcon;
            this.isUnknown = isUnknown;
            // Names given here come from the device database, so USB strings must not replace them.
            this.ManufacturerDetected = !string.IsNullOrEmpty(manufacturer);
            this.ModelDetected = !string.IsNullOrEmpty(model);
            this.InitNames();
        }

        ~DeviceBaseInfo()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                this.isDisposed = true;
                if (disposing)
                {
                    this.Changed = null;
                }
            }
        }

        /// <summary>
        /// 开始批量更新；Changed 推迟到最外层的 EndUpdate。
        /// </summary>
        public void BeginUpdate()
        {
            this.updateCount++;
        }

        /// <summary>
        /// 结束批量更新；最外层结束时，如有改变则触发一次 Changed。
        /// </summary>
        public void EndUpdate()
        {
            if (this.updateCount > 0)
            {
                this.updateCount--;
            }
            if (this.updateCount == 0 && this.changedInUpdate)
            {
                this.changedInUpdate = false;
                this.OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 重新计算派生的名称。子类在此刷新来自设备的信息。
        /// </summary>
        public virtual void Refresh()
        {
            this.InitNames();
        }

        /// <summary>
        /// 由别名、厂商和型号生成显示名称。
        /// </summary>
        protected virtual void InitNames()
        {
            string name;
            if (!string.IsNullOrEmpty(this.alias))
            {
                name = this.alias;
            }
            else
            {
                string maker = string.IsNullOrEmpty(this.brand) ? this.manufacturer : this.brand;
                maker = maker ?? string.Empty;
                string product = this.model ?? string.Empty;
                // A model that already starts with the maker is not prefixed again.
                if (maker.Length > 0 && !product.StartsWith(maker, StringComparison.OrdinalIgnoreCase))
                {
                    name = (maker + " " + product).Trim();
                }
                else
                {
                    name = product.Trim();
                }
            }
            this.SetField(ref this.displayName, name);
        }

        protected virtual void OnChanged(EventArgs e)
        {
            EventHandler handler = this.Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 标记已改变：更新期间推迟，否则立即触发 Changed。
        /// </summary>
        protected void NotifyChanged()
        {
            if (this.updateCount > 0)
            {
                this.changedInUpdate = true;
            }
            else
            {
                this.OnChanged(EventArgs.Empty);
            }
        }

        private bool SetField<T>(ref T field, T value)
        {
            if (object.Equals(field, value))
            {
                return false;
            }
            field = value;
            this.NotifyChanged();
            return true;
        }

        private void SetNameField(ref string field, string value)
        {
            if (this.SetField(ref field, value))
            {
                this.BeginUpdate();
                try
                {
                    this.InitNames();
                }
                finally
                {
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// 从另一个设备信息（通常是设备库中同型号的记录）复制型号信息。
        /// </summary>
        public virtual void Assign(object source)
        {
            IDeviceBaseInfo info = source as IDeviceBaseInfo;
            if (info == null)
            {
                return;
            }
            this.BeginUpdate();
            try
            {
                if (!string.IsNullOrEmpty(info.Alias)) this.Alias = info.Alias;
                if (!string.IsNullOrEmpty(info.Manufacturer))
                {
                    this.Manufacturer = info.Manufacturer;
                    this.ManufacturerDetected = true;
                }
                if (!string.IsNullOrEmpty(info.Brand)) this.Brand = info.Brand;
                if (!string.IsNullOrEmpty(info.Model))
                {
                    this.Model = info.Model;
                    this.ModelDetected = true;
                }
                if (!string.IsNullOrEmpty(info.SmallIcon)) this.SmallIcon = info.SmallIcon;
                if (!string.IsNullOrEmpty(info.LargeIcon)) this.LargeIcon = info.LargeIcon;
                if (this.OSPlatform == MobilePlatformID.None) this.OSPlatform = info.OSPlatform;
            }
            finally
            {
                this.EndUpdate();
            }
        }

        public override string ToString()
        {
            return this.DisplayName;
        }

        public string Id
        {
            get { return this.id; }
            protected set { this.SetField(ref this.id, value); }
        }

        /// <summary>
        /// 产品序列号。
        /// </summary>
        public string PSN
        {
            get { return this.psn; }
            set { this.SetField(ref this.psn, value); }
        }

        public string Alias
        {
            get { return this.alias; }
            set { this.SetNameField(ref this.alias, value); }
        }

        public string Manufacturer
        {
            get { return this.manufacturer; }
            set { this.SetNameField(ref this.manufacturer, value); }
        }

        public string Brand
        {
            get { return this.brand; }
            set { this.SetNameField(ref this.brand, value); }
        }

        public string Model
        {
            get { return this.model; }
            set { this.SetNameField(ref this.model, value); }
        }

        /// <summary>
        /// 系统给出的友好名称；设置后作为显示名称。
        /// </summary>
        public string FriendlyName
        {
            get { return this.friendlyName; }
            set { this.SetField(ref this.friendlyName, value); }
        }

        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.friendlyName))
                {
                    return this.friendlyName;
                }
                if (!string.IsNullOrEmpty(this.displayName))
                {
                    return this.displayName;
                }
                return this.id;
            }
        }

        /// <summary>
        /// 厂商是否已由设备库或设备自身给出（此后不再用 USB 字符串覆盖）。
        /// </summary>
        public bool ManufacturerDetected { get; set; }

        /// <summary>
        /// 型号是否已由设备库或设备自身给出。
        /// </summary>
        public bool ModelDetected { get; set; }

        /// <summary>
        /// USB 描述符中的原始厂商字符串。
        /// </summary>
        public string OriginalManufacturer { get; set; }

        /// <summary>
        /// USB 描述符中的原始产品字符串。
        /// </summary>
        public string OriginalProduct { get; set; }

        public MobilePlatformID OSPlatform
        {
            get { return this.osPlatform; }
            set { this.SetField(ref this.osPlatform, value); }
        }

        public DeviceWorkingMode WorkingMode
        {
            get { return this.workingMode; }
            set { this.SetField(ref this.workingMode, value); }
        }

        public Version OSVersion
        {
            get { return this.osVersion; }
            set { this.SetField(ref this.osVersion, value); }
        }

        public string SmallIcon
        {
            get { return this.smallIcon; }
            set { this.SetField(ref this.smallIcon, value); }
        }

        public string LargeIcon
        {
            get { return this.largeIcon; }
            set { this.SetField(ref this.largeIcon, value); }
        }

        /// <summary>
        /// 按设备颜色挑选的备选大图标。
        /// </summary>
        public string[] AlternateImages
        {
            get { return this.alternateImages; }
            set { this.SetField(ref this.alternateImages, value); }
        }

        /// <summary>
        /// 是否是设备库中没有的新设备。
        /// </summary>
        public bool IsUnknown
        {
            get { return this.isUnknown; }
            set { this.SetField(ref this.isUnknown, value); }
        }

        /// <summary>
        /// 无线连接的网络地址。
        /// </summary>
        public string Address
        {
            get { return this.address; }
            set { this.SetField(ref this.address, value); }
        }

        /// <summary>
        /// 设备端守护程序的版本。
        /// </summary>
        public string DaemonVersion
        {
            get { return this.daemonVersion; }
            set { this.SetField(ref this.daemonVersion, value); }
        }
    }
}
