using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DORLAVIO.Configuration;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// The program's settings, kept in its ini file and read through one section object per
    /// [section]. Every value is read from the file when asked for and written back when set;
    /// a missing key gives the default named at its property. The last configuration made is
    /// BaseConfig.Instance.
    /// </summary>
    public class BaseConfig : IniConfig
    {
        private static BaseConfig instance;
        protected static string myAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppName);

        protected SystemSection system;
        private readonly BackupSection backup;
        private readonly WorkingDirectorySection workingDirectory;
        private readonly DriversSection drivers;
        private readonly TransferSection transfer;
        private readonly ConverterSection converter;
        private readonly LoggerSection logger;

        public BaseConfig(string fileName, int productId, string productShortName, string productFullName)
            : base(fileName)
        {
            system = new SystemSection(this, productId, productShortName, productFullName);
            backup = new BackupSection(this);
            workingDirectory = new WorkingDirectorySection(this);
            drivers = new DriversSection(this);
            transfer = new TransferSection(this);
            converter = new ConverterSection(this);
            logger = new LoggerSection(this);
            instance = this;
        }

        public static BaseConfig Instance
        {
            get { return instance; }
        }

        private static string AppName
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly();
                return entry != null ? entry.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
            }
        }

        /// <summary>
        /// The folder the program's own files (ini, caches, logs) live in.
        /// </summary>
        public static string MyAppDataPath
        {
            get { return myAppDataPath; }
        }

        /// <summary>
        /// The folder the program was started from.
        /// </summary>
        public static string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// The folder the program's resources (skins, order page, customisation) are under.
        /// </summary>
        public static string AppResourcesPath
        {
            get { return AppPath; }
        }

        public SystemSection System
        {
            get { return system; }
        }

        public BackupSection Backup
        {
            get { return backup; }
        }

        public WorkingDirectorySection WorkingDirectory
        {
            get { return workingDirectory; }
        }

        public DriversSection Drivers
        {
            get { return drivers; }
        }

        public TransferSection Transfer
        {
            get { return transfer; }
        }

        public ConverterSection Converter
        {
            get { return converter; }
        }

        public LoggerSection Logger
        {
            get { return logger; }
        }

        /// <summary>
        /// Any [section] of the file by name.
        /// </summary>
        public ConfigSection GetSection(string sectionName)
        {
            return new ConfigSection(this, sectionName);
        }

        /// <summary>
        /// One [section] of the ini file.
        /// </summary>
        public class ConfigSection
        {
            private readonly BaseConfig config;
            private readonly string section;

            public ConfigSection(BaseConfig config, string section)
            {
                this.config = config;
                this.section = section;
            }

            public BaseConfig Config
            {
                get { return config; }
            }

            public string Section
            {
                get { return section; }
            }

            public string ReadValue(string key, string defaultValue)
            {
                return config.ReadValue(section, key, defaultValue);
            }

            public void WriteValue(string key, string value)
            {
                config.WriteValue(section, key, value);
            }

            public bool ReadBool(string key, bool defaultValue)
            {
                return config.ReadBool(section, key, defaultValue);
            }

            public void WriteBool(string key, bool value)
            {
                config.WriteBool(section, key, value);
            }

            public int ReadInt(string key, int defaultValue)
            {
                return config.ReadInt(section, key, defaultValue);
            }

            public void WriteInt(string key, int value)
            {
                config.WriteInt(section, key, value);
            }

            public DateTime ReadDateTime(string key, DateTime defaultValue)
            {
                return config.ReadDateTime(section, key, defaultValue);
            }

            public void WriteDateTime(string key, DateTime value)
            {
                config.WriteDateTime(section, key, value);
            }

            /// <summary>
            /// A list stored as one value, its items parted by '|'.
            /// </summary>
            protected string[] ReadList(string key, string[] defaultValue)
            {
                string value = ReadValue(key, null);
                if (string.IsNullOrEmpty(value))
                {
                    return defaultValue;
                }
                return value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            }

            protected void WriteList(string key, string[] value)
            {
                WriteValue(key, value == null ? string.Empty : string.Join("|", value));
            }

            /// <summary>
            /// A path under the program's data folder unless the file names another.
            /// </summary>
            protected string ReadPath(string key, params string[] defaultParts)
            {
                string value = ReadValue(key, null);
                if (string.IsNullOrEmpty(value))
                {
                    string path = MyAppDataPath;
                    foreach (string part in defaultParts)
                    {
                        path = Path.Combine(path, part);
                    }
                    return path;
                }
                return Environment.ExpandEnvironmentVariables(value);
            }
        }

        /// <summary>
        /// [System]: product, language, skin and the keys the program's archives use.
        /// </summary>
        public class SystemSection : ConfigSection
        {
            private readonly int defaultProductId;

            public SystemSection(BaseConfig config, int defaultProductId, string productShortName, string productFullName)
                : base(config, "System")
            {
                this.defaultProductId = defaultProductId;
            }

            public int ProductId
            {
                get { return ReadInt("ProductId", defaultProductId); }
                set { WriteInt("ProductId", value); }
            }

            /// <summary>
            /// ENG when not set.
            /// </summary>
            public string DefaultLanguage
            {
                get { return ReadValue("DefaultLanguage", "ENG"); }
                set { WriteValue("DefaultLanguage", value); }
            }

            public string DefaultSkin
            {
                get { return ReadValue("DefaultSkin", "Default"); }
            }

            public string DefaultEncryptKey
            {
                get { return ReadValue("DefaultEncryptKey", string.Empty); }
            }

            public string GeneralEncryptKey
            {
                get { return ReadValue("GeneralEncryptKey", string.Empty); }
            }
        }

        /// <summary>
        /// [Backup]: where backups go and where earlier ones were found.
        /// </summary>
        public class BackupSection : ConfigSection
        {
            public BackupSection(BaseConfig config)
                : base(config, "Backup")
            {
            }

            /// <summary>
            /// Backup under the program's data folder when not set.
            /// </summary>
            public string DefaultDirectory
            {
                get { return ReadPath("DefaultDirectory", "Backup"); }
            }

            /// <summary>
            /// The folders backups are kept in; the default directory alone when not set.
            /// </summary>
            public string[] BackupDirectories
            {
                get { return ReadList("BackupDirectories", new string[] { DefaultDirectory }); }
                set { WriteList("BackupDirectories", value); }
            }

            /// <summary>
            /// The folder last backed up to; the default directory when not set.
            /// </summary>
            public string LastestDirectory
            {
                get { return ReadValue("LastestDirectory", DefaultDirectory); }
                set { WriteValue("LastestDirectory", value); }
            }

            public string LastestDiretory
            {
                get { return LastestDirectory; }
                set { LastestDirectory = value; }
            }

            public string[] MobileGoBackupPath
            {
                get { return ReadList("MobileGoBackupPath", new string[0]); }
                set { WriteList("MobileGoBackupPath", value); }
            }

            public string BlackBerryBackupPath
            {
                get { return ReadValue("BlackBerryBackupPath", string.Empty); }
                set { WriteValue("BlackBerryBackupPath", value); }
            }

            public string[] SamsungBackupPath
            {
                get { return ReadList("SamsungBackupPath", new string[0]); }
                set { WriteList("SamsungBackupPath", value); }
            }

            /// <summary>
            /// Whether new backups are encrypted with the system's DefaultEncryptKey; off when not set.
            /// </summary>
            public bool IsEncryptBackupFile
            {
                get { return ReadBool("IsEncryptBackupFile", false); }
            }

            public string ApksInfoConfigPath
            {
                get { return ReadPath("ApksInfoConfigPath", "ApksInfo.xml"); }
            }

            public string ApksInfoURL
            {
                get { return ReadValue("ApksInfoURL", string.Empty); }
            }

            public string ApksInfoVersionURL
            {
                get { return ReadValue("ApksInfoVersionURL", string.Empty); }
            }
        }

        /// <summary>
        /// [WorkingDirectory]: cache folders.
        /// </summary>
        public class WorkingDirectorySection : ConfigSection
        {
            public WorkingDirectorySection(BaseConfig config)
                : base(config, "WorkingDirectory")
            {
            }

            public string iOSCachePath
            {
                get { return ReadPath("iOSCachePath", "Cache", "iOS"); }
            }

            public string TransferCachePath
            {
                get { return ReadPath("TransferCachePath", "Cache", "Transfer"); }
            }

            public string DeviceImageCachePath
            {
                get { return ReadPath("DeviceImageCachePath", "Cache", "DeviceImage"); }
            }

            /// <summary>
            /// The local file a download from url is cached as in folder: the MD5 of the url in
            /// hex, with the url's file extension. createFolder makes the folder when missing.
            /// </summary>
            public string GetCachedFileName(string folder, string url, bool createFolder)
            {
                if (createFolder && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                string hash;
                using (MD5 md5 = MD5.Create())
                {
                    byte[] digest = md5.ComputeHash(Encoding.UTF8.GetBytes(url ?? string.Empty));
                    StringBuilder sb = new StringBuilder(digest.Length * 2);
                    foreach (byte b in digest)
                    {
                        sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                    }
                    hash = sb.ToString();
                }
                string extension = string.Empty;
                Uri uri;
                string path = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.AbsolutePath : url;
                if (!string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0)
                {
                    extension = Path.GetExtension(path);
                }
                return Path.Combine(folder, hash + extension);
            }
        }

        /// <summary>
        /// [Drivers]: driver, daemon and device-name files, and where newer ones are fetched.
        /// </summary>
        public class DriversSection : ConfigSection
        {
            public DriversSection(BaseConfig config)
                : base(config, "Drivers")
            {
            }

            public string DriversPath { get { return ReadPath("DriversPath", "Drivers"); } }
            public string LocalDriversPath { get { return ReadPath("LocalDriversPath", "Drivers", "Local"); } }
            public string DriverInstallerPath { get { return ReadPath("DriverInstallerPath", "Drivers", "Installer"); } }
            public string DriverDbPath { get { return ReadPath("DriverDbPath", "Drivers", "Drivers.db"); } }
            public string TempDriverDbPath { get { return ReadPath("TempDriverDbPath", "Drivers", "Drivers.db.tmp"); } }
            public string OldDriverDbPath { get { return ReadPath("OldDriverDbPath", "Drivers", "Drivers.db.old"); } }
            public string DeviceHistoryPath { get { return ReadPath("DeviceHistoryPath", "DeviceHistory.db"); } }
            public string AppleiOSNamesPath { get { return ReadPath("AppleiOSNamesPath", "Drivers", "iOSNames.xml"); } }
            public string OldAppleiOSNamesPath { get { return ReadPath("OldAppleiOSNamesPath", "Drivers", "iOSNames.xml.old"); } }
            public string AppleWallpaperListPath { get { return ReadPath("AppleWallpaperListPath", "Drivers", "WallpaperList.xml"); } }
            public string AppleServicePath { get { return ReadValue("AppleServicePath", string.Empty); } }
            public string AppleUSBDriverFileName { get { return ReadValue("AppleUSBDriverFileName", string.Empty); } }
            public string GeneralAndroidUSBDriverFileName { get { return ReadValue("GeneralAndroidUSBDriverFileName", string.Empty); } }
            public string ADBPath { get { return ReadValue("ADBPath", "adb"); } }
            public string FastbootPath { get { return ReadValue("FastbootPath", "fastboot"); } }
            public string LocalDaemonDir { get { return ReadPath("LocalDaemonDir", "Daemon"); } }
            public string CommonDaemonDir { get { return ReadValue("CommonDaemonDir", Path.Combine(AppPath, "Daemon")); } }

            /// <summary>
            /// The Android daemon the program installs on phones (MGA or MGC); MGA when not set.
            /// </summary>
            public string AndroidDeamonType { get { return ReadValue("AndroidDeamonType", "MGA"); } }

            /// <summary>
            /// The key of the driver databases; empty (no key) when not set.
            /// </summary>
            public string PassWord { get { return ReadValue("PassWord", string.Empty); } }

            public string DriversDBUrl { get { return ReadValue("DriversDBUrl", string.Empty); } }
            public string DriverVersionURL { get { return ReadValue("DriverVersionURL", string.Empty); } }
            public string AppleiOSNamesUrl { get { return ReadValue("AppleiOSNamesUrl", string.Empty); } }
            public string AppleWallpaperListUrl { get { return ReadValue("AppleWallpaperListUrl", string.Empty); } }
            public string UploadNewDeviceInfoUrl { get { return ReadValue("UploadNewDeviceInfoUrl", string.Empty); } }
            public string SendUnknownDeviceUrl { get { return ReadValue("SendUnknownDeviceUrl", string.Empty); } }
            public bool AutoUpdateDriverDB { get { return ReadBool("AutoUpdateDriverDB", false); } }
            public bool InstallMGA { get { return ReadBool("InstallMGA", true); } }
            public bool WiFiUseMGA { get { return ReadBool("WiFiUseMGA", true); } }

            public bool HistoryTableAltered
            {
                get { return ReadBool("HistoryTableAltered", false); }
                set { WriteBool("HistoryTableAltered", value); }
            }
        }

        /// <summary>
        /// [Transfer]: how phone-to-phone transfers run.
        /// </summary>
        public class TransferSection : ConfigSection
        {
            public TransferSection(BaseConfig config)
                : base(config, "Transfer")
            {
            }

            /// <summary>
            /// How many content types are copied at once; at least 1, 1 when not set.
            /// </summary>
            public int MultiTypeParallelism
            {
                get { return Math.Max(1, ReadInt("MultiTypeParallelism", 1)); }
            }

            public bool NoClearCacheFilesOnCompleted
            {
                get { return ReadBool("NoClearCacheFilesOnCompleted", false); }
            }
        }

        /// <summary>
        /// [Converter]: media conversion defaults.
        /// </summary>
        public class ConverterSection : ConfigSection
        {
            public ConverterSection(BaseConfig config)
                : base(config, "Converter")
            {
            }

            public string DefaultVideoFormat { get { return ReadValue("DefaultVideoFormat", "mp4"); } }
            public string DefaultAudioFormat { get { return ReadValue("DefaultAudioFormat", "mp3"); } }
            public string OutputDir { get { return ReadPath("OutputDir", "Converted"); } }

            /// <summary>
            /// Low, Normal or High (by name or number); Normal when not set or unknown.
            /// </summary>
            public VideoQuality Quality
            {
                get
                {
                    VideoQuality quality;
                    if (Enum.TryParse(ReadValue("Quality", string.Empty), true, out quality) && Enum.IsDefined(typeof(VideoQuality), quality))
                    {
                        return quality;
                    }
                    return VideoQuality.Normal;
                }
            }
        }

        /// <summary>
        /// [Logger]: which extra logs are written; all off when not set.
        /// </summary>
        public class LoggerSection : ConfigSection
        {
            public LoggerSection(BaseConfig config)
                : base(config, "Logger")
            {
            }

            public bool AdbLog { get { return ReadBool("AdbLog", false); } }
            public bool SessionLog { get { return ReadBool("SessionLog", false); } }
            public bool DebugView { get { return ReadBool("DebugView", false); } }
            public bool TraceView { get { return ReadBool("TraceView", false); } }
        }
    }
}
