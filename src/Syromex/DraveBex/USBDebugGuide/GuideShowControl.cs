/*
 * Shows a brand's USB debugging guide. ShowBrandGuide either loads the brand's own image strip
 * straight into the centre panel or builds one tab button per brand tab, and each tab click loads
 * that tab's images. AddGuideItemControl keeps a single GuideItemControl in pnlCenter. When the
 * strip is wider than the panel, it sets moveSteps, movingStep and stepLength, which the arrow
 * handlers then use to page the strip. OnSizeChanged adapts the layout to narrow or short hosts
 * and may turn on mini mode, which only affects strips built after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Core;
using DORLAVIO.Localization;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Syromex.DraveBex.USBDebugGuide
{
    [ToolboxItem(false)]
    [DefaultEvent("ViewGeneralSettingClick")]
    internal partial class GuideShowControl : GUserControl
    {
        public const int MinHeight = 440;

        /// <summary>
        /// Set by OnSizeChanged when the control is shorter than 420; nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool isMiniMode;

        /// <summary>
        /// Paging state written by AddGuideItemControl and read by the arrow handlers: moveSteps is
        /// the number of page positions, movingStep is the current one, and stepLength is the pixel
        /// width of one page.
        /// </summary>
        private int moveSteps;
        private int movingStep;
        private int stepLength;

        private Brand brand;  // current showing brand

        public GuideShowControl()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Only at run time is the link text replaced with the localized string, so the
            // designer keeps its default text.
            if (!DesignMode)
            {
                lkCommonSettings.Text = DebugXmlParser.GetTextById("INF_View_General_Settings");
            }
        }

        public void ShowBrandGuide(Brand brand)
        {
            this.brand = brand;

            imgLogo.SkinName = brand.Skin;

            pnlTabContent.GControls.Clear();
            // The general-settings link is offered only for non-default brands.
            lkCommonSettings.Visible = !brand.IsDefault;

            if (brand.IsIncludeImgs)
            {
                string showingImgsPath = System.IO.Path.Combine(DebugXmlParser.GetDebugDirPath(), brand.DirName);
                int showingImgsCount = brand.ImgCount;
                AddGuideItemControl(showingImgsPath, showingImgsCount);
                imgLogo.Visible = !brand.IsDefault;
            }
            else
            {
                // Each tab gets a checkable button sized to its localized text, measured in a 9pt
                // bold font plus 8px of padding, with the BrandTabItem kept in Tag for
                // tabButton_Click.
                List<BrandTabItem> tabs = DebugXmlParser.GetBrandTabs(brand.TabIdList);
                foreach (BrandTabItem tab in tabs)
                {
                    GButton btn = new GButton();
                    btn.AutoCheck = true;
                    int width = TextRenderer.MeasureText(DebugXmlParser.GetTextById(tab.LanId), new Font(pnlTabContent.Font.FontFamily, 9, FontStyle.Bold)).Width + 8;
                    btn.Text = DebugXmlParser.GetTextById(tab.LanId).Replace("&", "&&");
                    btn.Size = new System.Drawing.Size(width, pnlTabContent.Height);
                    btn.ContentLayout = System.Drawing.ContentAlignment.MiddleCenter;
                    btn.Spacing = 0;
                    btn.CheckAsPressed = true;
                    btn.BackgroundSkin = "UDTabButton";
                    btn.Click += tabButton_Click;
                    btn.Tag = tab;
                    btn.Checked = false;
                    btn.GroupIndex = 5;
                    pnlTabContent.GControls.Add(btn);
                }

                // Buttons are positioned before the first one is clicked, and clicking it loads
                // that tab's images at once.
                UpdateLayout();
                GButton firstTabButton = pnlTabContent.GControls[0] as GButton;
                firstTabButton.Checked = true;
                firstTabButton.PerformClick();
            }
        }

        public void Clear()
        {
            this.pnlCenter.GControls.Clear();
            this.pnlTabContent.GControls.Clear();
        }

        private void UpdateLayout()
        {
            int width = 0;
            foreach (GButton ctrl in this.pnlTabContent.GControls)
            {
                width += ctrl.Width;
            }

            // marginX is the free width left after the buttons and their 2px gaps. For example,
            // with a 930px strip and three 100px buttons it is 930 - 4 - 300 = 626.
            int marginX = pnlTabContent.Width - (pnlTabContent.GControls.Count - 1) * 2 - width;
            if (marginX < 0)
            {
                // A negative margin is only traced, and layout goes on with it.
                Trace.WriteLine("exception!!!");
            }

            imgLogo.Visible = marginX >= imgLogo.Width && !brand.IsDefault;

            for (int i = 0; i < pnlTabContent.GControls.Count; i++)
            {
                if (i == 0)
                {
                    // Half the margin goes before the first button, which centres the row: in the
                    // example, buttons start at 313, 415 and 517, leaving 313px on the right.
                    pnlTabContent.GControls[i].Location = new System.Drawing.Point(marginX / 2, 0);
                }
                else
                {
                    pnlTabContent.GControls[i].Location = new Point(pnlTabContent.GControls[i - 1].Right + 2, 0);
                }
            }
        }

        private void tabButton_Click(object sender, EventArgs e)
        {
            // Tag was set to the tab's BrandTabItem when the button was built.
            BrandTabItem it = (sender as GButton).Tag as BrandTabItem;
            string showingImgsPath = System.IO.PathUtils.Combine(DebugXmlParser.GetDebugDirPath(), it.Papa, it.DirName);
            int showingImgsCount = it.ImgCount;

            AddGuideItemControl(showingImgsPath, showingImgsCount);
        }

        private void AddGuideItemControl(string showingImgsPath, int showingImgsCount)
        {
            // pnlCenter holds only this one strip, and the arrow handlers read it back as
            // GControls[0].
            this.pnlCenter.GControls.Clear();
            GuideItemControl guideItem = new GuideItemControl(showingImgsPath, showingImgsCount, isMiniMode);
            this.pnlCenter.GControls.Add(guideItem);
            if (guideItem.Width <= this.pnlCenter.Width)
            {
                // A strip that fits is centred, and no paging is needed.
                guideItem.Location = new System.Drawing.Point((pnlCenter.Width - guideItem.Width) / 2, 0);
                pnlLeft.Visible = pnlRight.Visible = false;
            }
            else
            {
                guideItem.Location = new System.Drawing.Point(0, 0);
                pnlRight.Visible = true;
                pnlLeft.Visible = false;

                // One page is the panel width rounded down to whole 208px image items. For
                // example, a 930px panel gives 4 items, so 832px. A 1456px strip then needs
                // ceil(1456 / 832) = 2 positions.
                stepLength = pnlCenter.Width / 208 * 208;
                moveSteps = (int)Math.Ceiling((float)guideItem.Width / (float)stepLength);
                movingStep = 0;
            }

            if (isMiniMode)
            {
                // In mini mode all three panels shrink to the strip's shorter height.
                pnlLeft.Height = pnlCenter.Height = pnlRight.Height = guideItem.Height;
            }
        }

        private void btnLeft_Click(object sender, EventArgs e)
        {
            movingStep--;
            GuideItemControl guideItem = this.pnlCenter.GControls[0] as GuideItemControl;
            // Returning to the first position puts the strip back at its start and hides the left
            // arrow.
            if (movingStep == 0)
            {
                guideItem.Left = 0;
                this.pnlLeft.Visible = false;
                this.pnlRight.Visible = true;
            }
            else
            {
                // The strip is placed on the step grid for the current position.
                guideItem.Left = -stepLength * movingStep;
                this.pnlLeft.Visible = true;
                this.pnlRight.Visible = true;
            }
        }

        private void btnRight_Click(object sender, EventArgs e)
        {
            movingStep++;
            GuideItemControl guideItem = this.pnlCenter.GControls[0] as GuideItemControl;
            // The last position aligns the strip's right edge with the panel instead of the page
            // grid. In the 1456px example, that gives Left = 930 - 1456 = -526, and the right
            // arrow is hidden.
            if (movingStep == moveSteps - 1)
            {
                guideItem.Left = this.pnlCenter.Width - guideItem.Width;
                this.pnlLeft.Visible = true;
                this.pnlRight.Visible = false;
            }
            else
            {
                guideItem.Left = -stepLength * movingStep;
                this.pnlLeft.Visible = true;
                this.pnlRight.Visible = true;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // In a host narrower than the default width, the tab strip keeps a 15px margin on each
            // side.
            if (this.Width < USBDebugMainPage.ControlDefaultWidth)
            {
                this.pnlTabContent.Width = this.Width - 30;
                this.pnlTabContent.Left = 15;
            }

            if (this.Height < MinHeight)
            {
                if (this.Height >= 420)
                {
                    // For heights from 420 to 439, the offset below the tab strip is the shortfall
                    // from MinHeight. For example, at height 430 it is 40 + 10 = 50.
                    this.pnlLeft.Top = pnlRight.Top = pnlCenter.Top = this.pnlTabContent.Bottom + MinHeight - this.Height;
                }
                else
                {
                    // Below 420, the panels sit 5px under the tabs and mini mode is turned on.
                    isMiniMode = true;
                    this.pnlLeft.Top = pnlRight.Top = pnlCenter.Top = this.pnlTabContent.Bottom + 5;
                }
            }

            // The logo follows the tab strip's left edge, and the link stays 4px inside its right
            // edge.
            this.imgLogo.Location = new Point(this.pnlTabContent.Left, 0);
            this.lkCommonSettings.Location = new Point(this.pnlTabContent.Right - this.lkCommonSettings.Width - 4, 2);
        }

        public void RelayoutControls()
        {
            // Re-applies the size-dependent layout even when the size has not changed.
            this.OnSizeChanged(EventArgs.Empty);
        }

        private void lkCommonSettings_LinkClicked(object sender, GLinkLabelLinkClickedEventArgs e)
        {
            // The event is raised with the link label as sender, and nothing happens when there
            // are no subscribers.
            if (this.ViewGeneralSettingClick != null)
            {
                this.ViewGeneralSettingClick(sender, EventArgs.Empty);
            }
        }
    }
}
