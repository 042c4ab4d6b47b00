/*
 * Connection for a backup device that has no physical link. Connecting means loading the device
 * info through the parent task, after which the connection reports ReadyTransfer, and waiting for
 * readiness succeeds at once.
 */
using System;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Utility;

namespace ZALRELIN.Device.WinPhone
{
    class BackupConnection : VirtualDeviceConnection
    {
        private WinPhoneBackupDevice device;

        public BackupConnection(WinPhoneBackupDevice device, string path)
            : base(new BackupBaseInfo(path), DeviceConnectionMode.Sync | DeviceConnectionMode.DataTransfer | DeviceConnectionMode.Capture)
        {
            this.device = device;
        }

        protected override bool DoConnect(IAsyncTaskExecution parentTask, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options)
        {
            // The load task runs through parentTask.ExecuteTask. If it fails, Status is left as it
            // was and false is returned.
            bool fRet = parentTask.ExecuteTask(device.DeviceInfo.GetLoadTask(null, null));
            if (fRet)
            {
                Status = DeviceConnectionStatus.ReadyTransfer;
            }
            return fRet;
        }

        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            return DeviceConnectPrepareStatus.Capacity;
        }


        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            return true;
        }

        protected override bool DoDisConnect(IAsyncTaskExecution task, object userState)
        {
            // Disconnecting does nothing and reports false.
            return false;
        }
    }
}
