/*
 * Shows a support menu of six ItemInfo tiles in a three-by-two grid. A click either opens the
 * tile's URL or raises OnPageChange with the tile's action so the host can switch pages. Each
 * click is then recorded as a tracking event under the tile's Tag.
 */
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using ZALRELIN.Common;
using Syromex.CBS;
using Syromex.DraveBex.Common;
using Syromex.DraveBex.Common.GATracker;
using DORLAVIO.Localization;
using System.Collections.Generic;

namespace Syromex.Common.SupportCenter
{
    public class GuidePage : DORLAVIO.Ctrls.GUserControl
    {
        /// <summary>
        /// Fallback used only when the RegistrationPage string is null or empty.
        /// </summary>
        const string REGISTERURL = @"http://register.service.example/go.php?m=ck&pid=3360&num=20";

        private System.ComponentModel.IContainer components = null;

        private List<ItemInfo> itemInfos;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Scales by DPI against a 96-dpi design base.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "GuidePage";
            this.Size = new System.Drawing.Size(720, 448);
            this.ResumeLayout(false);
        }

        #region 构造方法
        public GuidePage()
        {
            this.InitializeComponent();
            InitSubItem();
        }

        /// <summary>
        /// Columns sit at Left 58, 270 and 482 (a 212-pixel step), and rows at Top 35 and 228. URLs
        /// are read once here, so later changes to CustomizeClient are not seen. The Feedback and
        /// Suggestion tiles have empty URLs because their clicks go to OnPageChange.
        /// </summary>
        void InitSubItem()
        {
            //新建item
            itemInfos = new List<ItemInfo> {
                new ItemInfo { Left = 58, Top = 35, 
                               Title = ML.GetText("INF_UserGuide","User Guide"),
                               Url = CustomizeClient.HelpOnlinePage,
                               ImgSkinName = "imUserGuide",
                               Action = ActionType.OpenUrl,
                               Tag = "UserGuid"},
                new ItemInfo { Left = 270, Top = 35, 
                               Title = ML.GetText("INF_FAQs","FAQs"), 
                               Url = CustomizeClient.StringInfo("FAQPage"),
                               ImgSkinName = "imgFAQs",
                               Action = ActionType.OpenUrl,
                               Tag = "FAQ"},
                new ItemInfo { Left = 482, Top = 35, 
                               Title = ML.GetText("INF_AboutRegistration","About Registration"), 
                               Url = string.IsNullOrEmpty(CustomizeClient.StringInfo("RegistrationPage")) ? REGISTERURL : CustomizeClient.StringInfo("RegistrationPage"),
                               ImgSkinName = "imgAboutRegsitration",
                               Action = ActionType.OpenUrl,
                               Tag = "Register"},
                new ItemInfo { Left = 58, Top = 228, 
                               Title = ML.GetText("INF_Feedback","Feedback"), 
                               Url = "",
                               ImgSkinName = "imgFeedback",
                               Action = ActionType.FeedBack,
                               Tag = "Feedback"},
                new ItemInfo { Left = 270, Top = 228, 
                               Title = ML.GetText("INF_Suggestion","Suggestion"), 
                               Url = "", 
                               ImgSkinName = "imgSuggestion",
                               Action = ActionType.Suggesstion,
                               Tag = "suggestion"},
                new ItemInfo { Left = 482, Top = 228, 
                               Title = ML.GetText("INF_Contactus","Contact Us"), 
                               Url = CustomizeClient.SupportPage,
                               ImgSkinName = "imgContactus", 
                               Action = ActionType.OpenUrl,
                               Tag = "ContactUs"}};

            // Each tile gets the shared click handler before it is added to the drawn controls.
            for (int i = 0; i < itemInfos.Count; i++)
            {
                ItemInfo item = itemInfos[i];
                item.OnClick += new ClickHandle(item_OnClick);
                GControls.Add(item);
            }
        }

        /// <summary>
        /// Every action other than OpenUrl, that is FeedBack and Suggesstion, is forwarded to the
        /// host. Tracking runs after either path.
        /// </summary>
        void item_OnClick(object sender, EventItemInfoArgs e)
        {
            if (e.Action == ActionType.OpenUrl)
            {
                FileUtils.OpenUrl(e.Url, true);
            }
            else
            {
                DoPageChange(sender, new PageChangeEventArgs(e.Action));
            }

            CollectClickData(e.Tag);
        }

        /// <summary>
        /// Tracking failures are swallowed so a click always completes.
        /// </summary>
        private void CollectClickData(string tag)
        {
            try
            {
                GATracker.Instance.TrackEvent("Support_Info", "Support_Module", tag);
            }
            catch (System.Exception ex)
            {

            }
        }

        #endregion

        #region 自定义事件与方法

        public event PageChangeEvent OnPageChange;

        /// <summary>
        /// With no subscriber, a Feedback or Suggestion click only records tracking.
        /// </summary>
        void DoPageChange(object obj, PageChangeEventArgs e)
        {
            if (OnPageChange != null)
            {
                OnPageChange(obj, e);
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries the requested ActionType, fixed at construction and read-only.
    /// </summary>
    public class PageChangeEventArgs : System.EventArgs
    {
        private ActionType action;

        public PageChangeEventArgs(ActionType action)
        {
            this.action = action;
        }

        public ActionType Action
        {
            get { return action; }
        }
    }
}
