namespace ZALRELIN.UI.Connection
{
    partial class iOSConnectGuideForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOk = new DORLAVIO.Ctrls.GButton();
            this.noDeviceDetectedPage1 = new ZALRELIN.UI.Connection.NoDeviceDetectedPage();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.BackgroundSkin = "BlueButton";
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(662, 502);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(100, 32);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            // 
            // noDeviceDetectedPage1
            // 
            this.noDeviceDetectedPage1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(247)))), ((int)(((byte)(247)))));
            this.noDeviceDetectedPage1.Location = new System.Drawing.Point(0, 0);
            this.noDeviceDetectedPage1.Name = "noDeviceDetectedPage1";
            this.noDeviceDetectedPage1.Size = new System.Drawing.Size(776, 550);
            this.noDeviceDetectedPage1.TabStop = true;
            // 
            // iOSConnectGuideForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(775, 550);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.noDeviceDetectedPage1);
            this.GControls.Add(this.btnOk);
            this.Name = "iOSConnectGuideForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = " ";
            this.ResumeLayout(false);

        }

        #endregion
        private DORLAVIO.Ctrls.GButton btnOk;
        private NoDeviceDetectedPage noDeviceDetectedPage1;

    }
}
