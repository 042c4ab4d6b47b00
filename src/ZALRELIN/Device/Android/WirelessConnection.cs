/*
 * Drives the connection of a wireless Android device, where the prerequisite check, the wait for
 * readiness and ejecting are all trivial. GetBeginConnectTask hands back a private async task
 * whose OnWork returns at once when the current Status already satisfies the target. Otherwise it
 * calls OnBeginConnected and runs the task built by GetConnectTask. Afterwards it resets a
 * lingering Connecting status and raises the connected and end-connected events with the final
 * status.
 */
using System;
using System.IO.Compression;
using DORLAVIO.Zip;
using ZALRELIN.Common;
using System.Net.Cache;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.VirtualFS;
using ZALRELIN.Device.Android.AndroidExtendProtocal;
using ZALRELIN.Device.Backup;

namespace ZALRELIN.Device.Android
{
    public class WirelessConnection : Connection.DeviceConnection
    {
        #region ctor

        public WirelessConnection(DeviceBaseInfo baseInfo, DeviceConnectionMode mode)
            : base(baseInfo, mode)
        {
        }
        #endregion

        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            // Reports all wireless prerequisites as already satisfied.
            return DeviceConnectPrepareStatus.WirelessDrive | DeviceConnectPrepareStatus.WirelessSDK | DeviceConnectPrepareStatus.CCDSuite | DeviceConnectPrepareStatus.SoftwareUltility;
        }

        public override AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            // Each call builds a new task bound to this connection; the caller's completion
            // handler and user state go to the AsyncTask base.
            return new WirelessConnectTask(this, toStatus, wndOwner, options, completed, userState);
        }

        private class WirelessDeviceConnectTask
        {

        }

        private class WirelessConnectTask : AsyncTask
        {
            /// <summary>
            /// The task reads and writes Status on this shared connection object rather than
            /// keeping status of its own.
            /// </summary>
            WirelessConnection connection;
            DeviceConnectionToStatus toStatus;
            IntPtr wndOwner;
            ConnectionOptions options;
            public WirelessConnectTask(WirelessConnection connection, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.connection = connection;
                this.toStatus = toStatus;
                this.wndOwner = wndOwner;
                this.options = options;
            }
            protected override bool OnWork(object workUserState)
            {
                // For example, asking for Ready while Status is ConnectNotReady matches no
                // shortcut and falls through to a full connect.
                switch (toStatus)
                {
                    case DeviceConnectionToStatus.DisConnect:
                    case DeviceConnectionToStatus.Preparation:
                        // Disconnect and Preparation succeed at once when the connection is Ready
                        // or ConnectNotReady.
                        if (connection.Status == DeviceConnectionStatus.Ready || connection.Status == DeviceConnectionStatus.ConnectNotReady)
                            return true;
                        // Any other status breaks out of the switch to run the full connect below.
                        break;
                    case DeviceConnectionToStatus.Ready:
                        // Ready succeeds at once only when the connection is already Ready.
                        if (connection.Status == DeviceConnectionStatus.Ready)
                            return true;
                        break;
                }

                // The begin event is raised before the connect task starts, so the finally block's
                // end event always has a matching begin.
                connection.OnBeginConnected(this);
                try
                {
                    //执行设备连接的任务工作。
                    IAsyncTask task = connection.GetConnectTask(toStatus, wndOwner, options, null, this.userState);
                    // The inner task gets a null completion handler, and ExecuteTask's result
                    // becomes this task's result.
                    return ExecuteTask(task, 1);
                }
                finally
                {
                    // A connection still marked Connecting after the task is reset to DisConnect.
                    if (connection.Status == DeviceConnectionStatus.Connecting)
                        connection.Status = DeviceConnectionStatus.DisConnect;

                    // The args capture the status after any Connecting-to-DisConnect reset, plus
                    // whether this task was cancelled.
                    DeviceConnectingEventArgs args = new DeviceConnectingEventArgs(this, connection.Status, IsCancelled);
                    // OnConnected fires only when the device is online; OnEndConnected always
                    // fires.
                    if (connection.IsOnline)
                        connection.OnConnected(args);
                    connection.OnEndConnected(args);
                }
            }
        }


        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            // Wireless devices count as ready at once.
            return true;
        }


        protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            // Ejecting only raises the lost event and always succeeds.
            OnLosted();
            return true;
        }
    }
}
