/*
 * Background task that connects to an Android device over Wi-Fi and loads its basic information,
 * making up to five attempts. Each attempt opens the command channel by the device's PSN and runs
 * the daemon update check on non-local connections. It then loads device info and storage info,
 * and Status becomes Connected only when the storage load finishes. Cancellation is checked
 * between steps and ends all further attempts.
 */
using MediaDevice = ZALRELIN.Device;
using Protocols = ZALRELIN.Device.Android.Protocols;

namespace ZALRELIN.Device.Android
{
    class WiFiConnectTask : MediaDevice.AsyncTask
    {
        AndroidDevice device;
        IAndroidDeviceConnection connection;
        MediaDevice.DeviceConnectionStatus status;

        public WiFiConnectTask(AndroidDevice device, IAndroidDeviceConnection connection)
        {
            this.device = device;
            this.connection = connection;
            // Starts from the connection's current status; only a fully successful attempt changes
            // it.
            this.status = connection.Status;
        }

        protected override bool OnWork(object workUserState)
        {
            for (int i = 0, delay = 1000; i < 5; ++i)
            {
                if (IsCancelled) { break; }

                OnStepChanging("StartSession", MediaDevice.TaskStep.Step6);

                // step 1:connect
                if (device.SessionMgr.ConnectWifiCommandChannel(this, connection.DeviceInfo.PSN))
                {
                    if (IsCancelled) { break; }
                    if (!device.Connection.IsLocalConnection)
                    {
                        var task = device.DaemonManager.GetCheckUpdateDaemonTask(null, null);
                        // If the update-check task succeeds, the loop moves straight to the next
                        // attempt without sleeping, which uses up one of the five.
                        if (ExecuteTask(task))
                        {
                            continue;
                        }
                    }

                    if (IsCancelled) { break; }

                    if (device.SessionMgr.Session.InSession)
                    {
                        if (IsCancelled) { break; }

                        OnStepChanging("LoadInfo", MediaDevice.TaskStep.Step10);

                        //load basic informations
                        var result = ExecuteTask(device.DeviceInfo.Load(null, null), 0);
                        if (result)
                        {
                            var task = device.StorageInfos.Load(null, null);
                            // The storage load gets a bounded wait of 20000; if it does not
                            // finish, the session is disconnected so the next attempt reconnects
                            // from scratch.
                            if (WaitTaskDone(task, 20000))
                            {
                                device.SessionMgr.supportStreamMode = device.DaemonManager.SupportStreamMode;
                                status = MediaDevice.DeviceConnectionStatus.Connected;
                                OnStepChanging("Finished", MediaDevice.TaskStep.Step20);
                                return true;
                            }
                            device.SessionMgr.Session.DisConnect();
                        }
                    }
                }

                if (IsCancelled)
                {
                    break;
                }

                // Fixed pause of 1000 between attempts; resetting delay keeps it at that value
                // each time.
                Sleep(delay);
                delay = 1000;
            }

            return false;
        }

        public MediaDevice.DeviceConnectionStatus Status
        {
            get { return status; }
        }
    }
}
