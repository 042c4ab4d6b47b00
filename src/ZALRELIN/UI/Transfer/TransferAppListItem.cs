/*
 * Fills the "Apps" entry of a transfer list with one child task and one tree node for each user
 * app on the source device. It skips system apps, encrypted apps and the app whose package matches
 * the device daemon's package. During the transfer, an "AllowUnmarket" step asks the user to
 * enable unknown sources, and choosing Cancel stops the whole content transfer. On completion it
 * records a tracking result before the base handling runs.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using ZALRELIN.UI.MessageBoxes;
using ZALRELIN.UI.GA;
using ZALRELIN.UI.Widget.UIItems;
using DORLAVIO.Localization;
using DeviceAppAttributes = ZALRELIN.Device.AppAttributes;

namespace ZALRELIN.UI.Transfer
{
    /// <summary>
    /// DesignerCategory("Code") keeps Visual Studio from opening this class in the designer.
    /// </summary>
    [DesignerCategory("Code")]
    internal class TransferAppListItem : TransferListItem
    {
        public TransferAppListItem(IContentTransferTask transferTask) 
            : base(transferTask)
        {
            this.ItemName = ML.GetText("INF_BACKUP_APP", "Apps");
        }

        protected override void InitTasks()
        {
            IMobileDevice sourceDevice = this.curTask.SourceDevice;
            IMobileDevice dstDevice = this.curTask.DestDevice;

            int count = 0;

            // This literal is used only when the source device has no DaemonManager; otherwise the
            // daemon's own package name is excluded.
            string goPackageName = "com.syromex.mobilego";
            if (null != sourceDevice.DaemonManager)
            {
                goPackageName = sourceDevice.DaemonManager.PackageName;
            }

            // 初始化任务
            this.BeginUpdate();
            // BeginUpdate and EndUpdate bracket the rebuild, and the finally runs EndUpdate even
            // if reading the app list throws.
            try
            {
                // Both collections are cleared so that calling InitTasks again does not duplicate
                // work, and tasks and nodes stay paired one to one.
                this.curTask.Tasks.Clear();
                this.Nodes.Clear();
                // With no AppManager no tasks are added, and both totals end up 0.
                if (null != sourceDevice.AppManager)
                {
    				foreach (IDeviceAppItem appItem in sourceDevice.AppManager.Applications)
                    {
                        // 排除系统应用, 排除A3GS
                        bool isEncrypted = (DeviceAppAttributes.Encrypted == (appItem.AppAttributes & DeviceAppAttributes.Encrypted));
                        // The package comparison ignores case under the current culture. An app is
                        // included only if it is not a system app, not encrypted and not the
                        // daemon package.
                        if (appItem.IsSystem == false && isEncrypted == false && 
                            string.Equals(appItem.PackageName, goPackageName, System.StringComparison.CurrentCultureIgnoreCase) == false)
                        {
                            AppItemTransferTask taskItem = new AppItemTransferTask(sourceDevice, dstDevice, appItem, this.curTask.Options);
                            this.curTask.Tasks.Add(taskItem);

                            TransferAppItem detailItem = new TransferAppItem(taskItem);
                            this.Nodes.Add(detailItem);
                            count++;
                        }
                    }
                }
            }
            finally
            {
                this.EndUpdate();
            }

            // 设置总数
            this.TotalCount = count;
            // Both totals equal the number of included apps. For example, 10 apps of which 3 are
            // system apps and 1 is the daemon package give 6.
            this.curTask.TransferCount = count;
        }

        protected override void OnSafeStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            base.OnSafeStepChanged(sender, e);

            // 允许未标记：询问用户是否开启允许未受信任应用
            string stepName = e.Name;

            // The step name must match the literal the task raises exactly, since the comparison
            // is case-sensitive.
            if (stepName == "AllowUnmarket")
			{
			    // Cancel stops the whole apps transfer, not just one item.
			    if (this.ShowAllowUnMarketMessageBox() == DialogResult.Cancel)
			    {
			        curTask.Cancel();
			    }
			}
        }

        /// <summary>
        /// 弹出是否允许未受信任应用窗口
        /// </summary>
        /// <returns></returns>
        private DialogResult ShowAllowUnMarketMessageBox()
        {
            string message = ML.GetText("INF_IsAllowUnMarketInstal", "To install applications directly from local computer, please check your phone screen and enable \"Unknown sources\" on the phone now.");
            // Literal backslash-n sequences in the localized text become real line breaks.
            return SkinMessageBox.Show(this, message.Replace("\\n", "\n"), ML.GetText("INF_Message", "Information"),
                MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
        }

        /// <summary>
        /// 传输结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            // The tracking result is recorded before the base completion handling runs.
            GATrackResult(sender, e, "Transfer_Rate", "App");

            base.OnTransferCompleted(sender, e);
        }
    }
}
