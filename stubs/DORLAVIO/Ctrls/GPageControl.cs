// Stand-in for DORLAVIO.Ctrls.GPageControl, GWizardControl and GWizardPage (the skinned page
// containers): a panel that shows one of its pages at a time, filling it. Skinned controls put in
// it directly are pages too.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace DORLAVIO.Ctrls
{
	/// <summary>
	/// The pages of a page control; adding a page puts it in the control, removing takes it out.
	/// </summary>
	public class GPageCollection : Collection<GControl>
	{
		private readonly GPageControl owner;

		internal GPageCollection(GPageControl owner)
		{
			this.owner = owner;
		}

		protected override void InsertItem(int index, GControl item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			base.InsertItem(index, item);
			this.owner.OnPageAdded((Control)item);
		}

		protected override void RemoveItem(int index)
		{
			GControl item = this[index];
			base.RemoveItem(index);
			this.owner.OnPageRemoved((Control)item);
		}

		protected override void SetItem(int index, GControl item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			while (this.Count > 0)
				RemoveItem(this.Count - 1);
		}
	}

	public class GPageControl : GPanel, ISupportInitialize
	{
		private readonly GPageCollection pages;
		private GControl activePage;
		private bool initializing;

		public GPageControl()
		{
			this.pages = new GPageCollection(this);
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GPageCollection Pages
		{
			get { return this.pages; }
		}

		/// <summary>
		/// The page shown; a page set before it is added shows once it is added.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GControl ActivePage
		{
			get { return this.activePage; }
			set
			{
				if (value == this.activePage)
					return;
				this.activePage = value;
				ShowActivePage();
			}
		}

		internal void OnPageAdded(Control page)
		{
			page.Dock = DockStyle.Fill;
			page.Visible = page == (this.activePage as Control);
			if (page.Parent != this)
				this.Controls.Add(page);
		}

		/// <summary>
		/// A skinned control put in the control directly (GControls.Add) is one of its pages.
		/// </summary>
		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			GControl page = e.Control as GControl;
			if (page != null && !this.pages.Contains(page))
				this.pages.Add(page);
		}

		internal void OnPageRemoved(Control page)
		{
			this.Controls.Remove(page);
			if (page == (this.activePage as Control))
				this.activePage = null;
		}

		private void ShowActivePage()
		{
			if (this.initializing)
				return;
			Control active = this.activePage as Control;
			if (active != null && this.pages.Contains(this.activePage))
			{
				active.Visible = true;
				active.BringToFront();
			}
			foreach (GControl page in this.pages)
			{
				if (page != this.activePage)
					page.Visible = false;
			}
		}

		void ISupportInitialize.BeginInit()
		{
			this.initializing = true;
		}

		void ISupportInitialize.EndInit()
		{
			this.initializing = false;
			ShowActivePage();
		}
	}

	/// <summary>
	/// A page control that steps through wizard pages.
	/// </summary>
	public class GWizardControl : GPageControl
	{
	}

	/// <summary>
	/// A page of a wizard control.
	/// </summary>
	public class GWizardPage : GPanel
	{
	}
}
