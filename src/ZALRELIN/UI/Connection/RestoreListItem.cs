/*
 * Draws one row of a backup restore list: a checkbox with the backup's display name, and a line
 * with its age and, once read, its size. The constructor derives the name from the backup type and
 * records the backup and its device. LoadBackupInfo has the object-parameter shape of a
 * WaitCallback. It reads the size once, then posts UpdateUI through SafeBeginInvoke to refresh the
 * label. The time label's colour follows the row's selection state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Common.Util;
using ZALRELIN.Device;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace ZALRELIN.UI.Connection
{
    internal class RestoreListItem : GCustomListViewItem
    {
        private IMobileDevice device;
        private IBackupFileInfo backupFileInfo;
        private Color saveTimeForeColor;
        /// <summary>
        /// A value of -1 means the size has not been read yet; zero or more is the cached length.
        /// </summary>
        private long cachedBackupSize = -1;

        public RestoreListItem()
        {
            this.InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Saves the designer colour after load so that deselecting the row can restore it.
            saveTimeForeColor = lbBackupTime.ForeColor;
        }

        public RestoreListItem(IBackupFileInfo file, ZALRELIN.UI.Main.BackupFileType fileType)
            : this()
        {
            // Any backup type not listed here leaves the checkbox text unset.
            switch (fileType)
            {
                case Main.BackupFileType.SyroMex:
                    // Keeps the text before the first underscore, so "Phone_backup.zip" shows as
                    // "Phone". A name without an underscore only loses its extension.
                    this.rbDeviceDetail.Text = file.Name.Contains("_") ? file.Name.Substring(0, file.Name.IndexOf('_')) : Path.GetFileNameWithoutExtension(file.Name);
                    break;
                case Main.BackupFileType.BlackBerry:
                    this.rbDeviceDetail.Text = Path.GetFileNameWithoutExtension(file.Name);
                    break;
                case Main.BackupFileType.iTunesBackup:
                case Main.BackupFileType.Kies:
                    this.rbDeviceDetail.Text = file.Name;
                    break;
                case Main.BackupFileType.MobileGo:
                    // A name that points to an existing file loses its path and extension;
                    // otherwise it is shown unchanged.
                    if (File.Exists(file.Name))
                    {
                        this.rbDeviceDetail.Text = Path.GetFileNameWithoutExtension(file.Name);
                    }
                    else
                    {
                        this.rbDeviceDetail.Text = file.Name;
                    }
                    break;
            }
            this.rbDeviceDetail.ToolTip = this.rbDeviceDetail.Text;
            this.backupFileInfo = file;
            this.device = file.Device;

            this.lbBackupTime.Text = GetTimeString(file.CreationTime);
        }

        /// <summary>
        /// Hands the name checkbox to the base class as this item's checkbox.
        /// </summary>
        protected override DORLAVIO.Ctrls.GCheckBox InitCheckBox()
        {
            return rbDeviceDetail;
        }

        public void LoadBackupInfo(object state)
        {
            // Reads Length only on the first call; later calls do nothing, so the label is updated
            // once.
            if (cachedBackupSize < 0)
            {
                cachedBackupSize = backupFileInfo.Length;
                this.SafeBeginInvoke(new System.Windows.Forms.MethodInvoker(UpdateUI));
            }
        }

        private void UpdateUI()
        {
            // Does nothing until a size has been cached.
            if (cachedBackupSize >= 0)
            {
                lbBackupTime.Text = string.Format("{0}, {1}", GetTimeString(backupFileInfo.CreationTime), ZALRELIN.Common.CommonUtil.GetFileSizeStr(cachedBackupSize));
                this.Invalidate();
            }
        }

        private string GetTimeString(DateTime createTime)
        {
            string t;
            // Days counts whole elapsed days, truncated. Under 24 hours gives 0 and shows the long
            // time. 36 hours gives 1 and uses the INF_1Day text. 3 days uses INF_nDay with 3. More
            // than 30 days, or a future time (negative), shows the short date.
            int numberDay = (DateTime.Now - createTime).Days;
            if (numberDay == 0)
            {
                t = createTime.ToLongTimeString();
            }
            else
            {
                if (numberDay <= 30)
                {
                    if (numberDay > 0)
                    {
                        t = string.Format(ML.GetText((numberDay > 1 ? "INF_nDay" : "INF_1Day"), "{0} days ago"), numberDay);
                    }
                    else
                    {
                        t = createTime.ToShortDateString();
                    }
                }
                else
                {
                    t = createTime.ToShortDateString();
                }
            }
            return t;
        }

        protected override void OnSelectedChanged(GCustomListSelectItemEventArgs e)
        {
            base.OnSelectedChanged(e);
            // A selected row uses the owner list's highlight colour; a deselected row gets back
            // the colour saved in OnLoad.
            if (e.NewState)
                this.lbBackupTime.ForeColor = this.Owner.ActualHighlightForeColor;
            else
                this.lbBackupTime.ForeColor = saveTimeForeColor;
        }

        public IBackupFileInfo BackupFileInfo
        {
            get { return backupFileInfo; }
        }
        
        public IMobileDevice Device
        {
            get { return device; }
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private DORLAVIO.Ctrls.GLabel lbBackupTime;
        private DORLAVIO.Ctrls.GCheckBox rbDeviceDetail;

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
            this.lbBackupTime = new DORLAVIO.Ctrls.GLabel();
            this.rbDeviceDetail = new DORLAVIO.Ctrls.GCheckBox();
            this.SuspendLayout();
            // 
            // lbBackupTime
            // 
            this.lbBackupTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lbBackupTime.AutoEllipsis = true;
            this.lbBackupTime.DockWithMargin = true;
            this.lbBackupTime.ForeColor = System.Drawing.Color.FromArgb(119, 119, 119);
            this.lbBackupTime.Location = new System.Drawing.Point(38, 22);
            this.lbBackupTime.Margin = new System.Windows.Forms.Padding(20, 3, 3, 3);
            this.lbBackupTime.Name = "lbBackupTime";
            this.lbBackupTime.Size = new System.Drawing.Size(232, 16);
            this.lbBackupTime.TabIndex = 2;
            this.lbBackupTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // rbDeviceDetail
            // 
            this.rbDeviceDetail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.rbDeviceDetail.AutoEllipsis = true;
            this.rbDeviceDetail.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.rbDeviceDetail.Location = new System.Drawing.Point(20, 3);
            this.rbDeviceDetail.Margin = new System.Windows.Forms.Padding(20, 3, 3, 3);
            this.rbDeviceDetail.MaximumSize = new System.Drawing.Size(290, 0);
            this.rbDeviceDetail.Name = "rbDeviceDetail";
            this.rbDeviceDetail.Size = new System.Drawing.Size(250, 22);
            this.rbDeviceDetail.SkinName = "cbState";
            this.rbDeviceDetail.TabIndex = 1;
            this.rbDeviceDetail.TabStop = false;
            // 
            // RestoreListItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.GControls.Add(this.rbDeviceDetail);
            this.GControls.Add(this.lbBackupTime);
            this.Name = "RestoreListItem";
            this.Size = new System.Drawing.Size(276, 50);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
