// Stand-in for DORLAVIO.Ctrls.GUserControl (the skinned user control): a Windows Forms
// UserControl holding skinned controls, loading its texts when it loads and when the language
// changes, with safe cross-thread calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Engine;
using DORLAVIO.Localization;

namespace DORLAVIO.Ctrls
{
	public class GUserControl : UserControl, GControl, IGControlContainer, IGControlHooks, IGLanguageTarget, ILocalizationContainer
	{
		private GControlCollection gControls;
		private bool languageLoaded;
		private string backgroundSkin;

		/// <summary>
		/// The skinned container the control is in, or null.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new IGControlContainer Parent
		{
			get { return base.Parent as IGControlContainer; }
			set { base.Parent = (Control)value; }
		}

		/// <summary>
		/// The window handle of the window the control is in (its own when it is in none).
		/// </summary>
		[Browsable(false)]
		public IntPtr ContainerHandle
		{
			get
			{
				Form form = this.FindForm();
				return form != null ? form.Handle : this.Handle;
			}
		}

		/// <summary>
		/// Whether the skin scrolls the control's content smoothly (the system scrolls by steps).
		/// </summary>
		[DefaultValue(false)]
		public bool SmoothScroll { get; set; }

		/// <summary>
		/// The skin entry drawn as the control's background.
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

		/// <summary>
		/// The skinned controls the control holds.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GControlCollection GControls
		{
			get { return this.gControls ?? (this.gControls = new GControlCollection(this)); }
		}

		/// <summary>
		/// Whether calls can be marshalled to the control's thread: it has a window handle and is not
		/// disposed.
		/// </summary>
		[Browsable(false)]
		public bool CanInvoke
		{
			get { return this.IsHandleCreated && !this.IsDisposed && !this.Disposing; }
		}

		/// <summary>
		/// Queues the method on the control's user-interface thread; nothing runs once the control
		/// is disposed.
		/// </summary>
		public IAsyncResult SafeBeginInvoke(Delegate method, params object[] args)
		{
			return GControlSupport.SafeBeginInvoke(this, method, args);
		}

		/// <summary>
		/// Runs the method on the control's user-interface thread and waits for it.
		/// </summary>
		public object SafeInvoke(Delegate method, params object[] args)
		{
			return GControlSupport.SafeInvoke(this, method, args);
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!this.DesignMode)
				LoadLanguage(false);
			base.OnLoad(e);
		}

		/// <summary>
		/// Called when the control's texts are to be set in the active language.
		/// </summary>
		protected virtual void OnLoadLanguage(EventArgs e)
		{
			this.Invalidate(true);
		}

		/// <summary>
		/// Called when the program's language changed.
		/// </summary>
		protected virtual void OnLanguageChanged(EventArgs args)
		{
			this.Invalidate(true);
		}

		public void ApplyLanguage()
		{
			LoadLanguage(true);
		}

		/// <summary>
		/// Loads the texts of the control and of the skinned controls in it; without force only
		/// those that have not loaded them yet.
		/// </summary>
		internal void LoadLanguage(bool force)
		{
			if (force || !this.languageLoaded)
			{
				this.languageLoaded = true;
				GControlSupport.RememberTexts(this);
				OnLoadLanguage(EventArgs.Empty);
			}
			LoadChildLanguage(this, force);
		}

		internal static void LoadChildLanguage(Control parent, bool force)
		{
			foreach (Control child in parent.Controls)
			{
				GUserControl control = child as GUserControl;
				if (control != null)
					control.LoadLanguage(force);
				else
					LoadChildLanguage(child, force);
			}
		}

		void IGLanguageTarget.NotifyLanguageChanged()
		{
			OnLanguageChanged(EventArgs.Empty);
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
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

		private bool layoutHidden;

		protected override void SetVisibleCore(bool value)
		{
			this.visibleCore = value;
			base.SetVisibleCore(value && !this.layoutHidden);
		}

		/// <summary>
		/// Hides the control for its container's layout (e.g. a collapsed tree node) without
		/// changing its own visibility.
		/// </summary>
		internal void SetLayoutHidden(bool hidden)
		{
			if (hidden == this.layoutHidden)
				return;
			this.layoutHidden = hidden;
			base.SetVisibleCore(this.visibleCore && !hidden);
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
