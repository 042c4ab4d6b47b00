/*
 * Navigation button whose BackupType value sets its tooltip, caption and glyph skin from localized
 * text. These are rebuilt both when the property is set and when the language changes. Clicks are
 * passed on through ClickEvent.
 */
using System;
using System.ComponentModel;
using DORLAVIO.Ctrls;
using DORLAVIO.Forms;
using DORLAVIO.Localization;
using ZALRELIN.Common;
namespace ZALRELIN.UI.Main {
    
    [ToolboxItem(false)]
    internal class NavigateButton : GContainerButton {
        /// <summary>
        /// Holds the enum's zero value until BackupType is set; the constructor never calls
        /// UpdateBackupType, so the caption and glyph stay unset until then.
        /// </summary>
        private BackupFileType backupFileType;

        public event EventHandler ClickEvent;

        public NavigateButton()
            : base() {
            this.TextGlyphRelation = TextGlyphRelation.TextBeforeGlyph;
            this.UseSysBackground  = false;
            this.BackgroundSkin    =  String.Empty; 
        }

        protected override void OnLanguageChanged(EventArgs args) {
            base.OnLanguageChanged(args);
            UpdateBackupType();
        }

        /// <summary>
        /// The enum name is part of each lookup key, so every BackupType value needs matching
        /// localization entries and a glyph skin named "Btn" + name + "Restore".
        /// </summary>
        private void UpdateBackupType() {
            string postString = backupFileType.ToString();
            this.ToolTip  = ML.GetText(CommonUtil.GetDescription(backupFileType) + "Nav", postString);
            this.Text     = ML.GetText("INF_Navigator" + postString , postString);
            this.GlyphSkin = "Btn" + postString + "Restore";
            
        }

        /// <summary>
        /// base.OnClick runs before ClickEvent, so base handlers see the click first.
        /// </summary>
        protected override void OnClick(EventArgs e) {
            base.OnClick(e);

            // This check skips raising the event when there are no subscribers.
            if (this.ClickEvent != null) {
                this.ClickEvent(this, e);
            }
        }

        public BackupFileType BackupType {
            get { return backupFileType; }
            set {
                this.backupFileType = value;
                this.UpdateBackupType();
            }
        }
    }
}
