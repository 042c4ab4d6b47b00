using System;
using System.Collections.Generic;
using System.ComponentModel;
using AssemblyLoader;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Joins several app document tasks into one destination transaction and one batch save, done
    /// after the last task commits.
    /// </summary>
    class AppDocumentMergeTransfer
    {
        IMobileDevice sourceDevice;
        IMobileDevice destDevice;
        ICollection<AppDocumentTransferTask> tasks;
        public AppDocumentMergeTransfer(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection<AppDocumentTransferTask> tasks)
        {
            this.sourceDevice = sourceDevice;
            this.destDevice = destDevice;
            this.tasks = tasks;
            foreach (AppDocumentTransferTask innerTask in tasks)
            {
                innerTask.BatchSaving += OnBatchSaving;
                innerTask.BeginingTransaction += OnBeginingTransaction;
                innerTask.CommitedTransaction += OnCommitedTransaction;
            }
        }

        /// <summary>
        /// Marks every task's own batch save as handled, so only the single save in
        /// OnCommitedTransaction runs.
        /// </summary>
        void OnBatchSaving(object sender, HandledEventArgs e)
        {
            e.Handled = true;
        }

        bool beginedTransaction;
        bool inTransaction;
        int commitedTransactionCount;
        int batchCount;
        IMobileTransaction transaction;
        void OnBeginingTransaction(object sender, EventArgs e)
        {
            // Only the first task opens the transaction; later tasks join the same one.
            if (!beginedTransaction)
            {
                beginedTransaction = true;
                this.transaction = destDevice.AppDocumentManager as IMobileTransaction;
                if (transaction != null)
                {
                    this.batchCount = transaction.BatchCount;
                    this.inTransaction = transaction.BeginTransaction();
                }
            }
        }

        void OnCommitedTransaction(object sender, EventArgs e)
        {
            bool success = true;
            commitedTransactionCount++;
            // Waits until every task has committed; with three tasks the shared work runs on the
            // third call, and extra calls after that run it again.
            if (commitedTransactionCount >= tasks.Count)
            {

                AsyncTask task = (AsyncTask)sender;
                IAppDocumentManager appDocumentManager = destDevice.AppDocumentManager;
                MobileSyncMethods syncMethods = appDocumentManager.Apps.SupportSyncMethods;
                // Batch save only when not in a transaction, the task is not cancelled, and the
                // device supports BatchSave but not Save.
                if (!task.IsCancelled && !inTransaction && (syncMethods & (MobileSyncMethods.BatchSave | MobileSyncMethods.SaveItem)) == MobileSyncMethods.BatchSave)
                {
                    IAsyncTask batchSave = IMobileSyncHelper.Save(appDocumentManager.Apps);
                    if (batchSave != null)
                    {
                        success &= task.ExecuteTask(batchSave);
                    }
                    foreach (AppDocumentTransferTask childTask in tasks)
                    {
                        childTask.FireChildTasksCompleted(success);
                    }

                }

                if (inTransaction && this.transaction != null)
                {
                    if (task.IsCancelled)
                    {
                        // A cancelled last task rolls back the whole shared transaction, dropping
                        // the work of every task.
                        this.transaction.Rollback();
                    }
                    else
                    {
                        success = task.ExecuteTask(IMobileTransactionHelper.Commit(this.transaction, this.batchCount));
                    }
                    inTransaction = false;
                }

            }
        }

    }
}
