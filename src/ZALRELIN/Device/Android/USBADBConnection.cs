/*
 * Manages an Android device attached over USB, using adb and fastboot. ConnectPrepareCheck reports
 * which readiness flags the device meets (support, connect, driver, node enabled) by inspecting
 * its device node and its expected interface. After a successful driver install, and before a
 * non-Working wait, FixPSNTask matches the device against adb's device list and rewrites
 * DeviceInfo.PSN. Later adb and fastboot calls use that PSN to address the device. Shutdown, TCP
 * listen, port forwarding and auth retry each become adb or fastboot commands, run as tasks under
 * the caller's IAsyncTaskExecution.
 */
using System;
using ZALRELIN.Device.Connection;
using System.Runtime.InteropServices;
using ZALRELIN.Device.Interop.DeviceTools;
using System.ComponentModel.Design;
using ZALRELIN.FileFormats;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;
using ZALRELIN.Device.UI;
using System.Windows.Forms;
using ZALRELIN.Device.Interop.MarsUsbNotification;
using ZALRELIN.Device.Interop.DBT;
using ZALRELIN.Device.Interop.Tdi;
using System.Net;
using ZALRELIN.Device.Interop2;

namespace ZALRELIN.Device.Android
{
    internal sealed class USBADBConnection : USBDeviceConnection, IAndroidDeviceConnection
    {
        /// <summary>
        /// Holds the host:port text set by DoStartTcpListen after a successful adb connect.
        /// DoStopTcpListen disconnects from this endpoint when it is set.
        /// </summary>
        private string listenAddress;

        public USBADBConnection(USBDeviceBaseInfo baseInfo)
            : base(baseInfo)
        {
        }

        /// <summary>
        /// DoRetryAuth adds each retry-auth task to this scheduler before executing it under the
        /// caller's task.
        /// </summary>
        private readonly IAsyncTaskScheduler AuthScheduler = new SingleAsyncTaskScheduler();

        /// <summary>
        /// Support and Connect are always set, and the other flags are added case by case. Off
        /// Windows, Driver is set up front, so the driver checks below only decide anything on
        /// Windows.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            DeviceConnectPrepareStatus status =
                DeviceConnectPrepareStatus.Support |
                DeviceConnectPrepareStatus.Connect;

            if (!OSUtils.IsWindows)
            {
                status |= DeviceConnectPrepareStatus.Driver;
            }

            USBDeviceBaseInfo info = this.DeviceInfo;
            ZALRELIN.Device.IDeviceNodeInfo nodeInfo = info.FindExpectInterface();

