/*
 * Asks the user, in a sheet-style dialog, to confirm a copy from one phone to another before the
 * copy starts. The two phone names are stored by the constructor and written into the message
 * template when the form loads. Confirm returns OK and Re-select returns Cancel, both through the
 * Click handlers and through each button's DialogResult. A LocationChanged handler on both buttons
 * keeps Cancel placed to the left of OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Forms;

namespace ZALRELIN.UI.Transfer
{
	/// <summary>
	/// 复制前清除数据询问窗体
	/// </summary>
	internal class QueryClearBeforeCopyForm : GHostForm
	{
        private string srcPhone;
        private string dstPhone;

        private System.ComponentModel.IContainer components = null;
        private GLabel lbMessage;
        private GImage imgIcon;
        private GButton btnCancel;
        private GButton btnOK;

        /// <summary>
        /// 显示复制前清除数据询问窗体
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, string srcPhone, string dstPhone)
        {
            using (QueryClearBeforeCopyForm dlg = new QueryClearBeforeCopyForm(srcPhone, dstPhone))
            {
                // The form is disposed when the using block ends, after the sheet dialog's result
                // has been captured.
                return dlg.ShowSheetDialog(owner);
            }
        }

		/// <summary>
		/// 构造方法
		/// </summary>
		public QueryClearBeforeCopyForm(string srcPhone, string dstPhone)
		{
			InitializeComponent();

            this.srcPhone = srcPhone;
            this.dstPhone = dstPhone;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void QueyClearBeforeCopyForm_Load(object sender, EventArgs e)
        {
            var msg = this.lbMessage.Text;
            // {0} takes the source phone name and {1} the destination name. For example, "A" and
            // "B" give Copy form "A" to "B".
            this.lbMessage.Text = string.Format(msg, srcPhone, dstPhone);
        }

        private void btnOK_LocationChanged(object sender, EventArgs e)
        {
            // Keeps a 15-pixel gap to the left of OK. With OK at x=354 and Cancel 100 wide, Cancel
            // moves to 354 - 100 - 15 = 239. Because Cancel also raises this handler, that second
            // call computes the same position again.
            this.btnCancel.Left = this.btnOK.Left - this.btnCancel.Width - 15;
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
            this.lbMessage = new GLabel();
            this.imgIcon = new GImage();
            this.btnCancel = new GButton();
            this.btnOK = new GButton();
            ((System.ComponentModel.ISupportInitialize)(this.imgIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // lbMessage
            // 
            this.lbMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lbMessage.Location = new Point(77, 14);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new Size(378, 58);
            this.lbMessage.TabIndex = 11;
            this.lbMessage.Text = "Copy form \"{0}\" to \"{1}\"";
            this.lbMessage.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // imgIcon
            // 
            this.imgIcon.Location = new Point(11, 12);
            this.imgIcon.Name = "imgIcon";
            this.imgIcon.Size = new Size(60, 60);
            this.imgIcon.SkinName = "WarningIcon";
            this.imgIcon.TabIndex = 10;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.AutoSize = true;
            this.btnCancel.BackgroundSkin = "BlueButton";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(248, 101);
            this.btnCancel.MinimumSize = new Size(100, 32);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(100, 32);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Re-select";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.btnCancel.LocationChanged += new EventHandler(this.btnOK_LocationChanged);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.AutoSize = true;
            this.btnOK.BackgroundSkin = "GrayButton";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.ForeColor = Color.FromArgb(112, 189, 239);
            this.btnOK.Location = new Point(354, 101);
            this.btnOK.MinimumSize = new Size(100, 32);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(100, 32);
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "Confirm";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnOK.LocationChanged += new EventHandler(this.btnOK_LocationChanged);
            // 
            // QueryClearBeforeCopyForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(468, 145);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.GControls.Add(this.lbMessage);
            this.GControls.Add(this.imgIcon);
            this.GControls.Add(this.btnCancel);
            this.GControls.Add(this.btnOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QueryClearBeforeCopyForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Clear phone data before copy";
            this.Load += new EventHandler(this.QueyClearBeforeCopyForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.imgIcon)).EndInit();
            this.ResumeLayout(false);
        }
	}
}
