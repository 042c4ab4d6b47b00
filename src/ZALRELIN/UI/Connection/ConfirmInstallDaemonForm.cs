/*
 * Shows a fixed-layout modal prompt asking the user to approve an install on the device, with at
 * most one visible at a time through a static instance. ShowDialog returns None without showing
 * anything when a prompt is already visible or no device is given. CloseCurrent ends the open
 * prompt from elsewhere by setting its DialogResult, which closes a modal WinForms dialog.
 */
using System.Windows.Forms;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Connection
{
    using Device;

    class ConfirmInstallDaemonForm : DORLAVIO.Ctrls.GHostForm
    {
        IMobileDevice device;

        private static ConfirmInstallDaemonForm instance;

        private System.ComponentModel.IContainer components;
        private DORLAVIO.Ctrls.GImage gImage1;
        private DORLAVIO.Ctrls.GLabel labTip1;
        private DORLAVIO.Ctrls.GImage imgSleep;
        private DORLAVIO.Ctrls.GLabel labTip;

        public static DialogResult ShowDialog(IWin32Window owner, IMobileDevice device)
        {
            if(instance != null && instance.Visible)
            {
                return DialogResult.None;
            }

            if(device != null)
            {
                instance = new ConfirmInstallDaemonForm(device);
                return instance.ShowSheetDialog(owner);
            }

            return DialogResult.None;
        }

        public ConfirmInstallDaemonForm(IMobileDevice device)
        {
            InitializeComponent();

            this.device = device;
        }

        public static void CloseCurrent(IMobileDevice device, DialogResult result)
        {
            if(instance != null)
            {
                // A null device closes whichever prompt is open; otherwise only the prompt for
                // that same device is closed. The instance is then cleared so a new prompt can
                // open.
                if(device == null || instance.device == device)
                {
                    instance.DialogResult = result;
                    instance = null;
                }
            }
        }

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
            this.gImage1 = new DORLAVIO.Ctrls.GImage();
            this.labTip1 = new DORLAVIO.Ctrls.GLabel();
            this.imgSleep = new DORLAVIO.Ctrls.GImage();
            this.labTip = new DORLAVIO.Ctrls.GLabel();
            ((System.ComponentModel.ISupportInitialize)(this.gImage1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgSleep)).BeginInit();
            this.SuspendLayout();
            // 
            // gImage1
            // 
            this.gImage1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gImage1.Location = new System.Drawing.Point(0, 0);
            this.gImage1.Name = "gImage1";
            this.gImage1.Size = new System.Drawing.Size(635, 373);
            this.gImage1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.gImage1.SkinName = "DeviceInfoBkg";
            this.gImage1.TabIndex = 1;
            // 
            // labTip1
            // 
            this.labTip1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labTip1.Location = new System.Drawing.Point(30, 13);
            this.labTip1.Name = "labTip1";
            this.labTip1.Size = new System.Drawing.Size(587, 30);
            this.labTip1.TabIndex = 3;
            this.labTip1.Text = "Please check your device and authorize the installation of MobileGo. ";
            // 
            // imgSleep
            // 
            this.imgSleep.Location = new System.Drawing.Point(40, 49);
            this.imgSleep.Name = "imgSleep";
            this.imgSleep.Size = new System.Drawing.Size(260, 280);
            this.imgSleep.SkinName = "ConfirmImg";
            this.imgSleep.TabIndex = 2;
            // 
            // labTip
            // 
            this.labTip.Font = new System.Drawing.Font("Tahoma", 10F);
            this.labTip.Location = new System.Drawing.Point(323, 89);
            this.labTip.Name = "labTip";
            this.labTip.Size = new System.Drawing.Size(282, 216);
            this.labTip.TabIndex = 4;
            this.labTip.Text = "Kindly notice: This is the daemon of MobileTrans and it will not disclose your private information. \r\n\r\nPlease authorize all the listed permissions to guarantee the successful transfer. ";
            // 
            // ConfirmInstallDaemonForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(635, 373);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.gImage1);
            this.GControls.Add(this.labTip1);
            this.GControls.Add(this.imgSleep);
            this.GControls.Add(this.labTip);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfirmInstallDaemonForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Device Offline";
            ((System.ComponentModel.ISupportInitialize)(this.gImage1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgSleep)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
