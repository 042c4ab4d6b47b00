/*
 * Lists videos under a localized "Videos" heading, with one child row per video. InitTasks
 * rebuilds the task list, adding a VideoItemTransferTask and a TransferDetailItem for each video
 * in every source folder except Deleted. OnTransferCompleted reports the result under "Videos"
 * before the base handling.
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
    internal class TransferVideoListItem : TransferListItem
    {
        public TransferVideoListItem(IContentTransferTask tansferTask)
            : base(tansferTask)
        {
            ItemName = ML.GetText("INF_BACKUP_MOVIE", "Videos");
        }

        protected override void InitTasks()
        {
            // TotalCount keeps the content task's count. Unlike the photo list, it is not
            // recounted from the folders, and TransferCount is not set here.
            TotalCount = curTask.ContentCount;
            BeginUpdate();
            try
            {
                IMobileDevice source = SourceDevice;
                IMobileDevice dest = DestDevice;
                // Only the task list is cleared here, so rows already in Nodes are kept.
                curTask.Tasks.Clear();

                foreach (IVideoFolder folder in source.VideoManager.Folders)
                {
                    if (folder.Category != MediaFolderCategory.Deleted)
                    {
                        foreach (IVideo item in folder.Items)
                        {
                            VideoItemTransferTask task = new VideoItemTransferTask(source, dest, item, curTask.Options);
                            curTask.Tasks.Add(task);

                            TransferDetailItem transItem = new TransferDetailItem(task);
                            Nodes.Add(transItem);
                        }
                    }
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            GATrackResult(sender, e, "Transfer_Rate", "Videos");

            base.OnTransferCompleted(sender, e);
        }
    }
}
