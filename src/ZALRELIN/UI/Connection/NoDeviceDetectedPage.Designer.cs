namespace ZALRELIN.UI.Connection
{
    partial class NoDeviceDetectedPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbNoDeviceTitle = new DORLAVIO.Ctrls.GLabel();
            this.gImage1 = new DORLAVIO.Ctrls.GImage();
            this.gImage2 = new DORLAVIO.Ctrls.GImage();
            this.lbCheckUsb = new DORLAVIO.Ctrls.GLabel();
            this.lbRebootDevice = new DORLAVIO.Ctrls.GLabel();
            this.pnlCommon = new DORLAVIO.Ctrls.GPanel();
            this.gImage3 = new DORLAVIO.Ctrls.GImage();
            this.lbUnlockIOS = new DORLAVIO.Ctrls.GLabel();
            this.imgLine = new DORLAVIO.Ctrls.GImage();
            ((System.ComponentModel.ISupportInitialize)(this.gImage1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gImage2)).BeginInit();
            this.pnlCommon.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gImage3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgLine)).BeginInit();
            this.SuspendLayout();
            // 
            // lbNoDeviceTitle
            // 
            this.lbNoDeviceTitle.Font = new System.Drawing.Font("Tahoma", 9.5F, System.Drawing.FontStyle.Bold);
            this.lbNoDeviceTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(74)))), ((int)(((byte)(74)))));
            this.lbNoDeviceTitle.Location = new System.Drawing.Point(14, 7);
            this.lbNoDeviceTitle.Name = "lbNoDeviceTitle";
            this.lbNoDeviceTitle.Size = new System.Drawing.Size(747, 30);
            this.lbNoDeviceTitle.Text = "Device not recognized:";
            this.lbNoDeviceTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // gImage1
            // 
            this.gImage1.BackColor = System.Drawing.Color.Transparent;
            this.gImage1.Location = new System.Drawing.Point(260, 0);
            this.gImage1.Name = "gImage1";
            this.gImage1.Size = new System.Drawing.Size(226, 347);
            this.gImage1.SkinName = "ConnectDevErrorImgs(0)";
            // 
            // gImage2
            // 
            this.gImage2.BackColor = System.Drawing.Color.Transparent;
            this.gImage2.Location = new System.Drawing.Point(520, 0);
            this.gImage2.Name = "gImage2";
            this.gImage2.Size = new System.Drawing.Size(226, 347);
            this.gImage2.SkinName = "ConnectDevErrorImgs(1)";
            // 
            // lbCheckUsb
            // 
            this.lbCheckUsb.AutoEllipsis = true;
            this.lbCheckUsb.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbCheckUsb.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(74)))), ((int)(((byte)(74)))));
            this.lbCheckUsb.Location = new System.Drawing.Point(275, 378);
            this.lbCheckUsb.Name = "lbCheckUsb";
            this.lbCheckUsb.Size = new System.Drawing.Size(200, 70);
            this.lbCheckUsb.Text = "Check USB connection, and try to re-plugin your device.";
            this.lbCheckUsb.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbRebootDevice
            // 
            this.lbRebootDevice.AutoEllipsis = true;
            this.lbRebootDevice.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbRebootDevice.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(74)))), ((int)(((byte)(74)))));
            this.lbRebootDevice.Location = new System.Drawing.Point(535, 378);
            this.lbRebootDevice.Name = "lbRebootDevice";
            this.lbRebootDevice.Size = new System.Drawing.Size(200, 70);
            this.lbRebootDevice.Text = "Restart the device and connect it again.";
            this.lbRebootDevice.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlCommon
            // 
            this.pnlCommon.GControls.Add(this.gImage3);
            this.pnlCommon.GControls.Add(this.lbUnlockIOS);
            this.pnlCommon.GControls.Add(this.gImage1);
            this.pnlCommon.GControls.Add(this.lbCheckUsb);
            this.pnlCommon.GControls.Add(this.lbRebootDevice);
            this.pnlCommon.GControls.Add(this.gImage2);
            this.pnlCommon.Location = new System.Drawing.Point(15, 51);
            this.pnlCommon.Name = "pnlCommon";
            this.pnlCommon.Size = new System.Drawing.Size(746, 449);
            // 
            // gImage3
            // 
            this.gImage3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.gImage3.Location = new System.Drawing.Point(0, 0);
            this.gImage3.Name = "gImage3";
            this.gImage3.Size = new System.Drawing.Size(226, 347);
            this.gImage3.SkinName = "ConnectDevErrorImgs(4)";
            // 
            // lbUnlockIOS
            // 
            this.lbUnlockIOS.AutoEllipsis = true;
            this.lbUnlockIOS.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lbUnlockIOS.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(74)))), ((int)(((byte)(74)))));
            this.lbUnlockIOS.Location = new System.Drawing.Point(13, 378);
            this.lbUnlockIOS.Name = "lbUnlockIOS";
            this.lbUnlockIOS.Size = new System.Drawing.Size(200, 70);
            this.lbUnlockIOS.Text = "Unlock the device screen and connect the device again.";
            this.lbUnlockIOS.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // imgLine
            // 
            this.imgLine.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.imgLine.Location = new System.Drawing.Point(16, 37);
            this.imgLine.Name = "imgLine";
            this.imgLine.Size = new System.Drawing.Size(745, 1);
            this.imgLine.TabIndex = 1;
            // 
            // NoDeviceDetectedPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(247)))), ((int)(((byte)(247)))));
            this.GControls.Add(this.lbNoDeviceTitle);
            this.GControls.Add(this.pnlCommon);
            this.GControls.Add(this.imgLine);
            this.Name = "NoDeviceDetectedPage";
            this.Size = new System.Drawing.Size(776, 550);
            ((System.ComponentModel.ISupportInitialize)(this.gImage1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gImage2)).EndInit();
            this.pnlCommon.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gImage3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgLine)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DORLAVIO.Ctrls.GLabel lbNoDeviceTitle;
        private DORLAVIO.Ctrls.GImage gImage1;
        private DORLAVIO.Ctrls.GImage gImage2;
        private DORLAVIO.Ctrls.GLabel lbCheckUsb;
        private DORLAVIO.Ctrls.GLabel lbRebootDevice;
        private DORLAVIO.Ctrls.GPanel pnlCommon;
        private DORLAVIO.Ctrls.GImage imgLine;
        private DORLAVIO.Ctrls.GImage gImage3;
        private DORLAVIO.Ctrls.GLabel lbUnlockIOS;
    }
}
