/*
 * Holds one USB driver package's identity and install plan: the driver id, USB vendor and product
 * ids, target OS version and bitness, source location and the ordered setup steps. For a local
 * driver the URL is a file path, and its directory becomes DriverPath. DeleteLocal removes that
 * directory, retrying on failure.
 */
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Connection
{
    public class USBDriverInfo
    {
        private int driverId;
        private int vid;
        private int pid;
        private DriverLocation location;
        private int osversion;
        private int osbit;
        private string driverUrl;
        private string driverPath;
        private string name;
        private DriverSetupStep[] setupSteps;

        public USBDriverInfo(int driverId, int vid, int pid, string name, string driverUrl, DriverLocation location, int osversion, int osbit, DriverSetupStep[] steps)
        {
            this.driverId = driverId;
            this.vid = vid;
            this.pid = pid;
            this.name = name;
            this.driverUrl = driverUrl;
            this.location = location;
            this.osversion = osversion;
            this.osbit = osbit;
            this.setupSteps = steps;

            // Only local drivers get a path here; for Remote, DriverPath stays null until the
            // setter assigns it.
            if (location == DriverLocation.Local)
            {
                this.driverPath = Path.GetDirectoryName(driverUrl);
            }
        }

        /// <summary>
        /// Tries up to three times to delete the DriverPath directory and returns true on the first
        /// success. After each failure, including the last, it waits 3000 ms, so a complete failure
        /// spends about 9 seconds waiting. With a task the wait goes through the task's Sleep;
        /// without one it goes through AsyncTask.ThreadSleep.
        /// </summary>
        public bool DeleteLocal(IAsyncTaskExecution task)
        {
            for (int i = 0; i < 3; i++)
            {
                if (FileUtils.SafeDeleteDirectory(this.driverPath, true, 1))
                {
                    return true;
                }

                if (task != null)
                {
                    task.Sleep(3000);
                }
                else
                {
                    AsyncTask.ThreadSleep(3000);
                }
            }

            return false;
        }

        public int DriverId { get { return this.driverId; } }

        public int VID
        {
            get
            {
                return this.vid;
            }
        }

        public string SVID
        {
            get
            {
                // Lowercase hex padded to four digits: vid 1234 (0x4D2) gives "04d2".
                return this.vid.ToString("x4");
            }
        }

        public int PID
        {
            get
            {
                return this.pid;
            }
        }

        public string SPID
        {
            get
            {
                // Same format as SVID, applied to the product id.
                return this.pid.ToString("x4");
            }
        }

        public string DriverUrl
        {
            get { return this.driverUrl; }
        }

        public string DriverPath
        {
            get { return this.driverPath; }
            set { this.driverPath = value; }
        }

        /// <summary>
        /// File name part of the URL, e.g. "C:\drv\a.inf" gives "a.inf".
        /// </summary>
        public string DriverFileName
        {
            get { return Path.GetFileName(this.driverUrl); }
        }

        public string Name { get { return this.name; } }

        public DriverLocation Location { get { return this.location; } }

        public int OSVersion { get { return this.osversion; } }

        public int OSBit { get { return this.osbit; } }

        public DriverSetupStep[] SetupSteps
        {
            // Returns the array passed to the constructor, not a copy, so changes made to it
            // elsewhere show up here.
            get { return this.setupSteps; }
        }
    }
}
