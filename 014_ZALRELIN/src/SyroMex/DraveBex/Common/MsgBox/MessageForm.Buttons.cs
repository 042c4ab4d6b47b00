namespace Syromex.DraveBex.Common.MsgBox
{
	/// <summary>
	/// What the program's message boxes set on a MessageForm besides the message: the caption of
	/// the OK button and a box without buttons.
	/// </summary>
	public partial class MessageForm
	{
		/// <summary>
		/// The caption of the OK button.
		/// </summary>
		public string OKButtonText
		{
			get { return this.btnOK.Text; }
			set { this.btnOK.Text = value; }
		}

		/// <summary>
		/// Hides every button, for a box that closes on its own (a wait notice).
		/// </summary>
		protected void HideButtons()
		{
			this.btnOK.Visible = false;
			this.btnCancel.Visible = false;
			this.btnYes.Visible = false;
		}
	}
}
