namespace ZALRELIN.UI.Connection
{
    partial class RecoveryForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pages = new DORLAVIO.Ctrls.GWizardControl();
            this.wpStep = new DORLAVIO.Ctrls.GWizardPage();
            this.labInfo = new DORLAVIO.Ctrls.GLabel();
            this.labExitRecovery = new DORLAVIO.Ctrls.GLabel();
            this.imgView = new DORLAVIO.Ctrls.GImage();
            this.btnFix = new DORLAVIO.Ctrls.GButton();
            this.lkExitRecovery = new DORLAVIO.Ctrls.GLinkLabel();
            this.wpStep1 = new DORLAVIO.Ctrls.GWizardPage();
            this.labConnectFailed = new DORLAVIO.Ctrls.GLabel();
            this.labStep = new DORLAVIO.Ctrls.GLabel();
            this.labStep1 = new DORLAVIO.Ctrls.GLabel();
            this.labStep2 = new DORLAVIO.Ctrls.GLabel();
            this.imgStep1 = new DORLAVIO.Ctrls.GImage();
            this.imgstep2 = new DORLAVIO.Ctrls.GImage();
            ((System.ComponentModel.ISupportInitialize)(this.pages)).BeginInit();
            this.pages.SuspendLayout();
            this.wpStep.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgView)).BeginInit();
            this.wpStep1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgStep1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgstep2)).BeginInit();
            this.SuspendLayout();
            // 
            // pages
            // 
            this.pages.ActivePage = this.wpStep;
            this.pages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pages.Location = new System.Drawing.Point(0, 0);
            this.pages.Name = "pages";
            this.pages.Pages.Add(this.wpStep1);
            this.pages.Pages.Add(this.wpStep);
            this.pages.Size = new System.Drawing.Size(593, 415);
            this.pages.TabStop = true;
            // 
            // wpStep
            // 
            this.wpStep.GControls.Add(this.labInfo);
            this.wpStep.GControls.Add(this.labExitRecovery);
            this.wpStep.GControls.Add(this.imgView);
            this.wpStep.GControls.Add(this.btnFix);
            this.wpStep.GControls.Add(this.lkExitRecovery);
            this.wpStep.Location = new System.Drawing.Point(0, 0);
            this.wpStep.Name = "wpStep";
            this.wpStep.Size = new System.Drawing.Size(593, 415);
            this.wpStep.TabStop = false;
            // 
            // labInfo
            // 
            this.labInfo.Font = new System.Drawing.Font("Tahoma", 15F);
            this.labInfo.Location = new System.Drawing.Point(3, 12);
            this.labInfo.Name = "labInfo";
            this.labInfo.Size = new System.Drawing.Size(583, 32);
            this.labInfo.Text = "Connection failed. Recovery Mode detected. ";
            this.labInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labExitRecovery
            // 
            this.labExitRecovery.Location = new System.Drawing.Point(7, 43);
            this.labExitRecovery.Name = "labExitRecovery";
            this.labExitRecovery.Size = new System.Drawing.Size(583, 24);
            this.labExitRecovery.TabIndex = 1;
            this.labExitRecovery.Text = "One-click to exit the Rocovery Mode";
            this.labExitRecovery.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // imgView
            // 
            this.imgView.Location = new System.Drawing.Point(196, 72);
            this.imgView.Name = "imgView";
            this.imgView.Size = new System.Drawing.Size(200, 280);
            this.imgView.SkinName = "imgRecovery";
            // 
            // btnFix
            // 
            this.btnFix.BackgroundSkin = "BlueButton";
            this.btnFix.Location = new System.Drawing.Point(246, 363);
            this.btnFix.Name = "btnFix";
            this.btnFix.Size = new System.Drawing.Size(100, 32);
            this.btnFix.Text = "Fix";
            this.btnFix.Click += new System.EventHandler(this.btnFix_Click);
            // 
            // lkExitRecovery
            // 
            this.lkExitRecovery.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(184)))), ((int)(((byte)(225)))));
            this.lkExitRecovery.Location = new System.Drawing.Point(415, 313);
            this.lkExitRecovery.Name = "lkExitRecovery";
            this.lkExitRecovery.Size = new System.Drawing.Size(166, 39);
            this.lkExitRecovery.TabStop = true;
            this.lkExitRecovery.Text = "Cannot exit the Rocovery Mode? Please do it manually";
            this.lkExitRecovery.LinkClicked += new DORLAVIO.Ctrls.GLinkLabelLinkClickedEventHandler(this.lkExitRecovery_LinkClicked);
            // 
            // wpStep1
            // 
            this.wpStep1.GControls.Add(this.labConnectFailed);
            this.wpStep1.GControls.Add(this.labStep);
            this.wpStep1.GControls.Add(this.labStep1);
            this.wpStep1.GControls.Add(this.labStep2);
            this.wpStep1.GControls.Add(this.imgStep1);
            this.wpStep1.GControls.Add(this.imgstep2);
            this.wpStep1.Location = new System.Drawing.Point(0, 0);
            this.wpStep1.Name = "wpStep1";
            this.wpStep1.Size = new System.Drawing.Size(593, 399);
            this.wpStep1.TabStop = false;
            // 
            // labConnectFailed
            // 
            this.labConnectFailed.Font = new System.Drawing.Font("Tahoma", 15F);
            this.labConnectFailed.Location = new System.Drawing.Point(12, 9);
            this.labConnectFailed.Name = "labConnectFailed";
            this.labConnectFailed.Size = new System.Drawing.Size(581, 24);
            this.labConnectFailed.TabIndex = 1;
            this.labConnectFailed.Text = "Connection failed. Recovery Mode detected. ";
            this.labConnectFailed.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labStep
            // 
            this.labStep.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labStep.Location = new System.Drawing.Point(25, 48);
            this.labStep.Name = "labStep";
            this.labStep.Size = new System.Drawing.Size(253, 69);
            this.labStep.TabIndex = 2;
            this.labStep.Text = "1. Hold down the home and power button for about 15 seconds, this shuts off the iPhone.";
            // 
            // labStep1
            // 
            this.labStep1.AutoSize = true;
            this.labStep1.Font = new System.Drawing.Font("Tahoma", 15F);
            this.labStep1.Location = new System.Drawing.Point(283, 244);
            this.labStep1.Name = "labStep1";
            this.labStep1.Size = new System.Drawing.Size(31, 24);
            this.labStep1.TabIndex = 3;
            this.labStep1.Text = "Or";
            // 
            // labStep2
            // 
            this.labStep2.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labStep2.Location = new System.Drawing.Point(334, 48);
            this.labStep2.Name = "labStep2";
            this.labStep2.Size = new System.Drawing.Size(250, 65);
            this.labStep2.TabIndex = 4;
            this.labStep2.Text = "2. Press and hold the power button for 10 seconds.";
            // 
            // imgStep1
            // 
            this.imgStep1.Location = new System.Drawing.Point(40, 112);
            this.imgStep1.Name = "imgStep1";
            this.imgStep1.Size = new System.Drawing.Size(200, 280);
            this.imgStep1.SkinName = "imgDFUStep1";
            this.imgStep1.TabIndex = 5;
            // 
            // imgstep2
            // 
            this.imgstep2.Location = new System.Drawing.Point(356, 111);
            this.imgstep2.Name = "imgstep2";
            this.imgstep2.Size = new System.Drawing.Size(200, 280);
            this.imgstep2.SkinName = "imgDFUStep2";
            this.imgstep2.TabIndex = 6;
            // 
            // RecoveryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(593, 415);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.GControls.Add(this.pages);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecoveryForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "RecoveryForm";
            ((System.ComponentModel.ISupportInitialize)(this.pages)).EndInit();
            this.pages.ResumeLayout(false);
            this.wpStep.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imgView)).EndInit();
            this.wpStep1.ResumeLayout(false);
            this.wpStep1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgStep1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgstep2)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DORLAVIO.Ctrls.GWizardControl pages;
        private DORLAVIO.Ctrls.GWizardPage wpStep1;
        private DORLAVIO.Ctrls.GWizardPage wpStep;
        private DORLAVIO.Ctrls.GLabel labInfo;
        private DORLAVIO.Ctrls.GLabel labExitRecovery;
        private DORLAVIO.Ctrls.GImage imgView;
        private DORLAVIO.Ctrls.GButton btnFix;
        private DORLAVIO.Ctrls.GLinkLabel lkExitRecovery;
        private DORLAVIO.Ctrls.GLabel labConnectFailed;
        private DORLAVIO.Ctrls.GLabel labStep;
        private DORLAVIO.Ctrls.GLabel labStep1;
        private DORLAVIO.Ctrls.GLabel labStep2;
        private DORLAVIO.Ctrls.GImage imgStep1;
        private DORLAVIO.Ctrls.GImage imgstep2;
    }
}
