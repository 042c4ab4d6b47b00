/*
 * Shows one content-transfer task as a row in a custom tree: a type label, a progress label, a
 * state icon and a fold arrow for child rows. The constructor subscribes to the task's events, and
 * each handler forwards its arguments through SafeInvoke or SafeBeginInvoke to an OnSafe
 * counterpart that changes the controls. Step events drive the StepState property, and each real
 * change of StepState queues SetStepHint, which redraws the icon and progress text for that state.
 * Item and completion events then update the succeeded/total counter and the final icon. Some
 * steps stop for a user prompt and can cancel the task.
 */
namespace ZALRELIN.UI.Transfer
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using ZALRELIN;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Transfer;
    using ZALRELIN.UI.MessageBoxes;
    using ZALRELIN.UI.Main;
    using DORLAVIO.Ctrls;
    using DORLAVIO.Localization;

    [ToolboxItem(false)]
    internal class TransferListItem : GCustomTreeNode
    {
        /// <summary>
        /// Protected so derived rows can read the task. All counts and device properties below read
        /// it live, so it must never be null after construction.
        /// </summary>
        protected IContentTransferTask curTask;
        private IContainer components;
        private GImage imgFold;
        private GImage imgSeparationLine;
        private GImage imgState;
        private GLabel lbProgress;
        private GLabel lbType;
        /// <summary>
        /// Holds the task's SucceededCount at the last successful item, not a running count of
        /// items seen.
        /// </summary>
        private int progressValue;
        /// <summary>
        /// Only the StepState setter should change this, because that setter is what schedules the
        /// matching SetStepHint redraw.
        /// </summary>
        private StepStates stepState;
        private string itemName;
        private int totalCount;

        public TransferListItem(IContentTransferTask transferTask)
        {
            // Controls are created before any handler is attached, so an event raised right after
            // subscription finds lbProgress and imgState already present.
            this.InitializeComponent();
            this.curTask = transferTask;
            this.curTask.StepChanged += new IAsyncTaskStepEventHandler(this.OnStepChanged);
            this.curTask.DetermineTasks += new EventHandler(this.OnDetermineTasks);
            this.curTask.Completed += new SyncCompletedHandler(this.OnTransferCompleted);
            this.curTask.ItemCompleted += new SyncCompletedHandler(this.OnItemCompleted);
            this.curTask.LoadProgressChanged += new ProgressChangedEventHandler(this.OnLoadProgress);
        }

        /// <summary>
        /// Raised once the task knows its content, so the row can show a total before transferring
        /// starts.
        /// </summary>
        private void OnDetermineTasks(object sender, EventArgs e)
        {
            base.SafeInvoke(new MethodInvoker(this.InitTasks));
        }

        /// <summary>
        /// Virtual so a derived row can compute its own total. The base version shows ContentCount,
        /// and through the TotalCount setter the label becomes "(n)".
        /// </summary>
        protected virtual void InitTasks()
        {
            this.TotalCount = this.curTask.ContentCount;
        }

        /// <summary>
        /// Must be paired with EndUpdate. It suspends both this row's layout and the owning tree's
        /// drawing.
        /// </summary>
        public void BeginUpdate()
        {
            base.SuspendLayout();
            base.TreeView.BeginUpdate();
        }

        public void EndUpdate()
        {
            base.ResumeLayout();
            base.TreeView.EndUpdate();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Each label gets a new Font one point larger than the designer's, built from its
            // current family and size.
            this.lbType.Font = new Font(this.lbType.Font.FontFamily, this.lbType.Font.Size + 1f);
            this.lbProgress.Font = new Font(this.lbProgress.Font.FontFamily, this.lbProgress.Font.Size + 1f);
            // Replaces the designer placeholder "0/0" so an idle row reads as waiting.
            this.lbProgress.Text = ML.GetText("TaskState.Waiting", "Waiting");
        }

        /// <summary>
        /// A negative total is treated as unknown and leaves the label alone. With progressValue 3
        /// and totalCount 10 the label becomes "(3/10)".
        /// </summary>
        private void UpdateProgress()
        {
            if (this.totalCount >= 0)
            {
                this.lbProgress.Text = string.Format("({0}/{1})", this.progressValue, this.totalCount);
            }
        }

        protected void OnLoadProgress(object sender, ProgressChangedEventArgs e)
        {
            base.SafeBeginInvoke(new ProgressChangedEventHandler(this.OnSafeLoadProgress), new object[] { sender, e });
        }

        protected void OnSafeLoadProgress(object sender, ProgressChangedEventArgs e)
        {
            // Shows the task's load percentage, so 42 gives the localized loading word followed by
            // " : 42%". This text stays until a later step or count overwrites it.
            this.lbProgress.Text = ML.GetText("INF_PhoneTransfer_Loading", "Loading") + string.Format(" : {0}%", e.ProgressPercentage);
        }

        /// <summary>
        /// Unlike the other handlers this one uses SafeInvoke rather than SafeBeginInvoke.
        /// OnSafeStepChanged writes its answers (Handled, Cancel, UserValue) back into the same
        /// args object.
        /// </summary>
        protected void OnStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            base.SafeInvoke(new IAsyncTaskStepEventHandler(this.OnSafeStepChanged), new object[] { sender, e });
        }

        /// <summary>
        /// Works in two passes. The switch on e.Name shows any prompt the step asks for and may
        /// cancel the task. The check on e.Value then maps transfer steps to a row StepState.
        /// </summary>
        protected virtual void OnSafeStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            // Marks every step event as handled, including names no case below matches.
            e.Handled = true;
            string name = e.Name;
            switch (name)
            {
                case "BackupWillEncrypt":
                    using (PasswordMessageForm form = new PasswordMessageForm(ML.GetText("INF_Transfer_IOSSMS_BackupEncryptError", "Encypt iPhone backup must be disabled before transfer SMS.") + Environment.NewLine + ML.GetText("INF_CancelRetryError", "Skip the process may cause the failure of data transferring."), ML.GetText("INF_Message", "Information"), MessageBoxIcon.Information))
                    {
                        // OK hands the typed password back through e.UserValue. Any other result
                        // cancels both the task and this step.
                        if (form.ShowSheetDialog(this) == DialogResult.OK)
                        {
                            e.UserValue = form.Input;
                        }
                        else
                        {
                            IContentTransferTask task = this.curTask;
                            if (task != null)
                            {
                                task.Cancel();
                            }
                            e.Cancel = true;
                        }
                    }
                    break;

                case "ChangeBackupPassword":
                    // Only an error result is reported here. A successful change passes silently.
                    if (e.Status == TaskCompletedStatus.Error)
                    {
                        SkinMessageBox.ShowSheet(this, ML.GetText("INF_iTunesRemovePasswordError"), ML.GetText("INF_Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand, "");
                    }
                    break;

                case "FindMyiPhone":
                    // Any answer other than OK cancels the step and the whole task.
                    if (SkinMessageBox.ShowSheet(this, ML.GetText("INF_Transfer_IOSSMS_FindMyiPhoneError", "Find My iPhone must be disabled before transfer SMS."), ML.GetText("INF_Message", "Information"), MessageBoxButtons.OKCancel) != DialogResult.OK)
                    {
                        e.Cancel = true;
                        this.curTask.Cancel();
                    }
                    break;

                case "InsufficientSpace":
                    // The dialog asks whether to cancel, so OK here means stop.
                    // ShowNoSpaceMessageBox decides which dialog stands behind that OK.
                    if (this.ShowNoSpaceMessageBox() == DialogResult.OK)
                    {
                        e.Cancel = true;
                        this.curTask.Cancel();
                    }
                    break;

                case "ChangeSmsApp":
                    DialogResult result;
                    // Normal and Loading mean the data has not been loaded yet, so the user is
                    // asked to set the app. In any later state the user is asked to restore it.
                    if ((this.StepState == StepStates.Loading) || (this.StepState == StepStates.Normal))
                    {
                        result = this.ShowSetDefaultSMSMessageBox();
                    }
                    else
                    {
                        result = this.ShowRestoreDefaultSMSMessageBox();
                    }
                    if (result != DialogResult.OK)
                    {
                        e.Cancel = true;
                        this.curTask.Cancel();
                    }
                    break;
            }
            if (e.Value is ContentTransferStep)
            {
                switch (((ContentTransferStep) e.Value))
                {
                    // Both the connect step and the syncing step show the loading spinner.
                    case ContentTransferStep.BackupDataConnlect:
                    case ContentTransferStep.BackupToDeviceSyncing:
                        this.StepState = StepStates.Loading;
                        break;

                    case ContentTransferStep.BackupProcessed:
                        // A task already cancelled keeps its state, so its cancelled display is
                        // not replaced by the loaded count.
                        if (!e.Task.IsCancelled)
                        {
                            this.StepState = StepStates.Loaded;
                        }
                        break;

                    case ContentTransferStep.RestoreToDeviceSyncing:
                        this.StepState = StepStates.Start;
                        break;
                }
            }
        }

        /// <summary>
        /// In backup connection mode, OK on the question opens the settings dialog and returns that
        /// dialog's result. The caller therefore cancels only if both dialogs end in OK; Cancel on
        /// the first returns Cancel and the task goes on. In other modes it returns the plain
        /// OK/Cancel answer to the combined "no space, cancel?" text.
        /// </summary>
        private DialogResult ShowNoSpaceMessageBox()
        {
            DialogResult error;
            if (this.curTask.DestDevice.Connection.Mode == DeviceConnectionMode.IosBackupMode)
            {
                error = SkinMessageBox.ShowSheet(this, ML.GetText("INF_BacukupNoSpace", "No enough space "), ML.GetText("INF_Question", "Question"), MessageBoxButtons.OKCancel);
                if (error == DialogResult.OK)
                {
                    using (SettingForm form = new SettingForm())
                    {
                        error = form.ShowSheetDialog(this);
                    }
                }
                return error;
            }
            string message = ML.GetText("INF_Failed_No_Space", "No enough space");
            string caption = ML.GetText("INF_CancelTransfer", "Are you sure you want to cancel?");
            return SkinMessageBox.Show(this, message + "," + caption, ML.GetText("INF_Question", "Question"), MessageBoxButtons.OKCancel);
        }

        private DialogResult ShowSetDefaultSMSMessageBox()
        {
            string text = ML.GetText("INF_NeedSetSmsApp", "Android 4.4 KitKat must set MobileGo as default sms app to transfer SMS.");
            // The localized text may contain a literal backslash-n pair, which is turned into a
            // real line break before showing.
            return SkinMessageBox.ShowSheet(this, text.Replace("\\n", "\n"), ML.GetText("INF_Message", "Information"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information, "");
        }

        private DialogResult ShowRestoreDefaultSMSMessageBox()
        {
            string text = ML.GetText("INF_NeedRestoreSmsApp", "Please restore default sms app to original.");
            return SkinMessageBox.ShowSheet(this, text.Replace("\\n", "\n"), ML.GetText("INF_Message", "Information"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information, "");
        }

        protected virtual void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            base.SafeBeginInvoke(new SyncCompletedHandler(this.OnSafeTransferCompleted), new object[] { sender, e });
        }

        /// <summary>
        /// Chooses the final icon and label from the completion status. A nonzero SucceededCount
        /// picks the partial icon instead of the failure icon, so 3 of 10 done and then cancelled
        /// shows imgErrorIcon.
        /// </summary>
        private void OnSafeTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            switch (e.Status)
            {
                case TaskCompletedStatus.Succeeded:
                    this.StepState = StepStates.Success;
                    this.imgState.SkinName = "imgConnectCheck";
                    break;

                case TaskCompletedStatus.Cancelled:
                // Cancelled shares its branch with any status not listed, so unknown results are
                // displayed as cancelled.
                default:
                    this.lbProgress.ForeColor = Color.Red;
                    this.lbProgress.Text = ML.GetText("TaskState.Cancelled", "Cancelled");
                    if (this.SucceededCount > 0)
                    {
                        this.imgState.SkinName = "imgErrorIcon";
                    }
                    else
                    {
                        this.imgState.SkinName = "imgTransFail";
                    }
                    break;

                case TaskCompletedStatus.Error:
                    this.lbProgress.ForeColor = Color.Red;
                    // An error with some successes keeps the last count text but turns it red.
                    if (this.SucceededCount <= 0)
                    {
                        this.imgState.SkinName = "imgTransFail";
                        this.lbProgress.Text = ML.GetText("INF_Transfer_Detial_Fail", "Fail");
                    }
                    else
                    {
                        this.imgState.SkinName = "imgErrorIcon";
                    }
                    break;
            }
            // Places the fold arrow 5 pixels left of the progress label. A label at Left 268 with
            // a 12-pixel arrow puts the arrow at 256.
            this.imgFold.Left = (this.lbProgress.Left - this.imgFold.Width) - 5;
            // The fold arrow appears only after completion and only when the row has child rows to
            // expand.
            this.imgFold.Visible = base.HasChildren;
            this.imgState.Show();
        }

        /// <summary>
        /// Runs on the UI thread, queued by the StepState setter. A null or cancelled task skips
        /// every redraw, so no later step state can hide the cancelled display.
        /// </summary>
        private void SetStepHint()
        {
            if ((this.curTask != null) && !this.curTask.IsCancelled)
            {
                switch (this.stepState)
                {
                    case StepStates.Normal:
                        this.imgState.SkinName = string.Empty;
                        this.lbProgress.Text = ML.GetText("TaskState.Waiting", "Waiting");
                        break;

                    case StepStates.Loading:
                        this.imgState.Visible = true;
                        this.imgState.SkinName = "WaitImage(1)";
                        this.lbProgress.Text = ML.GetText("INF_PhoneTransfer_Loading", "Loading");
                        break;

                    case StepStates.Loaded:
                        // TransferCount is preferred, and ContentCount is the fallback when
                        // nothing has been counted for transfer yet.
                        if (this.curTask.TransferCount > 0)
                        {
                            this.TotalCount = this.curTask.TransferCount;
                        }
                        else
                        {
                            this.TotalCount = this.curTask.ContentCount;
                        }
                        this.lbProgress.ForeColor = Color.Empty;
                        this.lbProgress.Text = string.Format("({0})", this.totalCount);
                        this.lbProgress.Visible = true;
                        this.imgState.SkinName = string.Empty;
                        break;

                    case StepStates.Start:
                        // Once transferring starts, the row expands to show its children and
                        // scrolls itself toward the middle of the list.
                        if (base.HasChildren)
                        {
                            base.Expand();
                        }
                        this.ScrollToCenter();
                        if (this.curTask.TransferCount > 0)
                        {
                            this.TotalCount = this.curTask.TransferCount;
                        }
                        else
                        {
                            this.TotalCount = this.curTask.ContentCount;
                        }
                        this.lbProgress.ForeColor = Color.Empty;
                        // Overwrites the "(n)" text that the TotalCount setter just wrote, for
                        // example "(0/25)" at the start.
                        this.lbProgress.Text = string.Format("({0}/{1})", this.progressValue, this.totalCount);
                        this.lbProgress.Visible = true;
                        this.imgState.SkinName = "WaitImage(1)";
                        break;

                    case StepStates.Commiting:
                        this.lbProgress.Text = ML.GetText("INF_PhoneTransfer_iOS_Synchroning", "Synchroning");
                        break;
                }
            }
        }

        private void OnItemCompleted(object sender, SyncCompletedEventArgs e)
        {
            base.SafeBeginInvoke(new SyncCompletedHandler(this.OnSafeItemCompleted), new object[] { sender, e });
        }

        /// <summary>
        /// Failed items leave the counter unchanged, because the value is copied from the task's
        /// SucceededCount rather than incremented.
        /// </summary>
        private void OnSafeItemCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                this.progressValue = this.curTask.SucceededCount;
                this.UpdateProgress();
            }
        }

        /// <summary>
        /// The whole row is clickable and toggles expansion. The arrow's image follows through
        /// OnAfterExpand and OnAfterCollapse.
        /// </summary>
        private void OnFoldClick(object sender, EventArgs e)
        {
            base.IsExpanded = !base.IsExpanded;
        }

        protected override void OnAfterExpand(EventArgs e)
        {
            base.OnAfterExpand(e);
            this.imgFold.SkinName = "imgFold";
        }

        protected override void OnAfterCollapse(EventArgs e)
        {
            base.OnAfterCollapse(e);
            this.imgFold.SkinName = "imgUnFold";
        }

        /// <summary>
        /// Keeps the type label ending where the progress label begins. A type label at Left 26 and
        /// progress at Left 268 gives width 242, so long names are cut with an ellipsis instead of
        /// overlapping.
        /// </summary>
        private void lbProgress_SizeChanged(object sender, EventArgs e)
        {
            this.lbType.Width = this.lbProgress.Left - this.lbType.Left;
        }

        /// <summary>
        /// Maps the completion status to a tracking label: success, cancel, failed, or "Part" when
        /// a failed task still had successes. It then sends category, action and that label as one
        /// event.
        /// </summary>
        protected void GATrackResult(object sender, SyncCompletedEventArgs e, string category, string action)
        {
            string label;
            TaskCompletedStatus status = e.Status;
            if (status != TaskCompletedStatus.Cancelled)
            {
                if (status == TaskCompletedStatus.Succeeded)
                {
                    label = "Suceess";
                }
                else
                {
                    label = "Failed";
                    if ((this.curTask != null) && (this.curTask.SucceededCount > 0))
                    {
                        label = "Part";
                    }
                }
            }
            else
            {
                label = "Cancel";
            }
            Syromex.DataCollect.GATracker.Instance.TrackEvent(category, action, label);
        }

        /// <summary>
        /// Skips scrolling while the user is dragging the scrollbar. With Top 500 and a 300-pixel
        /// client height the target is 350, and the scroll happens only when 350 exceeds
        /// AutoScrollPosition.Y. The cast throws if the parent is some other type.
        /// </summary>
        protected void ScrollToCenter()
        {
            GScrollableControl parent = (GScrollableControl) base.Parent;
            if (parent != null)
            {
                int top = base.Top;
                if (!parent.VerticalScroll.Tracking)
                {
                    int scrollTarget = top - (parent.ClientSize.Height / 2);
                    if (scrollTarget > parent.AutoScrollPosition.Y)
                    {
                        base.EnsureVisible();
                        parent.ScrollToVerticalPos(scrollTarget);
                    }
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int TotalCount
        {
            get
            {
                return this.totalCount;
            }
            // Writing the same value does nothing. A new nonnegative value resets the label to
            // "(value)", which replaces any "(done/total)" text until the next count update.
            set
            {
                if (this.totalCount != value)
                {
                    this.totalCount = value;
                    if (this.totalCount >= 0)
                    {
                        this.lbProgress.Text = string.Format("({0})", this.totalCount);
                    }
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ItemName
        {
            get
            {
                return this.itemName;
            }
            set
            {
                // Same-value writes are ignored. Otherwise the name goes straight into the type
                // label.
                if (this.itemName != value)
                {
                    this.itemName = value;
                    this.lbType.Text = value;
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public StepStates StepState
        {
            get
            {
                return this.stepState;
            }
            set
            {
                // Same-value writes do not redraw. The redraw is queued rather than run inline, so
                // it happens after the current step handler finishes.
                if (this.stepState != value)
                {
                    this.stepState = value;
                    base.SafeBeginInvoke(new MethodInvoker(this.SetStepHint), new object[0]);
                }
            }
        }

        public IMobileDevice SourceDevice
        {
            get
            {
                return this.curTask.SourceDevice;
            }
        }

        public IMobileDevice DestDevice
        {
            get
            {
                return this.curTask.DestDevice;
            }
        }

        /// <summary>
        /// Read live from the task, so completion handling sees the final number of successful
        /// items.
        /// </summary>
        public int SucceededCount
        {
            get
            {
                return this.curTask.SucceededCount;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. The child controls belong to the base
            // control's collection.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the row: the state icon at the left, the type label stretching across, and the
        /// auto-sized progress label anchored right. The icon and the fold arrow start hidden until
        /// a step or completion shows them. Clicking the row toggles its expansion.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbProgress = new GLabel();
            this.lbType = new GLabel();
            this.imgState = new GImage();
            this.imgFold = new GImage();
            this.imgSeparationLine = new GImage();
            this.imgState.BeginInit();
            this.imgFold.BeginInit();
            this.imgSeparationLine.BeginInit();
            base.SuspendLayout();
            this.lbProgress.Anchor = AnchorStyles.Bottom | AnchorStyles.Right | AnchorStyles.Top;
            this.lbProgress.AutoSize = true;
            this.lbProgress.AutoEllipsis = true;
            this.lbProgress.Location = new Point(0x10c, 0);
            this.lbProgress.MinimumSize = new Size(30, 0x1a);
            this.lbProgress.Name = "lbProgress";
            this.lbProgress.Size = new Size(30, 0x1a);
            this.lbProgress.Text = "0/0";
            this.lbProgress.TextAlign = ContentAlignment.MiddleRight;
            this.lbProgress.SizeChanged += new EventHandler(this.lbProgress_SizeChanged);
            this.lbType.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            this.lbType.AutoEllipsis = true;
            this.lbType.Location = new Point(0x1a, 0);
            this.lbType.Name = "lbType";
            this.lbType.Size = new Size(0xb3, 0x1a);
            this.lbType.Text = "Contact";
            this.lbType.TextAlign = ContentAlignment.MiddleLeft;
            this.imgState.Location = new Point(2, 3);
            this.imgState.Name = "imgState";
            this.imgState.Size = new Size(20, 20);
            this.imgState.SizeMode = PictureBoxSizeMode.Zoom;
            this.imgState.Visible = false;
            this.imgFold.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            this.imgFold.Location = new Point(0xcc, 9);
            this.imgFold.Name = "imgFold";
            this.imgFold.Size = new Size(12, 8);
            this.imgFold.SizeMode = PictureBoxSizeMode.Zoom;
            this.imgFold.SkinName = "imgUnFold";
            this.imgFold.Visible = false;
            this.imgSeparationLine.Anchor = AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right;
            this.imgSeparationLine.Location = new Point(0x1b, 0x19);
            this.imgSeparationLine.Name = "imgSeparationLine";
            this.imgSeparationLine.Size = new Size(0x103, 1);
            this.imgSeparationLine.SkinName = "imgSeparationLine";
            base.AutoScaleDimensions = new SizeF(96f, 96f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.WhiteSmoke;
            base.GControls.Add(this.imgState);
            base.GControls.Add(this.lbProgress);
            base.GControls.Add(this.lbType);
            base.GControls.Add(this.imgFold);
            base.GControls.Add(this.imgSeparationLine);
            base.Name = "TransferListItem";
            base.Size = new Size(0x12e, 0x1a);
            base.Click += new EventHandler(this.OnFoldClick);
            this.imgState.EndInit();
            this.imgFold.EndInit();
            this.imgSeparationLine.EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
