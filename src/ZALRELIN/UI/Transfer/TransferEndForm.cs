/*
 * Shows a fixed dialog after a transfer, with a warning icon, a note and two buttons, and prefixes
 * any given tool tip text to the designer note. Clicking btnSE sets the static IsWipe flag and
 * closes with DialogResult.OK. btnCancel, also bound to Escape, closes with Cancel and leaves the
 * flag as it was.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;


namespace ZALRELIN.UI.Transfer
{
    class TransferEndForm : GHostForm
    {
        /// <summary>
        /// Shared across all instances; only btnSE_Click sets it, and nothing in this class sets it
        /// back to false.
        /// </summary>
        public static bool IsWipe = false;
		
        public TransferEndForm()
            : base()
        {
            InitializeComponent();
        }

        public TransferEndForm(string toolTip)
            : this()
        {
            this.lbNote.Text = toolTip + this.lbNote.Text;
        }

        /// <summary>
        /// Creates, shows modally and disposes a form, returning the button result; IsWipe tells
        /// afterwards whether btnSE was used.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window parent, string toolTip)
        {
            using (TransferEndForm form = new TransferEndForm(toolTip))
            {
                return form.ShowDialog(parent);
            }
        }

        private void btnSE_Click(object sender, EventArgs e)
        {
            IsWipe = true;
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnSE = new DORLAVIO.Ctrls.GButton();
            this.btnCancel = new DORLAVIO.Ctrls.GButton();
            this.imgDeleteIcon = new DORLAVIO.Ctrls.GImage();
            this.lbNote = new DORLAVIO.Ctrls.GLabel();
            ((System.ComponentModel.ISupportInitialize)(this.imgDeleteIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSE
            // 
            this.btnSE.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSE.BackgroundSkin = "BlueButton";
            this.btnSE.Location = new System.Drawing.Point(235, 137);
            this.btnSE.Name = "btnSE";
            this.btnSE.Size = new System.Drawing.Size(135, 32);
            this.btnSE.Text = "立即使用";
            this.btnSE.Click += new System.EventHandler(this.btnSE_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(387, 137);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(105, 32);
            this.btnCancel.Text = "以后再说";
            // 
            // imgDeleteIcon
            // 
            this.imgDeleteIcon.Location = new System.Drawing.Point(12, 27);
            this.imgDeleteIcon.Name = "imgDeleteIcon";
            this.imgDeleteIcon.Size = new System.Drawing.Size(60, 60);
            this.imgDeleteIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgDeleteIcon.SkinName = "WarningIcon";
            this.imgDeleteIcon.TabIndex = 1;
            // 
            // lbNote
            // 
            this.lbNote.Location = new System.Drawing.Point(85, 12);
            this.lbNote.Name = "lbNote";
            this.lbNote.Size = new System.Drawing.Size(407, 101);
            this.lbNote.Text = "你是否打算换掉旧手机?你是否以为使用恢复出厂设置就能测度删除数据?试试整机擦除扫描一下,可能会有意想不到的效果!";
            // 
            // TransferEndForm
            // 
            this.AcceptButton = this.btnSE;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(516, 181);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.btnSE);
            this.GControls.Add(this.btnCancel);
            this.GControls.Add(this.imgDeleteIcon);
            this.GControls.Add(this.lbNote);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TransferEndForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Transfer End";
            ((System.ComponentModel.ISupportInitialize)(this.imgDeleteIcon)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components = null;
        private DORLAVIO.Ctrls.GButton btnSE;
        private DORLAVIO.Ctrls.GButton btnCancel;
        private DORLAVIO.Ctrls.GImage imgDeleteIcon;
        private DORLAVIO.Ctrls.GLabel lbNote;
    }
}
