#pragma warning disable 1591

namespace Syromex.Common.Register
{
    partial class TrialInfoItem
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlTopBkg = new DORLAVIO.Ctrls.GPanel();
            this.pnlTopContent = new DORLAVIO.Ctrls.GPanel();
            this.checkboxSelect = new DORLAVIO.Ctrls.GCheckBox();
            this.lbPurchaseTitle = new DORLAVIO.Ctrls.GLinkLabel();
            this.btnDirection = new DORLAVIO.Ctrls.GButton();
            this.imgPurchaseInfo = new DORLAVIO.Ctrls.GImage();
            this.pnlShadowTop = new DORLAVIO.Ctrls.GPanel();
            this.imgLine = new DORLAVIO.Ctrls.GImage();
            this.pnlDetails = new DORLAVIO.Ctrls.GFlowLayoutPanel();
            this.pnlBottomBkg = new DORLAVIO.Ctrls.GPanel();
            this.pnlBottomShadow1 = new DORLAVIO.Ctrls.GPanel();
            this.pnlBottomShadow2 = new DORLAVIO.Ctrls.GPanel();
            this.pnlBottomContent = new DORLAVIO.Ctrls.GPanel();
            this.pnlPurchaseIntroduce = new DORLAVIO.Ctrls.GPanel();
            this.lbPurchaseInfo = new DORLAVIO.Ctrls.GLabel();
            this.imgLine1 = new DORLAVIO.Ctrls.GImage();
            this.pnlShadow = new DORLAVIO.Ctrls.GPanel();
            this.pnlTopBkg.SuspendLayout();
            this.pnlTopContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgPurchaseInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgLine)).BeginInit();
            this.pnlBottomBkg.SuspendLayout();
            this.pnlBottomContent.SuspendLayout();
            this.pnlPurchaseIntroduce.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgLine1)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlTopBkg
            // 
            this.pnlTopBkg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlTopBkg.BackColor = System.Drawing.Color.White;
            this.pnlTopBkg.GControls.Add(this.pnlTopContent);
            this.pnlTopBkg.GControls.Add(this.pnlShadowTop);
            this.pnlTopBkg.GControls.Add(this.imgLine);
            this.pnlTopBkg.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTopBkg.Location = new System.Drawing.Point(0, 0);
            this.pnlTopBkg.Name = "pnlTopBkg";
            this.pnlTopBkg.Size = new System.Drawing.Size(530, 41);
            this.pnlTopBkg.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlTop_MouseDown);
            // 
            // pnlTopContent
            // 
            this.pnlTopContent.GControls.Add(this.checkboxSelect);
            this.pnlTopContent.GControls.Add(this.lbPurchaseTitle);
            this.pnlTopContent.GControls.Add(this.btnDirection);
            this.pnlTopContent.GControls.Add(this.imgPurchaseInfo);
            this.pnlTopContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTopContent.Location = new System.Drawing.Point(0, 0);
            this.pnlTopContent.Name = "pnlTopContent";
            this.pnlTopContent.Size = new System.Drawing.Size(530, 41);
            this.pnlTopContent.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlTop_MouseDown);
            // 
            // checkboxSelect
            // 
            this.checkboxSelect.ContentLayout = System.Drawing.ContentAlignment.MiddleCenter;
            this.checkboxSelect.Location = new System.Drawing.Point(494, 13);
            this.checkboxSelect.Name = "checkboxSelect";
            this.checkboxSelect.Size = new System.Drawing.Size(16, 20);
            this.checkboxSelect.Spacing = 0;
            this.checkboxSelect.TabStop = true;
            this.checkboxSelect.CheckedChanged += new System.EventHandler(this.checkboxSelect_CheckedChanged);
            // 
            // lbPurchaseTitle
            // 
            this.lbPurchaseTitle.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(90)))), ((int)(((byte)(90)))), ((int)(((byte)(90)))));
            this.lbPurchaseTitle.AutoEllipsis = true;
            this.lbPurchaseTitle.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(90)))), ((int)(((byte)(90)))), ((int)(((byte)(90)))));
            this.lbPurchaseTitle.Font = new System.Drawing.Font("Open Sans Semibold", 12F);
            this.lbPurchaseTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(90)))), ((int)(((byte)(90)))), ((int)(((byte)(90)))));
            this.lbPurchaseTitle.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lbPurchaseTitle.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(90)))), ((int)(((byte)(90)))), ((int)(((byte)(90)))));
            this.lbPurchaseTitle.Location = new System.Drawing.Point(119, 0);
            this.lbPurchaseTitle.Name = "lbPurchaseTitle";
            this.lbPurchaseTitle.Size = new System.Drawing.Size(390, 40);
            this.lbPurchaseTitle.TabStop = true;
            this.lbPurchaseTitle.Text = "DraveBex - Suit<font color=\'#FFA32C\'>test</font>";
            this.lbPurchaseTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbPurchaseTitle.UseCompatibleTextRendering = true;
            this.lbPurchaseTitle.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(90)))), ((int)(((byte)(90)))), ((int)(((byte)(90)))));
            this.lbPurchaseTitle.WordWrap = false;
            this.lbPurchaseTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlTop_MouseDown);
            // 
            // btnDirection
            // 
            this.btnDirection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDirection.BackgroundSkin = "ArrowButton";
            this.btnDirection.Location = new System.Drawing.Point(438, 17);
            this.btnDirection.Name = "btnDirection";
            this.btnDirection.Size = new System.Drawing.Size(16, 16);
            this.btnDirection.Visible = false;
            this.btnDirection.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlTop_MouseDown);
            // 
            // imgPurchaseInfo
            // 
            this.imgPurchaseInfo.Location = new System.Drawing.Point(30, 9);
            this.imgPurchaseInfo.Name = "imgPurchaseInfo";
            this.imgPurchaseInfo.Size = new System.Drawing.Size(87, 23);
            this.imgPurchaseInfo.SkinName = "TrialTipIcon";
            this.imgPurchaseInfo.TabIndex = 1;
            // 
            // pnlShadowTop
            // 
            this.pnlShadowTop.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.pnlShadowTop.BackgroundSkin = "RootShawdowImg";
            this.pnlShadowTop.Location = new System.Drawing.Point(0, 0);
            this.pnlShadowTop.Name = "pnlShadowTop";
            this.pnlShadowTop.Size = new System.Drawing.Size(530, 4);
            this.pnlShadowTop.Visible = false;
            // 
            // imgLine
            // 
            this.imgLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.imgLine.Location = new System.Drawing.Point(0, 47);
            this.imgLine.Name = "imgLine";
            this.imgLine.Size = new System.Drawing.Size(530, 1);
            this.imgLine.SkinName = "BottomLineImg";
            // 
            // pnlDetails
            // 
            this.pnlDetails.BackColor = System.Drawing.Color.White;
            this.pnlDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDetails.Location = new System.Drawing.Point(0, 49);
            this.pnlDetails.Name = "pnlDetails";
            this.pnlDetails.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.pnlDetails.Size = new System.Drawing.Size(530, 100);
            // 
            // pnlBottomBkg
            // 
            this.pnlBottomBkg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlBottomBkg.BackColor = System.Drawing.Color.White;
            this.pnlBottomBkg.GControls.Add(this.pnlBottomShadow1);
            this.pnlBottomBkg.GControls.Add(this.pnlBottomShadow2);
            this.pnlBottomBkg.GControls.Add(this.pnlBottomContent);
            this.pnlBottomBkg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBottomBkg.Location = new System.Drawing.Point(0, 41);
            this.pnlBottomBkg.Name = "pnlBottomBkg";
            this.pnlBottomBkg.Size = new System.Drawing.Size(530, 149);
            // 
            // pnlBottomShadow1
            // 
            this.pnlBottomShadow1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlBottomShadow1.BackgroundSkin = "BottomShadowImg";
            this.pnlBottomShadow1.Location = new System.Drawing.Point(0, 0);
            this.pnlBottomShadow1.Name = "pnlBottomShadow1";
            this.pnlBottomShadow1.Size = new System.Drawing.Size(530, 50);
            // 
            // pnlBottomShadow2
            // 
            this.pnlBottomShadow2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlBottomShadow2.BackgroundSkin = "BottomShadowImg(1)";
            this.pnlBottomShadow2.Location = new System.Drawing.Point(0, 92);
            this.pnlBottomShadow2.Name = "pnlBottomShadow2";
            this.pnlBottomShadow2.Size = new System.Drawing.Size(530, 50);
            // 
            // pnlBottomContent
            // 
            this.pnlBottomContent.GControls.Add(this.pnlDetails);
            this.pnlBottomContent.GControls.Add(this.pnlPurchaseIntroduce);
            this.pnlBottomContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBottomContent.Location = new System.Drawing.Point(0, 0);
            this.pnlBottomContent.Name = "pnlBottomContent";
            this.pnlBottomContent.Size = new System.Drawing.Size(530, 149);
            // 
            // pnlPurchaseIntroduce
            // 
            this.pnlPurchaseIntroduce.BackColor = System.Drawing.Color.Transparent;
            this.pnlPurchaseIntroduce.GControls.Add(this.lbPurchaseInfo);
            this.pnlPurchaseIntroduce.GControls.Add(this.imgLine1);
            this.pnlPurchaseIntroduce.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlPurchaseIntroduce.Location = new System.Drawing.Point(0, 0);
            this.pnlPurchaseIntroduce.Name = "pnlPurchaseIntroduce";
            this.pnlPurchaseIntroduce.Size = new System.Drawing.Size(530, 49);
            // 
            // lbPurchaseInfo
            // 
            this.lbPurchaseInfo.Font = new System.Drawing.Font("Tahoma", 8.5F);
            this.lbPurchaseInfo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(74)))), ((int)(((byte)(74)))));
            this.lbPurchaseInfo.Location = new System.Drawing.Point(30, 1);
            this.lbPurchaseInfo.Name = "lbPurchaseInfo";
            this.lbPurchaseInfo.Size = new System.Drawing.Size(500, 40);
            this.lbPurchaseInfo.Text = "this tell you what you should do";
            this.lbPurchaseInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // imgLine1
            // 
            this.imgLine1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.imgLine1.Location = new System.Drawing.Point(0, 49);
            this.imgLine1.Name = "imgLine1";
            this.imgLine1.Size = new System.Drawing.Size(530, 1);
            this.imgLine1.SkinName = "BottomLineImg";
            this.imgLine1.TabIndex = 4;
            // 
            // pnlShadow
            // 
            this.pnlShadow.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlShadow.Location = new System.Drawing.Point(0, 190);
            this.pnlShadow.Name = "pnlShadow";
            this.pnlShadow.Size = new System.Drawing.Size(530, BOTTOM_PADDING);
            this.pnlShadow.Visible = false;
            // 
            // TrialInfoItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.GControls.Add(this.pnlBottomBkg);
            this.GControls.Add(this.pnlTopBkg);
            this.GControls.Add(this.pnlShadow);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "TrialInfoItem";
            this.Size = new System.Drawing.Size(530, 200);
            this.pnlTopBkg.ResumeLayout(false);
            this.pnlTopBkg.PerformLayout();
            this.pnlTopContent.ResumeLayout(false);
            this.pnlTopContent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgPurchaseInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgLine)).EndInit();
            this.pnlBottomBkg.ResumeLayout(false);
            this.pnlBottomContent.ResumeLayout(false);
            this.pnlPurchaseIntroduce.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imgLine1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private DORLAVIO.Ctrls.GPanel pnlTopBkg;
        private DORLAVIO.Ctrls.GFlowLayoutPanel pnlDetails;
        private DORLAVIO.Ctrls.GCheckBox checkboxSelect;
        private DORLAVIO.Ctrls.GPanel pnlBottomBkg;
        private DORLAVIO.Ctrls.GPanel pnlPurchaseIntroduce;
        private DORLAVIO.Ctrls.GLabel lbPurchaseInfo;
        private DORLAVIO.Ctrls.GButton btnDirection;
        private DORLAVIO.Ctrls.GLinkLabel lbPurchaseTitle;
        private DORLAVIO.Ctrls.GPanel pnlTopContent;
        private DORLAVIO.Ctrls.GPanel pnlBottomContent;
        private DORLAVIO.Ctrls.GPanel pnlShadowTop;
        private DORLAVIO.Ctrls.GPanel pnlBottomShadow2;
        private DORLAVIO.Ctrls.GPanel pnlBottomShadow1;
        private DORLAVIO.Ctrls.GPanel pnlShadow;
        private DORLAVIO.Ctrls.GImage imgLine;
        private DORLAVIO.Ctrls.GImage imgLine1;
        private DORLAVIO.Ctrls.GImage imgPurchaseInfo;
    }
}
