using System;
using System.Collections;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Installs the source's own apps (not system apps, not the phone-side helper) on the
    /// destination, one AppItemTransferTask an app. When the destination refuses apps from
    /// outside its store, the "AllowUnmarket" step asks the user to allow them first.
    /// </summary>
    public class AppsTransferTask : FileContentTransferTask
    {
        public AppsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Apps, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_APPS", "Apps");
            if (sourceDevice != null && sourceDevice.AppManager != null)
            {
                this.sourceReadSync = sourceDevice.AppManager.Applications as IMobileReadSync;
            }
        }

        public AppsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        /// <summary>
        /// An app of the user's: not a system app, not the phone-side helper.
        /// </summary>
        private bool IsUserApp(IDeviceAppItem app)
        {
            if (app == null || app.IsSystem || string.IsNullOrEmpty(app.PackageName))
            {
                return false;
            }
            if ((app.AppAttributes & (AppAttributes.System | AppAttributes.EffectiveHelperUI | AppAttributes.Daemon)) != AppAttributes.None)
            {
                return false;
            }
            IDaemonManager daemon = this.sourceDevice.DaemonManager;
            return daemon == null || !string.Equals(app.PackageName, daemon.PackageName, StringComparison.CurrentCultureIgnoreCase);
        }

        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            int count = 0;
            foreach (IDeviceAppItem app in this.sourceDevice.AppManager.Applications)
            {
                if (IsUserApp(app))
                {
                    count++;
                }
            }
            this.contentCount = count;
            base.OnLoadContent(sender, e);
        }

        protected override void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            this.destExitCount = this.destDevice.AppManager.Applications.Count;
            base.OnPrepareSave(sender, e);
        }

        protected override void InitTasks()
        {
            base.InitTasks();
            ICollection items = this.transferItems ?? (ICollection)this.sourceDevice.AppManager.Applications;
            this.Tasks.Clear();
            foreach (object item in items)
            {
                IDeviceAppItem app = item as IDeviceAppItem;
                if (IsUserApp(app))
                {
                    this.Tasks.Add(new AppItemTransferTask(this.sourceDevice, this.destDevice, app, this.options));
                }
            }
            this.transferCount = this.Tasks.Count;
        }

        public override bool CanSave()
        {
            return base.CanSave() && this.destDevice.AppManager != null && this.destDevice.AppManager.Applications != null;
        }

        protected override bool Transfer()
        {
            bool result = true;
            this.Step = ContentTransferStep.Start;

            if (this.Tasks.Count > 0 && !this.destDevice.AppManager.IsAllowUnMarketInstall)
            {
                if (!OnStepChanging("AllowUnmarket", 0))
                {
                    return false;
                }
            }

            IAppItemList destApps = this.destDevice.AppManager.Applications;
            Transaction trans = BeginTransaction(this.destDevice.AppManager);
            try
            {
                foreach (IAsyncTask item in this.Tasks)
                {
                    AppItemTransferTask task = item as AppItemTransferTask;
                    if (task == null || task.IsCompleted)
                    {
                        continue;
                    }
                    if (this.IsCancelled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                    {
                        return false;
                    }
                    IDeviceAppItem installed = destApps.Find(task.SourceApp.PackageName);
                    if (this.SkipDuplicate && installed != null && installed.VersionCode >= task.SourceApp.VersionCode)
                    {
                        this.duplicatedCount++;
                        task.Skip(installed);
                        continue;
                    }
                    if (!task.Transfer(this.inTransaction))
                    {
                        result = false;
                        if (string.IsNullOrEmpty(this.ErrorText))
                        {
                            this.ErrorText = task.ErrorText;
                        }
                    }
                }

                // A list saved as a whole (a backup's) is saved once the packages are in; a
                // transaction saves on commit, a phone's list needs no save after installs.
                IMobileWriteSync listSync = destApps as IMobileWriteSync;
                if (!this.IsCancelled && !this.inTransaction && listSync != null
                    && (destApps.SupportSyncMethods & MobileSyncMethods.Save) == MobileSyncMethods.Save)
                {
                    this.curTask = listSync.Save(null, null);
                    result &= ExecuteTask(this.curTask, 0);
                    this.curTask = null;
                }
            }
            finally
            {
                result &= Commit(trans, AutoRemainWeight);
                if (!result)
                {
                    IDataItemList list = destApps as IDataItemList;
                    if (list != null)
                    {
                        list.RejectChanges();
                    }
                }
            }
            return result;
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.AppManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.AppManager; }
        }
    }

    /// <summary>
    /// The install of one app on the destination: its package is read from the source into the
    /// transfer cache and installed from there.
    /// </summary>
    public class AppItemTransferTask : ContentItemTransferTask
    {
        private string packageFile;

        public AppItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IDeviceAppItem sourceItem, TransferOptions options)
            : base(sourceDevice, destDevice, sourceItem, TransferContentType.Apps, options)
        {
            this.Name = sourceItem.DisplayName;
        }

        public IDeviceAppItem SourceApp
        {
            get { return (IDeviceAppItem)this.sourceItem; }
        }

        public IDeviceAppItem DestApp
        {
            get { return this.destItem as IDeviceAppItem; }
        }

        /// <summary>
        /// The destination has the app already: done without installing.
        /// </summary>
        internal void Skip(IDeviceAppItem installed)
        {
            StartWorking();
            this.destItem = installed;
            FireCompleted(new SyncItemCompletedEventArgs(null, installed, SyncResult.Success, 0, string.Empty, SyncItemAction.NoAction));
        }

        public bool Transfer(bool inTransaction)
        {
            StartWorking();
            IAppDataAppItem source = this.sourceItem as IAppDataAppItem;
            if (source == null)
            {
                this.ErrorText = ML.GetText("INF_Transfer_AppNoPackage", "The app's package cannot be read.");
                FireCompleted(false);
                return false;
            }

            string folder = BaseConfig.Instance.WorkingDirectory.TransferCachePath;
            Directory.CreateDirectory(folder);
            string fileName = string.IsNullOrEmpty(source.FileName) ? source.PackageName + "." + source.Extension : source.FileName;
            this.packageFile = Path.Combine(folder, Guid.NewGuid().ToString("N") + "_" + PathUtils.ReplaceFileNameInvalidChars(fileName, '_'));

            this.Step = ContentItemTransferStep.Downloading;
            this.curTask = source.Get(new FileConsumer(this.packageFile), null, null);
            bool ok = this.curTask != null && ExecuteTask(this.curTask, 0.5);
            this.curTask = null;
            if (!ok || !File.Exists(this.packageFile))
            {
                DeletePackage();
                FireCompleted(false);
                return false;
            }

            IAppItemList destApps = this.destDevice.AppManager.Applications;
            IDeviceAppItem dest = destApps.Add(this.packageFile);
            if (dest == null)
            {
                DeletePackage();
                FireCompleted(false);
                return false;
            }
            // A list saved as a whole (a backup's) keeps the package's facts (name, version) beside
            // it; a phone reads them from the installed package.
            IMobileAssignable assign = dest as IMobileAssignable;
            if (assign != null && (destApps.SupportSyncMethods & MobileSyncMethods.Save) == MobileSyncMethods.Save)
            {
                assign.Assign(source);
            }
            this.destItem = dest;
            this.Step = ContentItemTransferStep.Uploading;
            AppInstallOptions installOptions = this.SkipDuplicate ? AppInstallOptions.None : AppInstallOptions.OverWrite;
            this.curTask = dest.Put(new FileProvider(this.packageFile), AppInstallMedia.Auto, installOptions, new SyncCompletedHandler(OnInstallCompleted), null);
            bool result = false;
            if (this.curTask != null)
            {
                if (inTransaction)
                {
                    result = true;
                }
                else
                {
                    result = ExecuteTask(this.curTask, this.RemainWeight);
                }
            }
            else
            {
                DeletePackage();
                FireCompleted(false);
            }
            this.curTask = null;
            return result;
        }

        private void OnInstallCompleted(object sender, SyncCompletedEventArgs e)
        {
            DeletePackage();
            FireCompleted(e);
        }

        private void DeletePackage()
        {
            string file = this.packageFile;
            this.packageFile = null;
            if (file != null && File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException e)
                {
                    Loger.Warn(string.Format("Delete app package {0} failed: {1}", file, e.Message));
                }
            }
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.AppManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.AppManager; }
        }
    }
}
