/*
 * Hosts one mobile device in a connect panel and turns the device's background connection and
 * content-load events into UI-thread calls that subclasses can override. Setting Device runs a
 * platform check through DeviceChanging. If the check passes, it moves every connection event
 * handler from the old device to the new one, drops the transfer task and loader, and starts
 * connecting a device that is offline. LoadStat loads content for the task last returned by
 * GetTransferTask through a nested Loader, which tags each event with itself so that events from a
 * replaced load are ignored. Some load steps pause for user dialogs, and the answers are written
 * back into the event args.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ZALRELIN.UI.Transfer;
using ZALRELIN.UI.MessageBoxes;

using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;

using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Connection
{
    internal class BaseConnectControl : GUserControl, IConnectControl
    {
        /// <summary>
        /// Current device; assigned only in OnDeviceChanged, so its connection events are
        /// subscribed exactly while it is held.
        /// </summary>
        protected IMobileDevice device;

        /// <summary>
        /// Bit mask of platforms a newly assigned device must fall within; OnDeviceChanging applies
        /// it.
        /// </summary>
        private MobilePlatformID platformFilter = MobilePlatformID.All;
        private ConnectAs connectType;

        /// <summary>
        /// App name reported by the last ChangeSmsApp step; cleared when the load completes.
        /// </summary>
        private string smsAppName;

        /// <summary>
        /// Cached by GetTransferTask and cleared on device change; LoadStat loads content for this
        /// task.
        /// </summary>
        protected IMobileDeviceTransferTask transferTask;

        /// <summary>
        /// Wraps the current load task's events; replaced on each LoadStat and dropped on device
        /// change.
        /// </summary>
        private Loader loader;

        private System.ComponentModel.IContainer components;

        public BaseConnectControl()
        {
            InitializeComponent();

            Disposed += OnDisposed;
        }

        void OnDisposed(object sender, EventArgs e)
        {
            // Assigning null through the Device setter takes this control's handlers off the
            // device's connection events once the control is disposed.
            Device = null;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void OnLoadLanguage(EventArgs e)
        {
            base.OnLoadLanguage(e);

            LoadTitles();
        }

        protected virtual void LoadTitles()
        {
            // Any other ConnectAs value leaves Title unchanged.
            switch(connectType)
            {
                case ConnectAs.Source:
                    Title = ML.GetText("INF_PhoneTransferMain_Source", "Source:");
                    break;
                case ConnectAs.Dest:
                    Title = ML.GetText("INF_PhoneTransferMain_Destination", "Destination:");
                    break;
                case ConnectAs.Erase:
                    Title = ML.GetText("INF_EraseMainSource", "Source:");
                    break;
            }
        }

        /// <summary>
        /// Reuses the held task while it is still running and only retargets its destination.
        /// needTypes and options therefore take effect only when a new task is made, that is, when
        /// none is held or the held one has completed.
        /// </summary>
        public IMobileDeviceTransferTask GetTransferTask(IMobileDevice destDevice, TransferContentType needTypes, TransferOptions options)
        {
            if(transferTask == null || transferTask.IsCompleted)
            {
                transferTask = MobileTransferTaskManager.GetTransferTask(device, destDevice, needTypes, options);
            }
            else
            {
                transferTask.DestDevice = destDevice;
            }

            return transferTask;
        }

        public IAsyncTask LoadStat(SyncLoadKind loadKind, TransferLoadContentMode loadContentMode)
        {
            // Detaches the previous loader first, so its late events carry a loader that no longer
            // matches and are dropped.
            if(loader != null)
            {
                loader.UnHandleEvent();
            }

            // OnLoadStat is passed as the completion callback, and the loader below also routes
            // Completed to it; only calls whose sender is the current loader go further.
            var loadTask = MobileTransferLoadManager.LoadContent(this.transferTask, loadKind, loadContentMode, OnLoadStat, null);

            loader = new Loader(this, loadTask);

            loader.HandleEvent();

            // For a load that is still running, asks the manager to replay its latest progress so
            // the UI shows it at once; the replay passes the same sender check as live progress.
            if(!loadTask.IsCompleted)
            {
                MobileTransferLoadManager.FireLastProgressChanged(this.transferTask, OnLoadStatProgressChanged);
            }

            return loadTask;
        }

        void OnLoadStatProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress arriving after the loader reports completion is dropped, so a late update
            // cannot follow the completed result.
            if(sender == loader && !loader.HasCompleted)
            {
                SafeBeginInvoke(new ProgressChangedEventHandler(SafeLoadProgressChanged), new object[] { sender, e });
            }
        }

        void SafeLoadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The queued call may run after the control has been disposed, so it stops here.
            if(IsDisposed || Disposing)
            {
                return;
            }

            OnLoadProgressChanged(e);
        }

        /// <summary>
        /// Runs on the UI thread with live load progress; empty, for subclasses to override.
        /// </summary>
        protected virtual void OnLoadProgressChanged(ProgressChangedEventArgs e)
        {
        }

        void OnLoadStatStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            // Step events are ignored while the control is hidden. Visible ones go through
            // SafeInvoke rather than SafeBeginInvoke, because the handler writes its answer
            // (UserValue or Cancel) into e for the task that raised it.
            if(sender == loader && Visible)
            {
                SafeInvoke(new IAsyncTaskStepEventHandler(SafeLoadStatStepChanged), new object[] { sender, e });
            }
        }

        void SafeLoadStatStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            // Step names not listed here pass through with no answer.
            switch(e.Name)
            {
                case "BackupWillEncrypt":
                    {
                        //iTunes need a password to set backup off
                        string errorText = ML.GetText("INF_Transfer_IOSSMS_BackupEncryptError", "Encypt iPhone backup must be disabled before transfer SMS.");
                        string skipText = ML.GetText("INF_CancelRetryError", "Skip the process may cause the failure of data transferring.");
                        using(var f = new PasswordMessageForm(errorText + Environment.NewLine + skipText, ML.GetText("INF_Message", "Information"), MessageBoxIcon.Information))
                        {
                            // OK hands the typed password back through e.UserValue; any other
                            // result sets e.Cancel.
                            if(f.ShowSheetDialog(this) == DialogResult.OK)
                            {
                                e.UserValue = f.Input;
                            }
                            else
                            {
                                e.Cancel = true;
                            }
                        }
                    }
                    break;
                case "ChangeBackupPassword":
                    {
                        // Only an Error status shows a message; other statuses pass silently.
                        if(e.Status == TaskCompletedStatus.Error)
                        {
                            SkinMessageBox.ShowSheet(this, ML.GetText("INF_iTunesRemovePasswordError"), ML.GetText("INF_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error, "");
                        }
                    }
                    break;
                case "ChangeSmsApp":
                    {
                        //android 4.4 sms permission
                        smsAppName = e.ValueName;

                        DialogResult result;
                        // When the reported app is not "com.android.renvatec", the user is asked to
                        // make this tool the default SMS app. Otherwise the user is asked to
                        // restore the original app. Declining cancels the whole load task.
                        if(smsAppName != "com.android.renvatec")
                        {
                            result = ShowSetDefaultSMSMessageBox();
                        }
                        else
                        {
                            result = ShowRestoreDefaultSMSMessageBox();
                        }

                        if(result != DialogResult.OK)
                        {
                            e.Task.Cancel();
                        }
                    }
                    break;
            }
        }

        private DialogResult ShowSetDefaultSMSMessageBox()
        {
            string content = ML.GetText("INF_NeedSetSmsApp", "Android 4.4 KitKat must set MobileGo as default sms app to transfer SMS.");
            // Localized text may contain a literal backslash-n pair, which is turned into a real
            // line break here.
            return SkinMessageBox.ShowSheet(this, content.Replace("\\n", "\n"), ML.GetText("INF_Message", "Information"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information, "");
        }

        private DialogResult ShowRestoreDefaultSMSMessageBox()
        {
            string content = ML.GetText("INF_NeedRestoreSmsApp", "Please restore default sms app to original.");
            return SkinMessageBox.ShowSheet(this, content.Replace("\\n", "\n"), ML.GetText("INF_Message", "Information"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information, "");
        }

        void OnLoadStat(object sender, SyncCompletedEventArgs e)
        {
            if(sender == loader)
            {
                // Clears the SMS app name on the raising thread before marshaling the completion
                // to the UI.
                smsAppName = null;

                SafeBeginInvoke(new SyncCompletedHandler(SafeOnLoadStat), new object[] { sender, e });
            }
        }

        void SafeOnLoadStat(object sender, SyncCompletedEventArgs e)
        {
            OnLoadStat(e);
        }

        protected virtual void OnLoadStat(SyncCompletedEventArgs e)
        {
            // Copies the delegate first, so a handler removed between the null check and the call
            // cannot cause a null invocation.
            var temp = this.StatLoaded;
            if(temp != null)
            {
                temp(this, e);
            }
        }

        public virtual void OnDeviceInserted(IMobileDevice device)
        {
        }

        public virtual void OnDeviceRemoved(IMobileDevice device)
        {
        }

        /// <summary>
        /// Order matters here. The old task and loader are dropped first, so no late event touches
        /// state meant for the new device. The old device's handlers come off before the field
        /// changes. The new device's handlers go on before DeviceChanged fires and connecting
        /// starts.
        /// </summary>
        protected virtual void OnDeviceChanged(IMobileDevice oldDevice, IMobileDevice newDevice)
        {
            this.transferTask = null;

            if(this.loader != null)
            {
                this.loader.UnHandleEvent();

                this.loader = null;
            }

            if(oldDevice != null)
            {
                oldDevice.Connection.Connected -= OnDeviceConnected;
                oldDevice.Connection.DisConnected -= OnDeviceDisConnected;

                oldDevice.Connection.BeginConnected -= OnBeginConnect;
                oldDevice.Connection.EndConnected -= OnEndConnected;
                oldDevice.Connection.ConnectStepChanged -= OnConnectStepChanged;
                // DeviceInfo.Changed is subscribed only when DeviceInfo exists at the time of the
                // swap, and unsubscribed under the same test.
                if(oldDevice.Connection.DeviceInfo != null)
                {
                    oldDevice.Connection.DeviceInfo.Changed -= OnDeviceInfoChanged;
                }
                oldDevice.Connection.ConnectCompleted -= OnConnectCompleted;
            }

            // Pumps pending UI messages, so calls already posted by the old device's handlers run
            // while device still refers to the old device.
            Application.DoEvents();

            device = newDevice;

            if(newDevice != null)
            {
                newDevice.Connection.Connected += OnDeviceConnected;
                newDevice.Connection.DisConnected += OnDeviceDisConnected;

                newDevice.Connection.BeginConnected += OnBeginConnect;
                newDevice.Connection.EndConnected += OnEndConnected;
                newDevice.Connection.ConnectStepChanged += OnConnectStepChanged;
                if(newDevice.Connection.DeviceInfo != null)
                {
                    newDevice.Connection.DeviceInfo.Changed += OnDeviceInfoChanged;
                }
                newDevice.Connection.ConnectCompleted += OnConnectCompleted;

                LoadTitles();
            }

            // An empty slot gets the ConnectBK(1) background and a filled one gets ConnectBK(0).
            SkinHighlight = device == null;

            // Raising DeviceChanged also starts connecting a new device that is offline;
            // OnGetDevice runs after that.
            OnDeviceChanged(new DeviceChangedEventArgs(oldDevice, newDevice));

            if(newDevice != null)
            {
                OnGetDevice(newDevice);
            }
        }

        protected virtual void OnGetDevice(IMobileDevice device)
        {
        }

        void OnConnectCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Each forwarder below marshals a background connection event onto the UI thread and
            // calls the overridable hook of the same name.
            this.SafeBeginInvoke(new MethodInvoker(() =>
                {
                    OnConnectCompleted(e);
                }));
        }

        void OnBeginConnect(object sender, DeviceConnectingEventArgs e)
        {
            // Hooks the connect task's progress on the raising thread before marshaling, so
            // progress raised while the UI call is still queued is not missed.
            e.Task.ProgressChanged += OnConnectProgressChanged;

            this.SafeBeginInvoke(new MethodInvoker(() =>
                {
                    OnBeginConnect(e);
                }));
        }

        void OnEndConnected(object sender, DeviceConnectingEventArgs e)
        {
            this.SafeBeginInvoke(new MethodInvoker(() =>
                {
                    OnEndConnected(e);
                }));
        }

        void OnConnectProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.SafeBeginInvoke(new MethodInvoker(() =>
                {
                    OnConnectProgressChanged(e);
                }));
        }

        void OnConnectStepChanged(object sender, ConnectionStepChangedEventArgs e)
        {
            if(Visible)
            {
                this.SafeBeginInvoke(new MethodInvoker(() =>
                    {
                        // Checked on the UI thread, so a step from a task cancelled while the call
                        // was queued is skipped; a step with no task always passes.
                        if(e.Task == null || !e.Task.IsCancelled)
                        {
                            OnConnectStepChanged(e);
                        }
                    }));
            }
        }

        void OnDeviceInfoChanged(object sender, EventArgs e)
        {
            this.SafeBeginInvoke(new MethodInvoker(() =>
                {
                    OnDeviceInfoChanged(e);
                }));
        }

        void OnDeviceConnected(object sender, EventArgs e)
        {
            this.SafeBeginInvoke(new MethodInvoker(() =>
                {
                    OnDeviceConnected(e);
                }));
        }

        void OnDeviceDisConnected(object sender, EventArgs e)
        {
            this.SafeBeginInvoke(new MethodInvoker(() =>
                {
                    OnDeviceDisConnected(e);
                }));
        }

        protected virtual void OnBeginConnect(DeviceConnectingEventArgs e)
        {
        }

        protected virtual void OnEndConnected(DeviceConnectingEventArgs e)
        {
        }

        protected virtual void OnConnectCompleted(SyncCompletedEventArgs e)
        {
        }

        protected virtual void OnConnectProgressChanged(ProgressChangedEventArgs e)
        {
        }

        protected virtual void OnConnectStepChanged(ConnectionStepChangedEventArgs e)
        {
        }

        protected virtual void OnDeviceInfoChanged(EventArgs e)
        {
        }

        protected virtual void OnDeviceConnected(EventArgs e)
        {
            var temp = DeviceConnected;
            if(temp != null)
            {
                temp(this, e);
            }
        }

        protected virtual void OnDeviceDisConnected(EventArgs e)
        {
            var temp = DeviceDisConnected;
            if(temp != null)
            {
                temp(this, e);
            }
        }

        protected virtual void OnDeviceChanging(DeviceChangingEventArgs e)
        {
            // Detaching (a null new device) is always accepted. A new device is accepted only when
            // every bit of its OSPlatform is also set in PlatformFilter. For example, with filter
            // bits 011, platform 010 passes (010 & 011 = 010), but 110 fails (110 & 011 = 010).
            // DeviceChanging subscribers run afterwards and may overwrite CanChange.
            e.CanChange = e.NewDevice == null || (e.NewDevice != null && (e.NewDevice.DeviceInfo.OSPlatform & this.PlatformFilter) == e.NewDevice.DeviceInfo.OSPlatform);

            var temp = DeviceChanging;
            if(temp != null)
            {
                temp(this, e);
            }
        }

        protected virtual void OnDeviceChanged(DeviceChangedEventArgs e)
        {
            var temp = DeviceChanged;
            if(temp != null)
            {
                temp(this, e);
            }

            // Only an offline device triggers BeginConnect; an online one keeps its current
            // connection.
            if(e.NewDevice != null && !e.NewDevice.Connection.IsOnline)
            {
                DeviceConnectionHelper.BeginConnect(e.NewDevice.Connection);
            }

        }

        protected virtual void OnConnectAsChanged(EventArgs e)
        {

        }

        protected virtual void OnDeviceGuide(EventArgs e)
        {
            var temp = DeviceGuide;
            if(temp != null)
            {
                temp(this, e);
            }
        }

        [System.ComponentModel.Browsable(false)]
        string PhoneName
        {
            get
            {
                // Empty when there is no device or its connection has no DeviceInfo yet.
                if(this.device != null && this.device.Connection.DeviceInfo != null)
                {
                    return this.device.Connection.DeviceInfo.DisplayName;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual string Title { get; set; }

        [System.ComponentModel.Browsable(false)]
        protected virtual bool SkinHighlight
        {
            set
            {
                if(value)
                {
                    this.BackgroundSkin = "ConnectBK(1)";
                }
                else
                {
                    this.BackgroundSkin = "ConnectBK(0)";
                }

            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual ConnectAs ConnectAs
        {
            get { return connectType; }
            set
            {
                // Only a real change runs the hook and reloads the titles.
                if(value != connectType)
                {
                    connectType = value;
                    OnConnectAsChanged(EventArgs.Empty);

                    LoadTitles();
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual MobilePlatformID PlatformFilter
        {
            get { return platformFilter; }
            set
            {
                // Changing the filter does not re-check a device that is already held.
                if(value != platformFilter)
                {
                    platformFilter = value;
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual IMobileDevice Device
        {
            get { return device; }
            set
            {
                // Reassigning the same device does nothing; otherwise the switch happens only if
                // DeviceChanging leaves CanChange true.
                if(value != device)
                {
                    var deviceTemp = device;

                    var e = new DeviceChangingEventArgs(deviceTemp, value);
                    OnDeviceChanging(e);

                    if(e.CanChange)
                    {
                        OnDeviceChanged(deviceTemp, value);
                    }
                }
            }
        }

        public event EventHandler DeviceConnected;
        public event EventHandler DeviceDisConnected;
        public event DeviceChangingEventHandler DeviceChanging;
        public event DeviceChangedEventHandler DeviceChanged;
        public event SyncCompletedHandler StatLoaded;
        public event EventHandler DeviceGuide;

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "BaseConnectControl";
            this.Size = new System.Drawing.Size(300, 524);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Binds one load task to its owner and forwards the task's progress, step and completion
        /// events with itself as sender; the owner uses that sender to tell the current load's
        /// events from those of a replaced load.
        /// </summary>
        class Loader
        {
            BaseConnectControl owner;
            IAsyncTask loadTask;
            bool hasCompleted;

            public Loader(BaseConnectControl owner, IAsyncTask loadTask)
            {
                this.owner = owner;
                this.loadTask = loadTask;
            }

            public void UnHandleEvent()
            {
                if(this.loadTask != null)
                {
                    var task = this.loadTask;

                    // Clearing the fields makes a second UnHandleEvent harmless and stops any
                    // event already in flight from reaching the owner.
                    this.loadTask = null;
                    task.ProgressChanged -= OnLoadProgress;
                    task.StepChanged -= OnLoadStepChanged;
                    task.Completed -= OnLoadCompleted;
                }

                this.owner = null;
            }

            public void HandleEvent()
            {
                if(this.loadTask != null)
                {
                    this.loadTask.ProgressChanged += OnLoadProgress;
                    this.loadTask.StepChanged += OnLoadStepChanged;
                    this.loadTask.Completed += OnLoadCompleted;
                }
            }

            void OnLoadProgress(object sender, ProgressChangedEventArgs e)
            {
                if(owner != null)
                {
                    owner.OnLoadStatProgressChanged(this, e);
                }
            }

            void OnLoadStepChanged(object sender, IAsyncTaskStepEventArgs e)
            {
                if(owner != null)
                {
                    owner.OnLoadStatStepChanged(this, e);
                }
            }

            void OnLoadCompleted(object sender, SyncCompletedEventArgs e)
            {
                // Set even after detachment, so HasCompleted reflects the task whether or not an
                // owner is attached.
                this.hasCompleted = true;

                if(owner != null)
                {
                    owner.OnLoadStat(this, e);
                }
            }

            public bool HasCompleted
            {
                get { return hasCompleted; }
            }
        }
    }
}
