// Stand-in for DORLAVIO.Ctrls.GCustomListBox, GCustomListView and their items (the skinned
// lists whose rows are user controls): a scrolling panel that stacks its item controls top to
// bottom, with selection (mouse and arrow keys), optional check boxes, highlight colours and
// zebra rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DORLAVIO.Ctrls
{
	public class GCustomListSelectItemEventArgs : EventArgs
	{
		private readonly GCustomListItem item;
		private readonly bool newState;

		public GCustomListSelectItemEventArgs(GCustomListItem item, bool newState)
		{
			this.item = item;
			this.newState = newState;
		}

		public GCustomListItem Item
		{
			get { return this.item; }
		}

		/// <summary>
		/// True when the item became selected, false when it lost the selection.
		/// </summary>
		public bool NewState
		{
			get { return this.newState; }
		}
	}

	public delegate void GCustomListSelectItemHandler(object sender, GCustomListSelectItemEventArgs e);

	public class GCustomListItemCheckEventArgs : EventArgs
	{
		private readonly GCustomListItem item;

		public GCustomListItemCheckEventArgs(GCustomListItem item)
		{
			this.item = item;
		}

		public GCustomListItem Item
		{
			get { return this.item; }
		}
	}

	public delegate void GCustomListItemCheckEventHandler(object sender, GCustomListItemCheckEventArgs e);

	public enum ListViewGridLines
	{
		None,
		Horizontal,
		Vertical,
		Both
	}

	/// <summary>
	/// A row of a skinned list: a user control that can be checked and selected.
	/// </summary>
	public class GCustomListItem : GUserControl
	{
		private GCustomListBox owner;
		private GCheckBox checkBox;
		private bool checkBoxLooked;
		private bool isChecked;
		private bool canSelect = true;
		private bool selected;

		public GCustomListItem()
		{
			this.ControlAdded += new ControlEventHandler(this.OnItemControlAdded);
		}

		/// <summary>
		/// The list the item is in, or null.
		/// </summary>
		[Browsable(false)]
		public GCustomListBox Owner
		{
			get { return this.owner; }
		}

		/// <summary>
		/// Whether the item can be checked and selected.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new bool CanSelect
		{
			get { return this.canSelect; }
			set { this.canSelect = value; }
		}

		[Browsable(false)]
		public bool Selected
		{
			get { return this.selected; }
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
				GCheckBox box = this.CheckBox;
				if (box != null && box.Checked != value)
					box.Checked = value;
				if (this.owner != null)
					this.owner.OnItemChecked(this);
			}
		}

		/// <summary>
		/// The check box that shows the item's check, or null for none.
		/// </summary>
		protected virtual GCheckBox InitCheckBox()
		{
			return null;
		}

		private GCheckBox CheckBox
		{
			get
			{
				if (!this.checkBoxLooked)
				{
					this.checkBox = InitCheckBox();
					if (this.checkBox != null)
					{
						this.checkBoxLooked = true;
						this.checkBox.Checked = this.isChecked;
						this.checkBox.CheckedChanged += new EventHandler(this.OnCheckBoxChanged);
					}
				}
				return this.checkBox;
			}
		}

		private void OnCheckBoxChanged(object sender, EventArgs e)
		{
			this.Checked = this.checkBox.Checked;
			if (this.owner != null)
				this.owner.OnItemCheckBoxClicked(this);
		}

		internal void Attach(GCustomListBox list)
		{
			this.owner = list;
			GCheckBox box = this.CheckBox;
			if (box != null && list != null)
				box.Visible = list.CheckBoxes;
		}

		internal void SetSelected(bool value)
		{
			if (value == this.selected)
				return;
			this.selected = value;
			OnSelectedChanged(new GCustomListSelectItemEventArgs(this, value));
		}

		/// <summary>
		/// Called when the item became selected or lost the selection; shows the owner's highlight
		/// colours while selected.
		/// </summary>
		protected virtual void OnSelectedChanged(GCustomListSelectItemEventArgs e)
		{
			if (this.owner != null)
				this.owner.PaintItem(this);
		}

		private void OnItemControlAdded(object sender, ControlEventArgs e)
		{
			e.Control.MouseDown += new MouseEventHandler(this.OnPartMouseDown);
		}

		private void OnPartMouseDown(object sender, MouseEventArgs e)
		{
			if (this.owner != null)
				this.owner.OnItemMouseDown(this);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (this.owner != null)
				this.owner.OnItemMouseDown(this);
		}
	}

	/// <summary>
	/// A row of a skinned list view.
	/// </summary>
	public class GCustomListViewItem : GCustomListItem
	{
	}

	/// <summary>
	/// The items of a skinned list, in display order.
	/// </summary>
	public class GCustomListItemCollection : Collection<GCustomListItem>
	{
		private readonly GCustomListBox owner;

		internal GCustomListItemCollection(GCustomListBox owner)
		{
			this.owner = owner;
		}

		public void AddRange(GCustomListItem[] items)
		{
			this.owner.BeginUpdate();
			try
			{
				foreach (GCustomListItem item in items)
					Add(item);
			}
			finally
			{
				this.owner.EndUpdate();
			}
		}

		/// <summary>
		/// Puts the items in the comparer's order.
		/// </summary>
		public void Sort(IComparer comparer)
		{
			List<GCustomListItem> sorted = new List<GCustomListItem>(this.Items);
			sorted.Sort(delegate(GCustomListItem x, GCustomListItem y) { return comparer.Compare(x, y); });
			this.Items.Clear();
			foreach (GCustomListItem item in sorted)
				this.Items.Add(item);
			this.owner.RequestLayout();
		}

		protected override void InsertItem(int index, GCustomListItem item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			base.InsertItem(index, item);
			this.owner.OnItemAdded(item);
		}

		protected override void RemoveItem(int index)
		{
			GCustomListItem item = this[index];
			base.RemoveItem(index);
			this.owner.OnItemRemoved(item);
		}

		protected override void SetItem(int index, GCustomListItem item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			this.owner.BeginUpdate();
			try
			{
				while (this.Count > 0)
					RemoveItem(this.Count - 1);
			}
			finally
			{
				this.owner.EndUpdate();
			}
		}
	}

	/// <summary>
	/// A skinned list whose rows are user controls stacked top to bottom at the list's width.
	/// </summary>
	public class GCustomListBox : GScrollableControl
	{
		private readonly GCustomListItemCollection items;
		private GCustomListItem selectedItem;
		private int updateCount;
		private bool layingOut;
		private bool checkBoxes;
		private SelectionMode selectionMode = SelectionMode.One;
		private Color highlightBackColor = SystemColors.Highlight;
		private Color highlightForeColor = SystemColors.HighlightText;
		private Color highlightNoFocusBackColor = SystemColors.Control;
		private Color highlightNoFocusForeColor = SystemColors.ControlText;

		public event GCustomListItemCheckEventHandler ItemCheck;
		public event GCustomListSelectItemHandler SelectItem;

		public GCustomListBox()
		{
			this.items = new GCustomListItemCollection(this);
			this.SetStyle(ControlStyles.Selectable, true);
			this.TabStop = true;
			this.ScrollBars = GScrollBars.Vertical;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GCustomListItemCollection Items
		{
			get { return this.items; }
		}

		/// <summary>
		/// Whether the items show their check boxes.
		/// </summary>
		[DefaultValue(false)]
		public bool CheckBoxes
		{
			get { return this.checkBoxes; }
			set
			{
				this.checkBoxes = value;
				foreach (GCustomListItem item in this.items)
					item.Attach(this);
			}
		}

		[DefaultValue(SelectionMode.One)]
		public SelectionMode SelectionMode
		{
			get { return this.selectionMode; }
			set
			{
				this.selectionMode = value;
				if (value == SelectionMode.None)
					this.SelectedItem = null;
			}
		}

		/// <summary>
		/// The colour of the list's frame; the system draws the frame in its own colour.
		/// </summary>
		public Color BorderColor { get; set; }

		public Color HighlightBackColor
		{
			get { return this.highlightBackColor; }
			set
			{
				this.highlightBackColor = value;
				RepaintSelected();
			}
		}

		public Color HighlightForeColor
		{
			get { return this.highlightForeColor; }
			set
			{
				this.highlightForeColor = value;
				RepaintSelected();
			}
		}

		public Color HighlightNoFocusBackColor
		{
			get { return this.highlightNoFocusBackColor; }
			set
			{
				this.highlightNoFocusBackColor = value;
				RepaintSelected();
			}
		}

		public Color HighlightNoFocusForeColor
		{
			get { return this.highlightNoFocusForeColor; }
			set
			{
				this.highlightNoFocusForeColor = value;
				RepaintSelected();
			}
		}

		/// <summary>
		/// The highlight back colour in use: the focused one while the list has the focus.
		/// </summary>
		[Browsable(false)]
		public Color ActualHighlightBackColor
		{
			get { return this.ContainsFocus ? this.highlightBackColor : this.highlightNoFocusBackColor; }
		}

		/// <summary>
		/// The highlight text colour in use: the focused one while the list has the focus.
		/// </summary>
		[Browsable(false)]
		public Color ActualHighlightForeColor
		{
			get { return this.ContainsFocus ? this.highlightForeColor : this.highlightNoFocusForeColor; }
		}

		/// <summary>
		/// True between BeginUpdate and EndUpdate.
		/// </summary>
		[Browsable(false)]
		public bool LayoutSuspended
		{
			get { return this.updateCount > 0; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GCustomListItem SelectedItem
		{
			get { return this.selectedItem; }
			set
			{
				if (value != null && (!this.items.Contains(value) || this.selectionMode == SelectionMode.None))
					return;
				if (value == this.selectedItem)
					return;
				GCustomListItem old = this.selectedItem;
				this.selectedItem = value;
				if (old != null)
					old.SetSelected(false);
				if (value != null)
				{
					value.SetSelected(true);
					if (this.CheckFollowsSelection)
						CheckOnly(value);
					this.ScrollControlIntoView(value);
				}
				GCustomListSelectItemHandler handler = this.SelectItem;
				if (handler != null)
					handler(this, new GCustomListSelectItemEventArgs(value ?? old, value != null));
			}
		}

		/// <summary>
		/// The index of the selected item, or -1. Setting an index past the end selects the last
		/// item.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int SelectedIndex
		{
			get { return this.selectedItem == null ? -1 : this.items.IndexOf(this.selectedItem); }
			set
			{
				if (value < 0 || this.items.Count == 0)
					this.SelectedItem = null;
				else
					this.SelectedItem = this.items[Math.Min(value, this.items.Count - 1)];
			}
		}

		public void BeginUpdate()
		{
			if (this.updateCount++ == 0)
				this.SuspendLayout();
		}

		public void EndUpdate()
		{
			if (this.updateCount == 0)
				return;
			if (--this.updateCount == 0)
			{
				this.ResumeLayout(false);
				RequestLayout();
			}
		}

		/// <summary>
		/// The item at a point in the list's coordinates, or null.
		/// </summary>
		public GCustomListItem GetItemAt(Point point)
		{
			foreach (GCustomListItem item in this.items)
			{
				if (item.VisibleCore && item.Bounds.Contains(point))
					return item;
			}
			return null;
		}

		/// <summary>
		/// Scrolls the item with the index into view.
		/// </summary>
		public void EnsureVisible(int index)
		{
			if (index >= 0 && index < this.items.Count)
				this.ScrollControlIntoView(this.items[index]);
		}

		/// <summary>
		/// The height of a row; 0 keeps each item's own height.
		/// </summary>
		protected virtual int ItemHeight(GCustomListItem item)
		{
			return item.Height;
		}

		/// <summary>
		/// The gap left between rows.
		/// </summary>
		protected virtual int RowGap
		{
			get { return 0; }
		}

		/// <summary>
		/// The back colour of an unselected row.
		/// </summary>
		protected virtual Color RowBackColor(int row)
		{
			return this.BackColor;
		}

		/// <summary>
		/// Whether selecting a row checks it (and unchecks the others) and checking a row selects
		/// it.
		/// </summary>
		internal virtual bool CheckFollowsSelection
		{
			get { return false; }
		}

		private void CheckOnly(GCustomListItem item)
		{
			foreach (GCustomListItem other in this.items)
			{
				if (other != item && other.Checked)
					other.Checked = false;
			}
			item.Checked = true;
		}

		internal void OnItemAdded(GCustomListItem item)
		{
			item.Attach(this);
			this.Controls.Add(item);
			RequestLayout();
		}

		internal void OnItemRemoved(GCustomListItem item)
		{
			if (item == this.selectedItem)
				this.SelectedItem = null;
			item.Attach(null);
			this.Controls.Remove(item);
			RequestLayout();
		}

		internal void OnItemChecked(GCustomListItem item)
		{
			GCustomListItemCheckEventHandler handler = this.ItemCheck;
			if (handler != null)
				handler(this, new GCustomListItemCheckEventArgs(item));
		}

		internal void OnItemCheckBoxClicked(GCustomListItem item)
		{
			if (!this.CheckFollowsSelection)
				return;
			if (item.Checked && item != this.selectedItem)
				this.SelectedItem = item;
			else if (!item.Checked && item == this.selectedItem)
				item.Checked = true;
		}

		internal void OnItemMouseDown(GCustomListItem item)
		{
			if (!this.Focused)
				this.Focus();
			if (item.CanSelect && item.Enabled)
				this.SelectedItem = item;
		}

		internal void PaintItem(GCustomListItem item)
		{
			int row = this.items.IndexOf(item);
			if (item.Selected)
			{
				item.BackColor = this.ActualHighlightBackColor;
				item.ForeColor = this.ActualHighlightForeColor;
			}
			else
			{
				item.BackColor = RowBackColor(row);
				item.ForeColor = this.ForeColor;
			}
		}

		private void RepaintSelected()
		{
			if (this.selectedItem != null)
				PaintItem(this.selectedItem);
		}

		internal void RequestLayout()
		{
			if (this.updateCount == 0)
				this.PerformLayout();
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			// The base constructor lays out before this class has set itself up.
			if (this.items == null || this.layingOut || this.updateCount > 0)
				return;
			this.layingOut = true;
			try
			{
				Padding padding = this.Padding;
				Point scroll = base.AutoScrollPosition;
				int width = this.ClientSize.Width - padding.Horizontal;
				int y = padding.Top;
				int row = 0;
				foreach (GCustomListItem item in this.items)
				{
					if (!item.VisibleCore)
						continue;
					int height = ItemHeight(item);
					item.SetBounds(padding.Left + scroll.X, y + scroll.Y, Math.Max(0, width), height);
					if (!item.Selected)
						item.BackColor = RowBackColor(row);
					y += height + this.RowGap;
					row++;
				}
				this.AutoScrollMinSize = new Size(0, y + padding.Bottom);
			}
			finally
			{
				this.layingOut = false;
			}
		}

		protected override void OnResize(EventArgs eventargs)
		{
			base.OnResize(eventargs);
			RequestLayout();
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			RepaintSelected();
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			RepaintSelected();
		}

		protected override bool IsInputKey(Keys keyData)
		{
			if (keyData == Keys.Up || keyData == Keys.Down)
				return true;
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled || (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down))
				return;
			int step = e.KeyCode == Keys.Up ? -1 : 1;
			for (int i = this.SelectedIndex + step; i >= 0 && i < this.items.Count; i += step)
			{
				GCustomListItem item = this.items[i];
				if (item.VisibleCore && item.CanSelect && item.Enabled)
				{
					this.SelectedItem = item;
					e.Handled = true;
					break;
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (!this.Focused)
				this.Focus();
		}
	}

	/// <summary>
	/// A skinned list view: rows of a fixed height, optional zebra colours and grid lines, and a
	/// selection that can check the selected row.
	/// </summary>
	public class GCustomListView : GCustomListBox
	{
		private int fixedItemSize;
		private bool showZebras;
		private bool fullZebras;
		private Color oddLineColor = Color.Empty;
		private ListViewGridLines gridLines = ListViewGridLines.None;
		private Color gridLinesColor = Color.Empty;

		/// <summary>
		/// Clicking an empty part of the list clears the selection.
		/// </summary>
		[DefaultValue(true)]
		public bool CanClickRemoveSelection { get; set; } = true;

		/// <summary>
		/// Selecting a row checks it (and unchecks the others); checking a row selects it.
		/// </summary>
		[DefaultValue(false)]
		public bool CheckBoxSelectMode { get; set; }

		/// <summary>
		/// The height of every row; 0 keeps each item's own height.
		/// </summary>
		[DefaultValue(0)]
		public int FixedItemSize
		{
			get { return this.fixedItemSize; }
			set
			{
				this.fixedItemSize = Math.Max(0, value);
				RequestLayout();
			}
		}

		/// <summary>
		/// The fill of the frame dragged to select rows; rows are selected one at a time here.
		/// </summary>
		public Color FrameSelectionFillColor { get; set; }

		/// <summary>
		/// The style of the (absent) column header.
		/// </summary>
		[DefaultValue(ColumnHeaderStyle.Clickable)]
		public ColumnHeaderStyle HeaderStyle { get; set; } = ColumnHeaderStyle.Clickable;

		[DefaultValue(false)]
		public bool ShowZebras
		{
			get { return this.showZebras; }
			set
			{
				this.showZebras = value;
				RequestLayout();
			}
		}

		/// <summary>
		/// Whether the zebra colours go on below the last row; the rows alone are coloured here.
		/// </summary>
		[DefaultValue(false)]
		public bool FullZebras
		{
			get { return this.fullZebras; }
			set { this.fullZebras = value; }
		}

		/// <summary>
		/// The back colour of every other row while ShowZebras is on.
		/// </summary>
		public Color OddLineColor
		{
			get { return this.oddLineColor; }
			set
			{
				this.oddLineColor = value;
				RequestLayout();
			}
		}

		[DefaultValue(ListViewGridLines.None)]
		public ListViewGridLines GridLines
		{
			get { return this.gridLines; }
			set
			{
				this.gridLines = value;
				RequestLayout();
				this.Invalidate();
			}
		}

		/// <summary>
		/// The colour of the grid lines; empty uses the system's grid colour.
		/// </summary>
		public Color GridLinesColor
		{
			get { return this.gridLinesColor; }
			set
			{
				this.gridLinesColor = value;
				this.Invalidate();
			}
		}

		protected override int ItemHeight(GCustomListItem item)
		{
			return this.fixedItemSize > 0 ? this.fixedItemSize : item.Height;
		}

		protected override int RowGap
		{
			get { return this.gridLines == ListViewGridLines.Horizontal || this.gridLines == ListViewGridLines.Both ? 1 : 0; }
		}

		protected override Color RowBackColor(int row)
		{
			if (row % 2 == 1 && this.showZebras && !this.oddLineColor.IsEmpty)
				return this.oddLineColor;
			return this.BackColor;
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
			if (this.RowGap == 0)
				return;
			Color color = this.gridLinesColor.IsEmpty ? SystemColors.ControlLight : this.gridLinesColor;
			using (Pen pen = new Pen(color))
			{
				foreach (GCustomListItem item in this.Items)
				{
					if (item.VisibleCore)
						e.Graphics.DrawLine(pen, 0, item.Bottom, this.ClientSize.Width, item.Bottom);
				}
			}
		}

		internal override bool CheckFollowsSelection
		{
			get { return this.CheckBoxSelectMode; }
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (this.CanClickRemoveSelection && GetItemAt(e.Location) == null)
				this.SelectedItem = null;
		}
	}
}
