/*
 * Resolves the iOS cache directory from the base configuration once, on first use of the class,
 * and creates the directory if it is missing.
 */
using System.IO;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.IOS
{
    internal static class iPodConfig
    {
        public static readonly string LocalTempPath;
        static iPodConfig()
        {
            LocalTempPath = BaseConfig.Instance.WorkingDirectory.iOSCachePath;
            if (!Directory.Exists(LocalTempPath))
                Directory.CreateDirectory(LocalTempPath);
        }
    }
}
