namespace ZALRELIN.UI.Connection
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DORLAVIO.Ctrls;
    using DORLAVIO.Localization;

    /// <summary>
    /// 让用户选择设备的系统类型，然后显示对应的连接说明
    /// </summary>
    internal class DeviceGuideForm : GHostForm
    {
        private enum ClickType
        {
            None,
            Android,
            IOS,
            Windows,
            BlackBerry
        }

        private ClickType clickType = ClickType.None;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private DORLAVIO.Ctrls.GImage imgAndroidGuide;
        private DORLAVIO.Ctrls.GImage imgIOSGuide;
        private DORLAVIO.Ctrls.GImage imgWindowPhoneGuide;
        private DORLAVIO.Ctrls.GLabel labInfo;
        private DORLAVIO.Ctrls.GLabel labAndroid;
        private DORLAVIO.Ctrls.GLabel labIOS;
        private DORLAVIO.Ctrls.GLabel labWindowPhone;
        private DORLAVIO.Ctrls.GButton btnAndroidMask;
        private DORLAVIO.Ctrls.GButton btnIOSMask;
        private DORLAVIO.Ctrls.GButton btnWindowsPhoneMask;

        public DeviceGuideForm(IWin32Window owner)
        {
            this.InitializeComponent();

            this.labAndroid.Font = new Font(this.labAndroid.Font, FontStyle.Bold);
            this.labIOS.Font = new Font(this.labIOS.Font, FontStyle.Bold);
            this.labWindowPhone.Font = new Font(this.labWindowPhone.Font, FontStyle.Bold);
           
        }

        /// <summary>
        /// 显示连接设备的介绍界面
        /// </summary>
        private static DialogResult ShowDetailDeviceGuide(IWin32Window owner, string caption, ClickType clickType)
        {
            if (clickType.Equals(ClickType.None))
            {
                return DialogResult.None;
            }

            string title = string.Empty;
            string description = string.Empty;
            string skinName = string.Empty;

            switch (clickType)
            {
                case ClickType.Android:
                    return OpenUSBDebugForm.ShowDialog(owner, null, null);

                case ClickType.IOS:
                    using (iOSConnectGuideForm dlg = new iOSConnectGuideForm())
                    {
                        return dlg.ShowDialog(owner);
                    }
                   
                case ClickType.Windows:
                    title = ML.GetText("INF_DeviceWindowGuideTitle", "For Windows mobile devices,");
                    description = ML.GetText("INF_DeviceWindowGuideDescription", "we can only support the ones run Windows 8 or above. If your device can be supported, please re-plug your device to have a try again. If it still fails, try another USB hub.");
                    skinName = "IOSGuideSkin";
                    break;

                case ClickType.BlackBerry:
                    title = ML.GetText("INF_DeviceBlackBerryGuideTitle", "For BlackBerry devices");
                    description = ML.GetText("INF_DeviceBlackBerryGuideDescription", "we can only extract data from your BlackBerry device instead of connecting it dircectly. If you want to transfer data from your BlackBerry device to a new one, please click OK to contine. ");
                    skinName = "BlackBerryGuideSkin";
                    break;
            }

            return DeviceDetailForm.ShowDialog(owner, caption, title, description, skinName, clickType == ClickType.BlackBerry);
        }

        /// <summary>
        /// 显示连接设备的介绍界面，isBlackberryDevice变量传出点击的产品是否是黑莓
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, out bool isBlackberryDevice)
        {
            using (DeviceGuideForm dlg = new DeviceGuideForm(owner))
            {
                dlg.ShowDialog (owner);
                ClickType clickType = dlg.DeviceClickType;
                isBlackberryDevice = (clickType == ClickType.BlackBerry);

                return ShowDetailDeviceGuide(owner, dlg.Text, clickType);
            }
        }

        private void DeviceGuideForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.Equals(Keys.Escape))
            {
                this.DialogResult = DialogResult.Cancel;
            }
        }

        private void GuideClick(object obj, System.EventArgs e)
        {
            GControl ctrl = (GControl)obj;
            this.clickType = (ClickType)Convert.ToInt32(ctrl.Tag);
            this.Close();
        }

        private ClickType DeviceClickType
        {
            get
            {
                return this.clickType;
            }
        }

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
            this.labInfo = new DORLAVIO.Ctrls.GLabel();
            this.labAndroid = new DORLAVIO.Ctrls.GLabel();
            this.labIOS = new DORLAVIO.Ctrls.GLabel();
            this.labWindowPhone = new DORLAVIO.Ctrls.GLabel();
            this.btnAndroidMask = new DORLAVIO.Ctrls.GButton();
            this.btnIOSMask = new DORLAVIO.Ctrls.GButton();
            this.btnWindowsPhoneMask = new DORLAVIO.Ctrls.GButton();
            this.imgAndroidGuide = new DORLAVIO.Ctrls.GImage();
            this.imgIOSGuide = new DORLAVIO.Ctrls.GImage();
            this.imgWindowPhoneGuide = new DORLAVIO.Ctrls.GImage();
            ((System.ComponentModel.ISupportInitialize)(this.imgAndroidGuide)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgIOSGuide)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgWindowPhoneGuide)).BeginInit();
            this.SuspendLayout();
            // 
            // labInfo
            // 
            this.labInfo.Font = new System.Drawing.Font("Tahoma", 10.5F, System.Drawing.FontStyle.Bold);
            this.labInfo.Location = new System.Drawing.Point(31, 3);
            this.labInfo.Name = "labInfo";
            this.labInfo.Size = new System.Drawing.Size(466, 73);
            this.labInfo.Text = "Please select the OS of your device. ";
            this.labInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labAndroid
            // 
            this.labAndroid.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labAndroid.Location = new System.Drawing.Point(33, 203);
            this.labAndroid.Name = "labAndroid";
            this.labAndroid.Size = new System.Drawing.Size(98, 25);
            this.labAndroid.Tag = "1";
            this.labAndroid.Text = "Android";
            this.labAndroid.TextAlign = System.Drawing.ContentAlignment.TopCenter;            
            // 
            // labIOS
            // 
            this.labIOS.AutoEllipsis = true;
            this.labIOS.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labIOS.Location = new System.Drawing.Point(219, 203);
            this.labIOS.Name = "labIOS";
            this.labIOS.Size = new System.Drawing.Size(96, 25);
            this.labIOS.TabIndex = 4;
            this.labIOS.Tag = "2";
            this.labIOS.Text = "IOS";
            this.labIOS.TextAlign = System.Drawing.ContentAlignment.TopCenter;            
            // 
            // labWindowPhone
            // 
            this.labWindowPhone.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labWindowPhone.Location = new System.Drawing.Point(401, 203);
            this.labWindowPhone.Name = "labWindowPhone";
            this.labWindowPhone.Size = new System.Drawing.Size(94, 25);
            this.labWindowPhone.TabIndex = 5;
            this.labWindowPhone.Tag = "3";
            this.labWindowPhone.Text = "Windows";
            this.labWindowPhone.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnAndroidMask
            // 
            this.btnAndroidMask.BackgroundSkin = "btnAndroidDevice";            
            this.btnAndroidMask.Location = new System.Drawing.Point(31, 108);
            this.btnAndroidMask.Name = "btnAndroidMask";
            this.btnAndroidMask.Size = new System.Drawing.Size(100, 120);            
            this.btnAndroidMask.Tag = "1";
            this.btnAndroidMask.Click += new System.EventHandler(this.GuideClick);
            // 
            // btnIOSMask
            // 
            this.btnIOSMask.BackgroundSkin = "btnIOSDevce";
            this.btnIOSMask.Location = new System.Drawing.Point(217, 108);
            this.btnIOSMask.Name = "btnIOSMask";
            this.btnIOSMask.Size = new System.Drawing.Size(100, 120);
            this.btnIOSMask.TabIndex = 7;
            this.btnIOSMask.Tag = "2";
            this.btnIOSMask.Click += new System.EventHandler(this.GuideClick);
            // 
            // btnWindowsPhoneMask
            // 
            this.btnWindowsPhoneMask.BackgroundSkin = "btnWinPhoneDevice";            
            this.btnWindowsPhoneMask.Location = new System.Drawing.Point(397, 108);
            this.btnWindowsPhoneMask.Name = "btnWindowsPhoneMask";
            this.btnWindowsPhoneMask.Size = new System.Drawing.Size(100, 120);
            this.btnWindowsPhoneMask.TabIndex = 8;
            this.btnWindowsPhoneMask.Tag = "3";
            this.btnWindowsPhoneMask.Click += new System.EventHandler(this.GuideClick);
            // 
            // imgAndroidGuide
            // 
            this.imgAndroidGuide.Location = new System.Drawing.Point(31, 108);
            this.imgAndroidGuide.Name = "imgAndroidGuide";
            this.imgAndroidGuide.Size = new System.Drawing.Size(100, 120);
            this.imgAndroidGuide.SkinName = "imgAndroidGuide";
            this.imgAndroidGuide.Tag = "1";
            this.imgAndroidGuide.Click += new System.EventHandler(this.GuideClick);
            // 
            // imgIOSGuide
            // 
            this.imgIOSGuide.Location = new System.Drawing.Point(217, 108);
            this.imgIOSGuide.Name = "imgIOSGuide";
            this.imgIOSGuide.Size = new System.Drawing.Size(100, 120);
            this.imgIOSGuide.SkinName = "imgIOSGuide";
            this.imgIOSGuide.TabIndex = 1;
            this.imgIOSGuide.Tag = "2";
            this.imgIOSGuide.Click += new System.EventHandler(this.GuideClick);
            // 
            // imgWindowPhoneGuide
            // 
            this.imgWindowPhoneGuide.Location = new System.Drawing.Point(397, 108);
            this.imgWindowPhoneGuide.Name = "imgWindowPhoneGuide";
            this.imgWindowPhoneGuide.Size = new System.Drawing.Size(100, 120);
            this.imgWindowPhoneGuide.SkinName = "imgWindowPhoneGuide";
            this.imgWindowPhoneGuide.TabIndex = 2;
            this.imgWindowPhoneGuide.Tag = "3";
            this.imgWindowPhoneGuide.Click += new System.EventHandler(this.GuideClick);
            // 
            // DeviceGuideForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(530, 340);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.imgAndroidGuide);
            this.GControls.Add(this.imgIOSGuide);
            this.GControls.Add(this.imgWindowPhoneGuide);
            this.GControls.Add(this.labInfo);
            this.GControls.Add(this.labAndroid);
            this.GControls.Add(this.labWindowPhone);
            this.GControls.Add(this.btnAndroidMask);
            this.GControls.Add(this.btnIOSMask);
            this.GControls.Add(this.btnWindowsPhoneMask);
            this.GControls.Add(this.labIOS);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceGuideForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Guide";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DeviceGuideForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.imgAndroidGuide)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgIOSGuide)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgWindowPhoneGuide)).EndInit();
            this.ResumeLayout(false);

        }


        #endregion
    }
}
