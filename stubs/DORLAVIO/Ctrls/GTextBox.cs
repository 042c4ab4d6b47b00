// Stand-in for DORLAVIO.Ctrls.GTextBox and GEdit (the skinned text boxes): Windows Forms TextBoxes
// that show a grey hint while empty and unfocused, with the skinned controls' members.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DORLAVIO.Ctrls
{
	/// <summary>
	/// Draws the hint of an empty text box.
	/// </summary>
	internal static class PlaceHolder
	{
		public const int WM_PAINT = 0x000F;

		public static void Draw(TextBox box, string text)
		{
			if (string.IsNullOrEmpty(text) || box.TextLength > 0 || box.Focused)
				return;
			using (Graphics g = box.CreateGraphics())
			{
				Rectangle r = box.ClientRectangle;
				r.Inflate(-2, -1);
				TextFormatFlags flags = TextFormatFlags.NoPrefix | (box.Multiline ? TextFormatFlags.WordBreak : TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
				TextRenderer.DrawText(g, text, box.Font, r, SystemColors.GrayText, flags);
			}
		}
	}

	public class GTextBox : TextBox, GControl, IGControlHooks
	{
		private string placeHolderText;
		private bool smoothScroll;

		/// <summary>
		/// The grey hint shown while the box is empty and unfocused.
		/// </summary>
		[DefaultValue(null)]
		[Localizable(true)]
		public string PlaceHolderText
		{
			get { return this.placeHolderText; }
			set
			{
				this.placeHolderText = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Whether the skin scrolls smoothly (the system scrolls by lines).
		/// </summary>
		[DefaultValue(false)]
		public bool SmoothScroll
		{
			get { return this.smoothScroll; }
			set { this.smoothScroll = value; }
		}

		/// <summary>
		/// The scroll bars of a multi-line box.
		/// </summary>
		[DefaultValue(RichTextBoxScrollBars.None)]
		public new RichTextBoxScrollBars ScrollBars
		{
			get
			{
				switch (base.ScrollBars)
				{
					case System.Windows.Forms.ScrollBars.Horizontal:
						return RichTextBoxScrollBars.Horizontal;
					case System.Windows.Forms.ScrollBars.Vertical:
						return RichTextBoxScrollBars.Vertical;
					case System.Windows.Forms.ScrollBars.Both:
						return RichTextBoxScrollBars.Both;
					default:
						return RichTextBoxScrollBars.None;
				}
			}
			set
			{
				switch (value)
				{
					case RichTextBoxScrollBars.Horizontal:
					case RichTextBoxScrollBars.ForcedHorizontal:
						base.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
						break;
					case RichTextBoxScrollBars.Vertical:
					case RichTextBoxScrollBars.ForcedVertical:
						base.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
						break;
					case RichTextBoxScrollBars.Both:
					case RichTextBoxScrollBars.ForcedBoth:
						base.ScrollBars = System.Windows.Forms.ScrollBars.Both;
						break;
					default:
						base.ScrollBars = System.Windows.Forms.ScrollBars.None;
						break;
				}
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			this.Invalidate();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			this.Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			this.Invalidate();
		}

		#region Skinned control members

		private bool visibleCore = true;

		/// <summary>
		/// Raised when the mouse is over the control, to let it pass the mouse through or act as
		/// the window caption.
		/// </summary>
		public event GControlHitTestEventHandler HitTesting;

		/// <summary>
		/// Raised before the control's tool tip shows.
		/// </summary>
		public event GControlToolTipHandler GetToolTip;

		/// <summary>
		/// Docked, the control keeps its margins from the container's edges.
		/// </summary>
		[DefaultValue(false)]
		public bool DockWithMargin
		{
			get { return GControlSupport.GetDockWithMargin(this); }
			set { GControlSupport.SetDockWithMargin(this, value); }
		}

		[DefaultValue(null)]
		public string ToolTip
		{
			get { return GControlSupport.GetToolTip(this); }
			set { GControlSupport.SetToolTip(this, value); }
		}

		/// <summary>
		/// The control's own visibility, whatever its parent's.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool VisibleCore
		{
			get { return this.visibleCore; }
			set { this.Visible = value; }
		}

		protected override void SetVisibleCore(bool value)
		{
			this.visibleCore = value;
			base.SetVisibleCore(value);
		}

		Control IGControlHooks.Control
		{
			get { return this; }
		}

		void IGControlHooks.RaiseHitTesting(GControlHitTestEventArgs e)
		{
			GControlHitTestEventHandler handler = this.HitTesting;
			if (handler != null)
				handler(this, e);
		}

		void IGControlHooks.RaiseGetToolTip(GControlToolTipEventArgs e)
		{
			GControlToolTipHandler handler = this.GetToolTip;
			if (handler != null)
				handler(this, e);
		}

		protected override void WndProc(ref Message m)
		{
			if (GControlSupport.HitTest(this, ref m))
				return;
			base.WndProc(ref m);
			if (m.Msg == PlaceHolder.WM_PAINT)
				PlaceHolder.Draw(this, this.placeHolderText);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!GControlSupport.MouseDown(this, e))
				base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!GControlSupport.MouseMove(this, e))
				base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (!GControlSupport.MouseUp(this))
				base.OnMouseUp(e);
		}

		protected override void OnClick(EventArgs e)
		{
			MouseEventArgs me = e as MouseEventArgs;
			if (me != null && base.Parent != null && GControlSupport.IsTransparent(this, me.Location))
			{
				this.InvokeOnClick(base.Parent, e);
				return;
			}
			base.OnClick(e);
		}

		#endregion
	}

	/// <summary>
	/// A one-line skinned edit box; out of edit mode it only shows its text.
	/// </summary>
	public class GEdit : TextBox, GControl, IGControlHooks
	{
		private string placeHolderText;
		private bool editMode = true;

		/// <summary>
		/// The grey hint shown while the box is empty and unfocused.
		/// </summary>
		[DefaultValue(null)]
		[Localizable(true)]
		public string PlaceHolderText
		{
			get { return this.placeHolderText; }
			set
			{
				this.placeHolderText = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// False makes the box read-only.
		/// </summary>
		[DefaultValue(true)]
		public bool EditMode
		{
			get { return this.editMode; }
			set
			{
				this.editMode = value;
				this.ReadOnly = !value;
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			this.Invalidate();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			this.Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			this.Invalidate();
		}

		#region Skinned control members

		private bool visibleCore = true;

		/// <summary>
		/// Raised when the mouse is over the control, to let it pass the mouse through or act as
		/// the window caption.
		/// </summary>
		public event GControlHitTestEventHandler HitTesting;

		/// <summary>
		/// Raised before the control's tool tip shows.
		/// </summary>
		public event GControlToolTipHandler GetToolTip;

		/// <summary>
		/// Docked, the control keeps its margins from the container's edges.
		/// </summary>
		[DefaultValue(false)]
		public bool DockWithMargin
		{
			get { return GControlSupport.GetDockWithMargin(this); }
			set { GControlSupport.SetDockWithMargin(this, value); }
		}

		[DefaultValue(null)]
		public string ToolTip
		{
			get { return GControlSupport.GetToolTip(this); }
			set { GControlSupport.SetToolTip(this, value); }
		}

		/// <summary>
		/// The control's own visibility, whatever its parent's.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool VisibleCore
		{
			get { return this.visibleCore; }
			set { this.Visible = value; }
		}

		protected override void SetVisibleCore(bool value)
		{
			this.visibleCore = value;
			base.SetVisibleCore(value);
		}

		Control IGControlHooks.Control
		{
			get { return this; }
		}

		void IGControlHooks.RaiseHitTesting(GControlHitTestEventArgs e)
		{
			GControlHitTestEventHandler handler = this.HitTesting;
			if (handler != null)
				handler(this, e);
		}

		void IGControlHooks.RaiseGetToolTip(GControlToolTipEventArgs e)
		{
			GControlToolTipHandler handler = this.GetToolTip;
			if (handler != null)
				handler(this, e);
		}

		protected override void WndProc(ref Message m)
		{
			if (GControlSupport.HitTest(this, ref m))
				return;
			base.WndProc(ref m);
			if (m.Msg == PlaceHolder.WM_PAINT)
				PlaceHolder.Draw(this, this.placeHolderText);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!GControlSupport.MouseDown(this, e))
				base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!GControlSupport.MouseMove(this, e))
				base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (!GControlSupport.MouseUp(this))
				base.OnMouseUp(e);
		}

		protected override void OnClick(EventArgs e)
		{
			MouseEventArgs me = e as MouseEventArgs;
			if (me != null && base.Parent != null && GControlSupport.IsTransparent(this, me.Location))
			{
				this.InvokeOnClick(base.Parent, e);
				return;
			}
			base.OnClick(e);
		}

		#endregion
	}
}
