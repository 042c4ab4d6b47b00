using System.ComponentModel;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Ctrls.Html;

namespace Syromex.Common.Register
{
	partial class TrialTipForm : GHostForm
	{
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
			imgIcon = new GImage();
			lbTrialIntroduce = new GHtmlLabel();
			lbTrialTitle = new GLabel();
			pnlBottom = new GPanel();
			btnBuyNow = new GButton();
			btnContinueTrial = new GButton();
			btnRegister = new GButton();
			btnCancel = new GButton();
			purchaseListView = new GFlowLayoutPanel();
			((ISupportInitialize)imgIcon).BeginInit();
			pnlBottom.SuspendLayout();
			SuspendLayout();

			imgIcon.Location = new System.Drawing.Point(22, 36);
			imgIcon.Name = "imgIcon";
			imgIcon.Size = new System.Drawing.Size(40, 40);
			imgIcon.SkinName = "TrialIcon";

			lbTrialIntroduce.Font = new System.Drawing.Font("Tahoma", 8.5F);
			lbTrialIntroduce.ForeColor = System.Drawing.Color.White;
			lbTrialIntroduce.Location = new System.Drawing.Point(81, 58);
			lbTrialIntroduce.Name = "lbTrialIntroduce";
			lbTrialIntroduce.Size = new System.Drawing.Size(427, 44);
			lbTrialIntroduce.TabStop = true;
			lbTrialIntroduce.Text = "You can continue to evaluate the trial version, or buy a lisence to enjoy all of benifits of the regestered version.";

			lbTrialTitle.Font = new System.Drawing.Font("Open Sans Semibold", 12F);
			lbTrialTitle.ForeColor = System.Drawing.Color.White;
			lbTrialTitle.Location = new System.Drawing.Point(80, 33);
			lbTrialTitle.Name = "lbTrialTitle";
			lbTrialTitle.Size = new System.Drawing.Size(428, 22);
			lbTrialTitle.Text = "Your Copy of Software is not Registered.";
			lbTrialTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			pnlBottom.BackgroundSkin = "TrialBottomBkg";
			pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			pnlBottom.GControls.Add(btnBuyNow);
			pnlBottom.GControls.Add(btnContinueTrial);
			pnlBottom.GControls.Add(btnRegister);
			pnlBottom.GControls.Add(btnCancel);
			pnlBottom.Location = new System.Drawing.Point(0, 477);
			pnlBottom.Name = "pnlBottom";
			pnlBottom.Size = new System.Drawing.Size(530, 61);

			btnBuyNow.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			btnBuyNow.AutoSize = true;
			btnBuyNow.BackgroundSkin = "TrialBuyButton";
			btnBuyNow.Location = new System.Drawing.Point(409, 15);
			btnBuyNow.MaximumSize = new System.Drawing.Size(127, 32);
			btnBuyNow.MinimumSize = new System.Drawing.Size(100, 32);
			btnBuyNow.Name = "btnBuyNow";
			btnBuyNow.Size = new System.Drawing.Size(100, 32);
			btnBuyNow.Text = "Buy Now";
			btnBuyNow.Click += new System.EventHandler(btnBuy_Click);

			btnContinueTrial.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			btnContinueTrial.AutoSize = true;
			btnContinueTrial.BackgroundSkin = "TrialButton";
			btnContinueTrial.DialogResult = System.Windows.Forms.DialogResult.OK;
			btnContinueTrial.Location = new System.Drawing.Point(282, 15);
			btnContinueTrial.MinimumSize = new System.Drawing.Size(100, 32);
			btnContinueTrial.Name = "btnContinueTrial";
			btnContinueTrial.Size = new System.Drawing.Size(100, 32);
			btnContinueTrial.Text = "Trial";
			btnContinueTrial.Click += new System.EventHandler(btnTrial_Click);

			btnRegister.BackgroundSkin = "TrialBlueButton";
			btnRegister.DialogResult = System.Windows.Forms.DialogResult.Ignore;
			btnRegister.Location = new System.Drawing.Point(20, 15);
			btnRegister.Name = "btnRegister";
			btnRegister.Size = new System.Drawing.Size(110, 32);
			btnRegister.Text = "Register";
			btnRegister.Click += new System.EventHandler(btnRegister_Click);

			btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			btnCancel.AutoSize = true;
			btnCancel.BackgroundSkin = "TrialButton";
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(282, 15);
			btnCancel.MinimumSize = new System.Drawing.Size(100, 32);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(100, 32);
			btnCancel.TabIndex = 1;
			btnCancel.Text = "Cancel";
			btnCancel.Click += new System.EventHandler(btnCancel_Click);

			purchaseListView.Dock = System.Windows.Forms.DockStyle.Fill;
			purchaseListView.FloatScrollBar = true;
			purchaseListView.Location = new System.Drawing.Point(0, 106);
			purchaseListView.Name = "purchaseListView";
			purchaseListView.Size = new System.Drawing.Size(530, 371);
			purchaseListView.MouseEnter += new System.EventHandler(purchaseListView_MouseEnter);
			purchaseListView.MouseLeave += new System.EventHandler(purchaseListView_MouseLeave);

			AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			BackColor = System.Drawing.Color.White;
			CancelButton = btnContinueTrial;
			ClientSize = new System.Drawing.Size(530, 538);
			Font = new System.Drawing.Font("Tahoma", 10F);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			GControls.Add(imgIcon);
			GControls.Add(lbTrialIntroduce);
			GControls.Add(pnlBottom);
			GControls.Add(lbTrialTitle);
			GControls.Add(purchaseListView);
			KeyPreview = true;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "TrialTipForm";
			Padding = new System.Windows.Forms.Padding(0, 106, 0, 0);
			ShowInTaskbar = false;
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			SkinName = "TrialTipForm";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = " ";
			Load += new System.EventHandler(TrialTipForm_Load);
			((ISupportInitialize)imgIcon).EndInit();
			pnlBottom.ResumeLayout(false);
			pnlBottom.PerformLayout();
			ResumeLayout(false);
		}
	}
}
