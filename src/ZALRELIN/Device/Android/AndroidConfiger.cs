/*
 * Holds fixed constants for the Android device layer and exposes the startup port, package name
 * and APK file name of whichever daemon DaemonConfig.Current selected.
 */
using ZALRELIN.Configuration;
using System.Windows.Forms;

namespace ZALRELIN.Device.Android
{
	internal static class AndroidConfiger
	{
		public const string USBIP = "127.0.0.1";		
		public const int DCIM_CATGORY_ID = 3;

        public const string MGCDaemonPackageName = "com.syromex.mobilego.connector";
        public const string MGADaemonPackageName = "com.syromex.mobilego";

        /// <summary>
        /// These three values are read from DaemonConfig.Current once, when the class is first
        /// used, and do not follow later config changes.
        /// </summary>
        public static readonly int StartupPort = DaemonConfig.Current.ListenPort;
        public static readonly string ANDROID_PACKAGENAME = DaemonConfig.Current.PackageName;
        public static readonly string ANDROID_FILENAME = DaemonConfig.Current.FileName;
	}
}
