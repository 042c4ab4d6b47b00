/*
 * Runs the page where a user picks a source and a destination device, ticks the kinds of content
 * to move, and starts a backup, restore or phone-to-phone copy. SetEntry must run first: it
 * chooses the two connect controls for the entry type, puts them in the left and right panels, and
 * subscribes to the global DeviceManager insert and remove events. Device events from
 * DeviceManager and from the two connect controls rebuild the shared transferTask and loadTask.
 * Each visible StatisticsItem row then reloads from those tasks, the rows are re-sorted and the
 * copy button is re-checked. The copy button checks the clear-data option, the backup folder and
 * the license state before it opens TransferProgressForm.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Syromex.Common.GUI;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Management;
using ZALRELIN.Device.Transfer;
using ZALRELIN.UI.MessageBoxes;
using ZALRELIN.UI.Main;
using ZALRELIN.UI.Transfer;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;
using Syromex.CBS;
using Syromex.Common.Register;
using Syromex.AppFramework.Foundation;
using Syromex.AppFramework.Services;
using FileUtils = ZALRELIN.Common.FileUtils;

namespace ZALRELIN.UI.Connection {
    /// <summary>
    /// Implements IEntryPage. The source control is always shown in leftDevicePanel and the
    /// destination control in rightDevicePanel. A swap exchanges the controls themselves, not just
    /// their devices.
    /// </summary>
    internal class PhoneTransferMainControl : GUserControl, IEntryPage {
        /// <summary>
        /// Set only by SetEntry. It decides which slots accept devices automatically, which
        /// controls fill the panels, and whether the clear-data option and license checks apply.
        /// </summary>
        private MainEntryType entryType;
        private IConnectControl sourceControl;
        private IConnectControl destControl;
        /// <summary>
        /// Built by the source control for the current DestDevice and the content types of the
        /// visible rows. It is reset to null when the source goes offline or the devices are
        /// swapped. Each visible row reads from it in InitStatControls.
        /// </summary>
        private IMobileDeviceTransferTask transferTask;
        /// <summary>
        /// Returned by sourceControl.LoadStat and given to every visible row next to transferTask.
        /// btnCopy_Click passes it to the progress form only while a selected row is still loading.
        /// </summary>
        private IAsyncTask loadTask;
        private System.ComponentModel.IContainer components;
        private GButton btnExchange;
        private GButton btnCopy;
        private GLinkLabel linklbContactUs;
        private GCheckBox cbClearDataHint;
        private GPanel plSelectItem;
        private GCustomListBox clbStatItems;
        private ContextMenuStrip contentMenu;
        private ToolStripMenuItem miRefreshContent;
        private GPanel leftDevicePanel;
        private GPanel rightDevicePanel;
        private GCheckBox lbSelectContent;
        private StatisticsItem stContacts;
        private StatisticsItem stBlockedList;
        private StatisticsItem stCalllogs;
        private StatisticsItem stMessages;
        private StatisticsItem stCalendar;
        private StatisticsItem stReminders;
        private StatisticsItem stBookmark;
        private StatisticsItem stHistory;
        private StatisticsItem stAlarmClock;
        private StatisticsItem stNotes;
        private StatisticsItem stWallpaper;
        private StatisticsItem stRingtone;
        private StatisticsItem stVoiceMemos;
        private StatisticsItem stVoicemail;
        private StatisticsItem stApps;
        private StatisticsItem stPhotos;
        private StatisticsItem stMusic;
        private StatisticsItem stVideos;
        private GButton btnHome;

        /// <summary>
        /// Orders the rows by their TabIndex, which InitializeComponent sets from 1 to 18. Null
        /// items go last.
        /// </summary>
        private class StatComparer : IComparer {
            public int Compare(object x, object y) {
                StatisticsItem item1 = x as StatisticsItem;
                StatisticsItem item2 = y as StatisticsItem;
                if (item1 == null && item2 == null) {
                    return 0;
                }
                if (item1 == null) {
                    return 1;
                }
                if (item2 == null) {
                    return -1;
                }

                int nResult = item1.TabIndex.CompareTo(item2.TabIndex);
                // When only one of the two rows is NotSupport, that row goes after the other and
                // TabIndex is ignored. For example, Contacts (TabIndex 1, NotSupport) against
                // Messages (TabIndex 3, supported) gives 1, so Messages comes first. Two
                // NotSupport rows keep TabIndex order.
                if (!item1.NotSupport || !item2.NotSupport) {
                    if (item1.NotSupport) {
                        nResult = 1;
                    } else if (item2.NotSupport) {
                        nResult = -1;
                    }
                }
                return nResult;
            }
        }

        public PhoneTransferMainControl() {
            this.InitializeComponent();
            this.Disposed += this.OnDisposed;
            // InitializeComponent places the clear-data checkbox inside rightDevicePanel, where
            // the destination control docks Fill. Moving it to this control keeps its position on
            // screen through PointToScreen and PointToClient, and BringToFront keeps it above the
            // panels.
            if (this.cbClearDataHint.Parent != this) {
                Point location = this.cbClearDataHint.Parent.PointToScreen(this.cbClearDataHint.Location);
                this.cbClearDataHint.Parent = this;
                this.cbClearDataHint.Location = this.PointToClient(location);
                this.cbClearDataHint.BringToFront();
            }
        }

        /// <summary>
        /// DeviceManager events are static. Removing the handlers here stops a disposed page from
        /// still receiving device insert and remove calls.
        /// </summary>
        private void OnDisposed(object sender, EventArgs e) {
            if (!this.DesignMode) {
                DeviceManager.DeviceInserted -= this.OnDeviceInserted;
                DeviceManager.DeviceRemoved -= this.OnDeviceRemoved;
            }
        }

        public event EventHandler BackHomeClick;
        public event EventHandler DeviceGuide;

        /// <summary>
        /// Wires the page for one entry type. Backup goes from a phone to a BackupControl. Restore
        /// goes from a RestoreControl to a phone. PhoneTrans goes from phone to phone and is the
        /// only mode where the swap button is enabled. Removing backHandler before adding it keeps
        /// a repeated call from subscribing twice.
        /// </summary>
        public void SetEntry(MainEntryType entryType, BackupFileType fileType, EventHandler backHandler) {
            this.entryType = entryType;
            DeviceManager.DeviceInserted += this.OnDeviceInserted;
            DeviceManager.DeviceRemoved += this.OnDeviceRemoved;
            this.BackHomeClick -= backHandler;
            this.BackHomeClick += backHandler;
            switch (entryType) {
                case MainEntryType.Backup:
                    this.btnCopy.GlyphSkin = "btnBackupGlyph";
                    this.btnExchange.Enabled = false;
                    break;
                case MainEntryType.Restore:
                    this.btnCopy.GlyphSkin = "btnRestoreGlyph";
                    this.btnExchange.Enabled = false;
                    break;
                case MainEntryType.PhoneTrans:
                    this.btnCopy.GlyphSkin = "btnCopyGlyph";
                    this.btnExchange.Enabled = true;
                    break;
            }
            // The source control is created here and handed to the SourceControl setter. The
            // setter forces ConnectAs, docks it and attaches its event handlers.
            switch (entryType) {
                case MainEntryType.Backup:
                case MainEntryType.PhoneTrans: {
                        ConnectControl iphoneControl = new ConnectControl();
                        iphoneControl.ConnectAs = ConnectAs.Source;
                        iphoneControl.Dock = DockStyle.Fill;
                        this.leftDevicePanel.GControls.Add(iphoneControl);
                        this.SourceControl = iphoneControl;
                    }
                    break;
                case MainEntryType.Restore: {
                        RestoreControl restoreControl = new RestoreControl(fileType);
                        restoreControl.ConnectAs = ConnectAs.Source;
                        restoreControl.Dock = DockStyle.Fill;
                        this.leftDevicePanel.GControls.Add(restoreControl);
                        this.SourceControl = restoreControl;
                    }
                    break;
            }
            // The destination mirrors the source: a phone slot for PhoneTrans and Restore, and a
            // BackupControl for Backup.
            switch (entryType) {
                case MainEntryType.PhoneTrans:
                case MainEntryType.Restore: {
                        ConnectControl iphoneControl = new ConnectControl();
                        iphoneControl.ConnectAs = ConnectAs.Dest;
                        iphoneControl.Dock = DockStyle.Fill;
                        this.rightDevicePanel.GControls.Add(iphoneControl);
                        this.DestControl = iphoneControl;
                    }
                    break;
                case MainEntryType.Backup: {
                        BackupControl backupControl = new BackupControl();
                        backupControl.ConnectAs = ConnectAs.Dest;
                        backupControl.Dock = DockStyle.Fill;
                        this.rightDevicePanel.GControls.Add(backupControl);
                        this.DestControl = backupControl;
                    }
                    break;
            }
            // Both controls exist at this point, so devices already connected can be placed before
            // the header text is set.
            AutoHostDevices();
            this.UpdateUI();
        }

        /// <summary>
        /// Stops listening to DeviceManager before raising BackHomeClick, so the page no longer
        /// grabs devices once the user has left it. The delegate is copied to a local first, so a
        /// handler removed in between does not cause a null call.
        /// </summary>
        private void OnBackHomeClick(EventArgs e) {
            DeviceManager.DeviceInserted -= this.OnDeviceInserted;
            DeviceManager.DeviceRemoved -= this.OnDeviceRemoved;
            var temp = this.BackHomeClick;
            if (temp != null) {
                temp(this, e);
            }
        }

        private void OnDeviceGuide(object sender, EventArgs e) {
            EventHandler temp = this.DeviceGuide;
            if (temp != null) {
                temp(this, e);
            }
        }

        private void UpdateUI() {
            switch (this.entryType) {
                case MainEntryType.Backup:
                    this.lbSelectContent.Text = ML.GetText("INF_SelectBackupItem", "Select content to backup");
                    break;
                case MainEntryType.Restore:
                    this.lbSelectContent.Text = ML.GetText("INF_SelectRestoreItem", "Select content to restore");
                    break;
                case MainEntryType.PhoneTrans:
                    this.lbSelectContent.Text = ML.GetText("INF_SelectPhoneTransItem", "Select content to copy:");
                    break;
            }
        }

        protected override void OnLoadLanguage(EventArgs e) {
            base.OnLoadLanguage(e);
            this.UpdateUI();
        }

        /// <summary>
        /// Returns the first device that is neither skip device and whose OSPlatform flags all fall
        /// inside platformFilter. If nothing matches, it returns null. The list's SyncRoot is held
        /// while the list is enumerated.
        /// </summary>
        private IMobileDevice GetADevice(IMobileDevice skipDevice1, IMobileDevice skipDevice2, MobilePlatformID platformFilter) {
            lock (DeviceManager.Devices.SyncRoot) {
                foreach (IMobileDevice device in DeviceManager.Devices) {
                    // The mask test accepts a device only if ANDing its platform with the filter
                    // leaves it unchanged. A filter that combines two platform flags therefore
                    // accepts a device of either platform.
                    if (device != skipDevice1 && device != skipDevice2 && (device.DeviceInfo.OSPlatform & platformFilter) == device.DeviceInfo.OSPlatform) {
                        return device;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fills only the empty slots that the entry type lets this page fill on its own. The
        /// source is chosen first, and the destination search then skips it. Example for PhoneTrans
        /// with phones A and B connected and both allowed: A becomes the source and B the
        /// destination. With only A connected, the destination stays null.
        /// </summary>
        private void AutoHostDevices() {
            if (this.SourceDevice == null) {
                switch (entryType) {
                    case MainEntryType.Backup:
                    case MainEntryType.PhoneTrans:
                        IMobileDevice device = this.GetADevice(this.SourceDevice, this.DestDevice, sourceControl.PlatformFilter);
                        if (device != null) {
                            this.SourceDevice = device;
                        }
                        break;
                }
            }
            if (this.DestDevice == null) {
                switch (entryType) {
                    case MainEntryType.Restore:
                    case MainEntryType.PhoneTrans:
                        IMobileDevice device = this.GetADevice(this.SourceDevice, this.DestDevice, destControl.PlatformFilter);
                        if (device != null) {
                            this.DestDevice = device;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Swaps the two controls, not their devices, through the properties. That re-attaches each
        /// control's events and resets its ConnectAs. Both tasks are dropped because they were
        /// built for the old direction.
        /// </summary>
        private void ExchangeDevice() {
            IConnectControl oldSource = this.sourceControl;
            IConnectControl oldDest = this.destControl;
            this.DestControl = oldSource;
            this.SourceControl = oldDest;
            this.transferTask = null;
            this.loadTask = null;
            // Raising the source-changed handler by hand either reloads content from the new
            // source, if it is online, or clears the rows and disables copying.
            this.OnSourceDeviceChanged(this.sourceControl, new DeviceChangedEventArgs(oldSource.Device, this.sourceControl.Device));
        }

        private void OnDeviceInserted(IMobileDevice device) {
            // The work is routed through SafeInvoke to SafeOnDeviceInserted instead of being done
            // here.
            this.SafeInvoke(new DeviceListChangedEventHandler(this.SafeOnDeviceInserted), device);
        }

        /// <summary>
        /// A new device fills at most one empty slot: the source first (Backup or PhoneTrans),
        /// otherwise the destination (Restore or PhoneTrans). In PhoneTrans with both slots empty,
        /// the first phone plugged in becomes the source and the second becomes the destination.
        /// </summary>
        private void SafeOnDeviceInserted(IMobileDevice device) {
            bool isConnectChanged = false;
            if (!isConnectChanged && this.SourceDevice == null) {
                switch (entryType) {
                    case MainEntryType.Backup:
                    case MainEntryType.PhoneTrans:
                        this.SourceDevice = device;
                        isConnectChanged = true;
                        break;
                }
            }
            if (!isConnectChanged && this.DestDevice == null) {
                switch (entryType) {
                    case MainEntryType.Restore:
                    case MainEntryType.PhoneTrans:
                        this.DestDevice = device;
                        isConnectChanged = true;
                        break;
                }
            }
            // Both connect controls are told about the new device whether or not it was placed in
            // a slot.
            this.sourceControl.OnDeviceInserted(device);
            this.destControl.OnDeviceInserted(device);
        }

        private void OnDeviceRemoved(IMobileDevice device) {
            this.SafeInvoke(new DeviceListChangedEventHandler(this.SafeOnDeviceRemoved), device);
        }

        /// <summary>
        /// Clears whichever slot held the removed device and notifies both controls.
        /// AutoHostDevices then tries to refill the emptied slot from the devices still connected.
        /// </summary>
        private void SafeOnDeviceRemoved(IMobileDevice device) {
            if (this.DestDevice == device) {
                this.DestDevice = null;
            }
            if (this.SourceDevice == device) {
                this.SourceDevice = null;
            }
            this.sourceControl.OnDeviceRemoved(device);
            this.destControl.OnDeviceRemoved(device);
            this.AutoHostDevices();
        }

        private void OnSourceDeviceConnected(object sender, EventArgs e) {
            this.LoadSourceContents(SyncLoadKind.Normal);
        }

        private void OnSourceDeviceDisConnected(object sender, EventArgs e) {
            this.UpdateCopyStatus(false);
        }

        /// <summary>
        /// Choosing, as the source, the device already in the destination slot cancels the change
        /// and swaps the two controls instead. The device therefore moves sides rather than
        /// appearing twice.
        /// </summary>
        private void OnSourceDeviceChanging(object sender, DeviceChangingEventArgs e) {
            if (e.NewDevice != null && e.NewDevice == this.DestDevice) {
                e.CanChange = false;
                this.ExchangeDevice();
                return;
            }
        }

        /// <summary>
        /// An online new source starts a normal content load. If the new source is null or offline,
        /// the tasks are dropped and the rows are reset. UpdateCopyStatus then still finds the
        /// source offline, so the copy button stays disabled.
        /// </summary>
        private void OnSourceDeviceChanged(object sender, DeviceChangedEventArgs e) {
            bool isOnline = false;
            if (e.NewDevice != null) {
                isOnline = e.NewDevice.Connection.IsOnline;
            }
            if (isOnline) {
                this.LoadSourceContents(SyncLoadKind.Normal);
            } else {
                this.transferTask = null;
                this.loadTask = null;
                this.InitStatControls();
                this.SortStatControls();
                this.RefreshStatSelected();
                this.UpdateCopyStatus(e.NewDevice != null);
            }
        }

        /// <summary>
        /// The transfer task names DestDevice as its target, so it is rebuilt when the destination
        /// connects, but only if the source is online. The rows are reloaded against the new task
        /// either way.
        /// </summary>
        private void OnDestDeviceConnected(object sender, EventArgs e) {
            if (this.SourceDevice != null && this.SourceDevice.Connection.IsOnline) {
                this.transferTask = this.sourceControl.GetTransferTask(this.DestDevice, this.GetAvailContentTypes(), TransferOptions.ContactsDedupe | TransferOptions.MediaOverwrite | TransferOptions.ClearCallLog);
            }
            this.InitStatControls();
            this.SortStatControls();
            this.RefreshStatSelected();
            this.UpdateCopyStatus(true);
        }

        private void OnDestDeviceDisConnected(object sender, EventArgs e) {
            this.InitStatControls();
            this.UpdateCopyStatus(false);
        }

        /// <summary>
        /// Same rule as the source side: selecting the current source device here swaps the
        /// controls instead.
        /// </summary>
        private void OnDestDeviceChanging(object sender, DeviceChangingEventArgs e) {
            if (e.NewDevice != null && e.NewDevice == this.SourceDevice) {
                e.CanChange = false;
                this.ExchangeDevice();
                return;
            }
        }

        /// <summary>
        /// Rebuilds the transfer task against the new destination when the source is online, then
        /// resets the rows. With a null new destination the copy button is disabled.
        /// </summary>
        private void OnDestDeviceChanged(object sender, DeviceChangedEventArgs e) {
            if (this.SourceDevice != null && this.SourceDevice.Connection.IsOnline) {
                this.transferTask = this.sourceControl.GetTransferTask(this.DestDevice, this.GetAvailContentTypes(), TransferOptions.ContactsDedupe | TransferOptions.MediaOverwrite | TransferOptions.ClearCallLog);
            }
            this.InitStatControls();
            this.SortStatControls();
            this.RefreshStatSelected();
            this.UpdateCopyStatus(e.NewDevice != null);
        }

        /// <summary>
        /// Runs when the source finishes loading its statistics. Only the order of the rows and the
        /// header check state need refreshing.
        /// </summary>
        private void OnSourceStatLoaded(object sender, SyncCompletedEventArgs e) {
            this.SortStatControls();
            this.RefreshStatSelected();
        }

        /// <summary>
        /// Force drops the current task and blanks the rows before reloading; Normal keeps what
        /// exists. The content types come from the rows visible at call time.
        /// </summary>
        private void LoadSourceContents(SyncLoadKind loadKind) {
            // Force blanks the rows while transferTask is null, so old counts disappear before the
            // reload starts.
            if (loadKind == SyncLoadKind.Force) {
                this.transferTask = null;
                this.InitStatControls();
            }
            // The content types come from the rows visible right now, so the task covers every
            // visible category, not just the ticked ones.
            this.transferTask = this.sourceControl.GetTransferTask(
                this.DestDevice, 
                this.GetAvailContentTypes(), 
                TransferOptions.ContactsDedupe | TransferOptions.MediaOverwrite | TransferOptions.ClearCallLog);

            var dev = this.SourceDevice;
            var mode = TransferLoadContentMode.File;
            // A source that passes the CanBackupMediaLibrary compatibility check loads content in
            // Udid mode. Any other source, including a null one, loads in File mode.
            if (DeviceConnectionHelper.IsCompatible(dev, DeviceCapacitabilities.CanBackupMediaLibrary)) {
                mode = TransferLoadContentMode.Udid;
            }

            // InitStatControls has to run after LoadStat, so the rows bind to the new loadTask
            // instead of the previous one.
            this.loadTask = this.sourceControl.LoadStat(loadKind, mode);
            this.InitStatControls();
            this.SortStatControls();
            this.RefreshStatSelected();
            this.UpdateCopyStatus(true);
        }

        /// <summary>
        /// Gives every visible row the current transfer and load tasks inside BeginUpdate and
        /// EndUpdate. The finally block ends the update even if a row throws.
        /// </summary>
        private void InitStatControls() {
            // The select-all header is usable only with a transfer task and an online destination.
            // RefreshStatSelected may later set Enabled again from the count of selectable rows.
            this.lbSelectContent.Enabled = (
                this.transferTask != null &&
                this.destControl.Device != null &&
                this.destControl.Device.Connection.IsOnline);
            this.clbStatItems.BeginUpdate();
            try {
                foreach (GCustomListItem item in this.clbStatItems.Items) {
                    // Hidden rows are skipped, so they keep whatever they last loaded.
                    if (item.VisibleCore) {
                        StatisticsItem statItem = item as StatisticsItem;
                        if (statItem != null) {
                            statItem.LoadFromRootTask(this.transferTask, this.loadTask);
                        }
                    }
                }
            } finally {
                this.clbStatItems.EndUpdate();
            }
        }

        /// <summary>
        /// StatComparer ranks supported rows first and then by TabIndex. The sort runs again after
        /// every load or device change because NotSupport can change.
        /// </summary>
        private void SortStatControls() {
            this.clbStatItems.Items.Sort(new StatComparer());
        }

        private void btnExchange_Click(object sender, EventArgs e) {
            this.ExchangeDevice();
        }

        /// <summary>
        /// Applies only to Backup. An empty LastestDirectory passes. A folder that cannot be
        /// written shows a message and then the settings dialog, and returns false, so the copy is
        /// not started and the user has to press the button again.
        /// </summary>
        private bool CheckBackupDirectoryAvailable() {
            bool ret = true;
            if (this.entryType == MainEntryType.Backup) {
                string path = ZalrelinConfig.AppConfig.Backup.LastestDirectory;
                if (!string.IsNullOrEmpty(path) && !CommonUtil.CheckDirectoryCanWrite(path)) {
                    // folder readonly
                    SkinMessageBox.ShowSheet(
                        this,
                        ML.GetText("INF_DirIsReadOnly", "The selected destination folder on your PC is  not writable. Please change another path and retry.")
                        );
                    using (SettingForm settingForm = new SettingForm()) {
                        settingForm.ShowSheetDialog(this);
                    }
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Passing false always disables copying. Passing true enables it only when both devices
        /// exist, both are online and at least one visible, selectable row is ticked.
        /// </summary>
        private void UpdateCopyStatus(bool toEnabled) {
            bool enabled = toEnabled;
            if (toEnabled) {
                IMobileDevice srcDevice = this.SourceDevice;
                IMobileDevice dstDevice = this.DestDevice;
                enabled = srcDevice != null && dstDevice != null;
                if (enabled) {
                    enabled &= srcDevice.Connection.IsOnline;
                    enabled &= dstDevice.Connection.IsOnline;
                    enabled &= this.GetSelectedStatCount() > 0;
                }
            }
            // The assignment inside the condition both sets Visible and tests it. The clear-data
            // option appears only when copying is possible and the mode is not Backup.
            if (this.cbClearDataHint.Visible = enabled && this.entryType != MainEntryType.Backup) {
                this.cbClearDataHint.BringToFront();
            }
            // In Backup the option is forced off, so btnCopy_Click never passes a clear flag to
            // the progress form.
            if (this.entryType == MainEntryType.Backup) {
                this.cbClearDataHint.Checked = false;
            }
            this.btnCopy.Enabled = enabled;
        }

        /// <summary>
        /// The loop casts every item to StatisticsItem. That holds because InitializeComponent adds
        /// only StatisticsItem rows.
        /// </summary>
        private int GetAvailStatCount() {
            int count = 0;
            foreach (StatisticsItem item in this.clbStatItems.Items) {
                if (item.VisibleCore && item.CanSelect) {
                    count++;
                }
            }
            return count;
        }

        private int GetSelectedStatCount() {
            int count = 0;
            foreach (StatisticsItem item in this.clbStatItems.Items) {
                if (item.VisibleCore && item.CanSelect && item.Checked) {
                    count++;
                }
            }
            return count;
        }

        private ICollection<StatisticsItem> GetSelectedStatItems() {
            List<StatisticsItem> selItems = new List<StatisticsItem>();
            foreach (StatisticsItem item in this.clbStatItems.Items) {
                if (item.VisibleCore && item.CanSelect && item.Checked) {
                    selItems.Add(item);
                }
            }
            return selItems;
        }

        /// <summary>
        /// ORs the ContentType of every visible row, ticked or not. stPhotos alone adds two flags,
        /// CameraRoll and PhotoLibrary.
        /// </summary>
        private TransferContentType GetAvailContentTypes() {
            TransferContentType types = TransferContentType.None;
            foreach (StatisticsItem item in this.clbStatItems.Items) {
                if (item.VisibleCore) {
                    types |= item.ContentType;
                }
            }
            return types;
        }

        private TransferContentType GetSelectedContentTypes() {
            TransferContentType types = TransferContentType.None;
            foreach (StatisticsItem item in this.clbStatItems.Items) {
                if (item.VisibleCore && item.CanSelect && item.Checked) {
                    types |= item.ContentType;
                }
            }
            return types;
        }

        /// <summary>
        /// Unlike the other selection helpers, this one does not test CanSelect. It collects the
        /// titles of all visible ticked rows for the clear-data confirmation.
        /// </summary>
        private ICollection<string> GetSelectedContentNames() {
            List<string> names = new List<string>();
            foreach (StatisticsItem item in this.clbStatItems.Items) {
                if (item.VisibleCore && item.Checked) {
                    names.Add(item.Title);
                }
            }
            return names;
        }

        /// <summary>
        /// Returns true as soon as a ticked, selectable, visible row is still Unloaded or Loading.
        /// btnCopy_Click gives loadTask to the progress form only in that case.
        /// </summary>
        private bool CheckHaveSelectedContentLoading() {
            foreach (StatisticsItem item in this.clbStatItems.Items) {
                if (item.VisibleCore && item.CanSelect && item.Checked) {
                    if (item.LoadState == StatisticsItem.StatLoadState.Unloaded
                        || item.LoadState == StatisticsItem.StatLoadState.Loading) {
                        return true;
                    }
                }
            }
            return false;
        }

        private void clbStatItems_ItemCheck(object sender, GCustomListItemCheckEventArgs e) {
            this.RefreshStatSelected();
            this.UpdateCopyStatus(true);
        }

        /// <summary>
        /// Only the user's checked or unchecked states act on the rows. Indeterminate changes
        /// nothing.
        /// </summary>
        private void lbSelectContent_CheckStateChanged(object sender, CheckStateChangedEventArgs e) {
            switch (e.NewState) {
                case CheckState.Checked:
                    this.ChangeStatSelected(true);
                    break;
                case CheckState.Unchecked:
                    this.ChangeStatSelected(false);
                    break;
            }
        }

        /// <summary>
        /// Derives the header's tri-state from the counts. For example, 5 selectable rows with 2
        /// ticked gives Indeterminate, 5 ticked gives Checked, and 0 ticked gives Unchecked.
        /// </summary>
        private void RefreshStatSelected() {
            // Nothing is done while the list's layout is suspended.
            if (!this.clbStatItems.LayoutSuspended) {
                int SelectedCount = this.GetSelectedStatCount();
                int AvailCount = this.GetAvailStatCount();
                this.lbSelectContent.Enabled = (AvailCount > 0);
                if (SelectedCount == 0) {
                    this.lbSelectContent.CheckState = CheckState.Unchecked;
                } else if (SelectedCount == AvailCount) {
                    this.lbSelectContent.CheckState = CheckState.Checked;
                } else {
                    this.lbSelectContent.CheckState = CheckState.Indeterminate;
                }
            }
        }

        /// <summary>
        /// Ticks or unticks only the visible, selectable rows. NotSupport or hidden rows keep their
        /// state.
        /// </summary>
        private void ChangeStatSelected(bool selected) {
            this.clbStatItems.BeginUpdate();
            try {
                foreach (GCustomListItem item in this.clbStatItems.Items) {
                    if (item.VisibleCore && item.CanSelect) {
                        item.Checked = selected;
                    }
                }
            } finally {
                this.clbStatItems.EndUpdate();
            }
        }

        /// <summary>
        /// Uses the customized SupportPhoneList link when one is configured. Otherwise it builds a
        /// link from the product id and the short version.
        /// </summary>
        private void linklbContactUs_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e) {
            string url = CustomizeClient.StringInfo("SupportPhoneList");
            if (string.IsNullOrEmpty(url)) {
                url = string.Format("http://links.example/go.php?pid={0}&m=c3&vid={1}",
                    ZalrelinConfig.AppConfig.System.ProductId, CommonUtil.GetShortVersion());
            }
            CommonUtil.OpenUrl(url, false);
        }

        /// <summary>
        /// When the option is ticked and a destination exists, a confirmation lists the
        /// destination's name and the ticked content. Any result other than OK writes Unchecked
        /// back into e.NewState.
        /// </summary>
        private void cbClearDataHint_CheckStateChanged(object sender, CheckStateChangedEventArgs e) {
            if (e.NewState == CheckState.Checked && this.DestDevice != null) {
                using (CheckClearDataForm yesNoForm = new CheckClearDataForm(this.DestDevice.DeviceInfo.DisplayName, this.GetSelectedContentNames())) {
                    if (yesNoForm.ShowSheetDialog(this) != DialogResult.OK) {
                        e.NewState = CheckState.Unchecked;
                    }
                }
            }
        }

        /// <summary>
        /// Checks run in this order: the clear-data confirmation (not Backup), the writable backup
        /// folder (Backup only), then license and trial state. Only after all of them is the
        /// progress form shown.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e) {
            if (this.entryType != MainEntryType.Backup && this.cbClearDataHint.Checked) {
                if (this.ShowQueryClearBeforeCopyForm() != DialogResult.OK) {
                    return;
                }
            }
            if (this.CheckBackupDirectoryAvailable()) {
                if (CheckShowTrialHintForm()) {
                    IMobileDevice srcDevice = this.SourceDevice;
                    IMobileDevice dstDevice = this.DestDevice;
                    bool isTempFileNotClear = false;
                    if (this.entryType == MainEntryType.Backup) {
                        isTempFileNotClear = true;
                        // In Backup the destination is a device object made from the source by
                        // BackupFileManager. The finally block below disconnects and disposes it
                        // after the transfer.
                        dstDevice = BackupFileManager.CreateDevice(srcDevice);
                    }

                    try {
                        // A local copy of the field. It is set to null when every ticked row has
                        // already loaded.
                        IAsyncTask loadTask = this.loadTask;
                        if (!CheckHaveSelectedContentLoading()) {
                            loadTask = null;
                        }
                        using (TransferProgressForm transferProgressForm = new TransferProgressForm
                            (this.entryType, srcDevice, dstDevice, this.GetSelectedContentTypes(),
                              this.cbClearDataHint.Checked, loadTask)) {
                            // The tracking event is recorded only when the progress form returns
                            // OK and both devices are non-null. Its label joins the two OSPlatform
                            // names.
                            if (transferProgressForm.ShowSheetDialog(this) == DialogResult.OK && srcDevice != null && dstDevice != null) {
                                string iStrPhonaName = srcDevice.DeviceInfo.OSPlatform.ToString();
                                string oStrPhonaName = dstDevice.DeviceInfo.OSPlatform.ToString();
                                Syromex.DraveBex.Common.GATracker.GATracker.Instance.TrackEvent("Do_Clone",
                                   "Clone_ClickTransfer", iStrPhonaName + " to " + oStrPhonaName, default(int?));
                            }
                        }
                    }
                    finally {
                        if (isTempFileNotClear) {
                            dstDevice.Connection.DisConnect(null, null);
                            dstDevice.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 试用/注册判断.
        /// </summary>
        /// <returns>真为可以开始拷贝，假则不可以</returns>
        private bool CheckShowTrialHintForm() {
            // Backup never changes trialCanCopy, so it returns true. In the other modes, true is
            // returned only on the final line, when CheckUseTimes passes. Every other branch shows
            // a form or a message and returns false.
            bool trialCanCopy = false;
            if (entryType != MainEntryType.Backup) {
                // When the user is not logged on, or this is a trial build, the trial form is
                // shown. FreeTrialToBuy returns false for these modes, so the copy does not start.
                if (WAF.HasLogon == false || Program.IsTrialVersion()) {
                    trialCanCopy = true;
                    return this.FreeTrialToBuy();
                }
                else {
                    // An Expired authorization shows a warning. OK opens the order page and
                    // records the buy event. Either way the copy is refused.
                    AuthorizationStatus authStatus = WAF.CheckAuth(Program.PurchaseId, null);
                    if (authStatus == AuthorizationStatus.Expired) {
                        string text = ML.GetText("INF_DateTimeOverLimit", "已过期");
                        string btntext = ML.GetText("INF_RecoveryErrorButtonHint", "Contact US");
                        if (SkinMessageBox.ShowSheet(this, text, ML.GetText("INF_Warning", "Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, btntext) == DialogResult.OK) {
                            CommonUtil.OpenUrl(JumpType.OrderPage, false);
                            Syromex.DraveBex.Common.GATracker.GATracker.Instance.TrackEvent("Buy_Behaviour","BuyModule_Trial","Clone",null);
                        }
                        return false;
                    }
                    else {
                        // When CheckUseTimes returns false, a license that cannot be found opens
                        // QueryBuyBusinessForm, and a license that is found shows the limit
                        // warning. Setting trialCanCopy makes the method return false.
                        bool limit = CheckUseTimes();
                        if (!limit) {
                            trialCanCopy = true;
                            WAFLicenseInfo licenseInfo = WAF.GetLicense(Program.PurchaseId);
                            if (licenseInfo == null) {
                                using (QueryBuyBusinessForm queryBuyForm = new QueryBuyBusinessForm(true)) {
                                    queryBuyForm.ShowDialog(this);
                                }
                            }
                            else {
                                string text = ML.GetText("INF_RecoveryLimitError", "Program detects that the device number you are using has exceeded the limit of yout account number. If you wangt to continue trying,please contact us.");
                                string btntext = ML.GetText("INF_RecoveryErrorButtonHint", "Contact US");
                                // The text from ML.GetText is used as a format string, and
                                // UsableNumber fills {0} if that text contains it.
                                string newText = string.Format(text, licenseInfo.UsableNumber);
                                if (SkinMessageBox.ShowSheet(this, newText, ML.GetText("INF_Warning", "Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, btntext) == DialogResult.OK) {
                                    CommonUtil.OpenUrl(JumpType.OrderPage, false);
                                    Syromex.DraveBex.Common.GATracker.GATracker.Instance.TrackEvent("Buy_Behaviour", "BuyModule_Trial", "Clone", null);
                                }
                            }
                            return !trialCanCopy;
                        }
                    }
                }
            }
            return !trialCanCopy;
        }

        /// <summary>
        /// Blank names are passed for any slot without a device. The answer decides whether
        /// btnCopy_Click goes on.
        /// </summary>
        private DialogResult ShowQueryClearBeforeCopyForm() {
            string iDeviceName = string.Empty;
            string oDeviceName = string.Empty;
            if (SourceDevice != null) {
                iDeviceName = SourceDevice.DeviceInfo.DisplayName;
            }
            if (DestDevice != null) {
                oDeviceName = DestDevice.DeviceInfo.DisplayName;
            }
            return QueryClearBeforeCopyForm.ShowDialog(this, iDeviceName, oDeviceName);
        }

        /// <summary>
        /// 判断当前次数.
        /// </summary>
        /// <returns>真为可以开始拷贝</returns>
        private bool CheckUseTimes() {
            // Backup, or a failed CheckWafAuth, returns true without any device lookup. Otherwise
            // DestDevice has to be non-null, because its IMEI is read without a guard.
            if (entryType != MainEntryType.Backup) {
                if (Program.CheckWafAuth()) {
                    IMobileDevice iDevice = DestDevice;
                    // The IMEI is the key for the license lookup, with SerialNumber used when the
                    // IMEI is empty. If both are empty, the method returns true.
                    string psn = iDevice.DeviceInfo.IMEI;
                    if (string.IsNullOrEmpty(psn)) {
                        psn = iDevice.DeviceInfo.SerialNumber;
                    }
                    if (string.IsNullOrEmpty(psn)) {
                        Loger.Trace("<DR_Limit> curDevice psn is null");
                        return true;
                    }
                    Loger.Trace(string.Format("<DR_Limit> curDevice psn is {0}", psn));
                    WAFLicenseInfo curLicense = null;
                    bool isHasLimit = default(bool);
                    // The license comes back through the out parameter. Without one, the method
                    // returns false.
                    isHasLimit = Program.GetDeviceLimit(psn, out curLicense);
                    if (curLicense == null) {
                        Loger.Trace("<DR_Limit> get curLicense is null");
                        return false;
                    }
                    Loger.Trace(string.Format("<DR_Limit> get curLicense type is {0}", curLicense.LicenseType));
                    // Unlimit and Period licenses always pass. A Count license passes exactly when
                    // GetDeviceLimit returned true. Any other type fails.
                    if (curLicense.LicenseType == LicenseType.Unlimit || curLicense.LicenseType == LicenseType.Period) {
                        Loger.Trace("<DR_Limit> get curLicense type is Unlimit or period");
                        return true;
                    }
                    if (curLicense.LicenseType == LicenseType.Count) {
                        if (!isHasLimit) {
                            return false;
                        }
                        int availableTimes = curLicense.RemainingNumber;
                        return true;
                    }
                    return false;
                }
                return true;
            }
            return true;
        }


        /// <summary>
        /// 免费试用弹出购买页.
        /// </summary>
        private bool FreeTrialToBuy() {
            // In every non-Backup mode the trial form opens with OnBuyTrailCallBack as its
            // callback, and false is returned, so the copy does not start. Backup returns true.
            bool limit = true;
            if (entryType != MainEntryType.Backup) {
                TrialHelper.ShowTrialForm(
                    this, Program.PurchaseId,
                    this.OnBuyTrailCallBack,
                    Syromex.Common.Register.TransferLimitedType.None, 0);
                return false;
            }
            return limit;
        }

        private void OnBuyTrailCallBack(object sender, EventArgs e) {
            Syromex.DraveBex.Common.GATracker.GATracker.Instance.TrackEvent("Buy_Behaviour", "BuyModule_Trial", "Clone", null);
        }
        private void miRefreshContent_Click(object sender, EventArgs e) {
            this.LoadSourceContents(SyncLoadKind.Force);
        }

        private void btnHome_Click(object sender, EventArgs e) {
            this.OnBackHomeClick(e);
        }

        /// <summary>
        /// Opens the customized LoadPhoneData link if one exists. Trace.Flush then pushes buffered
        /// trace output to its listeners before the dump is created and uploaded.
        /// </summary>
        private void lkLoaddata_Click(object sender, EventArgs e) {
            string va = CustomizeClient.StringInfo("LoadPhoneData");
            if (!string.IsNullOrEmpty(va)) {
                FileUtils.OpenUrl(va, true);
            }
            Trace.Flush();
            Program.CreateDumpFileAndUpload();
        }

        /// <summary>
        /// Uses the customized WindowPhoneBackup link if one is set. Otherwise it builds a link
        /// from the product id.
        /// </summary>
        private void lnkBackupOneDrive_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e) {
            string va = CustomizeClient.StringInfo("WindowPhoneBackup");
            if (string.IsNullOrEmpty(va)) {
                va = string.Format("http://links.example/go.php?m=ck&pid={0}&num=26",
                ZalrelinConfig.AppConfig.System.ProductId);
            }
            CommonUtil.OpenUrl(va, false);
        }

        /// <summary>
        /// The Space key toggles the check of the row selected in the list. With no row selected,
        /// nothing happens.
        /// </summary>
        private void clbStatItems_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Space) {
                var item = this.clbStatItems.SelectedItem;
                if (item != null) {
                    item.Checked = !item.Checked;
                }
            }
        }

        [Browsable(false)]
        public IConnectControl SourceControl {
            get {
                return sourceControl;
            }
            // Detaches all six handlers from the previous control and removes it from
            // leftDevicePanel, then attaches them to the new one. Any implementation must derive
            // from GControl, because it is cast to be docked and added.
            set {
                if (value != this.sourceControl) {
                    if (this.sourceControl != null) {
                        this.sourceControl.DeviceChanging -= this.OnSourceDeviceChanging;
                        this.sourceControl.DeviceChanged -= this.OnSourceDeviceChanged;
                        this.sourceControl.DeviceConnected -= this.OnSourceDeviceConnected;
                        this.sourceControl.DeviceDisConnected -= this.OnSourceDeviceDisConnected;
                        this.sourceControl.StatLoaded -= this.OnSourceStatLoaded;
                        this.sourceControl.DeviceGuide -= this.OnDeviceGuide;
                        this.leftDevicePanel.GControls.Remove((GControl)this.sourceControl);
                    }
                    this.sourceControl = value;
                    if (this.sourceControl != null) {
                        this.sourceControl.ConnectAs = ConnectAs.Source;
                        var newSourceControl = (GControl)value;
                        newSourceControl.Dock = DockStyle.Fill;
                        this.leftDevicePanel.GControls.Add(newSourceControl);
                        this.sourceControl.DeviceChanging += this.OnSourceDeviceChanging;
                        this.sourceControl.DeviceChanged += this.OnSourceDeviceChanged;
                        this.sourceControl.DeviceConnected += this.OnSourceDeviceConnected;
                        this.sourceControl.DeviceDisConnected += this.OnSourceDeviceDisConnected;
                        this.sourceControl.StatLoaded += this.OnSourceStatLoaded;
                        this.sourceControl.DeviceGuide += this.OnDeviceGuide;
                    }
                }
            }
        }

        [Browsable(false)]
        public IConnectControl DestControl {
            get {
                return this.destControl;
            }
            // Matches the source setter but does not subscribe to StatLoaded, since only the
            // source's statistics feed the rows.
            set {
                if (value != this.destControl) {
                    if (this.destControl != null) {
                        this.destControl.DeviceChanging -= this.OnDestDeviceChanging;
                        this.destControl.DeviceChanged -= this.OnDestDeviceChanged;
                        this.destControl.DeviceConnected -= this.OnDestDeviceConnected;
                        this.destControl.DeviceDisConnected -= this.OnDestDeviceDisConnected;
                        this.destControl.DeviceGuide -= this.OnDeviceGuide;
                        this.rightDevicePanel.GControls.Remove((GControl)this.destControl);
                    }
                    this.destControl = value;
                    if (this.destControl != null) {
                        this.destControl.ConnectAs = ConnectAs.Dest;
                        var newDestControl = (GControl)value;
                        newDestControl.Dock = DockStyle.Fill;
                        this.rightDevicePanel.GControls.Add(newDestControl);
                        this.destControl.DeviceChanging += this.OnDestDeviceChanging;
                        this.destControl.DeviceChanged += this.OnDestDeviceChanged;
                        this.destControl.DeviceConnected += this.OnDestDeviceConnected;
                        this.destControl.DeviceDisConnected += this.OnDestDeviceDisConnected;
                        this.destControl.DeviceGuide += this.OnDeviceGuide;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null while no source control is set. The setter does nothing in that case.
        /// </summary>
        [Browsable(false)]
        public IMobileDevice SourceDevice {
            get {
                return this.sourceControl == null ? null : this.sourceControl.Device;
            }
            set {
                if (this.sourceControl != null) {
                    this.sourceControl.Device = value;
                }
            }
        }

        [Browsable(false)]
        public IMobileDevice DestDevice {
            get {
                return this.destControl == null ? null : this.destControl.Device;
            }
            set {
                if (this.destControl != null) {
                    this.destControl.Device = value;
                }
            }
        }

        /// <summary>
        /// The components container owns contentMenu, so disposing it frees the context menu as
        /// well.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout. The 18 rows get TabIndex 1 to 18, and StatComparer uses that as
        /// the base order. btnCopy starts disabled, and cbClearDataHint, lbSelectContent and
        /// btnHome start hidden or disabled. The Refresh Content menu on the header calls a forced
        /// reload.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.btnExchange = new GButton();
            this.contentMenu = new ContextMenuStrip(this.components);
            this.miRefreshContent = new ToolStripMenuItem();
            this.btnCopy = new GButton();
            this.linklbContactUs = new GLinkLabel();
            this.cbClearDataHint = new GCheckBox();
            this.leftDevicePanel = new GPanel();
            this.rightDevicePanel = new GPanel();
            this.plSelectItem = new GPanel();
            this.clbStatItems = new GCustomListBox();
            this.stContacts = new StatisticsItem();
            this.stBlockedList = new StatisticsItem();
            this.stMessages = new StatisticsItem();
            this.stCalllogs = new StatisticsItem();
            this.stCalendar = new StatisticsItem();
            this.stReminders = new StatisticsItem();
            this.stAlarmClock = new StatisticsItem();
            this.stBookmark = new StatisticsItem();
            this.stHistory = new StatisticsItem();
            this.stNotes = new StatisticsItem();
            this.stVoicemail = new StatisticsItem();
            this.stWallpaper = new StatisticsItem();
            this.stRingtone = new StatisticsItem();
            this.stVoiceMemos = new StatisticsItem();
            this.stApps = new StatisticsItem();
            this.stPhotos = new StatisticsItem();
            this.stMusic = new StatisticsItem();
            this.stVideos = new StatisticsItem();
            this.lbSelectContent = new GCheckBox();
            this.btnHome = new GButton();
            this.contentMenu.SuspendLayout();
            this.rightDevicePanel.SuspendLayout();
            this.plSelectItem.SuspendLayout();
            this.clbStatItems.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnExchange
            // 
            this.btnExchange.BackgroundSkin = "btnExchange";
            this.btnExchange.GlyphSkin = "btnExchangeGlyph";
            this.btnExchange.Location = new Point(439, 39);
            this.btnExchange.Name = "btnExchange";
            this.btnExchange.Size = new Size(254, 40);
            this.btnExchange.TabIndex = 1;
            this.btnExchange.Text = "Flip";
            this.btnExchange.Click += this.btnExchange_Click;
            // 
            // contentMenu
            // 
            this.contentMenu.Items.AddRange(new ToolStripItem[] { this.miRefreshContent });
            this.contentMenu.Name = "contextMenuStrip1";
            this.contentMenu.Size = new Size(170, 26);
            // 
            // miRefreshContent
            // 
            this.miRefreshContent.Name = "miRefreshContent";
            this.miRefreshContent.Size = new Size(169, 22);
            this.miRefreshContent.Text = "Refresh Content";
            this.miRefreshContent.Click += this.miRefreshContent_Click;
            // 
            // btnCopy
            // 
            this.btnCopy.BackgroundSkin = "btnCopy";
            this.btnCopy.Enabled = false;
            this.btnCopy.GlyphSkin = "btnCopyGlyph";
            this.btnCopy.Location = new Point(439, 498);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Padding = new Padding(38, 0, 0, 0);
            this.btnCopy.Size = new Size(254, 66);
            this.btnCopy.TabIndex = 3;
            this.btnCopy.Text = "Start Copy";
            this.btnCopy.Click += this.btnCopy_Click;
            // 
            // linklbContactUs
            // 
            this.linklbContactUs.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.linklbContactUs.AutoSize = true;
            this.linklbContactUs.LinkColor = Color.FromArgb(49, 197, 221);
            this.linklbContactUs.Location = new Point(985, 600);
            this.linklbContactUs.Name = "linklbContactUs";
            this.linklbContactUs.Size = new Size(130, 13);
            this.linklbContactUs.TabIndex = 7;
            this.linklbContactUs.TabStop = true;
            this.linklbContactUs.Text = "View supported phone list";
            this.linklbContactUs.TextAlign = ContentAlignment.TopRight;
            this.linklbContactUs.LinkClicked += this.linklbContactUs_LinkClicked;
            // 
            // cbClearDataHint
            // 
            this.cbClearDataHint.AutoEllipsis = true;
            this.cbClearDataHint.Location = new Point(19, 490);
            this.cbClearDataHint.Name = "cbClearDataHint";
            this.cbClearDataHint.Size = new Size(262, 20);
            this.cbClearDataHint.TabIndex = 5;
            this.cbClearDataHint.TabStop = true;
            this.cbClearDataHint.Text = "Clear data before copy";
            this.cbClearDataHint.Visible = false;
            this.cbClearDataHint.CheckStateChanged += this.cbClearDataHint_CheckStateChanged;
            // 
            // leftDevicePanel
            // 
            this.leftDevicePanel.Location = new Point(86, 40);
            this.leftDevicePanel.Name = "leftDevicePanel";
            this.leftDevicePanel.Size = new Size(300, 524);
            // 
            // rightDevicePanel
            // 
            this.rightDevicePanel.GControls.Add(this.cbClearDataHint);
            this.rightDevicePanel.Location = new Point(745, 40);
            this.rightDevicePanel.Name = "rightDevicePanel";
            this.rightDevicePanel.Size = new Size(300, 524);
            this.rightDevicePanel.TabIndex = 4;
            // 
            // plSelectItem
            // 
            this.plSelectItem.BackColor = Color.White;
            this.plSelectItem.BackgroundSkin = "plState";
            this.plSelectItem.GControls.Add(this.clbStatItems);
            this.plSelectItem.GControls.Add(this.lbSelectContent);
            this.plSelectItem.Location = new Point(439, 82);
            this.plSelectItem.Name = "plSelectItem";
            this.plSelectItem.Padding = new Padding(8);
            this.plSelectItem.Size = new Size(254, 412);
            this.plSelectItem.TabIndex = 2;
            // 
            // clbStatItems
            // 
            this.clbStatItems.BackColor = Color.White;
            this.clbStatItems.BorderColor = Color.FromArgb(160, 211, 230);
            this.clbStatItems.BorderStyle = BorderStyle.None;
            this.clbStatItems.CheckBoxes = true;
            this.clbStatItems.Dock = DockStyle.Fill;
            this.clbStatItems.HighlightBackColor = Color.White;
            this.clbStatItems.HighlightForeColor = SystemColors.WindowText;
            this.clbStatItems.HighlightNoFocusBackColor = Color.White;
            this.clbStatItems.HighlightNoFocusForeColor = SystemColors.WindowText;
            this.clbStatItems.Items.AddRange(new GCustomListItem[] {
                this.stContacts,
                this.stBlockedList,
                this.stMessages,
                this.stCalllogs,
                this.stCalendar,
                this.stReminders,
                this.stAlarmClock,
                this.stBookmark,
                this.stHistory,
                this.stNotes,
                this.stVoicemail,
                this.stWallpaper,
                this.stRingtone,
                this.stVoiceMemos,
                this.stApps,
                this.stPhotos,
                this.stMusic,
                this.stVideos});
            this.clbStatItems.Location = new Point(8, 52);
            this.clbStatItems.Name = "clbStatItems";
            this.clbStatItems.SelectionMode = SelectionMode.MultiExtended;
            this.clbStatItems.Size = new Size(238, 352);
            this.clbStatItems.TabIndex = 1;
            this.clbStatItems.TabStop = true;
            this.clbStatItems.ItemCheck += this.clbStatItems_ItemCheck;
            this.clbStatItems.KeyDown += this.clbStatItems_KeyDown;
            // 
            // stContacts
            // 
            this.stContacts.ContentIcon = "ContactsIcon";
            this.stContacts.ContentType = TransferContentType.Contacts;
            this.stContacts.Location = new Point(0, 0);
            this.stContacts.Name = "stContacts";
            this.stContacts.Size = new Size(221, 26);
            this.stContacts.TabIndex = 1;
            this.stContacts.TabStop = false;
            this.stContacts.Text = "Contacts";
            // 
            // stBlockedList
            // 
            this.stBlockedList.ContentIcon = "BlockedListIcon";
            this.stBlockedList.ContentType = TransferContentType.BlockedList;
            this.stBlockedList.Location = new Point(0, 26);
            this.stBlockedList.Name = "stBlockedList";
            this.stBlockedList.Size = new Size(221, 26);
            this.stBlockedList.TabIndex = 2;
            this.stBlockedList.TabStop = false;
            this.stBlockedList.Text = "Contact blacklist";
            // 
            // stMessages
            // 
            this.stMessages.ContentIcon = "MessagesIcon";
            this.stMessages.ContentType = TransferContentType.Messages;
            this.stMessages.Location = new Point(0, 52);
            this.stMessages.Name = "stMessages";
            this.stMessages.Size = new Size(221, 26);
            this.stMessages.TabIndex = 3;
            this.stMessages.TabStop = false;
            this.stMessages.Text = "Text messeges";
            // 
            // stCalllogs
            // 
            this.stCalllogs.ContentIcon = "CallLogIcon";
            this.stCalllogs.ContentType = TransferContentType.CallLogs;
            this.stCalllogs.Location = new Point(0, 78);
            this.stCalllogs.Name = "stCalllogs";
            this.stCalllogs.Size = new Size(221, 26);
            this.stCalllogs.TabIndex = 4;
            this.stCalllogs.TabStop = false;
            this.stCalllogs.Text = "Call logs";
            // 
            // stCalendar
            // 
            this.stCalendar.ContentIcon = "CalendarIcon";
            this.stCalendar.ContentType = TransferContentType.Calendar;
            this.stCalendar.Location = new Point(0, 104);
            this.stCalendar.Name = "stCalendar";
            this.stCalendar.Size = new Size(221, 26);
            this.stCalendar.TabIndex = 5;
            this.stCalendar.TabStop = false;
            this.stCalendar.Text = "Calendar";
            // 
            // stReminders
            // 
            this.stReminders.ContentIcon = "RemindersIcon";
            this.stReminders.ContentType = TransferContentType.Reminders;
            this.stReminders.Location = new Point(0, 130);
            this.stReminders.Name = "stReminders";
            this.stReminders.Size = new Size(221, 26);
            this.stReminders.TabIndex = 6;
            this.stReminders.TabStop = false;
            this.stReminders.Text = "Reminders";
            // 
            // stAlarmClock
            // 
            this.stAlarmClock.ContentIcon = "AlarmClockIcon";
            this.stAlarmClock.ContentType = TransferContentType.AlarmClock;
            this.stAlarmClock.Location = new Point(0, 156);
            this.stAlarmClock.Name = "stAlarmClock";
            this.stAlarmClock.Size = new Size(221, 26);
            this.stAlarmClock.TabIndex = 7;
            this.stAlarmClock.TabStop = false;
            this.stAlarmClock.Text = "Alarm Clock";
            // 
            // stBookmark
            // 
            this.stBookmark.ContentIcon = "BookmarksIcon";
            this.stBookmark.ContentType = TransferContentType.Bookmarks;
            this.stBookmark.Location = new Point(0, 182);
            this.stBookmark.Name = "stBookmark";
            this.stBookmark.Size = new Size(221, 26);
            this.stBookmark.TabIndex = 8;
            this.stBookmark.TabStop = false;
            this.stBookmark.Text = "Bookmark";
            // 
            // stHistory
            // 
            this.stHistory.ContentIcon = "BrowserHistoryIcon";
            this.stHistory.ContentType = TransferContentType.BrowserHistory;
            this.stHistory.Location = new Point(0, 208);
            this.stHistory.Name = "stHistory";
            this.stHistory.Size = new Size(221, 26);
            this.stHistory.TabIndex = 9;
            this.stHistory.TabStop = false;
            this.stHistory.Text = "Safari history";
            // 
            // stNotes
            // 
            this.stNotes.ContentIcon = "NotesIcon";
            this.stNotes.ContentType = TransferContentType.Notes;
            this.stNotes.Location = new Point(0, 234);
            this.stNotes.Name = "stNotes";
            this.stNotes.Size = new Size(221, 26);
            this.stNotes.TabIndex = 10;
            this.stNotes.TabStop = false;
            this.stNotes.Text = "Notes";
            // 
            // stVoicemail
            // 
            this.stVoicemail.ContentIcon = "VoicemailIcon";
            this.stVoicemail.ContentType = TransferContentType.Voicemail;
            this.stVoicemail.Location = new Point(0, 260);
            this.stVoicemail.Name = "stVoicemail";
            this.stVoicemail.Size = new Size(221, 26);
            this.stVoicemail.TabIndex = 11;
            this.stVoicemail.TabStop = false;
            this.stVoicemail.Text = "Voicemail";
            // 
            // stWallpaper
            // 
            this.stWallpaper.ContentIcon = "WallpaperIcon";
            this.stWallpaper.ContentType = TransferContentType.Wallpaper;
            this.stWallpaper.Location = new Point(0, 286);
            this.stWallpaper.Name = "stWallpaper";
            this.stWallpaper.Size = new Size(221, 26);
            this.stWallpaper.TabIndex = 12;
            this.stWallpaper.TabStop = false;
            this.stWallpaper.Text = "Wallpaper";
            // 
            // stRingtone
            // 
            this.stRingtone.ContentIcon = "RingtoneIcon";
            this.stRingtone.ContentType = TransferContentType.Ringtone;
            this.stRingtone.Location = new Point(0, 312);
            this.stRingtone.Name = "stRingtone";
            this.stRingtone.Size = new Size(221, 26);
            this.stRingtone.TabIndex = 13;
            this.stRingtone.TabStop = false;
            this.stRingtone.Text = "Ringtone";
            // 
            // stVoiceMemos
            // 
            this.stVoiceMemos.ContentIcon = "VoiceMemosIcon";
            this.stVoiceMemos.ContentType = TransferContentType.VoiceMemos;
            this.stVoiceMemos.Location = new Point(0, 338);
            this.stVoiceMemos.Name = "stVoiceMemos";
            this.stVoiceMemos.Size = new Size(221, 26);
            this.stVoiceMemos.TabIndex = 14;
            this.stVoiceMemos.TabStop = false;
            this.stVoiceMemos.Text = "Voice Memos";
            // 
            // stApps
            // 
            this.stApps.ContentIcon = "AppsIcon";
            this.stApps.ContentType = TransferContentType.Apps;
            this.stApps.Location = new Point(0, 364);
            this.stApps.Name = "stApps";
            this.stApps.Size = new Size(221, 26);
            this.stApps.TabIndex = 15;
            this.stApps.TabStop = false;
            this.stApps.Text = "Apps";
            // 
            // stPhotos
            // 
            this.stPhotos.ContentIcon = "PhotosIcon";
            this.stPhotos.ContentType = TransferContentType.CameraRoll | TransferContentType.PhotoLibrary;
            this.stPhotos.Location = new Point(0, 390);
            this.stPhotos.Name = "stPhotos";
            this.stPhotos.Size = new Size(221, 26);
            this.stPhotos.TabIndex = 16;
            this.stPhotos.TabStop = false;
            this.stPhotos.Text = "Photos";
            // 
            // stMusic
            // 
            this.stMusic.ContentIcon = "MusicIcon";
            this.stMusic.ContentType = TransferContentType.Music;
            this.stMusic.Location = new Point(0, 416);
            this.stMusic.Name = "stMusic";
            this.stMusic.Size = new Size(221, 26);
            this.stMusic.TabIndex = 17;
            this.stMusic.TabStop = false;
            this.stMusic.Text = "Music";
            // 
            // stVideos
            // 
            this.stVideos.ContentIcon = "VideosIcon";
            this.stVideos.ContentType = TransferContentType.Videos;
            this.stVideos.Location = new Point(0, 442);
            this.stVideos.Name = "stVideos";
            this.stVideos.Size = new Size(221, 26);
            this.stVideos.TabIndex = 18;
            this.stVideos.TabStop = false;
            this.stVideos.Text = "Videos";
            // 
            // lbSelectContent
            // 
            this.lbSelectContent.ContextMenuStrip = this.contentMenu;
            this.lbSelectContent.Dock = DockStyle.Top;
            this.lbSelectContent.DockWithMargin = true;
            this.lbSelectContent.Enabled = false;
            this.lbSelectContent.Location = new Point(16, 11);
            this.lbSelectContent.Margin = new Padding(8, 3, 3, 3);
            this.lbSelectContent.Name = "lbSelectContent";
            this.lbSelectContent.Size = new Size(227, 38);
            this.lbSelectContent.TabStop = true;
            this.lbSelectContent.Text = "Select Contect to Copy:";
            this.lbSelectContent.WordWrap = true;
            this.lbSelectContent.CheckStateChanged += this.lbSelectContent_CheckStateChanged;
            // 
            // btnHome
            // 
            this.btnHome.AutoSize = true;
            this.btnHome.BackgroundSkin = "HomeBtn";
            this.btnHome.ContentLayout = ContentAlignment.MiddleLeft;
            this.btnHome.Font = new Font("Tahoma", 18F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.btnHome.GlyphSkin = "HomeImg";
            this.btnHome.Location = new Point(35, 0);
            this.btnHome.MinimumSize = new Size(0, 40);
            this.btnHome.Name = "btnHome";
            this.btnHome.Size = new Size(213, 40);
            this.btnHome.Text = "Phone to phone Transfer";
            this.btnHome.UseSysBackground = false;
            this.btnHome.Visible = false;
            this.btnHome.Click += this.btnHome_Click;
            // 
            // PhoneTransferMainControl
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackgroundSkin = "MainBakcgroundImage";
            this.GControls.Add(this.rightDevicePanel);
            this.GControls.Add(this.linklbContactUs);
            this.GControls.Add(this.btnCopy);
            this.GControls.Add(this.btnExchange);
            this.GControls.Add(this.plSelectItem);
            this.GControls.Add(this.btnHome);
            this.GControls.Add(this.leftDevicePanel);
            this.Margin = new Padding(2);
            this.Name = "PhoneTransferMainControl";
            this.Size = new Size(1130, 626);
            this.contentMenu.ResumeLayout(false);
            this.rightDevicePanel.ResumeLayout(false);
            this.rightDevicePanel.PerformLayout();
            this.plSelectItem.ResumeLayout(false);
            this.clbStatItems.ResumeLayout(false);
            this.clbStatItems.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
