/*
 * Shows the connection panel for one phone slot: a welcome page while no device is set, and a
 * connect page that shows progress, errors, a connected mark or data loading. Events from the base
 * class drive it, such as device change, begin and end of a connect, connect steps, progress and
 * load progress. Each handler ends in ShowPage, which records currentPage and sets which controls
 * are visible for that state. Later events read currentPage to decide whether to switch. Step
 * events open per-device prompts, each guarded by the connection's TipStatus. CloseAllPopupForm
 * closes those prompts when an attempt ends or the device goes away.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Forms;
using DORLAVIO.Localization;
using System.ComponentModel;
using ZALRELIN.Common;
using ZALRELIN.UI.MessageBoxes;
using ZALRELIN.Device;
using System.Reflection;
using ZALRELIN.Device.Management;
using ZALRELIN.UI.Properties;
using static ZALRELIN.Addins.AddinClient;

namespace ZALRELIN.UI.Connection
{
    /// <summary>
    /// Builds on BaseConnectControl. It reads the base class's device field, ConnectAs,
    /// PlatformFilter, Title and ContainerHandle, and overrides its event hooks. When each hook
    /// runs is decided by the base class.
    /// </summary>
    internal class ConnectControl : BaseConnectControl
    {
        #region ConnectionPageType enum
        /// <summary>
        /// States of the panel. Welcome shows one of the two welcome pages. Every other state uses
        /// connectPage and differs only in which of its controls are visible.
        /// </summary>
        private enum ConnectionPageType
        {
            Welcome,
            Connecting,
            Info,
            Error,
            Loading,
            Loaded
        }
        #endregion

        /// <summary>
        /// Last state passed to ShowPage. The constructor starts it at Welcome. OnConnectAsChanged,
        /// OnBeginConnect, OnLoadProgressChanged and the hint click all read it.
        /// </summary>
        private ConnectionPageType currentPage;
        /// <summary>
        /// Set to an empty string by LoadDefaultDeviceImage.
        /// </summary>
        private string largeIconUrl;
        /// <summary>
        /// Skin name of prgConnect, captured in OnLoadLanguage.
        /// </summary>
        private string saveProgressSkin;
        /// <summary>
        /// True after the last attempt ended cancelled. OnEndConnected sets it back to false for
        /// any attempt that was not cancelled.
        /// </summary>
        private bool connectCancelled;

        /// <summary>
        /// Owns deviceMenu, which is created with it in InitializeComponent, and is disposed in
        /// Dispose.
        /// </summary>
        private IContainer components;
        private GLabel lbPhoneName;
        private ContextMenuStrip deviceMenu;
        private GWizardControl pages;
        private GWizardPage welcomePage;
        private GWizardPage connectPage;
        private GButton btnCancel;
        private GButton btnReConnect;
        private GLabel lbConnectingHint;
        private GImage imgPhone;
        private GLabel lbConnectHint;
        private GImage imgDefPhone;
        private GProgressBar prgConnect;
        private GImage imgDeviceGlyp;
        private ToolStripMenuItem miChangeAnother;
        private GImage imgLoading;
        private GButton btnShowPhones;
        private GLinkLabel lnkGuide;
        private GLabel lbConnected;
        private GImage imgConnected;
        private GLabel labLoading;
        private GLabel labLoadRemaining;
        private GProgressBar pbLoad;
        private GWizardPage newWelcomePage;
        private GLinkLabel lkBackupGuide;
        private GLinkLabel lnkGuide2;
        private GLabel lbConnectHint2;
        private GImage imgRightDevice;
        private GImage gImage1;

        #region ConnectControl Constructor
        /// <summary>
        /// The controls must exist before ShowPage runs, because ShowPage sets pages.ActivePage and
        /// reads ConnectAs to choose the welcome page.
        /// </summary>
        public ConnectControl()
        {
            InitializeComponent();

            //Set first page as current
            ShowPage(ConnectionPageType.Welcome);

            // Removes the designer item miChangeAnother. DeviceMenu_Opening clears and refills the
            // list each time it opens.
            deviceMenu.Items.Clear();

            // Goes through the overriding setter below. With true, it selects the highlighted
            // phone skin and makes lnkGuide visible.
            SkinHighlight = true;
        }
        #endregion

        #region OnLoad & OnLoadLanguage
        /// <summary>
        /// Fires loading events and do other load actions.
        /// The OnLoad method is called when a control is created,
        /// and is typically used to initialize the control and load data.
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnLoad(EventArgs e)
        {
            // The base load runs first, so anything it sets up is in place before the button state
            // is decided.
            base.OnLoad(e);

            if (!DesignMode)
            {
                // Device enumeration is skipped in the designer. The phone list button is useful
                // only with two or more supported devices.
                btnShowPhones.Enabled = GetSupportDeviceCount() > 1;
            }
        }

        /// <summary>
        /// The base class applies the localized texts first. The lines below then replace or adjust
        /// specific controls.
        /// </summary>
        protected override void OnLoadLanguage(EventArgs e)
        {
            base.OnLoadLanguage(e);

            btnReConnect.Text = ML.GetText("INF_Retry", "Retry");
            lbConnected.Text = ML.GetText("INF_PhoneTransfer_Connected_Hint", "Connected");

            // Fonts are rebuilt as bold after the language is applied.
            lbPhoneName.Font = new Font(lbPhoneName.Font, FontStyle.Bold);
            lbConnectingHint.Font = new Font(lbConnectingHint.Font, FontStyle.Bold);
            lbConnected.Font = new Font(lbConnected.Font, FontStyle.Bold);

            // The progress bar skin is saved here, after language loading.
            saveProgressSkin = prgConnect.SkinName;

            // Runs after lbConnected has its text and bold font, because the check mark position
            // is computed from the label's preferred width, which depends on both.
            RealighConnectedImage();

            if (connectCancelled)
            {
                lbConnectingHint.Text = ML.GetText("TaskState.Cancelled", "Connection Cancelled");
            }

            // Set here only. OnLoadProgressChanged shows this label but never changes its text.
            labLoading.Text = ML.GetText("INF_PhoneTransferMain_ReadingData", "Reading data...");

            // Both welcome pages share the guide link text.
            lnkGuide2.Text = lnkGuide.Text;

            // The clickable part of the localized text is marked with <a> tags and the ampersand
            // is escaped as &amp;. A click on the link goes to lkBackupGuide_LinkClicked.
            lkBackupGuide.Text = ML.GetText("MTS_BRGuide", "Back up phone data. Then restore local, iTunes, or iCloud backup data to a new phone. Go to <a>Backup &amp; Restore</a>.");
        }
        #endregion

        #region OnDeviceInserted & OnDeviceRemoved
        public override void OnDeviceInserted(IMobileDevice device)
        {
            base.OnDeviceInserted(device);

            // Recounted on every insert and removal so the button follows the attached devices.
            btnShowPhones.Enabled = GetSupportDeviceCount() > 1;

        }

        public override void OnDeviceRemoved(IMobileDevice device)
        {
            base.OnDeviceRemoved(device);

            btnShowPhones.Enabled = GetSupportDeviceCount() > 1;
        }
        #endregion

        #region ShowPage & HideGuide
        /// <summary>
        /// Only the Welcome and Loading states react to a role change. Connecting, Info, Loaded and
        /// Error keep their page and controls.
        /// </summary>
        protected override void OnConnectAsChanged(EventArgs e)
        {
            base.OnConnectAsChanged(e);

            switch (currentPage)
            {
                case ConnectionPageType.Welcome:
                    ShowPage(ConnectionPageType.Welcome);
                    break;
                case ConnectionPageType.Loading:
                    // The welcome page depends on ConnectAs, so it is chosen again. Loading
                    // progress is shown only for Source, so a change to Dest during loading moves
                    // to Info.
                    if (ConnectAs == ConnectAs.Dest)
                    {
                        ShowPage(ConnectionPageType.Info);
                    }
                    break;
            }
        }

        /// <summary>
        /// currentPage is set first, so any handler that runs afterwards sees the new state.
        /// Connecting, Info, Loaded and Error each switch to connectPage and set the visibility of
        /// the connect and retry controls. Loading only hides those controls and leaves the load
        /// widgets to OnLoadProgressChanged.
        /// </summary>
        private void ShowPage(ConnectionPageType page)
        {
            currentPage = page;
            switch (page)
            {
                case ConnectionPageType.Welcome:

                    // Source uses the classic welcome page; Dest and Erase use the page with the
                    // backup link.
                    if(ConnectAs == ConnectAs.Source)
                    {
                        pages.ActivePage = welcomePage;
                    }
                    else
                    {
                        pages.ActivePage = newWelcomePage;
                    }


                    break;
                // LoadDeviceImageSkin reads device.Connection without a null check, so this state
                // needs a device to be set.
                case ConnectionPageType.Connecting:
                    pages.ActivePage = connectPage;
                    // Progress restarts from zero for each attempt.
                    prgConnect.Value = 0;
                    prgConnect.Style = ProgressBarStyle.Blocks;
                    LoadDeviceImageSkin();
                    lbConnectingHint.Text = ML.GetText("INF_PhoneTransfer_Connecting_Hint", "Connecting...");
                    // Color.Empty returns the hint to its default colour, which undoes the red set
                    // by the Error state.
                    lbConnectingHint.ForeColor = Color.Empty;
                    // Replaces the underline set by the Error state with bold.
                    lbConnectingHint.Font = new Font(lbConnectingHint.Font, FontStyle.Bold);
                    lbConnectingHint.Visible = true;
                    labLoading.Hide();
                    labLoadRemaining.Hide();
                    pbLoad.Hide();
                    btnCancel.Enabled = true;
                    btnCancel.Visible = true;
                    btnReConnect.Visible = false;
                    prgConnect.Visible = true;
                    imgConnected.Visible = false;
                    lbConnected.Visible = false;
                    break;
                // Info and Loaded get the same layout. They differ only in the value of
                // currentPage, which OnBeginConnect and OnLoadProgressChanged read.
                case ConnectionPageType.Info:
                case ConnectionPageType.Loaded:
                    pages.ActivePage = connectPage;
                    lbConnectingHint.ForeColor = Color.Empty;
                    lbConnectingHint.Font = new Font(lbConnectingHint.Font, FontStyle.Bold);
                    lbConnectingHint.Visible = false;
                    labLoading.Hide();
                    labLoadRemaining.Hide();
                    pbLoad.Hide();
                    btnCancel.Enabled = false;
                    btnCancel.Visible = false;
                    btnReConnect.Visible = false;
                    prgConnect.Visible = false;
                    // The connected mark is shown only while a device is set.
                    if (device != null)
                    {
                        imgConnected.Visible = true;
                        lbConnected.Visible = true;
                    }
                    break;
                // Retry is the only button visible here, and btnReConnect_Click starts a manual
                // attempt from it. LoadDeviceFailImageSkin reads the device without a check, so
                // this state also needs a device.
                case ConnectionPageType.Error:
                    pages.ActivePage = connectPage;
                    lbConnectingHint.ForeColor = Color.Red;
                    lbConnectingHint.Font = new Font(lbConnectingHint.Font, FontStyle.Underline);
                    lbConnectingHint.Visible = true;
                    LoadDeviceFailImageSkin();
                    labLoading.Hide();
                    labLoadRemaining.Hide();
                    pbLoad.Hide();
                    btnCancel.Enabled = false;
                    btnCancel.Visible = false;
                    btnReConnect.Visible = true;
                    prgConnect.Visible = false;
                    imgConnected.Visible = false;
                    lbConnected.Visible = false;
                    break;
                // Loading keeps the active page and only hides the connect controls. The load
                // widgets are shown by OnLoadProgressChanged.
                case ConnectionPageType.Loading:
                    lbConnectingHint.Visible = false;
                    btnCancel.Enabled = false;
                    btnCancel.Visible = false;
                    btnReConnect.Visible = false;
                    prgConnect.Visible = false;
                    imgConnected.Visible = false;
                    lbConnected.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Hides only the link on welcomePage. lnkGuide2 on newWelcomePage stays as it is. A later
        /// write to SkinHighlight sets lnkGuide.Visible again.
        /// </summary>
        public void HideGuide()
        {
            lnkGuide.Visible = false;
        }
        #endregion

        #region TryConnect & OnConnect
        /// <summary>
        /// Closes the prompts that belong to the current device.
        /// </summary>
        private void CloseAllPopupForm(DialogResult dialogResult)
        {
            CloseAllPopupForm(device, dialogResult);
        }

        /// <summary>
        /// Closes each prompt form type that this class opens for the given device, handing
        /// dialogResult to whatever waits on the form. The device is a parameter so OnDeviceChanged
        /// can close the prompts of the device that was just replaced.
        /// </summary>
        private void CloseAllPopupForm(IMobileDevice device, DialogResult dialogResult)
        {
            SetupAuthForm.CloseCurrent(device, dialogResult);
            OpenUSBDebugForm.CloseCurrent(device, dialogResult);
            SetupSleepForm.CloseCurrent(device, dialogResult);
            iOSAuthForm.CloseCurrent(device, dialogResult);
            ConfirmInstallDaemonForm.CloseCurrent(device, dialogResult);
            RecoveryForm.CloseCurrent(device, dialogResult);
        }
        /// <summary>
        /// Try connect to current device.
        /// </summary>
        public void TryConnectDevice(bool byManual)
        {
            if (device == null)
            {
                return;
            }

            IMobileDevice mobileDevice = device as IMobileDevice;
            // Connected goes straight to the connected handling, and Connecting only shows
            // progress. The other states start a new attempt, except Error, which is retried only
            // when the user asks for it.
            if (mobileDevice.Connection.Status == DeviceConnectionStatus.Connected)
            {
                // TryConnectDevice calls the override directly. That path loads the name and image
                // and shows Info when the device is online.
                OnDeviceConnected(EventArgs.Empty);
            }
            else if(mobileDevice.Connection.Status == DeviceConnectionStatus.Connecting)
            {
                ShowPage(ConnectionPageType.Connecting);
            }
            else if (mobileDevice.Connection.Status != DeviceConnectionStatus.Error || byManual)
            {
                // 显示page
                ShowPage(ConnectionPageType.Connecting);

                // A socket that was closed during auth is retried only on a manual retry, before
                // the new connect starts.
                if (byManual && mobileDevice.Connection.Status == DeviceConnectionStatus.AuthCloseSocket)
                {
                    mobileDevice.Connection.RetryAuth(null, null);
                }
                // StartConnect resets the progress and shows Connecting again after BeginConnect.
                // The ShowPage call above makes the page visible before RetryAuth runs.
                StartConnect();
            }
        }

        /// <summary>
        /// Does nothing when no device is set, so a retry click with no device changes only the
        /// page.
        /// </summary>
        private void StartConnect()
        {
            if (device != null)
            {
                // Reset progress
                prgConnect.Value = 0;
                // The connect runs asynchronously toward the Connected state. The result arrives
                // through OnEndConnected.
                device.Connection.BeginConnect(DeviceConnectionToStatus.Connected, ContainerHandle, ConnectionOptions.None, null, null);

                ShowPage(ConnectionPageType.Connecting);

            }
        }

        /// <summary>
        /// Only error completions are handled, and only for a device whose working mode is DFU or
        /// recovery. For those, RecoveryForm is shown modally with this control as owner.
        /// </summary>
        protected override void OnConnectCompleted(SyncCompletedEventArgs e)
        {
            base.OnConnectCompleted(e);

            // A completion can arrive after the control is disposed; the dialogs below need a live
            // owner.
            if (IsDisposed)
                return;

            if (e.Status == TaskCompletedStatus.Error)
            {
                // Recovery mode
                DialogResult result = DialogResult.None;
                if (device != null)
                {
                    if (device.Connection.DeviceInfo.WorkingMode == DeviceWorkingMode.DFUMode ||
                        device.Connection.DeviceInfo.WorkingMode == DeviceWorkingMode.RecoveryMode)
                    {
                        if (result != DialogResult.OK)
                        {
                            result = RecoveryForm.ShowDialog(this, device);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The percentage goes straight to prgConnect and replaces the 0 set when the attempt
        /// started.
        /// </summary>
        protected override void OnConnectProgressChanged(ProgressChangedEventArgs e)
        {
            base.OnConnectProgressChanged(e);
            prgConnect.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Any state other than Info or Loaded goes straight to Connecting without the disconnect
        /// step.
        /// </summary>
        protected override void OnBeginConnect(DeviceConnectingEventArgs e)
        {
            base.OnBeginConnect(e);

            // If the control was showing a connected state, it first shows the disconnected error.
            // DoEvents lets that repaint before the Connecting page replaces it.
            if (currentPage == ConnectionPageType.Info || currentPage == ConnectionPageType.Loaded)
            {
                OnDeviceDisConnected(e);
                Application.DoEvents();
            }
            ShowPage(ConnectionPageType.Connecting);
        }

        /// <summary>
        /// Runs once per attempt with its final status. Prompts are closed first, then cancellation
        /// is checked, then the status is mapped to a page or message.
        /// </summary>
        protected override void OnEndConnected(DeviceConnectingEventArgs e)
        {
            base.OnEndConnected(e);

            // Open prompts are closed with OK on success and with Cancel on any other outcome, so
            // callers waiting on them see the result.
            if (e.Status == DeviceConnectionStatus.Connected)
                CloseAllPopupForm(DialogResult.OK);
            else
                CloseAllPopupForm(DialogResult.Cancel);

            // Cancellation is checked before the status switch, so a cancelled attempt never falls
            // through to another error reason.
            if (e.Cancelled)
            {
                // Kept so OnLoadLanguage can put back the cancelled text after a language change.
                connectCancelled = true;
                OnConnectError(ConnectFailedReson.cancel);
                lbConnectingHint.Text = ML.GetText("TaskState.Cancelled", "Connection Cancelled");
                return;
            }
            connectCancelled = false;

            // Connect error
            switch (e.Status)
            {
                case ZALRELIN.Device.DeviceConnectionStatus.InstallDriverFailed:
                    OnConnectError(ConnectFailedReson.installDriver);
                    break;
                case ZALRELIN.Device.DeviceConnectionStatus.WaitForDebug:
                    OnConnectError(ConnectFailedReson.debug);
                    break;
                case ZALRELIN.Device.DeviceConnectionStatus.WaitForAuth:
                    OnConnectError(ConnectFailedReson.author);
                    break;
                case ZALRELIN.Device.DeviceConnectionStatus.WaitForPsw:
                    OnConnectError(ConnectFailedReson.password);
                    break;
                case ZALRELIN.Device.DeviceConnectionStatus.NeedTryReplug:
                    OnConnectError(ConnectFailedReson.sleep);
                    break;
                // Ready means the attempt ended without a connection, so it is shown as a cancel.
                case DeviceConnectionStatus.Ready:
                    OnConnectError(ConnectFailedReson.cancel);
                    lbConnectingHint.Text = ML.GetText("TaskState.Cancelled", "Connection Cancelled");
                    break;
                // No error page here. The information sheet is shown at most once per device, and
                // the current page is kept.
                case DeviceConnectionStatus.WaitUnknownSource:
                    ShowUnknownSourcesPage();
                    break;
                case DeviceConnectionStatus.WaitPhoneHaveNoSpace:
                    OnConnectError(ConnectFailedReson.other);
                    lbConnectingHint.Text = ML.GetText("INF_Failed_No_Space", "No enough space");
                    break;
                // The dialog opens after OnConnectError, so the Error page is already in place
                // behind the modal form.
                case DeviceConnectionStatus.InstallDaemonFailed:
                    {
                        OnConnectError(ConnectFailedReson.other);
                        // Show error form
                        ConfirmInstallDaemonForm.ShowDialog(this, device);
                    }
                    break;
                // Success is not an error here. The Info page comes from OnDeviceConnected.
                case DeviceConnectionStatus.Connected:
                    break;
                default:
                    OnConnectError(ConnectFailedReson.other);
                    break;
            }
        }

        /// <summary>
        /// Reasons passed to OnConnectError. They appear only in its log line, by member name.
        /// </summary>
        private enum ConnectFailedReson
        {
            [Obfuscation]
            debug,
            [Obfuscation]
            password,
            [Obfuscation]
            author,
            [Obfuscation]
            sleep,
            [Obfuscation]
            installDriver,
            [Obfuscation]
            other,
            [Obfuscation]
            cancel
        }

        private void OnConnectError(ConnectFailedReson failedReson)
        {
            // Without a device there is no error page to show, so this does nothing.
            if (device == null) return;

            // String.Format writes the reason by its enum name, for example
            // "OnDeviceConnectError:debug".
            Loger.Error(String.Format("OnDeviceConnectError:{0}", failedReson));

            // The text is set before the Error state is shown. Callers that want a more specific
            // message overwrite it after this call returns.
            lbConnectingHint.Text = ML.GetText("INF_PhoneTransfer_ConnectFailed_Hint", "Connection failed");
            ShowPage(ConnectionPageType.Error);
        }

        /// <summary>
        /// Each step either updates the connecting hint or opens a prompt. Modal prompts block this
        /// handler until they close. The connection status is then checked again to decide whether
        /// to cancel the attempt.
        /// </summary>
        protected override void OnConnectStepChanged(ConnectionStepChangedEventArgs e)
        {
            base.OnConnectStepChanged(e);

            IMobileDevice mobileDevice = device;
            // Step events are handled only while the device is offline and the control is
            // parented. Late steps after going online, or while detached, are ignored.
            if (mobileDevice != null && !mobileDevice.Connection.IsOnline && Parent != null)
            {
                switch (e.Step)
                {
                    case ConnectionStep.Init:
                        lbConnectingHint.Text = ML.GetText("TaskState.None", "Waiting");
                        // Close forms
                        OpenUSBDebugForm.CloseCurrent(mobileDevice, DialogResult.Cancel);
                        // At Init the debug prompt closes with Cancel, while the replug prompt
                        // closes with OK.
                        SetupSleepForm.CloseCurrent(mobileDevice, DialogResult.OK);
                        break;
                    case ConnectionStep.SearchDriver:
                        lbConnectingHint.Text = string.Format(ML.GetText("DriverInstallStep.SearchDriver", "Searching {0} driver"), DeviceDisplayName);
                        break;
                    case ConnectionStep.DownloadDriver:
                        lbConnectingHint.Text = string.Format(ML.GetText("DriverInstallStep.DownloadDriver", "Downloading {0} driver"), DeviceDisplayName);
                        break;
                    case ConnectionStep.InstallDriver:
                        lbConnectingHint.Text = string.Format(ML.GetText("DriverInstallStep.InstallDriver", "Installing {0} driver"), DeviceDisplayName);
                        break;
                    case ConnectionStep.Decompress:
                        // The default text has no {0}. string.Format ignores the extra name
                        // argument, so the text stays as it is.
                        lbConnectingHint.Text = string.Format(ML.GetText("DriverInstallStep.Decompress", "Decompressing driver files"), DeviceDisplayName);
                        break;
                    case ConnectionStep.InstallDaemon:
                    case ConnectionStep.InstallBackgroundService:
                        lbConnectingHint.Text = string.Format(ML.GetText("DriverInstallStep.InstallDaemon", "Installing daemon"), DeviceDisplayName);
                        break;
                    case ConnectionStep.LaunchApp:
                    case ConnectionStep.StartApp:
                        lbConnectingHint.Text = string.Format(ML.GetText("DriverInstallStep.InitializeDevice", "Initializing device"), DeviceDisplayName);
                        // Close forms
                        OpenUSBDebugForm.CloseCurrent(mobileDevice, DialogResult.OK);
                        SetupSleepForm.CloseCurrent(mobileDevice, DialogResult.OK);
                        break;
                    case ConnectionStep.WaitForDebug:
                        {
                            // TipStatus is kept on the connection so each prompt is shown only
                            // once per device. Repeated step events for the same step return here
                            // instead of opening a second dialog.
                            if (mobileDevice.Connection.TipStatus == DeviceConnectionTipStatus.WaitForDebugTipShowed)
                                break;
                            mobileDevice.Connection.TipStatus = DeviceConnectionTipStatus.WaitForDebugTipShowed;
                            bool userCancelled = OpenUSBDebugForm.ShowDialog(this, mobileDevice, e.Task) == DialogResult.Cancel;
                            // Cancelling the dialog aborts the connect only while the device is
                            // still waiting for debugging. If the status has already moved on, the
                            // dialog was closed by progress, not by the user.
                            if (userCancelled && mobileDevice.Connection.Status == DeviceConnectionStatus.WaitForDebug)
                                mobileDevice.Connection.CancelConnect();
                        }
                        break;
                    case ConnectionStep.WaitForWpdAuth:
                        {
                            // This step is acted on only for iOS. On iOS the auth form is closed
                            // and the connect attempt is cancelled.
                            if (mobileDevice.DeviceInfo.OSPlatform != MobilePlatformID.iOS)
                                break;

                            SetupAuthForm.CloseCurrent(mobileDevice, DialogResult.Cancel);
                            mobileDevice.Connection.CancelConnect();
                        }
                        break;
                    case ConnectionStep.PhonePrompt:
                        // The guard runs before the window is restored, so a repeated step neither
                        // restores the window nor opens a second prompt.
                        if (mobileDevice.Connection.TipStatus == DeviceConnectionTipStatus.ShowWaitForPhonePromptTip)
                            break;
                        Form mainForm = FindForm();
                        if (mainForm != null)
                        {
                            // Restores a minimised main window so the user can see the prompt that
                            // asks them to act on the phone.
                            if (mainForm.WindowState == FormWindowState.Minimized)
                            {
                                mainForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        // TipStatus is set before the modal dialog opens. A step event raised
                        // while the dialog is up therefore returns at the guard above.
                        mobileDevice.Connection.TipStatus = DeviceConnectionTipStatus.ShowWaitForPhonePromptTip;
                        switch (mobileDevice.DeviceInfo.OSPlatform)
                        {
                            case MobilePlatformID.Android:
                            default:
                                // Android and any other platform get the modal auth form.
                                // Cancelling it aborts the connect only if the device is still in
                                // WaitForAuth.
                                if (SetupAuthForm.ShowDialog(this, mobileDevice) == DialogResult.Cancel)
                                {
                                    if (mobileDevice.Connection.Status == DeviceConnectionStatus.WaitForAuth)
                                    {
                                        mobileDevice.Connection.CancelConnect();
                                    }
                                }
                                break;
                            case MobilePlatformID.iOS:
                                {
                                    // Any earlier iOS prompt is closed first so only one trust
                                    // message is open. The form is shown modeless, so step
                                    // handling carries on.
                                    iOSAuthForm.CloseCurrent(mobileDevice, DialogResult.OK);
                                    string strMsg = string.Format(ML.GetText("INF_MobileTrans_iPhoneAuthorization", "If you want to manage the Apple device with this computer, choose Trust on your {0} to continue."), mobileDevice.DeviceInfo.DisplayName);
                                    iOSAuthForm.Show(this, mobileDevice, strMsg);
                                }
                                break;
                        }
                        break;
                    case ConnectionStep.WaitForPswSet:
                        if (mobileDevice.Connection.TipStatus == DeviceConnectionTipStatus.ShowWaitForPwdTip)
                            break;

                        // Same single-prompt rule for the passcode message as for the trust
                        // message.
                        iOSAuthForm.CloseCurrent(mobileDevice, DialogResult.OK);
                        mobileDevice.Connection.TipStatus = DeviceConnectionTipStatus.ShowWaitForPwdTip;
                        // There is no platform check here, so the passcode message is shown
                        // through iOSAuthForm for every platform.
                        string message = string.Format(ML.GetText("INF_PhoneTransfer_HasPasswordProtected", "MobileTrans could not connect to the phone because it is locked with a passcode. You must enter your passcode on the {0} first."), mobileDevice.DeviceInfo.DisplayName);

                        iOSAuthForm.Show(this, mobileDevice, message);
                        break;
                    case ConnectionStep.WaitRelug:
                        {
                            if (mobileDevice.Connection.TipStatus == DeviceConnectionTipStatus.ShowWaitReplugTip)
                                break;

                            mobileDevice.Connection.TipStatus = DeviceConnectionTipStatus.ShowWaitReplugTip;
                            // The replug hint is set before the modal dialog opens, so it is
                            // already in place behind the dialog.
                            lbConnectingHint.Text = ML.GetText("DriverInstallStep.Replug", "Need replug");
                            SetupSleepForm.ShowDialog(this, mobileDevice);
                            // The connect is cancelled only if the device still needs a replug
                            // after the dialog closes.
                            if (mobileDevice.Connection.Status == DeviceConnectionStatus.NeedTryReplug)
                            {
                                mobileDevice.Connection.CancelConnect();
                            }
                        }
                        break;
                    // Any open prompt closes with OK, and the hint goes back to the generic
                    // connecting text.
                    case ConnectionStep.InstallDaemonSuccess:
                        {
                            lbConnectingHint.Text = ML.GetText("INF_PhoneTransfer_Connecting_Hint", "Connecting...");
                            CloseAllPopupForm(DialogResult.OK);
                        }
                        break;
                    case ConnectionStep.WaitUnknownSource:
                        // The same helper handles the end-of-connect WaitUnknownSource status. Its
                        // TipStatus guard keeps the sheet to one showing for both paths.
                        ShowUnknownSourcesPage();
                        break;
                    case ConnectionStep.ConfirmInstallDaemon:
                        {
                            if (mobileDevice.Connection.TipStatus == DeviceConnectionTipStatus.ConfirmInstallDaemonTipShowed)
                                break;

                            mobileDevice.Connection.TipStatus = DeviceConnectionTipStatus.ConfirmInstallDaemonTipShowed;
                            ConfirmInstallDaemonForm.ShowDialog(this, mobileDevice);
                            // Cancels only if the daemon install is still waiting for confirmation
                            // after the dialog closes.
                            if (mobileDevice.Connection.Status == DeviceConnectionStatus.WaitConfirmInstallDaemon)
                            {
                                mobileDevice.Connection.CancelConnect();
                            }
                        }
                        break;
                    // Only the hint changes. The page stays as it is.
                    case ConnectionStep.InstallDaemonNoSpace:
                        {
                            lbConnectingHint.Text = ML.GetText("INF_Failed_No_Space", "No enough space");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Shows a sheet asking the user to enable unknown sources. TipStatus AllowInstallApp
        /// limits it to one showing per device connection. It reads device without a check, so a
        /// device must be set. The default text has no {0}, so the name argument leaves it
        /// unchanged.
        /// </summary>
        private void ShowUnknownSourcesPage()
        {
            if (device.Connection.TipStatus != DeviceConnectionTipStatus.AllowInstallApp)
            {
                device.Connection.TipStatus = DeviceConnectionTipStatus.AllowInstallApp;
                string msg = string.Format(ML.GetText("INF_IsAllowUnMarketInstal", "To install applications directly from local computer, please check your phone screen and enable \"Unknown sources\" on the phone now."), device.DeviceInfo.DisplayName);

                SkinMessageBox.ShowSheet(this, msg, ML.GetText("INF_Information"), MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// LoadDevice either starts a connect for the new device or shows Welcome when the new
        /// device is null.
        /// </summary>
        protected override void OnDeviceChanged(DeviceChangedEventArgs e)
        {
            // Device state and the page are loaded before the base handler runs.
            LoadDevice();
            base.OnDeviceChanged(e);

            // When the device is removed, prompts still open for the old device are cancelled.
            if (e.NewDevice == null)
            {
                CloseAllPopupForm(e.OldDevice, DialogResult.Cancel);
            }
        }

        /// <summary>
        /// TryConnectDevice calls this directly when the status is already Connected. The device is
        /// read without a null check, and that caller has checked it first.
        /// </summary>
        protected override void OnDeviceConnected(EventArgs e)
        {
            base.OnDeviceConnected(e);

            LoadDeviceInfo();
            LoadDeviceImage();

            // Info is shown only when the device is really online. Otherwise the current page is
            // kept.
            if (device.Connection.IsOnline)
            {
                ShowPage(ConnectionPageType.Info);
            }
        }

        /// <summary>
        /// Also called from OnBeginConnect with its connecting arguments. With no device, the page
        /// is left unchanged.
        /// </summary>
        protected override void OnDeviceDisConnected(EventArgs e)
        {
            base.OnDeviceDisConnected(e);

            if (device != null)
            {
                lbConnectingHint.Text = ML.GetText("INF_DeviceNoConnect", "Device not connected!");
                ShowPage(ConnectionPageType.Error);
            }
        }
        #endregion

        #region LoadDevice & Text
        // Get device display name for ui show.
        public string DeviceDisplayName
        {
            // Returns an empty string when there is no device, so titles and format strings get no
            // name.
            get
            { 
                return device != null ? device.DeviceInfo.DisplayName : string.Empty;
            }
        }

        /// <summary>
        /// Load all values related to device, e.g. image, device information.
        /// </summary>
        private void LoadDevice()
        {
            // The image and info are loaded first, so the connect page shows the new device's
            // picture and name before TryConnectDevice changes the state. With no device, both the
            // image step and the else branch end on Welcome.
            LoadDeviceImage();
            LoadDeviceInfo();

            if (device != null)
            {
                TryConnectDevice(false);
            }
            else
            {
                ShowPage(ConnectionPageType.Welcome);
            }
        }

        /// <summary>
        /// With no device, the tooltip keeps its previous text. LoadTitles still rewrites the
        /// label.
        /// </summary>
        private void LoadDeviceInfo()
        {
            IMobileDevice mobileDevice = device as IMobileDevice;
            if (mobileDevice != null)
            {
                IDeviceInfo deviceInfo = mobileDevice.DeviceInfo;
                lbPhoneName.ToolTip = deviceInfo.DisplayName;

            }

            LoadTitles();
        }

        protected override void LoadTitles()
        {
            base.LoadTitles();

            // The label shows the title followed by the device name. With no device it shows the
            // title and a trailing space.
            lbPhoneName.Text = Title + " " + DeviceDisplayName;

            // For example, with Title "Source:" and a device named "Phone A", the label reads
            // "Source: Phone A". Erase and any unlisted role use the same hint text as Source.
            switch (ConnectAs)
            {
                case ConnectAs.Source:
                    ConnectHint = ML.GetText("INF_PhoneTransfer_WaitForConnect_Hint", "Please connect \r\n a source phone via USB");
                    break;
                case ConnectAs.Dest:
                    ConnectHint = ML.GetText("INF_PhoneTransfer_WaitForDestConnect_Hint", "Please connect \r\n a destionation phone via USB");
                    break;
                case ConnectAs.Erase:
                default:
                    ConnectHint = ML.GetText("INF_PhoneTransfer_WaitForConnect_Hint", "Please connect \r\n a source phone via USB");
                    break;
            }
        }

        /// <summary>
        /// Setting Title shows the title alone. LoadTitles adds the device name the next time it
        /// runs.
        /// </summary>
        public override String Title
        {
            get { return base.Title; }
            set
            {
                base.Title = value;
                lbPhoneName.Text = value;
            }
        }

        public String ConnectHint
        {
            get { return lbConnectHint.Text; }
            // Both welcome pages show the same hint.
            set { lbConnectHint.Text = lbConnectHint2.Text = value; }
        }

        /// <summary>
        /// Highlighted uses skin index 0 for the default phone image. Not highlighted uses index 1
        /// and also sets the background skin to ConnectBK(0).
        /// </summary>
        protected override bool SkinHighlight
        {
            set
            {
                base.SkinHighlight = value;
                if (value)
                {
                    imgDefPhone.SkinName = "imgPhoneConnectPhone(0)";
                }
                else
                {
                    BackgroundSkin = "ConnectBK(0)";
                    imgDefPhone.SkinName = "imgPhoneConnectPhone(1)";
                }
                // The guide link is visible only while the skin is highlighted.
                lnkGuide.Visible = value;
            }
        }
        #endregion

        #region Load device image
        /// <summary>
        /// Load device image for the specific device platform.
        /// </summary>
        private void LoadDeviceImage()
        {
            // With no device there is no picture to show, so the panel falls back to the welcome
            // page.
            if (device != null)
            {
                LoadDeviceImageSkin();
            }
            else
            {
                ShowPage(ConnectionPageType.Welcome);
            }
        }

        private void LoadDeviceImageSkin()
        {
            imgPhone.SizeMode = PictureBoxSizeMode.CenterImage;
            // Needs a non-null device; callers check this first.
            switch (device.Connection.DeviceInfo.OSPlatform)
            {
                case MobilePlatformID.Android:
                    imgPhone.SkinName = "imgAndroidConnected";
                    break;
                case MobilePlatformID.iOS:
                    imgPhone.SkinName = "imgIOSConnected";
                    break;
                case MobilePlatformID.WinPhone:
                    imgPhone.SkinName = "imgWinPhoneConected";
                    break;
                // Any platform not listed uses the Android image.
                default:
                    imgPhone.SkinName = "imgAndroidConnected";
                    break;
            }

        }

        /// <summary>
        /// Same mapping as LoadDeviceImageSkin, but with the failed-connect skins. It also reads
        /// device without a check, which is why the Error state needs a device.
        /// </summary>
        private void LoadDeviceFailImageSkin()
        {
            imgPhone.SizeMode = PictureBoxSizeMode.CenterImage;
            switch (device.Connection.DeviceInfo.OSPlatform)
            {
                case MobilePlatformID.Android:
                    imgPhone.SkinName = "imgAndroidConnectFailed";
                    break;
                case MobilePlatformID.iOS:
                    imgPhone.SkinName = "imgIOSConnectFailed";
                    break;
                case MobilePlatformID.WinPhone:
                    imgPhone.SkinName = "imgWinPhoneConectFailed";
                    break;
                default:
                    imgPhone.SkinName = "imgAndroidConnectFailed";
                    break;
            }

        }

        /// <summary>
        /// Forwards to OnSafeLoadImage through SafeBeginInvoke. The sender and arguments go in an
        /// object array in the same order as the handler's parameters.
        /// </summary>
        private void OnLoadImage(Object sender, SyncCompletedEventArgs e)
        {
            SafeBeginInvoke(new SyncCompletedHandler(OnSafeLoadImage), new Object[] { sender, e });
        }

        /// <summary>
        /// A successful result carries the icon location in SyncObject as a string. An empty
        /// location or any other result falls back to the default image.
        /// </summary>
        private void OnSafeLoadImage(Object sender, SyncCompletedEventArgs e)
        {
            imgLoading.Hide();
            if (e.Status == TaskCompletedStatus.Success)
            {
                string iconLocation = e.SyncObject as string;
                if (!String.IsNullOrEmpty(iconLocation))
                {
                    // Removing before adding keeps exactly one handler, however many icons are
                    // loaded.
                    imgPhone.LoadCompleted -= imgDeviceLoadCompleted;
                    imgPhone.LoadCompleted += imgDeviceLoadCompleted;
                    imgPhone.ImageLocation = iconLocation;
                    // Loads in the background. imgDeviceLoadCompleted then fits the result or
                    // falls back to the default.
                    imgPhone.LoadAsync();
                }
                else
                {
                    LoadDefaultDeviceImage();
                }
            }
            else
            {
                LoadDefaultDeviceImage();
            }
        }

        private void imgDeviceLoadProgress(object sender, ProgressChangedEventArgs e)
        {
            // Integer division rounds down. For example, 99 percent of 12 frames gives 1188 / 100
            // = 11.
            int count = imgLoading.AnimateFrameCount;
            if (count > 1)
            {
                // Maps load progress onto an animation frame. For example, 50 percent of a
                // 12-frame animation gives frame 6. A single-frame image is left alone, since
                // there is nothing to step through.
                imgLoading.AnimateFrame = (e.ProgressPercentage * count) / 100;
            }
        }

        /// <summary>
        /// Needs imgPhone.Image to be set. Both callers either check it or have just assigned it.
        /// </summary>
        private void AutoFitPhoneImage()
        {
            Size sz = imgPhone.Image.Size;

            // The image size is scaled from 96 DPI to the screen DPI before it is compared with
            // the box. For example, a 176 px wide image at 144 DPI becomes 176 * 144 / 96 = 264
            // px, which no longer fits a 176 px box and so switches to Zoom.
            sz.Width = (int)Math.Round(sz.Width * SkinUtils.PixelsPerInch / 96d);
            sz.Height = (int)Math.Round(sz.Height * SkinUtils.PixelsPerInch / 96d);
            // Images that fit are centred at their own size rather than stretched. Only images
            // that are too big are shrunk with Zoom.
            if (sz.Width <= imgPhone.Width && sz.Height <= imgPhone.Height)
            {
                // Center display
                imgPhone.SizeMode = PictureBoxSizeMode.CenterImage;
            }
            else
            {
                imgPhone.SizeMode = PictureBoxSizeMode.Zoom;
            }
        }

        /// <summary>
        /// A cancelled load changes nothing here. LoadDefaultDeviceImage is the path that cancels,
        /// and it sets the image itself.
        /// </summary>
        private void imgDeviceLoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            imgLoading.Hide();
            if (!e.Cancelled)
            {
                // A finished load with no image or with an error is treated like a failed icon
                // result and gets the default image.
                if (imgPhone.Image != null && e.Error == null)
                {
                    AutoFitPhoneImage();
                }
                else
                {
                    LoadDefaultDeviceImage();
                }
            }
        }

        /// <summary>
        /// Shows a platform glyph only for Android and Symbian. Any other platform, or no device,
        /// hides it.
        /// </summary>
        private void LoadDeviceGlyph()
        {
            if (device != null)
            {
                switch (device.DeviceInfo.OSPlatform)
                {
                    case MobilePlatformID.Android:
                        imgDeviceGlyp.Visible = true;
                        imgDeviceGlyp.SkinName = "imgAndroidDefaultPhone";
                        break;
                    case MobilePlatformID.Symbian:
                        imgDeviceGlyp.Visible = true;
                        imgDeviceGlyp.SkinName = "imgSymbianDefaultPhone";
                        break;
                    default:
                        imgDeviceGlyp.Visible = false;
                        break;
                }
            }
            else
            {
                imgDeviceGlyp.Visible = false;
            }
        }

        private Image GetDefaultDeviceImage()
        {
            // iOS, Android, Symbian and WinPhone get their own image. Any other platform, or no
            // device, gets the generic phone image.
            Image image = device != null ?
                device.DeviceInfo.OSPlatform == MobilePlatformID.iOS ? Resources.DefaultIOS :
                device.DeviceInfo.OSPlatform == MobilePlatformID.Android ? Resources.DefaultAndroid :
                device.DeviceInfo.OSPlatform == MobilePlatformID.Symbian ? Resources.DefaultSymbian :
                device.DeviceInfo.OSPlatform == MobilePlatformID.WinPhone ? Resources.DefaultWindowPhone : Resources.DefaultPhone
                : Resources.DefaultPhone;
            return image;
        }

        private void LoadDefaultDeviceImage()
        {
            // Cancels any pending async load and detaches its handler, so a late completion cannot
            // replace the default image.
            largeIconUrl = String.Empty;
            imgLoading.Hide();
            imgPhone.CancelAsync();
            imgPhone.ImageLocation = String.Empty;
            imgPhone.LoadCompleted -= imgDeviceLoadCompleted;
            imgPhone.Image = GetDefaultDeviceImage();
            // The default image is fitted the same way as a loaded one, so a large resource is
            // zoomed and a small one is centred.
            AutoFitPhoneImage();
        }
        #endregion

        #region OnLoadProgressChanged & OnLoadStat
        protected override void OnLoadProgressChanged(ProgressChangedEventArgs e)
        {
            base.OnLoadProgressChanged(e);

            // Load progress is shown only when connected as Source.
            if (ConnectAs == ConnectAs.Source)
            {
                //show remaining
                if (currentPage != ConnectionPageType.Loading)
                {
                    // ShowPage is called only on the first event of a load. Later events just
                    // update the bar and the text.
                    ShowPage(ConnectionPageType.Loading);
                }
                // Set on every event, even before an estimate is available.
                pbLoad.Value = e.ProgressPercentage;
                CancelableProgressChangedEventArgs ce = e as CancelableProgressChangedEventArgs;
                if (ce != null)
                {
                    TimeSpan remaining = ce.RemainingTime;
                    // TimeSpan.MaxValue marks an unknown remaining time. The load widgets stay
                    // hidden until an estimate exists.
                    if (remaining < TimeSpan.MaxValue)
                    {
                        labLoading.Show();
                        pbLoad.Show();
                        labLoadRemaining.Visible = true;
                        // CommonUtil.ToRemainingString formats the span for the {0} in the
                        // localized text.
                        labLoadRemaining.Text = string.Format(ML.GetText("INF_RemainingTime", "Remaining time: {0}"), CommonUtil.ToRemainingString(remaining));
                    }
                }
            }
        }

        /// <summary>
        /// Ends loading by switching to Loaded, which hides the load widgets and shows the
        /// connected mark when a device is set.
        /// </summary>
        protected override void OnLoadStat(SyncCompletedEventArgs e)
        {
            base.OnLoadStat(e);

            if (device != null)
            {
                ShowPage(ConnectionPageType.Loaded);
            }
        }
        #endregion

        #region DeviceMenu Control
        /// <summary>
        /// Iterates under the collection's SyncRoot lock. For example, with a filter holding the
        /// Android and iOS flags, an Android device and an iOS device give 2 and a Symbian device
        /// adds nothing.
        /// </summary>
        private int GetSupportDeviceCount()
        {
            int result = 0;
            lock (DeviceManager.Devices.SyncRoot)
            {
                foreach (IMobileDevice nextDevice in DeviceManager.Devices)
                {
                    MobilePlatformID deviceOsPlatform = nextDevice.DeviceInfo.OSPlatform;
                    // Bit test: a device counts only if every flag of its platform is also set in
                    // PlatformFilter.
                    if ((deviceOsPlatform & PlatformFilter) == deviceOsPlatform)
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        private void btnReConnect_Click(object sender, EventArgs e)
        {
            // Shows progress at once; TryConnectDevice(true) also retries from the Error state.
            ShowPage(ConnectionPageType.Connecting);
            TryConnectDevice(true);
        }

        /// <summary>
        /// Cancels the running attempt, then shows the Error page with the cancelled text at once
        /// instead of waiting for OnEndConnected. Without a device, only the text is set, because
        /// OnConnectError returns early.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (device != null)
            {
                IMobileDevice mobileDevice = device as IMobileDevice;
                mobileDevice.Connection.CancelConnect();
            }
            OnConnectError(ConnectFailedReson.cancel);
            lbConnectingHint.Text = lbConnectingHint.Text = ML.GetText("TaskState.Cancelled", "Connection Cancelled");
        }
        #endregion

        #region RealignConnectedImage
        private void RealighConnectedImage()
        {
            int width = lbConnected.PreferredSize.Width;
            // Places the check mark just left of the centred label text, with a 4 px gap. For
            // example, with Left 34, Width 248, text width 80 and a 16 px icon, Left = 34 + (248 -
            // 80) / 2 - 16 - 4 = 98.
            imgConnected.Left = lbConnected.Left + (lbConnected.Width - width) / 2 - imgConnected.Width - 4;
        }

        /// <summary>
        /// Keeps the check mark aligned whenever the label text changes.
        /// </summary>
        private void lbConnected_TextChanged(object sender, EventArgs e)
        {
            RealighConnectedImage();
        }
        #endregion

        #region Click & MouseClick Event
        private void lbConnetingHint_Click(object sender, EventArgs e)
        {
            // The hint opens error help only on the Error page, where it is drawn red and
            // underlined.
            if (currentPage == ConnectionPageType.Error)
            {
                PhoneTransferConnectErrorForm.ShowDialog(this, device.DeviceInfo.OSPlatform);
            }
        }

        private void DeviceMenu_Opening(object sender, CancelEventArgs e)
        {
            // The menu is shown only when more than one device is attached, a device is selected,
            // and that device is not in PhoneTransfer mode. Otherwise the call returns and the
            // menu stays as it is.
            if (DeviceManager.Devices.Count <= 1 || device == null || device != null && device.Connection.Mode == DeviceConnectionMode.PhoneTransfer)
            {
                return;
            }
            deviceMenu.Items.Clear();
            deviceMenu.Font = lbPhoneName.Font;
            deviceMenu.ForeColor = lbPhoneName.ForeColor;
            // Items are the name label height minus 10 px tall and the control width minus 25 px
            // wide. Minimum and maximum sizes are both set, so the menu is exactly that wide. For
            // example, a 300 px control with a 42 px label gives items 275 by 32.
            int devMenuPadding = 10;
            int itemHeight = lbPhoneName.Height - devMenuPadding;
            int itemWidth = Width - 25;
            deviceMenu.MinimumSize = new Size(itemWidth, 0);
            deviceMenu.MaximumSize = new Size(itemWidth, 0);

            int devCount = 0;
            lock (DeviceManager.Devices.SyncRoot)
            {
                foreach (IMobileDevice nextDevice in DeviceManager.Devices)
                {
                    MobilePlatformID deviceOsPlatform = nextDevice.DeviceInfo.OSPlatform;
                    // The current device is left out, so the list holds only devices the user can
                    // switch to.
                    if (nextDevice != device && (deviceOsPlatform & PlatformFilter) == deviceOsPlatform)
                    {
                        ToolStripMenuItem devMenuItem = new ToolStripMenuItem();
                        devMenuItem.Text = devMenuItem.ToolTipText = nextDevice.DeviceInfo.DisplayName;
                        devMenuItem.AutoSize = false;
                        devMenuItem.Width = itemWidth;
                        devMenuItem.Height = itemHeight;
                        devMenuItem.TextAlign = ContentAlignment.MiddleLeft;
                        devMenuItem.Tag = nextDevice;
                        devMenuItem.Click += new EventHandler(OnDeviceItem_Click);
                        deviceMenu.Items.Add(devMenuItem);
                        devCount++;
                    }
                }
            }

            // The menu opens below the name label, 10 px in from its left edge, converted to
            // screen coordinates.
            Point itemLocation = lbPhoneName.PointToScreen(new Point(devMenuPadding, lbPhoneName.Height));
            deviceMenu.Show(itemLocation, ToolStripDropDownDirection.BelowRight);
            // Enabled only when at least two other devices are listed.
            miChangeAnother.Enabled = devCount > 1;
        }

        private void OnDeviceItem_Click(object sender, EventArgs e)
        {
            // The menu item Tag holds the device chosen when the menu was built.
            IMobileDevice device = (sender as ToolStripMenuItem).Tag as IMobileDevice;
            Device = device;
        }

        private void btnShowPhones_Click(object sender, EventArgs e)
        {
            // The Opening handler never reads its arguments, so null is passed when it is called
            // directly.
            DeviceMenu_Opening(null, null);
        }

        private void lbPhoneName_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                DeviceMenu_Opening(null, null);
            }
        }

        /// <summary>
        /// Both guide links, one on each welcome page, raise the same device guide event.
        /// </summary>
        private void lnkGuide_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e)
        {
            OnDeviceGuide(EventArgs.Empty);
        }

        private void lkBackupGuide_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e)
        {
            string name;
            // The add-in id for backup depends on the OS.
            if (OSUtils.IsWindows)
            {
                name = "com.syromex.drfonewin.backup";
            }
            else
            {
                name = "com.syromex.drfonemac.newbackuprestore";
            }

            AddinCaller.RunAddin(name, false);
        }

        #endregion

        #region Dispose & InitializeComponent
        /// <summary>
        /// Disposes components, which owns deviceMenu, before the base class disposes the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: three wizard pages, each 300 by 482, fill the area below a 42 px name
        /// strip that is docked at the top. The texts set here are defaults that OnLoadLanguage,
        /// LoadTitles and ShowPage replace at run time.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            lbPhoneName = new GLabel();
            deviceMenu = new ContextMenuStrip(components);
            miChangeAnother = new ToolStripMenuItem();
            pages = new GWizardControl();
            newWelcomePage = new GWizardPage();
            lkBackupGuide = new GLinkLabel();
            lnkGuide2 = new GLinkLabel();
            lbConnectHint2 = new GLabel();
            imgRightDevice = new GImage();
            gImage1 = new GImage();
            welcomePage = new GWizardPage();
            lbConnectHint = new GLabel();
            imgDefPhone = new GImage();
            lnkGuide = new GLinkLabel();
            connectPage = new GWizardPage();
            btnCancel = new GButton();
            prgConnect = new GProgressBar();
            btnReConnect = new GButton();
            lbConnectingHint = new GLabel();
            imgPhone = new GImage();
            imgDeviceGlyp = new GImage();
            imgLoading = new GImage();
            lbConnected = new GLabel();
            imgConnected = new GImage();
            labLoading = new GLabel();
            labLoadRemaining = new GLabel();
            pbLoad = new GProgressBar();
            btnShowPhones = new GButton();
            deviceMenu.SuspendLayout();
            ((ISupportInitialize)pages).BeginInit();
            pages.SuspendLayout();
            newWelcomePage.SuspendLayout();
            ((ISupportInitialize)imgRightDevice).BeginInit();
            ((ISupportInitialize)gImage1).BeginInit();
            welcomePage.SuspendLayout();
            ((ISupportInitialize)imgDefPhone).BeginInit();
            connectPage.SuspendLayout();
            ((ISupportInitialize)imgPhone).BeginInit();
            ((ISupportInitialize)imgDeviceGlyp).BeginInit();
            ((ISupportInitialize)imgLoading).BeginInit();
            ((ISupportInitialize)imgConnected).BeginInit();
            SuspendLayout();
            // 
            // lbPhoneName
            // 
            lbPhoneName.AutoEllipsis = true;
            lbPhoneName.Dock = DockStyle.Top;
            lbPhoneName.DockWithMargin = true;
            lbPhoneName.Location = new Point(0, 0);
            lbPhoneName.Margin = new Padding(0, 0, 32, 0);
            lbPhoneName.Name = "lbPhoneName";
            lbPhoneName.Padding = new Padding(18, 0, 0, 0);
            lbPhoneName.Size = new Size(268, 42);
            lbPhoneName.TabIndex = 7;
            lbPhoneName.Text = "Source:";
            lbPhoneName.TextAlign = ContentAlignment.MiddleLeft;
            lbPhoneName.WordWrap = false;
            lbPhoneName.MouseClick += new MouseEventHandler(lbPhoneName_MouseClick);
            // 
            // deviceMenu
            // 
            deviceMenu.BackColor = Color.White;
            deviceMenu.Items.AddRange(new ToolStripItem[] { miChangeAnother });
            deviceMenu.Name = "DeviceMenu";
            deviceMenu.ShowImageMargin = false;
            deviceMenu.Size = new Size(258, 26);
            deviceMenu.Opening += new CancelEventHandler(DeviceMenu_Opening);
            // 
            // miChangeAnother
            // 
            miChangeAnother.Name = "miChangeAnother";
            miChangeAnother.Size = new Size(257, 22);
            miChangeAnother.Text = "Switch to another connected device";
            // 
            // pages
            // 
            pages.ActivePage = newWelcomePage;
            pages.Dock = DockStyle.Fill;
            pages.Location = new Point(0, 42);
            pages.Name = "pages";
            pages.Pages.Add(welcomePage);
            pages.Pages.Add(connectPage);
            pages.Pages.Add(newWelcomePage);
            pages.Size = new Size(300, 482);
            pages.TabStop = true;
            // 
            // newWelcomePage
            // 
            newWelcomePage.GControls.Add(lkBackupGuide);
            newWelcomePage.GControls.Add(lnkGuide2);
            newWelcomePage.GControls.Add(lbConnectHint2);
            newWelcomePage.GControls.Add(imgRightDevice);
            newWelcomePage.GControls.Add(gImage1);
            newWelcomePage.Location = new Point(0, 0);
            newWelcomePage.Name = "newWelcomePage";
            newWelcomePage.Size = new Size(300, 482);
            newWelcomePage.TabStop = false;
            // 
            // lkBackupGuide
            // 
            lkBackupGuide.ActiveLinkColor = Color.FromArgb(49, 197, 221);
            lkBackupGuide.Font = new Font("Tahoma", 8.25F);
            lkBackupGuide.LinkColor = Color.FromArgb(49, 197, 221);
            lkBackupGuide.Location = new Point(20, 374);
            lkBackupGuide.Name = "lkBackupGuide";
            lkBackupGuide.Size = new Size(260, 84);
            lkBackupGuide.TabIndex = 29;
            lkBackupGuide.TabStop = true;
            lkBackupGuide.Text = "Back up phone data. Then restore local, iTunes, or iCloud backup data to a new phone. Go to Backup & Restore.";
            lkBackupGuide.TextAlign = ContentAlignment.MiddleCenter;
            lkBackupGuide.LinkClicked += new GLinkLabelLinkClickedEventHandler(lkBackupGuide_LinkClicked);
            // 
            // lnkGuide2
            // 
            lnkGuide2.LinkColor = Color.FromArgb(49, 197, 221);
            lnkGuide2.Location = new Point(2, 322);
            lnkGuide2.Name = "lnkGuide2";
            lnkGuide2.Size = new Size(298, 19);
            lnkGuide2.TabIndex = 28;
            lnkGuide2.TabStop = true;
            lnkGuide2.Text = "Cannot recognize the device?";
            lnkGuide2.TextAlign = ContentAlignment.TopCenter;
            lnkGuide2.LinkClicked += new GLinkLabelLinkClickedEventHandler(lnkGuide_LinkClicked);
            // 
            // lbConnectHint2
            // 
            lbConnectHint2.AutoHeight = true;
            lbConnectHint2.Font = new Font("Tahoma", 9F);
            lbConnectHint2.ForeColor = Color.Black;
            lbConnectHint2.Location = new Point(0, 282);
            lbConnectHint2.Name = "lbConnectHint2";
            lbConnectHint2.Size = new Size(300, 28);
            lbConnectHint2.TabIndex = 31;
            lbConnectHint2.Text = "Please connect\r\na destionatino phone via USB";
            lbConnectHint2.TextAlign = ContentAlignment.TopCenter;
            // 
            // imgRightDevice
            // 
            imgRightDevice.Anchor = AnchorStyles.Top;
            imgRightDevice.Location = new Point(62, 24);
            imgRightDevice.Name = "imgRightDevice";
            imgRightDevice.Size = new Size(176, 240);
            imgRightDevice.SkinName = "RightWelcomeControlImg";
            imgRightDevice.TabIndex = 30;
            // 
            // gImage1
            // 
            gImage1.Anchor = AnchorStyles.Top;
            gImage1.BackColor = Color.Transparent;
            gImage1.Location = new Point(30, 386);
            gImage1.Name = "gImage1";
            gImage1.Size = new Size(240, 1);
            gImage1.SkinName = "RightWelcomeControlImg(1)";
            gImage1.TabIndex = 32;
            // 
            // welcomePage
            // 
            welcomePage.GControls.Add(lbConnectHint);
            welcomePage.GControls.Add(imgDefPhone);
            welcomePage.GControls.Add(lnkGuide);
            welcomePage.Location = new Point(0, 0);
            welcomePage.Name = "welcomePage";
            welcomePage.Size = new Size(300, 482);
            welcomePage.TabStop = false;
            // 
            // lbConnectHint
            // 
            lbConnectHint.AutoHeight = true;
            lbConnectHint.Font = new Font("Tahoma", 9F);
            lbConnectHint.ForeColor = Color.Black;
            lbConnectHint.Location = new Point(18, 378);
            lbConnectHint.Name = "lbConnectHint";
            lbConnectHint.Size = new Size(265, 28);
            lbConnectHint.Text = "Please connect\r\na destionatino phone via USB";
            lbConnectHint.TextAlign = ContentAlignment.TopCenter;
            // 
            // imgDefPhone
            // 
            imgDefPhone.Anchor = AnchorStyles.Top;
            imgDefPhone.Location = new Point(62, 67);
            imgDefPhone.Name = "imgDefPhone";
            imgDefPhone.Size = new Size(176, 300);
            imgDefPhone.SizeMode = PictureBoxSizeMode.CenterImage;
            imgDefPhone.SkinName = "imgPhoneConnectPhone";
            // 
            // lnkGuide
            // 
            lnkGuide.LinkColor = Color.FromArgb(49, 197, 221);
            lnkGuide.Location = new Point(14, 418);
            lnkGuide.Name = "lnkGuide";
            lnkGuide.Size = new Size(273, 19);
            lnkGuide.TabStop = true;
            lnkGuide.Text = "Cannot recognize the device?";
            lnkGuide.TextAlign = ContentAlignment.TopCenter;
            lnkGuide.Visible = false;
            lnkGuide.LinkClicked += new GLinkLabelLinkClickedEventHandler(lnkGuide_LinkClicked);
            // 
            // connectPage
            // 
            connectPage.GControls.Add(btnCancel);
            connectPage.GControls.Add(prgConnect);
            connectPage.GControls.Add(btnReConnect);
            connectPage.GControls.Add(lbConnectingHint);
            connectPage.GControls.Add(imgPhone);
            connectPage.GControls.Add(imgDeviceGlyp);
            connectPage.GControls.Add(imgLoading);
            connectPage.GControls.Add(lbConnected);
            connectPage.GControls.Add(imgConnected);
            connectPage.GControls.Add(labLoading);
            connectPage.GControls.Add(labLoadRemaining);
            connectPage.GControls.Add(pbLoad);
            connectPage.Location = new Point(0, 0);
            connectPage.Name = "connectPage";
            connectPage.Size = new Size(300, 482);
            connectPage.TabStop = false;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom;
            btnCancel.BackgroundSkin = "";
            btnCancel.GlyphSkin = "btnCancelGlyph";
            btnCancel.Location = new Point(229, 440);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(24, 24);
            btnCancel.TabIndex = 22;
            btnCancel.UseSysBackground = false;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // 
            // prgConnect
            // 
            prgConnect.Anchor = AnchorStyles.Bottom;
            prgConnect.Location = new Point(49, 447);
            prgConnect.Name = "prgConnect";
            prgConnect.NewStyle = true;
            prgConnect.Size = new Size(172, 10);
            prgConnect.TabIndex = 21;
            prgConnect.TabStop = false;
            // 
            // btnReConnect
            // 
            btnReConnect.Anchor = AnchorStyles.None;
            btnReConnect.BackgroundSkin = "MiniButton";
            btnReConnect.Location = new Point(89, 440);
            btnReConnect.Name = "btnReConnect";
            btnReConnect.Size = new Size(123, 23);
            btnReConnect.TabIndex = 23;
            btnReConnect.Text = "ReTry";
            btnReConnect.Visible = false;
            btnReConnect.Click += new EventHandler(btnReConnect_Click);
            // 
            // lbConnectingHint
            // 
            lbConnectingHint.Anchor = AnchorStyles.Bottom;
            lbConnectingHint.AutoHeight = true;
            lbConnectingHint.Location = new Point(18, 419);
            lbConnectingHint.Name = "lbConnectingHint";
            lbConnectingHint.Size = new Size(264, 13);
            lbConnectingHint.TabIndex = 24;
            lbConnectingHint.Text = "Source:";
            lbConnectingHint.TextAlign = ContentAlignment.BottomCenter;
            lbConnectingHint.Click += new EventHandler(lbConnetingHint_Click);
            // 
            // imgPhone
            // 
            imgPhone.Anchor = AnchorStyles.Top;
            imgPhone.InitialImage = null;
            imgPhone.Location = new Point(62, 67);
            imgPhone.Name = "imgPhone";
            imgPhone.Size = new Size(176, 300);
            imgPhone.SizeMode = PictureBoxSizeMode.Zoom;
            imgPhone.TabIndex = 25;
            // 
            // imgDeviceGlyp
            // 
            imgDeviceGlyp.Anchor = AnchorStyles.Top;
            imgDeviceGlyp.InitialImage = null;
            imgDeviceGlyp.Location = new Point(94, 144);
            imgDeviceGlyp.Name = "imgDeviceGlyp";
            imgDeviceGlyp.Size = new Size(112, 84);
            imgDeviceGlyp.SizeMode = PictureBoxSizeMode.AutoSize;
            imgDeviceGlyp.TabIndex = 27;
            // 
            // imgLoading
            // 
            imgLoading.Location = new Point(140, 179);
            imgLoading.Name = "imgLoading";
            imgLoading.Size = new Size(20, 20);
            imgLoading.SizeMode = PictureBoxSizeMode.AutoSize;
            imgLoading.SkinName = "WaitImage(1)";
            imgLoading.Visible = false;
            // 
            // lbConnected
            // 
            lbConnected.Anchor = AnchorStyles.Bottom;
            lbConnected.AutoHeight = true;
            lbConnected.Location = new Point(34, 412);
            lbConnected.Name = "lbConnected";
            lbConnected.Size = new Size(248, 13);
            lbConnected.TabIndex = 31;
            lbConnected.Text = "Source:";
            lbConnected.TextAlign = ContentAlignment.TopCenter;
            // 
            // imgConnected
            // 
            imgConnected.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            imgConnected.Location = new Point(79, 410);
            imgConnected.Name = "imgConnected";
            imgConnected.Size = new Size(16, 16);
            imgConnected.SizeMode = PictureBoxSizeMode.AutoSize;
            imgConnected.SkinName = "imgConnectCheck";
            imgConnected.TabIndex = 32;
            imgConnected.Visible = false;
            // 
            // labLoading
            // 
            labLoading.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            labLoading.AutoHeight = true;
            labLoading.Location = new Point(15, 403);
            labLoading.Name = "labLoading";
            labLoading.Size = new Size(270, 13);
            labLoading.Text = "Loading";
            labLoading.TextAlign = ContentAlignment.TopCenter;
            labLoading.Visible = false;
            labLoading.WordWrap = false;
            // 
            // labLoadRemaining
            // 
            labLoadRemaining.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            labLoadRemaining.AutoHeight = true;
            labLoadRemaining.Location = new Point(15, 420);
            labLoadRemaining.Name = "labLoadRemaining";
            labLoadRemaining.Size = new Size(270, 13);
            labLoadRemaining.TabIndex = 33;
            labLoadRemaining.Text = "Remaining time:{0}";
            labLoadRemaining.TextAlign = ContentAlignment.TopCenter;
            labLoadRemaining.Visible = false;
            // 
            // pbLoad
            // 
            pbLoad.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pbLoad.Location = new Point(17, 447);
            pbLoad.Name = "pbLoad";
            pbLoad.Size = new Size(267, 10);
            pbLoad.TabStop = false;
            pbLoad.Visible = false;
            // 
            // btnShowPhones
            // 
            btnShowPhones.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnShowPhones.BackgroundSkin = "HomeBtn";
            btnShowPhones.GlyphSkin = "btnPhonesGlyph";
            btnShowPhones.Location = new Point(269, 7);
            btnShowPhones.Name = "btnShowPhones";
            btnShowPhones.Padding = new Padding(0, 20, 0, 0);
            btnShowPhones.Size = new Size(19, 29);
            btnShowPhones.TabIndex = 26;
            btnShowPhones.TextGlyphRelation = TextGlyphRelation.GlyphAboveText;
            btnShowPhones.UseSysBackground = false;
            btnShowPhones.Click += new EventHandler(btnShowPhones_Click);
            // 
            // ConnectControl
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackgroundSkin = "ConnectBK";
            GControls.Add(lbPhoneName);
            GControls.Add(pages);
            GControls.Add(btnShowPhones);
            Name = "ConnectControl";
            deviceMenu.ResumeLayout(false);
            ((ISupportInitialize)pages).EndInit();
            pages.ResumeLayout(false);
            newWelcomePage.ResumeLayout(false);
            ((ISupportInitialize)imgRightDevice).EndInit();
            ((ISupportInitialize)gImage1).EndInit();
            welcomePage.ResumeLayout(false);
            welcomePage.PerformLayout();
            ((ISupportInitialize)imgDefPhone).EndInit();
            connectPage.ResumeLayout(false);
            connectPage.PerformLayout();
            ((ISupportInitialize)imgPhone).EndInit();
            ((ISupportInitialize)imgDeviceGlyp).EndInit();
            ((ISupportInitialize)imgLoading).EndInit();
            ((ISupportInitialize)imgConnected).EndInit();
            ResumeLayout(false);
        }
        #endregion
    }

}
