using System;
using System.Collections.Generic;
using System.ComponentModel;
using Syromex.Common.Foundation;
using System.Windows.Forms;
using DORLAVIO.Ctrls;

namespace Syromex.Common.Register
{
	[ToolboxItem(false)]
	partial class SuitTrialItem : GUserControl
	{
		private IContainer components;

		private GCheckBox checkboxSelect;

		private GLabel lbSuitTitle;

		private GLabel lbSuitIntroduce;

		private GPanel pnlShadow;

		private bool isCustomed;

		private List<TrialInfoItem> purchaseItems;

		private bool purchased;

		private WafFunctionItem wafItem;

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
			components = new System.ComponentModel.Container();
			checkboxSelect = new GCheckBox();
			lbSuitTitle = new GLabel();
			lbSuitIntroduce = new GLabel();
			pnlShadow = new GPanel();
			SuspendLayout();

			checkboxSelect.ContentLayout = System.Drawing.ContentAlignment.MiddleCenter;
			checkboxSelect.Location = new System.Drawing.Point(18, 20);
			checkboxSelect.Name = "checkboxSelect";
			checkboxSelect.Size = new System.Drawing.Size(20, 20);
			checkboxSelect.Spacing = 0;
			checkboxSelect.TabStop = true;
			checkboxSelect.CheckedChanged += new System.EventHandler(checkboxSelect_CheckedChanged);

			lbSuitTitle.Font = new System.Drawing.Font("Open Sans Semibold", 10F);
			lbSuitTitle.ForeColor = System.Drawing.Color.FromArgb(90, 90, 90);
			lbSuitTitle.Location = new System.Drawing.Point(56, 8);
			lbSuitTitle.Name = "lbSuitTitle";
			lbSuitTitle.Size = new System.Drawing.Size(438, 24);
			lbSuitTitle.Text = " Android Suite";
			lbSuitTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			lbSuitIntroduce.Font = new System.Drawing.Font("Tahoma", 9F);
			lbSuitIntroduce.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
			lbSuitIntroduce.Location = new System.Drawing.Point(56, 33);
			lbSuitIntroduce.Name = "lbSuitIntroduce";
			lbSuitIntroduce.Size = new System.Drawing.Size(438, 25);
			lbSuitIntroduce.Text = "包括所有的收费功能。";

			pnlShadow.BackgroundSkin = "RootShawdowImg(1)";
			pnlShadow.Location = new System.Drawing.Point(0, 60);
			pnlShadow.Name = "pnlShadow";
			pnlShadow.Size = new System.Drawing.Size(530, 10);

			AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			BackColor = System.Drawing.Color.White;
			GControls.Add(checkboxSelect);
			GControls.Add(lbSuitTitle);
			GControls.Add(lbSuitIntroduce);
			GControls.Add(pnlShadow);
			Margin = new System.Windows.Forms.Padding(0);
			Name = "SuitTrialItem";
			Size = new System.Drawing.Size(530, 70);
			ResumeLayout(false);
		}
	}
}