            // An existing expected interface marks the node enabled. On Windows, Driver is also
            // added only when the device node is started and the class-matched interface is not
            // LibUSB. That interface must either be started, or be in the compatible-driver
            // problem state with raw access allowed and no driver required.
            if (nodeInfo != null)
            {
                ZALRELIN.Device.IDeviceNodeInfo devNode = info.DeviceNode;

                status |= DeviceConnectPrepareStatus.NodeEnabled;

                if (OSUtils.IsWindows)
                {
                    nodeInfo = info.FindExpectInterfaceByClass();

                    // The mask keeps only DriverRequired and RawDeviceCanApplied. Equality with
                    // RawDeviceCanApplied alone means raw use is allowed and no driver is
                    // required.
                    if ((devNode.Status == DeviceNodeStatus.Started) &&
                        (nodeInfo != null) &&
                        nodeInfo.ClassGuid != DeviceClassGuids.LibUSBClassId &&
                        (nodeInfo.Status == DeviceNodeStatus.Started || (nodeInfo.Status == DeviceNodeStatus.Problem_OtherDriverIsTheCompatible && ((int)(nodeInfo.Capacility & (DeviceCapabilities.DriverRequired | DeviceCapabilities.RawDeviceCanApplied))) == (int)DeviceCapabilities.RawDeviceCanApplied)
                        ))
                    {
                        status |= DeviceConnectPrepareStatus.Driver;
                    }
                }
                else
                {
                    status |= DeviceConnectPrepareStatus.Driver;
                }
            }
            else if (info.ContainsExpertInterface())
            {
                // An expert interface without a matching expected interface still marks the node
                // enabled, but this branch adds no Driver flag.
                status |= DeviceConnectPrepareStatus.NodeEnabled;
            }
            else if (info.WorkingMode != DeviceWorkingMode.Normal)
            {
                // In non-Normal modes, Driver is granted unless the device node reports one of the
                // five install or load problems listed.
                if (DeviceInfo.DeviceNode != null)
                {
                    DeviceNodeStatus nodeStatus = DeviceInfo.DeviceNode.Status;

                    if (nodeStatus != DeviceNodeStatus.Problem_Reinstall &&
                        nodeStatus != DeviceNodeStatus.Problem_NotConfigured &&
                        nodeStatus != DeviceNodeStatus.Problem_FailedInstall &&
                        nodeStatus != DeviceNodeStatus.Problem_UnsignedDriver &&
                        nodeStatus != DeviceNodeStatus.Problem_DriverFailedLoad)
                    {
                        status |= DeviceConnectPrepareStatus.Driver;
                    }
                }

                // In Recovery mode, finding an interface for the arguments Guid.Empty, 2, 2, 1
                // also marks the node enabled.
                if (info.WorkingMode == DeviceWorkingMode.Recovery)
                {
                    ZALRELIN.Device.IDeviceNodeInfo sideloadNode = DeviceInfo.FindExpectInterface(
                        Guid.Empty, 2, 2, 1);

                    if (sideloadNode != null)
                    {
                        status |= DeviceConnectPrepareStatus.NodeEnabled;
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Runs FixPSNTask as a child of parentTask. Returns whether an adb serial was matched to
        /// this device and written into PSN.
        /// </summary>
        internal bool FixPSN(IAsyncTaskExecution parentTask)
        {
            FixPSNTask task = new FixPSNTask(this);
            return parentTask.ExecuteTask(task);
        }

        #region IPhoneAsyncConnection ³ÉÔ±

        public override bool DriverInitialize(IAsyncTaskExecution parentTask, bool installSuccess)
        {
            if (installSuccess)
            {
                // The PSN is refreshed only after a successful install. Its result is ignored, and
                // base initialization runs either way.
                FixPSN(parentTask);
            }

            return base.DriverInitialize(parentTask, installSuccess);
        }

        protected override bool DoWaitReady(IAsyncTaskExecution task, 
            WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            ZALRELIN.Device.DeviceWorkingMode workingMode = this.DeviceInfo.WorkingMode;

            // Fastboot, Recovery and Sideload devices only wait for the driver installer, with -1
            // passed, and then return false.
            if (workingMode == DeviceWorkingMode.Fastboot ||
                workingMode == DeviceWorkingMode.Recovery ||
                workingMode == DeviceWorkingMode.Sideload)
            {
                this.Status = DeviceConnectionStatus.WaitingDriverInstallerDone;
                this.WaitDriverInstallDone(task, -1);

                return false;
            }
            else
            {
                bool success = false;

                // The Working state waits for USB debugging to be enabled and reports the
                // NeedDebuggingMode step while waiting.
                if (expectState == WaitReadyState.Working)
                {
                    WaitDebugModeTask workTask = new WaitDebugModeTask(this);
                    return task.ExecuteTask(workTask, "NeedDebuggingMode", ConnectionStep.DebuggingItemEnable, 1);
                }
                else
                {
                    // Other states first align PSN with adb's list, so WaitForDeviceTask addresses
                    // the matched serial. A cancel during that step returns false before any
                    // waiting.
                    this.FixPSN(task);

                    if (task.IsCancelled)
                    {
                        return false;
                    }

                    WaitForDeviceTask workTask = new WaitForDeviceTask(this, expectState, options);
                    success = task.ExecuteTask(workTask);
                }

                return success;
            }
        }

        protected override bool DoDisConnect(IAsyncTaskExecution task, object userState)
        {
            return base.DoDisConnect(task, userState);
        }

        /// <summary>
        /// Maps the kind to a command string; any kind not listed leaves args empty. Normal,
        /// Sideload and Recovery devices run the command through adb, and Bootloader and Fastboot
        /// devices through fastboot. Any other mode, a refused OnShutdowning, or a false
        /// CheckAndRecordRebootNotPreventing returns false.
        /// </summary>
        protected override bool DoShutdown(IAsyncTaskExecution task, DeviceShutdownKind kind)
        {
            if (this.CheckAndRecordRebootNotPreventing(kind))
            {
                string args = string.Empty;

                switch (kind)
                {
                    case DeviceShutdownKind.Reboot:
                        args = "reboot";
                        break;
                    case DeviceShutdownKind.RebootRecovery:
                        args = "reboot recovery";
                        break;
                    case DeviceShutdownKind.RebootIntoBootloader:
                        args = "reboot-bootloader";
                        break;
                }

                ZALRELIN.Device.DeviceWorkingMode workingMode = this.DeviceInfo.WorkingMode;

                if (workingMode == DeviceWorkingMode.Normal ||
                    workingMode == DeviceWorkingMode.Sideload ||
                    workingMode == DeviceWorkingMode.Recovery)
                {
                    if (this.OnShutdowning(kind))
                    {
                        return task.ExecuteTask(AdbHelper.GetExecuteTask(args, this.DeviceInfo.PSN));
                    }
                }
                else if (workingMode == DeviceWorkingMode.Bootloader ||
                    workingMode == DeviceWorkingMode.Fastboot)
                {
                    if (this.OnShutdowning(kind))
                    {
                        // The fastboot result is read as error text, so success means it came back
                        // null or empty.
                        return string.IsNullOrEmpty(FastbootHelper.Execute(task, args, this.DeviceInfo.PSN));
                    }
                }
            }

            return false;
        }

        protected override bool DoRetryAuth(IAsyncTaskExecution task, object userState)
        {
            AsyncTask retryTask = AdbHelper.GetRetryAuthTask(this.DeviceInfo.PSN);
            this.AuthScheduler.Add(retryTask);

            return task.ExecuteTask(retryTask);
        }

        protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            // The adb server is killed before the base eject runs.
            AdbHelper.KillADBServer(task);

            return base.DoEject(task, options);
        }

        /// <summary>
        /// localPort is passed by ref, so AdbHelper may replace it. Callers should read it back
        /// after the call.
        /// </summary>
        public bool Forward(IAsyncTaskExecution task, ref int localPort, int remotePort)
        {
            return AdbHelper.Forward(task, ref localPort, remotePort, this.DeviceInfo.PSN);
        }

        public bool UnForward(IAsyncTaskExecution task, int localPort)
        {
            return AdbHelper.UnForward(task, localPort, this.DeviceInfo.PSN);
        }

        protected override bool DoStartTcpListen(IAsyncTaskExecution task, IPEndPoint host)
        {
            int listenPort = 5555;
            IPAddress localAddress = null;

            if (host != null)
            {
                if (host.Port != 0)
                {
                    listenPort = host.Port;
                }

                localAddress = host.Address;
            }

            if (listenPort == 0)
            {
                listenPort = 5555;
            }

            if (localAddress == IPAddress.None)
            {
                localAddress = null;
            }

            string psn = this.DeviceInfo.PSN;

            string output, ipText;
            bool ret = false;

            if (localAddress == null &&
                AdbHelper.GetDeviceProp(task, this.DeviceInfo.PSN, "dhcp.wlan0.ipaddress", -1, out ipText) &&
                !string.IsNullOrEmpty(ipText))
            {
                localAddress = IPAddress.Parse(ipText); 
            }

            if (AdbHelper.Execute(task, string.Format("tcpip {0}",
                listenPort.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)), psn, out output))
            {
                if (localAddress != null)
                {
                    // The empty serial sends connect as a host-wide adb command rather than one
                    // addressed to the USB device.
                    ret = AdbHelper.Execute(task, string.Format("connect {0}:{1}", localAddress,
                        listenPort.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)), string.Empty, out output);
                }
            }

            if (ret)
            {
                // ret can only be true from the connect branch, so localAddress is non-null here.
                // Address and listenAddress are stored only in that case.
                this.DeviceInfo.Address = localAddress.ToString();
                this.listenAddress = string.Format("{0}:{1}", localAddress, listenPort.ToString());

                this.OnTcpListenChanged(EventArgs.Empty);
            }

            return ret;
        }

