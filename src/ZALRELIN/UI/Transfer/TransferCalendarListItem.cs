/*
 * Shows the "Calendar" entry in a transfer list, relying on the base class for tasks and records a
 * tracking result when its transfer completes.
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
    internal class TransferCalendarListItem : TransferListItem
    {
        // 构造方法
        public TransferCalendarListItem(IContentTransferTask transferTask)
            : base(transferTask)
        {
            this.ItemName = ML.GetText("INF_BACKUP_CALENDAR", "Calendar");
        }

        /// <summary>
        /// 传输结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            // The tracking result is recorded before the base completion handling runs.
            GATrackResult(sender, e, "Transfer_Rate", "Calendar");

            base.OnTransferCompleted(sender, e);
        }
    }
}
