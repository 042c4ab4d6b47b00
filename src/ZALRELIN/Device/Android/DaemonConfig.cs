/*
 * Describes one Android daemon: its package, listen port, start and stop shell commands, APK file
 * name, download and version URLs, and where its APK lives locally and in the common directory.
 * Each config starts from built-in defaults for MGC or MGA and then takes overrides from the
 * BaseConfig section named after the daemon. Static instances for MGA, MGC and the configured
 * current daemon are built once, and an unknown daemon name gets a User config built on the MGC
 * defaults. The version objects are created lazily and cached per instance.
 */
using System;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// this class is for loading daemon config from file.
    /// data in the config file reflects the lastest support android daemon.
	/// </summary>
	internal class DaemonConfig
	{
		private const string MGCDaemonName = "MGC";
		private const string MGADaemonName = "MGA";
        private const string DefaultDaemonName = "MGC";
        
        public const string MGCDaemonPackageName = "com.syromex.mobilego.connector";
        public const string MGADaemonPackageName = "com.syromex.mobilego";

        #region static	
        /// <summary>
        /// MGA and MGC must stay declared above Current: static fields initialize in textual order,
        /// and GetConfig returns these two fields, which would still be null otherwise.
        /// </summary>
        public static readonly DaemonConfig MGA = FromConfig(DaemonType.MGA);
        public static readonly DaemonConfig MGC = FromConfig(DaemonType.MGC);
        public static readonly DaemonConfig Current = GetConfig(BaseConfig.Instance.Drivers.AndroidDeamonType);

        /// <summary>
        /// User is set only by GetConfig for the first unrecognized daemon name, and UserDaemonName
        /// records that name for FromConfig(DaemonType.User).
        /// </summary>
        public static DaemonConfig User;
        private static string UserDaemonName;

		protected DaemonConfig()
		{
		}

		public static DaemonConfig FromConfig()
		{
			return FromConfig(BaseConfig.Instance.Drivers.AndroidDeamonType);
		}

        private static DaemonConfig GetConfig(string daemonName)
        {
            // Matching is case-insensitive through SafeToUpper; null, empty and "MGC" all select
            // the shared MGC instance rather than building a new one.
            switch (StringUtils.SafeToUpper(daemonName))
            {
                case null:
                case "":
                case MGCDaemonName:
                    return MGC;
                case MGADaemonName:
                    return MGA;
            }
            // Only the first unknown name creates User; a later call with a different unknown name
            // returns that same earlier config.
            if (User == null && !String.IsNullOrEmpty(daemonName))
            {
                UserDaemonName = daemonName;
                User = FromConfig(daemonName);
            }
            return User;
        }

        public static DaemonConfig FromConfig(DaemonType type)
        {
            string daemonName;
            switch (type)
            {
                case DaemonType.MGC:
                    daemonName = MGCDaemonName;
                    break;
                case DaemonType.MGA:
                    daemonName = MGADaemonName;
                    break;
                case DaemonType.User:
                    // UserDaemonName is null until GetConfig has seen an unknown name, and a null
                    // name falls back to the MGC defaults and the MGC section below.
                    daemonName = UserDaemonName;
                    break;
                default:
                    daemonName = MGCDaemonName;
                    break;
            }
            return FromConfig(daemonName);
        }

        private static DaemonConfig FromConfig(string daemonName)
		{
			DaemonConfig config = new DaemonConfig();
			// needUpdate defaults to true, and only a needupdate entry in the section can turn it
			// off.
			config.needUpdate = true;

            switch (StringUtils.SafeToUpper(daemonName))
            {
                case MGCDaemonName:
                default:
                    // A null or empty name is replaced so the section lookup reads the MGC
                    // section; any other unknown name keeps its own section while starting from
                    // the MGC defaults.
                    if (String.IsNullOrEmpty(daemonName))
                    {
                        daemonName = MGCDaemonName;
                    }
                    config.daemonType = DaemonType.MGC;
                    config.listenPort = 7867;
                    config.packageName = MGCDaemonPackageName;
                    config.fileName = "MGDaemon.apk";
                    config.startCommand = "shell am start -a syromex.intent.action.connect";
                    config.startWindow = String.Empty; // no need restart a new process.
                    config.stopCommand = "shell am start -a syromex.intent.action.stopDaemon";
                    config.downloadUrl = "http://daemon-download.example/Daemon/MobileGoConnector.apk";
                    config.versionUrl = "http://daemon-api.example/Daemon/GetMGCVersion.json";
                    break;
                case MGADaemonName:
                    config.daemonType = DaemonType.MGA;
                    config.listenPort = 7767;
                    config.packageName = MGADaemonPackageName;
                    config.fileName = "AndroidDaemon.apk";
                    config.startCommand = "shell am start -n com.syromex.mobilego/.AndroidDaemon";
                    config.startWindow = "shell am startservice -a com.mobilego.floatservice";
                    config.stopCommand = "shell am force-stop com.syromex.mobilego";
                    config.downloadUrl = "http://daemon-download.example/Daemon/AndroidDaemon.apk";
                    config.versionUrl = "http://daemon-download.example/CheckDaemonVersionName.php";
                    break;
            }

			// The section is looked up with the name as given, not upper-cased, and each read
			// keeps the built-in value when its key is absent; startWindow and daemonType have no
			// override key.
			BaseConfig.ConfigSection section = BaseConfig.Instance.GetSection(daemonName);
			config.packageName = section.ReadValue("packagename", config.packageName);
			config.listenPort = section.ReadInt("startport", config.listenPort);
			config.startCommand = section.ReadValue("startservice", config.startCommand);
			config.stopCommand = section.ReadValue("stopservice", config.stopCommand);
			config.fileName = section.ReadValue("filename", config.fileName);
			config.downloadUrl = section.ReadValue("urldownload", config.downloadUrl);
			config.versionUrl = section.ReadValue("urlversion", config.versionUrl);
			config.needUpdate = section.ReadBool("needupdate", config.needUpdate);

			// Both paths are built after the filename override, so a custom filename applies to
			// the local and common copies alike.
			config.localPath = System.IO.Path.Combine(BaseConfig.Instance.Drivers.LocalDaemonDir, config.fileName);
			config.commonPath = System.IO.Path.Combine(BaseConfig.Instance.Drivers.CommonDaemonDir, config.fileName);

			return config;
		}

		public string PackageName
		{
			get { return packageName; }
		}

		public int ListenPort
		{
			get { return listenPort; }
		}

		public string StartCommand
		{
			get { return startCommand; }
		}
        
        public string StartWindow
		{
			get { return startWindow; }
		}

		public string StopCommand
		{
			get { return stopCommand; }
		}

		public string FileName
		{
			get { return fileName; }
		}

		public string DownloadUrl
		{
			get { return downloadUrl; }
		}

		public string VersionUrl
		{
			get { return versionUrl; }
		}

		public DaemonType DaemonType
		{
			get { return daemonType; }
		}

		public bool NeedUpdate
		{
			get { return needUpdate; }
		}

		public string CommonPath
		{
			get { return commonPath; }
		}

		public string LocalPath
		{
			get { return localPath; }
		}

		/// <summary>
		/// Each version object is created on first access and cached; creating it does not read the
		/// file or URL, which happens only when DaemonVersionInfo loads itself.
		/// </summary>
		public DaemonVersionInfo LocalVersion
		{
			get
			{
				if (localVersion == null)
				{
					localVersion = DaemonVersionInfo.FromFile(localPath);
				}
				return localVersion;
			}
		}

		public DaemonVersionInfo CommonVersion
		{
			get
			{
				if (commonVersion == null)
				{
					commonVersion = DaemonVersionInfo.FromFile(commonPath);
				}
				return commonVersion;
			}
		}

		public DaemonVersionInfo RemoteVersion
		{
			get
			{
				if (remoteVersion == null)
				{
					remoteVersion = DaemonVersionInfo.FromWeb(versionUrl);
				}
				return remoteVersion;
			}
		}

		#endregion

		#region members

		private string packageName;

		private string fileName;

		private int listenPort;

		private string startCommand;
        
        private string startWindow;
		
		private string stopCommand;

		private string downloadUrl;
		private string versionUrl;

		private DaemonType daemonType;

		private bool needUpdate;

		private string commonPath;
		private string localPath;

		private DaemonVersionInfo localVersion;
		private DaemonVersionInfo commonVersion;
		private DaemonVersionInfo remoteVersion;

		#endregion
	}
}
