// Stand-in for DORLAVIO.Ctrls.GButton and GContainerButton (the skinned buttons): Windows Forms
// Buttons with skin images for background and glyph, a checked state (optionally toggled by
// clicks and exclusive within a group of sibling buttons) and the skinned controls' members.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Engine;
using DORLAVIO.Forms;

namespace DORLAVIO.Ctrls
{
	public class GButton : Button, GControl, IGControlHooks, IGLanguageTarget
	{
		private bool isChecked;
		private bool autoCheck;
		private bool checkAsPressed;
		private int groupIndex;
		private string backgroundSkin;
		private string glyphSkin;
		private string skinName;
		private bool useSysBackground = true;
		private bool wordWrap = true;
		private int spacing;
		private TextGlyphRelation textGlyphRelation = TextGlyphRelation.Overlay;
		private ContentAlignment contentLayout = ContentAlignment.MiddleCenter;

		/// <summary>
		/// The skin entry of the whole button.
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
					this.BackgroundImage = image;
			}
		}

		/// <summary>
		/// The skin entry drawn behind the button's content; empty draws none.
		/// </summary>
		[DefaultValue(null)]
		public string BackgroundSkin
		{
			get { return this.backgroundSkin; }
			set
			{
				this.backgroundSkin = value;
				this.BackgroundImage = SkinEngine.GetImage(value);
				if (this.BackgroundImage != null)
					this.BackgroundImageLayout = ImageLayout.Stretch;
			}
		}

		/// <summary>
		/// The skin entry of the button's glyph (its image).
		/// </summary>
		[DefaultValue(null)]
		public string GlyphSkin
		{
			get { return this.glyphSkin; }
			set
			{
				this.glyphSkin = value;
				this.Image = SkinEngine.GetImage(value);
			}
		}

		/// <summary>
		/// Whether the system draws the background; false leaves it to the skin and the back color.
		/// </summary>
		[DefaultValue(true)]
		public bool UseSysBackground
		{
			get { return this.useSysBackground; }
			set
			{
				this.useSysBackground = value;
				this.UseVisualStyleBackColor = value;
				this.FlatStyle = value ? FlatStyle.Standard : FlatStyle.Flat;
				if (!value)
					this.FlatAppearance.BorderSize = 0;
			}
		}

		/// <summary>
		/// Where the glyph goes relative to the text.
		/// </summary>
		[DefaultValue(TextGlyphRelation.Overlay)]
		public TextGlyphRelation TextGlyphRelation
		{
			get { return this.textGlyphRelation; }
			set
			{
				this.textGlyphRelation = value;
				switch (value)
				{
					case TextGlyphRelation.GlyphAboveText:
						this.TextImageRelation = TextImageRelation.ImageAboveText;
						break;
					case TextGlyphRelation.TextAboveGlyph:
						this.TextImageRelation = TextImageRelation.TextAboveImage;
						break;
					case TextGlyphRelation.GlyphBeforeText:
						this.TextImageRelation = TextImageRelation.ImageBeforeText;
						break;
					case TextGlyphRelation.TextBeforeGlyph:
						this.TextImageRelation = TextImageRelation.TextBeforeImage;
						break;
					default:
						this.TextImageRelation = TextImageRelation.Overlay;
						break;
				}
			}
		}

		/// <summary>
		/// Where the content (glyph and text together) sits in the button.
		/// </summary>
		[DefaultValue(ContentAlignment.MiddleCenter)]
		public ContentAlignment ContentLayout
		{
			get { return this.contentLayout; }
			set
			{
				this.contentLayout = value;
				this.TextAlign = value;
				this.ImageAlign = value;
			}
		}

		/// <summary>
		/// The gap in pixels the skin puts between the glyph and the text (the system drawing
		/// keeps its own gap).
		/// </summary>
		[DefaultValue(0)]
		public int Spacing
		{
			get { return this.spacing; }
			set { this.spacing = Math.Max(0, value); }
		}

		/// <summary>
		/// Whether the skin wraps the text (the system drawing wraps text that does not fit).
		/// </summary>
		[DefaultValue(true)]
		public bool WordWrap
		{
			get { return this.wordWrap; }
			set { this.wordWrap = value; }
		}

		/// <summary>
		/// A click toggles Checked (in a group it checks the button).
		/// </summary>
		[DefaultValue(false)]
		public bool AutoCheck
		{
			get { return this.autoCheck; }
			set { this.autoCheck = value; }
		}

		/// <summary>
		/// A checked button is drawn pressed.
		/// </summary>
		[DefaultValue(false)]
		public bool CheckAsPressed
		{
			get { return this.checkAsPressed; }
			set
			{
				this.checkAsPressed = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Sibling buttons with the same non-zero group index are checked one at a time.
		/// </summary>
		[DefaultValue(0)]
		public int GroupIndex
		{
			get { return this.groupIndex; }
			set { this.groupIndex = value; }
		}

		[DefaultValue(false)]
		public bool Checked
		{
			get { return this.isChecked; }
			set
			{
				if (value == this.isChecked)
					return;
				this.isChecked = value;
				if (value && this.groupIndex != 0 && this.Parent != null)
				{
					foreach (Control sibling in this.Parent.Controls)
					{
						GButton other = sibling as GButton;
						if (other != null && other != this && other.groupIndex == this.groupIndex)
							other.Checked = false;
					}
				}
				this.Invalidate();
			}
		}

		protected override void OnClick(EventArgs e)
		{
			if (this.autoCheck)
				this.Checked = this.groupIndex != 0 ? true : !this.isChecked;
			ClickCore(e);
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);
			if (this.isChecked)
			{
				Rectangle r = this.ClientRectangle;
				if (this.checkAsPressed)
					ControlPaint.DrawBorder3D(pevent.Graphics, r, Border3DStyle.Sunken);
				else
					ControlPaint.DrawBorder(pevent.Graphics, r, SystemColors.Highlight, ButtonBorderStyle.Solid);
			}
		}

		/// <summary>
		/// Called on the button when the program's language changed.
		/// </summary>
		protected virtual void OnLanguageChanged(EventArgs args)
		{
			this.Invalidate();
		}

		void IGLanguageTarget.NotifyLanguageChanged()
		{
			OnLanguageChanged(EventArgs.Empty);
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

		private void ClickCore(EventArgs e)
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
	/// A skinned button that lays out a glyph and a caption as one piece of content.
	/// </summary>
	public class GContainerButton : GButton
	{
		public GContainerButton()
		{
			this.TextGlyphRelation = TextGlyphRelation.GlyphAboveText;
		}
	}
}
