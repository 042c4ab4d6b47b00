namespace ZALRELIN.Device.WinPhone {
    using System;
    using System.Drawing;
    using System.Reflection;
    /// <summary>
    /// 手机信息域
    /// </summary>
    [Obfuscation]
    public class DeviceInfoField {
        /// <summary>
        /// 设备显示名称
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// 用户自定义名称
        /// </summary>
        public string CustomName { get; set; }
        /// <summary>
        /// 设备昵称
        /// </summary>
        public string Alias { get; set; }
        /// <summary>
        /// 所属厂商
        /// </summary>
        public string Manufacturer { get; set; }
        /// <summary>
        /// 商品品牌
        /// </summary>
        public string Brand { get; set; }
        /// <summary>
        /// 型号
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// 运营商
        /// </summary>
        public string Carrier { get; set; }
        /// <summary>
        /// 号码
        /// </summary>
        public string PhoneNumber { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Wifi地址
        /// </summary>
        public string WiFiAddress { get; set; }
        /// <summary>
        /// IMEI
        /// </summary>
        public string IMEI { get; set; }
        /// <summary>
        /// IMSI
        /// </summary>
        public string IMSI { get; set; }
        /// <summary>
        /// 操作系统
        /// </summary>
        public MobilePlatformID OSPlatform { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        public string OSVersion { get; set; }
        /// <summary>
        /// 版本代号
        /// </summary>
        public string OSVersionCode { get; set; }
        /// <summary>
        /// 固件版本
        /// </summary>
        public string FirmwareVersion { get; set; }
        /// <summary>
        /// 屏幕尺寸
        /// </summary>
        public Size ScreenSize { get; set; }
        /// <summary>
        /// 默认语言
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// 默认国家\地区
        /// </summary>   
        public string Country { get; set; }
        /// <summary>
        /// 基带版本
        /// </summary>
        public string Baseband { get; set; }
        /// <summary>
        /// Bootloader
        /// </summary>
        public string Bootloader { get; set; }
        /// <summary>
        /// 电量
        /// </summary>
        public string BatteryLevel { get; set; }
        /// <summary>
        /// 是否ROOT
        /// </summary>
        public Boolean HasRoot { get; set; }
        /// <summary>
        /// 时区
        /// </summary>
        public string TimeZone { get; set; }
        /// <summary>
        /// 本地化
        /// </summary>
        public string Locale { get; set; }


    }
}
