/*
 * Builds the process start data for fastboot: a hidden window, no shell execute, and a "-s
 * <serial>" prefix when a device serial is given. If the configured executable does not exist,
 * only its file name is kept, so the process is located through the search path.
 */
using System.IO;
using System.Diagnostics;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
    class FastbootProcessTask : AsyncProcessTask
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FastbootProcessTask"/> class.
        /// </summary>
        public FastbootProcessTask(string deviceSN, string arguments, SyncCompletedHandler completed, object userState)
            : base(GetStartInfo(deviceSN, arguments), completed, userState)
        {
        }

        static ProcessStartInfo GetStartInfo(string deviceSN, string arguments)
        {
            string executePath = BaseConfig.Instance.Drivers.FastbootPath;     //executable full path

            FileInfo fi = new FileInfo(executePath);
            if (!fi.Exists)
            {
                //If we can not locate fastboot.exe
                executePath = fi.Name;//use regsvc path
            }
            return new ProcessStartInfo(executePath,
                CombineArgument(deviceSN, arguments))
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false
            };
        }

        private static string CombineArgument(string deviceSN, string arguments)
        {
            if (!string.IsNullOrEmpty(deviceSN))
            {
                // Example: serial "ABC" with arguments "reboot" gives "-s ABC reboot"; with no
                // serial the arguments are used unchanged.
                return string.Format("-s {0} ", deviceSN) + arguments;
            }

            return arguments;
        }
    }
}
