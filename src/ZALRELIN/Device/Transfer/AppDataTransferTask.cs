using System;
using System.Collections.Generic;
using System.Collections;
using AssemblyLoader;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Root;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Transfers app data for non-system apps installed on both phones; on Android it roots each
    /// phone before reading or writing and unroots both in Cleanup.
    /// </summary>
    public class AppDataTransferTask : FileContentTransferTask
    {
        IMobileDevice curRootDevice;
        bool sourceRooted;
        bool destRooted;

        public AppDataTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems, TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.AppData, options, completed, userState)
        {
            base.Name = DORLAVIO.Localization.ML.GetText("INF_TranferAppDataItem", "Apps Data");
            if (DeviceConnectionHelper.IsCompatible(sourceDevice, DeviceCapacitabilities.CanGetAppData))
            {
                this.sourceReadSync = sourceDevice.AppManager.Applications;

                // Removing before adding keeps one handler per device even if several tasks are
                // built for the same phones.
                if ((sourceDevice.Capacitabilities & DeviceCapacitabilities.CanRoot) == DeviceCapacitabilities.CanRoot && sourceDevice.DaemonManager != null)
                {
                    sourceDevice.DaemonManager.ElevationRootConfirm -= OnSourceRequestRootConfirm;
                    sourceDevice.DaemonManager.ElevationRootConfirm += OnSourceRequestRootConfirm;
                }

                if ((destDevice.Capacitabilities & DeviceCapacitabilities.CanRoot) == DeviceCapacitabilities.CanRoot && destDevice.DaemonManager != null)
                {
                    destDevice.DaemonManager.ElevationRootConfirm -= OnDestRequestRootConfirm;
                    destDevice.DaemonManager.ElevationRootConfirm += OnDestRequestRootConfirm;
                }

            }
        }

        public AppDataTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options, SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null, options, completed, userState)
        {
        }

        /// <summary>
        /// Detaches the root confirmation handlers so the device managers do not keep this task
        /// alive or call it after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ((this.sourceDevice.Capacitabilities & DeviceCapacitabilities.CanRoot) == DeviceCapacitabilities.CanRoot && sourceDevice.DaemonManager != null)
            {
                sourceDevice.DaemonManager.ElevationRootConfirm -= OnSourceRequestRootConfirm;
            }
            if ((this.destDevice.Capacitabilities & DeviceCapacitabilities.CanRoot) == DeviceCapacitabilities.CanRoot && destDevice.DaemonManager != null)
            {
                destDevice.DaemonManager.ElevationRootConfirm -= OnDestRequestRootConfirm;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Shows a step asking the user to grant root access on the phone.
        /// </summary>
        void OnSourceRequestRootConfirm(object sender, EventArgs e)
        {
            base.OnStepChanging("DeviceGrantAuth", 0);
        }

        void OnDestRequestRootConfirm(object sender, EventArgs e)
        {
            base.OnStepChanging("DeviceGrantAuth", 0);
        }

        /// <summary>
        /// Creates one child task per source app that has data, is not a system or helper app, and
        /// whose package is on the destination; count and size cover only these.
        /// </summary>
        protected override void InitTasks()
        {
            if(transferItems == null)
            {
                transferItems = sourceDevice.AppManager.Applications;
            }

            int count = 0;
            long size = 0;
            base.Tasks.Clear();

            //foreach app has App Data
            if ((sourceDevice.Capacitabilities & DeviceCapacitabilities.CanGetAppData) == DeviceCapacitabilities.CanGetAppData
                && (destDevice.Capacitabilities & DeviceCapacitabilities.CanGetAppData) == DeviceCapacitabilities.CanGetAppData)
            {
                // Maps destination package names to versions; only the presence of the key is used
                // when choosing apps.
                Dictionary<string, string> destPackages = new Dictionary<string, string>();
                foreach (IAppDataAppItem appItem in destDevice.AppManager.Applications)
                {
                    bool isHelperUI = (appItem.AppAttributes & AppAttributes.EffectiveHelperUI) == AppAttributes.EffectiveHelperUI;

                    if (!appItem.IsSystem && !isHelperUI && !string.IsNullOrEmpty(appItem.PackageName))
                    {
                        destPackages[appItem.PackageName] = appItem.Version;
                    }
                }

                // The list may be shared with other threads, so it is locked while child tasks are
                // built from it.
                lock (transferItems.SyncRoot)
                {
                    foreach (IAppDataAppItem appItem in transferItems)
                    {
                        bool isHelperUI = (appItem.AppAttributes & AppAttributes.EffectiveHelperUI) == AppAttributes.EffectiveHelperUI;

                        if (!appItem.IsSystem && !isHelperUI
                            && appItem.HasAppdatas
                            && !string.IsNullOrEmpty(appItem.PackageName)
                            && destPackages.ContainsKey(appItem.PackageName))
                        {
                            AppDataItemTransferTask task = new AppDataItemTransferTask(this.sourceDevice, this.destDevice, appItem, this.options);
                            this.Tasks.Add(task);
                            count++;
                            size += appItem.DataSize;
                        }
                    }
                }
            }

            this.transferSize = size;
            this.TransferCount = count;
        }

        /// <summary>
        /// Counts every source app with data, even if it is missing on the destination, so this can
        /// be larger than TransferCount.
        /// </summary>
        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            int count = 0;
            long size = 0;
            //foreach app has App Data
            if ((sourceDevice.Capacitabilities & DeviceCapacitabilities.CanGetAppData) == DeviceCapacitabilities.CanGetAppData)
            {
                foreach (IAppDataAppItem appItem in sourceDevice.AppManager.Applications)
                {
                    bool isHelperUI = (appItem.AppAttributes & AppAttributes.EffectiveHelperUI) == AppAttributes.EffectiveHelperUI;

                    if (!appItem.IsSystem && !isHelperUI && appItem.HasAppdatas)
                    {
                        count++;
                        size += appItem.DataSize;
                    }
                }

            }
            this.contentCount = count;
            this.contentSize = size;

            base.OnLoadContent(sender, e);
        }

        /// <summary>
        /// Unroots each Android phone once; the flag stops a second unroot when Cleanup runs again,
        /// and a failure lowers the overall result.
        /// </summary>
        protected override bool Cleanup(AsyncTask parentTask)
        {
            bool success = base.Cleanup(parentTask);

            if(!sourceRooted && sourceDevice.DeviceInfo.OSPlatform == MobilePlatformID.AndroidPlatform)
            {
                sourceRooted = true;
                curRootDevice = sourceDevice;
                OnStepChanging("UnRootSourceDevice", 0);
                success &= parentTask.ExecuteTask(new UnRootTask(sourceDevice.Connection, null, null));
            }

            if (!destRooted && destDevice.DeviceInfo.OSPlatform == MobilePlatformID.AndroidPlatform)
            {
                destRooted = true;
                curRootDevice = destDevice;
                OnStepChanging("UnRootDestDevice", 0);
                success &= parentTask.ExecuteTask(new UnRootTask(destDevice.Connection, null, null));
            }

            return success;
        }

        /// <summary>
        /// Roots the Android source only on the per-item pass for reading content, not on the pass
        /// before all tasks.
        /// </summary>
        protected override bool CheckLoad(AsyncTask parentTask, double weight, bool beforeAll, PurposeOfPrepareLoad purpose)
        {
            bool success = base.CheckLoad(parentTask, weight, beforeAll, purpose);
            if(!beforeAll && purpose == PurposeOfPrepareLoad.ReadContent
                && sourceDevice.DeviceInfo.OSPlatform == MobilePlatformID.AndroidPlatform)
            {
                curRootDevice = sourceDevice;
                OnStepChanging("RootSourceDevice", 0);
                // Weight 0 keeps the root step out of the progress share.
                success &= parentTask.ExecuteTask(new RootTask(sourceDevice.Connection, null, null), 0);
                OnStepChanging("RootSourceDeviceDone", 0);
                if (!success)
                {
                    OnStepChanged("RootDeviceFailed", 0, TaskCompletedStatus.Failed);
                }
            }
            return success;
        }

        /// <summary>
        /// Roots the Android destination before writing, again only on the per-item pass.
        /// </summary>
        protected override bool CheckSave(AsyncTask parentTask, double weight, bool beforeAll)
        {
            bool success = base.CheckSave(parentTask, weight, beforeAll);
            if (!beforeAll
                && destDevice.DeviceInfo.OSPlatform == MobilePlatformID.AndroidPlatform)
            {
                curRootDevice = destDevice;
                OnStepChanging("RootDestDevice", 0);
                success &= parentTask.ExecuteTask(new RootTask(destDevice.Connection, null, null), 0);
                OnStepChanging("RootDestDeviceDone", 0);
                if (!success)
                {
                    OnStepChanged("RootDeviceFailed", 0, TaskCompletedStatus.Failed);
                }
            }

            return success;
        }

        /// <summary>
        /// Also needs the two phones to be app compatible and a destination app list that supports
        /// Save.
        /// </summary>
        public override bool CanSave()
        {
            return base.CanSave() && DeviceConnectionHelper.IsAppCompatible(sourceDevice, destDevice)
                && destDevice.AppManager.Applications != null
                && (((IMobileReadSync)destDevice.AppManager.Applications).SyncSupports & MobileSyncSupports.Write) == MobileSyncSupports.Write;
        }

        /// <summary>
        /// Loads the destination app list for reading before saving, so FindDestApp sees the
        /// current apps.
        /// </summary>
        protected override bool PrepareSave(AsyncTask parentTask, double weight, bool beforeAll)
        {
            Loger.WriteLine("Begin Loading app data");
            Loger.WriteLine("destDevice.AppManager.Applications.Load");
            bool success = true;
            IMobilePrepareSaveSync prepareSync = this.DestContentManager as IMobilePrepareSaveSync;
            if (prepareSync != null)
            {
                PurposeOfPrepareSave purpose = PurposeOfPrepareSave.ReadContent;
                IAsyncTask subTask = prepareSync.PrepareSave(purpose, null, null);
                if (subTask != null)
                {
                    success = parentTask.ExecuteTask(subTask, weight);
                }
            }

            return success;
        }

        protected override bool Transfer()
        {
            bool success = true;

            this.Step = ContentTransferStep.Start;

            // Each child task writes into the matching destination app; an app gone since
            // InitTasks is reported failed and does not change the returned result.
            foreach (AppDataItemTransferTask task in Tasks)
            {
                if (this.IsCancelled)
                    return false;
                IAppDataAppItem sourceApp = (IAppDataAppItem)task.SourceItem;
                IAppDataAppItem destApp = FindDestApp(sourceApp.PackageName);
                if (destApp != null)
                {
                    success &= task.Transfer(this.inTransaction, destApp);
                }
                else
                {
                    task.FireCompleted(false);//Not found
                }
            }

            return success;
        }

        /// <summary>
        /// Package names are compared without case; the first match wins and null means not found.
        /// </summary>
        IAppDataAppItem FindDestApp(string packageName)
        {
            IAppDataAppItem item = null;
            foreach (IAppDataAppItem appItem in destDevice.AppManager.Applications)
            {
                if (string.Equals(appItem.PackageName, packageName, StringComparison.OrdinalIgnoreCase))
                {
                    item = appItem;
                    break;
                }
            }
            return item;
        }

        public override IMobileResManager SourceContentManager
        {
            get { return sourceDevice.AppManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return destDevice.AppManager; }
        }

        /// <summary>
        /// The device most recently rooted or unrooted, for showing in the root steps.
        /// </summary>
        public IMobileDevice CurrentRootDevice
        {
            get { return curRootDevice; }
        }
    }
}
