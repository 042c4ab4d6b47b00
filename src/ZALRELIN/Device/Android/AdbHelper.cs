using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;

using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// The adb requests the program makes, each one an adb command line run through
    /// ADBCmdRequestTask (host requests such as devices, get-state and forward, shell and the
    /// other device services) or through the adb tasks of a kind (properties, package versions).
    /// The adb server is the one on 127.0.0.1:5037; it is started when it does not answer.
    /// </summary>
    internal static class AdbHelper
    {
        /// <summary>
        /// The task for one adb command line (as typed after "adb"), not yet started. Its
        /// output lines are its Output.
        /// </summary>
        public static AsyncTask GetExecuteTask(string cmd, string deviceSn)
        {
            return GetExecuteTask(cmd, deviceSn, null, null);
        }

        public static AsyncTask GetExecuteTask(string cmd, string deviceSn, SyncCompletedHandler completed, object userState)
        {
            return new ADBCmdRequestTask(deviceSn, cmd, completed, userState);
        }

        /// <summary>
        /// Runs one adb command line to its end (under the parent task when one is given).
        /// result gets the output lines; the return value is the command's success.
        /// </summary>
        public static bool Execute(IAsyncTaskExecution parentTask, string cmd, string deviceSn, out string result)
        {
            ADBCmdRequestTask task = new ADBCmdRequestTask(deviceSn, cmd, null, null);
            bool ret = Run(parentTask, task, Timeout.Infinite);
            result = task.Output;
            return ret;
        }

        /// <summary>
        /// Starts the task and waits for it up to timeout milliseconds (-1: no limit); a task not
        /// done by then is cancelled.
        /// </summary>
        private static bool Run(IAsyncTaskExecution parentTask, IAsyncTask task, int timeout)
        {
            if (parentTask != null && timeout < 0)
            {
                return parentTask.ExecuteTask(task);
            }
            task.Start();
            bool done = parentTask != null ? parentTask.WaitTaskDone(task, timeout) : task.WaitDone(timeout);
            if (!task.IsCompleted)
            {
                task.Cancel();
                return false;
            }
            return done && task.IsSuccess;
        }

        #region server

        /// <summary>
        /// Starts the adb server unless it already answers.
        /// </summary>
        public static bool StartADB(IAsyncTaskExecution parentTask)
        {
            string result;
            return Execute(parentTask, "start-server", string.Empty, out result);
        }

        /// <summary>
        /// Asks the adb server to end.
        /// </summary>
        public static bool KillADBServer(IAsyncTaskExecution parentTask)
        {
            string result;
            return Execute(parentTask, "kill-server", string.Empty, out result);
        }

        /// <summary>
        /// Ends every adb process of this computer.
        /// </summary>
        public static void KillADBProcess()
        {
            foreach (Process process in Process.GetProcessesByName("adb"))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(3000);
                }
                catch (Exception ex)
                {
                    Loger.Write("Kill adb process error: ", ex);
                }
                finally
                {
                    process.Dispose();
                }
            }
        }

        /// <summary>
        /// Asks the running server (whichever program started it) to end, then ends the adb
        /// processes left, so the next request starts a server of our own.
        /// </summary>
        public static void KillAllAdbs(IAsyncTaskExecution parentTask)
        {
            KillADBServer(parentTask);
            KillADBProcess();
        }

        #endregion

        #region devices and states

        /// <summary>
        /// The serials the adb server lists (host:devices), whatever their state. Empty when the
        /// server cannot be reached.
        /// </summary>
        public static string[] GetDevices(IAsyncTaskExecution parentTask)
        {
            string output;
            List<string> devices = new List<string>();
            if (Execute(parentTask, "devices", string.Empty, out output))
            {
                foreach (string line in SplitLines(output))
                {
                    // Each line is "<serial>\t<state>".
                    string[] parts = line.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 0)
                    {
                        devices.Add(parts[0]);
                    }
                }
            }
            return devices.ToArray();
        }

        /// <summary>
        /// The state text the adb server gives for the device (host-serial:sn:get-state), e.g.
        /// "device", "offline" or "unauthorized"; empty when it gives none.
        /// </summary>
        public static string GetDeviceStateStr(IAsyncTaskExecution parentTask, string deviceSn)
        {
            string output;
            Execute(parentTask, "get-state", deviceSn, out output);
            foreach (string line in SplitLines(output))
            {
                return line.Trim();
            }
            return string.Empty;
        }

        public static AndroidDeviceStatus GetDeviceState(IAsyncTaskExecution parentTask, string deviceSn)
        {
            return GetDeviceState(GetDeviceStateStr(parentTask, deviceSn));
        }

        /// <summary>
        /// The status named by an adb state text.
        /// </summary>
        public static AndroidDeviceStatus GetDeviceState(string state)
        {
            if (string.IsNullOrEmpty(state))
            {
                return AndroidDeviceStatus.None;
            }
            switch (state.Trim().ToLowerInvariant())
            {
                case "device":
                    return AndroidDeviceStatus.Device;
                case "offline":
                    return AndroidDeviceStatus.Offline;
                case "unauthorized":
                    return AndroidDeviceStatus.Auth;
                case "recovery":
                case "sideload":
                    return AndroidDeviceStatus.Recovery;
                case "bootloader":
                case "fastboot":
                    return AndroidDeviceStatus.Fastboot;
                case "download":
                    return AndroidDeviceStatus.Download;
                default:
                    return AndroidDeviceStatus.Unknown;
            }
        }

        /// <summary>
        /// The task that prints "State: x" each time the device's state changes, until it is
        /// cancelled or the state stays the same for three minutes. It is an IAsyncReadLineTask.
        /// </summary>
        public static AsyncTask GetStatusWindowTask(IAsyncTaskExecution parentTask, string deviceSn)
        {
            return new ADBCmdRequestTask(deviceSn, "status-window", null, null);
        }

        /// <summary>
        /// The task that asks the adb server to ask the device for debugging authorisation again.
        /// </summary>
        public static AsyncTask GetRetryAuthTask(string deviceSn)
        {
            return new ADBCmdRequestTask(deviceSn, "retry-auth", null, null);
        }

        #endregion

        #region port forwarding

        /// <summary>
        /// Forwards the local TCP port to the device's port. With localPort 0 the adb server picks
        /// the local port and answers with it, and it is written back.
        /// </summary>
        public static bool Forward(IAsyncTaskExecution parentTask, ref int localPort, int remotePort, string deviceSn)
        {
            string result;
            bool ret = Execute(parentTask, string.Format(CultureInfo.InvariantCulture, "forward tcp:{0} tcp:{1}", localPort, remotePort), deviceSn, out result);
            int port;
            if (ret && localPort == 0 && int.TryParse((result ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                localPort = port;
            }
            return ret;
        }

        /// <summary>
        /// Forwards the port to the same port number on the device.
        /// </summary>
        public static bool Forward(IAsyncTaskExecution parentTask, int port, string deviceSn)
        {
            return Forward(parentTask, ref port, port, deviceSn);
        }

        public static bool UnForward(IAsyncTaskExecution parentTask, int localPort, string deviceSn)
        {
            string result;
            return Execute(parentTask, string.Format(CultureInfo.InvariantCulture, "forward --remove tcp:{0}", localPort), deviceSn, out result);
        }

        #endregion

        #region properties

        /// <summary>
        /// Reads one system property of the device (getprop), waiting at most timeout
        /// milliseconds (-1: no limit). False when it cannot be read or is empty.
        /// </summary>
        public static bool GetDeviceProp(IAsyncTaskExecution parentTask, string deviceSn, string propName, int timeout, out string value)
        {
            value = null;
            ADBGetShellPropTask task = new ADBGetShellPropTask(deviceSn, propName, null, null);
            if (Run(parentTask, task, timeout))
            {
                value = task.PropValue == null ? null : task.PropValue.Trim();
            }
            return !string.IsNullOrEmpty(value);
        }

        public static bool GetDeviceModel(IAsyncTaskExecution parentTask, string deviceSn, out string model)
        {
            return GetDeviceProp(parentTask, deviceSn, "ro.product.model", Timeout.Infinite, out model);
        }

        public static bool GetDeviceManufacturer(IAsyncTaskExecution parentTask, string deviceSn, out string manufacturer)
        {
            return GetDeviceProp(parentTask, deviceSn, "ro.product.manufacturer", Timeout.Infinite, out manufacturer);
        }

        public static bool GetDeviceBuildVersion(IAsyncTaskExecution parentTask, string deviceSn, int timeout, out string version)
        {
            return GetDeviceProp(parentTask, deviceSn, "ro.build.version.release", timeout, out version);
        }

        public static bool GetDeviceBuildSdk(IAsyncTaskExecution parentTask, string deviceSn, int timeout, out string sdk)
        {
            return GetDeviceProp(parentTask, deviceSn, "ro.build.version.sdk", timeout, out sdk);
        }

        public static bool GetDeviceSerialNo(IAsyncTaskExecution parentTask, string deviceSn, int timeout, out string serial)
        {
            return GetDeviceProp(parentTask, deviceSn, "ro.serialno", timeout, out serial);
        }

        #endregion

        #region packages

        /// <summary>
        /// The version name and code the package manager reports for an installed package.
        /// </summary>
        public static bool GetPackageVersion(IAsyncTaskExecution parentTask, string deviceSn, string packageName, out string version, out int versionCode)
        {
            ADBGetPackageVersionTask task = new ADBGetPackageVersionTask(deviceSn, packageName, null, null);
            bool ret = Run(parentTask, task, Timeout.Infinite);
            version = task.VersionName;
            versionCode = task.VersionCode;
            return ret && (!string.IsNullOrEmpty(version) || versionCode > 0);
        }

        /// <summary>
        /// Whether the package is installed ("pm path" names its package file).
        /// </summary>
        public static bool IsPackageExist(IAsyncTaskExecution parentTask, string deviceSn, string packageName)
        {
            string output;
            if (string.IsNullOrEmpty(packageName)
                || !Execute(parentTask, "shell pm path " + ADBTransportTask.ShellPathEscape(packageName), deviceSn, out output))
            {
                return false;
            }
            foreach (string line in SplitLines(output))
            {
                if (line.StartsWith("package:", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs a start command of the phone-side program (an adb command line such as
        /// "shell am start -n ..."). FileNotFound when the phone has no such component,
        /// UnknownCommandException when the shell does not know the command.
        /// </summary>
        public static StartUpResult StartUp(string command, string deviceSn, IAsyncTaskExecution parentTask)
        {
            string output;
            bool ret = Execute(parentTask, command, deviceSn, out output);
            return ParseStartUpResult(ret, output);
        }

        /// <summary>
        /// Runs a stop command of the phone-side program, read as StartUp reads its command.
        /// </summary>
        public static StartUpResult Stop(string command, string deviceSn, IAsyncTaskExecution parentTask)
        {
            string output;
            bool ret = Execute(parentTask, command, deviceSn, out output);
            return ParseStartUpResult(ret, output);
        }

        /// <summary>
        /// The activity manager prints "Error type 3" or "does not exist" for a missing component
        /// and "Unknown command" for a command it lacks; any other error text fails the run.
        /// </summary>
        private static StartUpResult ParseStartUpResult(bool ret, string output)
        {
            if (!string.IsNullOrEmpty(output))
            {
                if (output.IndexOf("Unknown command", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    throw new UnknownCommandException();
                }
                if (output.IndexOf("Error type 3", StringComparison.OrdinalIgnoreCase) >= 0
                    || output.IndexOf("does not exist", StringComparison.OrdinalIgnoreCase) >= 0
                    || output.IndexOf("unable to resolve Intent", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return StartUpResult.FileNotFound;
                }
            }
            return ret ? StartUpResult.Succeed : StartUpResult.Error;
        }

        #endregion

        private static IEnumerable<string> SplitLines(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                yield break;
            }
            foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.Trim().Length > 0)
                {
                    yield return line;
                }
            }
        }
    }
}
