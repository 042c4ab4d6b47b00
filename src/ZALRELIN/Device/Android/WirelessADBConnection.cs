/*
 * Drives an ADB-over-network connection by running adb commands that target the device's PSN.
 * Waiting for readiness issues "connect" and then runs WaitForDeviceTask. Eject and stop-listening
 * issue "disconnect" and report the connection lost only when it succeeds. Reboots go through adb
 * or fastboot depending on where the working mode falls in DeviceWorkingMode's order. Auth retries
 * are queued on one scheduler.
 */
using System;
using System.ComponentModel.Design;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Common;
using ZALRELIN.Properties.Localization;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// 说明：
    /// 
    ///         Wireless Connection 不实现 USB 连接的方法实现
    /// </summary>
    class WirelessADBConnection : WirelessConnection, IAndroidDeviceConnection
    {
        /// <summary>
        /// Every retry-auth task is added to this single scheduler before it is executed.
        /// </summary>
        readonly IAsyncTaskScheduler AuthScheduler = new SingleAsyncTaskScheduler();

        public WirelessADBConnection(DeviceBaseInfo baseInfo) : base(baseInfo, DeviceConnectionMode.NetworkADB) { }

        /// <summary>
        /// Always ready, since there is no USB state to check.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            return DeviceConnectPrepareStatus.ReadyForConnect;
        }

        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            string result;
            DeviceWorkingMode inWorkingMode = base.DeviceInfo.WorkingMode;
            // Recovery or Fastboot mode marks the connection as changing state and fails without
            // issuing any adb command.
            if (inWorkingMode == DeviceWorkingMode.Recovery || inWorkingMode == DeviceWorkingMode.Fastboot)
            {
                base.Status = DeviceConnectionStatus.DeviceStatusChanging;
                return false;
            }
            else
            {
                // A failed "connect" ends the wait with false before any polling starts.
                if (!AdbHelper.Execute(task, string.Format("connect {0}", base.DeviceInfo.PSN), string.Empty, out result))
                    return false;
                WaitForDeviceTask adbTask = new WaitForDeviceTask(this, expectState, options);
                bool taskResult = task.ExecuteTask(adbTask);
                return taskResult;
            }
        }

        protected override bool DoShutdown(IAsyncTaskExecution task, DeviceShutdownKind kind)
        {
            // Stops at once when the base class refuses to record the reboot.
            if (!base.CheckAndRecordRebootNotPreventing(kind))
                return false;

            String cmd = string.Empty;

            // Only Reboot and RebootFastboot set a command here; other kinds keep the empty string
            // unless the adb branch sets RebootRecovery.
            switch (kind)
            {
                case DeviceShutdownKind.Reboot:
                    cmd = "reboot";
                    break;
                case DeviceShutdownKind.RebootFastboot:
                    cmd = "reboot-bootloader";
                    break;
            }
            DeviceWorkingMode inWorkingMode = base.DeviceInfo.WorkingMode;
            // These ranges rely on DeviceWorkingMode's numeric order. Modes from OS through
            // Recovery use adb; modes above Download up to Fastboot use fastboot; any other mode
            // returns false.
            if (inWorkingMode >= DeviceWorkingMode.OS
                && inWorkingMode <= DeviceWorkingMode.Recovery)
            {
                if (!OnShutdowning(kind))
                    return false;

                if (kind == DeviceShutdownKind.RebootRecovery)
                    cmd = "reboot recovery";

                return task.ExecuteTask(
                            AdbHelper.GetExecuteTask(cmd, base.DeviceInfo.PSN));
            }
            else if (inWorkingMode > DeviceWorkingMode.Download
                && inWorkingMode <= DeviceWorkingMode.Fastboot)
            {
                if (this.OnShutdowning(kind))
                {
                    String result = FastbootHelper.Execute(task, cmd, base.DeviceInfo.PSN);
                    // Fastboot counts as successful only when it returns an empty result.
                    if (String.IsNullOrEmpty(result))
                        return true;
                }
            }
            return false;
        }

        protected override bool DoRetryAuth(IAsyncTaskExecution task, object userState)
        {
            // The retry task is both queued on AuthScheduler and executed through the caller.
            AsyncTask exeTask = AdbHelper.GetRetryAuthTask(base.DeviceInfo.PSN);
            this.AuthScheduler.Add(exeTask);
            return task.ExecuteTask(exeTask);
        }

        public bool Forward(IAsyncTaskExecution task, ref int localPort, int remotePort)
        {
            return AdbHelper.Forward(task, ref localPort, remotePort, base.DeviceInfo.PSN);
        }

        public bool UnForward(IAsyncTaskExecution task, int localPort)
        {
            return AdbHelper.UnForward(task, localPort, base.DeviceInfo.PSN);
        }

        /// <summary>
        /// OnLosted is raised only when "disconnect" succeeds.
        /// </summary>
        protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            string result;
            bool ret = AdbHelper.Execute(task, string.Format("disconnect {0}", base.DeviceInfo.PSN), string.Empty, out result);
            if (ret)
                base.OnLosted();
            return ret;
        }

        protected override bool DoStartTcpListen(IAsyncTaskExecution task, System.Net.IPEndPoint host)
        {
            return false;
        }

        protected override bool DoStopTcpListen(IAsyncTaskExecution task)
        {
            string result;
            // The result of the "usb" command is ignored; success depends only on the following
            // "disconnect".
            AdbHelper.Execute(task, "usb", base.DeviceInfo.PSN, out result);
            bool ret = AdbHelper.Execute(task, string.Format("disconnect {0}", base.DeviceInfo.PSN), string.Empty, out result);
            if (ret)
                base.OnLosted();
            return ret;
        }

        public bool IsSupportADB
        {
            get { return true; }
        }

        public bool IsLocalConnection
        {
            get { return false; }
        }

        public string WiFiAddress
        {
            get
            {
                // Returns the device info's Id rather than its address.
                return base.DeviceInfo.Id;
            }
        }
    }
}
