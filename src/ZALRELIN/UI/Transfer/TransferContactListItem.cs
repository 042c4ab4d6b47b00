/*
 * Fills the "Contacts" entry of a transfer list with transfer tasks and detail nodes for the
 * source device's contacts. It stops after a limit passed to the constructor. The total shown is
 * the smaller of the task's ContentCount and that limit, and the loop builds exactly that many
 * items. On completion it records a tracking result and then runs the base handling.
 */
using System;
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using ZALRELIN.UI.GA;
using ZALRELIN.UI.Widget.UIItems;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Transfer
{
    [DesignerCategory("Code")]
    internal class TransferContactListItem : TransferListItem
    {
        /// <summary>
        /// Upper bound on how many contacts are queued for transfer.
        /// </summary>
        private int limitCount;

        // 构造方法
        public TransferContactListItem(IContentTransferTask tansferTask, int limitCount)
            : base(tansferTask)
        {
            this.ItemName = ML.GetText("INF_BACKUP_CONTACT", "Contacts");
            this.limitCount = limitCount;
        }

        protected override void InitTasks()
        {
            var srcDevice = this.curTask.SourceDevice;
            var dstDevice = this.curTask.DestDevice;

            // For example, 500 contacts with a limit of 100 give 100. A limit of 0 or below makes
            // the loop return on its first contact, so no tasks are built.
            int count = Math.Min(this.curTask.ContentCount, limitCount);
            this.TotalCount = count;

            // 初始化任务
            this.BeginUpdate();
            try
            {
                // Clearing both collections keeps tasks and nodes paired one to one when InitTasks
                // runs again.
                this.Nodes.Clear();
                this.curTask.Tasks.Clear();

                int index = 0;
                foreach (IContact contact in srcDevice.ContactManager.Contacts)
                {
                    if (index >= count)
                    {
                        // Returning from inside the try still runs the finally, so EndUpdate is
                        // always called.
                        return;
                    }

                    ContactItemTransferTask taskItem = new ContactItemTransferTask(srcDevice, dstDevice, contact, curTask.Options);
                    this.curTask.Tasks.Add(taskItem);

                    TransferDetailItem detailItem = new TransferDetailItem(taskItem);
                    this.Nodes.Add(detailItem);

                    index++;
                }
            }
            finally
            {
                this.EndUpdate();
            }
        }

        /// <summary>
        /// 传输结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            // The tracking result is recorded under the "Contacts" label before the base
            // completion handling.
            GATrackResult(sender, e, "Transfer_Rate", "Contacts");

            base.OnTransferCompleted(sender, e);
        }
    }
}
