/*
 * Runs a device scan as an asynchronous task. When asked, it first runs a driver rescan, then
 * collects device IDs from DeviceHelper.Scan and exposes that list as both the task result and
 * DeviceIds.
 */
namespace ZALRELIN.Device.Management
{
    using System.Collections.Generic;
    using ZALRELIN.Common;
    using ZALRELIN.Device.Connection;
    using ZALRELIN.Device.Interop;
    

    internal class ConnectionScanTask : AsyncTask
    {
        /// <summary>
        /// A single scheduler instance is shared by every task of this type.
        /// </summary>
        public static readonly IAsyncTaskScheduler scheduler = new SingleAsyncTaskScheduler();

        private bool rescan;
        /// <summary>
        /// Null until OnWork has run; Result and DeviceIds both return this same list.
        /// </summary>
        private List<string> ids;

        public ConnectionScanTask(bool rescan, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.rescan = rescan;
        }

        protected override bool OnWork(object workUserState)
        {
            bool success = false;
            if (rescan)
            {
                ExecuteTask(DriverInstallerUtils.RescanDrivers(string.Empty));
            }
            ids = DeviceHelper.Scan();

            return success;
        }

        public override object Result
        {
            get { return ids; }
        }

        public List<string> DeviceIds
        {
            get { return ids; }
        }
    }
}
