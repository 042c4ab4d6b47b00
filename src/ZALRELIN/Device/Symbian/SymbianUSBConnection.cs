/*
 * Connects to a phone over USB through the PC suite SDK wrapped by PCSuitSDK. ConnectPrepareCheck
 * builds readiness flags from the device node, its expected interface and the presence of the SDK
 * library. The driver and wait steps make sure the SDK is initialized before it is used. Waiting
 * for a connected state runs a WaitOnlineTask, which succeeds at once if the SDK already lists the
 * device and otherwise relies on the SDK's arrival notification for a matching serial.
 */
using System;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Symbian;
using ZALRELIN.Device;
using ZALRELIN.Device.Notify;
using Device = ZALRELIN.Device;
using Microsoft.Win32;
using System.IO;
using ZALRELIN.ThirdParty.Nokia;

namespace ZALRELIN.Device.Symbian
{
    using Tasks = ZALRELIN.Device;
    /// <summary>
    /// Signature of PCSuitSDK.DeviceNotify; the sender is null because the event is raised from
    /// static code.
    /// </summary>
    internal delegate void DeviceNotifyEventHandler(object sender, DeviceNotifyEventArgs e);

    /// <summary>
    /// Nokia 诺基亚(symbian S60)
    /// </summary>
    internal class SymbianUSBConnection : USBDeviceConnection
    {
        /// <summary>
        /// Subscribes in its constructor, before OnWork checks for the device, so an arrival
        /// between the check and the wait still reaches OnDeviceNotify. OnWork removes the
        /// subscription when it ends.
        /// </summary>
        private class WaitOnlineTask : AsyncTask
        {
            private PCSuitSDK sdk;
            private string deviceId;
            private string psn;

            public WaitOnlineTask(PCSuitSDK sdk, string deviceId, string psn, SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.sdk = sdk;
                this.deviceId = deviceId;
                this.psn = psn;

                PCSuitSDK.DeviceNotify += new DeviceNotifyEventHandler(OnDeviceNotify);
            }

            void OnDeviceNotify(object sender, DeviceNotifyEventArgs e)
            {
                // Completes only on an arrival whose serial equals psn, ignoring case; removals
                // and other devices are ignored.
                if (e.Arrival && string.Equals(e.DeviceSerialNumber, psn, StringComparison.OrdinalIgnoreCase))
                {
                    this.DoComplete();
                }
            }

            protected override bool OnWork(object workUserState)
            {
                try
                {
                    // CheckDeviceExists may rewrite psn from the device list, so any later arrival
                    // comparison uses the updated serial.
                    if (sdk.CheckDeviceExists(deviceId, ref psn))
                    {
                        return true;
                    }

                    return this.WaitDone();
                }
                finally
                {
                    // A new delegate instance still removes the earlier subscription because
                    // delegates compare equal by target and method.
                    PCSuitSDK.DeviceNotify -= new DeviceNotifyEventHandler(OnDeviceNotify);
                }
            }
        }

        private PCSuitSDK sdk;

        public SymbianUSBConnection(USBDeviceBaseInfo baseInfo)
            : base(baseInfo)
        {

        }

        /// <summary>
        /// In Normal mode, starts from NoProcess and adds flags. MobileReady is added when the
        /// expected interface is found or present, and DriverReady when both the node and that
        /// interface are enabled. HelperReady and UtilityReady are added when ConnAPI.dll is in the
        /// SDK folder, while a missing SDK path adds MobileReady. Any other mode reports AllReady.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            if (Mode == DeviceConnectionMode.Normal)
            {
                DeviceConnectPrepareStatus status = DeviceConnectPrepareStatus.NoProcess;

                IDeviceNodeInfo modem = DeviceInfo.FindExpectInterface();

                if (modem != null)
                {
                    status |= DeviceConnectPrepareStatus.MobileReady;

                    if (DeviceInfo.DeviceNode.Status == DeviceNodeStatus.Enabled && modem.Status == DeviceNodeStatus.Enabled)
                    {
                        status |= DeviceConnectPrepareStatus.DriverReady;
                    }
                }
                else if (DeviceInfo.ContainsExpertInterface())
                {
                    status |= DeviceConnectPrepareStatus.MobileReady;
                }

                string sdkPath = PCSuitSDK.SDKPath;
                if (!string.IsNullOrEmpty(sdkPath))
                {
                    if (System.IO.File.Exists(Path.Combine(PCSuitSDK.SDKPath, "ConnAPI.dll")))
                    {
                        status |= DeviceConnectPrepareStatus.HelperReady | DeviceConnectPrepareStatus.UtilityReady;
                    }
                }
                else
                {
                    status |= DeviceConnectPrepareStatus.MobileReady;
                }

                return status;
            }

            return DeviceConnectPrepareStatus.AllReady;
        }

        public override bool DriverInitialize(Tasks.IAsyncTaskExecution parentTask, bool installSuccess)
        {
            InitPCSuitSDK();
            return base.DriverInitialize(parentTask, installSuccess);
        }

        /// <summary>
        /// Creates the SDK wrapper on first use, whose constructor already calls Init, then calls
        /// Init again. Returns true only when IsInitialized holds, which is stricter than Init's
        /// own result.
        /// </summary>
        internal bool InitPCSuitSDK()
        {
            if (sdk == null || !PCSuitSDK.IsInitialized)
            {
                try
                {
                    if (sdk == null)
                    {
                        sdk = new PCSuitSDK();
                    }
                    PCSuitSDK.Init();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Init PCSuitSDK Error: " + ex.Message);
                }
            }

            return sdk != null && PCSuitSDK.IsInitialized;
        }

        /// <summary>
        /// sdk is created by InitPCSuitSDK, so this requires DriverInitialize or DoWaitReady to
        /// have run first.
        /// </summary>
        public bool FixPSN(string deviceId, ref string psn)
        {
            return sdk.FixPSN(deviceId, ref psn);
        }

        /// <summary>
        /// Waits for driver installation and SDK setup, then, for the three connected states, runs
        /// the online wait as a child task and returns its result; every other state returns false.
        /// </summary>
        protected override bool DoWaitReady(Tasks.IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            WaitDriverInstallDone(task, -1);
            InitPCSuitSDK();

            string psn = DeviceInfo.PSN;

            switch (expectState)
            {
                case WaitReadyState.Connected:
                case WaitReadyState.ConnectedWithoutDriver:
                case WaitReadyState.ConnectedWithoutHelper:
                    {
                        WaitOnlineTask waitOnlineTask = new WaitOnlineTask(sdk, DeviceInfo.Id, DeviceInfo.PSN, null, null);
                        return task.ExecuteTask(waitOnlineTask);
                    }
            }
            return false;
        }

        protected override bool DoDisConnect(Tasks.IAsyncTaskExecution task, object userState)
        {
            // DisConnect always returns true, so the base disconnect runs after the stored serial
            // is cleared.
            return sdk.DisConnect() && base.DoDisConnect(task, userState);
        }

        internal PCSuitSDK SDK
        {
            get { return sdk; }
        }
    }
}
