using DORLAVIO.Ctrls;
using DORLAVIO.Core;

namespace Syromex.DraveBex.USBDebugGuide
{
    internal partial class USBDebugImageItem
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.imgGuide = new DORLAVIO.Ctrls.GImage();
            this.imgStep = new DORLAVIO.Ctrls.GImage();
            this.imgLeftLine = new DORLAVIO.Ctrls.GImage();
            this.imgRightLine = new DORLAVIO.Ctrls.GImage();
            ((System.ComponentModel.ISupportInitialize)(this.imgGuide)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStep)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgLeftLine)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgRightLine)).BeginInit();
            this.SuspendLayout();
            // 
            // imgGuide
            // 
            this.imgGuide.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            this.imgGuide.Location = new System.Drawing.Point(8, 64);
            this.imgGuide.Name = "imgGuide";
            this.imgGuide.Size = new System.Drawing.Size(192, 308);
            this.imgGuide.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // imgStep
            // 
            this.imgStep.Location = new System.Drawing.Point(84, 0);
            this.imgStep.Name = "imgStep";
            this.imgStep.Size = new System.Drawing.Size(40, 40);
            this.imgStep.SkinName = "GuideSteps";
            // 
            // imgLeftLine
            // 
            this.imgLeftLine.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(216)))), ((int)(((byte)(216)))));
            this.imgLeftLine.Location = new System.Drawing.Point(0, 20);
            this.imgLeftLine.Name = "imgLeftLine";
            this.imgLeftLine.Size = new System.Drawing.Size(84, 1);
            // 
            // imgRightLine
            // 
            this.imgRightLine.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(216)))), ((int)(((byte)(216)))));
            this.imgRightLine.Location = new System.Drawing.Point(124, 20);
            this.imgRightLine.Name = "imgRightLine";
            this.imgRightLine.Size = new System.Drawing.Size(84, 1);
            // 
            // USBDebugImageItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.GControls.Add(this.imgGuide);
            this.GControls.Add(this.imgRightLine);
            this.GControls.Add(this.imgLeftLine);
            this.GControls.Add(this.imgStep);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "USBDebugImageItem";
            this.Size = new System.Drawing.Size(ImageItemWidth, 372);
            ((System.ComponentModel.ISupportInitialize)(this.imgGuide)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStep)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgLeftLine)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgRightLine)).EndInit();
            this.ResumeLayout(false);
        }

        private GImage imgGuide;
        private GImage imgStep;
        private GImage imgLeftLine;
        private GImage imgRightLine;
    }
}
