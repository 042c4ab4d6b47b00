/*
 * Base class for one group in a transfer between a source and a destination device. It owns the
 * group's list of per-item detail rows, tracks the group's step count and state, and reports both
 * to the root transfer task under the group's ID. Subclasses supply Init, PrepareTransfer,
 * Transfer, the size properties and Cleanup, while this class provides the shared plumbing. Detail
 * items push progress up through FireSaveProgress, which raises ItemProgressChanged, and push step
 * counts through ShowProgressStep, which forwards to rootTask.UpdateProgress. UI work, meaning
 * group state changes and the backup password and SMS-app prompts, is marshaled onto the main
 * thread with the NSObject InvokeOnMainThread, which detail items borrow as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using ZALRELIN.Device;
using ZALRELIN.Conversion;
using DORLAVIO.Localization;
using ZALRELIN.Common;
using ZALRELIN.Configuration.Web;
using ZALRELIN.Configuration;
using ZALRELIN.Tasks.Transfer;

using MobileTrans.UI;
using ZALRELIN.Conversion.Core;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MobileTrans
{
    /// <summary>
    /// Derives from NSObject, which supplies the InvokeOnMainThread used here and, through
    /// parentItem, by each TransferDetailItem.
    /// </summary>
    public class TransferListItem : NSObject
    {
        /// <summary>
        /// Raised by OnSaveProgress with a detail item's progress; TransferDetailItem passes this
        /// group as sender and itself as the args' UserState.
        /// </summary>
        public event ProgressChangedEventHandler ItemProgressChanged;
        

        #region Member Variables and Properties
        /// <summary>
        /// Key under which this group reports to rootTask: both UpdateProgress and SetGroupState
        /// use it, so it must match the group the transfer UI knows. Fixed at construction.
        /// </summary>
        protected int groupID;
        private string groupName;
        private IList<TransferDetailItem> subItems;
        private int totalCount;
        /// <summary>
        /// Count of successfully completed steps, exposed as CurrentIndex; ShowProgressStep adds to
        /// it only when the step succeeded.
        /// </summary>
        private int progressValue;
        /// <summary>
        /// Starts at the enum's default value and changes only through StepState, where Failed is
        /// terminal.
        /// </summary>
        private StepStates stepState;

        protected IMobileDevice sourceDevice;
        protected IMobileDevice destDevice;
        protected IRootTransferTask rootTask;
        /// <summary>
        /// Task the group is currently waiting on, if any; Cancel cancels it before the detail
        /// items.
        /// </summary>
        protected IAsyncTask curTask;
        protected TransferContent listType;
        /// <summary>
        /// Space this group needs on the destination, exposed as NeedSpace; zero here until a
        /// subclass sets it.
        /// </summary>
        protected long needSpace = 0;

        #endregion

        #region Properties
        
        

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int TotalCount
        {
            get { return totalCount; }
            set {
                // Only a real change is stored, so assigning the same count again does nothing.
                if (totalCount != value)
                {
                    totalCount = value;
                    UpdateProgress();
                }
            }
        }

        /// <summary>
        /// 当前步数
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int CurrentIndex
        {
            get { return progressValue; }
            set
            {                
                if (progressValue != value)
                {
                    progressValue = value;
                    UpdateProgress();
                }
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string GroupName
        {
            get { return groupName; }
            set
            {
                if (groupName != value)
                {
                    groupName = value;                    
                }
            }
        }

        public int GroupID
        {
            get
            {
                return groupID;
            }
        }

        /// <summary>
        /// Mirrors stepState into the transfer UI's state for GroupID, one TransferGroupState per
        /// listed StepStates case; a state not listed leaves the UI unchanged. It touches the UI,
        /// so StepState calls it on the main thread.
        /// </summary>
        void SetStepHint()
        {
            switch (stepState)
            {
                case StepStates.Normal:                    
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.Normal);
                    break;
                case StepStates.Start:                    
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.Start);
                    break;
                case StepStates.Loaded:                    
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.Loaded);
                    break;
                case StepStates.Finish:                    
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.Finish);
                    break;
                case StepStates.Loading:                    
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.Loading);
                    break;
                case StepStates.Synchron:                    
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.Synchron);
                    break;
                case StepStates.Failed:
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.Failed);
                    break;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public StepStates StepState
        {
            get { return stepState; }
            set
            {                
                // Failed is sticky: once the group has failed, later assignments such as Finish
                // are ignored, so a failed group is never shown as done.
                if (stepState != value && stepState != StepStates.Failed)
                {
                    stepState = value;
                    // The setter can be reached from transfer work off the main thread, so the UI
                    // update is marshaled to the main thread.
                    InvokeOnMainThread(() => 
                    {
                        SetStepHint();
                    });
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to run before Transfer; does nothing here.
        /// </summary>
        public virtual void PrepareTransfer()
        { 
        }

        public virtual Int64 DestTotalSize 
        {
            get { return 0; }
        }

        public virtual Int64 TotalSize
        {
            get { return 0; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<TransferDetailItem> SubItems
        {
            get { return subItems; }
        }

        #endregion

        /// <summary>
        /// Fields are assigned before Init runs so an override can use the devices and rootTask;
        /// subclass constructor bodies have not run yet at that point, so an Init override must not
        /// rely on fields they set.
        /// </summary>
        public TransferListItem(int initialID, IMobileDevice srcDevice, IMobileDevice dstDevice, IRootTransferTask rootTask)
        {
            subItems = new List<TransferDetailItem>();
            groupID = initialID;
            sourceDevice = srcDevice;
            destDevice = dstDevice;
            this.rootTask = rootTask;
            needSpace = 0;
            Init();
        }

        protected virtual void Init()
        { 
        }

        /// <summary>
        /// Runs the handler on the main thread; a null handler throws there, not at this call.
        /// </summary>
        public void SafeInvoke(ProgressChangedEventHandler handler, object sender, ProgressChangedEventArgs e)
        {
            InvokeOnMainThread( () =>
                { handler(sender, e); } );
        }

        public void SafeInvoke(SyncCompletedHandler handler, object sender, SyncCompletedEventArgs e)
        {
            InvokeOnMainThread(() =>
                { handler(sender, e); });
        }

        public void SafeBeginInvoke(ProgressChangedEventHandler handler, object sender, ProgressChangedEventArgs e)
        {
            InvokeOnMainThread(() =>
                { handler(sender, e); });
        }

        public void SafeBeginInvoke(SyncCompletedHandler handler, object sender, SyncCompletedEventArgs e)
        {
            InvokeOnMainThread(() =>
                { handler(sender, e); });
        }

        protected void ResetProgress()
        {
            int nStep = -progressValue;
            ShowProgressStep(nStep);
        }

        /// <summary>
        /// Steps of zero or less are ignored. A failed step still goes to rootTask but not to
        /// CurrentIndex: with progressValue 3, ShowProgressStep(2) makes it 5 and reports 2, while
        /// ShowProgressStep(2, false) leaves it at 3 and still reports 2.
        /// </summary>
        public void ShowProgressStep(int step, bool success = true)
        {
            if( step > 0 )
            {
                if( success )
                    progressValue += step;
                UpdateProgress(step);
            }            
        }

        private void UpdateProgress()
        { 
                
        }

        /// <summary>
        /// Forwards the step delta, not the running total, to the root task under groupID; with no
        /// root task the count is kept only locally.
        /// </summary>
        protected virtual void UpdateProgress(int step)
        {
            if (rootTask != null)
            {
                rootTask.UpdateProgress(groupID, step);
            }
        }

        protected void OnLoadProgress(object sender, ProgressChangedEventArgs e)
        {
            
        }

        protected void OnSafeLoadProgress(object sender, ProgressChangedEventArgs e)
        { 
            
        }

        public virtual bool Transfer()
        {            
            return false;
        }

        public virtual void Cleanup()
        {
        }

        /// <summary>
        /// Completion handler for a group saved as one batch: maps the batch result to a detail
        /// state and stamps it on the items. Any result other than Succeeded or Cancelled counts as
        /// failure.
        /// </summary>
        protected void OnBatchSave(object sender, SyncCompletedEventArgs e)
        {
            DetialStepStates step;
            switch (e.Result)
            {
                case SyncResult.Succeeded:
                    step = DetialStepStates.Finish;
                    break;
                case SyncResult.Cancelled:
                    step = DetialStepStates.Cancelled;
                    break;
                case SyncResult.Failed:
                case SyncResult.ErrorData:                    
                default:
                    step = DetialStepStates.Failed;
                    break;
            }
            // Every item is marked as batch, but items already Failed or Cancelled keep their own
            // state, so one bad item stays bad after a successful batch; each Step that changes
            // raises stateChangedNotify.
            foreach (var item in SubItems)
            {
                item.IsBatch = true;
                if (item.Step != DetialStepStates.Failed && item.Step != DetialStepStates.Cancelled)
                {
                    item.Step = step;
                }
            }
        }

        /// <summary>
        /// The handler shows modal dialogs and can be reached from the save task, so it is
        /// marshaled to the main thread.
        /// </summary>
        protected void OnCheckSaveStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            InvokeOnMainThread( () => { OnSafeCheckSaveStepChanged(sender,e); } );
        }

        protected void OnSafeCheckSaveStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            // Marks the step as handled whatever its Name is; unknown names do nothing else.
            e.Handled = true;
            ModalResult modalResult;

            switch (e.Name)
            {
                // The backup will be encrypted, so the user must supply a password, which goes
                // back in UserValue; a null or empty answer cancels both this step and the whole
                // root task.
                case "BackupWillEncrypt":
                    var password = rootTask.TransferUI.PassWordFromiOSBackupEncryWindow();
                    if (!String.IsNullOrEmpty(password))
                    {
                        e.UserValue = password;
                    }
                    else
                    {
                        e.Cancel = true;
                        rootTask.Cancel();
                    }
                    break;
                case "ChangeBackupPassword":
                    if( e.Status == TaskCompletedStatus.Failed)
                        ShowAlert(TransferAlertID.SyncBackupPasswordFailed, "Remove Backup Password Error.");
                    break;
                // While the group is Loading, the user is asked to make the app the default SMS
                // app; otherwise they are asked to restore the original one.
                case "ChangeSmsApp":
                    if (this.StepState == StepStates.Loading)
                    {
                        modalResult = ShowSetDefaultSMSMessageBox();
                    }
                    else
                    {
                        modalResult = ShowRestoreDefaultSMSMessageBox();
                    }
                    // A result ordered below OK counts as refusal: the step and the root task are
                    // cancelled and the transfer window is closed.
                    if (modalResult < ModalResult.OK)
                    {
                        e.Cancel = true;
                        rootTask.Cancel();
                        rootTask.TransferUI.TransferWindow.Close();
                    }
                    break;
                // Refusing the Find My iPhone alert cancels the step and the root task but leaves
                // the window open.
                case "FindMyiPhone":
                    modalResult = ShowAlert(TransferAlertID.SyncFindMyIPhoneFailed,
                                ML.GetText("INF_Transfer_IOSSMS_FindMyiPhoneError", "Find My iPhone must be disabled before transfer SMS."));
                    if (modalResult < ModalResult.OK)
                    {
                        e.Cancel = true;
                        rootTask.Cancel();
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the transfer UI's common alert result for alertId, cast to ModalResult.
        /// </summary>
        public ModalResult ShowAlert(TransferAlertID alertId, string message)
        {
            ModalResult result = (ModalResult)rootTask.TransferUI.CommonAlert(alertId);
            return result;
        }

        private ModalResult ShowSetDefaultSMSMessageBox()
        {
            string message = ML.GetText("INF_NeedSetSmsApp", "Android 4.4 KitKat must set MobileGo as default sms app to transfer SMS.");

            return ShowAlert(TransferAlertID.SmsSetDefaultApp, message);
        }

        private ModalResult ShowRestoreDefaultSMSMessageBox()
        {
            string message = ML.GetText("INF_NeedRestoreSmsApp", "Please restore default sms app to original.");

            return ShowAlert(TransferAlertID.SmsRestoreDefaultApp, message);
        }

        /// <summary>
        /// Cancels the group's own task first, then each detail item's task.
        /// </summary>
        public virtual void Cancel()
        {
            if (curTask != null)
                curTask.Cancel();
            foreach (var item in this.SubItems)
            {
                item.Cancel();
            }
        }

        #region Internal Members
        /// <summary>
        /// Entry point for TransferDetailItem.OnSaveProgress; it goes through the virtual
        /// OnSaveProgress so subclasses can intercept item progress.
        /// </summary>
        internal void FireSaveProgress(object sender, ProgressChangedEventArgs e)
        {
            OnSaveProgress(sender, e);
        }
        #endregion

        #region Protected member
        /// <summary>
        /// Raises ItemProgressChanged on the calling thread; nothing is marshaled here.
        /// </summary>
        protected virtual void OnSaveProgress(object sender, ProgressChangedEventArgs e)
        {
            if (ItemProgressChanged != null)
            {
                ItemProgressChanged(sender, e);
            }
        }
        #endregion

        #region Events handler
        private void lbProgress_SizeChanged(object sender, EventArgs e)
        {

        }
        #endregion

        public MobileTrans.UI.TransferContent ListType
        {
            get { return listType; }
        }

        public Int64 NeedSpace
        {
            get { return needSpace; }
        }
    }
}
