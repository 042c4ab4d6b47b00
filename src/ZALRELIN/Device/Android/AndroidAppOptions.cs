using System;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// The program's install choices (ZALRELIN.Device) as adb and the phone-side program take them.
    /// </summary>
    internal static class AndroidAppOptions
    {
        public static AndroidAppInstallMedia ToAndroid(AppInstallMedia media)
        {
            switch (media)
            {
                case AppInstallMedia.InternalMemory:
                    return AndroidAppInstallMedia.Memory;
                case AppInstallMedia.ExternalMemory:
                    return AndroidAppInstallMedia.SD;
                default:
                    return AndroidAppInstallMedia.Auto;
            }
        }

        public static AppInstallLocation ToLocation(AppInstallMedia media)
        {
            switch (media)
            {
                case AppInstallMedia.InternalMemory:
                    return AppInstallLocation.inter;
                case AppInstallMedia.ExternalMemory:
                    return AppInstallLocation.sd;
                default:
                    return AppInstallLocation.auto;
            }
        }

        /// <summary>
        /// Overwriting or reinstalling keeps the installed app's data (pm install -r).
        /// </summary>
        public static AndroidAppInstallOptions ToAndroid(AppInstallOptions options)
        {
            AndroidAppInstallOptions result = AndroidAppInstallOptions.None;
            if ((options & (AppInstallOptions.OverWrite | AppInstallOptions.ReInstall)) != AppInstallOptions.None)
            {
                result |= AndroidAppInstallOptions.Overwrite;
            }
            return result;
        }

        /// <summary>
        /// A standard uninstall removes the app's data as well.
        /// </summary>
        public static AndroidAppUninstallOptions ToAndroid(AppUninstallOptions options)
        {
            return AndroidAppUninstallOptions.None;
        }
    }

    public static partial class AndroidAppHelper
    {
        public static AppInstallTask InstallApp(string deviceSN, IFileProvider source, AppInstallMedia installMedia, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            return InstallApp(deviceSN, source, AndroidAppOptions.ToAndroid(installMedia), AndroidAppOptions.ToAndroid(options), completed, userState);
        }

        public static AppInstallTask InstallApp(string deviceSN, IFileProvider source, AndroidAppInstallMedia installMedia, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            return InstallApp(deviceSN, source, installMedia, AndroidAppOptions.ToAndroid(options), completed, userState);
        }

        public static AppMovePlaceTask MoveAppPlace(string deviceSN, string remotePath, AppInstallMedia installMedia, AndroidAppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            return MoveAppPlace(deviceSN, remotePath, AndroidAppOptions.ToAndroid(installMedia), options, completed, userState);
        }
    }
}
