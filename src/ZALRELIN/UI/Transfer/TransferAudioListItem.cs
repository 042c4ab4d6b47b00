/*
 * Fills the "Musics" entry of a transfer list with one transfer task and one plain detail node for
 * each song the source device's music manager lists. The displayed total comes from the content
 * task's ContentCount, not from counting the loop. On completion it records a tracking result and
 * then runs the base handling.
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
    internal class TransferAudioListItem : TransferListItem
    {
        // 构造方法
        public TransferAudioListItem(IContentTransferTask tansferTask)
            : base(tansferTask)
        {
            this.ItemName = ML.GetText("INF_BACKUP_MUSIC", "Musics");
        }

        protected override void InitTasks()
        {
            // TotalCount is set from ContentCount before the loop, so it does not depend on how
            // many songs the loop visits.
            this.TotalCount = this.curTask.ContentCount;

            // 初始化任务
            this.BeginUpdate();
            // The finally runs EndUpdate even if enumerating the songs throws.
            try
            {
                IMobileDevice sourceDevice = this.SourceDevice;
                IMobileDevice dstDevice = this.DestDevice;
                // Each song becomes one MusicItemTransferTask appended to curTask.Tasks and one
                // TransferDetailItem node, in the same order.
                foreach (IPlayableMedia music in SourceDevice.MusicManager.Musics)
                {
                    MusicItemTransferTask taskItem = new MusicItemTransferTask(sourceDevice, dstDevice, music, curTask.Options);
                    curTask.Tasks.Add(taskItem);

                    TransferDetailItem detailItem = new TransferDetailItem(taskItem);
                    this.Nodes.Add(detailItem);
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
            // The tracking result is recorded under the "Music" label before the base completion
            // handling.
            GATrackResult(sender, e, "Transfer_Rate", "Music");

            base.OnTransferCompleted(sender, e);
        }
    }
}
