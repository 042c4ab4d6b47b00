// Stand-in for DORLAVIO.Ctrls.GLabel (the skinned label): a Windows Forms Label with the skinned
// controls' members, a height that can follow its wrapped text, and single-line drawing.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DORLAVIO.Ctrls
{
	public class GLabel : Label, GControl, IGControlHooks
	{
		private bool autoHeight;
		private bool wordWrap = true;

		/// <summary>
		/// The height follows the text wrapped at the label's width.
		/// </summary>
		[DefaultValue(false)]
		public bool AutoHeight
		{
			get { return this.autoHeight; }
			set
			{
				this.autoHeight = value;
				FitHeight();
			}
		}

		/// <summary>
		/// False draws the text on one line.
		/// </summary>
		[DefaultValue(true)]
		public bool WordWrap
		{
			get { return this.wordWrap; }
			set
			{
				this.wordWrap = value;
				this.Invalidate();
			}
		}

		private void FitHeight()
		{
			if (!this.autoHeight || this.AutoSize || this.Width <= 0)
				return;
			int height = GetPreferredSize(new Size(this.Width, 0)).Height;
			if (height > 0 && height != this.Height)
				this.Height = height;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			FitHeight();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			FitHeight();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			FitHeight();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (this.wordWrap || this.AutoSize)
			{
				base.OnPaint(e);
				return;
			}
			TextFormatFlags flags = TextLayout.FlagsFor(this.TextAlign) | TextFormatFlags.SingleLine;
			if (this.AutoEllipsis)
				flags |= TextFormatFlags.EndEllipsis;
			Color color = this.Enabled ? this.ForeColor : SystemColors.GrayText;
			TextRenderer.DrawText(e.Graphics, this.Text, this.Font, LayoutUtils.Deflate(this.ClientRectangle, this.Padding), color, flags);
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
			if (!GControlSupport.HitTest(this, ref m))
				base.WndProc(ref m);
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
	/// Text layout helpers of the skinned controls.
	/// </summary>
	internal static class TextLayout
	{
		public static TextFormatFlags FlagsFor(ContentAlignment align)
		{
			TextFormatFlags flags = TextFormatFlags.NoPrefix;
			switch (align)
			{
				case ContentAlignment.TopCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.BottomCenter:
					flags |= TextFormatFlags.HorizontalCenter;
					break;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					flags |= TextFormatFlags.Right;
					break;
			}
			switch (align)
			{
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.MiddleRight:
					flags |= TextFormatFlags.VerticalCenter;
					break;
				case ContentAlignment.BottomLeft:
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
					flags |= TextFormatFlags.Bottom;
					break;
			}
			return flags;
		}
	}

	internal static class LayoutUtils
	{
		public static Rectangle Deflate(Rectangle r, Padding padding)
		{
			return new Rectangle(r.X + padding.Left, r.Y + padding.Top,
				Math.Max(0, r.Width - padding.Horizontal), Math.Max(0, r.Height - padding.Vertical));
		}
	}
}
