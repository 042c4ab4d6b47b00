/*
 * A clickable tile control that shows an image and a title and carries an action, a URL and a tag,
 * which it raises through OnClick. The image, the label and the tile itself all route their Click
 * events to imgSkin_Click. That handler calls DoClick, which builds an EventItemInfoArgs from the
 * current action, url and Tag. EventItemInfoArgs then exposes those three values read-only to
 * handlers.
 */
using System;

using DORLAVIO.Ctrls;

namespace Syromex.Common.SupportCenter
{
    [System.ComponentModel.ToolboxItem(true)]
    class ItemInfo : GUserControl
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components;

        private DORLAVIO.Ctrls.GImage imgSkin;
        private DORLAVIO.Ctrls.GLabel lbTitle;

        /// <summary>
        /// Backing fields: Title and ImgSkinName also push their values into lbTitle and imgSkin,
        /// while Url and Action only store them.
        /// </summary>
        private ActionType action;
        private string skinName;
        private string title;
        private string url;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.imgSkin = new DORLAVIO.Ctrls.GImage();
            this.lbTitle = new DORLAVIO.Ctrls.GLabel();
            ((System.ComponentModel.ISupportInitialize)(this.imgSkin)).BeginInit();
            this.SuspendLayout();
            // 
            // imgSkin
            // 
            this.imgSkin.Location = new System.Drawing.Point(60, 26);
            this.imgSkin.Name = "imgSkin";
            this.imgSkin.Size = new System.Drawing.Size(60, 60);
            this.imgSkin.TabIndex = 2;
            this.imgSkin.Click += new System.EventHandler(this.imgSkin_Click);
            // 
            // lbTitle
            // 
            this.lbTitle.Font = new System.Drawing.Font("Tahoma", 10.5F);
            this.lbTitle.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lbTitle.Location = new System.Drawing.Point(0, 94);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(180, 40);
            this.lbTitle.TabIndex = 3;
            this.lbTitle.Text = "gLabel1";
            this.lbTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbTitle.Click += new System.EventHandler(this.imgSkin_Click);
            // 
            // ItemInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.BackgroundSkin = "btnFrame";
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.GControls.Add(this.imgSkin);
            this.GControls.Add(this.lbTitle);
            this.Name = "ItemInfo";
            this.Size = new System.Drawing.Size(180, 160);
            this.Click += new System.EventHandler(this.imgSkin_Click);
            ((System.ComponentModel.ISupportInitialize)(this.imgSkin)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        public ItemInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so imgSkin and lbTitle exist before Init
        /// assigns to them.
        /// </summary>
        public ItemInfo(ActionType action, string skinName, string title, string url)
            : this()
        {
            Init(action, skinName, title, url);
        }

        private void Init(ActionType action, string skinName, string title, string url)
        {
            this.action = action;
            this.url = url;
            this.skinName = skinName;
            this.title = title;

            // The label and the image are updated here directly, not through the Title and
            // ImgSkinName setters.
            this.imgSkin.SkinName = skinName;
            this.lbTitle.Text = title;
        }

        public event ClickHandle OnClick;

        private void DoClick(object obj, System.EventArgs e)
        {
            // No event arguments are built when nothing is subscribed. The sender is always this
            // tile, even when the image or the label was clicked.
            if (OnClick != null)
            {
                OnClick(this, new EventItemInfoArgs(action, url, this.Tag));
            }
        }

        private void imgSkin_Click(object sender, EventArgs e)
        {
            DoClick(sender, e);
        }
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                lbTitle.Text = value;
            }
        }

        public string ImgSkinName
        {
            get { return skinName; }
            set
            {
                skinName = value;
                imgSkin.SkinName = value;
            }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public ActionType Action
        {
            get { return action; }
            set { action = value; }
        }

        /// <summary>
        /// This string is copied into each click's event arguments at the moment of the click.
        /// </summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// Holds a click's values, fixed at construction; Action is internal, so handlers outside this
    /// assembly see only Url and Tag.
    /// </summary>
    public class EventItemInfoArgs : System.EventArgs
    {
        ActionType action;
        string url;
        string tag;

        internal EventItemInfoArgs(ActionType action, string url, string tag)
        {
            this.action = action;
            this.url = url;
            this.tag = tag;
        }

        internal ActionType Action
        {
            get
            {
                return action;
            }
        }

        public string Url
        {
            get
            {
                return url;
            }
        }

        public string Tag
        {
            get
            {
                return tag;
            }
        }
    }
}
