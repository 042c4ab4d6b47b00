using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Ctrls;

namespace Syromex.Common.Register
{
	/// <summary>
	/// The column layout the rows of a function's benefit table share: the benefit's name, then
	/// what the trial gives, then what registering gives (widths for the 530-wide details panel).
	/// </summary>
	internal static class TrialSubItemColumns
	{
		public const int RowWidth = 530;
		public const int NameLeft = 40;
		public const int NameWidth = 250;
		public const int TrialLeft = 290;
		public const int CellWidth = 120;
		public const int RegisterLeft = 410;

		public static readonly Color TextColor = Color.FromArgb(77, 77, 77);
		public static readonly Color TitleColor = Color.FromArgb(51, 51, 51);

		public static GLabel NewLabel(string text, int left, int width, int height, ContentAlignment align, Font font, Color color)
		{
			GLabel label = new GLabel();
			label.AutoSize = false;
			label.Text = text ?? string.Empty;
			label.Font = font;
			label.ForeColor = color;
			label.BackColor = Color.Transparent;
			label.TextAlign = align;
			label.SetBounds(left, 0, width, height);
			return label;
		}
	}

	/// <summary>
	/// The head row of the benefit table: one title over each column.
	/// </summary>
	[DesignerCategory("Code")]
	internal class TrialTitleSubItem : GPanel
	{
		private const int RowHeight = 30;

		public TrialTitleSubItem(string nameTitle, string trialTitle, string registerTitle)
		{
			Font font = new Font("Tahoma", 9F, FontStyle.Bold);
			this.Size = new Size(TrialSubItemColumns.RowWidth, RowHeight);
			this.Margin = Padding.Empty;
			this.BackColor = Color.Transparent;
			this.GControls.Add(TrialSubItemColumns.NewLabel(nameTitle, TrialSubItemColumns.NameLeft, TrialSubItemColumns.NameWidth,
				RowHeight, ContentAlignment.MiddleLeft, font, TrialSubItemColumns.TitleColor));
			this.GControls.Add(TrialSubItemColumns.NewLabel(trialTitle, TrialSubItemColumns.TrialLeft, TrialSubItemColumns.CellWidth,
				RowHeight, ContentAlignment.MiddleCenter, font, TrialSubItemColumns.TitleColor));
			this.GControls.Add(TrialSubItemColumns.NewLabel(registerTitle, TrialSubItemColumns.RegisterLeft, TrialSubItemColumns.CellWidth,
				RowHeight, ContentAlignment.MiddleCenter, font, TrialSubItemColumns.TitleColor));
		}
	}

	/// <summary>
	/// One benefit of a function: its name, and in the trial and register columns either a text
	/// (how much of it) or a skin image (a tick or a cross). A benefit the trial doesn't allow shows
	/// its trial cell dimmed.
	/// </summary>
	[DesignerCategory("Code")]
	internal class TrialInfoSubItem : GPanel
	{
		private const int RowHeight = 28;

		private readonly bool allowTrial;

		public TrialInfoSubItem(string name, bool allowTrial, string trialSkinName, string registerSkinName)
			: this(name, allowTrial, null, null, trialSkinName, registerSkinName)
		{
		}

		public TrialInfoSubItem(string name, bool allowTrial, string trialInfo, string registerInfo,
			string trialSkinName, string registerSkinName)
		{
			this.allowTrial = allowTrial;
			Font font = new Font("Tahoma", 9F);
			this.Size = new Size(TrialSubItemColumns.RowWidth, RowHeight);
			this.Margin = Padding.Empty;
			this.BackColor = Color.Transparent;
			this.GControls.Add(TrialSubItemColumns.NewLabel(name, TrialSubItemColumns.NameLeft, TrialSubItemColumns.NameWidth,
				RowHeight, ContentAlignment.MiddleLeft, font, TrialSubItemColumns.TextColor));
			Control trialCell = NewCell(trialInfo, trialSkinName, TrialSubItemColumns.TrialLeft, font);
			trialCell.Enabled = allowTrial;
			this.GControls.Add(trialCell);
			this.GControls.Add(NewCell(registerInfo, registerSkinName, TrialSubItemColumns.RegisterLeft, font));
		}

		/// <summary>
		/// Whether the trial gives this benefit.
		/// </summary>
		public bool AllowTrial
		{
			get { return this.allowTrial; }
		}

		private static Control NewCell(string text, string skinName, int left, Font font)
		{
			if (!string.IsNullOrEmpty(text))
			{
				return TrialSubItemColumns.NewLabel(text, left, TrialSubItemColumns.CellWidth, RowHeight,
					ContentAlignment.MiddleCenter, font, TrialSubItemColumns.TextColor);
			}
			GImage image = new GImage();
			image.SizeMode = PictureBoxSizeMode.CenterImage;
			image.BackColor = Color.Transparent;
			image.SkinName = skinName;
			image.SetBounds(left, 0, TrialSubItemColumns.CellWidth, RowHeight);
			return image;
		}
	}
}
