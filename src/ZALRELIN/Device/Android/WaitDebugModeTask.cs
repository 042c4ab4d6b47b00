/*
 * Polls a USB Android connection until its debugging interface appears;
 * USBADBConnection.DoWaitReady uses it for the Working wait. It marks the connection as waiting,
 * ejects USB storage once, and rechecks every 200 ms. The loop ends when the interface is found,
 * the connection is disconnected, or the task is cancelled. On success it sets
 * WaitingDeviceWorking and pauses 3 seconds before returning true.
 */
using ZALRELIN.Common;
using ZALRELIN.Device.Connection;
using System.ComponentModel.Design;
using ZALRELIN.Device;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.Android
{
    sealed class WaitDebugModeTask : AsyncTask
    {
        USBADBConnection connection;
        public WaitDebugModeTask(USBADBConnection connection)
        {
            this.connection = connection;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            USBDeviceBaseInfo usbDevice = connection.DeviceInfo;

            // An unavailable node returns false at once. An interface that is already present
            // returns true with no status change and no delay.
            if (usbDevice.DeviceNode.IsAvailable)
            {
                result = result || usbDevice.ContainsExpertInterface();

                if (!result)
                {
                    connection.Status = DeviceConnectionStatus.WaitingDebuggingModeEnable;

                    bool emectAlready = false;

                    while (!result && connection.Status != DeviceConnectionStatus.Disconnected &&
                        !this.IsCancelled)
                    {
                        result = usbDevice.ContainsExpertInterface() || usbDevice.FindExpectInterface() != null;

                        if (!result)
                        {
                            if (connection.TipStatus != DeviceConnectionTipStatus.NoTip)
                            {
                                this.OnStepChanging("NeedDebuggingMode", TaskStep.DebuggingItemEnable);
                            }

                            // First try eject usb storage.
                            
                            if (!emectAlready)
                            {
                                emectAlready = true;
                                // Runs only on the first failed check.
                                usbDevice.DeviceNode.EjectUsbStor();
                            }

                            this.Sleep(200);
                        }
                    }

                    if (result)
                    {
                        connection.Status = DeviceConnectionStatus.WaitingDeviceWorking;

                        // Wait device enum done, and get old vid/pid/SerialNumber，因为连接设备直接跳过usbstor/0005.00，到C05开始异常。
                        this.Sleep(3 * 1000);
                    }
                }
            }

            return result;
        }
    }
}
