/*
 * Shows a modal guide that walks the user through turning on USB debugging, and lets other code
 * close it from outside. The static ShowDialog opens nothing when CanShowed has turned showing
 * off, when the last created form is still visible, or when the device reports iOS. Otherwise it
 * builds a new form, remembers it in the static instance field and shows it as a sheet dialog.
 * CloseCurrent uses that same field to close the form with a chosen result. The constructor stores
 * the device and step task before InitUSBDebugPage runs, because that method reads the device's
 * manufacturer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Key;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;
using Syromex.DraveBex.USBDebugGuide;

namespace ZALRELIN.UI.Connection
{
    internal class OpenUSBDebugForm : DORLAVIO.Ctrls.GHostForm
    {
        /// <summary>
        /// Process-wide switch that can only be written through CanShowed. While it is false,
        /// ShowDialog returns DialogResult.None without creating a form.
        /// </summary>
        private static bool canShowed = true;

        public static bool CanShowed
        {
            set { canShowed = value; }
        }

        /// <summary>
        /// Holds the most recently created dialog and is shared by ShowDialog and CloseCurrent. It
        /// stays set after the form closes, except on the Escape path, which clears it.
        /// </summary>
        private static OpenUSBDebugForm instance;

        private ZALRELIN.Device.IMobileDevice device;

        /// <summary>
        /// Task that the Cancel button cancels; it may be null.
        /// </summary>
        private ZALRELIN.Device.IAsyncTask stepTask;

        private Syromex.DraveBex.USBDebugGuide.USBDebugMainPage usbDebugPage;

        /// <summary>
        /// Returns DialogResult.None in every case where no dialog is shown; otherwise it returns
        /// whatever ShowSheetDialog returns.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.IWin32Window owner, ZALRELIN.Device.IMobileDevice device, ZALRELIN.Device.IAsyncTask stepTask)
        {
            if (!canShowed)
            {
                return DialogResult.None;
            }
            // A visible instance means a guide is already on screen, so a second one is not
            // opened.
            if (instance != null && instance.Visible)
            {
                return DialogResult.None;
            }
            // Only a non-null device can be checked for iOS; a null device still gets the guide,
            // with an empty manufacturer.
            if (device != null)
            {
                if (device.DeviceInfo.OSPlatform == ZALRELIN.Device.MobilePlatformID.iOS)
                {
                    return DialogResult.None;
                }
                instance = new OpenUSBDebugForm(device, stepTask);
                return instance.ShowSheetDialog(owner);
            }
            else
            {
                instance = new OpenUSBDebugForm(device, stepTask);
                return instance.ShowSheetDialog(owner);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void OnLoadLanguage(EventArgs e)
        {
            base.OnLoadLanguage(e);
            // Replaces the designer's fixed caption with localized text, falling back to the same
            // word.
            this.btnCancel.Text = ML.GetText("INF_Cance", "Cancel");
        }

        public static void CloseCurrent(ZALRELIN.Device.IMobileDevice device, System.Windows.Forms.DialogResult result)
        {
            if (instance != null)
            {
                // A null on either side acts as a wildcard: the open dialog is closed if it has no
                // device or the caller passes null. Otherwise it is closed only when both refer to
                // the same device object.
                if (instance.device == null || device == null || instance.device == device)
                {
                    instance.DialogResult = result;
                    instance.Close();
                }
            }
        }

        internal OpenUSBDebugForm(ZALRELIN.Device.IMobileDevice device, ZALRELIN.Device.IAsyncTask stepTask)
        {
            this.InitializeComponent();
            this.device = device;
            this.stepTask = stepTask;
            // This call must come after InitializeComponent has created wpUsbDebugPage and after
            // the device field is set, because it uses both.
            InitUSBDebugPage();
        }

        private void InitUSBDebugPage()
        {
            string mfg = string.Empty;
            if (device != null && device.DeviceInfo != null)
            {
                mfg = device.DeviceInfo.Manufacturer;
            }
            usbDebugPage = new Syromex.DraveBex.USBDebugGuide.USBDebugMainPage(mfg, false);
            // Hides the page's FAQ and its own Next button, leaving Cancel as the form's only
            // button.
            usbDebugPage.FAQHidden = true;
            usbDebugPage.NextButtonVisible = false;
            wpUsbDebugPage.GControls.Add(usbDebugPage);
            wpUsbDebugPage.ActivePage = usbDebugPage;
        }

        internal OpenUSBDebugForm()
            : this(null, null)
        {
        }

        private void OpenUSBDebugForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Escape clears the static instance before closing, so a later CloseCurrent call finds
            // nothing to close.
            if (e.KeyCode == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
                instance = null;
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Sets the Cancel result, then cancels the step task when one was supplied.
            DialogResult = DialogResult.Cancel;
            if (stepTask != null)
            {
                stepTask.Cancel();
            }
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private DORLAVIO.Ctrls.GButton btnCancel;
        private DORLAVIO.Ctrls.GPageControl wpUsbDebugPage;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnCancel = new DORLAVIO.Ctrls.GButton();
            this.wpUsbDebugPage = new DORLAVIO.Ctrls.GPageControl();
            ((System.ComponentModel.ISupportInitialize)(this.wpUsbDebugPage)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackgroundSkin = "BlueButton";
            this.btnCancel.Location = new System.Drawing.Point(743, 506);
            this.btnCancel.MinimumSize = new System.Drawing.Size(100, 32);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 32);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // wpUsbDebugPage
            // 
            this.wpUsbDebugPage.BackColor = System.Drawing.Color.Transparent;
            this.wpUsbDebugPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wpUsbDebugPage.Location = new System.Drawing.Point(0, 0);
            this.wpUsbDebugPage.Name = "wpUsbDebugPage";
            this.wpUsbDebugPage.Size = new System.Drawing.Size(860, 550);
            this.wpUsbDebugPage.TabIndex = 14;
            this.wpUsbDebugPage.TabStop = false;
            // 
            // OpenUSBDebugForm
            // 
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(860, 550);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.wpUsbDebugPage);
            this.GControls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OpenUSBDebugForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Open USB Debug";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OpenUSBDebugForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.wpUsbDebugPage)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
