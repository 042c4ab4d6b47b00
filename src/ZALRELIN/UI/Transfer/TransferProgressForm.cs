/*
 * Runs a phone-to-phone transfer, a backup or a restore, and shows its progress as a modal dialog.
 * When the form is first shown, it builds one MobileDeviceTransferTask container and adds a child
 * content task for each selected content flag, each with a list node bound to it. It then attaches
 * the caller's load task and starts the container. Progress, step and completion events from the
 * task are queued onto the UI thread with SafeBeginInvoke before they touch any control. While the
 * task is running, a close request asks for confirmation and cancels the task instead of closing,
 * and Windows suspend and standby queries are refused. After completion, the form shows success
 * and failure totals and can filter the list down to failed items.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;

using DORLAVIO.Ctrls;
using DORLAVIO.Ctrls.Html;
using DORLAVIO.Localization;
using Syromex.DataCollect;
using ZALRELIN.UI.MessageBoxes;

namespace ZALRELIN.UI.Transfer
{
	internal class TransferProgressForm : GHostForm
	{
        /// <summary>
        /// Container task created in StartTransfer and null until the form is shown; whether it is
        /// completed decides how closing, power messages and the final DialogResult behave.
        /// </summary>
        MobileDeviceTransferTask transferTask;
        IMobileDevice sourceDevice;
        IMobileDevice destDevice;
        /// <summary>
        /// Bit flags that choose which child tasks and list nodes StartTransfer creates.
        /// </summary>
        TransferContentType contentTypes;
        /// <summary>
        /// When true, TransferOptions.ClearDest is added to the options that every child task
        /// receives.
        /// </summary>
        bool clearDest;
        /// <summary>
        /// Selects the icon and the status wording in UpdateUI and ShowCompletedUI.
        /// </summary>
        Main.MainEntryType entryType;
        /// <summary>
        /// Base status text without any remaining-time suffix; the progress handlers trim its
        /// trailing dots and append the suffix, so it must be refreshed whenever the phase changes.
        /// </summary>
        string saveCopyDataText;
        /// <summary>
        /// Loading task supplied by the caller; StartTransfer hands it to the container with
        /// AddLoadTask before Start.
        /// </summary>
        IAsyncTask loadTask;
        /// <summary>
        /// Set when the DeviceTransferStep.Finished step arrives; after a failed completion it
        /// suppresses the "device not connected" report if the transfer had already reached that
        /// step.
        /// </summary>
        bool transferFinished;

        private System.ComponentModel.IContainer components;
        private GImage imgInfo;
        private GButton btnResult;
        private GLabel lbCopyData;
        private GCustomTreeView transferList;
        private GProgressBar totalProgressbar;
        private GLinkLabel lbInfo;
        private GCheckBox cbFailed;
        private GButton btnOpen;

        /// <summary>
        /// Only stores the arguments; nothing starts until OnShown, so all controls exist before
        /// the task raises any event.
        /// </summary>
        public TransferProgressForm(Main.MainEntryType entryType, IMobileDevice sourceDevice, 
                                    IMobileDevice destDevice, TransferContentType contentTypes, bool clearDest, IAsyncTask loadTask)
        {
            InitializeComponent();

            this.entryType = entryType;
            this.sourceDevice = sourceDevice;
            this.destDevice = destDevice;
            this.contentTypes = contentTypes;
            this.clearDest = clearDest;
            this.loadTask = loadTask;
        }

#region override
        /// <summary>
        /// Re-applies the mode-specific icon and text after each language load, so the localised
        /// status line replaces the designer text.
        /// </summary>
        protected override void OnLoadLanguage(EventArgs e)
        {
            base.OnLoadLanguage(e);
            UpdateUI();
        }

        /// <summary>
        /// For an entry type not listed below, the icon is left as it is and lbCopyData gets
        /// whatever saveCopyDataText already holds.
        /// </summary>
        private void UpdateUI()
        {
            switch (entryType)
            {
                case Main.MainEntryType.PhoneTrans:
                    imgInfo.SkinName = "imgTransferProgress";
                    saveCopyDataText = ML.GetText("INF_PhoneTransCopy", "Copying data...");
                    break;
                case Main.MainEntryType.Backup:
                    imgInfo.SkinName = "imgBackupProgress";
                    saveCopyDataText = ML.GetText("INF_Backuping", "Backing up data...");
                    break;
                case Main.MainEntryType.Restore:
                    imgInfo.SkinName = "imgRestoreProgress";
                    saveCopyDataText = ML.GetText("INF_Restoring", "Restoring data...");
                    break;
                    
            }
            lbCopyData.Text = saveCopyDataText;
        }

        /// <summary>
        /// Load progress can be raised off the UI thread, so the update is queued onto it.
        /// </summary>
        private void OnLoadProgress(object sender, ProgressChangedEventArgs e)
        {
            this.SafeBeginInvoke(new ProgressChangedEventHandler(SafeOnLoadProgress), sender, e);
        }

        /// <summary>
        /// For example, ProgressPercentage 40 sets the bar to 40, and "Copying data..." with a
        /// known remaining time becomes "Copying data" followed by the localised ", Remaining time:
        /// {0}" suffix filled with ToRemainingString.
        /// </summary>
        private void SafeOnLoadProgress(object sender, ProgressChangedEventArgs e)
        {
            totalProgressbar.Value = e.ProgressPercentage;
            CancelableProgressChangedEventArgs te = e as CancelableProgressChangedEventArgs;
            if (te != null)
            {
                TimeSpan remaingTime = te.RemainingTime;
                // The suffix is added only when RemainingTime is below TimeSpan.MaxValue;
                // otherwise the label keeps its current text.
                if(remaingTime < TimeSpan.MaxValue)
                {
                    lbCopyData.Text = saveCopyDataText.TrimEnd('.') + string.Format(ML.GetText("INF_RemainingTimeSuffix", ", Remaining time: {0}"), remaingTime.ToRemainingString());
                }
            }
        }

        /// <summary>
        /// Detaches this form's load-progress handler and drops the reference; a second call does
        /// nothing because loadTask is then null.
        /// </summary>
        private void OnLoadCompleted(object sender, SyncCompletedEventArgs e)
        {
            if(loadTask != null)
            {
                loadTask.ProgressChanged -= new ProgressChangedEventHandler(OnLoadProgress);
                loadTask = null;
            }
        }

        /// <summary>
        /// Builds the whole task tree and starts it: it chooses the options, decides from the
        /// author check which content types may run, adds one child task and one list node per
        /// selected flag, then attaches the load task and calls Start.
        /// </summary>
        private void StartTransfer()
        {
            // A click closes only through btnResult_Click (Mono applies a button's DialogResult
            // before its Click handler runs, which would ask OnFormClosing's question twice).
            btnResult.DialogResult = DialogResult.None;
            totalProgressbar.Value = 0;
            UpdateUI();

            IContentTransferTask task;
            // Every child task is created with this same options value; ClearDest and Apps_Install
            // are added below according to clearDest and the author check.
            TransferOptions options = TransferOptions.Gallery_AlbumLost
                                          |TransferOptions.Gallery_AlbumExists | TransferOptions.Apps_SameVersion ;
            if(clearDest) options |= TransferOptions.ClearDest;

            bool onlyApps = false;

            // The identifier passed to CheckAuthor is the destination IMEI, or its SerialNumber
            // when the IMEI is null or empty.
            string imei = destDevice.DeviceInfo.IMEI;
            if (string.IsNullOrEmpty(imei))
                imei = destDevice.DeviceInfo.SerialNumber;

            // If the destination is not in PhoneFinder mode and CheckAuthor fails, onlyApps is
            // set. Only the contacts task is then built (with a count of 5), and every other
            // content type and Apps_Install are skipped.
            if (destDevice.Connection.Mode != DeviceConnectionMode.PhoneFinder && !Main.Program.CheckAuthor(imei))
            {
                onlyApps = true;
            }
            else
            {
                options |= TransferOptions.Apps_Install;
            }

            // The container task is created with TransferContentType.Custom, so it builds no child
            // task itself; what actually runs is decided by the child tasks added below, which
            // depend on contentTypes.
            transferTask = new MobileDeviceTransferTask(sourceDevice, destDevice, TransferContentType.Custom
                                                            , options
                                                            | TransferOptions.SkipOption, null, null);
            // Handlers are attached before Start so that no event from the container is missed.
            transferTask.ProgressChanged += new ProgressChangedEventHandler(OnTransferProgress);
            transferTask.StepChanged += new IAsyncTaskStepEventHandler(OnTransferStepChanged);
            transferTask.Completed += new SyncCompletedHandler(OnTransferCompleted);

            // Each selected flag below adds a child to transferTask.Tasks and a matching node to
            // transferList, so the node order follows the order of these checks.
            if ((contentTypes & TransferContentType.Contacts) == TransferContentType.Contacts)
            {
                task = new ContactsTransferTask(sourceDevice, destDevice, options, null, null);
                transferTask.Tasks.Add(task);

                // TransferContactListItem receives int.MaxValue normally and 5 when onlyApps is
                // set.
                int blockedSuccessCount = int.MaxValue;
                if (onlyApps)
                    blockedSuccessCount = 5;

                TransferContactListItem item = new TransferContactListItem(task, blockedSuccessCount);
                transferList.Nodes.Add(item);
            }

            // Every content type other than contacts is added only when the author check passed.
            if (!onlyApps)
            {
                if ((contentTypes & TransferContentType.BlockedList) == TransferContentType.BlockedList)
                {
                    task = new BlockedListTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferBlockedListItem item = new TransferBlockedListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Messages) == TransferContentType.Messages)
                {
                    task = new MessagesTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferSmsListItem item = new TransferSmsListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.CallLogs) == TransferContentType.CallLogs)
                {
                    task = new CalllogsTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferCallLogListItem item = new TransferCallLogListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Calendars) == TransferContentType.Calendars)
                {
                    task = new CalendarsTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferCalendarListItem item = new TransferCalendarListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Reminders) == TransferContentType.Reminders)
                {
                    task = new RemindersTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferReminderListItem item = new TransferReminderListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Bookmarks) == TransferContentType.Bookmarks)
                {
                    task = new BookmarkTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferBookmarkListItem item = new TransferBookmarkListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Histories) == TransferContentType.Histories)
                {
                    task = new BrowserHistoryTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferHistoryListItem item = new TransferHistoryListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Notes) == TransferContentType.Notes)
                {
                    task = new NotesTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferNotesListItem item = new TransferNotesListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.AlarmClock) == TransferContentType.AlarmClock)
                {
                    task = new AlarmClockTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferAlarmClockListItem item = new TransferAlarmClockListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Wallpaper) == TransferContentType.Wallpaper)
                {
                    task = new WallpaperSettingTransfer(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferWallpaperListItem item = new TransferWallpaperListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Ringtones) == TransferContentType.Ringtones)
                {
                    task = new RingtonesTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferRingtoneListItem item = new TransferRingtoneListItem(task);
                    transferList.Nodes.Add(item);

                    // Ringtones also adds a SoundSettingTransferTask that has no list node, so
                    // transferTask.Tasks can hold more entries than transferList.Nodes.
                    task = new SoundSettingTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);
                }

                if ((contentTypes & TransferContentType.VoiceMemos) == TransferContentType.VoiceMemos)
                {
                    task = new RecordingsTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferRecordingListItem item = new TransferRecordingListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Voicemail) == TransferContentType.Voicemail)
                {
                    task = new VoicemailTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferVoicemailListItem item = new TransferVoicemailListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Audio) == TransferContentType.Audio)
                {
                    task = new MusicTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferAudioListItem item = new TransferAudioListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Videos) == TransferContentType.Videos)
                {
                    task = new VideosTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferVideoListItem item = new TransferVideoListItem(task);
                    transferList.Nodes.Add(item);
                }

                // Photos are added when either the Camera or the Photos flag is set.
                if ((contentTypes & (TransferContentType.Camera | TransferContentType.Photos))
                    != 0)
                {
                    task = new PhotosTransferTask(sourceDevice, destDevice, options, null, null);
                    // The photos task is told not to load through MobileResLoadWays.Package.
                    task.DisableLoadWays = MobileResLoadWays.Package;
                    transferTask.Tasks.Add(task);

                    TransferPhotoListItem item = new TransferPhotoListItem(task);
                    transferList.Nodes.Add(item);
                }

                if ((contentTypes & TransferContentType.Apps) == TransferContentType.Apps)
                {
                    task = new AppsTransferTask(sourceDevice, destDevice, options, null, null);
                    transferTask.Tasks.Add(task);

                    TransferAppListItem item = new TransferAppListItem(task);
                    transferList.Nodes.Add(item);
                }
            }

            // Expands every node so each item's detail rows are visible from the start.
            transferList.ExpandAll();

            // The load task and its progress handler are attached after the child tasks and before
            // Start, so load progress feeds SafeOnLoadProgress from the beginning.
            transferTask.AddLoadTask(loadTask);
            transferTask.LoadProgressChanged += new ProgressChangedEventHandler(OnLoadProgress);
            transferTask.Start();
        }

        /// <summary>
        /// Requests cancellation of the container, then shows the failed-only checkbox if any child
        /// still has items that did not succeed.
        /// </summary>
        private void CancelTransfer()
        {
            if(transferTask != null)
            {
                transferTask.Cancel();
            }
            cbFailed.Visible = ShowFailedCheckBox;
        }

        /// <summary>
        /// True if any child task's SucceededCount differs from its Tasks.Count; for example,
        /// children at 10 of 10 and 8 of 10 give true, and all children complete give false.
        /// </summary>
        private bool ShowFailedCheckBox
        {
            get
            {
                bool result = false;
                foreach (IContentTransferTask task in transferTask.Tasks)
                {
                    result |= task.Tasks.Count != task.SucceededCount;
                }
                return result;
            }
        }
#endregion

        /// <summary>
        /// Makes both status labels 10-point bold; an empty LinkArea keeps lbInfo's text from
        /// acting as a link.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            lbCopyData.Font = new Font(lbCopyData.Font.FontFamily, 10.0f, FontStyle.Bold);
            lbInfo.Font = new Font(lbInfo.Font.FontFamily, 10.0f, FontStyle.Bold);

            lbInfo.LinkArea = new LinkArea(0, 0);
        }

        /// <summary>
        /// Starting here rather than in the constructor or OnLoad means the window exists before
        /// the task begins raising events.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            StartTransfer();
        }

        /// <summary>
        /// While a transfer is running, a WM_POWERBROADCAST suspend or standby query (or its failed
        /// notice) is answered with BROADCAST_QUERY_DENY and not passed to the base. Every other
        /// message, and every message before start or after completion, goes to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (transferTask != null && !transferTask.IsCompleted)
            {
                if(m.Msg == SysMessages.WM_POWERBROADCAST)
                {
                    int nevent = (int)m.WParam;
                    if (nevent == PBT_APMQUERYSUSPEND || nevent == PBT_APMQUERYSUSPENDFAILED
                        || nevent == PBT_APMQUERYSTANDBY || nevent == PBT_APMQUERYSTANDBYFAILED)
                    {
                        // BROADCAST_QUERY_DENY
                        m.Result = (IntPtr)BROADCAST_QUERY_DENY;
                        Loger.Trace("Power Suspend denied by MobileTrans");
                        return;
                    }
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// While the task runs, the close is always cancelled. Answering Yes cancels the task and
        /// disables the button until OnSafeTransferCompleted enables it again; No leaves everything
        /// running. Once the task is completed, closing goes ahead normally.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if(transferTask != null && !transferTask.IsCompleted)
            {
                DialogResult result = SkinMessageBox.ShowSheet(this, ML.GetText("INF_CancelTransfer", "Are you sure to cancel Transfering?"),
                                  ML.GetText("INF_Question", "Question"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    btnResult.Text = ML.GetText("INF_PhoneTransfer_Finished", "Finish");
                    btnResult.Enabled = false;
                    transferTask.Cancel();
                }
                e.Cancel = true;
            }
        }

        /// <summary>
        /// A form closed after completion reports DialogResult.OK, which overrides the Cancel that
        /// the button would otherwise give.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if(transferTask != null && transferTask.IsCompleted)
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Before completion, this clears the button's DialogResult and calls Close, which leads to
        /// the confirmation in OnFormClosing; after completion, Close simply ends the dialog.
        /// </summary>
        private void btnResult_Click(object sender, EventArgs e)
        {
            if(transferTask == null || !transferTask.IsCompleted)
            {
                btnResult.DialogResult = DialogResult.None;
            }

            this.Close();
        }

        /// <summary>
        /// Opens the backup folder only when the destination connection's DeviceInfo is an
        /// IBackupDeviceBaseInfo with a non-empty Path; otherwise the click does nothing.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            IBackupDeviceBaseInfo backDevInfo = destDevice.Connection.DeviceInfo as IBackupDeviceBaseInfo;
            if (backDevInfo != null)
            {
                string backupFolder = backDevInfo.Path;
                if (!string.IsNullOrEmpty(backupFolder))
                {
                    FileUtils.ExplorerFile(backupFolder);
                }
            }
        }
       
        /// <summary>
        /// Switches between showing all nodes and only failed ones. Failure is judged from each
        /// node's recorded state, and the first failed detail row is scrolled into view.
        /// </summary>
        private void cbFailed_CheckedChanged(object sender, EventArgs e)
        {
            bool showFailedOnly = cbFailed.Checked;
            TransferDetailItem firstFailedItem = null;
            // BeginUpdate and EndUpdate sit in try/finally, so redraw resumes even if a node
            // throws while its visibility is being changed.
            transferList.BeginUpdate();
            try
            {
                foreach (TransferListItem item in transferList.Nodes)
                {
                    // When filtering, a list item stays visible if its step is not Success or if
                    // its succeeded count differs from its total; for example, Success with 9 of
                    // 10 stays visible.
                    item.Visible = !showFailedOnly || (item.StepState != StepStates.Success || item.SucceededCount != item.TotalCount);
                    foreach (TransferDetailItem detailItem in item.Nodes)
                    {
                        // Any detail row whose step is not Finish counts as failed.
                        bool isFailed = detailItem.Step != DetialStepStates.Finish;
                        detailItem.Visible = !showFailedOnly || isFailed;
                        if (isFailed && firstFailedItem == null)
                        {
                            firstFailedItem = detailItem;
                        }
                    }
                }
            }
            finally
            {
                transferList.EndUpdate();
            }
            if (showFailedOnly && firstFailedItem != null)
            {
                transferList.ScrollControlIntoView(firstFailedItem);
            }
        }

        /// <summary>
        /// Transfer progress can be raised off the UI thread, so the update is queued onto it.
        /// </summary>
        private void OnTransferProgress(object sender, ProgressChangedEventArgs e)
        {
            this.SafeBeginInvoke(new ProgressChangedEventHandler(OnSafeTransferProgress), sender, e);
        }

        /// <summary>
        /// A percentage above the bar's Maximum is skipped and the bar keeps its old value. Unlike
        /// the load handler, this one appends the remaining-time suffix for any RemainingTime,
        /// including TimeSpan.MaxValue.
        /// </summary>
        private void OnSafeTransferProgress(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage <= totalProgressbar.Maximum)
            {
                totalProgressbar.Value = e.ProgressPercentage;
            }

            CancelableProgressChangedEventArgs te = e as CancelableProgressChangedEventArgs;
            if (te != null)
            {
                TimeSpan remaingTime = te.RemainingTime;
                lbCopyData.Text = saveCopyDataText.TrimEnd('.') + string.Format(ML.GetText("INF_RemainingTimeSuffix", ", Remaining time: {0}"), remaingTime.ToRemainingString());
            }
        }

        /// <summary>
        /// Both tracking events are sent on the thread that raised completion; only the UI update
        /// is queued onto the form's thread.
        /// </summary>
        private void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            GATrackResult(sender, e, "Transfer_Rate", "Transfer_Success");
            GATrackResult(sender, e, "Do_Clone", "Clone_Transfer");
            this.SafeBeginInvoke(new SyncCompletedHandler(OnSafeTransferCompleted), sender, e);
        }

        /// <summary>
        /// Flashes both the window caption and its taskbar button six times, with dwTimeout set to
        /// 100 milliseconds.
        /// </summary>
        private void FlashForm()
        {
            Win32NativeMethods.FLASHWINFO fInfo = new Win32NativeMethods.FLASHWINFO();

            fInfo.cbSize = Marshal.SizeOf(fInfo);
            fInfo.dwTimeout = 100;
            fInfo.hwnd = Handle;
            fInfo.uCount = 6;
            fInfo.dwFlags = 3; // FLASHW_ALL

            Win32NativeMethods.FlashWindowEx(ref fInfo);
        }

        /// <summary>
        /// Maps the completion status to a tracking label. Success and Cancelled each get their own
        /// label. Faulted and any other status give "Failed", or "Part" when the container reports
        /// at least one succeeded item.
        /// </summary>
        protected void GATrackResult(object sender, SyncCompletedEventArgs e, string category, string action)
        {
            string label = "";
            switch (e.Status)
            {
                case TaskCompletedStatus.Success:
                    label = "Suceess";
                    break;
                case TaskCompletedStatus.Faulted:
                default:
                    label = "Failed";
                    if (transferTask != null && transferTask.SucceededCount > 0)
                    {
                        label = "Part";
                    }
                    break;
                case TaskCompletedStatus.Cancelled:
                    label = "Cancel";
                    break;
            }
            GATracker.Instance.TrackEvent(category, action, label);
        }

        /// <summary>
        /// Replaces the progress view with the result. It chooses the finished text by entry type,
        /// hides the bar, shows the folder button for backups, and sums success and failure counts
        /// over all child tasks.
        /// </summary>
        private void ShowCompletedUI()
        {
            string infoText = string.Empty;
            switch (entryType)
            {
                case Main.MainEntryType.PhoneTrans:
                    infoText = "INF_Transfer_Progress_Success_Hint";
                    break;
                case Main.MainEntryType.Backup:
                    infoText = "INF_BackupFinished";
                    btnOpen.Visible = true;
                    break;
                case Main.MainEntryType.Restore:
                    infoText = "INF_RestoreFinished";
                    break;
            }
            lbCopyData.Text = ML.GetText(infoText, "Finish");
            totalProgressbar.Visible = false;
            int succCount = 0;
            int failedCount = 0;
            if(transferTask != null)
            {
                // For example, children with 7 succeeded and 1 unsucceeded, and 3 and 0, give
                // INF_CopyFinish the values 10 and 1.
                foreach (IContentTransferTask task in transferTask.Tasks)
                {
                    succCount += task.SucceededCount;
                    failedCount += task.UnSucceededCount;
                }
            }

            lbInfo.Visible = true;
            lbInfo.Font =  new Font(lbInfo.Font.FontFamily, 10.0f);
            lbInfo.ForeColor = Color.FromArgb(0, 0xb8, 0xe1);
            lbInfo.Text = string.Format(ML.GetText("INF_CopyFinish"), succCount, failedCount);
        }

        /// <summary>
        /// Runs on the UI thread after completion. It returns early if the form is already disposed
        /// or disposing, since the queued call can arrive after the dialog has closed. It then
        /// overwrites parts of ShowCompletedUI's text depending on the outcome.
        /// </summary>
        private void OnSafeTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (this.IsDisposed || this.Disposing)
                return;

            if (OSUtils.IsWindows)
            {
                FlashForm();
            }

            ShowCompletedUI();

            // Devices count as present when the source is online and the destination is either
            // online or reports the macOS platform.
            bool hasDevice = sourceDevice.Connection.IsOnline
                && (destDevice.Connection.DeviceInfo.OSPlatform == MobilePlatformID.macOS 
                || destDevice.Connection.IsOnline);

            if (e.IsSuccessCompleted)
            {
                totalProgressbar.Value = totalProgressbar.Maximum;
                btnResult.Text = ML.GetText("INF_PhoneTransfer_Finished", "Finish");
            }
            else
            {
                totalProgressbar.Visible = false;
                // For example, a failed run whose source was unplugged before the Finished step
                // shows the not-connected text and a message box. The same run after the Finished
                // step falls through to the Cancelled or Finish text instead.
                if (hasDevice == false && transferFinished == false)
                {
                    lbCopyData.Text = ML.GetText("INF_DeviceNoConnect", "Device not connected!");
                    SkinMessageBox.Show(this, ML.GetText("INF_DeviceNoConnect", "Device not connected!"));
                }
                else if (e.Cancelled)
                    lbCopyData.Text = ML.GetText("TaskState.Cancelled", "Cancelled");
                else
                    lbCopyData.Text = ML.GetText("INF_Transfer_Progress_Success", "Finish");
                
                btnResult.Text = ML.GetText("INF_Close", "Close");
            }

            // Re-enabled in every outcome, undoing the disable applied when the user confirmed
            // cancelling.
            btnResult.Enabled = true;
            // The failed-only filter is offered only when some child task has items that did not
            // succeed.
            cbFailed.Visible = ShowFailedCheckBox;
        }

        /// <summary>
        /// Step events can be raised off the UI thread, so the update is queued onto it.
        /// </summary>
        private void OnTransferStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            this.SafeBeginInvoke(new IAsyncTaskStepEventHandler(OnSafeTransferStepChanged), sender, e);
        }

        /// <summary>
        /// Two independent reactions: the step name sets or clears the tip line under the status,
        /// and a DeviceTransferStep value in e.Value resets the bar or records that the transfer
        /// finished.
        /// </summary>
        private void OnSafeTransferStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            switch (e.Name)
            {
                case "reboot":
                    this.TransferTipInfo = ML.GetText("INF_Transfer_IOSSMS_Success", "The destination phone is <font color=\"#FF0000\">restarting</Font>, please wait.");
                    break;
                case "RootSourceDevice":
                    this.TransferTipInfo = string.Format(ML.GetText("INF_AppData_RootsourceDevice", "Rooting source device {0}"),
                        sourceDevice.DeviceInfo.DisplayName);
                    break;
                case "RootDestDevice":
                    this.TransferTipInfo = string.Format(ML.GetText("INF_AppData_RootdstDevice", "Rooting target device {0}"),
                        destDevice.DeviceInfo.DisplayName);
                    break;
                case "UnRootSourceDevice":
                    this.TransferTipInfo = string.Format(ML.GetText("INF_AppData_UnRootsourceDevice", "Removing root from source device {0}"),
                        sourceDevice.DeviceInfo.DisplayName);
                    break;
                case "UnRootDestDevice":
                    this.TransferTipInfo = string.Format(ML.GetText("INF_AppData_UnRootdstDevice", "Removing root from target device {0}"),
                        destDevice.DeviceInfo.DisplayName);
                    break;
                case "RootSourceDeviceDone":
                case "RootDestDeviceDone":
                    // An empty value makes TransferTipInfo reload lbInfo's localised resource text
                    // instead of blanking the label.
                    this.TransferTipInfo = string.Empty;
                    break;
                default:
                    break;
            }

            if(e.Value is DeviceTransferStep)
            {
                switch ((DeviceTransferStep)e.Value)
                {
                    case DeviceTransferStep.InitializeReadTask:
                        totalProgressbar.Value = 0;
                        // The read phase replaces the base text, so later progress suffixes are
                        // appended to the reading text.
                        saveCopyDataText = lbCopyData.Text = ML.GetText("INF_PhoneTransferMain_ReadingData", "Reading data...");
                        break;
                    case DeviceTransferStep.InitializeWriteTask:
                        totalProgressbar.Value = 0;
                        // The write phase restores the mode-specific base text chosen in UpdateUI.
                        UpdateUI();
                        break;
                    case DeviceTransferStep.PrepareToWrite:
                    case DeviceTransferStep.PrepareToWriteDone:
                        break;
                    case DeviceTransferStep.Finished:
                        transferFinished = true;
                        break;
                    default:
                        break;
                }
            }
            
        }

        /// <summary>
        /// Unlike the other handlers, this one marshals with SafeInvoke rather than
        /// SafeBeginInvoke.
        /// </summary>
        private void OnDestDeviceShutdowning(object sender, DeviceShutdowningEventArgs e)
        {
            this.SafeInvoke(new DeviceShutdowningEventHandler(OnSafeDestDeviceShutdowning), sender, e);
        }

        private void OnSafeDestDeviceShutdowning(object sender, DeviceShutdowningEventArgs e)
        {
            this.TransferTipInfo = ML.GetText("INF_Transfer_IOSSMS_Success", "The destination phone is <font color=\"#FF0000\">restarting</Font>, please wait.");
        }

        /// <summary>
        /// Getter returns lbInfo's current text. Setting null or empty restores the label's
        /// localised resource text through GML.LoadComponentLangRes; any other value is shown as
        /// is.
        /// </summary>
        public string TransferTipInfo
        {
            get { return lbInfo.Text; }
            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    GML.LoadComponentLangRes(lbInfo);
                }
                else
                {
                    lbInfo.Text = value;
                }
            }
        }

        /// <summary>
        /// btnResult starts with DialogResult.Cancel and is also the form's CancelButton, so Escape
        /// and a click reach the same close path; StartTransfer sets its DialogResult to None
        /// before the task runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnResult = new GButton();
            this.lbCopyData = new GLabel();
            this.imgInfo = new GImage();
            this.totalProgressbar = new GProgressBar();
            this.transferList = new GCustomTreeView();
            this.lbInfo = new GLinkLabel();
            this.cbFailed = new GCheckBox();
            this.btnOpen = new GButton();
            ((System.ComponentModel.ISupportInitialize)(this.imgInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // btnResult
            // 
            this.btnResult.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnResult.DialogResult = DialogResult.Cancel;
            this.btnResult.Location = new Point(442, 317);
            this.btnResult.Name = "btnResult";
            this.btnResult.Size = new Size(100, 32);
            this.btnResult.TabIndex = 1;
            this.btnResult.Text = "Cancel";
            this.btnResult.Click += new EventHandler(this.btnResult_Click);
            // 
            // lbCopyData
            // 
            this.lbCopyData.AutoHeight = true;
            this.lbCopyData.AutoSize = true;
            this.lbCopyData.ForeColor = Color.FromArgb(0, 0xb8, 0xe1);
            this.lbCopyData.Location = new Point(77, 25);
            this.lbCopyData.Name = "lbCopyData";
            this.lbCopyData.Size = new Size(465, 13);
            this.lbCopyData.TabIndex = 2;
            this.lbCopyData.Text = "Copying data!";
            this.lbCopyData.TextAlign = ContentAlignment.BottomLeft;
            // 
            // imgInfo
            // 
            this.imgInfo.Location = new Point(27, 21);
            this.imgInfo.Name = "imgInfo";
            this.imgInfo.Size = new Size(40, 40);
            this.imgInfo.SizeMode = PictureBoxSizeMode.AutoSize;
            this.imgInfo.SkinName = "imgTransferProgress";
            // 
            // totalProgressbar
            // 
            this.totalProgressbar.Location = new Point(27, 80);
            this.totalProgressbar.Name = "totalProgressbar";
            this.totalProgressbar.Size = new Size(515, 10);
            this.totalProgressbar.TabStop = false;
            // 
            // transferList
            // 
            this.transferList.BackColor = Color.Transparent;
            this.transferList.BorderColor = Color.Silver;
            this.transferList.BorderStyle = BorderStyle.FixedSingle;
            this.transferList.Location = new Point(27, 105);
            this.transferList.Name = "transferList";
            this.transferList.ShowLines = false;
            this.transferList.ShowPlusMinus = false;
            this.transferList.ShowRootLines = false;
            this.transferList.Size = new Size(515, 190);
            this.transferList.SizeMode = TreeViewSizeMode.AutoHeight;
            this.transferList.TabStop = false;
            // 
            // lbInfo
            // 
            this.lbInfo.ActiveLinkColor = SystemColors.ControlText;
            this.lbInfo.AutoHeight = true;
            this.lbInfo.DisabledLinkColor = SystemColors.ControlText;
            this.lbInfo.LinkBehavior = LinkBehavior.NeverUnderline;
            this.lbInfo.LinkColor = SystemColors.ControlText;
            this.lbInfo.Location = new Point(77, 40);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new Size(462, 15);
            this.lbInfo.TabStop = true;
            this.lbInfo.Text = "Please do not disconnect either phone...";
            this.lbInfo.UseCompatibleTextRendering = true;
            this.lbInfo.VisitedLinkColor = SystemColors.ControlText;
            // 
            // cbFailed
            // 
            this.cbFailed.AutoSize = true;
            this.cbFailed.Location = new Point(31, 320);
            this.cbFailed.Name = "cbFailed";
            this.cbFailed.Size = new Size(157, 17);
            this.cbFailed.TabStop = true;
            this.cbFailed.Text = "Display the failed item only";
            this.cbFailed.Visible = false;
            this.cbFailed.CheckedChanged += new EventHandler(this.cbFailed_CheckedChanged);
            // 
            // btnOpen
            // 
            this.btnOpen.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnOpen.BackgroundSkin = "BlueButton";
            this.btnOpen.Location = new Point(311, 317);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new Size(117, 32);
            this.btnOpen.TabIndex = 3;
            this.btnOpen.Text = "Open Folder";
            this.btnOpen.Visible = false;
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);
            // 
            // TransferProgressForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.btnResult;
            this.ClientSize = new Size(559, 361);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.GControls.Add(this.imgInfo);
            this.GControls.Add(this.btnResult);
            this.GControls.Add(this.lbCopyData);
            this.GControls.Add(this.transferList);
            this.GControls.Add(this.totalProgressbar);
            this.GControls.Add(this.lbInfo);
            this.GControls.Add(this.cbFailed);
            this.GControls.Add(this.btnOpen);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TransferProgressForm";
            this.ShowInTaskbar = false;
            this.SkinName = "BackupRestoreForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Transfer Progress";
            ((System.ComponentModel.ISupportInitialize)(this.imgInfo)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Power-broadcast event codes compared against WParam in WndProc; only the four query
        /// codes are tested there.
        /// </summary>
        private const int PBT_APMQUERYSUSPEND       = 0;
        private const int PBT_APMQUERYSTANDBY       = 1;
        private const int PBT_APMQUERYSUSPENDFAILED = 2;
        private const int PBT_APMQUERYSTANDBYFAILED = 3;
        private const int PBT_APMSUSPEND            = 4;
        private const int PBT_APMSTANDBY            = 5;
        private const int BROADCAST_QUERY_DENY      = 0x424D5144; // Return this value to deny the query.
    }
}
