// Stand-in for the account framework's log-on dialog: asks for an email and a password; the
// caller hands them to the (refusing) licence-server stand-in.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Syromex.AppFramework.Foundation
{
	internal class LoginForm : Form
	{
		private readonly TextBox txtEmail;
		private readonly TextBox txtPassword;
		private readonly Button btnOK;

		public LoginForm()
		{
			this.Text = "Log in";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(320, 130);

			Label labEmail = new Label { Text = "Email:", Location = new Point(12, 15), AutoSize = true };
			this.txtEmail = new TextBox { Location = new Point(90, 12), Width = 216 };
			Label labPassword = new Label { Text = "Password:", Location = new Point(12, 47), AutoSize = true };
			this.txtPassword = new TextBox { Location = new Point(90, 44), Width = 216, UseSystemPasswordChar = true };
			this.btnOK = new Button { Text = "Log in", DialogResult = DialogResult.OK, Location = new Point(150, 90), Enabled = false };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(231, 90) };

			this.txtEmail.TextChanged += new EventHandler(this.OnInputChanged);
			this.txtPassword.TextChanged += new EventHandler(this.OnInputChanged);

			this.Controls.AddRange(new Control[] { labEmail, this.txtEmail, labPassword, this.txtPassword, this.btnOK, btnCancel });
			this.AcceptButton = this.btnOK;
			this.CancelButton = btnCancel;
		}

		private void OnInputChanged(object sender, EventArgs e)
		{
			this.btnOK.Enabled = this.txtEmail.Text.Trim().Length > 0 && this.txtPassword.Text.Length > 0;
		}

		public string Email
		{
			get { return this.txtEmail.Text.Trim(); }
		}

		public string Password
		{
			get { return this.txtPassword.Text; }
		}
	}
}
