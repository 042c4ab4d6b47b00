/*
 * A transfer list row for Safari History that sets a localized display name and records the
 * transfer result under its own label before normal completion handling.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using ZALRELIN.UI.Transfer;

using DORLAVIO.Ctrls;

namespace ZALRELIN.UI.Transfer
{
    [System.ComponentModel.DesignerCategory("Code")]
    class TransferHistoryListItem : TransferListItem
    {
        public TransferHistoryListItem(IContentTransferTask transferTask)
            : base(transferTask)
        {
            this.ItemName = DORLAVIO.Localization.ML.GetText("INF_BACKUP_SAFARIHISTORY", "Safari History");
        }

        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Tracking runs first, then the base class handles completion as for any other
            // transfer item.
            this.GATrackResult(sender, e, "Transfer_Rate", "Safari History");
            base.OnTransferCompleted(sender, e);
        }
    }
}
