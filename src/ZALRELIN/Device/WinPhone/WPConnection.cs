/*
 * Connects a USB device over MTP. It waits until the device node has no pending install, opens an
 * MTP device by its WPD id and serial number with retries, and then checks the lock screen. The
 * opened device sits in a field only while DoWaitReady and its WaitPaired call run. A locked
 * screen sets WaitConfirmLock and raises a NeedUnlock step until the screen is unlocked, after
 * which the status becomes Connected.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Common;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.MTP;
using ZALRELIN.Device.WinPhone;

namespace ZALRELIN.Device.WinPhone
{
    class WPConnection : USBDeviceConnection
    {
        /// <summary>
        /// Set in DoWaitReady, read by WaitPaired, and cleared to null before DoWaitReady returns.
        /// </summary>
        private MtpDevice mtpDevice = null;

        public WPConnection(USBDeviceBaseInfo usbBaseInfo)
            : base(usbBaseInfo)
        {
        }

        

        /// <summary>
        /// Returns the same value on every call: all four preparation statuses OR-ed together.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            return DeviceConnectPrepareStatus.NotSupport |
                DeviceConnectPrepareStatus.UpdateInBootLoaderMode |
                DeviceConnectPrepareStatus.NeedUpdateFirmware |
                DeviceConnectPrepareStatus.RunningNotCompatibleProgram;
        }




        #region 重写连接方法

        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            bool ok = true;

            // 等待和这台设备相关的安装事件完成
            var nodeInfo = DeviceInfo.DeviceNode;
            // Each wait is given 60000. If a wait returns false, the loop stops and connecting
            // goes on anyway.
            while (nodeInfo.Status != DeviceNodeStatus.NoPendingInstall)
            {
                if (!WaitForPendingInstallEvents(task, 60000))
                    break;
                task.Sleep(10);
            }

            Loger.WriteLine(string.Format("WPConnection.DoWaitReady pnpDeviceId={0},vid={1},pid={2},add={3}"
                , nodeInfo.WpdId, nodeInfo.VID, nodeInfo.PID, nodeInfo.PortNum));

            // Up to five attempts, 500 apart. A task that can no longer continue before a device
            // is made leaves the field null.
            int tryCount = 5;
            while (tryCount > 0 && task.CanContinue)
            {
                mtpDevice = MtpDeviceHelper.CreateDevice(nodeInfo.WpdId, nodeInfo.SerialNumber);
                if (mtpDevice != null)
                {
                    break;
                }
                tryCount--;
                if (tryCount > 0)
                    AsyncTask.ThreadSleep(500);
            }

            // No device after the retries, so the status goes back to Connecting and false is
            // returned.
            if (mtpDevice == null)
            {
                ok = false;
                Status = DeviceConnectionStatus.Connecting;
                Loger.WriteLine("WPConnection CreateDevice is null .. ");
            }
            else
            {
                tryCount = 3;
                bool needUnlock = false;
                // Up to three checks. The loop ends when IsLockScreen returns true, and needUnlock
                // keeps what the last call set.
                while (tryCount > 0 && task.CanContinue)
                {
                   if(mtpDevice.IsLockScreen(ref needUnlock))
                       break;

                    tryCount--;
                    if (tryCount > 0)
                        AsyncTask.ThreadSleep(500);
                }

                if (!task.CanContinue)
                    MtpDeviceHelper.CloseMtpDevice(mtpDevice);


                if (needUnlock)
                {
                    ok = false;
                    Status = DeviceConnectionStatus.WaitConfirmLock;
                    task.OnStepChanging("NeedUnlock", TaskStep.NeedUnlock);
                    Trace.WriteLine(string.Format("WPConnection this wpdStorageObject is null need unlock.. "));
                }
                else
                {
                    Status = DeviceConnectionStatus.Connected;
                }

                // Here ok is false only when the screen needs unlocking, so this waits until it is
                // unlocked.
                if (!ok)
                {
                    ok = WaitPaired(task, expectState, -1);
                    if (ok) Status = DeviceConnectionStatus.Connected;
                }

                mtpDevice = null;
            }
            return ok;
        }

        private bool WaitPaired(IAsyncTaskExecution task, WaitReadyState expectState, int timeout)
        {
            bool found = false;
            int sTick = Environment.TickCount;
            bool needUnlock = false;
            // Polls until needUnlock comes back false. Each locked pass sleeps 250 and raises
            // NeedUnlock again. Cancelling closes the device and returns false.
            while (found == false)
            {
                if (task.IsCancelled)
                {
                    MtpDeviceHelper.CloseMtpDevice(mtpDevice);
                    return false;
                }

                mtpDevice.IsLockScreen(ref needUnlock);

                if (needUnlock)
                {
                    task.Sleep(250);
                    task.OnStepChanging("NeedUnlock", TaskStep.NeedUnlock);
                }
                else
                    found = true;
            }
            return true;
        }

        #endregion
    }
}
