/*
 * Installs a USB driver's setup steps when the connection does not yet work, meaning
 * ConnectPrepareCheck lacks any of the driver, service and framework OK flags. During the install
 * it blocks node-change, watcher, connect and prepare events. It asks Windows to rescan drivers,
 * then runs each setup step through a DriverInstallerTask, choosing per step which node to target
 * and whether to install at all. Afterwards, if the device or its expected interface node is
 * offline, the connection's fix-offline task decides the result. The device's DriverInstallState
 * is set to installing at the start and always ends as either bus-driver-installed or not-matched.
 */
using System;
using Syromex.Utilities;
using ZALRELIN.Device.Interop;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// 设备驱动安装任务。
    /// </summary>
    internal class DriverInstallTask : AsyncTask
    {
        USBDriverInfo driverInfo;
        USBDeviceConnection connection;
        IntPtr wndOwner;

        public DriverInstallTask(USBDeviceConnection connection, USBDriverInfo driverInfo,
            IntPtr wndOwner, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            Name = "InstallDriver";
            this.wndOwner = wndOwner;
            this.connection = connection;
            this.driverInfo = driverInfo;
        }

        protected override bool OnWork(object workUserState)
        {
            IUSBDeviceBaseInfo deviceInfo = connection.DeviceInfo;
            DeviceConnectPrepareStatus status = connection.ConnectPrepareCheck();
            DeviceConnectPrepareStatus connectMask = DeviceConnectPrepareStatus.ConnectDriverOk
                | DeviceConnectPrepareStatus.ConnectServiceOk
                | DeviceConnectPrepareStatus.ConnectFrameworkOk;
            // All three flags must be set; for example, driver and service OK without framework OK
            // still triggers installation.
            bool connectWork = (status & connectMask) == connectMask;

            //只要还没正常连接，就要安装驱动.
            if (!connectWork)
            {
                // Holds only the last step's outcome and decides the final DriverInstallState,
                // whereas connectWork becomes true if any step succeeded.
                bool result = false;
                deviceInfo.DriverInstallState = DeviceDriverInstallState.DriverInstalling;
                connection.BeginPreventEvents(PreventingEvents.NodeChange
                    | PreventingEvents.Watcher
                    | PreventingEvents.Connect
                    | PreventingEvents.Prepare //防止驱动安装期间出现操作系统安装驱动的干扰，而导致驱动安装不成功。
                    );
                try
                {
                    string nodeId = deviceInfo.DeviceNode.Id;
                    //先启动Windows驱动安装服务.
                    double weight = 1D;
                    ExecuteTask(DriverInstallerUtils.RescanDrivers(nodeId), String.Empty,
                        TaskStep.StartDriverService, 0.1D);
                    weight -= 0.1D;
                    // The rescan takes 0.1 of the progress and the steps share the remaining 0.9;
                    // with three steps each is worth 0.3. With no steps the loop body never runs,
                    // so the value is never used.
                    double stepWeight = weight / driverInfo.SetupSteps.Length;
                    // Cancellation stops further steps, but the offline check and the finally
                    // block still run.
                    for (int i = 0; i < driverInfo.SetupSteps.Length && !IsCancelled; i++)
                    //循环执行该驱动加载程序的安装队列。
                    {
                        DriverSetupStep step = driverInfo.SetupSteps[i];
                        result = InstallStep(deviceInfo, step, stepWeight);
                        if (result == true)
                            connectWork = true;
                    }
					
					//USB2.2： 所有驱动安装后最后需要再诊断一次。
					DeviceNodeInfo deviceNode = connection.DeviceInfo.DeviceNode;
					IDeviceNodeInfo interfaceNode = connection.DeviceInfo.FindExpectInterface();
					// Offline or Offline2 on either node replaces connectWork with the fix-offline
					// task's result, even after steps succeeded.
					if (deviceNode.Status == DeviceNodeStatus.Offline ||
						deviceNode.Status == DeviceNodeStatus.Offline2 ||
						(interfaceNode != null && (interfaceNode.Status == DeviceNodeStatus.Offline ||
						interfaceNode.Status == DeviceNodeStatus.Offline2)))
					{
						connectWork = ExecuteTask(connection.GetFixOfflineTask(false));
					}
                }
                finally
                {
                    // Runs even when a step throws, so the state never stays at DriverInstalling
                    // and the blocked events are always released.
                    deviceInfo.DriverInstallState = (result == true) ? DeviceDriverInstallState.Driver_BusDriverInstalled
                        : DeviceDriverInstallState.NotMatchDriver;
                    connection.EndPreventEvents(true);
                    OnStepChanging("DriverInstallFinished", TaskStep.Finished);
                }
            }
            return connectWork;
        }

        /// <summary>
        /// Non-inf steps always run, with no node id. Bus-driver inf steps target the device itself
        /// and run when NotNeed is false, when the bus node has a problem, or when no expected
        /// interface exists. Other inf steps target the expected interface, or on Win8 the device
        /// node itself, and run when NotNeed is false or the interface status is not NoProblem.
        /// </summary>
        private bool InstallStep(IUSBDeviceBaseInfo deviceInfo, DriverSetupStep step, double stepWeight)
        {
            bool result = false, needInstall;
            DeviceNodeStatus busStatus = deviceInfo.DeviceNode.Status;
            DeviceNodeStatus intfStatus = deviceInfo.ExpectInterfaceStatus;
            string nodeId = String.Empty;
            //安装当前驱动步骤. 

            if (!step.IsInfDriver)
            {//exe安装方式都要安装.
                needInstall = true;
                result = InstallStep(deviceInfo, step, stepWeight, nodeId, needInstall);
            }
            else if (step.IsBusDriver)
            {//总线驱动特殊处理:不匹配或存在界面下貌似KB42309一样需安装.
                needInstall = step.NotNeed == false ||
                    busStatus != DeviceNodeStatus.NoProblem ||
                    deviceInfo.FindExpectInterface() == null;
                nodeId = deviceInfo.Id;
                result = InstallStep(deviceInfo, step, stepWeight, nodeId, needInstall);
            }
            else
            {
                IDeviceNodeInfo deviceNode = deviceInfo.FindExpectInterface();
                if (deviceNode == null &&
                    deviceInfo.OSPlatform == MobilePlatformID.Win8)
                    deviceNode = deviceInfo.DeviceNode;
                if (deviceNode != null)
                {
                    needInstall = (step.NotNeed == false ||
                        intfStatus != DeviceNodeStatus.NoProblem);
                    nodeId = deviceNode.Id;
                    // When the target has fallen back to a healthy device node, the install is
                    // forced, because a normal install would have nothing to replace.
                    if (deviceInfo.DeviceNode == deviceNode &&
                        deviceNode.Status == DeviceNodeStatus.NoProblem)
                        step.ForceInstall = true;
                    result = InstallStep(deviceInfo, step, stepWeight, deviceNode.Id, needInstall);
                }
                else
                    result = InstallStep(deviceInfo, step, stepWeight, string.Empty, true);
            }
            return result;
        }

        /// <summary>
        /// Runs the step as a child DriverInstallerTask weighted by stepWeight; a skipped step
        /// still reports its weight, so progress totals stay correct, and it counts as success.
        /// </summary>
        private bool InstallStep(IUSBDeviceBaseInfo deviceInfo, DriverSetupStep step, double stepWeight, string deviceId, bool needInstall)
        {
            bool result;
            if (needInstall)
            {
                result = ExecuteTask(new DriverInstallerTask(driverInfo, step, wndOwner,
                deviceId, deviceInfo.OSPlatform), String.Empty, TaskStep.StepDone, stepWeight);
                //安装总线驱动需要延时, 便要等待.
                if (result && step.IsBusDriver)
                {
                    const int waitTime = 20000; //等待超过20秒.
                    int start = Environment.TickCount;
                    // After a successful bus-driver install, waits up to 20 seconds, polling every
                    // 500 ms, while the expected interface is NotRunYet; it stops early on
                    // cancellation or when the status changes, and the wait never alters the
                    // result.
                    while (!IsCancelled && Environment.TickCount - start < waitTime &&
                        deviceInfo.ExpectInterfaceStatus == DeviceNodeStatus.NotRunYet)
                    {
                        Sleep(500);
                    }
                }
            }
            else
            {
                OnStepChanged(stepWeight);
                result = true;
            }
            return result;
        }
    }
}
