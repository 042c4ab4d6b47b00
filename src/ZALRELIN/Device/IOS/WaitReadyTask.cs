/*
 * Drives an iOS device connection into a ready state as an async task. OnWork returns at once for
 * Paired; for the other states it loops while the device is present and the connection has not
 * timed out. Each pass calls WaitReady, which validates an existing pair record or probes the
 * backup service, may check escrow and lock state, and otherwise falls back to WaitPaired and
 * DoPair, which repeat lockdown Pair calls. CheckAuthStatus is the shared classifier that turns
 * each lockdown code into a connection status, step notifications and corrective device actions.
 * After success, device info is refreshed and MiniTunes version setup must succeed, and for Mtp
 * the WPD node must also come up.
 */
using System;

using ZALRELIN.Common.Async;
using ZALRELIN.Common.Device.Data;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Protocols.Data;
using ZALRELIN.Common.Device.Data.DevicePower;
using ZALRELIN.Common;
using ZALRELIN.Device.Version3.Power;
using ZALRELIN.Device.IOS.MT.Video;


namespace ZALRELIN.Device.IOS
{
    class WaitReadyTask : AsyncTask
    {
        IOSUSBConnection connection;
        AMDevice device;
        WaitReadyState expectState;
        ConnectionOptions options;
        /// <summary>
        /// Set to true once DoFixOffline succeeds, so later ServiceLimit or MuxConnect results in
        /// the same run don't repeat the repair. It is reset when each waiting run starts and stays
        /// false after a failed repair, so the next such result tries again.
        /// </summary>
        bool fixedOffline;

        /// <summary>
        /// device is taken from connection.BaseDevice once here, so every later call acts on that
        /// same device object.
        /// </summary>
        public WaitReadyTask(IOSUSBConnection connection, WaitReadyState expectState,
            ConnectionOptions options)
        {
            this.connection = connection;
            device = connection.BaseDevice;
            this.expectState = expectState;
            this.options = options;
        }

        /// <summary>
        /// Returns true only when the device reached the expected state; Paired counts as already
        /// satisfied without contacting the device. The other states also need InitMiniTunesVersion
        /// to succeed, and Mtp additionally needs WaitMtpReady.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            if (CanContinue)
            {
                switch (expectState)
                {
                    case WaitReadyState.Paired:
                        result = true;
                        break;

                    case WaitReadyState.Pairable:
                    case WaitReadyState.Escorted:
                    case WaitReadyState.Mtp:
                        // The loop ends on success, cancellation, the device leaving, a connection
                        // timeout, or the user refusing pairing.
                        connection.Status = DeviceConnectionStatus.Waiting;

                        fixedOffline = false;
                        result = false;
                        while (!result && CanContinue && device.IsArrived 
                            && !connection.CheckIsTimeout(WorkingTime, options))
                        {
                            // 配对；
                            bool firstPaired;
                            // firstPaired is true when WaitReady's initial check succeeded, and
                            // false when success came only through the pairing loop.
                            LockdownErrorCode err = WaitReady(this,expectState, out firstPaired);
                            result = err == LockdownErrorCode.Success;
                            if (result)
                            {
                                connection.Status = DeviceConnectionStatus.Normal;
                                OnStepChanging("Ready", TaskStep.DeviceReady);

                                // After a pairing done through the loop, a device-arrival wait is
                                // registered and FixFirstPaired may wait for the device to
                                // reconnect. Its result replaces result, so a failed wait sends
                                // the outer loop round again.
                                if (!firstPaired)
                                {
                                    //在配对成功后检查一下是不是第一次配对，如果是，移除档；
                                    IAsyncTask waitArriveTask = 
                                        DeviceListener.AddWait(device.PSN, null, null);
                                    result = FixFirstPaired(this, waitArriveTask, options);
                                    waitArriveTask.Dispose();
                                }
                            }
                            else if (err == LockdownErrorCode.UserDeniedPairing)
                            {
                                //拒绝信任跳出；
                                break;
                            }
                        }

                        // Reached only after a successful loop; device info is refreshed before
                        // InitMiniTunesVersion, and a failure there makes the whole task fail.
                        if (result)
                        {
                            connection.Status = DeviceConnectionStatus.Normal;
                            OnStepChanging("Ready", TaskStep.DeviceReady);
                            connection.UpdateDeviceInfo(this);

                            //必须要smis标签
                            result = connection.InitMiniTunesVersion();
                        }
						
                        if (result && expectState == WaitReadyState.Mtp)
                        {
                            result = WaitMtpReady();
                        }
                        break;
                }
                
            }
            return result;
        }

