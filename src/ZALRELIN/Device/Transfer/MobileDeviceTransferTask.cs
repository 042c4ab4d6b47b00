/*
 * Runs a complete device-to-device transfer as a parent task that owns one content subtask per
 * requested content type. The constructor builds the subtasks from the content flags. OnWork then
 * drives fixed phases in order: connect, check, load, space check, transfer, per-task cleanup,
 * restore, finish and optional cache clearing, publishing each phase through Step. Subtasks can
 * run one after another or through grouped parallel execution, and their share of overall progress
 * comes from per-task time estimates made when a load completes. The aggregate count and size
 * properties recompute their sums from the subtasks on every read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Drawing;

using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Management;
using ZALRELIN.Device.Iphone;
using ZALRELIN.Device.Android;
using ZALRELIN.Res;
using ZALRELIN.Device.Transfer.Properties;
using ZALRELIN.Common.Properties;

using DORLAVIO.Native;

namespace ZALRELIN.Device.Transfer
{
    #region MobileDeviceTransferTask

    public class MobileDeviceTransferTask : MultiTransferTask, IMobileDeviceTransferTask
    {
        /// <summary>
        /// Static and writable, so a single value is shared by every transfer instance in the
        /// process.
        /// </summary>
        public static Size TransferThumbnailSize = new Size(120,120);

        /// <summary>
        /// The content flags requested at construction. TaskContents reports what the created
        /// subtasks actually cover.
        /// </summary>
        protected TransferContentType contents;

        /// <summary>
        /// Built in OnPreExecute only when more than one AppDocumentTransferTask is present in
        /// Tasks.
        /// </summary>
        private AppDocumentMergeTransfer appdocMergeTask;
        /// <summary>
        /// Maps each subtask to its fraction of the total estimated time. InitEstimates fills it
        /// and GetItemWeight reads it.
        /// </summary>
        private Dictionary<IAsyncTask, double> itemWeightDict = new Dictionary<IAsyncTask, double>();
        private List<IAsyncTask> loadTasks = new List<IAsyncTask>();
        /// <summary>
        /// Set by the first PreExecuteTask call that triggers a backup-mode load, so that load
        /// happens at most once per transfer.
        /// </summary>
        private bool hasBackuped;
        /// <summary>
        /// TimeSpan.MaxValue means at least one subtask estimate was unknown. In that case
        /// GetItemWeight ignores itemWeightDict and uses the base weighting.
        /// </summary>
        private TimeSpan totalEstimateRemainingTime;
        /// <summary>
        /// Backing field for Step. Writes go through the property so that StepChanged only fires on
        /// a real change.
        /// </summary>
        private DeviceTransferStep step;

        /// <summary>
        /// Subscribes to both devices' connection-lost events before building subtasks, so a
        /// disconnect at any later point cancels the transfer. Dispose removes the same handlers.
        /// </summary>
        public MobileDeviceTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferContentType contents, TransferOptions options,
             SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, options, completed, userState)
        {
            this.contents = contents;

            this.CompleteProgress = true;

            if (sourceDevice != null)
            {
                this.sourceDevice.Connection.Losted += OnConnectionLosted;
            }

            if (destDevice != null)
            {
                this.destDevice.Connection.Losted += OnConnectionLosted;
            }

            InitTasks();
        }

        /// <summary>
        /// Detaches the handlers added in the constructor, so a disposed task is no longer kept
        /// alive by, or cancelled through, the device connections.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (sourceDevice != null)
            {
                sourceDevice.Connection.Losted -= OnConnectionLosted;
            }

            if (destDevice != null)
            {
                destDevice.Connection.Losted -= OnConnectionLosted;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A lost connection cancels only after the task has left the None state. Before Start has
        /// run, a disconnect is ignored.
        /// </summary>
        private void OnConnectionLosted(object sender, EventArgs e)
        {
            if (base.State != AsyncTaskState.None)
            {
                Cancel();
            }
        }

        /// <summary>
        /// The order of the Tasks.Add calls is the order in which serial execution runs the
        /// subtasks, and the order they are visited when grouping for parallel execution.
        /// </summary>
        private void InitTasks()
        {
            // Empty or non-positive content flags leave Tasks empty, so OnWork later finds nothing
            // to check, load or transfer.
            if (contents <= TransferContentType.None)
            {
                return;
            }

            // Each block adds a subtask only when every bit of that content type was requested and
            // no existing subtask already covers any of those bits.
            if (NeedAddContentTask(TransferContentType.Contacts))
            {
                IContentTransferTask task = new ContactsTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Messages))
            {
                IContentTransferTask task = new MessagesTransferTask(sourceDevice, destDevice, options,
                     null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.CallLogs))
            {
                IContentTransferTask task = new CalllogsTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Calendar))
            {
                IContentTransferTask task = new CalendarsTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Reminders))
            {
                IContentTransferTask task = new RemindersTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            // Photos, camera photos and camera videos are mutually exclusive, with Photos taking
            // precedence. For example, requesting Photos and CameraVideos creates only a
            // PhotosTransferTask.
            if (NeedAddContentTask(TransferContentType.Photos))
            {
                IContentTransferTask task = new PhotosTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }
            else if(NeedAddContentTask(TransferContentType.CameraPhotos))
            {
                IContentTransferTask task = new CameraPhotosTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }      
            else if (NeedAddContentTask(TransferContentType.CameraVideos))
            {
                IContentTransferTask task = new CameraVideosTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Music))
            {
                IContentTransferTask task = new MusicTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Videos))
            {
                IContentTransferTask task = new VideosTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Apps))
            {
                IContentTransferTask task = new AppsTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.AppData))
            {
                IContentTransferTask task = new AppDataTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Ringtones))
            {
                IContentTransferTask task = new RingtonesTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Recordings))
            {
                IContentTransferTask task = new RecordingsTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Voicemail))
            {
                IContentTransferTask task = new VoicemailTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.BrowserMark))
            {
                IContentTransferTask task = new BookmarkTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.BrowserHistory))
            {
                IContentTransferTask task = new BrowserHistoryTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Notes))
            {
                IContentTransferTask task = new NotesTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.WeChat))
            {
                IContentTransferTask task = new WeChatTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.BlockedList))
            {
                IContentTransferTask task = new BlockedListTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.AppList))
            {
                IContentTransferTask task = new AppListTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.AlarmClock))
            {
                IContentTransferTask task = new AlarmClockTransferTask(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            if (NeedAddContentTask(TransferContentType.Wallpaper))
            {
                IContentTransferTask task = new WallpaperSettingTransfer(sourceDevice, destDevice, options,
                    null, null);
                Tasks.Add(task);
            }

            // Unlike the other checks, this one fires if any single app-file bit is requested. It
            // creates one AppDocumentTransferTask that receives the whole contents value, with a
            // null collection.
            if ((contents & TransferContentType.AllAppFiles) != TransferContentType.None && !Contains(TransferContentType.AllAppFiles))
            {
                IContentTransferTask task = new AppDocumentTransferTask(sourceDevice, destDevice, (System.Collections.ICollection)null, contents,
                    options, null, null);
                Tasks.Add(task);
            }
        }

        /// <summary>
        /// Relays a subtask's step change as this task's own step change. The event is relayed when
        /// the sender is not an IAsyncTaskControl, when its ParentTask is not this task, or when
        /// its state is None.
        /// </summary>
        private void OnStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            IAsyncTaskControl asyncTask = sender as IAsyncTaskControl;
            if (asyncTask == null || asyncTask.ParentTask != this || asyncTask.State == AsyncTaskState.None)
            {
                OnStepChanged(e);
            }
        }

        /// <summary>
        /// Runs after the base pre-execute. It hooks StepChanged on every subtask and collects the
        /// app-document subtasks.
        /// </summary>
        protected override void OnPreExecute()
        {        
            base.OnPreExecute();
            
            List<AppDocumentTransferTask> appdocTasks = new List<AppDocumentTransferTask>();
            foreach (var task in Tasks)
            {
                IAsyncTaskEvents asyncTaskEvents = task as IAsyncTaskEvents;
                // OnWork removes and re-adds this same handler before cleanup, so each subtask
                // keeps exactly one subscription.
                asyncTaskEvents.StepChanged += OnStepChanged;
                var appdocTask = asyncTaskEvents as AppDocumentTransferTask;
                if (appdocTask != null)
                {
                    appdocTasks.Add(appdocTask);
                }
            }
            // A merge task is only worthwhile with two or more app-document subtasks. With zero or
            // one, appdocMergeTask stays null.
            if (appdocTasks.Count > 1)
            {
                appdocMergeTask = new AppDocumentMergeTransfer(sourceDevice, destDevice, appdocTasks);
            }
        }

        /// <summary>
        /// Refreshes the destination's storage information through a load task that counts for the
        /// given progress weight, then reads the free space of the requested medium.
        /// </summary>
        protected long GetDestStorageAvailable(SyncLoadKind loadKind, StoreMedium medium, double weight)
        {
            // Stays -1 when the destination reports no storage for the medium.
            long spaceAvailable = -1;

            // curTask holds the running load while ExecuteTask waits on it, and is cleared as soon
            // as the load finishes.
            curTask = destDevice.StorageInfos.Load(loadKind);
            ExecuteTask(curTask, weight);
            curTask = null;

            IStorageSpaceInfo storage = destDevice.StorageInfos.GetStorage(medium);
            if (storage != null)
            {
                spaceAvailable = storage.Available;
            }

            return spaceAvailable;
        }

        /// <summary>
        /// Returns true on every path. A shortfall is reported instead through the
        /// InsufficientSpace step, which carries TaskStep.Cancel.
        /// </summary>
        public virtual bool CheckSpace(double weight)
        {
            // Summed from the subtasks' positive TransferSize values. When nothing is known to
            // need space (zero), the storage query is skipped entirely.
            long spaceNeed = TotalTransferSize;
            if (spaceNeed > 0)
            {
                OnStepChanging("SpaceNeed", spaceNeed);

                // The SpaceNeed step is raised first. The storage load only runs if CanContinue
                // still holds afterwards.
                if (CanContinue)
                {
                    long spaceAvailable = GetDestStorageAvailable(SyncLoadKind.Normal, StoreMedium.Internal, weight);
                    Loger.Warn(string.Format("CheckSpace, need:{0}, available:{1}", spaceNeed.ToBinaryBytesString(),
                        spaceAvailable.ToBinaryBytesString()));

                    // Example: a need of 2 GiB against 1.5 GiB available raises InsufficientSpace.
                    // If the storage lookup found nothing, available is -1, so any positive need
                    // also raises it.
                    if (spaceAvailable < spaceNeed)
                    {
                        OnStepChanging("InsufficientSpace", TaskStep.Cancel);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes identity, platform and state details of both devices, plus the effective contents
        /// and options, to the trace log at the start of OnWork.
        /// </summary>
        private void LogDevicesInfo()
        {
            Loger.Trace("Transfer begin");

            if (sourceDevice != null)
            {
                var sourceInfo = sourceDevice.Connection.DeviceInfo;
                if (sourceInfo != null)
                {
                    Loger.Trace(string.Format("Source device id:{0}", sourceInfo.Id));
                    Loger.Trace(string.Format("Source device manufacturer:{0}", sourceInfo.Manufacturer));
                    Loger.Trace(string.Format("Source device model:{0}", sourceInfo.Model));
                    // The serial number is written only after AndroidTrimLength(4, true) has been
                    // applied to PSN.
                    string sn = sourceInfo.PSN.AndroidTrimLength(4, true);
                    Loger.Trace(string.Format("Source device sn:{0}", sn));
                    Loger.Trace(string.Format("Source device name:{0}", sourceInfo.DisplayName));
                    Loger.Trace(string.Format("Source device os:{0}", sourceInfo.OSPlatform.ToString()));
                }
                var sourceBaseInfo = sourceDevice.DeviceInfo;
                if (sourceBaseInfo != null)
                {
                    Loger.Trace(string.Format("Source device version:{0}", sourceBaseInfo.OSVersion));               
                    Loger.Trace(string.Format("Source device carrier:{0}", sourceBaseInfo.Carrier));
                    Loger.Trace(string.Format("Source device locale:{0}", sourceBaseInfo.Locale));
                    Loger.Trace(string.Format("Source device battery:{0}", sourceBaseInfo.BatteryLevel));
                    Loger.Trace(string.Format("Source device timezone:{0}", sourceBaseInfo.TimeZone));
                }
            }
            if (destDevice != null)
            {
                var destInfo = destDevice.Connection.DeviceInfo;
                if (destInfo != null)
                {
                    Loger.Trace(string.Format("Dest device id:{0}", destInfo.Id));
                    Loger.Trace(string.Format("Dest device manufacturer:{0}", destInfo.Manufacturer));
                    Loger.Trace(string.Format("Dest device model:{0}", destInfo.Model));
                    string sn = destInfo.PSN.AndroidTrimLength(4, true);
                    Loger.Trace(string.Format("Dest device sn:{0}", sn));
                    Loger.Trace(string.Format("Dest device name:{0}", destInfo.DisplayName));
                    Loger.Trace(string.Format("Dest device os:{0}", destInfo.OSPlatform.ToString()));
                }
                var destBaseInfo = destDevice.DeviceInfo;
                if (destBaseInfo != null)
                {
                    Loger.Trace(string.Format("Dest device version:{0}", destBaseInfo.OSVersion));
                    Loger.Trace(string.Format("Dest device carrier:{0}", destBaseInfo.Carrier));
                    Loger.Trace(string.Format("Dest device battery:{0}", destBaseInfo.BatteryLevel));
                    Loger.Trace(string.Format("Dest device locale:{0}", destBaseInfo.Locale));
                    Loger.Trace(string.Format("Dest device timezone:{0}", destBaseInfo.TimeZone));
                }
            }

            Loger.Trace(string.Format("Transfer contents {0}", TaskContents));
            Loger.Trace(string.Format("Transfer options: {0}", options));
        }

        /// <summary>
        /// Drives the whole transfer on the worker. Connection failures return early, before
        /// keep-alive or restore mode is set up, so the finally block never sees half-started
        /// session state.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {      
            bool succeeded = true;
            LogDevicesInfo();

            // A device that is not online is connected to the Ready status first. A null connect
            // task is treated as nothing to wait for.
            if (!sourceDevice.Connection.IsOnline)
            {
                IAsyncTask sourceConnectTask = sourceDevice.Connection.BeginConnect(DeviceConnectionToStatus.Ready, IntPtr.Zero, ConnectionOptions.None, null, null);
                if (sourceConnectTask != null)
                {
                    succeeded = ExecuteTask(sourceConnectTask, 0.0);
                    if (!succeeded)
                    {
                        return succeeded;
                    }
                }
            }
            if (!destDevice.Connection.IsOnline)
            {
                IAsyncTask destConnectTask = destDevice.Connection.BeginConnect(DeviceConnectionToStatus.Ready, IntPtr.Zero, ConnectionOptions.None, null, null);
                if (destConnectTask != null)
                {
                    succeeded = ExecuteTask(destConnectTask, 0.0);
                    if (!succeeded)
                    {
                        return succeeded;
                    }
                }
            }

            // Keep-alive sessions span the whole transfer. The finally block disposes the
            // destination's before the restore step and the source's after it.
            IMobileKeepAlive sourceKeepAlive = DeviceConnectionHelper.BeginKeepAlive(sourceDevice);
            IMobileKeepAlive destKeepAlive = DeviceConnectionHelper.BeginKeepAlive(destDevice);

            // Only destinations that support restore mode enter it. The finally block then always
            // runs the matching restore task, even after an exception or cancellation.
            IMobileRestoreMode rusMode = destDevice as IMobileRestoreMode;
            if (rusMode != null)
            {
                rusMode.EnterRestoreMode();
            }

            try
            {
                // The destination's device info takes on the source's device info when it supports
                // assignment, and is then saved if it supports write sync.
                IMobileAssignable assignable = destDevice.DeviceInfo as IMobileAssignable;
                if (assignable != null)
                {
                    assignable.Assign(sourceDevice.DeviceInfo);
                }

                IMobileWriteSync writeSync = destDevice.DeviceInfo as IMobileWriteSync;
                if (writeSync != null)
                {
                    curTask = writeSync.Save();
                    if (curTask != null)
                    {
                        succeeded &= ExecuteTask(curTask, 0.0);
                    }
                    curTask = null;
                }

                // Check results replace succeeded instead of being combined, so a failed save of the
                // destination info is forgotten once the check task runs.
                Step = DeviceTransferStep.Check;
                IAsyncTask checkTask = new TransferCheckTask(Tasks, true);
                succeeded = ExecuteTask(checkTask, 0.0);
                if (succeeded)
                {
                    // The load runs in silent mode with the no-check preparation mode. Its result
                    // is not combined into succeeded.
                    Step = DeviceTransferStep.Load;
                    var contentLoadTask = LoadContent(ExpectTaskState.Waiting, SyncLoadKind.Slient,
                        TransferLoadContentMode.ContentForPrepareTransferNoCheck, MobileResLoadWay.None,
                        null, null);
                    ((ISyncTaskEvents)contentLoadTask).ProgressChanged += OnLoadProgressChanged;
                    // Its completion handler calls InitEstimates on success, which fills the
                    // progress weights used by the transfer phase below.
                    ExecuteTask(contentLoadTask, 0.0);

                    // Cancellation through the InsufficientSpace step is observed here through
                    // CanContinue, not through the CheckSpace return value.
                    if (CheckSpace(0.0))
                    {
                        if (CanContinue)
                        {
                            Step = DeviceTransferStep.Transfer;
                            // DoExecuteTasks chooses parallel or serial execution from
                            // ParallelTransfer, with the configured multi-type parallelism as the
                            // limit.
                            succeeded &= DoExecuteTasks(ParallelTransfer, BaseConfig.Instance.Transfer.MultiTypeParallelism);
                        }                       
                    }

                    // Cleanup runs for every subtask whenever the check passed, even if the
                    // transfer phase was skipped.
                    Step = DeviceTransferStep.RestoreCheck;
                    // Removing and re-adding the handler keeps exactly one StepChanged
                    // subscription per subtask, whether or not OnPreExecute had already attached
                    // it.
                    foreach (IContentTransferTask task in Tasks)
                    {
                        ((IAsyncTaskEvents)task).StepChanged -= OnStepChanged;
                        ((IAsyncTaskEvents)task).StepChanged += OnStepChanged;
                        succeeded &= ExecuteTask(task.Cleanup(ExpectTaskState.Waiting, null, null), 0.0);
                    }
                }
            }
            finally
            {
                // The destination keep-alive is released before the restore step runs.
                if (destKeepAlive != null)
                {
                    destKeepAlive.Dispose();
                    destKeepAlive = null;
                }
                // The restore task is told to finalize (true) only when the transfer was not
                // cancelled. Its result is combined into succeeded.
                if (rusMode != null)
                {
                    Step = DeviceTransferStep.Restore;
                    curTask = rusMode.RestoreManager.GetRestoreTask(!IsCancelled, null, null);
                    succeeded &= ExecuteTask(curTask, 0.0);
                    curTask = null;
                }

                if (sourceKeepAlive != null)
                {
                    sourceKeepAlive.Dispose();
                    sourceKeepAlive = null;
                }

                Step = DeviceTransferStep.TransferFinish;

                // For the Common platform, the destination connection is closed synchronously.
                // When the transfer was cancelled, the backup device info it wrote is also
                // deleted.
                if (destDevice.Connection.DeviceInfo.OSPlatform == MobilePlatformID.Common)
                {
                    var task = curTask = destDevice.Connection.DisConnect(null, null);
                    if (task != null)
                    {
                        task.WaitDone();
                    }
                    curTask = null;
                    GC.Collect();

                    // A failure while deleting is logged and swallowed, so it cannot replace an
                    // exception already propagating out of the try block.
                    if (IsCancelled)
                    {
                        try
                        {
                            IBackupDeviceBaseInfo backupDeviceInfo = destDevice.Connection.DeviceInfo as IBackupDeviceBaseInfo;
                            if (backupDeviceInfo != null)
                            {
                                backupDeviceInfo.Delete();
                            }
                        }
                        catch (System.Exception e)
                        {
                            Loger.Write(e);
                        }
                    }
                }

                // Cache clearing is skipped entirely after a cancel.
                if (!IsCancelled)
                {
                    // Example: with 50 of 50 items succeeded, ClearCacheFilesOnSuccess is enough.
                    // With 49 of 50, only ClearCacheFilesOnCompleted triggers clearing.
                    if ((options & TransferOptions.ClearCacheFilesOnCompleted) == TransferOptions.ClearCacheFilesOnCompleted
                        || ((TotalSucceededCount >= TotalTransferCount)
                            && (options & TransferOptions.ClearCacheFilesOnSuccess) == TransferOptions.ClearCacheFilesOnSuccess))
                    {
                        Loger.Trace("Transfer completed to clear cache files");
                        // The configuration flag can veto clearing even when the options ask for
                        // it.
                        if (!BaseConfig.Instance.Transfer.NoClearCacheFilesOnCompleted)
                        {
                            Step = DeviceTransferStep.ClearCacheFiles;
                            // The clearing task takes all remaining progress weight, so progress
                            // reaches its end as the clear completes.
                            ExecuteTask(ClearCacheFiles(ExpectTaskState.Waiting, TransferClearCacheFilesOptions.Default,
                                null, null), RemainWeight);
                        }
                        else
                        {
                            Loger.Trace("Skiped");
                        }
                       
                    }
                }

                // AllFinish is set last on every path that reaches the finally block, including
                // exceptions and cancellation.
                Step = DeviceTransferStep.AllFinish;
            }

            return succeeded;
        }

        private void OnLoadProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            OnLoadProgressChanged(e);
        }

        /// <summary>
        /// Re-raises load progress from the content load task as this task's LoadProgressChanged
        /// event, with this task as the sender.
        /// </summary>
        protected virtual void OnLoadProgressChanged(System.ComponentModel.ProgressChangedEventArgs e)
        {
            ProgressChangedEventHandler eventHandler = LoadProgressChanged;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        /// <summary>
        /// Logs the final counts and sizes unless the task was cancelled and is still in the None
        /// state. It flushes the log before the base completion notifies listeners.
        /// </summary>
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            if (!IsCancelledAndStateNone)
            {
                // The failed count and size are derived as total minus succeeded. Duplicates are
                // reported separately.
                Loger.Trace(string.Format("Transfer {0} completed, totalCount:{1}, totalSize:{2}, succeededCount:{3}, succeededSize:{4}, failuredCount:{5}, failuredSize:{6}, dupicatedCount:{7}, with time:{8}",
                    CompletedStatus, TotalTransferCount, TotalTransferSize.ToBinaryBytesString(), TotalSucceededCount, TotalSucceededSize.ToBinaryBytesString(), 
                    TotalTransferCount - TotalSucceededCount, (TotalTransferSize - TotalSucceededSize).ToBinaryBytesString(),
                    TotalDuplicatedCount,
                    WorkingTime));
            }
            Loger.Flush();
            base.OnCompleted(e);

            // On Android with a local destination connection, both devices are reset after
            // completion. A destination without reset support is disconnected instead.
            if (OSUtils.IsAndroid)
            {
                IAndroidDeviceConnection connection = destDevice.Connection as IAndroidDeviceConnection;
                if (connection != null && connection.IsLocalConnection)
                {
                    var sourceDeviceReset = sourceDevice as IMobileResetSync;
                    if (sourceDeviceReset != null)
                    {
                        sourceDeviceReset.Reset();
                    }
                    var destDeviceReset = destDevice as IMobileResetSync;
                    if (destDeviceReset != null)
                    {
                        destDeviceReset.Reset();
                    }
                    else
                    {
                        destDevice.Connection.DisConnect(null, null);
                    }
                }
            }
           
        }

        /// <summary>
        /// 优化并行传输,归类为多文件传输
        /// </summary>
        protected override bool DoParallelExecuteTasks(int maxParallelism)
        {
            // Builds a queue of work units in which related subtasks share one MultiAsyncTask.
            // Each group then runs its members one after another inside a single parallel worker.
            bool succeeded = true;

            int taskCount = Tasks.Count;
            // Leaves 0.01 of the remaining weight unassigned. For example, a RemainWeight of 0.8
            // gives 0.79, and a RemainWeight below 0.01 gives 0.
            double allRemainWeight = Math.Max(0, RemainWeight - 0.01);
            Queue<IAsyncTask> queue = new Queue<IAsyncTask>();
            MultiAsyncTask appsMergeTask = null;
            MultiAsyncTask mediaMergeTask = null;
            IContentTransferTask soundTask = null;
            foreach (IContentTransferTask task in Tasks)
            {
                // Every subtask with any app-file bit joins one shared group, which is queued at
                // the point where the first such subtask is found.
                if ((task.ContentType & TransferContentType.AllAppFiles) != 0)
                {
                    if (appsMergeTask == null)
                    {
                        appsMergeTask = new MultiAsyncTask();
                        queue.Enqueue(appsMergeTask);
                    }
                    appsMergeTask.Add(task);
                }
                else if ((task.ContentType & TransferContentType.AllMedia) == task.ContentType)
                {
                    // A subtask whose content type lies entirely within the media flags joins the
                    // single media group.
                    CheckAddMediaTask(queue, ref mediaMergeTask, task);
                }
                else if ((task.ContentType & TransferContentType.SoundSetting) == TransferContentType.SoundSetting)
                {
                    // sound setting goes last
                    soundTask = task;
                }
                else
                {
                    queue.Enqueue(task);
                }
            }
            // The sound-setting subtask is appended to the media group after all media subtasks.
            // It creates that group if there was none.
            if (soundTask != null)
            {
                CheckAddMediaTask(queue, ref mediaMergeTask, soundTask);
            }

            // With only one work unit, there is nothing to parallelize, and all of Tasks runs
            // serially.
            if (queue.Count == 1)
            {
                succeeded &= DoSerialExecuteTasks();
            }
            else
            {
                // Weights are computed per subtask, not per group, so a grouped subtask gets the
                // same share it would have when run alone.
                var parallelTask = ParallelTask.ForEach(queue, maxParallelism, task =>
                {
                    IMultiAsyncTask multiExecutTask = task as IMultiAsyncTask;
                    // Plain content subtasks and anything that is not a multi-task run directly.
                    // Group members run in order within the same worker.
                    if (task is IContentTransferTask || multiExecutTask == null)
                    {
                        double weight = GetItemWeight(task, taskCount, allRemainWeight);
                        bool result = DoExecuteTask(task, weight);
                        // succeeded is shared by parallel workers and updated without a lock.
                        succeeded &= result;
                    }
                    else
                    {
                        foreach (var subTask in multiExecutTask.Tasks)
                        {
                            double weight = GetItemWeight(subTask, taskCount, allRemainWeight);
                            bool result = DoExecuteTask(subTask, weight);
                            succeeded &= result;
                        }
                    }
                });
                ExecuteTask(parallelTask, 0);
            }

            return succeeded;
        }

        /// <summary>
        /// Lazily creates the media group and enqueues it on first use, so the group keeps the
        /// queue position of its first member.
        /// </summary>
        private void CheckAddMediaTask(Queue<IAsyncTask> queue, ref MultiAsyncTask mediaMergeTask, IContentTransferTask task)
        {
            if (mediaMergeTask == null)
            {
                mediaMergeTask = new MultiAsyncTask();
                queue.Enqueue(mediaMergeTask);
            }
            mediaMergeTask.Tasks.Add(task);
        }

        /// <summary>
        /// Uses the estimate-based fraction when every subtask had a known estimate and this task
        /// has an entry. Example: an entry of 0.25 with a totalWeight of 0.79 gives 0.1975.
        /// Otherwise, for example for a merge group, it falls back to the base weighting.
        /// </summary>
        public override double GetItemWeight(IAsyncTask task, int taskCount, double totalWeight)
        {
            double weight;
            if (totalEstimateRemainingTime != TimeSpan.MaxValue && itemWeightDict.TryGetValue(task, out weight))
            {
                return weight * totalWeight;
            }
            return base.GetItemWeight(task, taskCount, totalWeight);
        }

        /// <summary>
        /// Called after a successful load. It turns per-subtask time estimates into relative
        /// progress weights, then reports zero progress and logs the overall estimate.
        /// </summary>
        private void InitEstimates()
        {
            TimeSpan espTime = TimeSpan.Zero;
            // Sums the subtask estimates. The first unknown estimate (MaxValue) makes the total
            // unknown and stops the loop, so EstimatingInit is not called on the subtasks after
            // it.
            foreach (IContentTransferTask task in Tasks)
            {
                task.EstimatingInit();
                TimeSpan sub = task.EstimatingRemainingTime();
                Loger.Trace(string.Format("Transfer {0} estimating remaining time:{1}", task.ContentType, sub < TimeSpan.MaxValue ? sub.ToString() : "unknown"));
                if (sub != TimeSpan.MaxValue)
                {     
                    espTime += sub;
                }
                else
                {
                    espTime = TimeSpan.MaxValue;
                    break;
                }
            }
            // Weights are assigned only for a known, positive total. With a zero total or an
            // unknown total, itemWeightDict stays as it was.
            if (espTime > TimeSpan.Zero && espTime != TimeSpan.MaxValue)
            {
                double totalSeconds = espTime.TotalSeconds;
                foreach (IContentTransferTask task in Tasks)
                {
                    TimeSpan sub = task.EstimatingRemainingTime();
                    if (sub != TimeSpan.MaxValue)
                    {
                        // Example: estimates of 10 s and 90 s give 0.1 and 0.9. A 0 s subtask
                        // still gets the 0.01 floor, so the weights can add up to slightly more
                        // than 1.
                        double weight = Math.Max(0.01, sub.TotalSeconds / totalSeconds);
                        itemWeightDict[task] = weight;
                    }
                }
            }
            // Stored after the weights are written, because GetItemWeight checks this value before
            // reading itemWeightDict.
            totalEstimateRemainingTime = espTime;
            OnProgress(0);
            espTime = this.EstimatingRemainingTime();
            Loger.Trace(string.Format("Transfer estimating remaining time:{0}", espTime < TimeSpan.MaxValue ? espTime.ToString() : "unknown"));
        }

        public override TimeSpan EstimatingRemainingTime()
        {
            return EstimatingRemainingTime(TransferContentType.All);
        }

        /// <summary>
        /// Estimates the remaining time over the unfinished subtasks that match choosedTypes. Any
        /// unknown estimate makes the whole result TimeSpan.MaxValue, and zero or negative
        /// estimates are skipped.
        /// </summary>
        public TimeSpan EstimatingRemainingTime(TransferContentType choosedTypes)
        {
            TimeSpan result = TimeSpan.FromSeconds(0);
            // With parallel transfer and more than one subtask, the estimates are combined by the
            // helper using at most five lanes, rather than simply added.
            if (ParallelTransfer && Tasks.Count > 1)
            {
                ParallelTaskTimeHelper helper = new ParallelTaskTimeHelper(Math.Min(5, BaseConfig.Instance.Transfer.MultiTypeParallelism));
                foreach (IContentTransferTask task in Tasks)
                {
                    if (!task.IsCompleted)
                    {
                        if(choosedTypes == TransferContentType.All || (task.ContentType & choosedTypes) != 0)
                        {
                            var sub = task.EstimatingRemainingTime();
                            if (sub == TimeSpan.MaxValue)
                            {
                                return TimeSpan.MaxValue;
                            }
                            if (sub > TimeSpan.Zero)
                            {
                                helper.AddTask(sub);
                            }
                        }
                    }
                }
                result = helper.FinalTotalTaskTime;
            }
            else
            {
                // Serial case: the estimates are added. Example: 20 s and 40 s remaining give 60
                // s.
                foreach (IContentTransferTask task in Tasks)
                {
                    if (!task.IsCompleted)
                    {
                        if(choosedTypes == TransferContentType.All || (task.ContentType & choosedTypes) != 0)
                        {
                            var sub = task.EstimatingRemainingTime();
                            if (sub == TimeSpan.MaxValue)
                            {
                                return TimeSpan.MaxValue;
                            }
                            if (sub > TimeSpan.Zero)
                            {
                                result += sub;
                            }
                        }
                    }
                }
            }

            return result;
        }

        protected override void OnProgress(System.ComponentModel.ProgressChangedEventArgs e)
        {
            base.OnProgress(e);
        }

        /// <summary>
        /// Before a subtask starts, a one-time backup-mode load over all subtasks runs if this
        /// subtask can load, its source supports file loading, and it has not loaded yet.
        /// </summary>
        protected override void PreExecuteTask(IAsyncTask subTask)
        {
            base.PreExecuteTask(subTask);
            if (!hasBackuped)
            {
                // The flag is set inside the lock before the load runs, so concurrent workers that
                // enter the lock afterwards do not start a second load.
                lock (base.SyncRoot)
                {
                    IContentTransferTask transferSubtask = subTask as IContentTransferTask;
                    if (transferSubtask != null && transferSubtask.CanLoad() 
                        && transferSubtask.SourceContentManager.HaveLoadWays(MobileResLoadWays.File)
                        && !transferSubtask.HasLoaded)
                    {
                        hasBackuped = true;
                        var contentLoadTask = LoadContent(ExpectTaskState.Waiting, SyncLoadKind.Slient, TransferLoadContentMode.BackupContent,
                            MobileResLoadWay.None, null, null);            
                        ExecuteTask(contentLoadTask, 0.0);
                    }
                }            
            }
        }

        /// <summary>
        /// True when every bit of contentType was requested and no existing subtask overlaps any of
        /// its bits. This keeps InitTasks from adding two subtasks for the same content.
        /// </summary>
        private bool NeedAddContentTask(TransferContentType contentType)
        {
            return (contents & contentType) == contentType && !Contains(contentType);
        }

        /// <summary>
        /// Matches on any overlapping bit. For example, asking about a combined flag returns true
        /// if a subtask covers just one part of it.
        /// </summary>
        public bool Contains(TransferContentType contentType)
        {
            foreach (var task in Tasks)
            {
                var contentTask = task as IContentTransferTask;
                if (contentTask != null && (contentTask.ContentType & contentType) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stricter than Contains: a subtask must cover every bit of contentType. The first match
        /// in Tasks order is returned, or null if there is none.
        /// </summary>
        public IContentTransferTask GetContentTask(TransferContentType contentType)
        {
            foreach (var task in Tasks)
            {
                var contentTask = task as IContentTransferTask;
                if (contentTask != null && (contentTask.ContentType & contentType) == contentType)
                {
                    return contentTask;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every subtask that overlaps any bit of contentType, in Tasks order. The result
        /// is empty when nothing matches.
        /// </summary>
        private ICollection<IContentTransferTask> GetContentTasks(TransferContentType contentType)
        {
            List<IContentTransferTask> result = new List<IContentTransferTask>();
            foreach (var task in Tasks)
            {
                var contentTask = task as IContentTransferTask;
                if (contentTask != null && (contentTask.ContentType & contentType) != 0)
                {
                    result.Add(contentTask);
                }
            }
            return result;
        }

        /// <summary>
        /// Starts a load over all subtasks with the given kind, mode and way. OnLoadCompleted is
        /// combined first, so estimates are initialized before the caller's completion handler
        /// runs.
        /// </summary>
        public IAsyncTask LoadContent(ExpectTaskState expectState, SyncLoadKind loadKind, TransferLoadContentMode loadMode,
            MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            IAsyncTask task = new MobileDeviceLoadTask(sourceDevice, destDevice, Tasks, loadKind, loadMode, loadWay,
                new SyncCompletedHandler(OnLoadCompleted) + completed, userState).Start(expectState);
            return task;
        }

        /// <summary>
        /// Only appends the given task to loadTasks.
        /// </summary>
        public void AddLoadTask(IAsyncTask loadTask)
        {
            loadTasks.Add(loadTask);
        }

        /// <summary>
        /// 预估所有加载任务大小
        /// </summary>
        private void OnLoadCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Counts and sizes are logged only for a load that was not cancelled. A cancelled load
            // logs just its status and elapsed time.
            if (!e.Cancelled)
            {
                Loger.Trace(string.Format("Transfer load {0}, totalCount:{1}, totalSize:{2}, with time:{3}",
                    e.Status, TotalContentCount, TotalContentSize.ToBinaryBytesString(), e.ElapsedTime));
            }
            else
            {
                Loger.Trace(string.Format("Transfer load {0}, with time {1}", e.Status, e.ElapsedTime));
            }
            Loger.Flush();

            // Estimates, and with them the progress weights, are initialized only after a
            // successful load.
            if (e.IsSuccessCompleted)
            {
                InitEstimates();
            }
        }

        /// <summary>
        /// Starts clearing transfer cache files. When it completes, both devices of this transfer
        /// are reset before the caller's handler runs.
        /// </summary>
        public IAsyncTask ClearCacheFiles(ExpectTaskState expectState, TransferClearCacheFilesOptions options,
            SyncCompletedHandler completed, object userState)
        {
            return new ClearTransferCacheFilesTask(options,
                new SyncCompletedHandler(OnClearCacheFiles) + completed, userState).Start(expectState);
        }

        private void OnClearCacheFiles(object sender, SyncCompletedEventArgs e)
        {
            var sourceDeviceReset = sourceDevice as IMobileResetSync;
            if (sourceDeviceReset != null)
            {
                sourceDeviceReset.Reset();
            }
            var destDeviceReset = destDevice as IMobileResetSync;
            if (destDeviceReset != null)
            {
                destDeviceReset.Reset();
            }
        }

        /// <summary>
        /// Static variant, usable without a transfer instance. On completion it resets every
        /// resettable device known to the device manager, not just two.
        /// </summary>
        public static IAsyncTask ClearTransferCacheFiles(ExpectTaskState expectState, TransferClearCacheFilesOptions options,
          SyncCompletedHandler completed, object userState)
        {
            return new ClearTransferCacheFilesTask(options,
                new SyncCompletedHandler(OnGlobalClearCacheFiles) + completed, userState).Start(expectState);
        }

        private static void OnGlobalClearCacheFiles(object sender, SyncCompletedEventArgs e)
        {
            // The device collection is locked while it is enumerated, which blocks other users of
            // that lock during the resets.
            lock (DeviceManager.Devices.SyncRoot)
            {
                foreach (object phone in DeviceManager.Devices)
                {
                    IMobileResetSync deviceReset = phone as IMobileResetSync;
                    if (deviceReset != null)
                    {
                        deviceReset.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Assigning a different destination passes it on to every subtask. Assigning the current
        /// value does nothing.
        /// </summary>
        public override IMobileDevice DestDevice
        {
            get
            {             
                return base.DestDevice;
            }
            set
            {
                if (value != base.DestDevice)
                {        
                    base.DestDevice = value;
                    foreach (IMobileTransferTask task in Tasks)
                    {
                        task.DestDevice = value;
                    }
                }
            }
        }

        /// <summary>
        /// The union of the subtasks' content types. It can differ from Contents, for example when
        /// Photos was chosen over CameraVideos, or when one app-document subtask covers several
        /// flags.
        /// </summary>
        public TransferContentType TaskContents
        {
            get
            {
                TransferContentType result = TransferContentType.None;
                foreach (IContentTransferTask task in Tasks)
                {
                    result |= task.ContentType;
                }
                return result;
            }
        }

        /// <summary>
        /// The flags as requested at construction, unchanged by what InitTasks actually created.
        /// </summary>
        public TransferContentType Contents
        {
            get
            {
                return contents;
            }
        }

        /// <summary>
        /// This property and the totals below it are recomputed from the subtasks on every read.
        /// Only positive per-subtask values are added, so a zero or negative value never lowers a
        /// sum.
        /// </summary>
        public int TotalTransferCount
        {
            get
            {
                int result = 0;
                foreach (IContentTransferTask task in Tasks)
                {
                    int sub = task.TransferCount;
                    if (sub > 0)
                    {
                        result += sub;
                    }
                }
                return result;
            }
        }

        public long TotalTransferSize
        {
            get
            {
                long result = 0;
                foreach (IContentTransferTask task in Tasks)
                {
                    long sub = task.TransferSize;
                    if (sub > 0)
                    {
                        result += sub;
                    }
                }
                return result;
            }
        }

        public int TotalProcessedCount
        {
            get
            {
                int result = 0;
                foreach (IContentTransferTask task in Tasks)
                {
                    int sub = task.ProcessedCount;
                    if (sub > 0)
                    {
                        result += sub;
                    }
                }
                return result;
            }
        }


        public long TotalProcessedSize
        {
            get
            {
                long result = 0;
                foreach (IContentTransferTask task in Tasks)
                {
                    long sub = task.ProcessedSize;
                    if (sub > 0)
                    {
                        result += sub;
                    }
                }
                return result;
            }
        }

        public int TotalSucceededCount
        {
            get
            {
                int result = 0;
                foreach (IContentTransferTask task in Tasks)
                {
                    int sub = task.SucceededCount;
                    if (sub > 0)
                    {
                        result += sub;
                    }
                }
                return result;
            }
        }

        public long TotalSucceededSize
        {
            get
            {
                long result = 0;
                foreach (IContentTransferTask task in Tasks)
                {
                    long sub = task.SucceededSize;
                    if (sub > 0)
                    {
                        result += sub;
                    }
                }
                return result;
            }
        }

        public int TotalContentCount
        {
            get
            {
                int result = 0;
                foreach (IContentTransferTask task in Tasks)
                {
                    int sub = task.ContentCount;
                    if (sub > 0)
                    {
                        result += sub;
                    }
                }
                return result;
            }
        }

        public long TotalContentSize
        {
            get
            {
                long result = 0;
                foreach (IContentTransferTask task in Tasks)
                {
                    long sub = task.ContentSize;
                    if (sub > 0)
                    {
                        result += sub;
                    }
                }
                return result;
            }
        }

        public int TotalDuplicatedCount
        {
            get
            {
                int result = 0;
                foreach (IContentTransferTask task in Tasks)
                {
                    int sub = task.DuplicatedCount;
                    if (sub > 0)
                    {
                        result += sub;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Each assignment of a new value raises a step change named after the enum value.
        /// Reassigning the same step raises nothing.
        /// </summary>
        public DeviceTransferStep Step
        {
            get
            {
                return step;
            }
            set
            {
                if (step != value)
                {
                    step = value;
                    OnStepChanged(value.ToString(), value);
                }
            }
        }

        /// <summary>
        /// Raised with this task as the sender whenever the content load task started in OnWork
        /// reports progress.
        /// </summary>
        public event ProgressChangedEventHandler LoadProgressChanged;
    }

    #endregion
}
