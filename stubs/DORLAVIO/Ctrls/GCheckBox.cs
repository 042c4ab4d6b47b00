// Stand-in for DORLAVIO.Ctrls.GCheckBox (the skinned check box): a Windows Forms CheckBox whose
// CheckStateChanged event tells the new state, with the skinned controls' members.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Engine;

namespace DORLAVIO.Ctrls
{
	public class CheckStateChangedEventArgs : EventArgs
	{
		public CheckStateChangedEventArgs(CheckState newState)
		{
			this.NewState = newState;
		}

		/// <summary>
		/// The state the box took; a handler may set another, which the box then takes.
		/// </summary>
		public CheckState NewState { get; set; }
	}

	public delegate void CheckStateChangedEventHandler(object sender, CheckStateChangedEventArgs e);

	public class GCheckBox : CheckBox, GControl, IGControlHooks
	{
		private string skinName;
		private int spacing;
		private bool wordWrap = true;
		private ContentAlignment contentLayout = ContentAlignment.MiddleLeft;

		/// <summary>
		/// Raised after the check state changed, with the new state; a handler can change it.
		/// </summary>
		public new event CheckStateChangedEventHandler CheckStateChanged;

		protected override void OnCheckStateChanged(EventArgs e)
		{
			base.OnCheckStateChanged(e);
			CheckStateChangedEventHandler handler = this.CheckStateChanged;
			if (handler == null)
				return;
			CheckStateChangedEventArgs args = new CheckStateChangedEventArgs(this.CheckState);
			handler(this, args);
			if (args.NewState != this.CheckState)
				this.CheckState = args.NewState;
		}

		/// <summary>
		/// The skin entry of the check mark images; the system draws the box when the skin has
		/// none.
		/// </summary>
		[DefaultValue(null)]
		public string SkinName
		{
			get { return this.skinName; }
			set
			{
				this.skinName = value;
				Image image = SkinEngine.GetImage(value);
				if (image != null)
					this.Image = image;
			}
		}

		/// <summary>
		/// The gap in pixels between the box and the text.
		/// </summary>
		[DefaultValue(0)]
		public int Spacing
		{
			get { return this.spacing; }
			set
			{
				this.spacing = Math.Max(0, value);
				Padding padding = this.Padding;
				padding.Left = this.spacing;
				this.Padding = padding;
			}
		}

		/// <summary>
		/// Where the text sits.
		/// </summary>
		[DefaultValue(ContentAlignment.MiddleLeft)]
		public ContentAlignment ContentLayout
		{
			get { return this.contentLayout; }
			set
			{
				this.contentLayout = value;
				this.TextAlign = value;
			}
		}

		/// <summary>
		/// False keeps the text on one line, cut with an ellipsis.
		/// </summary>
		[DefaultValue(true)]
		public bool WordWrap
		{
			get { return this.wordWrap; }
			set
			{
				this.wordWrap = value;
				if (!value)
					this.AutoEllipsis = true;
			}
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
