/*
 * Skinned modal message dialogs. A base form holds a message label, an icon and three buttons, and
 * each subclass decides which buttons show, what DialogResult each returns and which one is the
 * default. On load, the base first resizes the box to fit the message and then calls the virtual
 * InitMessageStyle. Each override shows and maps its buttons, widens them right to left to fit
 * their text, then highlights and focuses the default button. It ends by calling the base method,
 * which picks the icon. The three button fields change roles between forms: btnOK is Yes in the
 * Yes/No form and No in the Yes/No/Cancel form, and btnCancel is the only button of the OK form.
 */
using System.Drawing;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using DORLAVIO.Forms;
using DORLAVIO.Localization;

namespace Syromex.DraveBex.Common.MsgBox
{
    public partial class MessageForm : GHostForm
    {
        /// <summary>
        /// Chosen by the caller. InitMessageStyle maps it to a skin image, with a system icon as
        /// fallback, and hides the icon for any value it does not list.
        /// </summary>
        protected MessageBoxIcon icon;
        /// <summary>
        /// Each subclass reads this in InitMessageStyle to focus one button and give it the blue
        /// skin. The two-button forms treat anything but Button1 as the second button, and the
        /// Yes/No/Cancel form treats anything but Button2 or Button3 as Button1.
        /// </summary>
        protected MessageBoxDefaultButton defaultButton;
        private System.ComponentModel.IContainer components;
        public GButton btnOK;
        public GLabel lblMessage;
        public GButton btnCancel;
        public GImage imgIcon;
        public GButton btnYes;

        /// <summary>
        /// Only builds the designer layout; the public constructor chains here before setting the
        /// icon, default button and texts.
        /// </summary>
        private MessageForm()
		{
			InitializeComponent ();
        }

        /// <summary>
        /// Caption becomes the window title, and every subclass passes an empty one. Nothing is
        /// measured here: sizing and button layout wait for OnLoad, so texts that subclass
        /// constructors set afterwards are still fitted.
        /// </summary>
        public MessageForm(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            : this()
        {
            this.icon = icon;
            this.defaultButton = defaultButton;
            Text = caption;
            this.lblMessage.Text = message;
            SetButtons(buttons);
        }

        /// <summary>
        /// Error, Warning and Information share one skin and differ only in the system icon used
        /// when that skin is not valid; Question has its own skin. For None, the icon is hidden and
        /// the label is centred on the form width with centred text.
        /// </summary>
        protected virtual void InitMessageStyle()
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    imgIcon.SkinName = "MsgBoxWarningMarkImage";                 
                    if (!imgIcon.IsSkinValid)
                    {
                        imgIcon.Image = SystemIcons.Error.ToBitmap();
                    }
                    break;
                case MessageBoxIcon.Warning:
                    imgIcon.SkinName = "MsgBoxWarningMarkImage";
                    if (!imgIcon.IsSkinValid)
                    {
                        imgIcon.Image = SystemIcons.Exclamation.ToBitmap();
                    }
                    break;
                case MessageBoxIcon.Information:
                    imgIcon.SkinName = "MsgBoxWarningMarkImage";
                    if (!imgIcon.IsSkinValid)
                    {
                        imgIcon.Image = SystemIcons.Information.ToBitmap();
                    }
                    break;
                case MessageBoxIcon.Question:
                    imgIcon.SkinName = "MsgBoxQuestionMarkImage";
                    if (!imgIcon.IsSkinValid)
                    {
                        imgIcon.Image = SystemIcons.Question.ToBitmap();
                    }
                    break;
                default:
                    imgIcon.Visible = false;
                    lblMessage.Left = (Width - lblMessage.Width) / 2;
                    lblMessage.TextAlign = ContentAlignment.MiddleCenter;
                    break;
            }
        }

