// Stand-in for DORLAVIO.Ctrls.GLinkLabel (the skinned link label): a Windows Forms LinkLabel
// whose LinkClicked event carries the skinned controls' arguments.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DORLAVIO.Ctrls
{
	public class GLinkLabelLinkClickedEventArgs : EventArgs
	{
		private readonly LinkLabel.Link link;
		private readonly MouseButtons button;

		public GLinkLabelLinkClickedEventArgs(LinkLabel.Link link, MouseButtons button)
		{
			this.link = link;
			this.button = button;
		}

		public LinkLabel.Link Link
		{
			get { return this.link; }
		}

		public MouseButtons Button
		{
			get { return this.button; }
		}
	}

	public delegate void GLinkLabelLinkClickedEventHandler(object sender, GLinkLabelLinkClickedEventArgs e);

	public class GLinkLabel : LinkLabel, GControl, IGControlHooks
	{
		private bool autoHeight;
		private bool wordWrap = true;
		/// <summary>
		/// The label's text; simple HTML markup in it (e.g. font colours) is shown as plain text,
		/// and the part inside <a>...</a>, if any, becomes the link area. The text read back is
		/// the plain text the label shows.
		/// </summary>
		public override string Text
		{
			get { return base.Text; }
			set
			{
				string plain = HtmlText.Strip(value);
				base.Text = plain;
				int start = value == null ? -1 : value.IndexOf("<a", StringComparison.OrdinalIgnoreCase);
				int end = start < 0 ? -1 : value.IndexOf("</a>", start, StringComparison.OrdinalIgnoreCase);
				if (end > start)
				{
					int linkStart = HtmlText.Strip(value.Substring(0, start)).Length;
					int open = value.IndexOf('>', start) + 1;
					int linkLength = HtmlText.Strip(value.Substring(open, end - open)).Length;
					this.LinkArea = new LinkArea(linkStart, linkLength);
				}
			}
		}

		/// <summary>
		/// Raised when a link of the label is clicked.
		/// </summary>
		public new event GLinkLabelLinkClickedEventHandler LinkClicked;

		protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
		{
			base.OnLinkClicked(e);
			GLinkLabelLinkClickedEventHandler handler = this.LinkClicked;
			if (handler != null)
				handler(this, new GLinkLabelLinkClickedEventArgs(e.Link, e.Button));
		}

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
		/// False keeps the text on one line (the label grows sideways instead of wrapping).
		/// </summary>
		[DefaultValue(true)]
		public bool WordWrap
		{
			get { return this.wordWrap; }
			set
			{
				this.wordWrap = value;
				FitHeight();
			}
		}

		private void FitHeight()
		{
			if (!this.autoHeight || this.AutoSize || this.Width <= 0)
				return;
			Size proposed = this.wordWrap ? new Size(this.Width, 0) : Size.Empty;
			int height = GetPreferredSize(proposed).Height;
			if (height > 0 && height != this.Height)
				this.Height = height;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			FitHeight();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			FitHeight();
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
}
