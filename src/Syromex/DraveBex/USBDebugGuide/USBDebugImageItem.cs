/*
 * Draws one step of a guide strip: a numbered step badge, the guide image loaded from a file, and
 * grey lines to the neighbouring steps. The constructor only stores its arguments, and OnLoad does
 * the loading, so setting IsFirstOne and IsLastOneOne hides the outer lines at either end of the
 * strip.
 */
using System;
using System.ComponentModel;
using DORLAVIO.Ctrls;
using DORLAVIO.Core;
using DORLAVIO.Localization;
using System.Drawing;
using System.Diagnostics;

namespace Syromex.DraveBex.USBDebugGuide
{
    [ToolboxItem(false)]
    internal partial class USBDebugImageItem : GUserControl
    {
        private int stepNum;
        private string imgPath;

        private bool isMiniMode;

        public const int ImageItemWidth = 208;

        public USBDebugImageItem(int stepNum, string imgPath, bool isMiniMode)
        {
            InitializeComponent();
            this.stepNum = stepNum;
            this.imgPath = imgPath;
            this.isMiniMode = isMiniMode;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            try
            {
                // Skins are zero-based, so step 1 uses "GuideSteps(0)".
                imgStep.SkinName = string.Format("GuideSteps({0})", stepNum - 1);
                imgGuide.Image = System.Drawing.Image.FromFile(imgPath);

                if (isMiniMode)
                {
                    // Mini mode moves the image up to 5px under the badge and trims the control to
                    // it: 40 + 5 + 308 gives a height of 353 instead of 372.
                    imgGuide.Top = imgStep.Bottom + 5;
                    this.Height = imgGuide.Bottom;
                }
            }
            catch (Exception ex)
            {
                // A failed load, such as an unreadable image file, is only traced, and the item
                // stays without its image.
                Trace.WriteLine("<USBDebugImageItem> error: " + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        public bool IsFirstOne
        {
            set
            {
                this.imgLeftLine.Visible = !value;
            }
        }

        public bool IsLastOneOne
        {
            set
            {
                this.imgRightLine.Visible = !value;
            }
        }
    }
}
