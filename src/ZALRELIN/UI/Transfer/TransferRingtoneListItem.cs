/*
 * Shows ringtones in the transfer list and expands into one child transfer task and one detail row
 * for each ringtone on the source device. On completion it reports under "Transfer_Rate" before
 * the base class handling runs.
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
    internal class TransferRingtoneListItem : TransferListItem
    {
        public TransferRingtoneListItem(IContentTransferTask tansferTask) : base(tansferTask)
        {
            base.ItemName = ML.GetText("INF_BACKUP_RINGTONE", "Ringtone");
        }

        protected override void InitTasks()
        {
            // The total comes from the parent task's ContentCount, not from the loop below.
            base.TotalCount = this.curTask.ContentCount;
            base.BeginUpdate();
            try
            {
                var source = base.SourceDevice;
                var dest = base.DestDevice;
                var tTask = null as RingtoneItemTransferTask;
                var detail = null as TransferDetailItem;
                // Each ringtone becomes a RingtoneItemTransferTask added to curTask.Tasks, plus a
                // TransferDetailItem node that wraps that same task, so tasks and rows stay in
                // matching order. With no ringtones, nothing is added.
                foreach (var ringtone in base.SourceDevice.RingtoneManager.Ringtones)
                {
                    tTask = new RingtoneItemTransferTask(source, dest, ringtone, this.curTask.Options);
                    this.curTask.Tasks.Add(tTask);

                    detail = new TransferDetailItem(tTask);
                    base.Nodes.Add(detail);
                }
            }
            finally
            {
                // EndUpdate sits in finally so the BeginUpdate batch is always closed, even if
                // enumeration or task creation throws.
                base.EndUpdate();
            }
        }

        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            base.GATrackResult(sender, e, "Transfer_Rate", "Ringtone");
            base.OnTransferCompleted(sender, e);
        }
    }
}
