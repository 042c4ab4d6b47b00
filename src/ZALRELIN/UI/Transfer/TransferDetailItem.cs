/*
 * Draws one row in a transfer tree for a single content item and follows that item's transfer task
 * through its steps. Task events arrive at OnStepChanged, OnTransferProgress and
 * OnTransferCompleted, and each maps the event onto a DetialStepStates value through the Step
 * property, which redraws only when the value changes. UpdateStepState turns the current step into
 * result text, colors, a tooltip and a scroll toward the row. Progress events overwrite the result
 * text with a percentage, which can carry the StatusTextPrefix. These paths all share the step,
 * prefix and fail-tooltip fields, so a prefix or tooltip must be set before the redraw that should
 * show it.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using IMediaItemTransferTask = ZALRELIN.Device.Transfer.IFileMediaItemTransferTask;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;


namespace ZALRELIN.UI.Transfer
{
    [ToolboxItem(false)]
    internal class TransferDetailItem : GCustomTreeNode
    {
        /// <summary>
        /// Backing field of Step; UpdateStepState and OnProgress read it to choose the text to
        /// show.
        /// </summary>
        private DetialStepStates step;
		/// <summary>
		/// Shown on both labels only while the step is Failed, because UpdateStepState clears the
		/// tooltips for every other state.
		/// </summary>
		private string failToolTip = null;
        /// <summary>
        /// Replaces or prefixes the result text. It is cleared directly, with no redraw, when the
        /// row enters Uploading, Downloading, Finish or an unmatched state.
        /// </summary>
        private string statusTextPrefix = null;

        /// <summary>
        /// The task this row follows; it stays null when the parameterless constructor is used, a
        /// case Cancel allows for.
        /// </summary>
        protected IContentItemTransferTask curTask;

        public TransferDetailItem()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the task name and starts in Waiting, then subscribes the three handlers so later
        /// task events update this row.
        /// </summary>
        public TransferDetailItem(IContentItemTransferTask transferTask)
            : this()
        {
            this.lbName.Text = transferTask.Name;
            this.curTask = transferTask;

            Step = DetialStepStates.Waiting;

            curTask.ProgressChanged += OnTransferProgress;
            curTask.StepChanged += OnStepChanged;
            curTask.Completed += OnTransferCompleted;
        }

        /// <summary>
        /// Passes the step event through SafeInvoke to OnSafeStepChanged with the same sender and
        /// arguments.
        /// </summary>
        private void OnStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            SafeInvoke(new IAsyncTaskStepEventHandler(OnSafeStepChanged), 
                new object[] { sender, e});
        }

        /// <summary>
        /// Maps task steps onto display states: Begin becomes Start, Encoding becomes Converting,
        /// End becomes Finish and Error becomes Failed. A value that is not a
        /// ContentItemTransferStep, or a step not listed, leaves the state unchanged.
        /// </summary>
        private void OnSafeStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            if (e.Value is ContentItemTransferStep)
            {
                switch ((ContentItemTransferStep)e.Value)
                {
                    case ContentItemTransferStep.Waiting:
                        Step = DetialStepStates.Waiting;
                        break;
                    case ContentItemTransferStep.Loading:
                        Step = DetialStepStates.Loading;
                        break;
                    case ContentItemTransferStep.Loaded:
                        Step = DetialStepStates.Loaded;
                        break;
                    case ContentItemTransferStep.Begin:
                        Step = DetialStepStates.Start;
                        break;
                    case ContentItemTransferStep.Uploading:
                        Step = DetialStepStates.Uploading;
                        break;
                    case ContentItemTransferStep.Encoding:
                        Step = DetialStepStates.Converting;
                        break;
                    case ContentItemTransferStep.Downloading:
                        Step = DetialStepStates.Downloading;
                        break;
                    case ContentItemTransferStep.End:
                        Step = DetialStepStates.Finish;
                        break;
                    case ContentItemTransferStep.Error:
                        Step = DetialStepStates.Failed;
                        break;
                    case ContentItemTransferStep.Cancelled:
                        Step = DetialStepStates.Cancelled;
                        break;
                }
            }
        }

        /// <summary>
        /// The error text is stored first because the FailToolTip setter redraws at once. If an
        /// earlier Error step already set Failed, the Step assignment below does nothing, and that
        /// earlier redraw is the one that shows the tooltip. Statuses not listed leave the step as
        /// it is.
        /// </summary>
        protected virtual void OnTransferCompleted(object sender, SyncCompletedEventArgs e) 
        {
			FailToolTip = e.ErrorText;
            switch (e.Status)
            {
                case TaskCompletedStatus.Failed:
                    Step = DetialStepStates.Failed;
                    break;
                case TaskCompletedStatus.Finish:
                    Step = DetialStepStates.Finish;
                    break;
                case TaskCompletedStatus.Cancelled:
                    Step = DetialStepStates.Cancelled;
                    break;
            }
        }

        private void OnTransferProgress(object sender, ProgressChangedEventArgs e)
        {
            // Any progress event before Finish forces Uploading, which redraws "Copying". OnProgress then
            // replaces that text with the percentage.
            if (step != DetialStepStates.Finish)
                Step = DetialStepStates.Uploading;
            // Runs for every event, but OnProgress ignores it once the step is Finish.
            OnProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Copies the task to a local before the null check, and does nothing for a row built
        /// without a task.
        /// </summary>
        public virtual void Cancel()
        {
            IAsyncTask transTask = curTask;
            if(transTask != null)
                transTask.Cancel();
        }

        /// <summary>
        /// After the base load, sets both labels to 9-point text in their existing font families.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            lbName.Font = new Font(lbName.Font.FontFamily, 9);
            lbResult.Font = new Font(lbResult.Font.FontFamily, 9);
        }

        /// <summary>
        /// Tooltips are cleared first so that only the Failed branch leaves one in place. Start and
        /// Loaded show waiting text in the active blue, while Normal and Waiting stay gray. The
        /// converting, copying, failed and finished states also call ScrollToCenter.
        /// </summary>
        private void UpdateStepState()
        {
            lbName.ToolTip = lbResult.ToolTip = string.Empty;

            switch (step)
            {
                case DetialStepStates.Normal:
                    lbName.ForeColor = lbResult.ForeColor = Color.Gray;
                     lbResult.Text = string.Empty;
                    break;
                case DetialStepStates.Waiting:
                    lbName.ForeColor = lbResult.ForeColor = Color.Gray;
                    lbResult.Text = ML.GetText("INF_Waiting", "Waiting");
                    break;
                case DetialStepStates.Start:
                    lbResult.Text = ML.GetText("INF_Waiting", "Waiting");
                    lbName.ForeColor = lbResult.ForeColor = Color.FromArgb(0, 184, 225);
                    break;
                case DetialStepStates.Loading:
                    lbName.ForeColor = lbResult.ForeColor = Color.FromArgb(0, 184, 225);
                    lbResult.Text = ML.GetText("INF_PhoneTransfer_Loading", "Loading");
                    break;
                case DetialStepStates.Loaded:
                    lbResult.Text = ML.GetText("WaitingTransfer", "WaitingTransfer");
                    lbName.ForeColor = lbResult.ForeColor = Color.FromArgb(0, 184, 225);
                    break;
                case DetialStepStates.Converting:
                    // The target extension comes only from a media task's EncodeParams, and the
                    // plain converting text is used when it is missing or empty. For example,
                    // FormatExt "mp4" gives "Converting to mp4...".
                    string fmtExtText = string.Empty;
                    if (curTask is IMediaItemTransferTask)
                    { 
                        IEncodeParams encodeParameter =((IMediaItemTransferTask)curTask).EncodeParams;
                        if(encodeParameter != null)
                            fmtExtText = encodeParameter.FormatExt;
                    }
                    if (!string.IsNullOrEmpty(fmtExtText))
                    {
                        lbResult.Text = string.Format(ML.GetText("ConversionTaskStep.Conversion", "Converting to {0}..."), fmtExtText);
                    }
                    else
                    {
                        lbResult.Text = ML.GetText("INF_Converting", "Converting");
                    }
                    lbName.ForeColor = lbResult.ForeColor = Color.FromArgb(0, 184, 225);
                    ScrollToCenter();
                    break;
                case DetialStepStates.Downloading:
                case DetialStepStates.Uploading:
                    lbResult.Text = ML.GetText("INF_Transfer_Detial_Coyping", "Copying");
                    lbName.ForeColor = lbResult.ForeColor = Color.FromArgb(0, 184, 225);
                    // Assigned to the field rather than the property, so no second redraw is
                    // queued; a prefix set before copying starts is dropped here.
                    statusTextPrefix = string.Empty;
                    ScrollToCenter();
                    break;
                case DetialStepStates.Failed:
                    lbName.ForeColor = lbResult.ForeColor = Color.Red;
                    lbResult.Text = ML.GetText("INF_Transfer_Detial_Fail", "Fail");
                    lbName.ToolTip = lbResult.ToolTip = failToolTip;
                    ScrollToCenter();
                    break;
                case DetialStepStates.Cancelled:
                    lbName.ForeColor = lbResult.ForeColor = Color.Red;
                    lbResult.Text = ML.GetText("TaskState.Cancelled", "Cancelled");
                    break;
                case DetialStepStates.Finish:
                    lbName.ForeColor = Color.Black;
                    lbResult.ForeColor = Color.Green;
                    lbResult.ToolTip = string.Empty;
                    lbResult.Text = ML.GetText("INF_Transfer_Detial_Success", "Success");
                    statusTextPrefix = string.Empty;
                    ScrollToCenter();
                    break;
                default:
                    statusTextPrefix = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Parent is cast directly, so it must be a GScrollableControl or null, and nothing happens
        /// while the user drags the scroll bar. The target places the row's top at mid-height: Top
        /// 400 in a 200-pixel-high client gives nY = 300. Scrolling happens only when nY exceeds
        /// AutoScrollPosition.Y, so Top 50 gives -50, which does not scroll when
        /// AutoScrollPosition.Y is 0.
        /// </summary>
        protected void ScrollToCenter()
        {
            GScrollableControl scrollCtrl = (GScrollableControl)Parent;
            if (scrollCtrl != null)
            {
                int nodeTop = this.Top;
                if (!scrollCtrl.VerticalScroll.Tracking)
                {
                    int nY = nodeTop - (scrollCtrl.ClientSize.Height / 2);

                    if (nY > scrollCtrl.AutoScrollPosition.Y)
                    {
                        EnsureVisible();
                        scrollCtrl.ScrollToVerticalPos(nY);
                    }
                }
            }
        }

        /// <summary>
        /// A non-empty prefix replaces the result text outright, while an empty one restores the
        /// normal text for the current step.
        /// </summary>
        private void UpdateStatusText()
        {
            if (!string.IsNullOrEmpty(statusTextPrefix))
            {
                lbResult.Text = statusTextPrefix;
            }
            else
            {
                UpdateStepState();
            }         
        }

        /// <summary>
        /// Percentages above 100, and any progress after Finish, are ignored. With prefix "Item"
        /// and 45 the text becomes "Item 45%"; without a prefix it is just "45%".
        /// </summary>
        private void OnProgress(int percent)
        {
            if ((step != DetialStepStates.Finish) && (percent <= 100))
            {
                string txt = string.Format("{0}%", percent);
                if (!string.IsNullOrEmpty(statusTextPrefix))
                {
                    txt = statusTextPrefix + " " + txt;
                }
                lbResult.Text = txt;
            }
        }

        /// <summary>
        /// lbResult sizes itself and is anchored right, so the name label is resized to end where
        /// the result starts. lbName.Left 29 and lbResult.Left 145 give a width of 116, and
        /// AutoEllipsis trims longer names.
        /// </summary>
        private void lbResult_SizeChanged(object sender, EventArgs e)
        {
            lbName.Width = lbResult.Left - lbName.Left;
        }

        #region Public Properties

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DetialStepStates Step
        {
            // Redraws only on a real change, so repeated progress events that set Uploading do not
            // reset the result text each time.
            set
            {
                if (step != value)
                {
                    step = value;
                    SafeInvoke(new MethodInvoker(UpdateStepState));
                }
            }
            get
            {
                return step;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string StatusTextPrefix
        {
            // Uses the same change check as Step, and redraws through UpdateStatusText so the
            // prefix shows at once.
            set
            {
                if (statusTextPrefix != value)
                {
                    statusTextPrefix = value;
                    SafeInvoke(new MethodInvoker(UpdateStatusText));
                }
            }
            get
            {
                return statusTextPrefix;
            }
        }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string FailToolTip {
			// Write-only and without a change check, so every assignment queues a redraw even when
			// the text is the same.
			set 
			{ 
				failToolTip = value;
		        SafeInvoke(new MethodInvoker(UpdateStepState));
			}
		}

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDataItem TransferObject
        {
            // Reads through curTask, which is null for a row made by the parameterless
            // constructor.
            get { return curTask.SourceItem; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ItemCaption
        {
            get
            {
                return this.lbName.Text;
            }
        }
        #endregion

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
            this.lbName = new DORLAVIO.Ctrls.GLabel();
            this.lbResult = new DORLAVIO.Ctrls.GLabel();
            this.SuspendLayout();
            // 
            // lbName
            // 
            this.lbName.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbName.AutoEllipsis = true;
            this.lbName.ForeColor = System.Drawing.Color.Black;
            this.lbName.Location = new System.Drawing.Point(29, 0);
            this.lbName.Name = "lbName";
            this.lbName.Size = new System.Drawing.Size(105, 19);
            this.lbName.TabIndex = 8;
            this.lbName.Text = "Contact";
            this.lbName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbName.ToolTip = "Contact";
            // 
            // lbResult
            // 
            this.lbResult.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbResult.AutoSize = true;
            this.lbResult.ForeColor = System.Drawing.Color.FromArgb(160, 160, 160);
            this.lbResult.Location = new System.Drawing.Point(145, 0);
            this.lbResult.MinimumSize = new System.Drawing.Size(0, 19);
            this.lbResult.Name = "lbResult";
            this.lbResult.Size = new System.Drawing.Size(45, 19);
            this.lbResult.TabIndex = 9;
            this.lbResult.Text = "Success";
            this.lbResult.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lbResult.SizeChanged += new System.EventHandler(this.lbResult_SizeChanged);
            // 
            // TransferDetailItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.GControls.Add(this.lbName);
            this.GControls.Add(this.lbResult);
            this.Name = "TransferDetailItem";
            this.Selectable = false;
            this.Size = new System.Drawing.Size(193, 19);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components = null;
        private DORLAVIO.Ctrls.GLabel lbName;
        private DORLAVIO.Ctrls.GLabel lbResult;
    }
}
