/*
 * A collapsible list entry for one WafFunctionItem, with a header row showing its name and
 * checkbox and a body holding an optional introduction and one row per benefit. OnLoad builds the
 * body once and sums its height into expandedHeight. UpdateControlHeight then sizes the control to
 * the header alone when collapsed, or to header plus that sum when expanded, adding the bottom
 * shadow strip when ShadowVisible is set. Expanding an item collapses its TrialInfoItem siblings,
 * and user checkbox changes are reported to the parent SuitTrialItem.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using Utilities;
using DORLAVIO.Localization;
using DORLAVIO.Ctrls;

#endregion

namespace Syromex.Common.Register
{
    [ToolboxItem(false)]
    internal partial class TrialInfoItem : GUserControl
    {
        #region Fields
        private bool isExpand = false;
        private bool purchased = false;
        private bool isCustomed = false;
        private WafFunctionItem wafItem;
        /// <summary>
        /// Height of the body only (introduction, benefit rows, padding), filled in by OnLoad; the
        /// header height is added later by UpdateControlHeight.
        /// </summary>
        private int expandedHeight = 0;
        /// <summary>
        /// Null marks a root node (see IsRootNode); checkbox changes are then reported to nobody.
        /// </summary>
        private SuitTrialItem parentItem;

        /// <summary>
        /// Also used by the designer as the height of pnlShadow, so the shadow strip and the body
        /// padding are both 10 pixels.
        /// </summary>
        private const int BOTTOM_PADDING = 10;
        #endregion Fields

        public TrialInfoItem(WafFunctionItem wafItem, bool isCustomed, bool isPurchased
            , SuitTrialItem parentItem)
        {
            InitializeComponent();

            this.isCustomed = isCustomed;
            this.wafItem = wafItem;
            this.purchased = isPurchased;
            this.parentItem = parentItem;

            // Both shadows stay hidden until ShadowVisible or ParentShadowVisible is set.
            this.pnlShadow.Visible = false;
            this.pnlShadowTop.Visible = false;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.SetPurchasedTitle();

            // Reset so that a second load does not add onto the old total; wafItem must be
            // non-null here.
            expandedHeight = 0;
            if (!string.IsNullOrEmpty(wafItem.Introduction))
            {
                this.lbPurchaseInfo.Text = wafItem.Introduction;
                // The panel adds its fixed designer height of 49 whatever the length of the
                // introduction text.
                expandedHeight += pnlPurchaseIntroduce.Height;
                // Puts the separator on the panel's last pixel row.
                this.imgLine1.Top = pnlPurchaseIntroduce.Bottom - 1;
            }
            else
            {
                pnlPurchaseIntroduce.Visible = false;
            }
            if (wafItem.Benifits.Count > 0)
            {
                
                // Cleared first so the body holds only the title row and this item's benefit rows.
                this.pnlDetails.GControls.Clear();                    
                TrialTitleSubItem titleItem = new TrialTitleSubItem(wafItem.SubItemTitle1
                    , wafItem.SubItemTitle2, wafItem.SubItemTitle3);
                this.pnlDetails.GControls.Add(titleItem);
                expandedHeight += titleItem.Height;

                foreach (BenifitItem benifitItem in wafItem.Benifits)
                {
                    TrialInfoSubItem subItem = null;
                    // When ShowText is false the row is built without the trial and register info
                    // texts.
                    if (!benifitItem.ShowText)
                    {
                        subItem = new TrialInfoSubItem(benifitItem.Name
                            , benifitItem.AllowTrial, benifitItem.TrialSkinName
                                , benifitItem.RegisterSkinName);
                    }
                    else
                    {
                        subItem = new TrialInfoSubItem(benifitItem.Name
                            , benifitItem.AllowTrial, benifitItem.TrialInfo, benifitItem.RegisterInfo,
                                benifitItem.TrialSkinName, benifitItem.RegisterSkinName);

                    }
                    this.pnlDetails.GControls.Add(subItem);
                    expandedHeight += subItem.Height;
                }
            }
            else
            {
                pnlDetails.Visible = false;
            }

            // Example: introduction 49, a 30-pixel title row and two 25-pixel rows give
            // 49+30+50+10 = 139, so the expanded Height is 139 + 41 header = 180.
            expandedHeight += BOTTOM_PADDING; //padding
            // Hidden here for every item; CheckboxEnable changes only Enabled, not Visible.
            checkboxSelect.Visible = false;
            if (purchased)
            {
                // Handler detached while forcing the box on, so loading a purchased item does not
                // notify parentItem; the box is then locked.
                checkboxSelect.CheckedChanged -= new EventHandler(checkboxSelect_CheckedChanged);
                checkboxSelect.Checked = true;
                checkboxSelect.CheckedChanged += new EventHandler(checkboxSelect_CheckedChanged);
                checkboxSelect.Enabled = false;
            }
            // Applies the current expand state (arrow skin, sibling collapse) before sizing.
            this.ChangeOtherItems();
            this.UpdateControlHeight();
        }

        /// <summary>
        /// Re-sizes this item and, when the parent is a GScrollableControl, resumes its layout,
        /// asks it to relayout around this item and scrolls it into view. Exceptions are traced and
        /// swallowed.
        /// </summary>
        private void RelayoutControls()
        {
            try
            {
                GScrollableControl root = null;
                if (this.Parent != null)
                    root = this.Parent as GScrollableControl;
                if (root != null)
                    root.ResumeLayout();

                this.ChangeOtherItems();

                UpdateControlHeight();

                if (root != null)
                {
                    root.RequestReLayout(this, true);
                    root.ScrollControlIntoView(this, false);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[TrialInfoItem] Realyout Exception: " + e.Message);
                Trace.WriteLine(e.StackTrace);
            }
        }

        #region Proterties
        public bool Expanded
        {
            get
            {
                return isExpand;
            }
            set
            {
                // Assigning the same value still runs a full relayout.
                this.isExpand = value;

                this.RelayoutControls();
            }
        }

        public bool Purchased
        {
            get
            {
                return this.purchased;
            }
        }

        public bool IsRootNode
        {
            get
            {
                return this.parentItem == null;
            }
        }
        #endregion Proterties

        #region Methods
        private void ChangeOtherItems()
        {
            if (this.Parent != null && isExpand)
            {
                // Each sibling set to false runs its own RelayoutControls; with isExpand false
                // that call does not walk the siblings again.
                foreach(IGControl control in Parent.GControls)
                {
                    if(control is TrialInfoItem)
                    {
                        TrialInfoItem item = control as TrialInfoItem;
                        if (item != null && item != this)
                            item.Expanded = false;
                    }
                }
            }

            this.btnDirection.BackgroundSkin = this.isExpand ? "ArrowButton(1)" : "ArrowButton";
        }

        private void UpdateControlHeight()
        {
            if (isExpand)
            {
                // The header's bottom line is hidden while the body is showing.
                Height = expandedHeight + pnlTopBkg.Height;
                this.imgLine.Visible = false;
            }
            else
            {
                Height = pnlTopBkg.Height;
                this.imgLine.Visible = true;
            }

            // Applied after either case: a visible shadow adds pnlShadow's height and hides the
            // header line.
            if (this.shadowVisible)
            {
                imgLine.Visible = false;
                this.Height += this.pnlShadow.Height;
            }
        }

        public bool Checked
        {
            get
            {
                return checkboxSelect.Checked;
            }
            set
            {
                // Purchased items stay checked; assignments are ignored.
                if (purchased)
                    return;
                // Detached so a programmatic change does not reach parentItem; only user clicks
                // are reported.
                checkboxSelect.CheckedChanged -= new EventHandler(checkboxSelect_CheckedChanged);
                checkboxSelect.Checked = value;
                checkboxSelect.CheckedChanged += new EventHandler(checkboxSelect_CheckedChanged);
            }
        }

        public bool CheckboxEnable
        {
            get
            {
                return checkboxSelect.Enabled;
            }
            set
            {
                checkboxSelect.Enabled = value;
            }
        }

        private void pnlTop_MouseDown(object sender, MouseEventArgs e)
        {
        }
        #endregion Methods

        private void checkboxSelect_CheckedChanged(object sender, EventArgs e)
        {
            if (this.parentItem != null)
                this.parentItem.UpdateChckedStatus();
        }

        private void SetPurchasedTitle()
        {
            // Example: with "Purchased" this is " (Purchased) ", spaces included, measured with
            // the title font below.
            string txtInf = " (" + ML.GetText("INF_PurchasedFlag", "Purchased") + ") ";
            string result;
            bool useToolTip = false;
            // Unpurchased titles use the raw name with no escaping or width check.
            if (!this.purchased)
            {
                result = wafItem.Name;
            }
            else
            {
                string etc = "";
                result = wafItem.Name + txtInf;            
                int titleLength = TextRenderer.MeasureText(result, this.lbPurchaseTitle.Font).Width;
                // With the designer width of 390 the limit is 385 pixels.
                int showMaxWidth = lbPurchaseTitle.Width - 5;

                if (titleLength >= showMaxWidth)
                {
                    useToolTip = true;
                    string tempElse = "... ";
                    // Grows the prefix one character at a time; at the first length i whose prefix
                    // plus "... " plus flag reaches the limit, it keeps i-1 characters and "... ".
                    // The purchased flag then moves to the tooltip only. If no prefix reaches the
                    // limit, result keeps the full name with the flag.
                    for (int i = 1; i <= wafItem.Name.Length; i++)
                    {
                        int length = TextRenderer.MeasureText(wafItem.Name.Substring(0, i) +
                            tempElse + txtInf, this.lbPurchaseTitle.Font).Width;
                        if (length >= showMaxWidth)
                        {
                            result = FileUtils.XmlEscape(wafItem.Name.Substring(0, i - 1)) + 
                                tempElse + etc;
                            break;
                        }
                    }
                }
                else
                {
                    // Fits: the escaped name and a space, without the purchased flag.
                    result = FileUtils.XmlEscape(wafItem.Name) + " " + etc;
                }
            }
            this.lbPurchaseTitle.Text = result;
            if (useToolTip)
            {
                // The tooltip holds the full name and the flag when the title was shortened.
                this.lbPurchaseTitle.ToolTip = wafItem.Name + " " + txtInf;
            }

            if (!this.purchased)
            {
                // Assigns an empty LinkArea (start 0, length 0) for unpurchased titles.
                this.lbPurchaseTitle.LinkArea = new LinkArea();
            }
        }

        public WafFunctionItem WafItem
        {
            get { return this.wafItem; }
        }

        private bool shadowVisible = false;
        public bool ShadowVisible
        {
            get { return this.shadowVisible; }
            set 
            {
                this.shadowVisible = value;
                this.pnlShadow.Visible = value;
                // Re-sizes at once so the shadow strip is added or removed from Height.
                this.UpdateControlHeight();
            }
        }

        private bool parentShadowVisible = false;
        public bool ParentShadowVisible
        {
            get { return this.parentShadowVisible; }
            // Toggles the top strip only; the height is not changed.
            set { this.parentShadowVisible = value; this.pnlShadowTop.Visible = value; }
        }
    }
}
#pragma warning restore 1591
