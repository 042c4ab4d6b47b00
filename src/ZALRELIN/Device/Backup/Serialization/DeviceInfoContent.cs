using System;
using System.Drawing;
using System.Reflection;

using ZALRELIN.Common;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Public, unlike the other records, and uses properties rather than fields; XmlSerializer
    /// handles both as long as each has a public getter and setter.
    /// </summary>
    public class DeviceInfoContent
    {
        [Obfuscation]
        public string Id { get; set; }
        [Obfuscation]
        public string DisplayName { get; set; }
        [Obfuscation]
        public string CustomName { get; set; }
        [Obfuscation]
        public string Manufacturer { get; set; }
        [Obfuscation]
        public string Brand { get; set; }
        [Obfuscation]
        public string Model { get; set; }
        [Obfuscation]
        public string Carrier { get; set; }
        [Obfuscation]
        public string PhoneNumber { get; set; }
        [Obfuscation]
        public string SerialNumber { get; set; }
        [Obfuscation]
        public string WiFiAddress { get; set; }
        [Obfuscation]
        public string IMEI { get; set; }
        [Obfuscation]
        public string IMSI { get; set; }
        [Obfuscation]
        public MobilePlatformID OSPlatform { get; set; }
        [Obfuscation]
        public string OSVersion { get; set; }
        [Obfuscation]
        public string OSVersionCode { get; set; }
        [Obfuscation]
        public string FirmwareVersion { get; set; }
        /// <summary>
        /// Size is written as its Width and Height members.
        /// </summary>
        [Obfuscation]
        public Size ScreenSize { get; set; }
        [Obfuscation]
        public string Language { get; set; }
        [Obfuscation]
        public string Locale { get; set; }
        [Obfuscation]
        public string Country { get; set; }
        [Obfuscation]
        public string Baseband { get; set; }
        [Obfuscation]
        public string Bootloader { get; set; }
        /// <summary>
        /// Kept as text, so no range or unit is enforced here.
        /// </summary>
        [Obfuscation]
        public string BatteryLevel { get; set; }
        [Obfuscation]
        public bool HasRoot { get; set; }
        [Obfuscation]
        public string TimeZone { get; set; }
        /// <summary>
        /// DateTime is written with whatever Kind it holds, and reading it back restores that Kind,
        /// so local and UTC values stay apart.
        /// </summary>
        [Obfuscation]
        public DateTime CreationTime { get; set; }
        [Obfuscation]
        public DateTime LastWriteTime { get; set; }
    }
}
