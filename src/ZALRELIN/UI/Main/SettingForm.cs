/*
 * A modal dialog for choosing the backup folder. On load it is prefilled from the shared app
 * config: the last-used directory, or else the default directory. The Open button shows a folder
 * browser and accepts only a folder that passes the write check. OK records the path at the front
 * of the config's backup directory list and as the latest directory, then creates the folder if it
 * does not exist. Cancel closes the dialog without changing the config.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.UI.MessageBoxes;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;


namespace ZALRELIN.UI.Main
{
    internal class SettingForm : GHostForm
    {
        private IContainer components = null;
        private GLabel lbBackupPath;
        private GEdit beBackupPath;
        private GButton btnOpenBackupFolder;
        private GButton btnOk;
        private GButton btnCancel;



        public SettingForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // An empty stored value is treated like null, so a blank last directory falls back to
            // the default.
            if (!String.IsNullOrEmpty(ZalrelinConfig.AppConfig.Backup.LastestDirectory))
            {
                beBackupPath.Text = ZalrelinConfig.AppConfig.Backup.LastestDirectory;
            }
            else
            {
                beBackupPath.Text = ZalrelinConfig.AppConfig.Backup.DefaultDirectory;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string backupPath = beBackupPath.Text;
            // If the box is empty the config is left as it was, but the dialog still closes with
            // OK because btnOk carries DialogResult.OK.
            if (!String.IsNullOrEmpty(backupPath))
            {
                // The stored array is copied into a list so a new path can be inserted before it
                // is written back.
                List<string> dirs = new List<string>(ZalrelinConfig.AppConfig.Backup.BackupDirectories);
                bool found = false;
                foreach (string dir in dirs)
                {
                    // The comparison is case-sensitive, so "D:\Backup" and "d:\backup" count as
                    // different entries and both can end up in the list.
                    found = String.Equals(dir, backupPath, StringComparison.CurrentCulture);
                    if (found)
                    {
                        break;
                    }
                }
                if (!found)
                {
                    // A new path goes to index 0, so the most recently added folder comes first; a
                    // path already in the list keeps its place.
                    dirs.Insert(0, backupPath);
                }
                ZalrelinConfig.AppConfig.Backup.BackupDirectories = dirs.ToArray();
                ZalrelinConfig.AppConfig.Backup.LastestDirectory = backupPath;


                if (!Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }
            }
        }

        private void btnOpenBackupFolder_Click(object sender, EventArgs e)
        {
            string path = beBackupPath.Text;

            using (FolderBrowserDialog fd = new FolderBrowserDialog())
            {
                fd.SelectedPath = path;

                if (fd.ShowDialog(this) == DialogResult.OK)
                {
                    // If the folder is not writable, a message is shown and the box keeps its
                    // previous text.
                    if (!CheckDirectoryAccess(fd.SelectedPath))
                    {
                        return;
                    }
                    beBackupPath.Text = fd.SelectedPath;
                    beBackupPath.SelectAll();
                    beBackupPath.Focus();
                }
            }
        }


        private bool CheckDirectoryAccess(string path)
        {
            bool result = true;
            // A null or empty path skips the check and is reported as writable.
            if (!string.IsNullOrEmpty(path))
            {
                if (!CommonUtil.CheckDirectoryCanWrite(path))
                {
                    SkinMessageBox.Show(this, ML.GetText(
                        "INF_DirIsReadOnly",
                        "The selected destination folder on your PC is  not writable. Please change another path and retry."
                        ));
                    result = false;
                }
            }
            return result;
        }

        private bool ValidatePath()
        {
            bool result = true;
            // Returns true only when the text is non-empty and names a directory that exists.
            var path = beBackupPath.Text;

            if (string.IsNullOrEmpty(path))
            {
                result = false;
            }

            if (!System.IO.Directory.Exists(path))
            {
                result = false;
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbBackupPath = new DORLAVIO.Ctrls.GLabel();
            this.beBackupPath = new DORLAVIO.Ctrls.GEdit();
            this.btnOpenBackupFolder = new DORLAVIO.Ctrls.GButton();
            this.btnOk = new DORLAVIO.Ctrls.GButton();
            this.btnCancel = new DORLAVIO.Ctrls.GButton();
            this.SuspendLayout();
            // 
            // lbBackupPath
            // 
            this.lbBackupPath.AutoSize = true;
            this.lbBackupPath.Location = new System.Drawing.Point(12, 17);
            this.lbBackupPath.Name = "lbBackupPath";
            this.lbBackupPath.Size = new System.Drawing.Size(63, 13);
            this.lbBackupPath.Text = "BackupPath";
            // 
            // beBackupPath
            // 
            this.beBackupPath.Cursor = System.Windows.Forms.Cursors.Default;
            this.beBackupPath.EditMode = false;
            this.beBackupPath.Location = new System.Drawing.Point(15, 36);
            this.beBackupPath.Name = "beBackupPath";
            this.beBackupPath.Size = new System.Drawing.Size(341, 24);
            this.beBackupPath.TabStop = true;
            // 
            // btnOpenBackupFolder
            // 
            this.btnOpenBackupFolder.BackgroundSkin = "MiniButton";
            this.btnOpenBackupFolder.Location = new System.Drawing.Point(362, 37);
            this.btnOpenBackupFolder.Name = "btnOpenBackupFolder";
            this.btnOpenBackupFolder.Size = new System.Drawing.Size(75, 23);
            this.btnOpenBackupFolder.TabIndex = 1;
            this.btnOpenBackupFolder.Text = "Open";
            this.btnOpenBackupFolder.Click += new System.EventHandler(this.btnOpenBackupFolder_Click);
            // 
            // btnOk
            // 
            this.btnOk.BackgroundSkin = "BlueButton";
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(119, 77);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(100, 32);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(237, 77);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 32);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            // 
            // SettingForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(457, 137);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.lbBackupPath);
            this.GControls.Add(this.beBackupPath);
            this.GControls.Add(this.btnOpenBackupFolder);
            this.GControls.Add(this.btnOk);
            this.GControls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SettingForm";
            this.ResumeLayout(false);
        }
    }
}
