/*
 * One selectable row in a transfer statistics list, made of a checkbox caption with an item count,
 * a status image with a tool-tip, and a content logo. LoadFromRootTask takes the content task for
 * this row's ContentType from a root transfer task and binds a nested Loader to it and to the
 * overall load task. The Loader forwards progress and completion to the row, whose handlers pass
 * them through SafeBeginInvoke and then drop any event whose sender is no longer the current
 * loader. Completion sets LoadState, which redraws the checkbox, image and tool-tip through
 * UpdateStatState.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using DORLAVIO.Ctrls;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Connection
{
    [ToolboxItem(true)]
    internal class StatisticsItem : GCustomListItem
    {
        /// <summary>
        /// Selects which content task this row follows; LoadFromRootTask reads it, so set it before
        /// calling that method.
        /// </summary>
        private TransferContentType contentType;
        /// <summary>
        /// Plain caption taken from Text at language load; UpdateTitle rebuilds the checkbox text
        /// from it, so the count is appended once rather than piling up.
        /// </summary>
        private string title;
        private StatLoadState loadState;
        /// <summary>
        /// True when the content type cannot be loaded from the source or saved to the destination;
        /// it forces the disabled look.
        /// </summary>
        private bool notSupport;
        /// <summary>
        /// Error text from the last matching completion; it is shown as the tool-tip in preference
        /// to the built-in messages.
        /// </summary>
        private string errorText;
        /// <summary>
        /// Clamped to zero or more wherever this class assigns it through Math.Max.
        /// </summary>
        private int totalCount;
        /// <summary>
        /// Current binding to the tasks, replaced whenever the content task changes; handlers
        /// compare event senders against it to drop stale events.
        /// </summary>
        private Loader loader;

        public event EventHandler StatusChanged;

        public StatisticsItem()
        {
            InitializeComponent();

            this.Disposed += new EventHandler(this.OnDisposed);
        }

        private void OnDisposed(object sender, EventArgs e)
        {
            // With a null root task and a null load task, LoadFromTask unsubscribes a loader bound
            // to a content task and creates no new one.
            LoadFromRootTask(null, null);
        }

        protected override void OnLoadLanguage(EventArgs e)
        {
            base.OnLoadLanguage(e);

            // Takes the current caption as the plain title that UpdateTitle decorates with the
            // count.
            this.title = this.Text;
        }

        /// <summary>
        /// With a root task, this looks up the content task for contentType, which may be null, and
        /// binds to it; with a null root task it only unbinds.
        /// </summary>
        public void LoadFromRootTask(IMobileDeviceTransferTask rootTask, IAsyncTask loadTask)
        {
            if (rootTask != null)
            {
                IContentTransferTask contentTask = rootTask.GetContentTask(this.contentType);
                LoadFromTask(rootTask, contentTask, loadTask);
            }
            else
                LoadFromTask(rootTask, null, loadTask);
        }

        /// <summary>
        /// Rebinds only when there is no loader or the content task differs from the current
        /// loader's, so repeated calls with the same task keep the load state and count.
        /// </summary>
        private void LoadFromTask(IMobileDeviceTransferTask rootTask, IContentTransferTask contentTask, IAsyncTask loadTask)
        {
            if (this.loader == null || this.loader.ContentTask != contentTask)
            {
                // The field is cleared before unsubscribing, so any event already queued from the
                // old loader fails the sender == this.loader check.
                Loader l = this.loader;

                if (l != null)
                {
                    this.loader = null;
                    l.UnHandleEvent();
                }

                // State is reset on the fields, not the property setters, so nothing is redrawn
                // until the end of this method.
                this.errorText = string.Empty;

                if (contentTask != null)
                    this.totalCount = Math.Max(0, contentTask.ContentCount);
                else
                    this.totalCount = 0;

                loadState = StatLoadState.None;

                // A loader is created whenever a root task exists, even if contentTask is null;
                // that loader's ContentTask then stays null.
                if (rootTask != null)
                {
                    loader = new Loader(this, contentTask, loadTask);
                    loader.HandleEvent();
                }
            }

            // When both devices are known, the row is unsupported unless the source can load and
            // the destination can save this type; a root task without this content type hides the
            // row.
            if (contentTask != null && (contentTask.SourceDevice != null && contentTask.DestDevice != null))
                notSupport = !contentTask.CanLoad() || !contentTask.CanSave();
            else if (rootTask != null && contentTask == null)
                this.Visible = false;
            else
                notSupport = (rootTask != null && contentTask == null && !contentTask.CanLoad());

            // Title and state are redrawn once here, because the field assignments above bypassed
            // the property setters.
            UpdateTitle();
            UpdateStatState();
        }

        /// <summary>
        /// Raised from the load task's progress event; the work continues in OnSafeLoadProgress
        /// through SafeBeginInvoke.
        /// </summary>
        private void OnLoadProgress(object sender, ProgressChangedEventArgs e)
        {
            SafeBeginInvoke(new ProgressChangedEventHandler(OnSafeLoadProgress), sender, e);
        }

        private void OnSafeLoadProgress(object sender, ProgressChangedEventArgs e)
        {
            // Ignores progress from a replaced loader or after any completion; for example, 40%
            // shows the wait image and 100% hides it, unless the type is unsupported.
            if (sender == this.loader && !this.loader.HasCompleted)
            {
                int tmp = e.ProgressPercentage;

                if (NotSupport==false)
                {
                    if (tmp < 100)
                        this.imgConvert.Show();
                    else
                        this.imgConvert.Hide();
                }
            }
        }

        /// <summary>
        /// Reached from a content task's LoadStatCompleted or LoadCompleted event through the
        /// loader.
        /// </summary>
        private void OnLoadCompleted(object sender, SyncCompletedEventArgs e)
        {
            SafeBeginInvoke(new SyncCompletedHandler(SafeOnLoadCompleted), sender, e);
        }

        private void SafeOnLoadCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (sender == this.loader)
            {
                // Keeps the error text for UpdateStatState's tool-tip before the state change
                // triggers a redraw.
                this.errorText = e.ErrorText;

                OnLoadCompleted(e.Status);
            }
        }

        private void OnTotalLoadCompleted(object sender, SyncCompletedEventArgs e)
        {
            SafeBeginInvoke(new SyncCompletedHandler(SafeOnTotalLoadCompleted), sender, e);
        }

        private void SafeOnTotalLoadCompleted(object sender, SyncCompletedEventArgs e)
        {
            // The overall task's result applies only if this row is not already Loaded; for
            // example, if contacts finished and the whole load is later cancelled, the row stays
            // Loaded.
            if (sender == this.loader && this.loadState != StatLoadState.Loaded)
            {
                OnLoadCompleted(e.Status);
            }
        }

        private void OnLoadCompleted(TaskCompletedStatus status)
        {
            // Callers have already matched sender to this.loader, so loader is non-null here; the
            // count is read again and clamped at zero.
            this.TotalCount = Math.Max(0, this.loader != null && this.loader.ContentTask != null ? this.loader.ContentTask.ContentCount : 0);

            // A content task that has loaded its statistics or its data counts as a success
            // whatever status arrived; for example, Cancelled with HasStatLoaded true becomes
            // Loaded.
            if (this.loader.ContentTask != null && (this.loader.ContentTask.HasStatLoaded || this.loader.ContentTask.HasLoaded))
                status = TaskCompletedStatus.Success;

            // Any status other than Success or Cancelled maps to Failure, and the LoadState setter
            // redraws only when the state actually changes.
            switch (status)
            {
                case TaskCompletedStatus.Success:
                    LoadState = StatLoadState.Loaded;
                    break;

                case TaskCompletedStatus.Cancelled:
                    LoadState = StatLoadState.Cancelled;
                    break;

                default:
                    LoadState = StatLoadState.Failure;
                    break;
            }
        }

        private void UpdateTitle()
        {
            // Only a loaded row shows the count: a title "Photos" with 12 items gives
            // "Photos(12)".
            if (loadState == StatLoadState.Loaded)
            {
                cbName.Text = string.Format("{0}({1})", title, totalCount);
            }
            else
            {
                cbName.Text = title;
            }
        }

        private void UpdateStatState()
        {
            // An unsupported or failed row is disabled and unchecked but still shows a positive
            // count. It shows a note image whose tool-tip is chosen in this order: the error text,
            // then a mode-specific message, then a generic one.
            if (this.notSupport || this.loadState == StatLoadState.Failure)
            {
                labLoading.Hide();
                // The assignments chain right to left, so Checked, CanSelect and Enabled all
                // become false.
                this.cbName.Enabled = this.CanSelect = this.cbName.Checked = false;

                if (this.totalCount > 0)
                    this.cbName.Text = string.Format("{0}({1})", title, totalCount);

                this.imgConvert.Show();
                this.imgConvert.SkinName = "ImgTransferNote";

                if (!string.IsNullOrEmpty(this.errorText))
                    this.imgConvert.ToolTip = this.errorText;
                else if (loader != null && loader.ContentTask != null && loader.ContentTask.SourceDevice != null && loader.ContentTask.DestDevice != null)
                {
                    // A destination in backup mode or a source in restore mode gets its own
                    // wording; any other device pair gets the generic message.
                    if (loader.ContentTask.DestDevice.Connection.Mode == DeviceConnectionMode.Bkup)
                        this.imgConvert.ToolTip = ML.GetText("INF_Backup_NotSupportCopy", "This type of data cannot be backed up to the computer yet.");
                    else if (loader.ContentTask.SourceDevice.Connection.Mode == DeviceConnectionMode.Res)
                        this.imgConvert.ToolTip = ML.GetText("INF_Restore_NotSupportCopy", "This type of data cannot be restored to the target phone yet.");
                    else
                        this.imgConvert.ToolTip = ML.GetText("INF_PhoneTransferMain_NotSupportCopy", "Not supported!");
                }
                else if (loader != null && (loader.ContentTask == null || loader.ContentTask.SourceDevice != null))
                {
                    // Without both devices, the generic message applies when there is no content
                    // task or a source device is set; otherwise the tool-tip is left unchanged.
                    this.imgConvert.ToolTip = ML.GetText("INF_PhoneTransferMain_NotSupportCopy", "Not supported!");
                }
            }
            else if (loadState == StatLoadState.Loading)
            {
                this.imgConvert.ToolTip = ML.GetText("INF_PhoneTransferMain_ReadingData", "Reading data, it may take a few minutes...");
                this.imgConvert.SkinName = "WaitImage(1)";
                this.imgConvert.Show();
            }
            else if (loadState == StatLoadState.Loaded)
            {
                // The row is selectable only if the loader's destination device is online.
                this.cbName.Enabled = this.CanSelect = (loader != null && loader.CanSelect);

                labLoading.Hide();
                this.imgConvert.Hide();

                UpdateTitle();
            }
            else
            {
                // Covers None and Cancelled: selectability follows the same rule as Loaded, and
                // the wait image shows only when a content task exists.
                this.cbName.Enabled = this.CanSelect = (loader != null && loader.CanSelect);
                this.imgConvert.Visible = (loader != null && loader.ContentTask != null);
                this.imgConvert.SkinName = "WaitImage(1)";
            }
        }

        protected override GCheckBox InitCheckBox()
        {
            // Gives the base class cbName as the row's checkbox.
            return cbName;
        }

        protected void OnStatusChanged(EventArgs e)
        {
            if (this.StatusChanged != null)
                this.StatusChanged(this, e);
        }

        private void imgConvert_GetToolTip(object sender, GControlToolTipEventArgs e)
        {
            Form frm = imgConvert.FindForm();

            if (frm != null)
            {
                Rectangle rt = frm.Bounds;

                // The width runs from the pointer's X to the form's right edge; for example, a
                // form right of 900 and an X of 700 gives 200.
                e.Size = new Size(rt.Right - e.Position.X, 0);
            }
        }

        private void imgItemLogo_HitTesting(object sender, GControlHitTestEventArgs e)
        {
            e.HitTestCode = GControlHitTestCode.Transparent;
        }

        public string Title
        {
            get { return this.title; }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return this.cbName.Text; }
            // Sets both the checkbox and the base Text, but the getter reads the checkbox, so
            // after loading it returns the text with the count.
            set { this.cbName.Text = base.Text = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public StatLoadState LoadState
        {
            get { return this.loadState; }
            set
            {
                // Redraws only on a real change, so setting the same state twice does nothing.
                if (value != loadState)
                {
                    loadState = value;
                    UpdateStatState();
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int TotalCount
        {
            get { return this.totalCount; }
            set
            {
                // Always rewrites the title, which shows the count only in the Loaded state.
                this.totalCount = value;
                this.UpdateTitle();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool NotSupport
        {
            get { return this.notSupport; }
            set
            {
                if (value != notSupport)
                {
                    this.notSupport = value;
                    UpdateStatState();
                }
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public TransferContentType ContentType
        {
            get { return this.contentType; }
            set { this.contentType = value; }
        }

        public string ContentIcon
        {
            get { return this.imgItemLogo.SkinName; }
            set { this.imgItemLogo.SkinName = value; }
        }

        public enum StatLoadState
        {
            /// <summary>
            /// Unloaded is an alias for None, so the two compare equal and both fall into the last
            /// branch of UpdateStatState.
            /// </summary>
            None, Loading, Loaded, Cancelled, Failure, Unloaded = None
        }

        private System.ComponentModel.IContainer components = null;
        protected GCheckBox cbName;
        protected GImage imgConvert;
        private GLabel labLoading;
        protected GImage imgItemLogo;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cbName = new DORLAVIO.Ctrls.GCheckBox();
            this.imgConvert = new DORLAVIO.Ctrls.GImage();
            this.labLoading = new DORLAVIO.Ctrls.GLabel();
            this.imgItemLogo = new DORLAVIO.Ctrls.GImage();
            ((System.ComponentModel.ISupportInitialize)(this.imgConvert)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItemLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // cbName
            // 
            this.cbName.AutoEllipsis = true;
            this.cbName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cbName.DockWithMargin = true;
            this.cbName.Enabled = false;
            this.cbName.Location = new System.Drawing.Point(8, 3);
            this.cbName.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.cbName.Name = "cbName";
            this.cbName.Size = new System.Drawing.Size(159, 20);
            this.cbName.SkinName = "cbState";
            this.cbName.Spacing = 30;
            this.cbName.TabIndex = 32;
            this.cbName.TabStop = false;
            this.cbName.Text = "Contact";
            // 
            // imgConvert
            // 
            this.imgConvert.Dock = System.Windows.Forms.DockStyle.Right;
            this.imgConvert.DockWithMargin = true;
            this.imgConvert.Location = new System.Drawing.Point(170, 0);
            this.imgConvert.Margin = new System.Windows.Forms.Padding(0, 0, 10, 0);
            this.imgConvert.Name = "imgConvert";
            this.imgConvert.Size = new System.Drawing.Size(26, 26);
            this.imgConvert.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgConvert.SkinName = "WaitImage(1)";
            this.imgConvert.TabIndex = 31;
            this.imgConvert.Visible = false;
            this.imgConvert.GetToolTip += new DORLAVIO.Ctrls.GControlToolTipHandler(this.imgConvert_GetToolTip);
            // 
            // labLoading
            // 
            this.labLoading.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labLoading.Font = new System.Drawing.Font("Tahoma", 7F);
            this.labLoading.Location = new System.Drawing.Point(177, -1);
            this.labLoading.Name = "labLoading";
            this.labLoading.Size = new System.Drawing.Size(29, 26);
            this.labLoading.Text = "0  %";
            this.labLoading.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labLoading.Visible = false;
            this.labLoading.WordWrap = false;
            // 
            // imgItemLogo
            // 
            this.imgItemLogo.Location = new System.Drawing.Point(31, 3);
            this.imgItemLogo.Name = "imgItemLogo";
            this.imgItemLogo.Size = new System.Drawing.Size(20, 20);
            this.imgItemLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgItemLogo.SkinName = "ContactsIcon";
            this.imgItemLogo.HitTesting += new DORLAVIO.Ctrls.GControlHitTestEventHandler(this.imgItemLogo_HitTesting);
            // 
            // StatisticsItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.GControls.Add(this.imgConvert);
            this.GControls.Add(this.cbName);
            this.GControls.Add(this.labLoading);
            this.GControls.Add(this.imgItemLogo);
            this.Name = "StatisticsItem";
            this.Size = new System.Drawing.Size(206, 26);
            ((System.ComponentModel.ISupportInitialize)(this.imgConvert)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItemLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Binds one content task and the overall load task to an owner row, and forwards their
        /// events with itself as sender so the row can tell its current loader from a replaced one.
        /// </summary>
        private class Loader
        {
            private StatisticsItem owner;
            private IContentTransferTask contentTask;
            private IAsyncTask loadTask;
            private bool hasCompleted;

            public Loader(StatisticsItem owner, IContentTransferTask contentTask, IAsyncTask loadTask)
            {
                this.owner = owner;
                this.contentTask = contentTask;
                this.loadTask = loadTask;
            }

            /// <summary>
            /// Unsubscribes with new delegate instances, which match the subscribed ones because
            /// delegate equality compares target and method. Clearing the fields and the owner
            /// leaves a detached loader inert: later events reach no row, and ContentTask returns
            /// null.
            /// </summary>
            public void UnHandleEvent()
            {
                IAsyncTask t1 = this.loadTask;
                if (t1 != null)
                {
                    this.loadTask = null;
                    t1.ProgressChanged -=new System.ComponentModel.ProgressChangedEventHandler(OnTotalLoadProgress);
                    t1.Completed -= new SyncCompletedHandler(OnTotalLoadCompleted);
                }

                IContentTransferTask t2 = this.contentTask;
                if (t2 != null)
                {
                    this.contentTask = null;
                    t2.LoadStatCompleted -= new SyncCompletedHandler(OnLoadCompleted);
                    t2.LoadCompleted -= new SyncCompletedHandler(OnLoadCompleted);
                }

                this.owner = null;
            }

            /// <summary>
            /// Run once per loader after construction, because each call adds another subscription.
            /// </summary>
            public void HandleEvent()
            {
                if (loadTask != null)
                {
                    this.loadTask.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(OnTotalLoadProgress);
                    this.loadTask.Completed += new SyncCompletedHandler(OnTotalLoadCompleted);
                }

                if (contentTask != null)
                {
                    // Statistics-only loads and full loads both end in the same handler.
                    this.contentTask.LoadStatCompleted += new SyncCompletedHandler(OnLoadCompleted);
                    this.contentTask.LoadCompleted += new SyncCompletedHandler(OnLoadCompleted);
                }
            }

            private void OnTotalLoadProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
            {
                if (this.owner != null)
                    this.owner.OnLoadProgress(this, e);
            }

            private void OnTotalLoadCompleted(object sender, SyncCompletedEventArgs e)
            {
                // Set before forwarding, so OnSafeLoadProgress ignores progress that arrives after
                // any completion.
                hasCompleted = true;

                if (this.owner != null)
                    this.owner.OnTotalLoadCompleted(this, e);
            }

            private void OnLoadCompleted(object sender, SyncCompletedEventArgs e)
            {
                hasCompleted = true;

                if (this.owner != null)
                    this.owner.OnLoadCompleted(this, e);
            }

            public IContentTransferTask ContentTask
            {
                get { return this.contentTask; }
            }

            public bool HasCompleted
            {
                get { return this.hasCompleted; }
            }

            public bool CanSelect
            {
                // Requires a content task with a destination device whose connection is online.
                get { return contentTask != null && contentTask.DestDevice != null && contentTask.DestDevice.Connection.IsOnline; }
            }
        }
    }
}
