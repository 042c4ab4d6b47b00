/*
 * A list row for one suite of functions, with a checkbox and a list of child TrialInfoItem rows
 * that the owning form fills through PurchaseItems. When the user clicks the checkbox, the new
 * state is pushed to every child that isn't purchased. UpdateChckedStatus recomputes the suite's
 * box from its children. GetCheckedItems turns the selection into guids. The Checked and
 * CheckState setters unhook the change handler, so code-driven updates never cascade to the
 * children.
 */
using System;
using System.Collections.Generic;
using Syromex.Common.Foundation;
using System.Windows.Forms;
using DORLAVIO.Ctrls;

namespace Syromex.Common.Register
{
	partial class SuitTrialItem
	{
		private bool shadowVisible = true;
		public SuitTrialItem(WafFunctionItem wafItem, bool isCustomed, bool purchased)
		{
			InitializeComponent();
			this.wafItem = wafItem;
			this.purchased = purchased;

			lbSuitTitle.Text = wafItem.Name;
			lbSuitIntroduce.Text = wafItem.Introduction;
			// With no introduction, the title is centred in the area above the 10-pixel shadow:
			// (70 - 10 - 24) / 2 = 18.
			if (string.IsNullOrEmpty(wafItem.Introduction)) {
				lbSuitIntroduce.Visible = false;
				lbSuitTitle.Top = (this.Height - 10 - lbSuitTitle.Height) / 2;
			}
			SetCustomed(isCustomed);
			this.purchaseItems = new List<TrialInfoItem>();
			// Purchased suites start checked and locked; the Checked setter keeps this from
			// touching the children, and the list is still empty here anyway.
			this.Checked = purchased;
			this.CheckboxEnabled = !purchased;
		}

		void SetCustomed(bool isCustomed)
		{
			this.isCustomed = isCustomed;

			if (isCustomed) {
				this.checkboxSelect.Visible = false;
			} else {
				this.checkboxSelect.Visible = true;
			}
		}

		public bool Purchased {
			get { return purchased; }
			set {
				this.purchased = value;
				this.Checked = this.purchased;
				this.CheckboxEnabled = !purchased;
			}
		}

		public bool CheckboxEnabled {
			get { return checkboxSelect.Enabled; }
			set { checkboxSelect.Enabled = value; }
		}

		public bool Checked {
			get { return checkboxSelect.Checked; }
			set
			{
				// Only user clicks cascade to the children; this assignment doesn't.
				checkboxSelect.CheckedChanged -= checkboxSelect_CheckedChanged;
				checkboxSelect.Checked = value;
				checkboxSelect.CheckedChanged += checkboxSelect_CheckedChanged;
			}
		}

		public CheckState CheckState {
			get { return checkboxSelect.CheckState; }
			set
			{
				checkboxSelect.CheckedChanged -= checkboxSelect_CheckedChanged;
				checkboxSelect.CheckState = value;
				checkboxSelect.CheckedChanged += checkboxSelect_CheckedChanged;
			}
		}

		/// <summary>
		/// Purchased children keep whatever state they have.
		/// </summary>
		void checkboxSelect_CheckedChanged(object sender, EventArgs e)
		{
			foreach (TrialInfoItem item in purchaseItems)
			{
				if (!item.Purchased) {
					item.Checked = checkboxSelect.Checked;
				}
			}
		}

		public List<TrialInfoItem> PurchaseItems 
		{
			get { return purchaseItems; }
		}

		/// <summary>
		/// There is no indeterminate state. For example, 3 of 3 checked gives Checked, 2 of 3 gives
		/// Unchecked, and an empty list gives Unchecked.
		/// </summary>
		public void UpdateChckedStatus()
		{
			int checkedCount = 0;
			foreach (TrialInfoItem item in purchaseItems)
			{
				if (item.Checked) {
					checkedCount++;
				}
			}

			if (checkedCount > 0 && checkedCount == purchaseItems.Count) {
				this.CheckState = CheckState.Checked;
			} else {
				this.CheckState = CheckState.Unchecked;
			}
		}

		/// <summary>
		/// Collects guids of checked, unpurchased children. If that count equals the child count,
		/// the whole suite's guid replaces them. For example, 3 children all checked give just the
		/// suite guid; with one purchased, 2 ≠ 3, so two child guids are returned. With no
		/// children, the suite guid is returned whatever the checkbox shows.
		/// </summary>
		public string[] GetCheckedItems()
		{
			List<string> result = new List<string>();
			if (purchaseItems.Count > 0)
			{
				foreach (TrialInfoItem item in purchaseItems)
				{
					if (item.Purchased) continue;
					if (item.Checked)
					{
						string guid = item.WafItem.Guid;
						if (!string.IsNullOrEmpty(guid))
							result.Add(guid);
					}
				}
				if (purchaseItems.Count == result.Count && !string.IsNullOrEmpty(this.wafItem.Guid))
				{
					result.Clear();
					result.Add(this.wafItem.Guid);
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(wafItem.Guid))
					result.Add(wafItem.Guid);
			}
			return result.ToArray();
		}

		/// <summary>
		/// The designer places the shadow panel at y=60 with height 10, so hiding it also trims the
		/// row from 70 to 60.
		/// </summary>
		public bool ShadowVisible
		{
			get { return shadowVisible; }
			set
			{
				shadowVisible = value;
				if (!shadowVisible)
				{
					this.Height = 60;
					this.pnlShadow.Visible = false;
				}
				else
				{
					this.Height = 70;
					this.pnlShadow.Visible = true;
				}
			}
		}
	}
}
