/*
 * Copies one app-document file from a source device into an app item on the destination device.
 * Transfer adds an entry for the file to the destination item's document list. If that entry
 * supports assignment, the source file's properties are copied onto it. It then starts an upload
 * that reads from a provider over the source file. Outside a transaction the upload runs to
 * completion here. Inside one, only progress forwarding is wired up. In both cases completion
 * arrives through OnPutCompleted, which raises this task's completed event.
 */
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection.Device;
using System.IO;

namespace ZALRELIN.Device.Transfer
{
    using Threading = ZALRELIN.Device;
    public class AppDocumentFileTransferTask : ContentItemTransferTask, IContentItemTransferTask
    {
        public AppDocumentFileTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IAppDocumentFile sourceItem,
            TransferOptions options)
            : base(sourceDevice, destDevice, sourceItem, TransferContentType.AppDocuments, options)
        {
            this.Name = sourceItem.FileName;
        }

        /// <summary>
        /// Returns true only when the upload ran outside a transaction and ExecuteTask reported
        /// success. In transaction mode, or when Put returns no task, the result stays false.
        /// </summary>
        public bool Transfer(IAppDocumentItem destAppItem, bool inTransaction)
        {
            bool result = false;
            IAppDocumentFile sourceDocItem = this.SourceFile;
            string sourcePath = sourceDocItem.Path;

            IAppDocumentFile destDocItem = destAppItem.Documents.AddFile(sourcePath); ;
            IMobileAssignable assign = destDocItem as IMobileAssignable;
            if (assign != null)
            {
                assign.Assign(sourceDocItem);
            }
            // Outside a transaction the step is set before the upload starts. Inside one,
            // OnUploadProgress sets it each time a progress event arrives.
            if (!inTransaction)
            {
                this.Step = ContentItemTransferStep.Uploading;
            }
            DeviceFileProvider provider = new DeviceFileProvider(sourceDocItem, false);

            // The upload is held in the base's curTask field while it is being set up or executed.
            this.curTask = destDocItem.Put(provider, new Threading.SyncCompletedHandler(this.OnPutCompleted), null);
            if (curTask != null)
            {
                if (inTransaction)
                {
                    curTask.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.OnUploadProgress);
                }
                else
                {
                    // The weight of 1 makes this single file account for the whole of the task's
                    // progress.
                    result = base.ExecuteTask(curTask, 1);
                }
                // Cleared once the upload has run or has been given its progress handler.
                curTask = null;
            }
            return result;
        }

        private void OnUploadProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.Step = ContentItemTransferStep.Uploading;
            this.ReportStepProgress(e);
        }

        private void OnPutCompleted(object sender, SyncCompletedEventArgs e)
        {
            this.FireCompleted(e);
        }
        #region ITransferTask Members

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.AppDocumentManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.AppDocumentManager; }
        }

        /// <summary>
        /// Null when the base's source item is not an IAppDocumentFile.
        /// </summary>
        public IAppDocumentFile SourceFile
        {
            get { return this.sourceItem as IAppDocumentFile; }
        }

        public IAppDocumentFile DestFile
        {
            get { return this.destItem as IAppDocumentFile; }
            set { destItem = value; }
        }

        #endregion
    }
}