        /// <summary>
        /// Acts only on devices whose product version major is 7: it polls each second for up to 10
        /// s for the device to leave, then waits up to 20 s for waitArriveTask and sleeps 1 s more
        /// on success. Other versions return true at once. All events except Video are held back
        /// throughout, and the finally block releases them even if a wait throws.
        /// </summary>
        bool FixFirstPaired(IAsyncTaskExecution task, IAsyncTask waitArriveTask, ConnectionOptions options)
        {
            bool result = true;
            connection.BeginPreventEvents(PreventingEvents.All & ~PreventingEvents.Video);
            try
            {
                if (device.Info.ProductVersion.Major == 7)
                {
                    int tickCount = Environment.TickCount;
                    // Subtracting TickCount values stays correct across the counter's wraparound
                    // because int subtraction wraps.
                    while (device.IsArrived && Environment.TickCount - tickCount < 10000)
                    {
                        task.Sleep(1000);
                    }
                    result = task.WaitTaskDone(waitArriveTask, 20000);
                    if (result)
                    {
                        task.Sleep(1000);
                    }
                }
            }
            finally
            {
                connection.EndPreventEvents();
            }
            return result;
        }

        /// <summary>
        /// Returns Success when an existing pair record validates (Read counts as Success), or,
        /// without a record, when the backup-service probe succeeds; device.DisConnect follows that
        /// probe. For Escorted, an escrow probe after a successful first check can replace the
        /// code. Any other outcome is classified by CheckAuthStatus, except MissingPairRecord, then
        /// passed to WaitPaired, which blocks until pairing succeeds, the user refuses, or the task
        /// stops.
        /// </summary>
        LockdownErrorCode WaitReady(IAsyncTaskExecution task, WaitReadyState expectState, out bool firstPaired)
        {
            LockdownErrorCode errorCode = LockdownErrorCode.Undefined;
            firstPaired = false;
            // A cancelled task returns Undefined without touching the device.
            if (task.IsCancelled)
            {
                return errorCode;
            }

            //--如果已经pair过，先验证，否则检查锁屏状态
            if (device.HavePairedRecord())
            {
                // 如果pair过，直接验证pair；
                errorCode = device.ValidatePair();

                // 如果secure验证状态Read，当做成功；
                if (errorCode == LockdownErrorCode.Read)
                {
                    errorCode = LockdownErrorCode.Success;
                }
            }
            else //--没pair过
            {
                errorCode = CheckEscrow(task);
                device.DisConnect();
            }

            if (task.IsCancelled)
            {
                return errorCode;
            }

            firstPaired = (errorCode == LockdownErrorCode.Success);
            if (firstPaired)
            {
                if (expectState == WaitReadyState.Escorted)
                {
                    errorCode = CheckEscrow(task);
                    // Only the locked case waits here, for an unlock. The other listed cases
                    // adjust the device or connection and leave a non-Success code, so WaitPaired
                    // runs next.
                    switch (errorCode)
                    {
                        case LockdownErrorCode.PasswordProtected:                                               //--锁状态
                        case LockdownErrorCode.EscrowLocked:
                            connection.Status = DeviceConnectionStatus.Locked;
                            if (connection.TipStatus != DeviceConnectionTipStatus.UnlockIOS11UsbHub)
                            {
                                task.OnStepChanging("NeedUnlock", TaskStep.WaitUnlock);
                            }
                            errorCode = WaitUnlockEscrow(task, expectState, -1);
                            break;

                        case LockdownErrorCode.MissingHostID:
                        case LockdownErrorCode.InvalidHostID:
                        case LockdownErrorCode.SessionInactive:
                        case LockdownErrorCode.InvalidPairRecord:
                            device.Unpair();
                            break;
                            

                        case LockdownErrorCode.ServiceLimit:                                                    //--double 没有信任，需要重新走机器
                            if (!fixedOffline)                                                                  //--要求先配对
                            {
                                fixedOffline = connection.DoFixOffline(task, true);
                                if (!fixedOffline)
                                {
                                    connection.Status = DeviceConnectionStatus.Offline;
                                    if (connection.TipStatus != DeviceConnectionTipStatus.ReplugUsbHub)
                                    {
                                        task.OnStepChanging("NeedReplug", TaskStep.NeedReplug);
                                    }
                                }
                            }
                            break;

                        case LockdownErrorCode.EscrowFailure:
                            device.InvalidEscrowBag();
                            // Reset to Undefined so CheckAuthStatus below takes its default branch
                            // instead of invalidating the escrow bag a second time.
                            errorCode = LockdownErrorCode.Undefined;
                            break;

                        default:
                            break;
                    }
                }
            }

            if (errorCode != LockdownErrorCode.Success)
            {
                // MissingPairRecord skips this classification, but WaitPaired's own Pair calls
                // still go through CheckAuthStatus.
                if (errorCode != LockdownErrorCode.MissingPairRecord)
                {
                    CheckAuthStatus(task, errorCode);
                }
                
                errorCode = WaitPaired(task, expectState, -1);
            }
            return errorCode;
        }