        /// <summary>
        /// Disconnects the saved TCP endpoint if there is one, then runs adb usb on the device. The
        /// result reflects only the usb command, and listeners are notified either way.
        /// </summary>
        protected override bool DoStopTcpListen(IAsyncTaskExecution task)
        {
            string psn = this.DeviceInfo.PSN;
            string output;

            if (!string.IsNullOrEmpty(this.listenAddress))
            {
                AdbHelper.Execute(task, string.Format("disconnect {0}", this.listenAddress),
                    string.Empty, out output);
            }

            bool ret = AdbHelper.Execute(task, "usb",
                this.DeviceInfo.PSN, out output);

            this.OnTcpListenChanged(EventArgs.Empty);

            return ret;
        }

        protected override bool DoFixOffline(IAsyncTaskExecution task, bool blockEvents)
        {
            return base.DoFixOffline(task, blockEvents);
        }

        /// <summary>
        /// Replaces the base rate with a fixed figure per USB speed: Low 196,608, Full 1,572,864,
        /// High 6,291,456, Super 31,457,280. Any other speed keeps defaultRate.
        /// </summary>
        private double GetUSBTransferRate(double defaultRate)
        {
            double rate = defaultRate;

            switch (this.DeviceInfo.DeviceNode.DeviceSpeed)
            {
                case USBDeviceSpeed.Low:
                    rate = 192 * 1024;
                    break;
                case USBDeviceSpeed.Full:
                    rate = 1.5 * 1024 * 1024;
                    break;
                case USBDeviceSpeed.High:
                    rate = 6 * 1024 * 1024;
                    break;
                case USBDeviceSpeed.Super:
                    rate = 30 * 1024 * 1024;
                    break;
            }

            return rate;
        }

        /// <summary>
        /// Read and write rates share the same table, so a base value survives only for an unlisted
        /// speed.
        /// </summary>
        public override double ReadTransferRate
        {
            get
            {
                double rate = base.ReadTransferRate;
                return GetUSBTransferRate(rate);
            }
        }

