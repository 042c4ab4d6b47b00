/*
 * Builds command lines for a separate installer program, whose path comes from BaseConfig, and
 * launches it through the shell for driver, certificate, device-state, service and rescan work.
 * Each launch passes through ElevationExec into ShellExec, which adds the "runas" verb when the OS
 * is Vista or later and the user is not an administrator. The work then runs in the installer
 * process, and callers receive the AsyncProcessTask that wraps it. Service start and stop, and
 * driver rescans, instead act directly in this process when no elevation is needed. When the
 * outcome is already known they return a DummyAsyncTask, and on caught failures they return null.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Configuration;
using System.Diagnostics;
using System.ServiceProcess;
using ZALRELIN.Common;
using System.IO;
using System.Globalization;
using System.Security.Principal;

namespace ZALRELIN.Device.Interop
{
    internal static class DriverInstallerUtils
    {
        public static void ReleaseInstaller()
        {
        }

        /// <summary>
        /// Every launcher in this class funnels through here, so a change to how elevation is
        /// applied belongs in ShellExec and reaches all of them.
        /// </summary>
        private static IAsyncTask ElevationExec(ProcessStartInfo startInfo)
        {
            return ShellExec(startInfo);
        }

        static IAsyncTask ShellExec(ProcessStartInfo startInfo)
        {
            // The "runas" verb makes the shell show a UAC prompt. Before Vista, or for an
            // administrator, the process starts without one.
            if (OSUtils.IsVistaOrUp && !OSUtils.IsAdminUser)
            {
                startInfo.Verb = "runas";
            }

            // Verb is only honoured when the shell is used, so this must stay true. It also means
            // standard streams cannot be redirected.
            startInfo.UseShellExecute = true;

            // Callers get this AsyncProcessTask built from the prepared start info, not a Process
            // object.
            return new AsyncProcessTask(startInfo);
        }

        #region DeviceInstaller services
        public static IAsyncTask ChangeDeviceNodeState(string deviceId, StateChangeCode changeCode)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.DriverInstallerPath);
            // Each part is quoted and the enum is written by its member name. For example, Disable
            // on device X gives "state" "Disable" "X".
            startInfo.Arguments = string.Format("\"state\" \"{0}\" \"{1}\"", changeCode.ToString(), deviceId);
            return ElevationExec(startInfo);
        }

        public static IAsyncTask InstallInfDriver(IntPtr hwnd, string infPath, string[] hardwareIds, bool forceInstall)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.DriverInstallerPath);
            // The handle parents any error dialog the shell shows, such as a refused elevation, to
            // the caller's window.
            startInfo.ErrorDialogParentHandle = hwnd;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            // The ids are joined with spaces and not quoted, so each id becomes its own argument.
            // A null array makes string.Join throw.
            string ids = string.Join(" ", hardwareIds);

            string inst_sign;
            if(forceInstall)
                inst_sign = "inf /force ";
            else
                inst_sign = "inf ";
            // For example, forceInstall true, hwnd 1234, path C:\d\a.inf and ids {"A","B"} give:
            // inf /force 1234 "C:\d\a.inf" A B.
            startInfo.Arguments = inst_sign + hwnd.ToString() + " \"" + infPath + "\" " + ids;

            return ElevationExec(startInfo);
        }

        public static IAsyncTask InstallSelectedDriver(IntPtr handle, string deviceId, Guid classGuid)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.DriverInstallerPath);
            startInfo.ErrorDialogParentHandle = handle;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;

            // An empty class GUID leaves out the third argument. Otherwise "B" formatting writes
            // the GUID in braces, such as {00000000-0000-0000-0000-000000000000}.
            if (classGuid != Guid.Empty)
            {
                // The invariant format provider keeps the handle's number the same whatever the
                // current culture is.
                startInfo.Arguments = string.Format(NumberFormatInfo.InvariantInfo, "selectdriver {0} {1} {2}", handle, deviceId, classGuid.ToString("B"));
            }
            else
            {
                startInfo.Arguments = string.Format(NumberFormatInfo.InvariantInfo, "selectdriver {0} {1}", handle, deviceId);
            }

            return ElevationExec(startInfo);
        }

        public static IAsyncTask InstallMsiDriver(IntPtr handle, string msiPath, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.DriverInstallerPath);
            startInfo.ErrorDialogParentHandle = handle;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;

            // The MSI's folder is passed to the installer as a fourth quoted argument rather than
            // set as this process's working directory. For a root path GetDirectoryName returns
            // null, which formats as "".
            string workingDirectory = Path.GetDirectoryName(msiPath);
            startInfo.Arguments = string.Format(NumberFormatInfo.InvariantInfo, "msi \"{0}\" \"{1}\" {2} \"{3}\"", msiPath, arguments, handle, workingDirectory);

            return ElevationExec(startInfo);
        }

        public static IAsyncTask InstallExeDriver(IntPtr handle, string exePath, string arguments)
        {
            // Unlike the other launchers, this one runs the given executable itself with the
            // caller's arguments, but it still goes through the same elevation path.
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath, arguments);
            startInfo.ErrorDialogParentHandle = handle;
            // Starting the executable in its own folder lets it resolve files that sit next to it.
            startInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;

            return ElevationExec(startInfo);
        }

        public static IAsyncTask PreInstallInfDriver(IntPtr handle, string infPath)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.DriverInstallerPath);
            startInfo.ErrorDialogParentHandle = handle;
            // ShellExec sets UseShellExecute as well, so the shell is used whether or not this
            // line is present.
            startInfo.UseShellExecute = true;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.Arguments = string.Format("preinf \"{0}\"", infPath);
            return ElevationExec(startInfo);
        }

        public static IAsyncTask InstallCert(string certPath)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.DriverInstallerPath);
            // No owner window is given here, so any shell error dialog has no parent.
            startInfo.Arguments = string.Format("cert \"{0}\"", certPath);

            return ElevationExec(startInfo);
        }

        /// <summary>
        /// stateChanged is true only when a Start or Continue was issued or handed to the
        /// installer. It is set before any wait, so it can be true even when null is returned.
        /// </summary>
        public static IAsyncTask StartService(string serviceName, out bool stateChanged)
        {
            stateChanged = false;
            try
            {
                // The same elevation test that ShellExec uses decides whether the command goes
                // through the installer instead of ServiceController.
                bool androidContextMenu = OSUtils.IsVistaOrUp && !OSUtils.IsAdminUser;
                using (ServiceController serviceController = new ServiceController(serviceName))
                {
                    switch (serviceController.Status)
                    {
                        case ServiceControllerStatus.Paused:
                            stateChanged = true;
                            if (androidContextMenu)
                            {
                                // Handing the command to the installer returns at once, so no wait
                                // for Running happens in this process.
                                return StartServiceUAC(serviceController, ServiceControlCommand.Contune);
                            }

                            serviceController.Continue();
                            break;
                        case ServiceControllerStatus.Stopped:
                            stateChanged = true;
                            if (androidContextMenu)
                            {
                                return StartServiceUAC(serviceController, ServiceControlCommand.Start);
                            }

                            serviceController.Start();
                            break;
                        // A start already in progress issues no command and only falls through to
                        // the wait below.
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.ContinuePending:
                            break;
                        // This branch catches Running, StopPending and PausePending, and only
                        // Running produces a true result.
                        default:
                            return new DummyAsyncTask(serviceController.Status == ServiceControllerStatus.Running);
                    }

                    // If Running is not reached within 30 seconds, WaitForStatus throws a
                    // TimeoutException, and the catch below turns that into a null return.
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30d));

                    return new DummyAsyncTask(serviceController.Status == ServiceControllerStatus.Running);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Start Service Error:", ex);
            }

            // null is returned for any exception, including a service name that does not exist,
            // which makes reading Status throw.
            return null;
        }

        /// <summary>
        /// This mirrors StartService. Every active or paused state is sent Stop, a stop already
        /// pending only waits, and Stopped returns at once with a true result.
        /// </summary>
        public static IAsyncTask StopService(string serviceName, out bool stateChanged)
        {
            stateChanged = false;
            try
            {
                bool androidContextMenu = OSUtils.IsVistaOrUp && !OSUtils.IsAdminUser;
                using (ServiceController serviceController = new ServiceController(serviceName))
                {
                    switch (serviceController.Status)
                    {
                        // Paused and the pending start, continue and pause states are stopped
                        // directly as well, without first waiting for them to settle.
                        case ServiceControllerStatus.Running:
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.ContinuePending:
                        case ServiceControllerStatus.PausePending:
                        case ServiceControllerStatus.Paused:
                            stateChanged = true;
                            if (androidContextMenu)
                            {
                                return StartServiceUAC(serviceController, ServiceControlCommand.Stop);
                            }

                            serviceController.Stop();
                            break;
                        case ServiceControllerStatus.StopPending:
                            break;
                        default:
                            return new DummyAsyncTask(serviceController.Status == ServiceControllerStatus.Stopped);
                    }

                    // A timeout here also throws and ends in a null return, with stateChanged
                    // already true.
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30d));

                    return new DummyAsyncTask(serviceController.Status == ServiceControllerStatus.Stopped);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Start Service Error:", ex);
            }

            return null;
        }

        /// <summary>
        /// Despite its name, this sends start, continue and stop commands alike. For example, Stop
        /// on service Spooler gives "service" "Spooler" "Stop".
        /// </summary>
        static IAsyncTask StartServiceUAC(ServiceController service, ServiceControlCommand code)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.DriverInstallerPath);
            startInfo.Arguments = string.Format("\"service\" \"{0}\" \"{1}\"", service.ServiceName, code);
            return ElevationExec(startInfo);
        }

        /// <summary>
        /// Before Vista the installer is not launched, and a task with a false result is returned.
        /// </summary>
        public static IAsyncTask SkipWUDriverUpdate()
        {
            if (OSUtils.IsVistaOrUp)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.DriverInstallerPath);
                startInfo.Arguments = "skipwup";
                return ElevationExec(startInfo);
            }

            return new DummyAsyncTask(false);
        }

        #endregion

        #region Drivers services
        /// <summary>
        /// Without a device id the installer gets a bare "rescan" command, and with one it gets the
        /// quoted id as well.
        /// </summary>
        public static IAsyncTask ElevationRescanDrivers(string deviceId)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.DriverInstallerPath);
            if (!string.IsNullOrEmpty(deviceId))
            {
                startInfo.Arguments = string.Format("rescan \"{0}\"", deviceId);
            }
            else
            {
                startInfo.Arguments = "rescan";
            }

            return ElevationExec(startInfo);
        }

        /// <summary>
        /// Elevation is used only when needed. Otherwise the rescan runs in this process through
        /// RescanDriverWorker, with the device id as the task's user state.
        /// </summary>
        public static IAsyncTask RescanDrivers(string deviceId)
        {
            if (OSUtils.IsVistaOrUp && !OSUtils.IsAdminUser)
            {
                return ElevationRescanDrivers(deviceId);
            }

            AsyncTask asyncTask = new AsyncTask(RescanDriverWorker, deviceId, null, null);
            asyncTask.Start(true);
            return asyncTask;
        }

        /// <summary>
        /// A null or empty id returns null without launching anything, so callers must check for
        /// null.
        /// </summary>
        public static IAsyncTask ElevationUninstDriver(string deviceId)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.DriverInstallerPath);
            if (!string.IsNullOrEmpty(deviceId))
            {
                startInfo.Arguments = string.Format("uninstalldriver \"{0}\"", deviceId);
            }
            else
            {
                return null;
            }

            return ElevationExec(startInfo);
        }

        /// <summary>
        /// Uninstall always goes through the installer process, though ShellExec adds the UAC
        /// prompt only for non-administrators.
        /// </summary>
        public static IAsyncTask UninstallDriver(string deviceId)
        {
            return ElevationUninstDriver(deviceId);
        }

        /// <summary>
        /// The user state is the device id passed from RescanDrivers. A non-string state reaches
        /// DeviceHelper as null.
        /// </summary>
        static bool RescanDriverWorker(AsyncTask task, object userState)
        {
            return DeviceHelper.RescanDrivers(userState as string);
        }

        #endregion

        #region DriverHelper services
        /// <summary>
        /// StartServiceUAC writes these members into the installer's command line by name, so
        /// renaming a member changes the command that is sent.
        /// </summary>
        public enum ServiceControlCommand : int
        {
            [global::System.Reflection.Obfuscation]
            Start = 1,
            [global::System.Reflection.Obfuscation]
            Stop = 2,
            [global::System.Reflection.Obfuscation]
            Pause = 3,
            [global::System.Reflection.Obfuscation]
            Contune = 4,
            [global::System.Reflection.Obfuscation]
            Disable = 5,
        }

        /// <summary>
        /// ChangeDeviceNodeState sends these members by name as the "state" command's first
        /// argument, so their names make up the command line.
        /// </summary>
        public enum StateChangeCode : int
        {
            [global::System.Reflection.Obfuscation]
            Enable = 1,
            [global::System.Reflection.Obfuscation]
            Disable = 2,
            [global::System.Reflection.Obfuscation]
            PropChange = 3,
            [global::System.Reflection.Obfuscation]
            Start = 4,
            [global::System.Reflection.Obfuscation]
            Stop = 5,
        }
        #endregion

        /// <summary>
        /// Nothing is caught here. GetProcessById throws if no process has that id, and Kill throws
        /// if the process cannot be ended.
        /// </summary>
        public static void KillProcess(int pid)
        {
            Process process = Process.GetProcessById(pid);
            process.Kill();
        }

        /// <summary>
        /// The incoming processName is cleared first, so the name in the log message is filled only
        /// when the administrator branch reads process.ProcessName.
        /// </summary>
        public static void KillProcess(Process process, string processName)
        {
            processName = string.Empty;
            try
            {
                // An administrator kills and disposes the given Process object if it is still
                // running. Otherwise the process is looked up again by id and killed there, and
                // any exception is logged rather than thrown.
                if (OSUtils.IsAdminUser)
                {
                    if (!process.HasExited)
                    {
                        if (string.IsNullOrEmpty(processName))
                        {
                            processName = process.ProcessName;
                        }

                        process.Kill();
                        process.Dispose();
                    }
                }
                else
                {
                    KillProcess(process.Id);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Kill adb process {0} Error:", processName), ex);
            }
        }

        /// <summary>
        /// A null or empty drive returns null without starting anything. Otherwise the drive string
        /// is the whole argument list for the executable.
        /// </summary>
        public static IAsyncTask CreateIpodConfig(string drive, string exePath)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
            if (!string.IsNullOrEmpty(drive))
            {
                startInfo.Arguments = drive;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            else
            {
                return null;
            }

            return ElevationExec(startInfo);
        }
    }
}
