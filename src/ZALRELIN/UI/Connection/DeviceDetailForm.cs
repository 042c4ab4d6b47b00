/*
 * Shows a modal dialog with a caption, a title, a description, a device image skin and an optional
 * Cancel button, and returns the button the user chose. The static ShowDialog builds the form,
 * shows it and disposes it afterwards. Button texts follow the current language through
 * OnLanguageChanged.
 */
using System;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Connection
{
    internal class DeviceDetailForm : GHostForm
    {
        private System.ComponentModel.IContainer components;
        private GLabel labTitile;
        private GImage imgDevice;
        private GLabel labDescription;
        private GButton btnCancel;
        private GButton btnOk;

        public DeviceDetailForm()
        {
            InitializeComponent();
        }

        public DeviceDetailForm(string title, string description, string skinName, bool cancelVisible)
            : this()
        {
            this.labTitile.Text = title;
            this.labDescription.Text = description;

            this.imgDevice.SkinName = skinName;

            this.btnCancel.Visible = cancelVisible;
            // When Cancel is shown, OK switches from the BlueButton skin set in
            // InitializeComponent to the plain Button skin.
            if (cancelVisible)
            {
                this.btnOk.BackgroundSkin = "Button";
            }
        }

        protected override void OnLanguageChanged(EventArgs args)
        {
            // Button texts are set before the base handler runs, each time the language changes.
            this.btnCancel.Text = ML.GetText("INF_Cancel");
            this.btnOk.Text = ML.GetText("INF_OK");

            base.OnLanguageChanged(args);
        }

        public static DialogResult ShowDialog(IWin32Window owner, string caption, string title, string description, string skinName, bool cancelVisible)
        {
            using(var form = new DeviceDetailForm(title, description, skinName, cancelVisible))
            {
                form.Text = caption;
                return form.ShowDialog(owner);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceDetailForm));
            this.labTitile = new GLabel();
            this.labDescription = new GLabel();
            this.btnCancel = new GButton();
            this.btnOk = new GButton();
            this.imgDevice = new GImage();
            ((System.ComponentModel.ISupportInitialize)(this.imgDevice)).BeginInit();
            this.SuspendLayout();
            // 
            // labTitile
            // 
            this.labTitile.AutoSize = true;
            this.labTitile.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.labTitile.Location = new System.Drawing.Point(26, 9);
            this.labTitile.Name = "labTitile";
            this.labTitile.Size = new System.Drawing.Size(132, 19);
            this.labTitile.Text = "For iOS devices";
            // 
            // labDescription
            // 
            this.labDescription.Location = new System.Drawing.Point(26, 35);
            this.labDescription.Name = "labDescription";
            this.labDescription.Size = new System.Drawing.Size(602, 62);
            this.labDescription.TabIndex = 1;
            this.labDescription.Text = resources.GetString("labDescription.Text");
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(398, 286);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 32);
            this.btnCancel.Text = "Cancel";
            // 
            // btnOk
            // 
            this.btnOk.BackgroundSkin = "BlueButton";
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(518, 286);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(100, 32);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            // 
            // imgDevice
            // 
            this.imgDevice.Location = new System.Drawing.Point(83, 82);
            this.imgDevice.Name = "imgDevice";
            this.imgDevice.Size = new System.Drawing.Size(464, 186);
            // 
            // DeviceDetailForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(640, 330);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.labTitile);
            this.GControls.Add(this.imgDevice);
            this.GControls.Add(this.labDescription);
            this.GControls.Add(this.btnCancel);
            this.GControls.Add(this.btnOk);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceDetailForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = " ";
            ((System.ComponentModel.ISupportInitialize)(this.imgDevice)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