        public override double WriteTransferRate
        {
            get
            {
                double rate = base.WriteTransferRate;
                return GetUSBTransferRate(rate);
            }
        }

        /// <summary>
        /// Always true, so FixPSNTask always passes its IsSupportADB check for this connection.
        /// </summary>
        public bool IsSupportADB
        {
            get { return true; }
        }

        public bool IsLocalConnection
        {
            get { return false; }
        }

        /// <summary>
        /// Redeclared with new, so code typed as this class gets USBDeviceBaseInfo. It returns the
        /// base value unchanged.
        /// </summary>
        public new USBDeviceBaseInfo DeviceInfo
        {
            get { return base.DeviceInfo; }
        }

        #endregion
    }

    /// <summary>
    /// Finds this connection's entry in adb's device list and writes the matched adb serial into
    /// DeviceInfo.PSN. Returns true only when a match is found.
    /// </summary>
    sealed class FixPSNTask : AsyncTask
    {
        /// <summary>
        /// This field is static, so it is shared by every FixPSNTask. While one run is in progress,
        /// any other run returns false without matching.
        /// </summary>
        static bool fixingPSN;
        USBADBConnection connection;

        public FixPSNTask(USBADBConnection connection)
        {
            this.connection = connection;
        }

        protected override bool OnWork(object workUserState)
        {
            bool success = false;
            USBDeviceBaseInfo info = this.connection.DeviceInfo;

            if (this.connection.IsSupportADB && !fixingPSN)
            {
                fixingPSN = true;

                try
                {
                    IDeviceNodeInfo devNode = info.DeviceNode;
                    string serialNo = string.Empty;

                    // On Windows, the expected interface's serial with every '&' removed is used
                    // in the VID/PID/serial match.
                    if (OSUtils.IsWindows)
                    {
                        IDeviceNodeInfo expertNode = info.FindExpectInterface();

                        if (expertNode != null)
                        {
                            serialNo = expertNode.SerialNumber;

                            if (!string.IsNullOrEmpty(serialNo))
                            {
                                serialNo = serialNo.Replace("&", string.Empty);
                            }
                        }
                    }

                    string psn = info.PSN;
                    // A psnLen of zero enables the '?' match, and a psnLen above 2 enables the
                    // prefix match.
                    int psnLen = psn != null ? psn.Length : 0;
                    bool accurate = false;

                    AdbHelper.StartADB(this);
                    string[] devicesID = AdbHelper.GetDevices(this);

                    foreach (string item in devicesID)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            // Matches case-insensitively on any of these: the PSN itself; the PSN
                            // followed by VID and PID as four hex digits each (PSN ABC with VID
                            // 0x18d1 and PID 0x4ee7 gives ABC18d14ee7); VID, PID and serial
                            // together; '?' when PSN is empty; or an item that starts with a PSN
                            // longer than two characters. The first hit wins.
                            if (string.Compare(item, psn, true) == 0 ||
                                string.Compare(item, psn + string.Format("{0:x4}{1:x4}", devNode.VID, devNode.PID), true) == 0 ||
                                string.Compare(item, string.Format("{0:x4}{1:x4}{2}", devNode.VID, devNode.PID, serialNo), true) == 0 ||
                                (psnLen == 0 && item == "?") || // Feature Phone
                                (psnLen > 2 && item.Length >= psnLen && string.Compare(item.Substring(0, psnLen), psn.Substring(0, psnLen), true) == 0))
                            {
                                accurate = true;
                                success = true;
                                info.PSN = item;
                                break;
                            }
                        }
                    }
                    
                    // Fallback: asks each listed device for its serial, with a 10000 timeout, and
                    // takes the first whose serial equals the USB node serial, ignoring case.
                    if (!accurate)
                    {
                        // devExist turns false at the first state other than Device and then stops
                        // further state queries. It does not change the result.
                        bool devExist = true;

                        // Get device's serial no from android settings, and check it exists.

                        foreach (string item in devicesID)
                        {
                            string serial;

                            if (!string.IsNullOrEmpty(item))
                            {
                                if (AdbHelper.GetDeviceSerialNo(this, item, 10000, out serial) &&
                                    string.Equals(serial, info.DeviceNode.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                {
                                    info.PSN = item;
                                    success = true;
                                    break;
                                }
                                else if (devExist)
                                {
                                    if (AdbHelper.GetDeviceState(this, item) != AndroidDeviceStatus.Device)
                                    {
                                        devExist = false;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, and success keeps whatever value it had.
                    Loger.Write("FixPSN Error: ", ex);
                }
                finally
                {
                    // The flag is reset in finally, so a failing run does not block later runs.
                    fixingPSN = false;
                }
            }

            return success;
        }
    }
}
