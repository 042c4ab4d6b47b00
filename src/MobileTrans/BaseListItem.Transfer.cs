/*
 * Defines the per-file detail row of a transfer and the event data that announces its state
 * changes. TransferDetailItem holds an item's ID, title, owner ID, transferred object and current
 * DetialStepStates step, and has no thread or UI of its own. Progress, step counts and main-thread
 * calls all go through its parent TransferListItem. Each change of Step, and each assignment of
 * FailToolTip, raises the static stateChangedNotify event with an ItemChangedEventArgs that
 * carries the item's ID, step and batch flag.
 */
using System;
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
using ZALRELIN.Configuration.MT;

using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MobileTrans
{
    /// <summary>
    /// Read-only snapshot of an item's ID, step and batch flag at the moment of a change.
    /// </summary>
    public class ItemChangedEventArgs : EventArgs
    {
        private int itemID;
        private DetialStepStates itemState;
        private bool batchState;

        public ItemChangedEventArgs(int nID, DetialStepStates state)
        {
            itemID = nID;
            itemState = state;
            this.batchState = false;
        }

        public ItemChangedEventArgs( int nID, DetialStepStates state, bool batchMode )
        {
            itemID = nID;
            itemState = state;
            this.batchState = batchMode;
        }

        public int ItemID
        {
            get { return itemID; }
        }

        public DetialStepStates ItemState
        {
            get { return itemState; }
        }

        public bool IsBatch 
        {
            get { return batchState; }
        }
    }

    public class TransferDetailItem
    {
        /// <summary>
        /// Static, so one subscriber receives changes from every detail item of every group;
        /// handlers run on whatever thread changed the step.
        /// </summary>
        public static event StateChangedHandler stateChangedNotify;

        private int itemID;
        private string itemTitle;
        private int ownerID;
        private DetialStepStates step;
        private string failToolTip;
        private object transferObject;
        private string statusTextPrefix;
        private bool isBatch;

        /// <summary>
        /// Required: progress, step counts and main-thread calls are all delegated to it, so a null
        /// parent makes those calls throw.
        /// </summary>
        protected TransferListItem parentItem;
        protected IAsyncTask curTask;

        public TransferDetailItem(TransferListItem parentItem, int nItemID, string strTitle, int nOwnerID, object transferObj)
        {
            this.parentItem = parentItem;
            itemID = nItemID;
            // A null title is stored as empty, so ItemCaption and Title never return null.
            if (strTitle == null)
            {
                itemTitle = String.Empty;
            }
            else
            {
                itemTitle = strTitle;
            }
            ownerID = nOwnerID;
            step = DetialStepStates.Normal; 
            transferObject = transferObj;
            ProgressFinished = false;
        }

        

        public virtual void Cancel()
        {
            if (curTask != null)
            {
                curTask.Cancel();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DetialStepStates Step
        {
            get { return step; }
            set
            {
                // Only real changes notify; assigning the same step again is silent.
                if (step != value)
                {
                    step = value;
                    UpdateStepState();
                }
            }
        }

        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public string StatusTextPrefix
        {
            get { return statusTextPrefix; }
            set { 
                if( statusTextPrefix != value)
                {
                    statusTextPrefix = value;
                    UpdateStatusText();
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FailToolTip
        {
            get { return failToolTip; }
            set
            {
                // Unlike Step, every assignment notifies, so setting the tooltip after Step =
                // Failed sends a second event with the same step.
                failToolTip = value;
                UpdateStepState();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object TransferObject
        {
            get { return transferObject; }
            set
            {
                transferObject = value;
            }
        }

        public string ItemCaption
        {
            get { return itemTitle; }
        }

        public int ID
        {
            get { return itemID; }
        }

        public string Title
        {
            get { return itemTitle; }
        }

        public int OwnerID
        {
            get { return ownerID; }
        }      

        /// <summary>
        /// The parent is passed as sender, while the args' UserState, set by callers, identifies
        /// this item.
        /// </summary>
        protected void OnSaveProgress(object sender, ProgressChangedEventArgs e)
        {
            parentItem.FireSaveProgress(parentItem, e);
        }

        /// <summary>
        /// Detail items are not NSObjects, so their main-thread work uses the parent's
        /// InvokeOnMainThread.
        /// </summary>
        public void InvokeOnMainThread( MonoMac.Foundation.NSAction action )
        {
            parentItem.InvokeOnMainThread( action );
        }

        public void ShowProgressStep(int step, bool success = true)
        {
            parentItem.ShowProgressStep(step, success);
        }

        /// <summary>
        /// Sends the current step and batch flag; with no subscribers nothing happens.
        /// </summary>
        private void UpdateStepState()
        {
            if( stateChangedNotify != null )
                stateChangedNotify(this, new ItemChangedEventArgs(ID, step, IsBatch));
        }

        private void UpdateStatusText()
        {
                
        }        

        /// <summary>
        /// Reports a raw percent for this item through the parent's ItemProgressChanged.
        /// </summary>
        public void OnProgress(int percent)
        {
            OnSaveProgress(this, new ProgressChangedEventArgs(percent, this));
        }

        private void lbResult_SizeChanged(object sender, EventArgs e)
        {

        }

        public bool ProgressFinished { get; set; }

        /// <summary>
        /// Set by OnBatchSave and by the media transfer; in media items it decides whether upload
        /// progress shows Uploading and whether completion advances the group's step count.
        /// </summary>
        public bool IsBatch
        {
            get { return isBatch; }
            set { isBatch = value; }
        }
    }
}
