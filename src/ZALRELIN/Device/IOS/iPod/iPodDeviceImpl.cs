using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.iPod
{
    /// <summary>
    /// An iPod mounted as a disk at DevicePath. What it is comes from the files the player keeps
    /// about itself: iPod_Control/Device/SysInfo ("key: value" lines) and SysInfoExtended (a
    /// property list). Its name is the name of the library's master playlist, as on the player.
    /// </summary>
    internal class iPodDevice : IDevice
    {
        private const string SYSINFO_PATH = @"iPod_Control/Device/SysInfo";
        private const string SYSINFO_EXTENDED_PATH = @"iPod_Control/Device/SysInfoExtended";

        private readonly string devicePath;
        private readonly string modelName;
        private readonly string serial;
        private readonly object valueLock = new object();
        private readonly Dictionary<string, string> sysInfo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private NSDictionary sysInfoExtended = new NSDictionary();
        private readonly string controlFolder = "iPod_Control";
        private IFileSystem fileSystem;
        private MediaDB mediaDB;
        private readonly ZALRELIN.Device.IOS.Protocols.AMDevice phone;

        /// <summary>
        /// FireWire GUID of the player, the key of its hash58 database checksum.
        /// </summary>
        internal string _firewireId = string.Empty;

        /// <summary>
        /// Checksum the player expects on its database: 0 none, 1 hash58, 2 hash72, 3 hashAB.
        /// </summary>
        internal int m_nHashType;

        /// <param name="devicePath">The root folder of the mounted player.</param>
        /// <param name="productType">The model name (for example "iPod nano 5G"), which decides
        /// the database format; empty to take the model number from SysInfo.</param>
        /// <param name="serial">The USB serial number, or empty.</param>
        public iPodDevice(string devicePath, string productType, string serial)
        {
            if (string.IsNullOrEmpty(devicePath))
                throw new ArgumentNullException("devicePath");
            this.devicePath = devicePath;
            this.modelName = productType ?? string.Empty;
            this.serial = serial ?? string.Empty;
            LoadInfo();
        }

        /// <summary>
        /// An iOS device (phone) whose files are reached through fileSystem (AFC) rather than a
        /// mounted drive, its library kept in controlFolder ("iTunes_Control"); the values of a
        /// named domain are the phone's own (lockdown).
        /// </summary>
        public iPodDevice(string devicePath, string productType, string serial, IFileSystem fileSystem, string controlFolder, ZALRELIN.Device.IOS.Protocols.AMDevice phone)
            : this(devicePath, productType, serial)
        {
            this.fileSystem = fileSystem;
            this.controlFolder = controlFolder;
            this.phone = phone;
        }

        /// <summary>
        /// An iPod has no device handle; the information is read again from its files.
        /// </summary>
        public void Reload(IntPtr handle)
        {
            LoadInfo();
        }

        public bool Connect()
        {
            if (!Directory.Exists(devicePath))
            {
                return false;
            }
            LoadInfo();
            return true;
        }

        public bool DisConnect()
        {
            if (mediaDB != null)
            {
                mediaDB.Dispose();
                mediaDB = null;
            }
            return true;
        }

        public void LoadInfo()
        {
            lock (valueLock)
            {
                sysInfo.Clear();
                string sysInfoPath = Path.Combine(devicePath, SYSINFO_PATH.Replace('/', Path.DirectorySeparatorChar));
                if (File.Exists(sysInfoPath))
                {
                    try
                    {
                        foreach (string line in File.ReadAllLines(sysInfoPath))
                        {
                            int colon = line.IndexOf(':');
                            if (colon > 0)
                            {
                                sysInfo[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("iPodDevice read SysInfo failed: " + ex.Message, LogLevel.Error);
                    }
                }

                sysInfoExtended = new NSDictionary();
                string extendedPath = Path.Combine(devicePath, SYSINFO_EXTENDED_PATH.Replace('/', Path.DirectorySeparatorChar));
                if (File.Exists(extendedPath))
                {
                    try
                    {
                        sysInfoExtended = NSDictionary.FromFile(extendedPath) ?? new NSDictionary();
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("iPodDevice read SysInfoExtended failed: " + ex.Message, LogLevel.Error);
                    }
                }

                _firewireId = NormalizeGuid(FirstValue("FireWireGUID", "FirewireGuid"));
                // SysInfoExtended's DBVersion gives the checksum: 2 hash58, 3 hash72, 4 hashAB.
                int dbVersion;
                int.TryParse(FirstValue("DBVersion"), out dbVersion);
                m_nHashType = dbVersion >= 2 && dbVersion <= 4 ? dbVersion - 1 : 0;
            }
        }

        /// <summary>
        /// Serialises access to the values between BeginCopyValue and EndCopyValue.
        /// </summary>
        public void BeginCopyValue()
        {
            Monitor.Enter(valueLock);
        }

        public void EndCopyValue()
        {
            Monitor.Exit(valueLock);
        }

        /// <summary>
        /// The values of a domain: the empty domain gives the player's identity; a named domain of
        /// an iOS device is read from the device, and an iPod's "com.apple.disk_usage" gives the
        /// size and free space of its disk. Other domains give null.
        /// </summary>
        public NSDictionary CopyValue(string domain)
        {
            lock (valueLock)
            {
                if (string.IsNullOrEmpty(domain))
                {
                    NSDictionary dict = new NSDictionary();
                    dict["DeviceName"] = DeviceName;
                    dict["DeviceClass"] = DeviceClass;
                    dict["ProductType"] = ProductType;
                    dict["SerialNumber"] = SerialNumber;
                    dict["UniqueDeviceID"] = UDID;
                    dict["FirmwareVersion"] = BuiltVersion;
                    dict["BuildVersion"] = BuiltVersion;
                    string modelNumber = FirstValue("ModelNumStr");
                    if (!string.IsNullOrEmpty(modelNumber))
                    {
                        dict["ModelNumber"] = modelNumber;
                    }
                    return dict;
                }
                if (phone != null)
                {
                    return phone.GetDictValueWithSession(domain);
                }
                if (domain == "com.apple.disk_usage")
                {
                    DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(devicePath)));
                    NSDictionary dict = new NSDictionary();
                    dict["TotalDiskCapacity"] = drive.TotalSize;
                    dict["TotalDataCapacity"] = drive.TotalSize;
                    dict["TotalDataAvailable"] = drive.AvailableFreeSpace;
                    return dict;
                }
                return null;
            }
        }

        public string UDID
        {
            get
            {
                if (!string.IsNullOrEmpty(serial))
                {
                    return serial;
                }
                return _firewireId;
            }
        }

        public string FirewireId
        {
            get { return _firewireId; }
        }

        /// <summary>
        /// The name of the library's master playlist; renaming the player renames it.
        /// </summary>
        public string DeviceName
        {
            get
            {
                string name;
                if (MediaDBCore.GetDefaultplaylistName(out name) && !string.IsNullOrEmpty(name))
                {
                    return name;
                }
                return ProductType;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    MediaDBCore.SetDefaultplaylistName(value);
                }
            }
        }

        public string DeviceClass
        {
            get { return "iPod"; }
        }

        /// <summary>
        /// The model name given by the connection, else the model number from SysInfo.
        /// </summary>
        public string ProductType
        {
            get
            {
                if (!string.IsNullOrEmpty(modelName))
                {
                    return modelName;
                }
                return FirstValue("ModelNumStr");
            }
        }

        public string Product
        {
            get { return "iPod"; }
        }

        public int ProductMajor
        {
            get { return FamilyId; }
        }

        public int ProductMinor
        {
            get
            {
                int value;
                int.TryParse(FirstValue("UpdaterFamilyID"), out value);
                return value;
            }
        }

        public string SerialNumber
        {
            get
            {
                string value = FirstValue("SerialNumber", "pszSerialNumber");
                return string.IsNullOrEmpty(value) ? serial : value;
            }
        }

        /// <summary>
        /// The visible firmware version, for example "1.0.2"; null when the player doesn't say.
        /// </summary>
        public Version OSVersion
        {
            get
            {
                string text = FirstValue("VisibleBuildID", "visibleBuildID");
                Version version;
                if (!string.IsNullOrEmpty(text) && Version.TryParse(text.Split(' ')[0], out version))
                {
                    return version;
                }
                return null;
            }
        }

        public bool Jailbreaked
        {
            get { return false; }
        }

        public string DevicePath
        {
            get { return devicePath; }
        }

        public string BuiltVersion
        {
            get { return FirstValue("BuildID", "buildID"); }
        }

        /// <summary>
        /// An iPod has no modem, so no IMEI.
        /// </summary>
        public string IMEI
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// SysInfoExtended's FamilyID, 0 when unknown.
        /// </summary>
        public int FamilyId
        {
            get
            {
                int value;
                int.TryParse(FirstValue("FamilyID"), out value);
                return value;
            }
        }

        IFileSystem IDevice.FileSystem
        {
            get { return FileSystem; }
        }

        /// <summary>
        /// The folder of the device root that holds the library, its music and artwork.
        /// </summary>
        public string ControlFolder
        {
            get { return controlFolder; }
        }

        public IFileSystem FileSystem
        {
            get
            {
                if (fileSystem == null)
                {
                    fileSystem = new iPodFileSystem(this);
                }
                return fileSystem;
            }
        }

        IMediaDB IDevice.MediaDB
        {
            get { return MediaDBCore; }
        }

        public MediaDB MediaDBCore
        {
            get
            {
                if (mediaDB == null)
                {
                    mediaDB = new MediaDB(this);
                }
                return mediaDB;
            }
        }

        /// <summary>
        /// The number of songs and videos in the library.
        /// </summary>
        public NSDictionary DataStatistics
        {
            get
            {
                NSDictionary dict = new NSDictionary();
                int count;
                if (MediaDBCore.GetMediaCount(out count, MediaDBCategoryType.Music))
                {
                    dict["Music"] = count;
                }
                if (MediaDBCore.GetMediaCount(out count, MediaDBCategoryType.Movie))
                {
                    dict["Video"] = count;
                }
                return dict;
            }
        }

        /// <summary>
        /// An iPod stores on its own memory only.
        /// </summary>
        public Capacitabilities Capacitabilities
        {
            get { return Capacitabilities.Memory; }
        }

        public void Dispose()
        {
            DisConnect();
            if (fileSystem != null)
            {
                fileSystem.Dispose();
                fileSystem = null;
            }
        }

        /// <summary>
        /// The first value found under any of the keys, in SysInfoExtended and then SysInfo.
        /// </summary>
        private string FirstValue(params string[] keys)
        {
            foreach (string key in keys)
            {
                object value;
                if (sysInfoExtended.TryGetValue(key, out value) && value != null)
                {
                    return value.ToString();
                }
                string text;
                if (sysInfo.TryGetValue(key, out text) && !string.IsNullOrEmpty(text))
                {
                    return text;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// "0x000A27001234ABCD" and "000A27001234ABCD" both give "000A27001234ABCD".
        /// </summary>
        private static string NormalizeGuid(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return string.Empty;
            }
            guid = guid.Trim();
            if (guid.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                guid = guid.Substring(2);
            }
            return guid.ToUpperInvariant();
        }
    }
}
