/*
 * Shows the contact blacklist as one entry in the transfer list, with its name taken from
 * ML.GetText using "Contact blacklist" as the fallback text.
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
    internal class TransferBlockedListItem : TransferListItem
    {
        public TransferBlockedListItem(IContentTransferTask transferTask) : base(transferTask)
        {
            base.ItemName = ML.GetText("INF_BACKUP_BLOCKEDLIST", "Contact blacklist");
        }

        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Reports the result under "Transfer_Rate" before the base class handles completion.
            base.GATrackResult(sender, e, "Transfer_Rate", "Contact blacklist");
            base.OnTransferCompleted(sender, e);
        }
    }
}
