/*
 * A dialog shown to trial users, listing functions loaded by TrialLayoutLoader as suite and item
 * rows in a flow panel. Constructors store the target guid, the transfer limit and count, and
 * optional click callbacks. OnLanguageChanged builds the rows and the localized button text. Load
 * picks the description and whether Cancel or Continue Trial is visible. Each button runs its
 * callback through NotifyClick and then closes the form. GetCheckedItems gives the caller the
 * guids the user selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using DORLAVIO.Ctrls;
using DORLAVIO.Ctrls.Html;
using ZALRELIN.Common;

namespace Syromex.Common.Register
{
	partial class TrialTipForm : GHostForm
	{
		#region 构造函数

		/// <summary>
		/// The scrollbar stays hidden until the mouse enters the list; the mouse handlers toggle
		/// it.
		/// </summary>
		public TrialTipForm(string guid)
		{
			InitializeComponent();
			this.limitedType = TransferLimitedType.None;
			this.guid = guid;
			this.purchaseListView.ScrollBars = GScrollBars.None;
		}

		public TrialTipForm(string guid, TransferLimitedType limitedType, int usedCount)
			:this(guid)
		{
			this.limitedType = limitedType;
			this.usedCount = usedCount;
		}

		/// <summary>
		/// Callbacks left null are simply not invoked by NotifyClick.
		/// </summary>
		public TrialTipForm(string guid, System.EventHandler buyClick, System.EventHandler trialClick,
			System.EventHandler registerClick, System.EventHandler cancelClick, TransferLimitedType limitedType = TransferLimitedType.None,
			int usedCount = 0) : this(guid)
		{
			this.limitedType = limitedType;
			this.usedCount = usedCount;
			this.buyClick = buyClick;
			this.trialClick = trialClick;
			this.registerClick = registerClick;
			this.cancelClick = cancelClick;
		}
		#endregion

		#region 重写事件

		protected override void OnLanguageChanged(EventArgs args)
		{
			base.OnLanguageChanged(args);
            
            string customfile = string.Empty;
            // isCustomed is passed into every row created below, so it must be set before
            // AddPurchaseItem runs.
            isCustomed = TrialHelper.HasEditedCustomXML("", ref customfile);

            if (string.IsNullOrEmpty(guid)) {
				if (ZALRELIN.Common.OSUtils.IsMacOSX) {
					guid = "com.syromex.drfonemac.iosrecovery";
				} else {
					guid = "com.syromex.drfonemac.iosrecovery";
				}
			}
            
			// An unknown or empty guid lists every function. A guid in PurchaseGuidList shows only
			// that function, expanded and checked, falling back to a fixed default id when the
			// lookup fails.
			if (string.IsNullOrEmpty(guid) || !TrialLayoutLoader.PurchaseGuidList.Contains(guid))
			{
				foreach (WafFunctionItem item in TrialLayoutLoader.FunctionList)
				{
					// AddPurchaseItem also sets IsAdded on each suite child it places. An item
					// already shown under a suite is therefore not added again as its own row.
					if (item.IsAdded) continue;
					item.IsAdded = true;
					AddPurchaseItem(item, false);
				}
			}
			else
			{				
				WafFunctionItem targetWafItem = TrialLayoutLoader.GetFunctionById(guid);
				if (targetWafItem == null) {
					if (ZALRELIN.Common.OSUtils.IsMacOSX) {
						targetWafItem = TrialLayoutLoader.GetFunctionById("com.syromex.drfonemac.iosrecovery");
					} else {
						targetWafItem = TrialLayoutLoader.GetFunctionById("com.syromex.drfonemac.iosrecovery");
					}
				}
				AddPurchaseItem(targetWafItem, true);
			}
			lbTrialTitle.Text = TrialLayoutLoader.GetText("INF_TrialTitle");
			// Only Cancel has a fallback caption; the other buttons take the loaded text as is.
			btnCancel.Text = string.IsNullOrEmpty(TrialLayoutLoader.GetText("INF_CancelText")) ? "Cancel" : TrialLayoutLoader.GetText("INF_CancelText");
			btnRegister.Text = TrialLayoutLoader.GetText("INF_RegisterText");
			btnBuyNow.Text = TrialLayoutLoader.GetText("INF_BuyNowText");
			btnContinueTrial.Text = TrialLayoutLoader.GetText("INF_ContinueTrialText");
		}

		private void AddPurchaseItem(WafFunctionItem wafItem, bool showSingleItem)
		{
			// An item with no benefits is treated as a suite: a suite row followed by one row per
			// child that resolves. Unresolved children are skipped.
			if (wafItem.Benifits.Count == 0)
			{
				bool parentPurchased = TrialHelper.CheckWafAuth(wafItem.Guid, wafItem.Children.Count > 0);
				SuitTrialItem suitItem = new SuitTrialItem(wafItem, isCustomed, parentPurchased);
				this.purchaseListView.GControls.Add(suitItem);
				// Stays true only if every resolved child is authorized. When it disagrees with
				// the suite's own check, the children win. For example, parent unauthorized but
				// both children authorized gives a purchased suite; with no resolved children, an
				// unauthorized suite also becomes purchased.
				bool hasPurchased = true;
				foreach (string guid in wafItem.Children)
				{
					WafFunctionItem functionItem = TrialLayoutLoader.GetFunctionById(guid);
					if (functionItem == null) continue;
					bool purchased = TrialHelper.CheckWafAuth(functionItem.Guid, false);
					TrialInfoItem infoItem = new TrialInfoItem(functionItem, isCustomed, purchased, suitItem);
					infoItem.Expanded = false;
					this.purchaseListView.GControls.Add(infoItem);
					functionItem.IsAdded = true;
					if (!purchased)
					{
						hasPurchased = false;
					}
					suitItem.PurchaseItems.Add(infoItem);
				}
				if (parentPurchased != hasPurchased)
				{
					suitItem.Purchased = hasPurchased;
				}
				// A lone suite draws its own shadow. Otherwise the suite drops it, the first child
				// shows the parent shadow and the last child shows its own, so the group reads as
				// one block.
				if (suitItem.PurchaseItems.Count == 0)
				{
					suitItem.ShadowVisible = true;
				}
				else
				{
					suitItem.ShadowVisible = false;
					suitItem.PurchaseItems[0].ParentShadowVisible = true;
					suitItem.PurchaseItems[suitItem.PurchaseItems.Count - 1].ShadowVisible = true;
				}
			}
			else
			{
				bool purchased = TrialHelper.CheckWafAuth(wafItem.Guid, false);
                
                TrialInfoItem infoItem = new TrialInfoItem(wafItem, isCustomed, purchased, null);
                // The row opens expanded and pre-checked only when it is the single targeted
                // function.
                infoItem.Expanded = showSingleItem;
                infoItem.Checked = showSingleItem;
                infoItem.ShadowVisible = true;
                this.purchaseListView.GControls.Add(infoItem);
			}
		}

		/// <summary>
		/// Suite children also sit in GControls, but only TrialInfoItem rows with IsRootNode set,
		/// checked and unpurchased are taken directly; suites report their own guids.
		/// </summary>
		public string[] GetCheckedItems()
		{
			List<string> result = new List<string>();
			foreach (GControl item in this.purchaseListView.GControls)
			{
				if (item is SuitTrialItem)
				{
					SuitTrialItem suitItem = item as SuitTrialItem;
					result.AddRange(suitItem.GetCheckedItems());
				}
				else if (item is TrialInfoItem)
				{
					TrialInfoItem infoItem = item as TrialInfoItem;
					if (!(infoItem.IsRootNode && infoItem.Checked) || infoItem.Purchased)
					{
						continue;
					}
					result.Add(infoItem.WafItem.Guid);
				}
			}
			return result.ToArray();
		}

		private void purchaseListView_MouseEnter(object sender, EventArgs e)
		{
			this.purchaseListView.ScrollBars = GScrollBars.Vertical;
		}

		private void purchaseListView_MouseLeave(object sender, EventArgs e)
		{
			this.purchaseListView.ScrollBars = GScrollBars.None;
		}

		/// <summary>
		/// No DialogResult is set here; the designer gives this button Ignore.
		/// </summary>
		private void btnRegister_Click(object sender, EventArgs e)
		{
			NotifyClick(ButtonType.Register);
            this.Close();
		}

		private void btnTrial_Click(object sender, EventArgs e)
		{   
			NotifyClick(ButtonType.Trial);
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void btnBuy_Click(object sender, EventArgs e)
		{
			NotifyClick(ButtonType.Buy);
			this.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.Close();
		}
        
		/// <summary>
		/// The limited types fill {0} with usedCount. For example, Photos with 5 yields "only
		/// transfer 5 photos". Contacts and Informations share one text.
		/// </summary>
		private void TrialTipForm_Load(object sender, EventArgs e)
		{
			string frontContent = TrialLayoutLoader.GetText("INF_Description");
			switch (limitedType)
			{
				case TransferLimitedType.Medias:
					frontContent = TrialLayoutLoader.GetText("INF_Description1");
					if (string.IsNullOrEmpty(frontContent))
					{
						frontContent = "You can only transfer <font color='#FF0000'>{0}</font> songs for the trial version, buy a license to remove all the limitations.";
					}
					frontContent = string.Format(frontContent, usedCount);
					break;
				case TransferLimitedType.Photos:
					frontContent = TrialLayoutLoader.GetText("INF_Description2");
					if (string.IsNullOrEmpty(frontContent))
					{
						frontContent = "You can only transfer <font color='#FF0000'>{0}</font> photos for the trial version, buy a license to remove all the limitations.";
					}
					frontContent = string.Format(frontContent, usedCount);
					break;
				case TransferLimitedType.Contacts:
				case TransferLimitedType.Informations:
					frontContent = TrialLayoutLoader.GetText("INF_Description3");
					if (string.IsNullOrEmpty(frontContent))
					{
						frontContent = "You can only transfer <font color='#FF0000'>{0}</font> contacts or messages for the trial version, buy a license to remove all the limitations.";
					}
					frontContent = string.Format(frontContent, usedCount);
					break;
				default:
					break;
			}
			lbTrialIntroduce.Text = frontContent;
			// Both buttons sit at (282, 15), so at most one is visible. Cancel shows with no limit
			// or a zero count; Continue Trial shows with a limit and a positive count. A negative
			// count hides both.
			btnCancel.Visible = (limitedType == TransferLimitedType.None
			||
			(limitedType != TransferLimitedType.None && usedCount == 0));
			btnContinueTrial.Visible = (limitedType != TransferLimitedType.None && usedCount > 0);
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			NotifyClick(ButtonType.Cancel);
			this.Close();
		}

		private void NotifyClick(ButtonType type)
		{
			EventHandler handler = null;
			switch (type)
			{
				case ButtonType.Buy:
					handler = buyClick;
					break;
				case ButtonType.Cancel:
					handler = cancelClick;
					break;
				case ButtonType.Register:
					handler = registerClick;
					break;
				case ButtonType.Trial:
					handler = trialClick;
					break;
				default:
					break;
			}
			// Exceptions from a callback are caught and discarded, so the calling click handler
			// still goes on to close the form.
			try
			{
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
			}
			catch
			{ }
		}
		#endregion

		#region 字段
		private enum ButtonType
		{
			Buy,
			Cancel,
			Register,
			Trial,
		}
		private bool isCustomed;
		/// <summary>
		/// May be replaced with the default id in OnLanguageChanged when empty.
		/// </summary>
		private string guid;
		private int usedCount;
		/// <summary>
		/// Left as None by the guid-only constructor; the Load switch relies on this to show the
		/// plain description.
		/// </summary>
		private TransferLimitedType limitedType;
		EventHandler buyClick;
		EventHandler trialClick;
		EventHandler registerClick;
		EventHandler cancelClick;
		#endregion
		#region 内置部件
		private IContainer components = null;
		private GImage imgIcon;
		private GHtmlLabel lbTrialIntroduce;
		private GLabel lbTrialTitle;
		private GPanel pnlBottom;
		private GButton btnBuyNow;
		private GButton btnContinueTrial;
		private GButton btnRegister;
		private GFlowLayoutPanel purchaseListView;
		private GButton btnCancel;
		#endregion
	}
}
