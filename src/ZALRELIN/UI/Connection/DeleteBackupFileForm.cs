/*
 * Shows a yes/no dialog about deleting one backup file, with the file's name, size and creation
 * time. The file passed to the constructor is read in Load, which fills each designer label's
 * placeholder and gets the size from GetBackupLength. Yes returns OK and Enter presses it; No or
 * Escape returns Cancel. The caller reads that result, since the form deletes nothing itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ZALRELIN.Device;

namespace ZALRELIN.UI.Connection {
  internal class DeleteBackupFileForm : DORLAVIO.Ctrls.GHostForm {
    IBackupFileInfo fileInfo;

    public DeleteBackupFileForm() {
      InitializeComponent();
    }

    public DeleteBackupFileForm(IBackupFileInfo file)
      : this() {
        this.fileInfo = file;
    }
    #region Event
    private void DeleteBackupFileForm_Load(object sender, EventArgs e) {
      // Each label's designer text is used as a format string, so Load fills it only once; the
      // file-taking constructor must be used, or fileInfo is null here.
      lbFileName.Text = string.Format(lbFileName.Text, fileInfo.Name);
      // The label is single-line with an ellipsis, so the tooltip keeps the full name readable.
      lbFileName.ToolTip = fileInfo.Name;
      // The raw byte count is turned into display text by GetFileSizeStr.
      lbFileSize.Text = string.Format(lbFileSize.Text, ZALRELIN.Common.CommonUtil.GetFileSizeStr(GetBackupLength()));
      lbTime.Text = string.Format(lbTime.Text, fileInfo.CreationTime.ToString());
    }
    #endregion
    #region Interface
    /// <summary>
    /// A backup file that no longer exists reports a length of 0 rather than reading Length.
    /// </summary>
    public long GetBackupLength() {
      return fileInfo.Exists ? fileInfo.Length : 0;
    }

    #endregion

    /// <param name="disposing"> </param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private System.ComponentModel.IContainer components;

    private void InitializeComponent() {
      this.btnYes = new DORLAVIO.Ctrls.GButton();
      this.btnNo = new DORLAVIO.Ctrls.GButton();
      this.imgDeleteIcon = new DORLAVIO.Ctrls.GImage();
      this.lbPromptInfo = new DORLAVIO.Ctrls.GLabel();
      this.imgFileIcon = new DORLAVIO.Ctrls.GImage();
      this.lbFileName = new DORLAVIO.Ctrls.GLabel();
      this.lbFileSize = new DORLAVIO.Ctrls.GLabel();
      this.lbTime = new DORLAVIO.Ctrls.GLabel();
      ((System.ComponentModel.ISupportInitialize)(this.imgDeleteIcon)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.imgFileIcon)).BeginInit();
      this.SuspendLayout();
      // 
      // btnYes
      // 
      this.btnYes.BackgroundSkin = "BlueButton";
      this.btnYes.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnYes.Location = new System.Drawing.Point(241, 173);
      this.btnYes.Name = "btnYes";
      this.btnYes.Size = new System.Drawing.Size(100, 32);
      this.btnYes.Text = "Yes";
      // 
      // btnNo
      // 
      this.btnNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnNo.Location = new System.Drawing.Point(362, 173);
      this.btnNo.Name = "btnNo";
      this.btnNo.Size = new System.Drawing.Size(100, 32);
      this.btnNo.Text = "No";
      // 
      // imgDeleteIcon
      // 
      this.imgDeleteIcon.Location = new System.Drawing.Point(16, 17);
      this.imgDeleteIcon.Name = "imgDeleteIcon";
      this.imgDeleteIcon.Size = new System.Drawing.Size(50, 50);
      this.imgDeleteIcon.SkinName = "QuestionIcon";
      // 
      // lbPromptInfo
      // 
      this.lbPromptInfo.Location = new System.Drawing.Point(77, 12);
      this.lbPromptInfo.Name = "lbPromptInfo";
      this.lbPromptInfo.Size = new System.Drawing.Size(327, 60);
      this.lbPromptInfo.Text = "Are you sure you want to perminantely delete this backup fileInfo?";
      this.lbPromptInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // imgFileIcon
      // 
      this.imgFileIcon.Location = new System.Drawing.Point(80, 83);
      this.imgFileIcon.Name = "imgFileIcon";
      this.imgFileIcon.Size = new System.Drawing.Size(68, 87);
      this.imgFileIcon.SkinName = "imgBackupFileIcon";
      // 
      // lbFileName
      // 
      this.lbFileName.AutoEllipsis = true;
      this.lbFileName.AutoHeight = true;
      this.lbFileName.Location = new System.Drawing.Point(158, 90);
      this.lbFileName.Name = "lbFileName";
      this.lbFileName.Size = new System.Drawing.Size(301, 13);
      this.lbFileName.Text = "Name: {0}";
      this.lbFileName.WordWrap = false;
      // 
      // lbFileSize
      // 
      this.lbFileSize.AutoSize = true;
      this.lbFileSize.Location = new System.Drawing.Point(158, 109);
      this.lbFileSize.Name = "lbFileSize";
      this.lbFileSize.Size = new System.Drawing.Size(30, 13);
      this.lbFileSize.Text = "Size: {0}";
      // 
      // lbTime
      // 
      this.lbTime.AutoSize = true;
      this.lbTime.Location = new System.Drawing.Point(158, 129);
      this.lbTime.Name = "lbTime";
      this.lbTime.Size = new System.Drawing.Size(54, 13);
      this.lbTime.Text = "Edit Time: {0}";
      // 
      // DeleteBackupFileForm
      // 
      this.AcceptButton = this.btnYes;
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.CancelButton = this.btnNo;
      this.ClientSize = new System.Drawing.Size(474, 217);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.GControls.Add(this.btnYes);
      this.GControls.Add(this.btnNo);
      this.GControls.Add(this.imgDeleteIcon);
      this.GControls.Add(this.lbPromptInfo);
      this.GControls.Add(this.imgFileIcon);
      this.GControls.Add(this.lbFileName);
      this.GControls.Add(this.lbFileSize);
      this.GControls.Add(this.lbTime);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DeleteBackupFileForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Question";
      this.Load += new System.EventHandler(this.DeleteBackupFileForm_Load);
      ((System.ComponentModel.ISupportInitialize)(this.imgDeleteIcon)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.imgFileIcon)).EndInit();
      this.ResumeLayout(false);

    }
    /// <summary>
    /// Each button's DialogResult closes the dialog with that result when it is clicked.
    /// </summary>
    private DORLAVIO.Ctrls.GButton btnYes;
    private DORLAVIO.Ctrls.GButton btnNo;
    private DORLAVIO.Ctrls.GImage imgDeleteIcon;
    private DORLAVIO.Ctrls.GLabel lbPromptInfo;
    private DORLAVIO.Ctrls.GImage imgFileIcon;
    private DORLAVIO.Ctrls.GLabel lbFileName;
    private DORLAVIO.Ctrls.GLabel lbFileSize;
    private DORLAVIO.Ctrls.GLabel lbTime;
    #endregion
  }

}
