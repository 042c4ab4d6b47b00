/*
 * Loads content from a source mobile device for a shared collection of per-content transfer tasks,
 * and the constructor's load mode picks the pipeline. OnWork first loads device statistics to set
 * up the time estimator. It then runs child tasks through ExecuteTask, each with a share of the
 * progress weight: a check pass at weight 0, the load itself, then a restore check or a prepare
 * step on the destination. Loading splits tasks into those read directly and those read through a
 * device backup. The backup path enters backup mode, starts per-task loads, runs the backup and
 * then waits for those loads. ContentWaitTask lets callers wait on a subset of content types while
 * it mirrors this task's step and progress events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// The foreach loops here and in the nested tasks cast every element of tasks to
    /// IContentTransferTask, so each element must implement it or the cast throws
    /// InvalidCastException. Only Contains skips elements that do not implement it.
    /// </summary>
    class MobileDeviceLoadTask : AsyncTask, IMobileDeviceLoadTask
    {
        private IMobileDevice sourceDevice = null;
        private IMobileDevice destDevice = null;
        /// <summary>
        /// The same collection reference goes to every child task, so all passes see the same
        /// per-content tasks and their HasLoaded and CanContinue state.
        /// </summary>
        private ICollection<IAsyncTask> tasks;
        private TransferLoadContentMode loadMode = TransferLoadContentMode.Content;
        private SyncLoadKind loadKind = SyncLoadKind.CheckCanReload;
        private MobileResLoadWay loadWay = MobileResLoadWay.CanDefault;

        public MobileDeviceLoadTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection<IAsyncTask> tasks, 
            SyncLoadKind loadKind, TransferLoadContentMode loadMode, MobileResLoadWay loadWay, SyncCompletedHandler completed, 
            object userState)
            : base(completed, userState)
        {
            this.sourceDevice = sourceDevice;
            this.destDevice = destDevice;
            this.tasks = tasks;
            this.loadMode = loadMode;
            this.loadKind = loadKind;
            this.loadWay = loadWay;
        }

        /// <summary>
        /// Statistics load before any mode runs, and their result is ignored. A failed or
        /// unsupported statistics load only leaves the estimator unset, and the chosen pipeline
        /// still runs. An unknown mode returns false without running anything.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            LoadDataStats();
            switch (this.loadMode)
            {
                case TransferLoadContentMode.Content:
                    return DoLoadContent();
                case TransferLoadContentMode.BackupContent:
                    return DoLoadBackupContent();
                case TransferLoadContentMode.ContentForPrepareTransfer:
                    return DoLoadContentForPrepareTransfer();
                case TransferLoadContentMode.BackupContentForPrepareTransfer:
                    return DoLoadBackupContentForPrepareTransfer();
                case TransferLoadContentMode.Count:
                    return DoLoadCount();
                case TransferLoadContentMode.ContentForPrepareTransferNoCheck:
                    return DoPrepareTransferNoCheck();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks that every task can load and save, stopping at the first failure. It then loads
        /// through the device backup with 0.6 of the weight and prepares the destination with the
        /// rest. Each step runs only if all earlier ones succeeded, and the prepare step is skipped
        /// when destDevice is null.
        /// </summary>
        private bool DoLoadBackupContentForPrepareTransfer()
        {
            bool bOk = this.ExecuteTask(new TransferCheckTask(tasks, true), 0);
            if (bOk)
            {
                bOk &= this.ExecuteTask(new LoadBackupContentTask(sourceDevice, tasks, loadKind, loadWay), 0.6);

                if (bOk && destDevice != null)
                {
                    bOk &= this.ExecuteTask(new TransferPrepareTask(destDevice, tasks, loadKind, loadWay), this.RemainWeight);
                }
            }
            return bOk;
        }

        /// <summary>
        /// Same sequence as the backup variant, but it goes through LoadContentTask, which decides
        /// per task between direct and backup loading.
        /// </summary>
        private bool DoLoadContentForPrepareTransfer()
        {
            bool bOk = this.ExecuteTask(new TransferCheckTask(tasks, true), 0);
            if (bOk)
            {
                bOk &= this.ExecuteTask(new LoadContentTask(sourceDevice, tasks, loadKind, loadWay), 0.6);

                if (bOk)
                {
                    bOk &= this.ExecuteTask(new TransferPrepareTask(destDevice, tasks, loadKind, loadWay), this.RemainWeight);
                }
            }
            return bOk;
        }

        /// <summary>
        /// Skips the load/save check pass entirely. The load gets 0.6 of the weight, and the
        /// destination prepare gets the remainder, running only when loading succeeded.
        /// </summary>
        private bool DoPrepareTransferNoCheck()
        {
            bool bOk = this.ExecuteTask(new LoadContentTask(sourceDevice, tasks, loadKind, loadWay), 0.6);
            if (bOk)
            {
                bOk &= this.ExecuteTask(new TransferPrepareTask(destDevice, tasks, loadKind, loadWay), this.RemainWeight);
            }
            return bOk;
        }

        /// <summary>
        /// The check pass has weight 0 and needAllOk true, so it adds no progress, but any failing
        /// task stops the load. A RestoreCheckLoadContent pass runs after every load attempt,
        /// successful or not. Its result is not returned; the return value reflects only the load.
        /// </summary>
        private bool DoLoadContent()
        {
            bool ret = this.ExecuteTask(new TransferCheckLoadTask(tasks, PurposeOfPrepareLoad.LoadContent, true), 0);
            if (ret)
            {
                ret = this.ExecuteTask(new LoadContentTask(sourceDevice, tasks, loadKind, loadWay), this.RemainWeight);

                this.ExecuteTask(new TransferCheckLoadTask(tasks, PurposeOfPrepareLoad.RestoreCheckLoadContent, false), 0);
            }
            return ret;
        }

        /// <summary>
        /// Follows DoLoadContent step for step, but always loads through LoadBackupContentTask.
        /// </summary>
        private bool DoLoadBackupContent()
        {
            bool ret = this.ExecuteTask(new TransferCheckLoadTask(tasks, PurposeOfPrepareLoad.LoadContent, true), 0);
            if (ret)
            {
                ret = this.ExecuteTask(new LoadBackupContentTask(sourceDevice, tasks, loadKind, loadWay), this.RemainWeight);

                this.ExecuteTask(new TransferCheckLoadTask(tasks, PurposeOfPrepareLoad.RestoreCheckLoadContent, false), 0);
            }
            return ret;
        }

        /// <summary>
        /// Unlike the content modes, the check and restore passes run with needAllOk false and
        /// their results are ignored. Counting always proceeds, and only LoadCountTask decides the
        /// outcome.
        /// </summary>
        private bool DoLoadCount()
        {
            this.ExecuteTask(new TransferCheckLoadTask(tasks, PurposeOfPrepareLoad.LoadContent, false), 0);
            bool bOk = ExecuteTask(new LoadCountTask(sourceDevice, tasks, loadKind, loadWay), this.RemainWeight);
            this.ExecuteTask(new TransferCheckLoadTask(tasks, PurposeOfPrepareLoad.RestoreCheckLoadContent, false), 0);
            return bOk;
        }

        /// <summary>
        /// Returns false when statistics are null or their load fails. NotImplementedException and
        /// NotSupportedException are logged and swallowed, while any other exception propagates out
        /// of OnWork.
        /// </summary>
        private bool LoadDataStats()
        {
            bool bOk = false;
            try
            {
                if (sourceDevice.Statistics != null)
                {
                    IAsyncTask loadTask = sourceDevice.Statistics.Load();
                    bOk = this.ExecuteTask(loadTask, 0);
                    if (bOk)
                    {
                        IDataStatistics dataStat = sourceDevice.Statistics;

                        int fileCount = 0;
                        long tBytes = 0;

                        // fileCount and tBytes add up only content types that some task in tasks
                        // covers. App entries add to the count but add no bytes.
                        if (this.Contains(TransferContentType.AppList | TransferContentType.AppDocuments))
                            fileCount += dataStat.AppInfo.Count;
                        if (this.Contains(TransferContentType.Photos))
                        {
                            fileCount += dataStat.Pictures.Count;
                            tBytes += dataStat.Pictures.Size;
                        }
                        if (this.Contains(TransferContentType.Music))
                        {
                            fileCount += dataStat.Musics.Count;
                            tBytes += dataStat.Musics.Size;
                        }
                        if (this.Contains(TransferContentType.Ringtones))
                        {
                            fileCount += dataStat.Ringtones.Count;
                            tBytes += dataStat.Ringtones.Size;
                        }
                        // Video figures are media totals minus music. For example, 900 media files
                        // of which 300 are music count as 600 videos.
                        if (this.Contains(TransferContentType.Videos))
                        {
                            fileCount += (dataStat.Medias.Count - dataStat.Musics.Count);
                            tBytes += (dataStat.Medias.Size - dataStat.Musics.Size);
                        }
                        if (this.Contains(TransferContentType.Recordings))
                        {
                            fileCount += dataStat.Recordings.Count;
                            tBytes += dataStat.Recordings.Size;
                        }

                        // A positive backup count switches the estimator from a file-count model
                        // to bytes, transfer rate and a time estimate.
                        int tasks = GetBackupTaskCount();

                        Loger.Trace(String.Format("Transfer load no backup content, files:{0}, size:{1}",
                            fileCount, tBytes.ToBinaryBytesString()));

                        if (tasks > 0)
                        {
                            long bytsUserData = dataStat.UserData.Size;
                            long bytsCamera = dataStat.Cameras.Size;
                            long bytsBook = dataStat.Books.Size;
                            long bytsRingtone = dataStat.Ringtones.Size;
                            long bytsRecording = dataStat.Recordings.Size;


                            // The backup byte total is user data, recordings, ringtones and
                            // camera. tBytes is only logged, so it plays no part in the estimate.
                            long bytes = bytsUserData + bytsRecording + bytsRingtone + bytsCamera;

                            // Each Count is an int and so is the sum, so a very large total can
                            // overflow silently.
                            int backupFileCount = dataStat.UserData.Count + dataStat.Recordings.Count + dataStat.Ringtones.Count + dataStat.Cameras.Count;

                            // A fixed minute, plus 0.022 s per backup file, plus one second per
                            // 100 direct files using integer division. For example, 5000 backup
                            // files and 250 direct files give 60 + 110 + 2 = 172 s.
                            TimeSpan estimatedTime = TimeSpan.FromMinutes(1) +
                                    TimeSpan.FromSeconds(backupFileCount * 0.022) +
                                    TimeSpan.FromSeconds(fileCount / 100);

                            this.EstimatingInit(bytes, sourceDevice.Connection.ReadTransferRate, estimatedTime);
                            Loger.Trace(String.Format("Transfer load backup content, files:{0}, size:{1}, camera:{2}, ringtone:{3}, recording:{4}",
                                backupFileCount, bytes.ToBinaryBytesString(),
                                bytsCamera.ToBinaryBytesString(), bytsRingtone.ToBinaryBytesString(), bytsRecording.ToBinaryBytesString()));

                            Loger.Trace(string.Format("Estimating remaining time:{0}", this.EstimatingRemainingTime().ToString()));

                            // The space reported through the SpaceNeed step is user data plus
                            // camera only, a smaller set than the byte total used for estimating.
                            long spaceNeed = bytsUserData + bytsCamera;
                            OnStepChanging("SpaceNeed", spaceNeed);
                        }
                        else
                        {
                            // With no backup-bound tasks, the estimator is initialised from the
                            // direct file count, with 100 as its second argument.
                            this.EstimatingInit(fileCount, 100);
                            Loger.Trace(string.Format("Estimating remaining time:{0}", this.EstimatingRemainingTime().ToString()));
                        }
                        // Reached only after statistics loaded. OnAsyncProgress also calls
                        // EstimatingStart on each progress report.
                        this.EstimatingStart();
                    }
                    else
                    {
                        Loger.Trace("Transfer load estimating info failure.");
                    }
                }
            }
            catch (NotImplementedException ex)
            {
                Loger.Error(ex);
            }
            catch (NotSupportedException ex)
            {
                Loger.Error(ex);
            }
            return bOk;
        }

        /// <summary>
        /// Each child progress event calls EstimatingStart before updating with the high progress
        /// percentage, so estimating is also started from the first progress report.
        /// </summary>
        protected override void OnAsyncProgress(IProgressChangedEventArgs e)
        {
            base.OnAsyncProgress(e);
            this.EstimatingStart();
            this.EstimatingUpdateProgress(e.HiProgressPercentage);
        }

        /// <summary>
        /// Returns true as soon as any task implementing IContentTransferTask shares at least one
        /// flag bit with contentType. A combined argument such as AppList | AppDocuments matches
        /// either flag, and an empty collection gives false.
        /// </summary>
        public bool Contains(TransferContentType contentType)
        {
            foreach (IAsyncTask startedTask in tasks)
            {
                IContentTransferTask contentCheckTask = startedTask as IContentTransferTask;
                if (contentCheckTask != null)
                {
                    if ((contentCheckTask.ContentType & contentType) != 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts tasks that will load through the device backup. loadWay must be CanDefault or
        /// carry the TryBackup flag, and the source must implement IMobileBackupMode. Each task
        /// must be able to continue and load, must not have loaded yet unless loadKind is Force,
        /// and must offer the Backup load way. LoadContentTask repeats this rule and LoadCountTask
        /// inlines it, so all three must change together.
        /// </summary>
        private int GetBackupTaskCount()
        {
            int tasks = 0;
            if (this.loadWay == MobileResLoadWay.CanDefault || (this.loadWay & MobileResLoadWay.TryBackup) == MobileResLoadWay.TryBackup)
            {
                if (sourceDevice is IMobileBackupMode)
                {
                    foreach (IContentTransferTask task in this.tasks)
                    {
                        if (CanContinue && task.CanContinue)
                        {
                            if (task.CanLoad())
                            {
                                if (this.loadKind == SyncLoadKind.Force || !task.HasLoaded)
                                {
                                    if (task.SourceHaveLoadWays(MobileResLoadWays.Backup))
                                    {
                                        tasks++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return tasks;
        }

        /// <summary>
        /// Builds a waiter over the given content types, starts it in the requested state and
        /// returns it.
        /// </summary>
        public IAsyncTask GetContentWaitTask(ExpectTaskState taskState, TransferContentType types, 
            SyncCompletedHandler completed, object userState)
        {
            return new ContentWaitTask(this, types, completed, userState).Start(taskState);
        }

        /// <summary>
        /// Completes when every owner task whose ContentType lies wholly within types has raised
        /// LoadStatCompleted or LoadCompleted. Meanwhile it forwards the owner's step and progress
        /// events.
        /// </summary>
        class ContentWaitTask : AsyncTask
        {
            private MobileDeviceLoadTask owner;
            private TransferContentType types;
            /// <summary>
            /// Maps each watched task to whether it has reported completion. It is also the lock
            /// object for both registration and completion handling.
            /// </summary>
            Dictionary<object, bool> statDict = new Dictionary<object, bool>();

            public ContentWaitTask(MobileDeviceLoadTask owner, TransferContentType types, SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.owner = owner;
                this.types = types;
            }

            protected override bool OnWork(object workUserState)
            {
                // Holding the lock across registration stops a completion raised on another thread
                // from evaluating the dictionary before every watched task is entered. The inner
                // lock on the same object is reentrant under Monitor, so it does not block.
                lock (statDict)
                {
                foreach (IContentTransferTask task in owner.tasks)
                {
                    // A subset test: a Photos|Music task is watched only if both flags are in
                    // types. Types Photos|Music|Videos matches it, but types Photos alone does
                    // not.
                    if ((types & task.ContentType) == task.ContentType)
                    {
                        lock (statDict)
                        {
                            statDict[task] = false;
                            // Both events share one handler, so whichever fires first marks the
                            // task done.
                            task.LoadStatCompleted += OnLoadCompleted;
                            task.LoadCompleted += OnLoadCompleted;
                        }
                    }
                }
                }

                owner.StepChanged += OnLoadStepChanged;
                owner.ProgressChanged += OnLoadProgress;

                // The waiter's work result is the owner's WaitDone result. Callers get completion
                // through FireCompleted in OnLoadCompleted.
                return owner.WaitDone();
            }

            private void OnLoadStepChanged(object sender, IAsyncTaskStepEventArgs e)
            {
                OnStepChanged(e);
            }

            private void OnLoadProgress(object sender, ProgressChangedEventArgs e)
            {
                OnProgress(e);
            }

            private void OnLoadCompleted(object sender, SyncCompletedEventArgs e)
            {
                lock (statDict)
                {
                    // sender is the dictionary key, so an event from an unregistered sender adds a
                    // new entry that is already marked done.
                    statDict[sender] = true;
                    bool bAllCompleted = true;
                    foreach (KeyValuePair<object, bool> pair in statDict)
                    {
                        if (!pair.Value)
                        {
                            bAllCompleted = false;
                        }
                    }
                    if (bAllCompleted)
                    {
                        // Passes on the args of the event that completed the set.
                        FireCompleted(e);
                    }
                }
            }
        }

        /// <summary>
        /// Loads directly from the device each task not headed for backup, then hands backup-bound
        /// tasks to LoadBackupContentTask.
        /// </summary>
        class LoadContentTask : AsyncTask
        {
            private IMobileDevice sourceDevice;
            private ICollection<IAsyncTask> tasks;
            private SyncLoadKind loadKind;
            private MobileResLoadWay loadWay;

            public LoadContentTask(IMobileDevice sourceDevice, ICollection<IAsyncTask> tasks, SyncLoadKind loadKind, MobileResLoadWay loadWay)
            {
                this.sourceDevice = sourceDevice;
                this.tasks = tasks;
                this.loadKind = loadKind;
                this.loadWay = loadWay;
            }

            protected override bool OnWork(object workUserState)
            {
                return DoLoadContent();
            }

            /// <summary>
            /// Same rule as MobileDeviceLoadTask.GetBackupTaskCount, checked against this task's
            /// own CanContinue.
            /// </summary>
            private int GetBackupTaskCount()
            {
                int tasks = 0;
                if (this.loadWay == MobileResLoadWay.CanDefault || (this.loadWay & MobileResLoadWay.TryBackup) == MobileResLoadWay.TryBackup)
                {
                    if (sourceDevice is IMobileBackupMode)
                    {
                        foreach (IContentTransferTask task in this.tasks)
                        {
                            if (CanContinue && task.CanContinue)
                            {
                                if (task.CanLoad())
                                {
                                    if (this.loadKind == SyncLoadKind.Force || !task.HasLoaded)
                                    {
                                        if (task.SourceHaveLoadWays(MobileResLoadWays.Backup))
                                        {
                                            tasks++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return tasks;
            }

            private bool DoLoadContent()
            {
                bool bOk = true;
                int backupTasks = GetBackupTaskCount();
                // The divisor counts every non-backup task, including those the filters below
                // skip, so the weights handed out can total less than iterableWeight.
                int loadTasks = tasks.Count - backupTasks;
                if (CanContinue && loadTasks > 0)
                {
                    // Direct loads share 0.15 of the weight when a backup follows, else all of it.
                    // With 4 tasks and 1 bound for backup, each of the 3 direct loads gets 0.05;
                    // with no backups, each of 4 gets 0.25.
                    double iterableWeight = 0.15;
                    if (backupTasks == 0)
                        iterableWeight = 1;

                    double weight = iterableWeight / loadTasks;
                    foreach (IContentTransferTask task in tasks)
                    {
                        if (CanContinue && task.CanContinue)
                        {
                            if (task.CanLoad())
                            {
                                if (this.loadKind == SyncLoadKind.Force || !task.HasLoaded)
                                {
                                    // A task loads here if it has no Backup way, or if nothing
                                    // goes through backup and it has the Default way. Whenever any
                                    // backup is planned, Backup-capable tasks are left for the
                                    // backup pass.
                                    if ((backupTasks == 0 && task.SourceHaveLoadWays(MobileResLoadWays.Default)) || !task.SourceHaveLoadWays(MobileResLoadWays.Backup))
                                    {
                                        IAsyncTask loadTask = task.LoadContent(this.loadKind, this.loadWay);
                                        if (loadTask != null)
                                        {
                                            bOk &= ExecuteTask(loadTask, weight);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (backupTasks > 0)
                {
                    // Runs after all direct loads and is called without a weight argument.
                    bOk &= ExecuteTask(new LoadBackupContentTask(this.sourceDevice, this.tasks, this.loadKind, this.loadWay));
                }

                return bOk;
            }
        }

        /// <summary>
        /// Loads tasks through a device backup. It enters backup mode, starts each backup-capable
        /// task's load with TryBackup, runs the device's backup task, then waits for the started
        /// loads.
        /// </summary>
        class LoadBackupContentTask : AsyncTask
        {
            private IMobileDevice sourceDevice;
            private ICollection<IAsyncTask> tasks;
            private SyncLoadKind loadKind;
            private MobileResLoadWay loadWay;

            /// <summary>
            /// Holds the started per-task loads so Cancel can reach them; it stays null until
            /// LoadBackupContent runs.
            /// </summary>
            private ICollection<IAsyncTask> loadBackupTasks;

            public LoadBackupContentTask(IMobileDevice sourceDevice, ICollection<IAsyncTask> tasks, SyncLoadKind loadKind, MobileResLoadWay loadWay)
            {
                this.sourceDevice = sourceDevice;
                this.tasks = tasks;
                this.loadKind = loadKind;
                this.loadWay = loadWay;
            }

            /// <summary>
            /// Cancels this task, then each per-task load already started and kept.
            /// </summary>
            public override void Cancel()
            {
                base.Cancel();
                if (loadBackupTasks != null)
                {
                    foreach (IAsyncTask task in loadBackupTasks)
                    {
                        task.Cancel();
                    }
                }
            }

            protected override bool OnWork(object workUserState)
            {
                return LoadBackupContent();
            }

            private bool LoadBackupContent()
            {
                bool bOk = true;
                IMobileBackupMode backupSource = sourceDevice as IMobileBackupMode;
                // Returns true with nothing loaded when the source has no backup mode. loadWay is
                // not checked here, so every eligible Backup-capable task goes through backup.
                if (backupSource != null)
                {
                    if (CanContinue)
                    {
                        loadBackupTasks = new List<IAsyncTask>();
                        // Backup mode is entered before any per-task load starts.
                        backupSource.EnterBackupMode();

                        foreach (IContentTransferTask task in tasks)
                        {
                            if (CanContinue && task.CanContinue)
                            {
                                if (task.CanLoad())
                                {
                                    if (loadKind == SyncLoadKind.Force || !task.HasLoaded)
                                    {
                                        if (task.SourceHaveLoadWays(MobileResLoadWays.Backup))
                                        {
                                            IAsyncTask loadTask = task.LoadContent(this.loadKind, MobileResLoadWay.TryBackup);
                                            if (loadTask != null)
                                            {
                                                // Loads that are already completed or are dummy
                                                // tasks are neither waited on nor kept.
                                                if (!loadTask.IsCompleted && !loadTask.IsDummyTask())
                                                {
                                                    this.WaitTaskDone(loadTask, 0, 0);
                                                    loadBackupTasks.Add(loadTask);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        int backupTaskCount = loadBackupTasks.Count;
                        if (CanContinue && backupTaskCount > 0)
                        {
                            // The first wait uses 30000 as its limit and its result is ignored. A
                            // fixed progress increment follows.
                            this.WaitAll(loadBackupTasks, 30000);
                            OnProgressIncrement(1);
                        }

                        // The backup task runs even when no per-task load was kept. Its argument
                        // is true unless this task was cancelled.
                        IAsyncTask backupTask = backupSource.GetBackupTask(!IsCancelled);
                        // Keeps 0.1 of the remaining weight for the final wait. For example, with
                        // RemainWeight 0.8 the backup gets 0.7.
                        double weight = RemainWeight - 0.1;
                        if (backupTask != null)
                        {
                            // This assignment replaces bOk, which is still true at this point.
                            bOk = ExecuteTask(backupTask, weight);
                        }

                        if (CanContinue && backupTaskCount > 0)
                        {
                            // The final wait passes -1 and all weight left, and its result joins
                            // bOk.
                            bOk &= WaitAll(loadBackupTasks, -1, RemainWeight);
                        }
                    }
                }
                return bOk;
            }
        }

        /// <summary>
        /// Combines LoadContentTask and LoadBackupContentTask in one task, calling LoadCount
        /// instead of LoadContent.
        /// </summary>
        class LoadCountTask : AsyncTask
        {
            private IMobileDevice sourceDevice;
            private ICollection<IAsyncTask> tasks;
            private SyncLoadKind loadKind;
            private MobileResLoadWay loadWay;
            private ICollection<IAsyncTask> loadBackupTasks;

            public LoadCountTask(IMobileDevice sourceDevice, ICollection<IAsyncTask> tasks, SyncLoadKind loadKind, MobileResLoadWay loadWay)
            {
                this.sourceDevice = sourceDevice;
                this.tasks = tasks;
                this.loadKind = loadKind;
                this.loadWay = loadWay;
            }

            public override void Cancel()
            {
                base.Cancel();
                if (loadBackupTasks != null)
                {
                    foreach (IAsyncTask task in loadBackupTasks)
                    {
                        task.Cancel();
                    }
                }
            }

            protected override bool OnWork(object workUserState)
            {
                return DoLoadCount();
            }

            private bool DoLoadCount()
            {
                bool bOk = true;
                int backupTasks = 0;
                IMobileBackupMode backupSource = sourceDevice as IMobileBackupMode;
                // Counts backup-bound tasks inline, using the same rule as GetBackupTaskCount.
                if (this.loadWay == MobileResLoadWay.CanDefault || (this.loadWay & MobileResLoadWay.TryBackup) == MobileResLoadWay.TryBackup)
                {
                    if (backupSource != null)
                    {
                        foreach (IContentTransferTask task in tasks)
                        {
                            if (CanContinue && task.CanContinue)
                            {
                                if (task.CanLoad())
                                {
                                    if (loadKind == SyncLoadKind.Force || !task.HasLoaded)
                                    {
                                        if (task.SourceHaveLoadWays(MobileResLoadWays.Backup))
                                        {
                                            ++backupTasks;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                int loadTasks = tasks.Count - backupTasks;
                if (CanContinue && loadTasks > 0)
                {
                    double iterableWeight = 0.15;
                    if (backupTasks == 0)
                        iterableWeight = 1;

                    double weight = iterableWeight / loadTasks;
                    foreach (IContentTransferTask task in tasks)
                    {
                        if (CanContinue && task.CanContinue)
                        {
                            if (task.CanLoad())
                            {
                                if (loadKind == SyncLoadKind.Force || !task.HasLoaded)
                                {
                                    if ((backupTasks == 0 && task.SourceHaveLoadWays(MobileResLoadWays.Default)) || !task.SourceHaveLoadWays(MobileResLoadWays.Backup))
                                    {
                                        // Direct count loads always pass CanDefault, not the
                                        // configured loadWay.
                                        IAsyncTask loadTask = task.LoadCount(this.loadKind, MobileResLoadWay.CanDefault);
                                        if (loadTask != null)
                                        {
                                            bOk &= ExecuteTask(loadTask, weight);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (backupSource != null)
                {
                    // Unlike LoadBackupContentTask, this enters backup mode and runs the backup
                    // task only when some task is backup-bound.
                    if (CanContinue && backupTasks > 0)
                    {
                        backupSource.EnterBackupMode();
                        loadBackupTasks = new List<IAsyncTask>();
                        foreach (IContentTransferTask task in tasks)
                        {
                            if (CanContinue && task.CanContinue)
                            {
                                if (task.CanLoad())
                                {
                                    if (loadKind == SyncLoadKind.Force || !task.HasLoaded)
                                    {
                                        if (task.SourceHaveLoadWays(MobileResLoadWays.Backup))
                                        {
                                            IAsyncTask loadTask = task.LoadCount(this.loadKind, MobileResLoadWay.TryBackup);
                                            if (loadTask != null)
                                            {
                                                if (!loadTask.IsCompleted && !loadTask.IsDummyTask())
                                                {
                                                    this.WaitTaskDone(loadTask, 0, 0);
                                                    loadBackupTasks.Add(loadTask);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Now holds the number of loads actually kept, which decides whether the
                        // waits below run.
                        backupTasks = loadBackupTasks.Count;
                        if (CanContinue && backupTasks > 0)
                        {
                            this.WaitAll(loadBackupTasks, 30000);
                            OnProgressIncrement(1);
                        }

                        IAsyncTask backupTask = backupSource.GetBackupTask(!IsCancelled);
                        // Same 0.1 reserve for the final wait as in LoadBackupContentTask.
                        double weight = RemainWeight - 0.1;
                        if (backupTask != null)
                        {
                            bOk = ExecuteTask(backupTask, weight);
                        }

                        if (CanContinue && backupTasks > 0)
                        {
                            bOk &= WaitAll(loadBackupTasks, -1, RemainWeight);
                        }
                    }
                }
                return bOk;
            }
        }
    }
}
