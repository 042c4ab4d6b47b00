/*
 * Handles an iPod-class USB device whose readiness, in PC mode, is judged from its device node and
 * expected child interface rather than from any service. DoWaitReady looks for a child that has
 * the mass-storage driver and matches IsStoreDevice. For the first such child, it kills
 * iPodService processes, uninstalls that child's driver, pauses one second and refreshes the node
 * tree. It then polls while the root node is not Normal and succeeds only if the root ends up
 * Normal.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Common;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.IOS
{
    internal class iPodConnection : USBDeviceConnection
    {
        public iPodConnection(USBDeviceBaseInfo usbBaseInfo)
            : base(usbBaseInfo)
        {
        }

        /// <summary>
        /// Driver is set only when the expected child exists, and DriverSetuped only when both the
        /// root and that child are Normal; the two service flags are added unconditionally.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            if (this.Mode == DeviceConnectionMode.PC)
            {
                DeviceConnectPrepareStatus result = DeviceConnectPrepareStatus.None;  
                IDeviceNodeInfo childNode = this.DeviceInfo.FindExpectInterface();
                if (childNode != null)
                {
                    result |= DeviceConnectPrepareStatus.Driver;
                    if (this.DeviceInfo.DeviceNode.Status == DeviceNodeStatus.Normal && childNode.Status == DeviceNodeStatus.Normal)
                    {
                        result |= DeviceConnectPrepareStatus.DriverSetuped;
                    }
                }
                result |= DeviceConnectPrepareStatus.ServiceInstalled;
                result |= DeviceConnectPrepareStatus.ServiceStarted;
                return result;
            }
            return (DeviceConnectPrepareStatus.Driver | DeviceConnectPrepareStatus.DriverSetuped | DeviceConnectPrepareStatus.ServiceStarted | DeviceConnectPrepareStatus.ServiceInstalled);
        }
        public bool IsStoreDevice(IDeviceNodeInfo node)
        {
            // Matches a node whose class, subclass and protocol ids are 8, 6 and 80.
            return (node.ClassId == 8 && node.SubClassId == 6 && node.ProtocolId == 80);
        }

        public void CloseProcessByName(string processname)
        {
            Loger.WriteLine("Start Scan process: " + processname, LogLevel.Information | LogLevel.All | LogLevel.Comonent);
            // Every process with that name is killed, and each one is logged before termination.
            foreach (Process p in Process.GetProcessesByName(processname))
            {
                Loger.WriteLine( "Kill process: " + p.ProcessName, LogLevel.Information | LogLevel.All | LogLevel.Comonent);
                DriverInstallerUtils.KillProcess(p.Id);
            }
        }

        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            var root = this.DeviceInfo.DeviceNode;
            foreach (IDeviceNodeInfo child in root.Children)
            {
                if(child.Status == DeviceNodeStatus.MassStorageDriver && IsStoreDevice(child))
                {
                    CloseProcessByName("iPodService");
                    DriverInstallerUtils.UninstallDriver(child.Id);
                    task.Sleep(1000);
                    root.Refresh(true);
                    break;
                }
            }
            while (root.Status != DeviceNodeStatus.Normal)
            {
                // Each check waits up to 500 ms for pending install events; the loop ends as soon
                // as none are pending, even if the root is still not Normal.
                if (!DeviceHelper.IsPendingInstallEvents(this.DeviceInfo.Id, 500))
                {
                    break;
                }
                task.Sleep(10);
            }
            return root.Status == DeviceNodeStatus.Normal;
        }
    }

}
