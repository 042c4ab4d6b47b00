// Stand-in for DORLAVIO.Ctrls.GPanel, GScrollableControl and GFlowLayoutPanel (the skinned
// containers): Windows Forms Panels holding skinned controls, with a skin background, scrolling
// helpers, and (for GFlowLayoutPanel) flow layout.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using DORLAVIO.Engine;

namespace DORLAVIO.Ctrls
{
	public class GPanel : Panel, GControl, IGControlContainer, IGControlHooks
	{
		private GControlCollection gControls;
		private string backgroundSkin;

		/// <summary>
		/// The skinned controls the panel holds.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GControlCollection GControls
		{
			get { return this.gControls ?? (this.gControls = new GControlCollection(this)); }
		}

		/// <summary>
		/// The skin entry drawn as the panel's background.
		/// </summary>
		[DefaultValue(null)]
		public string BackgroundSkin
		{
			get { return this.backgroundSkin; }
			set
			{
				this.backgroundSkin = value;
				Image image = SkinEngine.GetImage(value);
				this.BackgroundImage = image;
				if (image != null)
					this.BackgroundImageLayout = ImageLayout.Stretch;
			}
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			GControlSupport.ApplyDockMargins(this);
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

	public enum GScrollBars
	{
		None,
		Horizontal,
		Vertical,
		Both
	}

	/// <summary>
	/// The state of a container's vertical scroll bar.
	/// </summary>
	public class GScrollProperties
	{
		private readonly GScrollableControl owner;

		internal GScrollProperties(GScrollableControl owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// True while the user drags the scroll box.
		/// </summary>
		public bool Tracking
		{
			get { return this.owner.IsTracking; }
		}
	}

	/// <summary>
	/// A scrolling container of skinned controls. Its AutoScrollPosition is the scrolled distance
	/// (positive values).
	/// </summary>
	public class GScrollableControl : GPanel
	{
		private const int WM_VSCROLL = 0x0115;
		private const int SB_THUMBTRACK = 5;
		private const int SB_ENDSCROLL = 8;

		private readonly GScrollProperties verticalScroll;
		private GScrollBars scrollBars = GScrollBars.Both;
		private bool floatScrollBar;
		private bool tracking;

		public GScrollableControl()
		{
			this.verticalScroll = new GScrollProperties(this);
			this.AutoScroll = true;
		}

		/// <summary>
		/// Which scroll bars the container may show.
		/// </summary>
		[DefaultValue(GScrollBars.Both)]
		public GScrollBars ScrollBars
		{
			get { return this.scrollBars; }
			set
			{
				this.scrollBars = value;
				this.AutoScroll = value != GScrollBars.None;
				if (value != GScrollBars.None)
				{
					this.HorizontalScroll.Enabled = value == GScrollBars.Horizontal || value == GScrollBars.Both;
					base.VerticalScroll.Enabled = value == GScrollBars.Vertical || value == GScrollBars.Both;
				}
				this.PerformLayout();
			}
		}

		/// <summary>
		/// Whether the skin draws the scroll bar over the content (the system bar takes room).
		/// </summary>
		[DefaultValue(false)]
		public bool FloatScrollBar
		{
			get { return this.floatScrollBar; }
			set { this.floatScrollBar = value; }
		}

		internal bool IsTracking
		{
			get { return this.tracking; }
		}

		[Browsable(false)]
		public new GScrollProperties VerticalScroll
		{
			get { return this.verticalScroll; }
		}

		/// <summary>
		/// How far the content is scrolled, in positive pixels.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new Point AutoScrollPosition
		{
			get
			{
				Point p = base.AutoScrollPosition;
				return new Point(-p.X, -p.Y);
			}
			set { base.AutoScrollPosition = value; }
		}

		/// <summary>
		/// Scrolls so that the content at the given height is at the top.
		/// </summary>
		public void ScrollToVerticalPos(int y)
		{
			base.AutoScrollPosition = new Point(this.AutoScrollPosition.X, Math.Max(0, y));
		}

		/// <summary>
		/// Lays the content out again after the given control changed size; the stand-in lays it
		/// out at once whatever the flag.
		/// </summary>
		public void RequestReLayout(Control control, bool deferred)
		{
			this.PerformLayout(control, "Bounds");
		}

		/// <summary>
		/// Scrolls the control into view; the stand-in scrolls at once, without animation, whatever
		/// the flag.
		/// </summary>
		public void ScrollControlIntoView(Control control, bool animate)
		{
			base.ScrollControlIntoView(control);
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_VSCROLL)
			{
				int code = (int)(m.WParam.ToInt64() & 0xFFFF);
				if (code == SB_THUMBTRACK)
					this.tracking = true;
				else if (code == SB_ENDSCROLL)
					this.tracking = false;
			}
			base.WndProc(ref m);
		}

		protected override void OnScroll(ScrollEventArgs se)
		{
			this.tracking = se.Type == ScrollEventType.ThumbTrack;
			base.OnScroll(se);
		}
	}

	/// <summary>
	/// A scrolling container that lays its skinned controls out left to right, wrapping.
	/// </summary>
	public class GFlowLayoutPanel : GScrollableControl
	{
		private static readonly LayoutEngine flowLayout = new FlowLayoutPanel().LayoutEngine;

		public override LayoutEngine LayoutEngine
		{
			get { return flowLayout; }
		}
	}

}
