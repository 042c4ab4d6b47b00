/*
 * Shows the backup files for one chosen BackupFileType, lets the user switch types from a
 * drop-down menu, add or delete backups, and sets the control's Device from a checked list item.
 * LoadBackupFiles cancels any pending AsyncTask and starts GetBackupFilesWork, which stores its
 * result in the shared backupFiles field. OnGetBackupFiles then sorts that result newest first and
 * posts LoadBackupFilesToView to the UI thread. Each added row queues its own info load on a
 * BackgroundWorkerQueue that is disposed with the control. Changing the type disconnects any
 * current device, clears Device, refreshes titles and reloads once the handle exists.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;

using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Configuration;
using ZALRELIN.UI.MessageBoxes;
using ZALRELIN.UI.Main;

using DORLAVIO.Localization;
using DORLAVIO.Ctrls;

using Syromex.Forms;

namespace ZALRELIN.UI.Connection
{
    /// <summary>
    /// Builds on BaseConnectControl for Device, PlatformFilter and Title. The current type in
    /// fileType decides which files load, which menus apply and which hints show.
    /// </summary>
    internal class RestoreControl : BaseConnectControl
    {
        /// <summary>
        /// Starts at the enum default. The constructor's ChangeBackupType call therefore only takes
        /// effect when the requested type differs from that default; otherwise pnlBottom keeps its
        /// designer-hidden state.
        /// </summary>
        BackupFileType fileType;
        /// <summary>
        /// Holds the pending load task, or null once OnGetBackupFiles has run. LoadBackupFiles
        /// cancels it before starting a new one.
        /// </summary>
        IAsyncTask loadBackupTask;
        /// <summary>
        /// Written by the task body in GetBackupFilesWork, replaced with a sorted, never-null list
        /// in OnGetBackupFiles, and then read on the UI thread.
        /// </summary>
        ICollection<IBackupFileInfo> backupFiles;

        /// <summary>
        /// Fills the control and hosts clientPanel as its only page.
        /// </summary>
        GPageControl pageControl;

        /// <summary>
        /// Runs each row's LoadBackupInfo in the background. It is disposed in OnDisposed, not in
        /// the designer Dispose override.
        /// </summary>
        BackgroundWorkerQueue backgroundWorker;

        /// <summary>
        /// InitializeComponent must run first because the later steps use the designer controls.
        /// ChangeBackupType runs before a handle exists, so it only sets state and titles and
        /// leaves the first load to OnLoad.
        /// </summary>
        public RestoreControl(BackupFileType fileType)
            : base()
        {
            InitializeComponent();
            backgroundWorker = new BackgroundWorkerQueue();

            this.PlatformFilter = MobilePlatformID.Backup;

            // Each time the list menu opens, this handler enables its items according to the
            // selection and the current type.
            contextMenu.Opening += new CancelEventHandler(contextMenu_Opening);

            pageControl = new GPageControl();
            pageControl.Dock = DockStyle.Fill;


            GControls.Add(pageControl);
            pageControl.Pages.Add(clientPanel);

            ChangeBackupType(fileType);

            // Ties disposal of the worker queue to the Disposed event.
            this.Disposed += this.OnDisposed;
        }

        void OnDisposed(object sender, EventArgs e)
        {
            backgroundWorker.Dispose();
        }

        /// <summary>
        /// Builds the type menu from the control's current Width and label height, then starts the
        /// first load. ChangeBackupType skips loading until the handle exists, so this is where the
        /// list first fills.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitialBackupTypeMenu();
            LoadBackupFiles();
        }

        protected override void OnLoadLanguage(EventArgs e)
        {
            base.OnLoadLanguage(e);
            LoadTitles();
        }

        /// <summary>
        /// Sets the header from the type's description, collapsing a doubled ampersand to one. It
        /// also picks the hint that pnlBackupNote shows when a type has no backups; a type with no
        /// case here keeps whatever hint text was set before.
        /// </summary>
        protected override void LoadTitles()
        {
            base.LoadTitles();
            lbPhoneName.Text = ML.GetText(CommonUtil.GetDescription(fileType), fileType.ToString()).Replace("&&", "&");
            switch (fileType)
            {
                case BackupFileType.BlackBerry:
                    lbBackupTooltip.Text = ML.GetText("INF_NoBlackBerryBackupFiles", "No blackberry backup file found. Please back up first . ");
                    break;
                case BackupFileType.iTunesBackup:
                    lbBackupTooltip.Text = ML.GetText("INF_NoiTunesBackupFiles", "Can't find any iTunes backup file. Please back up your iPhone first . ");
                    break;
                case BackupFileType.Kies:
                    lbBackupTooltip.Text = ML.GetText("INF_DontFindKiesFile", "No Kies backup file found. Please back up first.");
                    break;
                case BackupFileType.iTunesMusic:
                    // For iTunesMusic the hint depends on a library file under the user's Music
                    // folder. If the file is missing, the install hint is shown; if it exists, the
                    // exit-and-retry hint is shown.
                    string iTunesLibraryFile = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), @"iTunes\iTunes Library.itl");
                    if (!File.Exists(iTunesLibraryFile))
                    {
                        lbBackupTooltip.Text = ML.GetText("INF_UninstalliTunes ", "iTunes is not installed. Install iTunes and try again.");
                    }
                    else
                    {
                        lbBackupTooltip.Text = ML.GetText("INF_CloseiTunes", "To load all music successfully without confilcts, please exit iTunes and retry.");
                    }
                    break;
                case BackupFileType.MobileGo:
                    lbBackupTooltip.Text = ML.GetText("INF_DontFindMobileGoFile", "Can't find any MobileGo backup file. Please back up your iPhone first . ");
                    break;
                case BackupFileType.iCloud:
                    lbBackupTooltip.Text = ML.GetText("INF_EmptyiCloudbackupFiles", "No relevant iCloud backup found. You can use the Phone to Phone Transfer function to transfer your data to the target device. Or please use the other backup file to restore your data.");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing when value equals the current type. Otherwise it disconnects any current
        /// device and clears Device before rebuilding the list, so no device stays bound to a
        /// backup of the old type. pnlBottom with the add button is shown only for SyroMex,
        /// BlackBerry, Kies and MobileGo.
        /// </summary>
        private void ChangeBackupType(BackupFileType value)
        {
            if (value != fileType)
            {
                fileType = value;
                lbPhoneName.Text = ML.GetText(CommonUtil.GetDescription(value), value.ToString()).Replace("&&", "&");

                if (device != null)
                    device.Connection.DisConnect();

                this.Device = null;
                switch (fileType)
                {
                    case BackupFileType.SyroMex:
                    case BackupFileType.BlackBerry:
                    case BackupFileType.Kies:
                    case BackupFileType.MobileGo:
                        pnlBottom.Show();
                        break;
                    default:
                        pnlBottom.Hide();
                        break;
                }
                this.LoadTitles();
                // On the constructor path no handle exists yet, so OnLoad performs the load
                // instead.
                if (IsHandleCreated)
                    LoadBackupFiles();
            }
        }

        protected override void OnLoadStat(SyncCompletedEventArgs e)
        {
            base.OnLoadStat(e);
        }

        protected override void OnConnectCompleted(SyncCompletedEventArgs e)
        {
            base.OnConnectCompleted(e);
        }

        /// <summary>
        /// Returns true for a null or empty path without checking it. Otherwise a folder that is
        /// not writable shows a message and returns false.
        /// </summary>
        private bool CheckDirectoryAccess(string path)
        {
            bool hasAccess = true;
            if (!string.IsNullOrEmpty(path))
            {
                if (!CommonUtil.CheckDirectoryCanWrite(path))
                {
                    SkinMessageBox.Show(this, ML.GetText("INF_DirIsReadOnly", "The selected destination folder on your PC is  not writable. Please change another path and retry."));
                    hasAccess = false;
                }
            }
            return hasAccess;
        }

        /// <summary>
        /// 检查该文件是否可以删除的功能。
        /// </summary>
        /// <param name="info">备份的描述信息。</param>
        /// <returns></returns>
        private bool CheckBackupPathCanAction(IBackupFileInfo info)
        {
            // Tests the folder that holds the backup; if GetDirectoryName returns null, as it does
            // for a root path, the path itself is tested. Delete and Open both stop when this
            // returns false.
            bool bCanWrite = CommonUtil.CheckDirectoryCanWrite(Path.GetDirectoryName(info.FilePath) ?? info.FilePath);

            if (!bCanWrite)
                SkinMessageBox.Show(this, ML.GetText("INF_BackupFileReadOnly", "This file is not writable. Please turn off the read-only setting of it."));

            return bCanWrite;
        }

        /// <summary>
        /// 更新保存当前目录
        /// </summary>
        /// <param name="path"></param>
        private void UpdateSamsungBackupPath(string path)
        {
            // Appends path to the saved list only when no entry matches it ignoring case. For
            // example, adding C:\Backups when c:\backups is already stored leaves the list
            // unchanged. The array is written back either way.
            List<string> dirs = new List<string>(ZalrelinConfig.AppConfig.Backup.SamsungBackupPath);
            if (dirs.FindIndex((item) => { return item.Equals(path, StringComparison.OrdinalIgnoreCase); }) < 0)
                dirs.Add(path);
            ZalrelinConfig.AppConfig.Backup.SamsungBackupPath = dirs.ToArray();
        }

        /// <summary>
        /// Resets the list and placeholders to the loading state and starts a fresh task; its
        /// result arrives through OnGetBackupFiles.
        /// </summary>
        private void LoadBackupFiles()
        {
            // Reads the field into a local because OnGetBackupFiles sets it to null when a task
            // finishes.
            IAsyncTask task = loadBackupTask;
            if (task != null)
                task.Cancel();

            clvRestoreList.Items.Clear();
            lbNoBackups.Hide();
            pnlBackupNote.Hide();
            imgLoading.Show();
            // GetBackupFilesWork is the task body and OnGetBackupFiles is its completion handler.
            loadBackupTask = AsyncTask.NewTask(string.Empty, GetBackupFilesWork, OnGetBackupFiles);

            loadBackupTask.Start();
        }

        /// <summary>
        /// Only the SyroMex type loads files here. The task reports success when backupFiles is
        /// non-null.
        /// </summary>
        private bool GetBackupFilesWork(AsyncTask task)
        {
            // Writes the shared field from the task. For any type other than SyroMex the field is
            // null, so the task reports failure, and the view later treats that as an empty list.
            switch (fileType)
            {
                case BackupFileType.SyroMex:
                    backupFiles = BackupFileManager.GetFiles();
                    break;
                default:
                    backupFiles = null;
                    break;
            }
            return backupFiles != null;
        }

        /// <summary>
        /// 获取MobileGo备份目录
        /// </summary>
        /// <returns>返回MobileGo备份目录。</returns>
        private string[] GetMobileGoBackupDir(bool loadSubDir)
        {
            // With a single argument, Combine returns the name unchanged.
            string mobileGoConfigFile = Path.Combine("MobileGo.ini");

            // Builds the path ApplicationData\<CompanyName>\MobileGo\MobileGo.ini.
            string mobileGoINI = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), SimpleApplication.CompanyName), 
                "MobileGo"), mobileGoConfigFile);

            List<string> pathList;
            // Starts from the saved MobileGo folders, or from an empty list when none are saved.
            if (ZalrelinConfig.AppConfig.Backup.MobileGoBackupPath.Length == 0)
                pathList = new List<string>();
            else
                pathList = new List<string>(ZalrelinConfig.AppConfig.Backup.MobileGoBackupPath);

            // When the ini file exists, its backup directories are merged in and the merged list
            // is saved back to the app config. Without the file, the saved list is used as it is.
            if (File.Exists(mobileGoINI))
            {
                ZalrelinConfig mobileGoConfig = new ZalrelinConfig( mobileGoINI, (int)(MobilePlatformID.Android | MobilePlatformID.WindowsPhone | MobilePlatformID.IphoneFamily), "MobileGo", "MobileGo");

                foreach (string path in mobileGoConfig.Backup.BackupDirectories)
                {
                    DirectoryInfo info = new DirectoryInfo(path);
                    // 防止文件名后带有 (0) 之类的后缀名
                    int lastIndexOfSlash = info.Name.LastIndexOf('(');
                    int lastIndexOfCiltBrash = info.Name.LastIndexOf(')');
                    string tempDir = string.Empty;
                    // For a folder named Backup(2), '(' is at 6 and ')' at 8 and the name ends
                    // with ')', so tempDir becomes the parent folder plus Backup. A name such as
                    // (2) is kept whole because the '(' index must be above 0.
                    if ( info.Name.EndsWith(")") && lastIndexOfSlash > 0 && lastIndexOfCiltBrash > 0 && lastIndexOfSlash < lastIndexOfCiltBrash )
                        tempDir = Path.Combine( info.Parent.FullName, info.Name.Substring( 0, lastIndexOfSlash ) );
                    else
                        tempDir = path;
                    // Adds the folder only when no listed entry matches it ignoring case and the
                    // folder exists on disk.
                    if (pathList.FindIndex((item) => { return item.Equals(tempDir, StringComparison.OrdinalIgnoreCase); }) < 0)
                        if (Directory.Exists(tempDir))
                            pathList.Add(tempDir);
                }

                ZalrelinConfig.AppConfig.Backup.MobileGoBackupPath = pathList.ToArray();
            }

            // With loadSubDir, the immediate subfolders of each listed folder are appended as
            // well. The loop iterates a copy so pathList can grow during it, and the subfolders
            // are not saved to config.
            if (loadSubDir)
            {
                List<string> addList = new List<string>(pathList);
                foreach (string path in addList)
                {
                    if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    {
                        DirectoryInfo info = new DirectoryInfo(path);
                        DirectoryInfo[] subDirs = info.GetDirectories();
                        foreach (DirectoryInfo subDirInfo in subDirs)
                        {
                            if (pathList.FindIndex((item) => { return item.Equals(subDirInfo.FullName, StringComparison.OrdinalIgnoreCase); }) < 0)
                                 pathList.Add(subDirInfo.FullName);
                        }
                    }
                }
            }
            return pathList.ToArray();
        }

        /// <summary>
        /// Replaces the field with a list that is never null (empty when nothing loaded), sorts it
        /// newest first, and clears the task field. It then posts LoadBackupFilesToView through
        /// SafeBeginInvoke.
        /// </summary>
        private void OnGetBackupFiles(object sender, SyncCompletedEventArgs e)
        {
            List<IBackupFileInfo> temp;
            if (backupFiles != null)
            {
                temp = new List<IBackupFileInfo>(backupFiles);
            }
            else
                temp = new List<IBackupFileInfo>();
            temp.Sort(new Comparison<IBackupFileInfo>(this.BackupFileComparison));

            backupFiles = temp;
            loadBackupTask = null;
            this.SafeBeginInvoke(new SyncCompletedHandler(LoadBackupFilesToView), sender, e);
        }

        /// <summary>
        /// Compares b against a, so the sort is descending: a backup created later comes before an
        /// older one.
        /// </summary>
        private int BackupFileComparison(IBackupFileInfo a, IBackupFileInfo b)
        {
            return b.CreationTime.CompareTo(a.CreationTime);
        }

        /// <summary>
        /// Does nothing when CanInvoke is false. On macOS, a failed iTunesBackup load offers the
        /// authorization prompt and leaves the list empty. A non-cancelled load with items fills
        /// the list. Anything else leaves the count at 0, and that count then decides which
        /// placeholder shows.
        /// </summary>
        private void LoadBackupFilesToView(object sender, SyncCompletedEventArgs e)
        {
            if (CanInvoke)
            {
                int backupFileCount = 0;
                if (OSUtils.IsMacOSX && !e.IsSuccessCompleted && BackupFileType == BackupFileType.iTunesBackup)
                {
                    if (SkinMessageBox.ShowSheet(this, ML.GetText("INF_iTunesAuthorizeTip", "Access to iTunes backups is limited. To access backups, you need to complete the authorization at first."), ML.GetText("INF_Warning", "Warning"),
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, ML.GetText("INF_AuthorizeNow", "Authorize now")) == DialogResult.OK)
                    {
                        // The help page opens only when the user chooses the authorize button.
                        FileUtils.OpenUrl("http://support.syromex.com/#/article?id=2176", false);
                    }
                }
                else if (!e.Cancelled && backupFiles != null && backupFiles.Count > 0)
                {
                    backupFileCount = backupFiles.Count;
                    // BeginUpdate and EndUpdate sit in try/finally, so the list repaints once and
                    // is released even if adding a row throws.
                    clvRestoreList.BeginUpdate();
                    try
                    {
                        clvRestoreList.Items.Clear();
                        clvRestoreList.CheckBoxes = true;
                        clvRestoreList.CheckBoxSelectMode = true;
                        clvRestoreList.CheckBoxes = true;
                        clvRestoreList.FullZebras = false;
                        clvRestoreList.ShowZebras = true;

                        btnChangeFileType.Enabled = true;
                        foreach (IBackupFileInfo fileInfo in backupFiles)
                            AddBackupItem(fileInfo);
                    }
                    finally
                    {
                        clvRestoreList.EndUpdate();
                    }
                }
                imgLoading.Hide();
                // With zero SyroMex backups, lbNoBackups shows. With zero backups of any other
                // type, pnlBackupNote shows. Its help button stays visible for types such as
                // BlackBerry or iTunesBackup but is hidden for iTunesMusic, Kies, MobileGo and
                // iCloud.
                lbNoBackups.Visible = backupFileCount == 0 && fileType == BackupFileType.SyroMex;
                pnlBackupNote.VisibleCore = backupFileCount == 0 && fileType != BackupFileType.SyroMex;
                btnOpenBackupIntrudece.VisibleCore = pnlBackupNote.VisibleCore 
                    && fileType != BackupFileType.iTunesMusic
                    && fileType != BackupFileType.Kies
                    && fileType != BackupFileType.MobileGo
                    && fileType != BackupFileType.iCloud;
            }
        }

        /// <summary>
        /// Backed by the header label, so a later type change or title refresh overwrites any value
        /// set here.
        /// </summary>
        public override string Title
        {
            get
            {
                return lbPhoneName.Text;
            }
            set
            {
                lbPhoneName.Text = value;
            }
        }

        /// <summary>
        /// For SyroMex, the chosen files are inserted at the top and selected without a reload, and
        /// the method returns early. For the folder-based types, the chosen folder is saved to
        /// config and the list reloads. Other types show the folder dialog, ignore its result and
        /// reload.
        /// </summary>
        private void hlbAddFile_Click(object sender, EventArgs e)
        {
            switch (fileType)
            {
                case BackupFileType.SyroMex:
                    string[] filePaths = SelectBackupFileDialog();
                    if (filePaths != null && filePaths.Length > 0)
                    {
                        clvRestoreList.BeginUpdate();
                        try
                        {
                            foreach (var filePath in filePaths)
                            {
                                IBackupFileInfo fileInfo = BackupFileManager.GetFile(filePath);
                                RestoreListItem item = AddBackupItem(fileInfo, true);
                                clvRestoreList.SelectedItem = item;
                            }
                        }
                        finally
                        {
                            clvRestoreList.EndUpdate();
                        }
                        // Scrolls to the first row, where the new items were inserted.
                        clvRestoreList.EnsureVisible(0);
                    }
                    return;
                case BackupFileType.BlackBerry:
                    string path = SelectBackupDirectoryDialog();
                    if (!string.IsNullOrEmpty(path))
                        ZalrelinConfig.AppConfig.Backup.BlackBerryBackupPath = path;
                    break;
                case BackupFileType.Kies:
                    string kiesPath = SelectBackupDirectoryDialog();
                    if (!string.IsNullOrEmpty(kiesPath))
                        UpdateSamsungBackupPath(kiesPath);
                    break;
                case BackupFileType.MobileGo:
                    List<string> pathList = new List<string>( ZalrelinConfig.AppConfig.Backup.MobileGoBackupPath );
                    string mobileGoBackupPath = SelectBackupDirectoryDialog();
                    // This duplicate check compares paths case-sensitively, and the list is
                    // written back even when nothing was added.
                    if ( !string.IsNullOrEmpty(mobileGoBackupPath) && pathList.FindIndex((item) => { return item.Equals(mobileGoBackupPath); }) < 0)
                        pathList.Add(mobileGoBackupPath);
                    ZalrelinConfig.AppConfig.Backup.MobileGoBackupPath = pathList.ToArray();
                    break;
                default:
                    SelectBackupDirectoryDialog();
                    break;
            }
            LoadBackupFiles();
        }
        /// <summary>
        /// Puts the row at the top or at the end, then queues item.LoadBackupInfo so the row's
        /// details fill in after the list appears. Returns the row so the caller can select it.
        /// </summary>
        private RestoreListItem AddBackupItem(IBackupFileInfo fileInfo, bool addFirst = false)
        {
            var item = new RestoreListItem(fileInfo, fileType);
            if (addFirst)
                clvRestoreList.Items.Insert(0, item);
            else
                clvRestoreList.Items.Add(item);
            // 加载 ManifestDB 之类的备份信息。
            backgroundWorker.AddTask(item.LoadBackupInfo);

            return item;
        }

        /// <summary>
        /// Returns the chosen file names, or null on cancel. CheckFileExists keeps names of missing
        /// files out.
        /// </summary>
        private string[] SelectBackupFileDialog()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Multiselect = true;
                ofd.AutoUpgradeEnabled = true;
                ofd.CheckFileExists = true;
                if (ofd.ShowSheetDialog(this) == DialogResult.OK)
                    return ofd.FileNames;
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string on cancel or when the chosen folder fails the write check, so
        /// callers test the result with IsNullOrEmpty.
        /// </summary>
        private string SelectBackupDirectoryDialog()
        {
            string selectDir = string.Empty;
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                if (folderDialog.ShowSheetDialog(this) == DialogResult.OK)
                {
                    selectDir = folderDialog.SelectedPath;
                    if (!CheckDirectoryAccess(selectDir))
                        selectDir = string.Empty;
                }
            }
            return selectDir;
        }

        /// <summary>
        /// 重新布置右键菜单上可用项目。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void contextMenu_Opening(object sender, CancelEventArgs e)
        {
            // Takes the menu's screen position relative to this control, shifted up by the header
            // label height, and uses it to find the row under the click.
            Point clientPoint = this.PointToClient(
                new Point(contextMenu.Left, contextMenu.Top - lbPhoneName.Height));

            GCustomListItem clickedItem = clvRestoreList.GetItemAt(clientPoint);

            // For BlackBerry, opening the menu does not move the selection.
            if (clickedItem != null && fileType != BackupFileType.BlackBerry)
            {
                clvRestoreList.SelectedItem = clickedItem;
            }

            // The menu is disabled when nothing is selected. For iCloud it is cancelled outright;
            // for other types Delete follows the menu's enabled state.
            contextMenu.Enabled = clvRestoreList.SelectedItem != null;
            if (fileType == BackupFileType.iCloud)
            {
                e.Cancel = true;
            }
            else
            {
                tsMenuDelete.Enabled = contextMenu.Enabled;
            }
        }

        private void lbPhoneName_Click(object sender, EventArgs e)
        {
            ctmBackupType_Opening(sender, new CancelEventArgs());
        }

        private void btnChangeFileType_Click(object sender, EventArgs e)
        {
            ctmBackupType_Opening(sender, new CancelEventArgs());
        }

        /// <summary>
        /// Called directly by the header label and arrow button handlers with a fresh
        /// CancelEventArgs. Shows ctmBackupType just below the label, 3 pixels in from its left
        /// edge.
        /// </summary>
        private void ctmBackupType_Opening(object sender,CancelEventArgs e)
        {
            Point p = lbPhoneName.PointToScreen(new Point(3, lbPhoneName.Height));
            ctmBackupType.Show( p, ToolStripDropDownDirection.BelowRight );
        }

        /// <summary>
        /// Sizes each entry to the control width minus 20 and the label height minus 10; a 300-wide
        /// control with the designer's 42-high label gives 280 by 32 items. Items are appended
        /// without clearing the menu, so this runs once, from OnLoad.
        /// </summary>
        private void InitialBackupTypeMenu()
        {
            ctmBackupType.Font = lbPhoneName.Font;
            ctmBackupType.ForeColor = lbPhoneName.ForeColor;

            int paddingLeft = 10;
            int itemHeight = lbPhoneName.Height - paddingLeft;
            int itemWidth = Width - 20;
            ctmBackupType.MinimumSize = new Size(itemWidth, 0);
            ctmBackupType.MaximumSize = new Size(itemWidth, 0);

            foreach (Enum value in Enum.GetValues(typeof(BackupFileType)))
            {
                // Skips iTunesMusic, MobileGo, None and WindowPhone. Each kept item stores its
                // enum value in Tag for the click handler.
                if (value is BackupFileType
                    && (BackupFileType)value != BackupFileType.iTunesMusic
                    && (BackupFileType)value != BackupFileType.MobileGo
                    && (BackupFileType)value != BackupFileType.None
                    && (BackupFileType)value != BackupFileType.WindowPhone)
                {
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    item.Text = ML.GetText(CommonUtil.GetDescription(value), value.ToString());
                    // The tooltip shows a single ampersand where the item text doubles it.
                    item.ToolTipText = item.Text.Replace("&&","&");
                    item.AutoSize = false;
                    item.Width = itemWidth;
                    item.Height = itemHeight;
                    item.TextAlign = ContentAlignment.MiddleLeft;
                    item.Tag = value;
                    item.Click += new EventHandler(OnBackupTypeMenuItem_Click);

                    ctmBackupType.Items.Add(item);
                }
            }
        }

        private void OnBackupTypeMenuItem_Click(object sender, EventArgs e)
        {
            // Goes through the BackupFileType setter, so picking the current type does nothing and
            // any other type triggers ChangeBackupType and a reload.
            BackupFileType = (BackupFileType) (Convert.ToInt32((((ToolStripMenuItem)sender)).Tag));
        }

        private void tsMenuDelete_Click(object sender, EventArgs e)
        {
            DeleteSelectedItem();
        }

        private void clvRestoreList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                DeleteSelectedItem();
            }
        }

        /// <summary>
        /// Deletes the selected backup only after the folder write check passes and the user
        /// confirms. Any connected device is disconnected and waited on before info.Delete, and
        /// then the row is removed.
        /// </summary>
        private void DeleteSelectedItem()
        {
            RestoreListItem backupItem = clvRestoreList.SelectedItem as RestoreListItem;
            if (backupItem != null)
            {
                if (!CheckBackupPathCanAction(backupItem.BackupFileInfo))
                    return;

                using (var dlg = new DeleteBackupFileForm(backupItem.BackupFileInfo))
                {
                    if (dlg.ShowSheetDialog(this) == DialogResult.OK)
                    {
                        IBackupFileInfo info = backupItem.BackupFileInfo;

                        IMobileDevice device = this.Device;
                        int selectedIndex = clvRestoreList.SelectedIndex;

                        if (device != null)
                        {
                            // The null-conditional skips the wait when DisConnect returns no
                            // handle.
                            device.Connection.DisConnect(null, null)?.WaitDone();
                        }

                        info.Delete();
                        clvRestoreList.Items.Remove(backupItem);
                        if (clvRestoreList.Items.Count > 0)
                        {
                            // Reuses the removed row's index, so deleting row 2 of 5 selects the
                            // row that moved up into slot 2.
                            clvRestoreList.SelectedIndex = selectedIndex;
                        }
                        else
                        {
                            clvRestoreList.SelectedItem = null;
                            // With no rows left, Device is cleared and zebra striping is switched
                            // off.
                            this.Device = null;
                            clvRestoreList.ShowZebras = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the selected backup's path to CommonUtil.ExplorerFile, but only after the same
        /// folder write check that Delete uses.
        /// </summary>
        private void tsMenuOpen_Click(object sender, EventArgs e)
        {
            RestoreListItem backupItem = clvRestoreList.SelectedItem as RestoreListItem;
            if (backupItem != null)
            {
                if (!CheckBackupPathCanAction(backupItem.BackupFileInfo))
                    return;

                CommonUtil.ExplorerFile(backupItem.BackupFileInfo.FilePath);
            }
        }

        private void btnOpenBackupIntrudece_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only a checked RestoreListItem changes Device. It becomes the item's device when
        /// CheckSelectItem passes and null when it fails; an unchecked selection leaves Device as
        /// it was.
        /// </summary>
        private void clvRestoreList_SelectItem(object sender, GCustomListSelectItemEventArgs e)
        {
            GCustomListItem backupItem = clvRestoreList.SelectedItem;
            if (backupItem != null)
            {
                if (backupItem.Checked)
                {
                    RestoreListItem item = backupItem as RestoreListItem;
                    if (item != null)
                    {
                        if (CheckSelectItem(item))
                            this.Device = item.Device;
                        else
                            this.Device = null;
                    }
                }
            }
        }

        /// <summary>
        /// 检查该备份文件是否符合要求的功能。
        /// </summary>
        /// <param name="backkupItem">备份文件描述信息。</param>
        /// <returns></returns>
        bool CheckSelectItem(RestoreListItem backkupItem)
        {
            bool bRet = true;

            // Only BlackBerry and iTunesBackup items are checked. An encrypted one shows a message
            // for its type and is rejected; every other item passes.
            if ( fileType == BackupFileType.BlackBerry ||
                fileType == BackupFileType.iTunesBackup)
            {
                if (backkupItem.BackupFileInfo.IsEncryption)
                {
                    if (fileType == BackupFileType.BlackBerry)
                        SkinMessageBox.Show(this, ML.GetText("INF_BackupFileEncryption", "This backup file is encrypted. Please make sure encryption is disabled in Back Up Options of your BlackBerry Desktop Software, and make a new backup."), ML.GetText("INF_Information", "Information"), MessageBoxButtons.OK);
                    if (fileType == BackupFileType.iTunesBackup)
                        SkinMessageBox.Show(this, ML.GetText("INF_iTunesBackupFileEncryption", "This backup file is encrypted. Please make sure encryption is disabled in Back Up Options of iTunes, and make a new backup."), ML.GetText("INF_Information", "Information"), MessageBoxButtons.OK);
                    bRet = false;
                }
            }

            return bRet;
        }


        /// <summary>
        /// 获取或设置要显示的备份类型。
        /// </summary>
        public BackupFileType BackupFileType
        {
            get { return this.fileType; }
            set
            {
                // ChangeBackupType makes the same equality test, so setting the current type has
                // no effect at either level.
                if (value != fileType)
                {
                    ChangeBackupType(value);
                }
            }
        }

        #region 组件设计器生成的代码

        private System.ComponentModel.IContainer components;
        private DORLAVIO.Ctrls.GLabel lbPhoneName;
        private DORLAVIO.Ctrls.GButton btnChangeFileType;
        private DORLAVIO.Ctrls.GButton hlbAddFile;
        private DORLAVIO.Ctrls.GPanel pnlAddFiles;
        private DORLAVIO.Ctrls.GImage ImgAddBackupSeperator;
        private DORLAVIO.Ctrls.GPanel pnlBottom;
        private DORLAVIO.Ctrls.GPanel clientPanel;
        private DORLAVIO.Ctrls.GCustomListView clvRestoreList;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem tsMenuDelete;
        private System.Windows.Forms.ToolStripMenuItem tsMenuOpen;
        private System.Windows.Forms.ContextMenuStrip ctmBackupType;
        private DORLAVIO.Ctrls.GImage imgLoading;
        private DORLAVIO.Ctrls.GLabel lbNoBackups;
        private DORLAVIO.Ctrls.GPanel pnlBackupNote;
        private DORLAVIO.Ctrls.GLabel lbBackupTooltip;
        private DORLAVIO.Ctrls.GButton btnOpenBackupIntrudece;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns both context menus. The worker queue is
            // disposed separately through the Disposed event.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The header label and type button sit above clientPanel, which stacks pnlBottom, the
        /// list, the loading image and both empty-list placeholders. pnlBottom and the placeholders
        /// start hidden until LoadBackupFilesToView or ChangeBackupType shows them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lbPhoneName = new DORLAVIO.Ctrls.GLabel();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsMenuDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.tsMenuOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.btnChangeFileType = new DORLAVIO.Ctrls.GButton();
            this.hlbAddFile = new DORLAVIO.Ctrls.GButton();
            this.pnlAddFiles = new DORLAVIO.Ctrls.GPanel();
            this.ImgAddBackupSeperator = new DORLAVIO.Ctrls.GImage();
            this.pnlBottom = new DORLAVIO.Ctrls.GPanel();
            this.clientPanel = new DORLAVIO.Ctrls.GPanel();
            this.clvRestoreList = new DORLAVIO.Ctrls.GCustomListView();
            this.imgLoading = new DORLAVIO.Ctrls.GImage();
            this.lbNoBackups = new DORLAVIO.Ctrls.GLabel();
            this.pnlBackupNote = new DORLAVIO.Ctrls.GPanel();
            this.lbBackupTooltip = new DORLAVIO.Ctrls.GLabel();
            this.btnOpenBackupIntrudece = new DORLAVIO.Ctrls.GButton();
            this.ctmBackupType = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenu.SuspendLayout();
            this.pnlAddFiles.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ImgAddBackupSeperator)).BeginInit();
            this.pnlBottom.SuspendLayout();
            this.clientPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgLoading)).BeginInit();
            this.pnlBackupNote.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbPhoneName
            // 
            this.lbPhoneName.AutoEllipsis = true;
            this.lbPhoneName.ContextMenuStrip = this.contextMenu;
            this.lbPhoneName.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbPhoneName.DockWithMargin = true;
            this.lbPhoneName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.lbPhoneName.Location = new System.Drawing.Point(6, 3);
            this.lbPhoneName.Margin = new System.Windows.Forms.Padding(0, 3, 32, 3);
            this.lbPhoneName.Name = "lbPhoneName";
            this.lbPhoneName.Padding = new System.Windows.Forms.Padding(18, 0, 10, 0);
            this.lbPhoneName.Size = new System.Drawing.Size(256, 42);
            this.lbPhoneName.TabIndex = 10;
            this.lbPhoneName.Text = "Select a backup file";
            this.lbPhoneName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbPhoneName.WordWrap = false;
            this.lbPhoneName.Click += new System.EventHandler(this.lbPhoneName_Click);
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsMenuDelete,
            this.tsMenuOpen});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(114, 48);
            // 
            // tsMenuDelete
            // 
            this.tsMenuDelete.Name = "tsMenuDelete";
            this.tsMenuDelete.Size = new System.Drawing.Size(113, 22);
            this.tsMenuDelete.Text = "Delete";
            this.tsMenuDelete.Click += new System.EventHandler(this.tsMenuDelete_Click);
            // 
            // tsMenuOpen
            // 
            this.tsMenuOpen.Name = "tsMenuOpen";
            this.tsMenuOpen.Size = new System.Drawing.Size(113, 22);
            this.tsMenuOpen.Text = "Open";
            this.tsMenuOpen.Click += new System.EventHandler(this.tsMenuOpen_Click);
            // 
            // btnChangeFileType
            // 
            this.btnChangeFileType.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnChangeFileType.BackgroundSkin = "HomeBtn";
            this.btnChangeFileType.ContentLayout = System.Drawing.ContentAlignment.MiddleRight;
            this.btnChangeFileType.GlyphSkin = "btnPhonesGlyph";
            this.btnChangeFileType.Location = new System.Drawing.Point(269, 10);
            this.btnChangeFileType.Name = "btnChangeFileType";
            this.btnChangeFileType.Size = new System.Drawing.Size(19, 29);
            this.btnChangeFileType.TextGlyphRelation = DORLAVIO.Forms.TextGlyphRelation.ProportionalToGlyph;
            this.btnChangeFileType.Click += new System.EventHandler(this.btnChangeFileType_Click);
            // 
            // hlbAddFile
            // 
            this.hlbAddFile.AutoSize = true;
            this.hlbAddFile.BackgroundSkin = "";
            this.hlbAddFile.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.hlbAddFile.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(181)))), ((int)(((byte)(229)))));
            this.hlbAddFile.GlyphSkin = "ImgAddBackupFileGlyph";
            this.hlbAddFile.Location = new System.Drawing.Point(14, 3);
            this.hlbAddFile.Name = "hlbAddFile";
            this.hlbAddFile.Size = new System.Drawing.Size(91, 17);
            this.hlbAddFile.TabIndex = 1;
            this.hlbAddFile.Text = "添加备份文件";
            this.hlbAddFile.UseSysBackground = false;
            this.hlbAddFile.Click += new System.EventHandler(this.hlbAddFile_Click);
            // 
            // pnlAddFiles
            // 
            this.pnlAddFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlAddFiles.GControls.Add(this.hlbAddFile);
            this.pnlAddFiles.Location = new System.Drawing.Point(0, 11);
            this.pnlAddFiles.Name = "pnlAddFiles";
            this.pnlAddFiles.Size = new System.Drawing.Size(288, 33);
            this.pnlAddFiles.TabIndex = 1;
            // 
            // ImgAddBackupSeperator
            // 
            this.ImgAddBackupSeperator.Dock = System.Windows.Forms.DockStyle.Top;
            this.ImgAddBackupSeperator.DockWithMargin = true;
            this.ImgAddBackupSeperator.Location = new System.Drawing.Point(3, 3);
            this.ImgAddBackupSeperator.Name = "ImgAddBackupSeperator";
            this.ImgAddBackupSeperator.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.ImgAddBackupSeperator.Size = new System.Drawing.Size(282, 5);
            this.ImgAddBackupSeperator.SkinName = "ImgAddBackupSeperator";
            this.ImgAddBackupSeperator.TabIndex = 4;
            // 
            // pnlBottom
            // 
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.GControls.Add(this.pnlAddFiles);
            this.pnlBottom.GControls.Add(this.ImgAddBackupSeperator);
            this.pnlBottom.Location = new System.Drawing.Point(0, 426);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(288, 44);
            this.pnlBottom.TabIndex = 14;
            this.pnlBottom.Visible = false;
            // 
            // clientPanel
            // 
            this.clientPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clientPanel.GControls.Add(this.pnlBottom);
            this.clientPanel.GControls.Add(this.clvRestoreList);
            this.clientPanel.GControls.Add(this.imgLoading);
            this.clientPanel.GControls.Add(this.lbNoBackups);
            this.clientPanel.GControls.Add(this.pnlBackupNote);
            this.clientPanel.Location = new System.Drawing.Point(6, 48);
            this.clientPanel.Name = "clientPanel";
            this.clientPanel.Size = new System.Drawing.Size(288, 470);
            // 
            // clvRestoreList
            // 
            this.clvRestoreList.BackColor = System.Drawing.Color.Transparent;
            this.clvRestoreList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.clvRestoreList.CanClickRemoveSelection = false;
            this.clvRestoreList.CheckBoxes = true;
            this.clvRestoreList.CheckBoxSelectMode = true;
            this.clvRestoreList.ContextMenuStrip = this.contextMenu;
            this.clvRestoreList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clvRestoreList.DockWithMargin = true;
            this.clvRestoreList.FixedItemSize = 44;
            this.clvRestoreList.FloatScrollBar = true;
            this.clvRestoreList.FrameSelectionFillColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(49)))), ((int)(((byte)(197)))), ((int)(((byte)(221)))));
            this.clvRestoreList.GridLines = DORLAVIO.Ctrls.ListViewGridLines.Horizontal;
            this.clvRestoreList.GridLinesColor = System.Drawing.Color.Empty;
            this.clvRestoreList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.clvRestoreList.HighlightBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(197)))), ((int)(((byte)(221)))));
            this.clvRestoreList.HighlightForeColor = System.Drawing.Color.White;
            this.clvRestoreList.HighlightNoFocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(131)))), ((int)(((byte)(220)))), ((int)(((byte)(235)))));
            this.clvRestoreList.HighlightNoFocusForeColor = System.Drawing.Color.White;
            this.clvRestoreList.Location = new System.Drawing.Point(3, 3);
            this.clvRestoreList.Name = "clvRestoreList";
            this.clvRestoreList.OddLineColor = System.Drawing.Color.FromArgb(((int)(((byte)(239)))), ((int)(((byte)(245)))), ((int)(((byte)(247)))));
            this.clvRestoreList.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            this.clvRestoreList.Size = new System.Drawing.Size(282, 420);
            this.clvRestoreList.TabIndex = 15;
            this.clvRestoreList.TabStop = true;
            this.clvRestoreList.SelectItem += new DORLAVIO.Ctrls.GCustomListSelectItemHandler(this.clvRestoreList_SelectItem);
            this.clvRestoreList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.clvRestoreList_KeyDown);
            // 
            // imgLoading
            // 
            this.imgLoading.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.imgLoading.Location = new System.Drawing.Point(94, 138);
            this.imgLoading.Name = "imgLoading";
            this.imgLoading.Size = new System.Drawing.Size(100, 100);
            this.imgLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.imgLoading.SkinName = "imgWaitting";
            this.imgLoading.TabIndex = 16;
            // 
            // lbNoBackups
            // 
            this.lbNoBackups.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lbNoBackups.AutoHeight = true;
            this.lbNoBackups.Location = new System.Drawing.Point(33, 176);
            this.lbNoBackups.Name = "lbNoBackups";
            this.lbNoBackups.Size = new System.Drawing.Size(223, 26);
            this.lbNoBackups.TabIndex = 17;
            this.lbNoBackups.Text = "Can\'t find any iTunes backup file. Please back up your iPhone first . ";
            this.lbNoBackups.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lbNoBackups.Visible = false;
            // 
            // pnlBackupNote
            // 
            this.pnlBackupNote.GControls.Add(this.lbBackupTooltip);
            this.pnlBackupNote.GControls.Add(this.btnOpenBackupIntrudece);
            this.pnlBackupNote.Location = new System.Drawing.Point(6, 146);
            this.pnlBackupNote.Name = "pnlBackupNote";
            this.pnlBackupNote.Size = new System.Drawing.Size(276, 86);
            this.pnlBackupNote.TabIndex = 19;
            this.pnlBackupNote.Visible = false;
            // 
            // lbBackupTooltip
            // 
            this.lbBackupTooltip.AutoEllipsis = true;
            this.lbBackupTooltip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbBackupTooltip.Location = new System.Drawing.Point(0, 0);
            this.lbBackupTooltip.Name = "lbBackupTooltip";
            this.lbBackupTooltip.Size = new System.Drawing.Size(276, 56);
            this.lbBackupTooltip.Text = "Can\'t find any iTunes backup file. Please back up your iPhone first . ";
            this.lbBackupTooltip.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnOpenBackupIntrudece
            // 
            this.btnOpenBackupIntrudece.BackgroundSkin = "HomeBtn";
            this.btnOpenBackupIntrudece.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnOpenBackupIntrudece.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.btnOpenBackupIntrudece.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(181)))), ((int)(((byte)(229)))));
            this.btnOpenBackupIntrudece.Location = new System.Drawing.Point(0, 56);
            this.btnOpenBackupIntrudece.Name = "btnOpenBackupIntrudece";
            this.btnOpenBackupIntrudece.Size = new System.Drawing.Size(276, 30);
            this.btnOpenBackupIntrudece.Text = "How to backup?";
            this.btnOpenBackupIntrudece.WordWrap = true;
            this.btnOpenBackupIntrudece.Click += new System.EventHandler(this.btnOpenBackupIntrudece_Click);
            // 
            // ctmBackupType
            // 
            this.ctmBackupType.Name = "ctmBackupType";
            this.ctmBackupType.Size = new System.Drawing.Size(61, 4);
            // 
            // RestoreControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(247)))), ((int)(((byte)(255)))));
            this.BackgroundSkin = "ConnectBK";
            this.GControls.Add(this.lbPhoneName);
            this.GControls.Add(this.btnChangeFileType);
            this.GControls.Add(this.clientPanel);
            this.Name = "RestoreControl";
            this.Padding = new System.Windows.Forms.Padding(6, 0, 6, 6);
            this.contextMenu.ResumeLayout(false);
            this.pnlAddFiles.ResumeLayout(false);
            this.pnlAddFiles.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ImgAddBackupSeperator)).EndInit();
            this.pnlBottom.ResumeLayout(false);
            this.clientPanel.ResumeLayout(false);
            this.clientPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgLoading)).EndInit();
            this.pnlBackupNote.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
