using System;

using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Apps
{
    class UnInstallationProxyTask : AsyncTask
    {
        private AMDevice device;
        private string appId;

        public UnInstallationProxyTask(AMDevice device, string appId,
            SyncCompletedHandler completed, object userState)
            :base(completed, userState)
        {
            this.device = device;
            this.appId = appId;
        }

        /// <summary>
        /// Success only when the device sends Complete; any error packet, failed read or
        /// cancellation returns false and an error packet stores its reason in ErrorText.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool bret = false;

            using (InstallationProxyService service = new InstallationProxyService(device))
            {
                if (service.Start() && service.UninstallApp(appId))
                {
                    while (base.CanContinue && service.Started)
                    {
                        NSDictionary dict;
                        if (!service.ReceivePacket(out dict))
                            break;

                        if (dict == null)
                            break;

                        if (string.Equals(dict.TryGetValue("Status", string.Empty), "Complete", StringComparison.OrdinalIgnoreCase))
                        {
                            bret = true;
                            break;
                        }
                        else if (dict.ContainsKey("Error"))
                        {
                            string reason = dict.TryGetValue("Error", string.Empty);

                            if (string.Equals(reason, "MissingContainer", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(reason, "APIInternalError", StringComparison.OrdinalIgnoreCase))
                            {
                                bret = false;
                            }
                            Loger.WriteLine(string.Format("{0} app uninstall failed: {1}", appId, dict), Common.LogLevel.ERROR);

                            this.ErrorText = reason;
                            break;
                        }

                        // Progress is checked only after Status and Error, and only forward steps
                        // are reported.
                        if (dict.ContainsKey("PercentComplete"))
                        {
                            int percent = dict.TryGetValue("PercentComplete", 0);

                            if (percent > base.LastPercent)
                            {
                                base.OnProgress(percent);
                            }
                        }
                    }
                }
            }

            return bret;
        }
    }
}
