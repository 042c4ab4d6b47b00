/*
 * Shows text messages as a single row under a localized heading, with no child rows or tasks per
 * message. InitTasks sets both the shown total and the transfer count to the task's content count,
 * and completion is reported under "Message" before the base handling.
 */
using System.ComponentModel;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Transfer
{
    [DesignerCategoryAttribute("Code")]
    internal class TransferSmsListItem : TransferListItem
    {
        public TransferSmsListItem(IContentTransferTask transferTask)
            : base(transferTask)
        {
            ItemName = ML.GetText("INF_BACKUP_SMS", "Text messages");
        }

        protected override void InitTasks()
        {
            TotalCount = curTask.TransferCount = curTask.ContentCount;
        }

        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            GATrackResult(sender, e, "Transfer_Rate", "Message");

            base.OnTransferCompleted(sender, e);
        }
    }

}
