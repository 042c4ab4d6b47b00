/*
 * Shows a modal sheet asking the user to authorize this PC on a connected device, and tracks the
 * open sheet through a static instance field. ShowDialog opens the sheet only for a device whose
 * connection status is Alternate. CloseCurrent lets other code close the sheet with a chosen
 * result. The Show Again button asks the device connection to retry authorization while the sheet
 * stays up.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZALRELIN.Device;
using DORLAVIO.Ctrls;
using ZALRELIN.UI.Resource;
using ZALRELIN.UI.Main;
using DORLAVIO;
using DORLAVIO.Core;
using DORLAVIO.Core.Models;

namespace ZALRELIN.UI.Connection {
    /// <summary>
    /// iOS 系统引导去弹出授权对话框
    /// </summary>
    internal class SetupAuthForm : GHostForm {

        private IMobileDevice device;
        /// <summary>
        /// Set while ShowDialog has a sheet open and cleared after it returns; CloseCurrent uses it
        /// to find the sheet to close.
        /// </summary>
        private static SetupAuthForm instance;

        private System.ComponentModel.IContainer components;
        private DORLAVIO.Ctrls.GLabel labTip2;
        private DORLAVIO.Ctrls.GImage gImage1;
        private DORLAVIO.Ctrls.GLabel labSleepTitle;
        private DORLAVIO.Ctrls.GImage imgSleep2;
        private DORLAVIO.Ctrls.GLabel labTip3;
        private DORLAVIO.Ctrls.GButton btnRetry;
        private DORLAVIO.Ctrls.GLabel labNotice;

        public static DialogResult ShowDialog(IWin32Window owner, IMobileDevice device)
        {
            // A sheet already showing for the same device is not opened twice, and the caller gets
            // DialogResult.None.
            if (instance != null && instance.Visible && instance.device == device)
                return DialogResult.None;

            // A sheet still open for another device is waited out by pumping messages in 10 ms
            // steps until it closes or is given a result, so the new sheet does not replace it
            // while it is shown.
            while (instance != null && instance.Visible && instance.DialogResult == DialogResult.None)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }

            // Only a device whose connection status is Alternate gets the sheet; a null device or
            // any other status returns None without showing anything.
            if (device != null && device.Connection.Status == DeviceConnectionStatus.Alternate)
            {
                DialogResult result;
                using (SetupAuthForm dlg = new SetupAuthForm(device))
                {
                    instance = dlg;
                    result = dlg.ShowSheetDialog(owner);
                }
                // Cleared after the using block has disposed the form, so CloseCurrent no longer
                // reaches it.
                instance = null;
                return result;
            }

            return DialogResult.None;
        }

        public SetupAuthForm(IMobileDevice device) {
            InitializeComponent();

            this.device = device;
        }

        public static void CloseCurrent(IMobileDevice device, DialogResult result)
        {
            // A null device closes whichever sheet is open; otherwise only the sheet for that
            // device is closed.
            if (instance != null && (device == null || instance.device == device))
            {
                instance.DialogResult = result;
                instance.Close();
            }
        }

        private void linkHelp_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e)
        {
            using (FeedBackForm dlg = new FeedBackForm())
            {
                dlg.ShowDialog(this);
            }
        }

        private void SetupAuthForm_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        private void btnRetry_Click(object sender, EventArgs e)
        {
            // Retries authorization with both arguments null and leaves the sheet open.
            device.Connection.RetryAuth(null, null);
        }

        private void SetupAuthForm_Shown(object sender, EventArgs e)
        {
            // Raises the sheet above other windows once it first appears.
            this.BringToFront();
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
            this.labTip2 = new DORLAVIO.Ctrls.GLabel();
            this.labSleepTitle = new DORLAVIO.Ctrls.GLabel();
            this.labTip3 = new DORLAVIO.Ctrls.GLabel();
            this.gImage1 = new DORLAVIO.Ctrls.GImage();
            this.imgSleep2 = new DORLAVIO.Ctrls.GImage();
            this.btnRetry = new DORLAVIO.Ctrls.GButton();
            this.labNotice = new DORLAVIO.Ctrls.GLabel();
            ((System.ComponentModel.ISupportInitialize)(this.gImage1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgSleep2)).BeginInit();
            this.SuspendLayout();
            // 
            // labTip2
            // 
            this.labTip2.Font = new System.Drawing.Font("Tahoma", 10F);
            this.labTip2.Location = new System.Drawing.Point(35, 103);
            this.labTip2.Name = "labTip2";
            this.labTip2.Size = new System.Drawing.Size(641, 41);
            this.labTip2.Text = "Please authorize this PC via your device as shown below.";
            // 
            // labSleepTitle
            // 
            this.labSleepTitle.Font = new System.Drawing.Font("Tahoma", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labSleepTitle.Location = new System.Drawing.Point(35, 23);
            this.labSleepTitle.Name = "labSleepTitle";
            this.labSleepTitle.Size = new System.Drawing.Size(643, 58);
            this.labSleepTitle.Text = "Oops! Your device is sleeping or not well connected. Here are some tips.";
            // 
            // labTip3
            // 
            this.labTip3.AutoSize = true;
            this.labTip3.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labTip3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(143)))), ((int)(((byte)(0)))));
            this.labTip3.Location = new System.Drawing.Point(293, 255);
            this.labTip3.Name = "labTip3";
            this.labTip3.Size = new System.Drawing.Size(360, 16);
            this.labTip3.Text = "このPCを記憶する場合、チェックしてください。";
            // 
            // gImage1
            // 
            this.gImage1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gImage1.Location = new System.Drawing.Point(0, 0);
            this.gImage1.Name = "gImage1";
            this.gImage1.Size = new System.Drawing.Size(681, 396);
            this.gImage1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.gImage1.SkinName = "DeviceInfoBkg";
            this.gImage1.TabIndex = 1;
            // 
            // imgSleep2
            // 
            this.imgSleep2.Location = new System.Drawing.Point(168, 150);
            this.imgSleep2.Name = "imgSleep2";
            this.imgSleep2.Size = new System.Drawing.Size(280, 151);
            this.imgSleep2.SkinName = "SleepImage(1)";
            // 
            // btnRetry
            // 
            this.btnRetry.AutoEllipsis = true;
            this.btnRetry.BackgroundSkin = "BlueButton";
            this.btnRetry.Location = new System.Drawing.Point(517, 338);
            this.btnRetry.Name = "btnRetry";
            this.btnRetry.Size = new System.Drawing.Size(136, 32);
            this.btnRetry.Text = "Show Again";
            this.btnRetry.Click += new System.EventHandler(this.btnRetry_Click);
            // 
            // labNotice
            // 
            this.labNotice.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labNotice.AutoEllipsis = true;
            this.labNotice.AutoSize = true;
            this.labNotice.Location = new System.Drawing.Point(385, 348);
            this.labNotice.Name = "labNotice";
            this.labNotice.Size = new System.Drawing.Size(113, 13);
            this.labNotice.Text = "Can\'t see this popup? ";
            this.labNotice.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // SetupAuthForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(681, 396);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.gImage1);
            this.GControls.Add(this.imgSleep2);
            this.GControls.Add(this.labTip2);
            this.GControls.Add(this.labSleepTitle);
            this.GControls.Add(this.labTip3);
            this.GControls.Add(this.btnRetry);
            this.GControls.Add(this.labNotice);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupAuthForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Device auth";
            this.Shown += new System.EventHandler(this.SetupAuthForm_Shown);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.SetupAuthForm_PreviewKeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.gImage1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgSleep2)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
