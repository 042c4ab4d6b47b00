/*
 * Runs one driver setup step, choosing the installer by the extension of the step's file name. Inf
 * files are installed against the device's hardware id, msi packages go through msiexec, and any
 * other file is started as an executable with the step's arguments. Every file is resolved under
 * driverInfo.DriverPath. Before an inf install, a certificate is installed once per process,
 * tracked by a static flag shared by all instances. A failed inf install can mark the task as
 * needing a reboot.
 */
using System;
using System.IO;
using Syromex.Forms;
using Syromex.Utilities;
using Syromex.Collections;
using Syromex.Crypto.FileCrypto;
using DORLAVIO.Zip;
using DORLAVIO.Zip.Multidisk;
using ZALRELIN.Device;
using ZALRELIN.Device.Interop;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// 驱动安装任务。
    /// </summary>
    public class DriverInstallerTask : AsyncTask
    {
        private USBDriverInfo driverInfo;
        private DriverSetupStep step;
        /// <summary>
        /// Set only when a failed inf install reports error code 1, and read through NeedReboot.
        /// </summary>
        private bool needReboot;
		IntPtr wndOwner;
        MobilePlatformID devicePlatform;
        string deviceid;

        /// <summary>
        /// Static, so once a certificate install succeeds no later instance retries it; a missing
        /// file or a failed install leaves it false, and the next inf step tries again.
        /// </summary>
        static bool certInstalled = false;

        public DriverInstallerTask(USBDriverInfo info, DriverSetupStep step, IntPtr wndOwner, string deviceid, MobilePlatformID devicePlatform)
        {
            this.Name = "InstallDriver";
            this.step = step;
            driverInfo = info;
			this.wndOwner = wndOwner;
            this.devicePlatform = devicePlatform;
            this.deviceid = deviceid;
        }
        #region Public members

        protected override bool OnWork(object workUserState)
        {
            bool result = true;
            FileInfo fi = new FileInfo(step.DriverFileName);
            // The extension is lower-cased, so .INF or .Msi also match; a name with no extension
            // goes to the exe path.
            switch (fi.Extension.ToLower())
            {
                case ".inf":
                    result = InstallInfDriver(deviceid);
                    break;
                case ".msi":
                    result = InstallMsiDriver(deviceid);
                    break;
                default:
                    result = InstallExeDriver(deviceid);
                    break;
            }

            return result;
        }

        /// <summary>
        /// 驱动安装操作所在的目录。
        /// </summary>
        public string DriverPath
        {
            get
            {
                return driverInfo.DriverPath;
            }
        }

        /// <summary>
        /// 需要安装的驱动配置信息。
        /// </summary>
        public DriverSetupStep StepInfo
        {
            get
            {
                return step;
            }
        }

        /// <summary>
        /// 驱动程序的信息。
        /// </summary>
        public USBDriverInfo DriverInfo
        {
            get
            {
                return driverInfo;
            }
        }

        public MobilePlatformID DriverPlatform
        {
            get
            {
                return devicePlatform;
            }
        }


        /// <summary>
        /// 安装过程中是否需要重启电脑。
        /// </summary>
        public bool NeedReboot
        {
            get
            {
                return needReboot;
            }
            protected set
            {
                needReboot = value;
            }
        }
        #endregion

        #region Private members
        /// <summary>
        /// 安装数字证书, 不需要安装失败会抛异常而中断安装的情况.
        /// </summary>
        private void InstallCert()
        {
            if (!certInstalled)
            {
                // Looks next to the executable first, then in LocalDriversPath; if neither file
                // exists, nothing is installed and the inf install still goes ahead.
                string certFilePath = Path.Combine(Path.GetDirectoryName(
                    SimpleApplication.ExecutablePath), "QuaneZa.cer");
                if (!File.Exists(certFilePath))
                {
                    certFilePath = Path.Combine(BaseConfig.Instance.Drivers.LocalDriversPath, "QuaneZa.cer");
                }
                if (File.Exists(certFilePath))
                {
                    certInstalled = ExecuteTask(DriverInstallerUtils.InstallCert(certFilePath));
                }
            }
        }

        /// <summary>
        /// 安装exe格式驱动。
        /// </summary>
        /// <param name="deviceid"></param>
        /// <returns></returns>
        private bool InstallExeDriver(string deviceid)
        {
            // Starts the executable under wndOwner with the step's DriverArgs and returns the
            // child task's result.
            return ExecuteTask(DriverInstallerUtils.InstallExeDriver(wndOwner,
                Path.Combine(driverInfo.DriverPath, StepInfo.DriverFileName), StepInfo.DriverArgs));
        }

        /// <summary>
        /// 安装inf格式驱动。
        /// </summary>
        /// <param name="deviceid"></param>
        /// <returns></returns>
        private bool InstallInfDriver(string deviceid)
        {
            OnStepChanging("InstallInfDriver", TaskStep.InstallInfDriver);
            InstallCert();
            string[] hardwareIds = new string[] { DeviceHelper.ParseHardwareId(deviceid) };
            if (hardwareIds.Length > 0)
            {
                string infFile = Path.Combine(driverInfo.DriverPath, StepInfo.DriverFileName);
                bool result;
                // A preinstall step passes only the inf path to PreInstallInfDriver; otherwise the
                // driver is installed for the parsed hardware id, forced when DriverInstallTask
                // set ForceInstall.
                if (step.Preinstall)
                {
                    result = ExecuteTask(DriverInstallerUtils.PreInstallInfDriver(wndOwner, infFile));
                }
                else
                {
                    IAsyncTask task = DriverInstallerUtils.InstallInfDriver(wndOwner, infFile,
                        hardwareIds, step.ForceInstall);
                    result = ExecuteTask(task);
                    // An error code of 1 from the failed install sets needReboot, but the step
                    // still returns false.
                    if (!result && task.WaitResult(-1).ErrorCode == 1)
                    {
                        needReboot = true;
                    }
                }
                return result;
            }
            return true;
        }


        private bool InstallMsiDriver(string deviceid)
        {
            // Example: empty DriverArgs becomes " /passive /qn /norestart"; any argument
            // containing "restart", such as /forcerestart, stops /norestart from being added.
            string args = StepInfo.DriverArgs;
            if (args.IndexOf("/passive", StringComparison.InvariantCultureIgnoreCase) < 0)
                args += " /passive";
            if (args.IndexOf("/qn", StringComparison.InvariantCultureIgnoreCase) < 0)
                args += " /qn";
            if (args.IndexOf("restart", StringComparison.InvariantCultureIgnoreCase) < 0)
                args += " /norestart";

            string fileName = Path.Combine(DriverPath, StepInfo.DriverFileName);
            string unInstallArg = " /qn  /fa";
            IAsyncTask task;
            // The first msiexec run uses " /qn  /fa" with the package path; only if it fails is an
            // /i install run, and that run is the only one that uses the adjusted arguments.
            task = DriverInstallerUtils.InstallExeDriver(wndOwner, "msiexec.exe", string.Format("{0} \"{1}\"", unInstallArg, fileName));

            bool success = ExecuteTask(task);
            if (!success)
            {
                task = DriverInstallerUtils.InstallExeDriver(wndOwner, "msiexec.exe", string.Format("/i \"{0}\" {1}", fileName, args));
                success = ExecuteTask(task);
            }
            return success;
        }
        #endregion
    }
}
