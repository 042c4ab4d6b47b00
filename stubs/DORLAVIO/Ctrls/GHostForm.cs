// Stand-in for DORLAVIO.Ctrls.GHostForm (the skinned window of the program's forms): a SkinForm
// holding skinned controls, loading its texts when it loads and when the language changes, with
// safe cross-thread calls, sheet dialogs (shown as ordinary modal dialogs) and the system window
// commands of its menu (Quit, Hide, Minimize, Zoom).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Forms;
using DORLAVIO.Localization;

namespace DORLAVIO.Ctrls
{
	public class GHostForm : SkinForm, IGControlContainer, IGLanguageTarget, ILocalizationContainer
	{
		private GControlCollection gControls;
		private bool languageLoaded;

		/// <summary>
		/// The skinned controls the window holds.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GControlCollection GControls
		{
			get { return this.gControls ?? (this.gControls = new GControlCollection(this)); }
		}

		/// <summary>
		/// The size of the window's content area.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size GClientSize
		{
			get { return this.ClientSize; }
			set { this.ClientSize = value; }
		}

		/// <summary>
		/// Shows the window modally over the owner (a sheet on the original's macOS look).
		/// </summary>
		public DialogResult ShowSheetDialog(IWin32Window owner)
		{
			return this.ShowDialog(owner);
		}

		/// <summary>
		/// Whether calls can be marshalled to the window's thread: it has a window handle and is not
		/// disposed.
		/// </summary>
		[Browsable(false)]
		public bool CanInvoke
		{
			get { return this.IsHandleCreated && !this.IsDisposed && !this.Disposing; }
		}

		/// <summary>
		/// Queues the method on the window's user-interface thread; nothing runs once the window is
		/// disposed.
		/// </summary>
		public IAsyncResult SafeBeginInvoke(Delegate method, params object[] args)
		{
			return GControlSupport.SafeBeginInvoke(this, method, args);
		}

		/// <summary>
		/// Runs the method on the window's user-interface thread and waits for it.
		/// </summary>
		public object SafeInvoke(Delegate method, params object[] args)
		{
			return GControlSupport.SafeInvoke(this, method, args);
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!this.DesignMode)
			{
				LoadLanguage(false);
				HookSystemMenuItems(this.Controls);
			}
			base.OnLoad(e);
		}

		/// <summary>
		/// Menu items tagged "MacSystemMenu_..." are the system's own window commands (the original
		/// hands them to the macOS application menu, where the system carries them out); here the
		/// window carries them out itself: Quit closes it, Hide and Minimize minimise it, Zoom
		/// brings it to the front.
		/// </summary>
		private void HookSystemMenuItems(Control.ControlCollection controls)
		{
			foreach (Control control in controls)
			{
				MenuStrip menu = control as MenuStrip;
				if (menu != null)
					HookSystemMenuItems(menu.Items);
			}
		}

		private void HookSystemMenuItems(ToolStripItemCollection items)
		{
			foreach (ToolStripItem item in items)
			{
				ToolStripMenuItem menuItem = item as ToolStripMenuItem;
				if (menuItem == null)
					continue;
				switch (menuItem.Tag as string)
				{
					case "MacSystemMenu_Quit":
						menuItem.Click += delegate { this.Close(); };
						break;
					case "MacSystemMenu_Hide":
					case "MacSystemMenu_Minimize":
						menuItem.Click += delegate { this.WindowState = FormWindowState.Minimized; };
						break;
					case "MacSystemMenu_Zoom":
						menuItem.Click += delegate { this.Activate(); };
						break;
				}
				HookSystemMenuItems(menuItem.DropDownItems);
			}
		}

		/// <summary>
		/// Called when the window's texts are to be set in the active language.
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
		/// Loads the texts of the window and of the skinned controls in it; without force only
		/// those that have not loaded them yet.
		/// </summary>
		private void LoadLanguage(bool force)
		{
			if (force || !this.languageLoaded)
			{
				this.languageLoaded = true;
				GControlSupport.RememberTexts(this);
				OnLoadLanguage(EventArgs.Empty);
			}
			GUserControl.LoadChildLanguage(this, force);
		}

		void IGLanguageTarget.NotifyLanguageChanged()
		{
			OnLanguageChanged(EventArgs.Empty);
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			GControlSupport.ApplyDockMargins(this);
		}
	}

	/// <summary>
	/// Sheet dialogs for the system's common dialogs.
	/// </summary>
	public static class GDialogExtensions
	{
		/// <summary>
		/// Shows the dialog modally over the owner.
		/// </summary>
		public static DialogResult ShowSheetDialog(this CommonDialog dialog, IWin32Window owner)
		{
			return dialog.ShowDialog(owner);
		}
	}

	/// <summary>
	/// Language notifications for all open windows.
	/// </summary>
	public static class GML
	{
		/// <summary>
		/// Puts back a control's text in the active language (the text it had when its window
		/// first loaded its texts).
		/// </summary>
		public static void LoadComponentLangRes(Component component)
		{
			Control control = component as Control;
			if (control != null)
				GControlSupport.RestoreText(control);
		}

		/// <summary>
		/// Tells every open window, and every skinned control in it, that the language changed.
		/// </summary>
		public static void LoadFormsLangRes()
		{
			Form[] forms = new Form[Application.OpenForms.Count];
			for (int i = 0; i < forms.Length; i++)
				forms[i] = Application.OpenForms[i];
			foreach (Form form in forms)
				GControlSupport.NotifyLanguageChanged(form);
		}
	}
}
