/*
 * Shows a horizontal strip of numbered PNG guide images from one folder, built when the control
 * loads. One USBDebugImageItem is created per file found, then the first and last items are marked
 * and the control is sized to fit the strip.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using DORLAVIO.Ctrls;

namespace Syromex.DraveBex.USBDebugGuide
{
    /// <summary>
    /// a guide UI control
    /// </summary>
    [ToolboxItem(false)]
    internal class GuideItemControl : GUserControl
    {
        private IContainer components;
        private string imgsDirPath;
        private int imgsCount;
        private bool isMiniMode;

        /// <summary>
        /// The arguments are only stored here. Images are read in OnLoad, so the folder is scanned
        /// when the control is first shown.
        /// </summary>
        public GuideItemControl(string imgsDirPath, int imgsCount, bool isMiniMode)
        {
            this.InitializeComponent();

            this.imgsDirPath = imgsDirPath;
            this.imgsCount = imgsCount;
            this.isMiniMode = isMiniMode;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Name = "GuideItemControl";
            this.Size = new Size(208, 372);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// OnLoad
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.AddImageItems(imgsDirPath, imgsCount);
        }

        /// <summary>
        /// Add All Pictures
        /// </summary>
        /// <param name="imgsDirPath"></param>
        /// <param name="imgsCount"></param>
        private void AddImageItems(string imgsDirPath, int imgsCount)
        {
            const string imgExtension = ".png";
            int count = 0;

            // Files are probed as 0.png, 1.png and so on. A missing 0.png is tolerated, so
            // numbering may start at 1, but any later gap ends the scan. Example: 0.png, 1.png and
            // 3.png show two items.
            while (true)
            {
                string imgPath = Path.Combine(imgsDirPath, count.ToString() + imgExtension);
                if (File.Exists(imgPath))
                {
                    // Items are numbered from 1 without gaps and placed side by side at multiples
                    // of the item width.
                    USBDebugImageItem ctrl = new USBDebugImageItem(this.GControls.Count + 1, imgPath, isMiniMode);
                    ctrl.Location = new Point(this.GControls.Count * ctrl.Width, 0);
                    this.GControls.Add(ctrl);
                }
                else
                {
                    if (count != 0) break;
                }
                count++;
            }

            // With no images the control keeps its designer size. Otherwise it spans up to the
            // last item's right edge and takes that item's height.
            if (this.GControls.Count > 0)
            {
                (this.GControls[0] as USBDebugImageItem).IsFirstOne = true;

                USBDebugImageItem lastOne = this.GControls[this.GControls.Count - 1] as USBDebugImageItem;
                lastOne.IsLastOneOne = true;
                this.Size = new Size(lastOne.Right, lastOne.Height);
            }
        }
    }
}
