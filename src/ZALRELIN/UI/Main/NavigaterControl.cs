/*
 * Builds a home screen with four tiles: phone-to-phone, restore, backup and erase. Hovering a tile
 * starts a Windows Forms timer that slides a second panel up a few pixels per tick. Leaving the
 * tile puts every control back at the position the constructor recorded. ResetAllStatus stops all
 * four timers and returns the SE, Backup and Restore tiles to their first face; the enter and
 * leave handlers call it first. Clicking a tile raises EntryClick with a MainEntryType. Restore
 * adds a second stage: clicking it slides in a panel of backup-source buttons, and choosing one
 * raises EntryClick with Restore and that button's BackupType.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DORLAVIO.Ctrls;
using DORLAVIO.Utilities;

namespace ZALRELIN.UI.Main
{
    internal partial class NavigaterControl : GUserControl
    {
        /// <summary>
        /// InitializeComponent must run first so the designer positions exist; the copies taken
        /// here are what the timer ticks measure against and what the leave handlers restore.
        /// </summary>
        public NavigaterControl()
        {
            InitializeComponent();
            originPhonePanel2Height = PhoneToPhonePanel2.Height;
            originPhonePanel2Location = PhoneToPhonePanel2.Location;
            originPhoneToPhoneIconLocation = imgPhoneToPhoneIcon.Location;
            originSELocation = SEPanel2.Location;
            originSEPanel1Height = SEPanel1.Height;
            originBackupLocation = BackupPanel2.Location;
            originBackupPanel1Height = BackupPanel1.Height;
            originRestoreLocation = RestorePanel2.Location;
            originRestorePanel1Height = RestorePanel1.Height;
            originBtnRestoreLocation = btnRestore.Location;
            originRestoreBtnsPanelLocation = RestoreButtonsPanel.Location;
            originRestorePanel1Location = RestorePanel1.Location;
        }

        protected override void OnLanguageChanged(EventArgs args)
        {
            base.OnLanguageChanged(args);
        }

        #region Slide

        /// <summary>
        /// SE and Backup ticks only move anything in Up. Leave handlers set Down so a tick that
        /// still fires does nothing. ButtonUp is used only by RestoreTimer for the backup-source
        /// buttons.
        /// </summary>
        private enum SlideMode
        {
            Up,
            Down,
            ButtonUp
        }

        /// <summary>
        /// True while PhoneToPhoneTimer is moving the panel; the enter handler checks it so a
        /// second enter during a slide leaves the slide alone.
        /// </summary>
        private bool isPhoneToPhoneChanging;
        //PhoneToPhonePanel2的原始高度
        private int originPhonePanel2Height;
        //PhoneToPhonePanel2的原始位置
        private Point originPhonePanel2Location;
        //Phone To Phone Icon的原始位置
        private Point originPhoneToPhoneIconLocation;

        private bool isSEChanging;
        //SEPanel2的原始位置
        private Point originSELocation;
        //SEPanel1的原始高度
        private int originSEPanel1Height;
        //上推还是下滑
        private SlideMode seSlideMode;

        private bool isBackupChanging;

        //BackupPanel2的原始位置
        private Point originBackupLocation;
        //BackupPanel1的原始高度
        private int originBackupPanel1Height;
        //上推还是下滑
        private SlideMode backupSlideMode;


        private bool isRestoreChanging;
        //RestorePanel2的原始位置
        private Point originRestoreLocation;
        //RestorePanel1的原始高度
        private int originRestorePanel1Height;
        //上推还是下滑
        private SlideMode restoreSlideMode;
        //btnRestore原始位置
        private Point originBtnRestoreLocation;
        private Point originRestoreBtnsPanelLocation;
        private Point originRestorePanel1Location;

        //Phone To Phone Panel速度
        private int phoneToPhoneChangeStep = 8;
        /// <summary>
        /// Pixels per tick for SE. RestoreTimer_Tick also uses seChangeStep for its stop distance,
        /// 8 × 5 = 40 px, so changing this value changes how far Restore slides.
        /// </summary>
        private int seChangeStep = 5;
        private int backupChangeStep = 5;
        private int restoreChangeStep = 5;

        /// <summary>
        /// Each tick raises PhoneToPhonePanel2 by phoneToPhoneChangeStep and the icon by 4 px less.
        /// With a step of 8, after 8 moves the panel has gone from Y 338 to 274 and the icon from
        /// 100 to 68. At that point the 64 px test holds and the next tick stops the timer.
        /// </summary>
        private void PhoneToPhoneTimer_Tick(object sender, EventArgs e)
        {
            if (originPhonePanel2Location.Y - PhoneToPhonePanel2.Location.Y >= 8 * phoneToPhoneChangeStep)
            {
                this.PhoneToPhoneTimer.Stop();
                isPhoneToPhoneChanging = false;
            }
            else
            {
                isPhoneToPhoneChanging = true;
                PhoneToPhonePanel2.Location = new Point(PhoneToPhonePanel2.Location.X, PhoneToPhonePanel2.Location.Y - phoneToPhoneChangeStep);
                imgPhoneToPhoneIcon.Location = new Point(imgPhoneToPhoneIcon.Location.X, imgPhoneToPhoneIcon.Location.Y - (phoneToPhoneChangeStep - 4));
            }

        }

        private void PhoneToPhonePanel_MouseEnter(object sender, EventArgs e)
        {
            // PointToClient(MousePosition) gives the pointer in this control's coordinates, the
            // same space as PhoneToPhonePanel.Location, so the test checks that the pointer lies
            // inside the panel's rectangle, edges included.
            Point mPoint = PointToClient(MousePosition);
            if (mPoint.X >= PhoneToPhonePanel.Location.X & mPoint.X <= PhoneToPhonePanel.Location.X + PhoneToPhonePanel.Width)
            {
                if (mPoint.Y >= PhoneToPhonePanel.Location.Y & mPoint.Y <= PhoneToPhonePanel.Location.Y + PhoneToPhonePanel.Height)
                {
                    if (!isPhoneToPhoneChanging)
                    {
                        PhoneToPhoneTimer.Start();
                        lbPhoneToPhoneOne.Visible = false;
                        PhoneToPhonePanel2.Visible = true;
                    }
                }
            }

            // The hand cursor is set even when the bounds test fails.
            this.Cursor = Cursors.Hand;
        }

        private void PhoneToPhonePanel_MouseLeave(object sender, EventArgs e)
        {
            // ResetAllStatus stops this timer before the positions are restored, so no later tick
            // lifts the panel again.
            ResetAllStatus();
            PhoneToPhonePanel2.Location = originPhonePanel2Location;
            imgPhoneToPhoneIcon.Location = originPhoneToPhoneIconLocation;
            lbPhoneToPhoneOne.Visible = true;
            PhoneToPhonePanel2.Visible = false;
            this.Cursor = Cursors.Default;
        }

        private void SEPanel1_MouseEnter(object sender, EventArgs e)
        {
            // Calling ResetAllStatus first collapses the Backup and Restore tiles, stops their
            // timers and clears isSEChanging, so the guard below passes whenever the pointer is
            // inside SEParentPanel.
            ResetAllStatus();
            Point mPoint = PointToClient(MousePosition);
            if (mPoint.X >= SEParentPanel.Location.X & mPoint.X <= SEParentPanel.Location.X + SEParentPanel.Width)
            {
                if (mPoint.Y >= SEParentPanel.Location.Y & mPoint.Y <= SEParentPanel.Location.Y + SEParentPanel.Height)
                {
                    if (!isSEChanging)
                    {

                        // SEPanel2 starts at originSELocation, 40 px down, and SEPanel3 is shown
                        // as a mask while SETimer raises it.
                        SEPanel2.Visible = true;
                        this.seSlideMode = SlideMode.Up;
                        SEPanel1.Visible = false;
                        this.SEPanel3.Visible = true;
                        this.SETimer.Start();
                    }
                }
            }

            this.Cursor = Cursors.Hand;

        }

        /// <summary>
        /// Also wired to SEParentPanel.MouseLeave. Clearing both skins removes the ImgMask that
        /// SETimer_Tick applied when the slide finished.
        /// </summary>
        private void SEPanel2_MouseLeave(object sender, EventArgs e)
        {
            ResetAllStatus();
            this.SEPanel2.Location = originSELocation;
            this.SEParentPanel.BackgroundSkin = "";
            this.SEPanel2.BackgroundSkin = "";
            this.Cursor = Cursors.Default;
            this.seSlideMode = SlideMode.Down;
        }

        /// <summary>
        /// Raises SEPanel2 by seChangeStep until it reaches SEPanel1's top: from Y 40 it takes 8
        /// ticks of 5 px to reach 0. The next tick snaps it exactly onto SEPanel1, which also
        /// absorbs any overshoot when the distance is not a multiple of the step. That tick then
        /// hides the SEPanel3 mask, applies ImgMask and stops.
        /// </summary>
        private void SETimer_Tick(object sender, EventArgs e)
        {
            if (this.seSlideMode == SlideMode.Up)
            {
                if (SEPanel2.Location.Y > SEPanel1.Location.Y)
                {
                    isSEChanging = true;
                    SEPanel2.Location = new Point(SEPanel2.Location.X, SEPanel2.Location.Y - seChangeStep);
                }
                else
                {
                    isSEChanging = false;
                    this.SEPanel3.Visible = false;
                    SEPanel2.Location = SEPanel1.Location;
                    this.SEPanel2.BackgroundSkin = "ImgMask";
                    this.SETimer.Stop();
                }
            }

        }

        /// <summary>
        /// Same sequence as SEPanel1_MouseEnter for the Backup tile, bounded by BackupParentPanel.
        /// </summary>
        private void BackupPanel1_MouseEnter(object Backupnder, EventArgs e)
        {
            this.ResetAllStatus();
            Point mPoint = PointToClient(MousePosition);
            if (mPoint.X >= BackupParentPanel.Location.X & mPoint.X <= BackupParentPanel.Location.X + BackupParentPanel.Width)
            {
                if (mPoint.Y >= BackupParentPanel.Location.Y & mPoint.Y <= BackupParentPanel.Location.Y + BackupParentPanel.Height)
                {
                    if (!isBackupChanging)
                    {
                        BackupPanel2.Visible = true;
                        this.backupSlideMode = SlideMode.Up;
                        this.BackupPanel1.Visible = false;
                        this.BackupPanel3.Visible = true;
                        this.BackupTimer.Start();
                    }
                }
            }

            this.Cursor = Cursors.Hand;

        }

        /// <summary>
        /// Also wired to BackupParentPanel.MouseLeave. Unlike the SE version, it clears only
        /// BackupPanel2's skin and leaves the parent's alone.
        /// </summary>
        private void BackupPanel2_MouseLeave(object Backupnder, EventArgs e)
        {
            this.ResetAllStatus();
            this.BackupPanel2.Location = this.originBackupLocation;
            this.Cursor = Cursors.Default;
            this.backupSlideMode = SlideMode.Down;
            this.BackupPanel2.BackgroundSkin = "";
        }

        /// <summary>
        /// Mirrors SETimer_Tick: BackupPanel2 climbs 5 px per tick from Y 40 to BackupPanel1's Y 0,
        /// then snaps there, hides the BackupPanel3 mask and gets ImgMask.
        /// </summary>
        private void BackupTimer_Tick(object Backupnder, EventArgs e)
        {
            if (this.backupSlideMode == SlideMode.Up)
            {
                if (BackupPanel2.Location.Y > BackupPanel1.Location.Y)
                {
                    isBackupChanging = true;
                    BackupPanel2.Location = new Point(BackupPanel2.Location.X, BackupPanel2.Location.Y - backupChangeStep);
                }
                else
                {
                    isBackupChanging = false;
                    this.BackupPanel3.Visible = false;
                    BackupPanel2.Location = BackupPanel1.Location;
                    this.BackupPanel2.BackgroundSkin = "ImgMask";
                    this.BackupTimer.Stop();
                }
            }
        }

        #region Restore mouse 

        /// <summary>
        /// In Up, RestorePanel2 climbs restoreChangeStep per tick until it is 40 px above its start
        /// (40 to 0). It then snaps to RestorePanel1's location and lifts RestoreButtonsPanel by
        /// the same distance, from 172 to 132. In ButtonUp only RestoreButtonsPanel moves.
        /// </summary>
        private void RestoreTimer_Tick(object sender, EventArgs e)
        {
            if (this.restoreSlideMode == SlideMode.Up)
            {
                if (originRestoreLocation.Y - RestorePanel2.Location.Y < 8 * seChangeStep)
                {
                    isRestoreChanging = true;
                    RestorePanel2.Location = new Point(RestorePanel2.Location.X, RestorePanel2.Location.Y - restoreChangeStep);
                }
                else
                {
                    isRestoreChanging = false;
                    RestorePanel2.Location = this.RestorePanel1.Location;
                    // The offset is computed after the snap above, so it is the full distance from
                    // originRestoreLocation, 40 px in the designer layout.
                    this.RestoreButtonsPanel.Location = new Point(this.RestoreButtonsPanel.Location.X, this.RestoreButtonsPanel.Location.Y - (this.originRestoreLocation.Y - RestorePanel2.Location.Y));
                    this.RestorePanel3.Visible = false;
                    this.RestorePanel2.BackgroundSkin = "ImgRestoreMask";
                    this.RestoreTimer.Stop();
                }
            }
            else if (this.restoreSlideMode == SlideMode.ButtonUp)
            {
                // From 132 the panel needs 27 moves of 5 px to pass 0, reaching -3. It is then
                // snapped to (0,0) so it fully covers RestorePanel2.
                if (this.RestoreButtonsPanel.Location.Y > originRestorePanel1Location.Y)
                {
                    this.RestoreButtonsPanel.Location = new Point(this.RestoreButtonsPanel.Location.X, this.RestoreButtonsPanel.Location.Y - restoreChangeStep);
                }
                else
                {
                    this.RestoreButtonsPanel.Location = new Point(0, 0);
                    // btnRestore_Click switched the timer to 10 ms for this stage; 20 ms is put
                    // back for later hover slides.
                    this.RestoreTimer.Interval = 20;
                    this.RestoreTimer.Stop();
                }
            }

        }

        /// <summary>
        /// Also wired to RestoreParentPanel.MouseLeave. Besides the common reset, it undoes what
        /// btnRestore_Click changed: the labels and button are shown again, the buttons panel is
        /// hidden and returned to its start, and the interval goes back to 20 ms.
        /// </summary>
        private void RestorePanel2_MouseLeave(object sender, EventArgs e)
        {
            this.ResetAllStatus();
            this.RestorePanel2.Location = originRestoreLocation;
            this.Cursor = Cursors.Default;
            this.restoreSlideMode = SlideMode.Down;
            RestoreParentPanel.BackgroundSkin = "";
            this.lbRestore2.Visible = this.lbRestoreIntroduce.Visible = this.btnRestore.Visible = true;
            this.RestoreButtonsPanel.Location = originRestoreBtnsPanelLocation;
            this.RestoreButtonsPanel.Visible = false;
            this.RestoreTimer.Interval = 20;
            this.RestorePanel2.BackgroundSkin = "";
        }

        /// <summary>
        /// Same pattern as the SE and Backup enter handlers, bounded by RestoreParentPanel, but it
        /// does not set the hand cursor.
        /// </summary>
        private void RestorePanel1_MouseEnter(object sender, EventArgs e)
        {
            this.ResetAllStatus();
            Point mPoint = PointToClient(MousePosition);
            if (mPoint.X >= RestoreParentPanel.Location.X & mPoint.X <= RestoreParentPanel.Location.X + RestoreParentPanel.Width)
            {
                if (mPoint.Y >= RestoreParentPanel.Location.Y & mPoint.Y <= RestoreParentPanel.Location.Y + RestoreParentPanel.Height)
                {
                    if (!isRestoreChanging)
                    {
                        this.RestorePanel1.Visible = false;
                        RestorePanel2.Visible = true;
                        this.RestorePanel3.Visible = true;
                        this.restoreSlideMode = SlideMode.Up;
                        this.RestoreTimer.Start();

                    }
                }
            }

        }
        #endregion
        /// <summary>
        /// 重置滑动状态
        /// </summary>
        private void ResetAllStatus()
        {
            // Stopping every timer keeps any tick from moving a panel after its visibility is
            // reset below.
            this.BackupTimer.Stop();
            this.PhoneToPhoneTimer.Stop();
            this.RestoreTimer.Stop();
            this.SETimer.Stop();

            this.isSEChanging = this.isRestoreChanging = this.isPhoneToPhoneChanging = this.isBackupChanging = false;

            // The PhoneToPhone panels are not touched here; PhoneToPhonePanel_MouseLeave restores
            // them itself.
            this.RestorePanel1.Visible = this.SEPanel1.Visible = this.BackupPanel1.Visible = true;
            this.RestorePanel2.Visible = this.RestorePanel3.Visible = this.SEPanel3.Visible = this.SEPanel2.Visible = this.BackupPanel2.Visible = this.BackupPanel3.Visible = false;
            this.Cursor = Cursors.Default;
        }


        #endregion

        #region Control events

        /// <summary>
        /// Every part of the PhoneToPhone tile is wired to this handler: the panels, labels, icon
        /// and Start button. A click anywhere on it raises EntryClick with PhoneTrans and no backup
        /// type.
        /// </summary>
        private void btnPhoneTrans_Click(object sender, EventArgs e)
        {
            OnEntryClick(MainEntryType.PhoneTrans);
        }

        private void btnSE_Click(object sender, EventArgs e)
        {
            OnEntryClick(MainEntryType.Eraser);
        }

        private void btnBackup_Click(object sender, EventArgs e)
        {
            OnEntryClick(MainEntryType.Backup);
        }

        /// <summary>
        /// Unlike the other tiles, clicking Restore raises no event. It switches RestoreTimer to
        /// ButtonUp at 10 ms to slide in the backup-source buttons, and EntryClick is raised only
        /// when one of those is chosen. If an Up slide is still running, RestorePanel2 stays where
        /// it is once the mode changes.
        /// </summary>
        private void btnRestore_Click(object sender, EventArgs e)
        {
            this.restoreSlideMode = SlideMode.ButtonUp;
            this.lbRestore2.Visible = this.lbRestoreIntroduce.Visible = this.btnRestore.Visible = false;
            this.RestoreButtonsPanel.Visible = true;
            this.RestoreTimer.Interval = 10;
            this.RestoreTimer.Start();
        }
        #endregion

        protected override void OnLoadLanguage(EventArgs e)
        {
            base.OnLoadLanguage(e);
            // Copied after base.OnLoadLanguage, so the tooltips hold whatever text the buttons
            // carry once it returns.
            btnSE.ToolTip = btnSE.Text;
            btnBackup.ToolTip = btnBackup.Text;
        }

        /// <summary>
        /// Shared by all six NavigateButtons in RestoreButtonsPanel. The sender's BackupType, set
        /// per button in the designer (iCloud for navigateButton2), is sent with the Restore entry.
        /// A sender of any other type is ignored.
        /// </summary>
        private void navigateButton1_ClickEvent(object sender, EventArgs e)
        {
            NavigateButton btn = sender as NavigateButton;
            if (btn != null)
            {
                this.OnEntryClick(MainEntryType.Restore, btn.BackupType);
            }
        }

        #region Entry Click Event
        /// <summary>
        /// Input event
        /// </summary>
        public event MainEntryEventHandler EntryClick;

        /// <summary>
        /// input event
        /// </summary>
        /// <param name="entryType"></param>
        private void OnEntryClick(MainEntryType entryType, BackupFileType backupType = BackupFileType.None)
        {
            // backupType defaults to None, which is what the PhoneTrans, Eraser and Backup entries
            // send.
            OnEntryClick(new MainEntryEventArgs(entryType, backupType));
        }

        /// <summary>
        /// input event
        /// </summary>
        /// <param name="e"></param>
        private void OnEntryClick(MainEntryEventArgs e)
        {
            // With no subscribers nothing happens; handlers receive this control as sender.
            if (EntryClick != null)
            {
                EntryClick(this, e);
            }
        }

        #endregion



    }
}
