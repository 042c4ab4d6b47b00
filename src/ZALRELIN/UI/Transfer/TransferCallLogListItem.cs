/*
 * Shows the "Call logs" entry in a transfer list, setting only its total from the task's
 * ContentCount, and records a tracking result on completion.
 */
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using ZALRELIN.UI.GA;
using ZALRELIN.UI.Widget.UIItems;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Transfer
{
    [DesignerCategory("Code")]
    internal class TransferCallLogListItem : TransferListItem
    {
        // 构造方法
        public TransferCallLogListItem(IContentTransferTask transferTask)
            : base(transferTask)
        {
            this.ItemName = ML.GetText("INF_BACKUP_CALLLOG", "Call logs");
        }

        protected override void InitTasks()
        {
            // No child tasks or nodes are built here, so call logs appear only as this single row,
            // with the total taken from ContentCount.
            this.TotalCount = this.curTask.ContentCount;
        }

        /// <summary>
        /// 传输结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            // The tracking result is recorded under the "Call log" label before the base
            // completion handling.
            GATrackResult(sender, e, "Transfer_Rate", "Call log");

            base.OnTransferCompleted(sender, e);
        }
    }
}