        /// <summary>
        /// Starts the backup service, returns the lockdown code from StartInternal and disposes the
        /// service either way; exceptions are logged and rethrown to the caller.
        /// </summary>
        LockdownErrorCode CheckEscrow(IAsyncTaskExecution task)
        {
            LockdownErrorCode errorCode = LockdownErrorCode.Undefined;
            try
            {
                using (Service service = new Service(device, BackupService.ServiceName))
                {
                    errorCode = service.StartInternal(true, false, false);
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Check device unlock error: ", ex);
				throw;
            }
            return errorCode;
        }

        /// <summary>
        /// Probes escrow every 250 ms until Success or SessionInactive, cancellation, or a
        /// connection timeout from CheckIsTimeout with WorkingTime and options. Each
        /// PasswordProtected reply marks the connection Locked.
        /// </summary>
        LockdownErrorCode WaitUnlockEscrow(IAsyncTaskExecution task, WaitReadyState expectState, int timeout)
        {
            LockdownErrorCode errorCode = LockdownErrorCode.Undefined;
            while (errorCode != LockdownErrorCode.Success 
                && task.CanContinue
                && errorCode != LockdownErrorCode.SessionInactive
                && !connection.CheckIsTimeout(task.WorkingTime, options))
            {
                errorCode = CheckEscrow(task);
                switch (errorCode)
                {
                    case LockdownErrorCode.PasswordProtected:  //--锁状态
                        connection.Status = DeviceConnectionStatus.Locked;
                        if (connection.TipStatus != DeviceConnectionTipStatus.UnlockIOS11UsbHub)
                        {
                            task.OnStepChanging("NeedUnlock", TaskStep.WaitUnlock);
                        }
                        break;                    
                        
                    default:
                        break;
                }

                task.Sleep(250);
            }
            return errorCode;
        }

        /// <summary>
        /// Repeats DoPair until Success or UserDeniedPairing, cancellation or timeout, and an
        /// exception in one attempt is logged before the loop tries again. PairingProhibited ends a
        /// DoPair call but not this loop.
        /// </summary>
        LockdownErrorCode WaitPaired(IAsyncTaskExecution task, WaitReadyState expectState, int timeout)
        {
            LockdownErrorCode errorCode = LockdownErrorCode.Undefined;
            while (errorCode != LockdownErrorCode.Success && errorCode != LockdownErrorCode.UserDeniedPairing
                && task.CanContinue && !connection.CheckIsTimeout(task.WorkingTime, options))
            {
                try
                {
                    errorCode = DoPair(task, expectState);
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }
            }
            return errorCode;
        }

        /// <summary>
        /// Opens one session and calls Pair every 250 ms until CheckAuthStatus calls the code
        /// final, Success is reached, or the task stops. Codes such as
        /// PairingDialogResponsePending, PasswordProtected or MuxConnect keep looping in the same
        /// session. With the device absent it sleeps 10 ms and returns Undefined so WaitPaired
        /// polls again.
        /// </summary>
        LockdownErrorCode DoPair(IAsyncTaskExecution task, WaitReadyState expectState)
        {            
            LockdownErrorCode errorCode = LockdownErrorCode.Undefined;
            if (device.IsArrived)
            {
                using (Session session = new Session(device.Id))
                {
                    //--pair=0, need tap trust
                    //--pair=2, need input password
                    while (errorCode != LockdownErrorCode.Success && task.CanContinue
                        && !connection.CheckIsTimeout(task.WorkingTime, options))
                    {
                        errorCode = session.Client.Pair();
                        if (CheckAuthStatus(task, errorCode))
                        {
                            return errorCode;
                        }
                        task.Sleep(250);
                    }
                }
            }
            else
            {
                task.Sleep(10);
            }
            
            return errorCode;
        }

        /// <summary>
        /// Returns true when the code ends the current Pair loop and false when it should be
        /// retried. Along the way it sets connection status, raises step notifications unless the
        /// tip status already shows the matching hub hint, and may unpair or invalidate stored
        /// data.
        /// </summary>
        bool CheckAuthStatus(IAsyncTaskExecution task, LockdownErrorCode errorCode)
        {
            bool isEnd = false;
            switch (errorCode)
            {
                case LockdownErrorCode.Success:                     //--pair is ok
                    device.Info.MakeDirted();
                    isEnd = true;
                    break;

                case LockdownErrorCode.PairingProhibited://--user deny trust
                case LockdownErrorCode.UserDeniedPairing:
                    connection.Status = DeviceConnectionStatus.UserDenyed;
                    task.OnStepChanging("UserDeniedAuth", TaskStep.DenyedAuth);
                    isEnd = true;
                    break;

                case LockdownErrorCode.Read:
                    // From major version 11 onward a Read result is reported as a locked device;
                    // older versions just end the loop.
                    if (device.Info.ProductVersion.Major >= 11)
                    {
                        connection.Status = DeviceConnectionStatus.Locked;
                        if (connection.TipStatus != DeviceConnectionTipStatus.UnlockIOS11UsbHub)
                        {
                            task.OnStepChanging("NeedUnlock", TaskStep.WaitUnlock);
                        }
                    }
                    isEnd = true;
                    break;

                case LockdownErrorCode.Write:
                case LockdownErrorCode.NotConnected:
                case LockdownErrorCode.TimeOut:
                case LockdownErrorCode.ServiceProhibited:
                    // Transient failures wait a second before ending the loop, so the next Pair
                    // attempt is not immediate.
                    base.Sleep(1000);
                    isEnd = true;
                    break;

                case LockdownErrorCode.PasswordProtected:
                case LockdownErrorCode.EscrowLocked:
                    connection.Status = DeviceConnectionStatus.Locked;
                    if (connection.TipStatus != DeviceConnectionTipStatus.UnlockIOS11UsbHub)
                    {
                        task.OnStepChanging("NeedUnlock", TaskStep.WaitUnlock);
                    }
                    break;

                case LockdownErrorCode.PairingDialogResponsePending://--wait user accept trusting, popup a dialog 
                case LockdownErrorCode.MissingPairRecord:
                case LockdownErrorCode.MissingHostID:
                case LockdownErrorCode.InvalidHostID:
                case LockdownErrorCode.SessionInactive:
                case LockdownErrorCode.InvalidPairRecord:
                case LockdownErrorCode.EscrowFailure:
                    // EscrowFailure and InvalidHostID invalidate their own data, and
                    // MissingHostID, SessionInactive and InvalidPairRecord unpair.
                    // PairingDialogResponsePending and MissingPairRecord only report NoPaired and
                    // keep waiting.
                    if (errorCode == LockdownErrorCode.EscrowFailure)
                    {
                        device.InvalidEscrowBag();
                    }
                    else if (errorCode == LockdownErrorCode.InvalidHostID)
                    {
                        device.InvalidHostID();
                    }
                    else if (errorCode != LockdownErrorCode.PairingDialogResponsePending
                        && errorCode != LockdownErrorCode.MissingPairRecord)
                    {
                        device.Unpair();
                    }
                    connection.Status = DeviceConnectionStatus.NoPaired;
                    if (connection.TipStatus != DeviceConnectionTipStatus.PlugUsbHub)
                    {
                        task.OnStepChanging("NeedAuth", TaskStep.NeedAuth);
                    }
                    break;

                case LockdownErrorCode.MuxConnect:
                    // Offline repair is tried until one attempt succeeds; after that, MuxConnect
                    // just retries without repairing again in this run.
                    if (!fixedOffline)
                    {
                        fixedOffline = connection.DoFixOffline(task, true);
                        if (!fixedOffline)
                        {
                            connection.Status = DeviceConnectionStatus.Offline;
                            if (connection.TipStatus != DeviceConnectionTipStatus.ReplugUsbHub)
                            {
                                task.OnStepChanging("NeedReplug", TaskStep.NeedReplug);
                            }
                            
                        }
                    }
                    break;

                default:
                    isEnd = true;
                    break;
            }
            return isEnd;
        }

        /// <summary>
        /// Returns true when the refreshed device node has a WPD node with Normal status. If not,
        /// once WaitUnlock reports the device unlocked, it waits 200 ms and runs DoFixOffline. If
        /// that succeeds, it re-polls the node every 500 ms for up to 60 s.
        /// </summary>
        bool WaitMtpReady()
        {
            bool result = false;
            if (CanContinue)
            {
                connection.DeviceInfo.DeviceNode.Refresh();

                IDeviceNodeInfo deviceInfo = connection.DeviceInfo.DeviceNode.WpdNode;
                result = (deviceInfo != null 
                    && deviceInfo.Status == DeviceNodeStatus.Normal);

                // 判断是否解锁；
                if (!result && WaitUnlock())
                {
                    Sleep(200);
                    if (connection.DoFixOffline(this, true))
                    {
                        //临时方案，未找到检测标志；
                        int tickCount = Environment.TickCount;
                        while (!result && Environment.TickCount - tickCount < 60000)
                        {
                            connection.DeviceInfo.DeviceNode.Refresh();

                            deviceInfo = connection.DeviceInfo.DeviceNode.WpdNode;
                            result = (deviceInfo != null
                                && deviceInfo.Status == DeviceNodeStatus.Normal);
                            if (!result)
                            {
                                Sleep(500);
                            }
                        }
                    }
                        
                }

            }
            return result;
        }

        /// <summary>
        /// Polls the device's PasswordProtected flag every 250 ms while the task can continue,
        /// marking the connection Locked; a refused step notification cancels the task and returns
        /// false. Returns true only when the flag was last read as false, so cancellation mid-wait
        /// yields false.
        /// </summary>
        bool WaitUnlock()
        {
            bool passwordProtected = true;
            while (CanContinue && ((passwordProtected = device.Info.PasswordProtected)))
            {
                connection.Status = DeviceConnectionStatus.Locked;
                if (connection.TipStatus != DeviceConnectionTipStatus.UnlockIOS11UsbHub)
                {
                    if (!OnStepChanging("NeedUnlock", TaskStep.WaitUnlock))
                    {
                        Cancel();
                        return false;
                    }
                }
                
                Sleep(250);
            }
            return !passwordProtected;
        }

        /// <summary>
        /// Exposes the connection's device info, including the data refreshed by UpdateDeviceInfo.
        /// </summary>
        public USBDeviceBaseInfo DeviceInfo
        {
            get { return connection.DeviceInfo; }
        }
    }
}
