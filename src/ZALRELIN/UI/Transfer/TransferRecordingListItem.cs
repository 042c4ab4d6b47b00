/*
 * Shows voice memos in the transfer list and expands into one child transfer task and one detail
 * row for each recording on the source device. On completion it reports under "Transfer_Rate"
 * before the base class handling runs.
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
    internal class TransferRecordingListItem : TransferListItem
    {
        public TransferRecordingListItem(IContentTransferTask tansferTask) : base(tansferTask)
        {
            base.ItemName = ML.GetText("INF_BACKUP_VOICEMEMOS", "Voice Memos");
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
                var task = null as RecordingItemTransferTask;
                var detail = null as TransferDetailItem;
                // Each recording becomes a RecordingItemTransferTask added to curTask.Tasks, plus
                // a TransferDetailItem node that wraps that same task, so tasks and rows stay in
                // matching order. With no recordings, nothing is added.
                foreach (var mediaRec in base.SourceDevice.RecordingManager.Recordings)
                {
                    task = new RecordingItemTransferTask(source, dest, mediaRec, this.curTask.Options);
                    this.curTask.Tasks.Add(task);

                    detail = new TransferDetailItem(task);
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
            base.GATrackResult(sender, e, "Transfer_Rate", "Voice Memos");
            base.OnTransferCompleted(sender, e);
        }
    }
}
