/*
 * A sheet dialog for a device that failed to connect in recovery mode. It has two wizard pages:
 * wpStep, whose Fix button asks the device connection to reboot and closes the form with OK when
 * the callback arrives, and wpStep1, which shows manual steps. The static ShowDialog keeps the
 * open form in a static field and returns DialogResult.None instead of opening a second dialog for
 * a device that already has one visible. CloseCurrent lets other code set that open form's result.
 */
using System;
using System.Windows.Forms;
using ZALRELIN.Device;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Connection
{
    partial class RecoveryForm : GHostForm
    {
        #region Data
        /// <summary>
        /// Stays null when the parameterless constructor is used, in which case Fix does nothing.
        /// </summary>
        IMobileDevice device;
        static RecoveryForm instance;
        public static bool fixedRecovery;
        enum pageType{AutoRepair,ManuallyRepair}
        #endregion

        #region Constructure
        public RecoveryForm()
        {
            InitializeComponent();
        }
        public RecoveryForm(IMobileDevice device)
            : this()
        {
            this.device = device;
            InitView(device);
        }
        #endregion

        #region Operation
        void InitView(IMobileDevice device)
        {
            // Example: a null device, or missing DeviceInfo, keeps AutoRepair; a known device
            // whose mode is not Recovery gets ManuallyRepair.
            pageType type = pageType.AutoRepair;
            if (device != null && device.Connection.DeviceInfo != null)
            {
                if (device.Connection.DeviceInfo.WorkingMode != DeviceWorkingMode.Recovery)
                {
                    type = pageType.ManuallyRepair;
                }
            }
            ChangePage(type);
        }

        public static DialogResult ShowDialog(IGControlContainer owner, IMobileDevice device)
        {
            // Interface references compare by reference, so only the same device object counts as
            // a repeat.
            if (instance != null && instance.Visible && instance.device == device)
            {
                return DialogResult.None;
            }

            // Reset on every show.
            RecoveryForm.fixedRecovery = false;
            DialogResult res;
            // The using block disposes the form after the sheet closes, and clearing the field
            // afterwards stops CloseCurrent from reaching a disposed form.
            using (instance = new RecoveryForm(device))
            {
                res = instance.ShowSheetDialog(owner);
            }
            instance = null;
            return res;
        }
        #endregion

        #region Page Operation
        void ChangePage(pageType type)
        {
            if (type == pageType.AutoRepair)
            {
                pages.ActivePage = wpStep;
            }
            else
            {
                pages.ActivePage = wpStep1;
            }
        }
        #endregion

        #region event
        private void btnFix_Click(object sender, EventArgs e)
        {
            if (device != null)
            {
                // A null device makes Fix do nothing, and the dialog stays open.
                device.Connection.Shutdown(DeviceShutdownKind.Reboot, OnShutdownCompleted, null);
            }
        }

        public void OnShutdownCompleted(object sender, SyncCompletedEventArgs e)
        {
            SafeInvoke(new SyncCompletedHandler(SafeShutdownCompleted), sender, e);
        }

        public void SafeShutdownCompleted(object sender, SyncCompletedEventArgs e)
        {
            // OK is set before Close so the result is recorded.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void lkExitRecovery_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e)
        {
            // Nothing in this form switches back to the automatic page once the manual steps are
            // shown.
            ChangePage(pageType.ManuallyRepair);
        }
        #endregion
        #region UI for auto-exit recovery
        public static void CloseCurrent(IMobileDevice device, DialogResult result)
        {
            if (instance != null)
            {
                // A null device matches whichever dialog is open; this only sets DialogResult and
                // does not call Close.
                if (device == null || instance.device == device)
                    instance.DialogResult = result;
            }
        }
        #endregion
    }
}
