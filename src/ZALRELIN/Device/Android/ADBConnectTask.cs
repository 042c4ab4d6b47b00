/*
 * Brings an Android device to a connected state by starting its daemon, opening the session's USB
 * command channel and loading device and storage info. It retries until a failure count reaches
 * five or the task is cancelled. OnWork runs the loop and calls StartDaemon, ConnectDaemon and
 * LoadInfo, and calls InstallDaemon when the daemon is missing or will not start. The steps and
 * handlers write the local status field, which starts from the connection's status and is read
 * through Status after the task ends.
 */
using ZALRELIN.Device.Channel;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Localization;
using ZALRELIN.Utility;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android
{
    class ADBConnectTask : AsyncTask
    {
        private AndroidDevice device;
        private IAndroidDeviceConnection connection;
        private IUSBDeviceConnection usbConnection;
        /// <summary>
        /// Only the NeedAuth handler copies its value back to the connection; Offline,
        /// WaitToConfirm, Connected and Disconnected stay local to this task.
        /// </summary>
        private DeviceConnectionStatus status;

        private bool installedDaemon;

        public ADBConnectTask(AndroidDevice device, IAndroidDeviceConnection connection)
        {
            this.device = device;
            this.connection = connection;
            this.status = connection.Status;
            this.usbConnection = connection as IUSBDeviceConnection;
        }


        protected override bool OnWork(object workUserState)
        {
            if (IsCancelled)
                return false;

            bool ret = false;
            int nConnectFail = 0;
            // Milliseconds to wait after a successful daemon start; any mode other than WinUSB
            // resets it to 0 before the sleep. A WinUSB device therefore waits 500 ms on the first
            // pass and 2000 ms after any failure.
            int waitStartDaemon = 500;
            bool stopDaemon = false;
            bool installDaemonFailed = false;
            var deviceInfo = connection.DeviceInfo;

            while (true)
            {
                try
                {
                    // Suppose the daemon starts every time but the connect always fails. The count
                    // then goes 1, 3, 5, because the first failure adds one and later failures add
                    // one at the failure check and one more before the sleep, so the loop ends
                    // after three passes.
                    while (nConnectFail < 5 && !IsCancelled)
                    {
                        try
                        {
                            if (stopDaemon)
                            {
                                Loger.Trace("stop daemon...");
                                OnStepChanging("StopDaemon", TaskStep.Exec_50);
                                device.DaemonManager.Stop(this);
                                stopDaemon = false;
                            }

                            if (IsCancelled)
                                break;

                            bool successed = StartDaemon(usbConnection);

                            if (successed)
                            {
                                OnStepChanged(0, 0.2);

                                if (IsCancelled)
                                    break;

                                if (connection.Mode != DeviceConnectionMode.WinUSB)
                                    waitStartDaemon = 0;

                                Sleep(waitStartDaemon);
                                OnStepChanged(20, 0.2);

                                if (IsCancelled)
                                    break;

                                successed = ConnectDaemon(usbConnection, deviceInfo);

                                if (successed)
                                {
                                    OnStepChanged(40, 0.2);

                                    if (IsCancelled)
                                        break;

                                    // A successful update check restarts the pass without counting
                                    // a failure, so the daemon is started and connected again; a
                                    // failed check falls through to the session test.
                                    if (ExecuteTask(device.DaemonManager.GetCheckUpdateDaemonTask(null, null)))
                                        continue;

                                    if (IsCancelled)
                                        break;

                                    if (device.SessionMgr.Session.InSession)
                                    {
                                        if (LoadInfo(usbConnection))
                                        {
                                            ret = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        Loger.Error("daemon not respond");
                                    }
                                }
                                nConnectFail++;
                                waitStartDaemon = 2000;
                                // The first failure skips the sleep and the second count, and sets
                                // stopDaemon so the next pass stops the daemon before starting it
                                // again.
                                if (nConnectFail == 1)
                                {
                                    stopDaemon = true;
                                    continue;
                                }
                            }
                            else
                            {
                                // This path is taken at most once, guarded by installDaemonFailed,
                                // and only after a counted failure. The daemon is uninstalled and
                                // then reinstalled, and a failed reinstall ends the retry loop.
                                if (!IsCancelled && nConnectFail > 0 && !installDaemonFailed)
                                {
                                    Loger.Error("daemon start failed");
                                    installDaemonFailed = true;
                                    ExecuteTask((device.DaemonManager.GetUnInstallTask(AppUninstallOptions.None, null, null)));
                                    if (!InstallDaemon())
                                        break;
                                }
                            }
                        }
                        catch (DeviceNotFoundException)
                        {
                            Loger.Error("device not found");
                        }
                        catch (DaemonNotExistsException)
                        {
                            Loger.Error("daemon not exist");
                            // A failed install ends the retry loop; otherwise the failure is
                            // counted and the next pass starts the newly installed daemon.
                            if (!InstallDaemon())
                                break;
                        }
                        catch (ADBProtocolFaultException)
                        {
                            Loger.Error("protocol fault");
                        }
                        nConnectFail++;
                        if (IsCancelled)
                            break;
                        Sleep(2000);
                    }
                }
                catch (AdbDeviceOfflineException)
                {
                    // One offline fix is tried, and only while no failure has been counted. On
                    // success the count becomes 1, which blocks a second try, and the retry loop
                    // is re-entered; otherwise status becomes Offline and the task ends.
                    Loger.Error("device offline");

                    if (!IsCancelled && nConnectFail == 0 && ExecuteTask(usbConnection.FixOffline(true)))
                    {
                        nConnectFail++;
                        continue;
                    }
                    status = DeviceConnectionStatus.Offline;
                }
                catch (DeviceNeedAuthException)
                {
                    Loger.Error("device need auth");
                    (connection as ZALRELIN.Device.Connection.DeviceConnection).Status = status = DeviceConnectionStatus.NeedAuth;
                    if (connection.TipStatus != DeviceConnectionTipStatus.NeedAuthNotified)
                        OnStepChanging("NeedAuth", TaskStep.Exec_70);
                    continue;
                }
                catch (DeviceNotFoundException)    
                {
                    Loger.Error("device not found");
                }
                break;
            }

            // Checks the local status field to decide whether to report
            // Disconnected.
            if (status == DeviceConnectionStatus.Connecting)
                status = DeviceConnectionStatus.Disconnected;

            return ret;
        }

        /// <summary>
        /// Reinstalls the daemon package as a system app that accepts an unknown signature. If ADB
        /// is supported and the install task ends with error code 4, status becomes WaitToConfirm
        /// and the result becomes whether the package exists on the device, looked up by PSN.
        /// Setting installedDaemon lets StartDaemon retry afterwards.
        /// </summary>
        public bool InstallDaemon()
        {
            installedDaemon = true;

            var installTask = device.DaemonManager.GetInstallTask(string.Empty, AppInstallOptions.ReInstall | AppInstallOptions.AcceptUnknownSign | AppInstallOptions.SystemApp, null, null);

            bool installed = base.ExecuteTask(installTask, "InstallDaemon", TaskStep.Exec_30);

            if (device.Connection.IsSupportADB && installTask.ErrorCode == 4)
            {
                status = DeviceConnectionStatus.WaitToConfirm;
                installed = AdbHelper.IsPackageExist(this, device.DeviceInfo.PSN, device.DaemonManager.PackageName);
            }

            return installed;
        }

        /// <summary>
        /// Once an install has run in this task, a failed start is retried up to twice more, one
        /// second apart, stopping early when CanContinue is false.
        /// </summary>
        private bool StartDaemon(IUSBDeviceConnection usbConnection)
        {
            OnStepChanging("StartDaemon", TaskStep.Exec_40);
            bool successed = device.DaemonManager.Start(this);
            if (installedDaemon && !successed)
            {
                for (int j = 0; j <= 1; j++)
                {
                    if (!CanContinue)
                        return successed;
                    Sleep(1000);
                    successed = device.DaemonManager.Start(this);
                    if (successed)
                        break;
                }
            }

            return successed;
        }

        /// <summary>
        /// Makes at most four connect attempts one second apart. On cancel it returns the last
        /// failed result at once.
        /// </summary>
        private bool ConnectDaemon(IUSBDeviceConnection usbConnection, IDeviceBaseInfo deviceInfo)
        {
            OnStepChanging("StartSession", TaskStep.Exec_60);
            bool successed = device.SessionMgr.ConnectUsbCommandChannel(this, deviceInfo.PSN);
            if (!successed)
            {
                for (int j = 0; j <= 2; j++)
                {
                    if (IsCancelled)
                        return successed;
                    Sleep(1000);
                    successed = device.SessionMgr.ConnectUsbCommandChannel(this, deviceInfo.PSN);
                    if (successed)
                        break;
                }
            }

            return successed;
        }

        /// <summary>
        /// Device info and storage info must both load before stream-mode support is copied to the
        /// session manager and status becomes Connected. A storage failure disconnects the session
        /// before returning false, while a device info failure leaves the session open.
        /// </summary>
        private bool LoadInfo(IUSBDeviceConnection usbConnection)
        {
            bool ret = false;
            OnStepChanging("LoadInfo", TaskStep.Exec_100);
            if (ExecuteTask(device.DeviceInfo.Load(null, null)))
            {
                OnStepChanged(60, 0.2);

                if (ExecuteTask(device.StorageInfos.Load(null, null)))
                {
                    OnStepChanged(80, 0.2);

                    device.SessionMgr.supportStreamMode = device.DaemonManager.SupportStreamMode;

                    status = DeviceConnectionStatus.Connected;
                    OnStepChanging("Finished", TaskStep.Finished);
                    ret = true;
                    return ret;
                }
                else
                {
                    device.SessionMgr.Session.DisConnect();
                }
            }
            return ret;
        }

        public DeviceConnectionStatus Status
        {
            get { return status; }
        }
    }
}
