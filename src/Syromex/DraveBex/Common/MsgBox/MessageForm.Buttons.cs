using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Localization;

namespace Syromex.DraveBex.Common.MsgBox
{
	/// <summary>
	/// What the program's message boxes set on a MessageForm besides the message: the caption of
	/// the OK button, the buttons asked for and a box without buttons.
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
		/// Shows the buttons asked for, placed from the left as btnYes, btnOK and btnCancel the way
		/// the typed boxes (YesNoMessageForm, YesNoCancelMessageForm, ...) place them; each one
		/// answers what it says. OK alone sits at the right and also answers Esc.
		/// </summary>
		private void SetButtons(MessageBoxButtons buttons)
		{
			GButton[] places = { this.btnYes, this.btnOK, this.btnCancel };
			DialogResult[] results;
			switch (buttons)
			{
				case MessageBoxButtons.OKCancel:
					results = new[] { DialogResult.None, DialogResult.OK, DialogResult.Cancel };
					break;
				case MessageBoxButtons.YesNo:
					results = new[] { DialogResult.None, DialogResult.Yes, DialogResult.No };
					break;
				case MessageBoxButtons.YesNoCancel:
					results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
					break;
				case MessageBoxButtons.RetryCancel:
					results = new[] { DialogResult.None, DialogResult.Retry, DialogResult.Cancel };
					break;
				case MessageBoxButtons.AbortRetryIgnore:
					results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
					break;
				default:
					results = new[] { DialogResult.None, DialogResult.OK, DialogResult.None };
					this.btnOK.Left = this.btnCancel.Left;
					this.CancelButton = this.btnOK;
					break;
			}
			for (int i = 0; i < places.Length; i++)
			{
				places[i].Visible = results[i] != DialogResult.None;
				places[i].DialogResult = results[i];
				places[i].Text = ML.GetText("INF_" + results[i], results[i].ToString());
			}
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