        /// <summary>
        /// Sizing runs first, so the subclass button layout, its check against the icon edge, and
        /// the no-icon label centring all work on the final form size.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            AdjustBoxSize();
            InitMessageStyle();
        }

        /// <summary>
        /// If the measured text is narrower than the label, the form loses the unused label width.
        /// For example, a 426-wide label with text measuring 200 shrinks the form by 226. The label
        /// is anchored left and right, so it shrinks with the form, and the bottom-right buttons
        /// move in. WinForms still holds the form at or above MinimumSize.
        /// </summary>
        private void AdjustBoxSize()
        {
            int width = TextRenderer.MeasureText(lblMessage.Text, lblMessage.Font).Width;
            if (width < lblMessage.Width)
            {
                Width = lblMessage.Left + width + Width - lblMessage.Left - lblMessage.Width;
            }
            else
            {
                // Wider text wraps in the auto-height label. Its top is lowered to at least half
                // the icon's top (8 with the icon at 16), and the client area grows so that 52
                // DPI-scaled pixels stay free below the label for the button row.
                if (lblMessage.Top < imgIcon.Top / 2)
                {
                    lblMessage.Top = imgIcon.Top / 2;
                }
                if (GClientSize.Height < lblMessage.Top + lblMessage.Height + ScaleDpi(52))
                {
                    GClientSize = new Size(GClientSize.Width, lblMessage.Top + lblMessage.Height + ScaleDpi(52));
                }
            }
            // Recentres on the parent, because the size may have changed since the form was
            // positioned.
            CenterToParent();
        }

        /// <summary>
        /// Hidden buttons are left untouched. A button too narrow for its text grows leftward with
        /// its right edge fixed. When prevBtn (its left neighbour) is given, the button is then
        /// pushed right until it starts 12 scaled pixels past prevBtn's right edge. Callers go
        /// right to left, so the neighbour is still at its old position during this check and later
        /// grows only leftward, which keeps the two apart.
        /// </summary>
        protected void AdjustButton(GButton btn, GButton prevBtn = null)
        {
            if (!btn.Visible) return;

            AdjustPositionAndWidth(btn, align: HorizontalAlignment.Right);

            if (prevBtn != null)
            {
                AdjustCtrlLeft(btn, prevBtn, 12);
            }
        }

        /// <summary>
        /// Every button uses this handler; only the DialogResult assigned to each button tells them
        /// apart.
        /// </summary>
        private void btn_Click(object sender, System.EventArgs e)
        {
            Close();
        }


        #region Aadjust button size and position based on text language

        /// <summary>
        /// Converts a 96-DPI design value to the current DPI, multiplying before the integer
        /// division: 52 at 144 DPI gives 52*144/96 = 78.
        /// </summary>
        private static int ScaleDpi(int value)
        {
            return value * SkinUtils.PixelsPerInch / 96;
        }

        /// <summary>
        /// Adjust control position and its width based on text
        /// useful for adjust button size
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="align"></param>
        /// <param name="offSet"></param>
        private static void AdjustPositionAndWidth(GControl ctrl, HorizontalAlignment align = HorizontalAlignment.Left, int offSet = 24, bool bold = false)
        {
            //measure control text width
            int textWidth = GetControlTextWidth(ctrl, bold);
   
            // Only grows, never shrinks. A 112-wide button whose text measures 100 exceeds 112-24
            // = 88, so it becomes 124 wide; when right-aligned, it also moves 12 to the left.
            if (textWidth > ctrl.Width - offSet)
            {
                //adjust and left
                if (align == HorizontalAlignment.Right)
                {
                    ctrl.Left = ctrl.Left - (textWidth + offSet - ctrl.Width);
                }

                //adjust width
                ctrl.Width = textWidth + offSet;

                //adjust center
                if (align == HorizontalAlignment.Center)
                {
                    // Centring needs the parent's width, so it is skipped when the parent is not a
                    // GControl.
                    GControl parent = ctrl.Parent as GControl;
                    if (parent != null)
                    {
                        ctrl.Left = (parent.Width - ctrl.Width) / 2;
                    }
                }
            }
        }

        /// <summary>
        /// Get control text width
        /// </summary>
        /// <param name="ctrl"></param>
        /// <returns>control text width</returns>
        private static int GetControlTextWidth(GControl ctrl, bool bold = false)
        {
            // Measures with a regular or bold font of the control's family and size, so other
            // styles on the control's font do not affect the width.
            Font font = bold ? new Font(ctrl.Font.FontFamily, ctrl.Font.Size, FontStyle.Bold) : new Font(ctrl.Font.FontFamily, ctrl.Font.Size);
            return TextRenderer.MeasureText(ctrl.Text, font).Width;
        }

        private static void AdjustCtrlLeft(GControl ctrl, GControl prev, int space = 6)
        {
            // Only moves the control right; a control that already clears prev plus the scaled gap
            // keeps its place.
            if (ctrl.Left < prev.Left + prev.Width + ScaleDpi(space))
            {
                ctrl.Left = prev.Left + prev.Width + ScaleDpi(space);
            }
        }

        #endregion

        /// <summary>
        /// Disposes the designer component container, then lets the base form dispose itself.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Design layout at 96 DPI in a 534x139 client area. The buttons are anchored bottom-right,
		/// so width changes carry them along at fixed spacing, and the label is anchored left and
		/// right, so its width follows the form. The icon sits at (24,16), the point that
		/// AdjustBoxSize and the button edge checks measure against. btnCancel starts hidden and is
		/// the form's CancelButton.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnOK = new DORLAVIO.Ctrls.GButton();
            this.lblMessage = new DORLAVIO.Ctrls.GLabel();
            this.btnCancel = new DORLAVIO.Ctrls.GButton();
            this.imgIcon = new DORLAVIO.Ctrls.GImage();
            this.btnYes = new DORLAVIO.Ctrls.GButton();
            ((System.ComponentModel.ISupportInitialize)(this.imgIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.BackColor = System.Drawing.Color.Transparent;
            this.btnOK.BackgroundSkin = "MsgBoxBlueButton";
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Font = new System.Drawing.Font("Tahoma", 9.5F);
            this.btnOK.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(77)))), ((int)(((byte)(77)))));
            this.btnOK.Location = new System.Drawing.Point(270, 90);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(112, 32);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btn_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMessage.AutoHeight = true;
            this.lblMessage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(23)))));
            this.lblMessage.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblMessage.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(77)))), ((int)(((byte)(77)))));
            this.lblMessage.Location = new System.Drawing.Point(75, 31);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(426, 14);
            this.lblMessage.TabIndex = 1;
            this.lblMessage.Text = "Message";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.BackgroundSkin = "MsgBoxButton";
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = new System.Drawing.Font("Tahoma", 9.5F);
            this.btnCancel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(77)))), ((int)(((byte)(77)))));
            this.btnCancel.Location = new System.Drawing.Point(394, 90);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(112, 32);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new System.EventHandler(this.btn_Click);
            // 
            // imgIcon
            // 
            this.imgIcon.ErrorImage = null;
            this.imgIcon.InitialImage = null;
            this.imgIcon.Location = new System.Drawing.Point(24, 16);
            this.imgIcon.Margin = new System.Windows.Forms.Padding(0);
            this.imgIcon.Name = "imgIcon";
            this.imgIcon.Size = new System.Drawing.Size(36, 36);
            this.imgIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.imgIcon.SkinName = "WarningMarkImage";
            // 
            // btnYes
            // 
            this.btnYes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnYes.BackColor = System.Drawing.Color.Transparent;
            this.btnYes.BackgroundSkin = "MsgBoxBlueButton";
            this.btnYes.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnYes.Font = new System.Drawing.Font("Tahoma", 9.5F);
            this.btnYes.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(77)))), ((int)(((byte)(77)))));
            this.btnYes.Location = new System.Drawing.Point(146, 90);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(112, 32);
            this.btnYes.Text = "Yes";
            this.btnYes.Click += new System.EventHandler(this.btn_Click);
            // 
            // MessageForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(534, 139);
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.FullSkin = true;
            this.GControls.Add(this.imgIcon);
            this.GControls.Add(this.lblMessage);
            this.GControls.Add(this.btnCancel);
            this.GControls.Add(this.btnOK);
            this.GControls.Add(this.btnYes);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 100);
            this.Name = "MessageForm";
            this.ShowInTaskbar = false;
            this.SkinName = "MsgBoxForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Information";
            ((System.ComponentModel.ISupportInitialize)(this.imgIcon)).EndInit();
            this.ResumeLayout(false);

		}
		
    }

    public class YesNoMessageForm : MessageForm
    {
        /// <summary>
        /// yesFocus picks Button1 (Yes) or Button2 (No). Null or empty texts fall back to
        /// ML.GetText with the INF_Yes or INF_No key.
        /// </summary>
        public YesNoMessageForm(string message, MessageBoxIcon icon, string yesText = "", string noText = "", bool yesFocus = true)
            : base(message, "", MessageBoxButtons.YesNo, icon, yesFocus ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2)
        {
			btnOK.Text = string.IsNullOrEmpty (yesText) ? ML.GetText ("INF_Yes", "Yes") : yesText;
			btnCancel.Text = string.IsNullOrEmpty (noText) ? ML.GetText ("INF_No", "No") : noText;
		}

        protected override void InitMessageStyle()
        {
            btnYes.Visible = false;

            btnOK.Visible = true;
            btnCancel.Visible = true;

            // ShowDialog returns Yes or No from these, and Enter clicks Yes while Esc clicks No.
            btnOK.DialogResult = DialogResult.Yes;
            btnCancel.DialogResult = DialogResult.No;

            AcceptButton = btnOK;
            CancelButton = btnCancel;


			AdjustButton (btnCancel, btnOK);
			AdjustButton (btnOK);

            if (defaultButton == MessageBoxDefaultButton.Button1)
            {
                btnOK.Focus();

                btnOK.BackgroundSkin = "MsgBoxBlueButton";
                btnCancel.BackgroundSkin = "MsgBoxButton";
            }
            else
            {
                btnCancel.Focus();

                btnOK.BackgroundSkin = "MsgBoxButton";
                btnCancel.BackgroundSkin = "MsgBoxBlueButton";
            }

            // If widening pushed the leftmost button past the icon's left edge, the client area
            // widens by the difference and the right-anchored buttons shift right by the same
            // amount. For example, Yes at left 10 widens the area by 14 and lands at 24.
            if (btnOK.Left < imgIcon.Left)
            {
                GClientSize = new Size(GClientSize.Width + imgIcon.Left - btnOK.Left, GClientSize.Height);
            }

            // The base call comes last, so the icon is set after the buttons, and with no icon the
            // label is centred on the width just adjusted.
            base.InitMessageStyle();
        }
    }

    public class OKCancelMessageForm : MessageForm
    {
        /// <summary>
        /// Same layout as the Yes/No form, but with OK and Cancel results and the INF_OK and
        /// INF_Cancel fallback keys.
        /// </summary>
        public OKCancelMessageForm(string message, MessageBoxIcon icon, string okText = "", string cancelText = "", bool okFocus = true)
            : base(message, "", MessageBoxButtons.OKCancel, icon, okFocus ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2)
        {
			btnOK.Text = string.IsNullOrEmpty (okText) ? ML.GetText ("INF_OK", "OK") : okText;
			btnCancel.Text = string.IsNullOrEmpty (cancelText) ? ML.GetText ("INF_Cancel", "Cancel") : cancelText;
		}

        protected override void InitMessageStyle()
        {
            btnYes.Visible = false;

            btnOK.Visible = true;
            btnCancel.Visible = true;

            btnOK.DialogResult = DialogResult.OK;
            btnCancel.DialogResult = DialogResult.Cancel;

            AcceptButton = btnOK;
            CancelButton = btnCancel;

            AdjustButton(btnCancel, btnOK);
            AdjustButton(btnOK);


            if (defaultButton == MessageBoxDefaultButton.Button1)
            {
                btnOK.Focus();

                btnOK.BackgroundSkin = "MsgBoxBlueButton";
                btnCancel.BackgroundSkin = "MsgBoxButton";
            }
            else
            {
                btnCancel.Focus();

                btnOK.BackgroundSkin = "MsgBoxButton";
                btnCancel.BackgroundSkin = "MsgBoxBlueButton";
            }

            if (btnOK.Left < imgIcon.Left)
            {
                GClientSize = new Size(GClientSize.Width + imgIcon.Left - btnOK.Left, GClientSize.Height);
            }

            base.InitMessageStyle();

        }
    }

    public class OkMessageForm : MessageForm
    {
        /// <summary>
        /// A single button: the right-hand btnCancel slot acts as OK, so the text goes on
        /// btnCancel, not btnOK.
        /// </summary>
        public OkMessageForm(string message, MessageBoxIcon icon, string okText = "")
            : base(message, "", MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1)
        {
			btnCancel.Text = string.IsNullOrEmpty (okText) ? ML.GetText ("INF_OK", "OK") : okText;
		
		}

        protected override void InitMessageStyle()
        {
            btnYes.Visible = false;
            btnOK.Visible = false;
            btnCancel.Visible = true;

            btnCancel.BackgroundSkin = "MsgBoxBlueButton";
            // The designer's CancelButton is still this button, so Enter and Esc both click it and
            // the result is OK.
            btnCancel.DialogResult = DialogResult.OK;

            AcceptButton = btnCancel;

            AdjustButton(btnCancel);

            btnCancel.Focus();

            base.InitMessageStyle();
        }

    }

    public class YesNoCancelMessageForm : MessageForm
    {
        /// <summary>
        /// Buttons from left to right are btnYes (Yes), btnOK (No) and btnCancel (Cancel). Button1,
        /// Button2 and Button3 select them in that order.
        /// </summary>
        public YesNoCancelMessageForm(string message, MessageBoxIcon icon, string yesText = "", string noText = "", string cancelText = "", MessageBoxDefaultButton defaultButtong = MessageBoxDefaultButton.Button1)
            : base(message, "", MessageBoxButtons.YesNoCancel, icon, defaultButtong)
        {
            btnYes.Text = string.IsNullOrEmpty (yesText) ? ML.GetText ("INF_Yes", "Yes") : yesText;
			btnOK.Text = string.IsNullOrEmpty (noText) ? ML.GetText ("INF_No", "No") : noText;
			btnCancel.Text = string.IsNullOrEmpty (cancelText) ? ML.GetText ("INF_Cancel", "Cancel") : cancelText;
	
		}

        protected override void InitMessageStyle()
        {
            //default
            btnYes.Visible = true;
            btnOK.Visible = true;
            btnCancel.Visible = true;

            AcceptButton = btnOK;
            CancelButton = btnCancel;

            btnYes.DialogResult = DialogResult.Yes;
            btnOK.DialogResult = DialogResult.No; 
            btnCancel.DialogResult = DialogResult.Cancel;

            // Chained right to left: Cancel against No, No against Yes, then Yes, so each
            // neighbour is checked before it widens.
            AdjustButton(btnCancel, btnOK);
            AdjustButton(btnOK, btnYes);
            AdjustButton(btnYes);

            switch (defaultButton)
            {
                case MessageBoxDefaultButton.Button2:
                    btnOK.Focus();
					btnCancel.BackgroundSkin = btnYes.BackgroundSkin = "MsgBoxButton";
					btnOK.BackgroundSkin = "MsgBoxBlueButton";
                    break;
                case MessageBoxDefaultButton.Button3:
                    btnCancel.Focus();
					btnYes.BackgroundSkin = btnOK.BackgroundSkin = "MsgBoxButton";
					btnCancel.BackgroundSkin = "MsgBoxBlueButton";
                    break;
                default:
                    btnYes.Focus(); //Button1
					btnCancel.BackgroundSkin = btnOK.BackgroundSkin = "MsgBoxButton";
					btnYes.BackgroundSkin = "MsgBoxBlueButton";
                    break;
            }

            // Yes is the leftmost button here, so it is the one checked against the icon edge.
            if (btnYes.Left < imgIcon.Left)
            {
                GClientSize = new Size(GClientSize.Width + imgIcon.Left - btnYes.Left, GClientSize.Height);
            }

            base.InitMessageStyle();
        }
    }



    public class OKCancelCloseMessageForm : MessageForm
    {
        /// <summary>
        /// Same as the OK/Cancel form except for the result the second button returns.
        /// </summary>
        public OKCancelCloseMessageForm(string message, MessageBoxIcon icon, string okText = "", string cancelText = "", bool okFocus = true)
            : base(message, "", MessageBoxButtons.OKCancel, icon, okFocus ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2)
        {
			btnOK.Text = string.IsNullOrEmpty (okText) ? ML.GetText ("INF_OK", "OK") : okText;
			btnCancel.Text = string.IsNullOrEmpty (cancelText) ? ML.GetText ("INF_Cancel", "Cancel") : cancelText;
		}

        protected override void InitMessageStyle()
        {
            btnYes.Visible = false;

            btnOK.Visible = true;
            btnCancel.Visible = true;

            btnOK.DialogResult = DialogResult.OK;
            // The Cancel button and Esc both return No, so a DialogResult of Cancel comes only
            // from closing the window some other way, such as its close box.
            btnCancel.DialogResult = DialogResult.No;

            AcceptButton = btnOK;
            CancelButton = btnCancel;

            AdjustButton(btnCancel, btnOK);
            AdjustButton(btnOK);


            if (defaultButton == MessageBoxDefaultButton.Button1)
            {
                btnOK.Focus();

                btnOK.BackgroundSkin = "MsgBoxBlueButton";
                btnCancel.BackgroundSkin = "MsgBoxButton";
            }
            else
            {
                btnCancel.Focus();

                btnOK.BackgroundSkin = "MsgBoxButton";
                btnCancel.BackgroundSkin = "MsgBoxBlueButton";
            }

            if (btnOK.Left < imgIcon.Left)
            {
                GClientSize = new Size(GClientSize.Width + imgIcon.Left - btnOK.Left, GClientSize.Height);
            }

            base.InitMessageStyle();

        }
    }

}
