// Stand-in for DORLAVIO.Forms.SkinForm and its helpers (the skinned window base of the program's
// forms). The window keeps the native frame and caption; the skin settings the program makes are
// kept, the form skin entry becomes the background image when the skin has it, and windows appear
// without animation.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using DORLAVIO.Engine;

namespace DORLAVIO.Forms
{
	/// <summary>
	/// How a window appears.
	/// </summary>
	public enum WindowAnimateType
	{
		None,
		Form,
		Edges,
		Fade,
		SlideIn,
		SlideInNone
	}

	/// <summary>
	/// Where the glyph of a button goes relative to its text.
	/// </summary>
	public enum TextGlyphRelation
	{
		Overlay,
		GlyphAboveText,
		TextAboveGlyph,
		GlyphBeforeText,
		TextBeforeGlyph,
		ProportionalToGlyph
	}

	/// <summary>
	/// The appear animation of a window.
	/// </summary>
	public class WindowTransition
	{
		public WindowAnimateType AnimateType { get; set; }

		public WindowTransition Clone()
		{
			WindowTransition copy = new WindowTransition();
			copy.AnimateType = this.AnimateType;
			return copy;
		}
	}

	public class ShowWindowEventArgs : EventArgs
	{
		private readonly bool show;

		public ShowWindowEventArgs(bool show)
		{
			this.show = show;
		}

		/// <summary>
		/// True when the window is being shown, false when hidden.
		/// </summary>
		public bool Show
		{
			get { return this.show; }
		}
	}

	/// <summary>
	/// Sizes of the window frame.
	/// </summary>
	public class SkinMetrics
	{
		public int CaptionHeight
		{
			get { return SystemInformation.CaptionHeight; }
		}
	}

	/// <summary>
	/// A caption button of a window.
	/// </summary>
	public class SkinCaptionButton
	{
		private readonly Form form;

		internal SkinCaptionButton(Form form)
		{
			this.form = form;
		}

		/// <summary>
		/// Where the button sits, in window coordinates: the native close button at the right
		/// end of the caption.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				Size button = SystemInformation.CaptionButtonSize;
				return new Rectangle(this.form.Width - SystemInformation.FrameBorderSize.Width - button.Width, 0, button.Width, button.Height);
			}
		}
	}

	public static class SkinUtils
	{
		/// <summary>
		/// The screen's resolution in dots per inch.
		/// </summary>
		public static int PixelsPerInch
		{
			get
			{
				try
				{
					using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
					{
						return (int)Math.Round(g.DpiX);
					}
				}
				catch (Exception)
				{
					return 96;
				}
			}
		}
	}

	public class SkinForm : Form
	{
		private static readonly WindowTransition defaultTransition = new WindowTransition();
		private static TextRenderingHint defaultTextRenderingHint = TextRenderingHint.SystemDefault;

		private readonly WindowTransition appearTransition;
		private readonly SkinMetrics skinMetrics = new SkinMetrics();
		private readonly SkinCaptionButton closeButton;
		private string skinName;
		private bool hideTitleText;

		public SkinForm()
		{
			this.appearTransition = defaultTransition.Clone();
			this.closeButton = new SkinCaptionButton(this);
		}

		/// <summary>
		/// How text is drawn in skinned windows.
		/// </summary>
		public static TextRenderingHint DefaultTextRenderingHint
		{
			get { return defaultTextRenderingHint; }
			set { defaultTextRenderingHint = value; }
		}

		/// <summary>
		/// The appear animation new windows start with.
		/// </summary>
		public static WindowTransition DefaultTransition
		{
			get { return defaultTransition; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public WindowTransition AppearTransition
		{
			get { return this.appearTransition; }
		}

		[Browsable(false)]
		public SkinMetrics SkinMetrics
		{
			get { return this.skinMetrics; }
		}

		[Browsable(false)]
		public SkinCaptionButton CloseButton
		{
			get { return this.closeButton; }
		}

		/// <summary>
		/// The skin entry of the window; its image, when the skin has one, is the background.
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
		/// Whether the whole window, caption included, is drawn by the skin; the stand-in keeps
		/// the native caption either way.
		/// </summary>
		[DefaultValue(false)]
		public bool FullSkin { get; set; }

		/// <summary>
		/// Hides the title text in the caption (the window keeps it for the task bar).
		/// </summary>
		[DefaultValue(false)]
		public bool HideTitleText
		{
			get { return this.hideTitleText; }
			set { this.hideTitleText = value; }
		}

		protected override void SetVisibleCore(bool value)
		{
			bool changed = value != this.Visible;
			base.SetVisibleCore(value);
			if (changed)
				OnShowWindow(new ShowWindowEventArgs(value));
		}

		/// <summary>
		/// Called when the window is shown or hidden.
		/// </summary>
		protected virtual void OnShowWindow(ShowWindowEventArgs e)
		{
			if (e.Show)
				this.Invalidate(true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.TextRenderingHint = defaultTextRenderingHint;
			base.OnPaint(e);
		}
	}
}
