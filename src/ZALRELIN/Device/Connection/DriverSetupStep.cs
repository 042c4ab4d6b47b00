/*
 * Describes one step of a driver installation: the driver id and step number it belongs to, the
 * file to run and its arguments, and flags for reboot, preinstall and bus drivers. Most values are
 * fixed at construction. The arguments and the last-step mark can be changed only inside the
 * assembly, while NotNeed and ForceInstall have public setters.
 */
using System;
using System.IO;

using ZALRELIN.Common;

namespace ZALRELIN.Device.Connection
{
    public class DriverSetupStep
    {
        private int driverId;
        private string driverFileName;
        private string driverArgs;
        private bool needReboot;
        private bool notneed;
        private bool preinstall;
        private bool isbusdriver;
        private int step;
        private bool isLastStep;
        private bool forceInstall;
        private bool isInfDriver;

        /// <summary>
        /// Short form that leaves notneed, preinstall and isbusdriver false.
        /// </summary>
        public DriverSetupStep(int driverId, int step, string driverFileName, string driverArgs, bool needReboot)
            : this(driverId, step, driverFileName, driverArgs, needReboot, false, false, false)
        {
        }

        public DriverSetupStep(int driverId, int step, string driverFileName, string driverArgs,
            bool needReboot, bool notneed, bool preinstall, bool isbusdriver)
        {
            this.driverId = driverId;
            this.step = step;

            this.driverFileName = driverFileName;
            this.driverArgs = driverArgs;
            this.needReboot = needReboot;
            this.notneed = notneed;
            this.preinstall = preinstall;
            this.isbusdriver = isbusdriver;

            // Derived once from the extension, case-insensitively: "setup.INF" gives true and
            // "setup.exe" gives false. A name with no extension has an empty extension, so it
            // gives false.
            this.isInfDriver = string.Equals(Path.GetExtension(driverFileName).TrimStart(new[] { '.' }), "inf", StringComparison.OrdinalIgnoreCase);
            // Every step starts with ForceInstall true whatever the arguments are; only the setter
            // can clear it.
            this.forceInstall = true;
        }

        public int DriverId { get { return this.driverId; } }

        public int Step { get { return this.step; } }

        /// <summary>
        /// False until set from inside the assembly; the constructors never set it.
        /// </summary>
        public bool IsLastStep
        {
            get { return this.isLastStep; }
            internal set { this.isLastStep = value; }
        }

        public string DriverFileName { get { return this.driverFileName; } }

        public string DriverArgs
        {
            get { return this.driverArgs; }
            internal set { this.driverArgs = value; }
        }

        public bool NeedReboot { get { return this.needReboot; } }

        public bool NotNeed { get { return this.notneed; } set { this.notneed = value; } }

        public bool Preinstall { get { return this.preinstall; } }

        public bool ForceInstall { get { return this.forceInstall; } set { this.forceInstall = value; } }

        public bool IsBusDriver { get { return this.isbusdriver; } }

        public bool IsInfDriver { get { return this.isInfDriver; } }
    };
}
