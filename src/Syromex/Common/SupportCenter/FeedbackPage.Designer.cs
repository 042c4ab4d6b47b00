namespace Syromex.Common.SupportCenter
{
    partial class FeedbackPage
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedbackPage));
            this.lbEmail = new DORLAVIO.Ctrls.GLabel();
            this.txtEmail = new DORLAVIO.Ctrls.GTextBox();
            this.lbContent = new DORLAVIO.Ctrls.GLabel();
            this.txtContent = new DORLAVIO.Ctrls.GTextBox();
            this.btnSend = new DORLAVIO.Ctrls.GButton();
            this.lbEmailTip = new DORLAVIO.Ctrls.GLabel();
            this.lbStar = new DORLAVIO.Ctrls.GLabel();
            this.lbContentTip = new DORLAVIO.Ctrls.GLabel();
            this.lbContentEmptyTip = new DORLAVIO.Ctrls.GLabel();
            this.gLabel3 = new DORLAVIO.Ctrls.GLabel();
            this.chkDbSend = new DORLAVIO.Ctrls.GCheckBox();
            this.chkLogSend = new DORLAVIO.Ctrls.GCheckBox();
            this.SuspendLayout();
            // 
            // lbEmail
            // 
            this.lbEmail.AutoSize = true;
            this.lbEmail.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbEmail.ForeColor = System.Drawing.Color.FromArgb(77, 77, 77);
            this.lbEmail.Location = new System.Drawing.Point(32, 72);
            this.lbEmail.Name = "lbEmail";
            this.lbEmail.Size = new System.Drawing.Size(49, 17);
            this.lbEmail.Text = "E-mail:";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(32, 96);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.txtEmail.PlaceHolderText = "Enter your email address here";
            this.txtEmail.Size = new System.Drawing.Size(656, 28);
            this.txtEmail.TabStop = true;
            this.txtEmail.TextChanged += new System.EventHandler(this.txtEmail_TextChanged);
            this.txtEmail.MouseLeave += new System.EventHandler(this.txtEmail_MouseLeave);
            // 
            // lbContent
            // 
            this.lbContent.AutoSize = true;
            this.lbContent.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbContent.ForeColor = System.Drawing.Color.FromArgb(77, 77, 77);
            this.lbContent.Location = new System.Drawing.Point(32, 144);
            this.lbContent.Name = "lbContent";
            this.lbContent.Size = new System.Drawing.Size(90, 17);
            this.lbContent.Text = "Comentários:";
            // 
            // txtContent
            // 
            this.txtContent.AutoSize = false;
            this.txtContent.Location = new System.Drawing.Point(32, 168);
            this.txtContent.Multiline = true;
            this.txtContent.Name = "txtContent";
            this.txtContent.PlaceHolderText = resources.GetString("txtContent.PlaceHolderText");
            this.txtContent.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.txtContent.Size = new System.Drawing.Size(656, 141);
            this.txtContent.SmoothScroll = true;
            this.txtContent.TabIndex = 1;
            this.txtContent.TabStop = true;
            this.txtContent.TextChanged += new System.EventHandler(this.txtContent_TextChanged);
            this.txtContent.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtContent_MouseDown);
            // 
            // btnSend
            // 
            this.btnSend.BackgroundSkin = "BlueButton";
            this.btnSend.ForeColor = System.Drawing.Color.FromArgb(0, 163, 227);
            this.btnSend.Location = new System.Drawing.Point(562, 402);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(128, 32);
            this.btnSend.Spacing = 5;
            this.btnSend.TabIndex = 4;
            this.btnSend.Text = "Submit";
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // lbEmailTip
            // 
            this.lbEmailTip.ForeColor = System.Drawing.Color.Red;
            this.lbEmailTip.Location = new System.Drawing.Point(112, 72);
            this.lbEmailTip.Name = "lbEmailTip";
            this.lbEmailTip.Size = new System.Drawing.Size(480, 18);
            this.lbEmailTip.Text = "Email format is incorrect!";
            this.lbEmailTip.Visible = false;
            // 
            // lbStar
            // 
            this.lbStar.AutoSize = true;
            this.lbStar.ForeColor = System.Drawing.Color.Red;
            this.lbStar.Location = new System.Drawing.Point(694, 105);
            this.lbStar.Name = "lbStar";
            this.lbStar.Size = new System.Drawing.Size(14, 14);
            this.lbStar.Text = "*";
            // 
            // lbContentTip
            // 
            this.lbContentTip.AutoHeight = true;
            this.lbContentTip.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbContentTip.ForeColor = System.Drawing.Color.FromArgb(77, 77, 77);
            this.lbContentTip.Location = new System.Drawing.Point(32, 24);
            this.lbContentTip.Name = "lbContentTip";
            this.lbContentTip.Size = new System.Drawing.Size(656, 17);
            this.lbContentTip.Text = "Give us your comment about the program, or contact us for technical support. ";
            // 
            // lbContentEmptyTip
            // 
            this.lbContentEmptyTip.ForeColor = System.Drawing.Color.Red;
            this.lbContentEmptyTip.Location = new System.Drawing.Point(134, 144);
            this.lbContentEmptyTip.Name = "lbContentEmptyTip";
            this.lbContentEmptyTip.Size = new System.Drawing.Size(391, 18);
            this.lbContentEmptyTip.Text = "Please input your comment or suggestion.";
            this.lbContentEmptyTip.Visible = false;
            // 
            // gLabel3
            // 
            this.gLabel3.AutoSize = true;
            this.gLabel3.ForeColor = System.Drawing.Color.Red;
            this.gLabel3.Location = new System.Drawing.Point(694, 168);
            this.gLabel3.Name = "gLabel3";
            this.gLabel3.Size = new System.Drawing.Size(14, 14);
            this.gLabel3.Text = "*";
            // 
            // chkDbSend
            // 
            this.chkDbSend.Checked = true;
            this.chkDbSend.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDbSend.ForeColor = System.Drawing.Color.FromArgb(77, 77, 77);
            this.chkDbSend.Location = new System.Drawing.Point(32, 359);
            this.chkDbSend.Name = "chkDbSend";
            this.chkDbSend.Size = new System.Drawing.Size(480, 20);
            this.chkDbSend.Spacing = 5;
            this.chkDbSend.TabIndex = 3;
            this.chkDbSend.TabStop = true;
            this.chkDbSend.Text = "Fija el archivo de base de datos";
            // 
            // chkLogSend
            // 
            this.chkLogSend.Checked = true;
            this.chkLogSend.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkLogSend.ForeColor = System.Drawing.Color.FromArgb(77, 77, 77);
            this.chkLogSend.Location = new System.Drawing.Point(32, 333);
            this.chkLogSend.Name = "chkLogSend";
            this.chkLogSend.Size = new System.Drawing.Size(480, 20);
            this.chkLogSend.Spacing = 5;
            this.chkLogSend.TabIndex = 2;
            this.chkLogSend.TabStop = true;
            this.chkLogSend.Text = "Adjuntar archivo de registro";
            // 
            // FeedbackPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(247, 247, 247);
            this.Font = new System.Drawing.Font("Tahoma", 9F);
            this.ForeColor = System.Drawing.Color.Black;
            this.GControls.Add(this.lbEmail);
            this.GControls.Add(this.txtEmail);
            this.GControls.Add(this.lbContent);
            this.GControls.Add(this.txtContent);
            this.GControls.Add(this.btnSend);
            this.GControls.Add(this.lbEmailTip);
            this.GControls.Add(this.lbStar);
            this.GControls.Add(this.lbContentTip);
            this.GControls.Add(this.lbContentEmptyTip);
            this.GControls.Add(this.gLabel3);
            this.GControls.Add(this.chkDbSend);
            this.GControls.Add(this.chkLogSend);
            this.Name = "FeedbackPage";
            this.Size = new System.Drawing.Size(720, 448);
            this.SmoothScroll = true;
            this.Load += new System.EventHandler(this.FeedBackForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private DORLAVIO.Ctrls.GLabel lbEmail;
        private DORLAVIO.Ctrls.GTextBox txtEmail;
        private DORLAVIO.Ctrls.GLabel lbContent;
        private DORLAVIO.Ctrls.GTextBox txtContent;
        private DORLAVIO.Ctrls.GButton btnSend;
        private DORLAVIO.Ctrls.GLabel lbEmailTip;
        private DORLAVIO.Ctrls.GLabel lbStar;
        private DORLAVIO.Ctrls.GLabel lbContentTip;
        private DORLAVIO.Ctrls.GLabel lbContentEmptyTip;
        private DORLAVIO.Ctrls.GLabel gLabel3;
        private DORLAVIO.Ctrls.GCheckBox chkDbSend;
        private DORLAVIO.Ctrls.GCheckBox chkLogSend;
    }
}
