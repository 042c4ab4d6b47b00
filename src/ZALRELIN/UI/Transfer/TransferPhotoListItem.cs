/*
 * Lists photos under a localized "Photos" heading, with one child row per photo. InitTasks
 * rebuilds the per-photo PhotoItemTransferTask list and the matching TransferDetailItem rows from
 * the source device's photo folders. OnTransferCompleted reports the result under "Photos" before
 * the base handling.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Transfer
{
    [DesignerCategoryAttribute("Code")]
    internal class TransferPhotoListItem : TransferListItem
    {
        public TransferPhotoListItem(IContentTransferTask transferTask)
            : base(transferTask)
        {
            ItemName = ML.GetText("INF_BACKUP_PHOTO", "Photos");
        }

        protected override void InitTasks()
        {
            // A provisional total taken from the content task, replaced below once the copied
            // folders are counted.
            TotalCount = curTask.ContentCount;

            BeginUpdate();
            try
            {
                // Counts photos only in the folders that are copied, so TotalCount and
                // TransferCount match the rows made. For example, folders holding 10, 3 (Recent)
                // and 2 (Deleted) give 10.
                int permanentCount = 0;
                IMobileDevice source = SourceDevice;
                IMobileDevice dest = DestDevice;

                // Both lists are cleared so that a second call rebuilds them rather than
                // appending.
                curTask.Tasks.Clear();
                Nodes.Clear();

                foreach (IPhotoFolder folder in source.PhotoManager.Folders)
                {
                    if ((folder.Category != MediaFolderCategory.Deleted)
                        && (folder.Category != MediaFolderCategory.Recent))
                    {
                        permanentCount += folder.Items.Count;

                        foreach (IPhoto item in folder.Items)
                        {
                            PhotoItemTransferTask task = new PhotoItemTransferTask(source, dest, item, curTask.Options);
                            curTask.Tasks.Add(task);

                            TransferDetailItem transItem = new TransferDetailItem(task);
                            Nodes.Add(transItem);
                        }
                    }
                }

                TotalCount = curTask.TransferCount = permanentCount;
            }
            finally
            {
                EndUpdate();
            }
        }

        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            GATrackResult(sender, e, "Transfer_Rate", "Photos");

            base.OnTransferCompleted(sender, e);
        }
    }
}
