/*
 * Shows bookmarks as one entry in the transfer list, with its name taken from ML.GetText using
 * "Bookmark" as the fallback text.
 */
namespace ZALRELIN.UI.Transfer
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Transfer;
    using DORLAVIO.Ctrls;
    using DORLAVIO.Localization;

    [DesignerCategory("Code")]
    internal class TransferBookmarkListItem : TransferListItem
    {
        public TransferBookmarkListItem(IContentTransferTask transferTask) : base(transferTask)
        {
            base.ItemName = ML.GetText("INF_BACKUP_BOOKMARK", "Bookmark");
        }

        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Reports the result under "Transfer_Rate" before the base class handles completion.
            base.GATrackResult(sender, e, "Transfer_Rate", "Bookmark");
            base.OnTransferCompleted(sender, e);
        }
    }
}
