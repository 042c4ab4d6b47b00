// Stand-in for DORLAVIO.Ctrls.GImage (the skinned picture): a Windows Forms PictureBox that shows
// the image of its skin entry and can step through the frames of an animated image.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DORLAVIO.Engine;

namespace DORLAVIO.Ctrls
{
	public class GImage : PictureBox, GControl, IGControlHooks
	{
		private string skinName;
		private int animateFrame;
		private InterpolationMode interpolationMode = InterpolationMode.Default;

		/// <summary>
		/// The skin entry whose image the control shows.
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
				{
					this.Image = image;
					this.animateFrame = 0;
				}
			}
		}

		/// <summary>
		/// Whether the active skin has an image for SkinName.
		/// </summary>
		[Browsable(false)]
		public bool IsSkinValid
		{
			get { return SkinEngine.GetImage(this.skinName) != null; }
		}

		/// <summary>
		/// The number of frames of the image (1 for a still image, 0 without an image).
		/// </summary>
		[Browsable(false)]
		public int AnimateFrameCount
		{
			get
			{
				Image image = this.Image;
				if (image == null)
					return 0;
				if (Array.IndexOf(image.FrameDimensionsList, FrameDimension.Time.Guid) < 0)
					return 1;
				return image.GetFrameCount(FrameDimension.Time);
			}
		}

		/// <summary>
		/// The frame of the image shown.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int AnimateFrame
		{
			get { return this.animateFrame; }
			set
			{
				int count = this.AnimateFrameCount;
				if (count <= 1)
					return;
				int frame = Math.Max(0, Math.Min(count - 1, value));
				if (frame == this.animateFrame)
					return;
				this.animateFrame = frame;
				this.Image.SelectActiveFrame(FrameDimension.Time, frame);
				this.Invalidate();
			}
		}

		/// <summary>
		/// How the image is scaled.
		/// </summary>
		[DefaultValue(InterpolationMode.Default)]
		public InterpolationMode InterpolationMode
		{
			get { return this.interpolationMode; }
			set
			{
				this.interpolationMode = value;
				this.Invalidate();
			}
		}

		public void BeginInit()
		{
			((ISupportInitialize)this).BeginInit();
		}

		public void EndInit()
		{
			((ISupportInitialize)this).EndInit();
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			if (this.interpolationMode != InterpolationMode.Invalid)
				pe.Graphics.InterpolationMode = this.interpolationMode;
			base.OnPaint(pe);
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
