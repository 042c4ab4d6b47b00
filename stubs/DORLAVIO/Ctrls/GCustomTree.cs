// Stand-in for DORLAVIO.Ctrls.GCustomTreeView and GCustomTreeNode (the skinned tree whose nodes
// are user controls): a scrolling panel that stacks the shown nodes top to bottom, children
// indented under expanded parents.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DORLAVIO.Ctrls
{
	public enum TreeViewSizeMode
	{
		/// <summary>
		/// Nodes keep their own size.
		/// </summary>
		Normal,
		/// <summary>
		/// Nodes fill the tree's width and keep their own height.
		/// </summary>
		AutoHeight
	}

	/// <summary>
	/// The child nodes of a node, or the root nodes of a tree.
	/// </summary>
	public class GCustomTreeNodeCollection : Collection<GCustomTreeNode>
	{
		private readonly GCustomTreeNode parentNode;
		private readonly GCustomTreeView tree;

		internal GCustomTreeNodeCollection(GCustomTreeNode parentNode, GCustomTreeView tree)
		{
			this.parentNode = parentNode;
			this.tree = tree;
		}

		internal GCustomTreeView TreeView
		{
			get { return this.tree ?? (this.parentNode != null ? this.parentNode.TreeView : null); }
		}

		protected override void InsertItem(int index, GCustomTreeNode item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			base.InsertItem(index, item);
			item.SetParentNode(this.parentNode);
			GCustomTreeView view = this.TreeView;
			if (view != null)
				view.OnNodeAdded(item);
		}

		protected override void RemoveItem(int index)
		{
			GCustomTreeNode item = this[index];
			base.RemoveItem(index);
			GCustomTreeView view = this.TreeView;
			item.SetParentNode(null);
			if (view != null)
				view.OnNodeRemoved(item);
		}

		protected override void SetItem(int index, GCustomTreeNode item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			GCustomTreeView view = this.TreeView;
			if (view != null)
				view.BeginUpdate();
			try
			{
				while (this.Count > 0)
					RemoveItem(this.Count - 1);
			}
			finally
			{
				if (view != null)
					view.EndUpdate();
			}
		}
	}

	/// <summary>
	/// A node of a skinned tree: a user control with child nodes that shows them when expanded.
	/// </summary>
	public class GCustomTreeNode : GUserControl
	{
		private readonly GCustomTreeNodeCollection nodes;
		private GCustomTreeNode parentNode;
		private GCustomTreeView tree;
		private bool expanded;
		private bool selectable = true;

		public GCustomTreeNode()
		{
			this.nodes = new GCustomTreeNodeCollection(this, null);
		}

		[Browsable(false)]
		public GCustomTreeNodeCollection Nodes
		{
			get { return this.nodes; }
		}

		/// <summary>
		/// The tree the node is in, or null.
		/// </summary>
		[Browsable(false)]
		public GCustomTreeView TreeView
		{
			get { return this.tree; }
		}

		/// <summary>
		/// Whether the node has child nodes.
		/// </summary>
		[Browsable(false)]
		public new bool HasChildren
		{
			get { return this.nodes.Count > 0; }
		}

		/// <summary>
		/// Whether a click may select the node.
		/// </summary>
		[DefaultValue(true)]
		public bool Selectable
		{
			get { return this.selectable; }
			set { this.selectable = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsExpanded
		{
			get { return this.expanded; }
			set
			{
				if (value)
					Expand();
				else
					Collapse();
			}
		}

		public void Expand()
		{
			if (this.expanded)
				return;
			this.expanded = true;
			if (this.tree != null)
				this.tree.RequestLayout();
			OnAfterExpand(EventArgs.Empty);
		}

		public void Collapse()
		{
			if (!this.expanded)
				return;
			this.expanded = false;
			if (this.tree != null)
				this.tree.RequestLayout();
			OnAfterCollapse(EventArgs.Empty);
		}

		/// <summary>
		/// Expands the node's parents and scrolls the node into view.
		/// </summary>
		public void EnsureVisible()
		{
			for (GCustomTreeNode p = this.parentNode; p != null; p = p.parentNode)
				p.Expand();
			if (this.tree != null)
				this.tree.ScrollControlIntoView(this);
		}

		/// <summary>
		/// Called after the node was expanded.
		/// </summary>
		protected virtual void OnAfterExpand(EventArgs e)
		{
			this.Invalidate();
		}

		/// <summary>
		/// Called after the node was collapsed.
		/// </summary>
		protected virtual void OnAfterCollapse(EventArgs e)
		{
			this.Invalidate();
		}

		internal int Level
		{
			get
			{
				int level = 0;
				for (GCustomTreeNode p = this.parentNode; p != null; p = p.parentNode)
					level++;
				return level;
			}
		}

		internal void SetParentNode(GCustomTreeNode value)
		{
			this.parentNode = value;
		}

		internal void SetTree(GCustomTreeView value)
		{
			this.tree = value;
		}
	}

	/// <summary>
	/// A skinned tree whose nodes are user controls.
	/// </summary>
	public class GCustomTreeView : GScrollableControl
	{
		private const int Indent = 16;

		private readonly GCustomTreeNodeCollection nodes;
		private TreeViewSizeMode sizeMode = TreeViewSizeMode.Normal;
		private int updateCount;
		private bool layingOut;

		public GCustomTreeView()
		{
			this.nodes = new GCustomTreeNodeCollection(null, this);
			this.ScrollBars = GScrollBars.Vertical;
		}

		[Browsable(false)]
		public GCustomTreeNodeCollection Nodes
		{
			get { return this.nodes; }
		}

		[DefaultValue(TreeViewSizeMode.Normal)]
		public TreeViewSizeMode SizeMode
		{
			get { return this.sizeMode; }
			set
			{
				this.sizeMode = value;
				RequestLayout();
			}
		}

		/// <summary>
		/// The colour of the tree's frame; the system draws the frame in its own colour.
		/// </summary>
		public Color BorderColor { get; set; }

		/// <summary>
		/// Whether lines join the nodes (the stand-in draws none).
		/// </summary>
		[DefaultValue(true)]
		public bool ShowLines { get; set; } = true;

		/// <summary>
		/// Whether expand buttons show (the nodes draw their own).
		/// </summary>
		[DefaultValue(true)]
		public bool ShowPlusMinus { get; set; } = true;

		/// <summary>
		/// Whether lines join the root nodes (the stand-in draws none).
		/// </summary>
		[DefaultValue(true)]
		public bool ShowRootLines { get; set; } = true;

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

		public void ExpandAll()
		{
			BeginUpdate();
			try
			{
				ExpandAll(this.nodes);
			}
			finally
			{
				EndUpdate();
			}
		}

		private static void ExpandAll(GCustomTreeNodeCollection list)
		{
			foreach (GCustomTreeNode node in list)
			{
				if (node.HasChildren)
					node.Expand();
				ExpandAll(node.Nodes);
			}
		}

		internal void OnNodeAdded(GCustomTreeNode node)
		{
			node.SetTree(this);
			this.Controls.Add(node);
			foreach (GCustomTreeNode child in node.Nodes)
				OnNodeAdded(child);
			RequestLayout();
		}

		internal void OnNodeRemoved(GCustomTreeNode node)
		{
			foreach (GCustomTreeNode child in node.Nodes)
				OnNodeRemoved(child);
			this.Controls.Remove(node);
			node.SetTree(null);
			RequestLayout();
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
			if (this.nodes == null || this.layingOut || this.updateCount > 0)
				return;
			this.layingOut = true;
			try
			{
				Padding padding = this.Padding;
				Point scroll = base.AutoScrollPosition;
				int y = padding.Top;
				int width = 0;
				LayoutNodes(this.nodes, true, padding, scroll, ref y, ref width);
				this.AutoScrollMinSize = new Size(this.sizeMode == TreeViewSizeMode.AutoHeight ? 0 : width, y + padding.Bottom);
			}
			finally
			{
				this.layingOut = false;
			}
		}

		private void LayoutNodes(GCustomTreeNodeCollection list, bool shown, Padding padding, Point scroll, ref int y, ref int width)
		{
			foreach (GCustomTreeNode node in list)
			{
				bool nodeShown = shown && node.VisibleCore;
				node.SetLayoutHidden(!shown);
				if (nodeShown)
				{
					int left = padding.Left + node.Level * Indent;
					int nodeWidth = this.sizeMode == TreeViewSizeMode.AutoHeight
						? Math.Max(0, this.ClientSize.Width - padding.Right - left)
						: node.Width;
					node.SetBounds(left + scroll.X, y + scroll.Y, nodeWidth, node.Height);
					y += node.Height;
					width = Math.Max(width, left + nodeWidth + padding.Right);
				}
				LayoutNodes(node.Nodes, nodeShown && node.IsExpanded, padding, scroll, ref y, ref width);
			}
		}

		protected override void OnResize(EventArgs eventargs)
		{
			base.OnResize(eventargs);
			RequestLayout();
		}
	}
}
