/*
 * Shows a notice sheet with reconnection tips for a device that seems asleep or poorly connected,
 * and keeps the current sheet in a static field. ShowDialog will not open a second sheet while one
 * is visible. CloseCurrent gives a result to the sheet of a matching device. Closing the form
 * cancels any pending task.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZALRELIN.Device;
using ZALRELIN.UI.Main;
using ZALRELIN.UI.Resource;
using DORLAVIO.Ctrls;

namespace ZALRELIN.UI.Connection {
    internal class SetupSleepForm : GHostForm {

        private IMobileDevice device;
        private IAsyncTask task;
        private static SetupSleepForm instance;

        private System.ComponentModel.IContainer components;
        private DORLAVIO.Ctrls.GImage gImage1;
        private DORLAVIO.Ctrls.GLabel labSleepTitle;
        private DORLAVIO.Ctrls.GLabel labTip1;
        private DORLAVIO.Ctrls.GImage imgSleep;

        public static DialogResult ShowDialog(IWin32Window owner, IMobileDevice device)
        {
            // Unlike the auth sheet, any visible sheet blocks a new one whatever device it belongs
            // to, and the caller gets None.
            if (instance != null && instance.Visible)
                return DialogResult.None;

            if (device != null)
            {
                // The instance stays set after the dialog returns, so the Visible check above is
                // what lets a later call open a new sheet.
                instance = new SetupSleepForm(device);
                return instance.ShowSheetDialog(owner);
            }

            return DialogResult.None;
        }

        public SetupSleepForm(IMobileDevice device) {
            InitializeComponent();

            this.device = device;
        }

        public static void CloseCurrent(IMobileDevice device, DialogResult result)
        {
            // A null device matches any open sheet. Setting DialogResult on a modal form ends its
            // modal loop, so no Close call follows.
            if (instance != null && (device == null || instance.device == device))
            {
                instance.DialogResult = result;
            }
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);

            // Any pending task is cancelled and released when the sheet closes.
            if (task != null)
            {
                task.Cancel();
                task = null;
            }
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            this.gImage1 = new DORLAVIO.Ctrls.GImage();
            this.labSleepTitle = new DORLAVIO.Ctrls.GLabel();
            this.labTip1 = new DORLAVIO.Ctrls.GLabel();
            this.imgSleep = new DORLAVIO.Ctrls.GImage();
            ((System.ComponentModel.ISupportInitialize)(this.gImage1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgSleep)).BeginInit();
            this.SuspendLayout();
            // 
            // gImage1
            // 
            this.gImage1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gImage1.Location = new System.Drawing.Point(0, 0);
            this.gImage1.Name = "gImage1";
            this.gImage1.Size = new System.Drawing.Size(579, 330);
            this.gImage1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.gImage1.SkinName = "DeviceInfoBkg";
            this.gImage1.TabIndex = 1;
            // 
            // labSleepTitle
            // 
            this.labSleepTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labSleepTitle.Location = new System.Drawing.Point(30, 4);
            this.labSleepTitle.Name = "labSleepTitle";
            this.labSleepTitle.Size = new System.Drawing.Size(549, 37);
            this.labSleepTitle.TabIndex = 4;
            this.labSleepTitle.Text = "Oops! Your device is sleeping or not well connected. Here are some tips.";
            this.labSleepTitle.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // labTip1
            // 
            this.labTip1.Font = new System.Drawing.Font("Tahoma", 10F);
            this.labTip1.Location = new System.Drawing.Point(30, 44);
            this.labTip1.Name = "labTip1";
            this.labTip1.Size = new System.Drawing.Size(549, 33);
            this.labTip1.TabIndex = 3;
            this.labTip1.Text = "Reconnect this Android device to this PC via USB.";
            // 
            // imgSleep
            // 
            this.imgSleep.Location = new System.Drawing.Point(70, 117);
            this.imgSleep.Name = "imgSleep";
            this.imgSleep.Size = new System.Drawing.Size(420, 150);
            this.imgSleep.SkinName = "SleepImage";
            this.imgSleep.TabIndex = 2;
            // 
            // SetupSleepForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(579, 330);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.gImage1);
            this.GControls.Add(this.labSleepTitle);
            this.GControls.Add(this.labTip1);
            this.GControls.Add(this.imgSleep);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupSleepForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Notice";
            ((System.ComponentModel.ISupportInitialize)(this.gImage1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgSleep)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
