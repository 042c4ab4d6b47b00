/*
 * Polls ADB for a device's state until the device is ready, a state ends the wait, the options
 * time out, or the task stops, updating the connection's status and raising step changes along the
 * way. OnWork hooks the device info's Changed event and runs DoWait, which queries the state once
 * per pass and handles Download, Fastboot, Recovery, Offline and Auth itself. Otherwise DoWait
 * runs WaitForDevice, which executes a status-window task and routes its output lines to
 * OnADBStatus. OnADBStatus completes that inner task on success or on a failing state, using
 * lastState and stateWatch to spot a state that lasts too long. Once ready, LoadInfo fills in
 * model, manufacturer, OS version and brand.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Common;
using ZALRELIN.Properties.Localization;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// 等待一个通过 ADB 连接的设备，
    /// 等待设备就绪
    /// </summary>
    class WaitForDeviceTask : AsyncTask
    {
        DeviceConnection connection;
        WaitReadyState expectState;
        ConnectionOptions options;
        /// <summary>
        /// Status-window task of the current WaitForDevice call; cleared at the start of each call
        /// and read by OnDeviceInfoChanged and OnADBStatus while it runs.
        /// </summary>
        IAsyncReadLineTask waitDeviceTask;
        /// <summary>
        /// Last "State:" value seen; with stateWatch it measures how long the device has stayed in
        /// one state.
        /// </summary>
        string lastState;
        Stopwatch stateWatch;

        public WaitForDeviceTask(DeviceConnection connection, WaitReadyState expectState, ConnectionOptions options)
        {
            this.connection = connection;
            this.expectState = expectState;
            this.options = options;
            // Resetting the tip status means the tip checks in DoWait and OnADBStatus start from
            // Normal rather than a value left by an earlier wait.
            this.connection.TipStatus = DeviceConnectionTipStatus.Normal;
        }
        /// <summary>
        /// Passes a non-empty PSN to the running status task when it implements IADBTransportTask,
        /// so the task follows the device's current serial; an empty PSN leaves the task's serial
        /// unchanged.
        /// </summary>
        void OnDeviceInfoChanged(object sender, EventArgs e)
        {
            IADBTransportTask t = waitDeviceTask as IADBTransportTask;
            if (t != null)
            {
                String sn = connection.DeviceInfo.PSN;
                if(!String.IsNullOrEmpty(sn))
                    t.DeviceSn = sn;
            }
        }

        /// <summary>
        /// The handler is attached only while DoWait runs and is removed in finally, even when
        /// DoWait throws, so this task stops receiving Changed events once it ends.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            DeviceBaseInfo info = connection.DeviceInfo;
            info.Changed += this.OnDeviceInfoChanged;
            try
            {
                return DoWait(info);
            }
            finally
            {
                info.Changed -= this.OnDeviceInfoChanged;
            }
        }

        /// <summary>
        /// Returns true only when the device became ready. Fastboot, Recovery or an Offline USB
        /// connection end the wait early with false; Download, Auth and other states fall through
        /// to WaitForDevice before the next pass.
        /// </summary>
        bool DoWait(DeviceBaseInfo deviceInfo)
        {
            bool isReady = false;
            bool hasGaveFixOfflineTask = false;
            // Each pass re-checks cancellation, readiness and the connection's timeout against
            // this task's WorkingTime and the given options.
            while (base.CanContinue && !isReady && !connection.CheckIsTimeout(WorkingTime, this.options))
            {
                AndroidDeviceStatus status = AdbHelper.GetDeviceState(this, deviceInfo.PSN);
                // With an Online expectation, any known state counts as ready. For example,
                // Offline or Recovery ends the loop here with true, before the switch runs and
                // without LoadInfo.
                if (this.expectState == WaitReadyState.Online)
                {
                    isReady = (status != AndroidDeviceStatus.Unknown
                        && status != AndroidDeviceStatus.None);
                    if (isReady)
                        break;
                }
                switch (status)
                {
                    // Download records the mode but does not end the wait; control continues to
                    // WaitForDevice.
                    case AndroidDeviceStatus.Download:
                        {
                            deviceInfo.WorkingMode = DeviceWorkingMode.Download;
                            connection.Status = DeviceConnectionStatus.DeviceStatusChanging;
                            break;
                        }
                    // Fastboot and Recovery end the wait with false after marking the connection
                    // as changing state.
                    case AndroidDeviceStatus.Fastboot:
                        {
                            deviceInfo.WorkingMode = DeviceWorkingMode.Fastboot;
                            connection.Status = DeviceConnectionStatus.DeviceStatusChanging;
                            return false;
                        }
                    case AndroidDeviceStatus.Recovery:
                        {
                            deviceInfo.WorkingMode = DeviceWorkingMode.Recovery;
                            connection.Status = DeviceConnectionStatus.DeviceStatusChanging;
                            return false;
                        }
                    case AndroidDeviceStatus.Offline:
                        {
                            USBDeviceConnection usbConnection = connection as USBDeviceConnection;
                            if (usbConnection != null)
                            {
                                // The fix-offline task runs at most once per DoWait call and only
                                // when the prepare check includes ReadyForConnect; if it succeeds,
                                // the loop re-polls the state.
                                if ((usbConnection.ConnectPrepareCheck() & DeviceConnectPrepareStatus.ReadyForConnect) == DeviceConnectPrepareStatus.ReadyForConnect
                                    && !hasGaveFixOfflineTask)
                                {
                                    hasGaveFixOfflineTask = true;
                                    if (base.ExecuteTask(usbConnection.GetFixOfflineTask(true)))
                                        continue;
                                }
                                //不显示提示 且 USB检测到有驱动的
                                if (connection.TipStatus != DeviceConnectionTipStatus.NoTip)
                                {
                                    usbConnection.Status = DeviceConnectionStatus.NeedPlugUSB;
                                    base.OnStepChanging("NeedReplug", TaskStep.PlugUSB);
                                }
                                return false;
                            }
                            // An Offline state on a non-USB connection does not end the wait and
                            // goes on to WaitForDevice.
                            break;
                        }
                    case AndroidDeviceStatus.Auth:
                        {
                            connection.Status = DeviceConnectionStatus.NeedAuth;
                            // The NeedAuth step is raised only when the tip is not already
                            // NeedAuth, so repeated passes do not repeat it.
                            if (connection.TipStatus != DeviceConnectionTipStatus.NeedAuth)
                                base.OnStepChanging("NeedAuth", TaskStep.NeedAuth);
                            break;
                        }
                    default:
                        break;
                }

                //如果有设备，另卡
                if (status == AndroidDeviceStatus.Device || (isReady = this.WaitForDevice(this, deviceInfo, status)))
                {
                    isReady = true;
                    connection.Status = DeviceConnectionStatus.Normal;
                    base.OnStepChanging("Ready", TaskStep.Ready);
                    this.LoadInfo();
                    break;
                }
                // After a failed wait, the connection status chooses the pause before the next
                // poll: 500 ms for NeedAuth, none for a state change, and 3000 ms for offline-type
                // statuses.
                switch (connection.Status)
                {
                    case DeviceConnectionStatus.NeedAuth:
                        {
                            status = AndroidDeviceStatus.Auth;
                            Sleep(500);
                            break;
                        }
                    case DeviceConnectionStatus.DeviceStatusChanging:
                        status = AndroidDeviceStatus.Recovery;
                        break;
                    case DeviceConnectionStatus.OfflineAndroidUnknown:
                    case DeviceConnectionStatus.UnauthorizedName:
                    case DeviceConnectionStatus.Offline:
                        {
                            // For offline-type statuses on a USBADBConnection, FixPSN is tried on
                            // every pass before the state is re-read.
                            USBADBConnection usbConnection = connection as USBADBConnection;
                            if (usbConnection != null)
                                usbConnection.FixPSN(this);
                            status = AdbHelper.GetDeviceState(this, deviceInfo.PSN);
                            Sleep(3000);
                            break;
                        }
                }
            }
            return isReady;
        }

        /// <summary>
        /// Returns false without running anything when the PSN is empty. Otherwise it picks a
        /// fastboot status task when the working mode is Fastboot and an ADB one otherwise, then
        /// runs it through the caller while OnADBStatus receives every output line.
        /// </summary>
        bool WaitForDevice(IAsyncTaskExecution task, DeviceBaseInfo deviceInfo, AndroidDeviceStatus adbState)
        {
            bool ret = false;
            string sn = deviceInfo.PSN;
            if (!String.IsNullOrEmpty(sn))
            {
                bool isFire = false;
                this.waitDeviceTask = null;
                try
                {
                    if (deviceInfo.WorkingMode == DeviceWorkingMode.Fastboot)
                    {
                        this.waitDeviceTask = FastbootHelper.GetStatusWindowTask(task, sn, null, null);
                    }
                    else
                    {
                        this.waitDeviceTask = (IAsyncReadLineTask)AdbHelper.GetStatusWindowTask(task, sn);
                    }
                    // Set only after the task was obtained, so finally touches only a task that
                    // was actually created.
                    isFire = true;
                    this.waitDeviceTask.NewOutputLine += this.OnADBStatus;
                    // Restarts the stopwatch so the 20-second check in OnADBStatus counts from the
                    // start of this wait.
                    this.stateWatch = Stopwatch.StartNew();
                    ret = task.ExecuteTask(this.waitDeviceTask);
                }
                finally
                {
                    // Unsubscribes the handler and closes the underlying process when the task is
                    // an AsyncProcessTask, so no further lines arrive after the wait.
                    if (isFire && this.waitDeviceTask != null)
                    {
                        this.waitDeviceTask.NewOutputLine -= this.OnADBStatus;
                        AsyncProcessTask wt = this.waitDeviceTask as AsyncProcessTask;
                        if (wt != null)
                            wt.CloseProcess(true);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Handles one output line of the status task. Only lines starting with "State:", compared
        /// without case, are parsed; for example "State: device" yields "device", which
        /// AdbHelper.GetDeviceState maps to a status. Every line, parsed or not, then reaches the
        /// timeout check at the end.
        /// </summary>
        void OnADBStatus(object sender, AsyncTaskReadLineEventArgs e)
        {
            Loger.WriteLine(string.Format("OnADBStatus {0}", e.Result), LogLevel.Info);
            String line = e.Result;
            if (!string.IsNullOrEmpty(line) && line.StartsWith("State:", StringComparison.OrdinalIgnoreCase))
            {
                DeviceBaseInfo deviceInfo = this.connection.DeviceInfo;
                string state = line.Substring("State:".Length).Trim();
                AndroidDeviceStatus devState = AdbHelper.GetDeviceState(state);

                //当设备 PSN 不匹配时, 会导致处于 Auth 状态, PSN 异常设备会处于 Offline 状态,
                // 当处于这两中状态时, 如果长时间无法进入 Device 状态, 尝试修复设备 PSN. 这种情况在 win7 需要修复 psn 设备.
                if (state != this.lastState)
                {
                    this.lastState = state;
                    this.stateWatch = Stopwatch.StartNew();
                }
                else if (this.stateWatch.Elapsed.TotalSeconds > 20)
                {
                    this.lastState = state;
                    this.stateWatch = Stopwatch.StartNew();
                    if (devState == AndroidDeviceStatus.Unknown || devState == AndroidDeviceStatus.Offline)
                    {
                        USBADBConnection usbConnection = this.connection as USBADBConnection;
                        if (usbConnection != null && usbConnection.FixPSN(this.waitDeviceTask as IAsyncTaskExecution))
                        {
                            // Clearing lastState makes the next line count as a change; returning
                            // here skips both the switch and the timeout check for this line.
                            this.lastState = String.Empty;
                            return;
                        }
                    }
                }

                switch (devState)
                {
                    case AndroidDeviceStatus.None:
                        break;
                    case AndroidDeviceStatus.Unknown:
                        break;
                    // Device completes the status task successfully, which ends WaitForDevice's
                    // wait.
                    case AndroidDeviceStatus.Device:
                        e.Task.FireCompleted(true);
                        break;
                    case AndroidDeviceStatus.Fastboot:
                        {
                            // With an Online expectation, Fastboot fails the status task;
                            // otherwise the mode is recorded and the wait goes on.
                            if (this.expectState == WaitReadyState.Online)
                            {
                                e.Task.FireCompleted(false);
                                break;
                            }
                            else
                            {
                                deviceInfo.WorkingMode = DeviceWorkingMode.Fastboot;
                                connection.Status = DeviceConnectionStatus.DeviceStatusChanging;
                                break;
                            }
                        }
                    case AndroidDeviceStatus.Recovery:
                        {
                            // Same rule as Fastboot: fail under Online, otherwise record Recovery
                            // and keep waiting.
                            if (this.expectState == WaitReadyState.Online)
                            {
                                e.Task.FireCompleted(false);
                                break;
                            }
                            else
                            {
                                deviceInfo.WorkingMode = DeviceWorkingMode.Recovery;
                                connection.Status = DeviceConnectionStatus.DeviceStatusChanging;
                            }
                            break;
                        }
                    case AndroidDeviceStatus.Offline:
                        {
                            IUSBDeviceBaseInfo usbDeviceInfo = this.connection.DeviceInfo as IUSBDeviceBaseInfo;
                            // Offline is ignored when the USB driver is Installed, the PSN is
                            // empty, or the PSN contains "&".
                            if ((usbDeviceInfo != null && usbDeviceInfo.DriverInstallState == DeviceDriverInstallState.Installed)
                                || string.IsNullOrEmpty(deviceInfo.PSN) || deviceInfo.PSN.Contains("&"))
                                break;
                            // Without the expert interface, both the status task and this task
                            // complete with false.
                            if (usbDeviceInfo != null && !usbDeviceInfo.ContainsExpertInterface())
                            {
                                e.Task.FireCompleted(false);
                                this.FireCompleted(false);
                            }
                            // With NoTip set, the status becomes NeedPlugUSB but the status task
                            // keeps running; otherwise the PlugUSB step is raised on the status
                            // task and it fails.
                            connection.Status = DeviceConnectionStatus.NeedPlugUSB;
                            //不显示提示 且 USB检测到有驱动的
                            if (connection.TipStatus == DeviceConnectionTipStatus.NoTip)
                                break;
                            ((IAsyncTaskExecution)e.Task).OnStepChanging("NeedReplug", TaskStep.PlugUSB);
                            e.Task.FireCompleted(false);
                            break;
                        }
                    case AndroidDeviceStatus.Auth:
                        {
                            Loger.WriteLine(string.Format("OnADBStatus NeedAuth", e.Result), LogLevel.Info);
                            // Under Online, Auth fails the status task; otherwise the connection
                            // is marked NeedAuth and the step is raised unless that tip is already
                            // shown.
                            if (this.expectState == WaitReadyState.Online)
                            {
                                e.Task.FireCompleted(false);
                            }
                            else
                            {
                                connection.Status = DeviceConnectionStatus.NeedAuth;
                                if (connection.TipStatus != DeviceConnectionTipStatus.NeedAuth)
                                    ((IAsyncTaskExecution)e.Task).OnStepChanging("NeedAuth", TaskStep.NeedAuth);
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            // Fails the status task once the connection's timeout passes, even when no state line
            // arrives.
            if (connection.CheckIsTimeout(WorkingTime, this.options))
            {
                e.Task.FireCompleted(false);
            }
        }

        /// <summary>
        /// Runs only after DoWait saw the device ready. Each value is queried over ADB with the
        /// device's PSN and assigned only when the helper reports success.
        /// </summary>
        private void LoadInfo()
        {
            DeviceBaseInfo deviceInfo = this.connection.DeviceInfo;
            USBDeviceBaseInfo usbDeviceInfo = deviceInfo as USBDeviceBaseInfo;
            bool isManufacturerNameDetected = deviceInfo.ModelDetected;
            bool isBrandNameDetected = deviceInfo.ManufacturerDetected;

            String str;
            string lowerModel;
            // Outside WPD mode, the model is always queried. In WPD mode, it is queried only when
            // ModelDetected is false and no WPD name is available.
            if (this.connection.Mode != DeviceConnectionMode.WPD
                || (!isManufacturerNameDetected && (usbDeviceInfo == null || !usbDeviceInfo.HasWpdName)))
            {
                if (AdbHelper.GetDeviceModel(this, deviceInfo.PSN, out lowerModel))
                    deviceInfo.Model = lowerModel.UpperFirstChar();
            }

            string lowerManufacturer;
            if (this.connection.Mode != DeviceConnectionMode.WPD
                || (!isBrandNameDetected && (usbDeviceInfo == null || !usbDeviceInfo.HasWpdName)))
            {
                if (AdbHelper.GetDeviceManufacturer(this, deviceInfo.PSN, out lowerManufacturer))
                    deviceInfo.Manufacturer = lowerManufacturer.UpperFirstChar();
            }

            //get sdk or version
            if (AdbHelper.GetDeviceBuildVersion(this, deviceInfo.PSN, 20000, out str))
            {
                // A one-character release such as "9" becomes "9.0", so Version parses it as 9.0,
                // while "5.1.1" parses as 5.1.1. A value starting with a non-digit is skipped. A
                // parse failure, or a null or empty value, throws inside the try and is only
                // logged.
                try
                {
                    //有些手机的 ro.build.version.release 显示只有一个非数字字符
                    if (!string.IsNullOrEmpty(str) && str.Length == 1)
                        str += ".0";
                    //仅首字母为数字才处理
                    if (Char.IsDigit(str, 0))
                        deviceInfo.OSVersion = new Version(str);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Load Version Error: ", ex);
                }
            }
            // Falls back to the SDK level when no version was set or its major part is 0.
            if (deviceInfo.OSVersion == null || deviceInfo.OSVersion.Major == 0)
            {
                if (AdbHelper.GetDeviceBuildSdk(this, deviceInfo.PSN, 20000, out str))
                {
                    /*
                     * Lollipop                Android 5.0
		   Lollipop, MR1            Android 5.1*/

                    try
                    {
                        // "20" and "21" map to 5.0 and "22" to 5.1. Any other value is compared as
                        // a string with "20": "23" gives 5.0, while "19" leaves the version
                        // unchanged.
                        switch (str)
                        {
                            case "20":
                            case "21":
                                deviceInfo.OSVersion = new Version(5, 0);
                                break;
                            case "22":
                                deviceInfo.OSVersion = new Version(5, 1);
                                break;
                            default:
                                {
                                    if (string.Compare(str, "20") > 0)
                                        deviceInfo.OSVersion = new Version(5, 0);
                                    break;
                                }
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("Load Version Sdk Error: ", ex);
                    }
                }
            }
            String brand;
            // Brand is queried only when it is still empty, so an existing brand is kept.
            if (String.IsNullOrEmpty(deviceInfo.Brand))
            {
                if (AdbHelper.GetDeviceProp(this, deviceInfo.PSN, "ro.product.brand", 20000, out brand))
                {
                    deviceInfo.Brand = brand;
                }
            }
        }
    }
}
