/*
 * Copies the source device's call log to the destination device as one entry in a transfer list.
 * PrepareTransfer runs the destination's save check, and Transfer prepares the destination and
 * then adds each call record with its number, time, duration and call type. Records are saved one
 * at a time when the destination supports single-item saves, or in one bulk save at the end when
 * it supports only multi-item saves.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using ZALRELIN.Device;
using DORLAVIO.Localization;

namespace MobileTrans
{
    [DesignerCategoryAttribute("Code")]
    public class TransferCallLogListItem : TransferListItem
    {
        public TransferCallLogListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask)
            : base(initialID, sourceDevice, destDevice, rootTask)
        {
            listType = UI.TransferContent.Calllog;
        }

        protected override void Init()
        {
            GroupName = ML.GetText("INF_BACKUP_CALLLOG", "Call logs");
            // TotalCount is the number of source call records, or 0 when the source has no call
            // manager.
            TotalCount =
                (sourceDevice.CallManager == null) ? 0 : sourceDevice.CallManager.CallLog.Count;
        }

        public override void PrepareTransfer()
        {
            StepState = StepStates.Loading;
            IMobilePrepareSaveSync prepareSaveData = destDevice.CallManager as IMobilePrepareSaveSync;

            if (prepareSaveData != null)
            {
                PurposeOfPrepareSave p = PurposeOfPrepareSave.Restore;
                // A transfer that cleans the destination first uses the Backup purpose for both
                // CheckSave and PrepareSave, and any other transfer uses Restore.
                if (rootTask.CleanBeforeTransfer)
                {
                    p = PurposeOfPrepareSave.Backup;
                }
                curTask = prepareSaveData.CheckSave(p, null, null);
                if (curTask != null)
                {
                    curTask.StepChanged += new IAsyncTaskStepEventHandler(OnCheckSaveStepChanged);
                    curTask.WaitDone();
                    curTask = null;
                }
            }
            base.PrepareTransfer();
        }

        public override bool Transfer()
        {
            return TransferCalllog();
        }


        private bool TransferCalllog()
        {
            StepState = StepStates.Loading;
            IMobilePrepareSaveSync prepareSaveData = destDevice.CallManager as IMobilePrepareSaveSync;
            if (prepareSaveData != null)
            {
                PurposeOfPrepareSave p;
                if (rootTask.CleanBeforeTransfer)
                {
                    p = PurposeOfPrepareSave.Backup;
                }
                else
                {
                    p = PurposeOfPrepareSave.Restore;
                }
                curTask = prepareSaveData.PrepareSave(p, null, null);
                if (curTask != null)
                {
                    curTask.WaitDone();
                }
                curTask = null;
            }

            StepState = StepStates.Loaded;
            // Cancellation is checked before any record is added to the destination.
            if (rootTask.IsCanceled)
            {
                return false;
            }

            StepState = StepStates.Start;
            bool singleSave = ((MobileSyncMethods.SingleItemsSync & destDevice.CallManager.CallLog.SupportSyncMethods) == MobileSyncMethods.SingleItemsSync);
            ICallManager srccalllog = sourceDevice.CallManager;

            foreach (ICallItem item in srccalllog.CallLog)
            {
                // The transfer stops with Failed as soon as the user cancels or either device goes
                // offline, and records already added stay in place.
                if (rootTask.IsCanceled || !destDevice.Connection.IsOnline || !sourceDevice.Connection.IsOnline)
                {
                    StepState = StepStates.Failed;
                    return false;
                }
                ICallItem cloneitem = null;
                cloneitem = destDevice.CallManager.CallLog.Add(item.Number, item.Time, item.Duration, item.CallType);
                PhoneTransferTrace.Log("[PT] TransferCalllog: sCalllogM.CallLog.Save");
                if (singleSave)
                {
                    curTask = cloneitem.Save();
                    bool r = curTask.WaitDone();
                    curTask = null;
                    // Only a record that saves successfully advances the progress by one, but
                    // every record raises a progress event with 0 as its percentage.
                    if (r)
                    {
                        ShowProgressStep(1, true);
                    }
                }
                this.OnSaveProgress(this, new ProgressChangedEventArgs(0, this));
            }
            // Masking with both flags and comparing to MultiItemsSync selects destinations that
            // support multi-item but not single-item saves, so records are never saved twice; for
            // example, a destination with both flags skips this block.
            if (((MobileSyncMethods.MultiItemsSync | MobileSyncMethods.SingleItemsSync) & destDevice.CallManager.CallLog.SupportSyncMethods) == MobileSyncMethods.MultiItemsSync)
            {
                IAsyncTask task_batch_save = destDevice.CallManager.CallLog.Save(OnBatchSave);
                curTask = task_batch_save;
                if (task_batch_save != null)
                {
                    // A failed bulk save marks the step as failed and the method returns false.
                    if (task_batch_save.WaitDone())
                    {
                        // A successful bulk save advances the progress by the full source record
                        // count at once.
                        ShowProgressStep(sourceDevice.CallManager.CallLog.Count, true);
                        StepState = StepStates.Finish;
                    }
                    else
                    {
                        curTask = null;
                        StepState = StepStates.Failed;
                        return false;
                    }
                }
                curTask = null;
            }
            else
            {
                // When the bulk save is not used, records were either saved one at a time or not
                // saved here, and the step is marked finished.
                StepState = StepStates.Finish;
            }
            return true;
        }
    }
}
