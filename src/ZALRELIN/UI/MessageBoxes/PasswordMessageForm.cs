using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;
using Syromex.DraveBex.Common.MsgBox;

namespace ZALRELIN.UI.MessageBoxes
{
	/// <summary>
	/// A message box that asks for a password (the one protecting the phone's backup) under its
	/// message; OK hands the typed text back through Input, Cancel skips the step.
	/// </summary>
	[DesignerCategory("Code")]
	internal class PasswordMessageForm : MessageForm
	{
		private const int InputHeight = 24;
		private const int InputGap = 10;

		private readonly GTextBox txtPassword;

		public PasswordMessageForm(string message, string caption, MessageBoxIcon icon)
			: base(message, caption, MessageBoxButtons.OKCancel, icon, MessageBoxDefaultButton.Button1)
		{
			this.txtPassword = new GTextBox();
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.UseSystemPasswordChar = true;
			this.txtPassword.Font = new Font("Tahoma", 9F);
			this.txtPassword.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			this.txtPassword.TabIndex = 0;
			this.GControls.Add(this.txtPassword);
		}

		/// <summary>
		/// The password typed.
		/// </summary>
		public string Input
		{
			get { return this.txtPassword.Text; }
		}

		/// <summary>
		/// OK and Cancel are shown, Yes is not; the box grows by one row for the password, which
		/// sits under the message at the message's width.
		/// </summary>
		protected override void InitMessageStyle()
		{
			this.btnYes.Visible = false;
			this.btnOK.Visible = true;
			this.btnCancel.Visible = true;
			this.btnOK.Text = ML.GetText("INF_OK", "OK");
			this.btnCancel.Text = ML.GetText("INF_Cancel", "Cancel");
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.GClientSize = new Size(this.GClientSize.Width, this.GClientSize.Height + InputHeight + InputGap);
			this.txtPassword.SetBounds(this.lblMessage.Left, this.lblMessage.Bottom + InputGap, this.lblMessage.Width, InputHeight);
			AdjustButton(this.btnOK);
			AdjustButton(this.btnCancel, this.btnOK);
			base.InitMessageStyle();
			this.txtPassword.Focus();
		}
	}
}
