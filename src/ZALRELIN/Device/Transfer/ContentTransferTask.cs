/*
 * Runs the transfer of one kind of content from a source device to a destination device as a
 * weighted multi-task job that reports progress and estimates the remaining time. OnWork goes
 * through the phases in order: check the source, check the destination, load the source content
 * and counts, prepare the destination, confirm the tasks, check free space, then hand off to the
 * subclass's Transfer. It stops advancing as soon as a step fails or CanContinue turns false. Load
 * completions come back through OnLoad/OnLoadContent and OnLoadCount, which fill contentCount and
 * contentSize from whichever statistics source answers; a successful content load also runs
 * OnDetermineTasks to fix the transfer totals. Item completions return through OnItemCompleted,
 * which updates the shared counters with Interlocked, advances weighted progress and feeds the
 * time estimate. The nested Transaction groups destination writes into batches that are committed
 * as tracked child tasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Subclasses supply Transfer and the two content managers. This base class owns the phase
    /// order, the counters, the progress weights and the time estimation shared by every content
    /// type.
    /// </summary>
    public abstract class ContentTransferTask : MultiTransferTask, IContentTransferTask, IInnerContentTransferTask
    {
        /// <summary>
        /// Raised at the end of OnLoadCount with the statistics task's arguments, after the counts
        /// and the estimate have been refreshed.
        /// </summary>
        public event SyncCompletedHandler LoadStatCompleted;
        /// <summary>
        /// Raised from OnDetermineTasks after the transfer totals are reset to -1. Handlers may set
        /// TransferItems, TransferCount or TransferSize, or add child tasks themselves.
        /// </summary>
        public event EventHandler DetermineTasks;
        /// <summary>
        /// Raised from OnConfirmTasks right after EstimatingInit, before the free-space check and
        /// before the items start.
        /// </summary>
        public event EventHandler ConfirmTasks;
        /// <summary>
        /// Carries a 0-100 load percentage. It is not raised once the task has completed.
        /// </summary>
        public event ProgressChangedEventHandler LoadProgressChanged;
        /// <summary>
        /// Raised at the end of OnLoadContent for every load completion, including cancelled and
        /// failed ones.
        /// </summary>
        public event SyncCompletedHandler LoadCompleted;

        #region Fileds
        /// <summary>
        /// Reader used when SourceContentManager is not an IMobileReadSync. CanLoad consults it
        /// before the manager, while LoadContent consults it after.
        /// </summary>
        protected IMobileReadSync sourceReadSync;
        /// <summary>
        /// First-choice statistics source in both LoadCount and LoadCountFromStat, ahead of
        /// SourceContentManager.
        /// </summary>
        protected IMobileStatistics sourceStatSync;
        /// <summary>
        /// Current phase; assign it through Step so that a step-changed notification is raised.
        /// </summary>
        protected ContentTransferStep step = ContentTransferStep.Unknown;

        /// <summary>
        /// Becomes true after any non-cancelled content load. While it is true, OnWork skips
        /// loading and a non-forced LoadCount does not fall back to a full load. A forced
        /// LoadContent clears it.
        /// </summary>
        bool hasLoaded = false;
        /// <summary>
        /// Set when a statistics completion succeeds and cleared by forced loads; this class only
        /// exposes it.
        /// </summary>
        bool hasStatLoaded = false;
        /// <summary>
        /// Set when the prepare-save completion arrives, whatever its status, so OnWork does not
        /// prepare again. Nothing in this class resets it.
        /// </summary>
        bool hasPrepareSave = false;

        /// <summary>
        /// Mirrors the open Transaction's state after BeginTransaction; Commit clears it.
        /// </summary>
        protected bool inTransaction = false;

        /// <summary>
        /// -1 means unknown. OnDetermineTasks turns unknown content totals into 0.
        /// </summary>
        protected int contentCount = -1;
        protected long contentSize = -1;
        /// <summary>
        /// Totals of what will actually be moved. They stay -1 until OnDetermineTasks runs, then
        /// default to the content totals unless handlers set them.
        /// </summary>
        protected int transferCount = -1;
        protected long transferSize = -1;

        /// <summary>
        /// Summed from item completions with Interlocked. OnCompleted may fill processedSize with
        /// transferSize when no item reported a size.
        /// </summary>
        protected long processedSize = 0;
        protected int processedCount = 0;

        /// <summary>
        /// Grows only from the sizes of successful item tasks, or is set to the whole transferSize
        /// in OnCompleted when nothing was reported.
        /// </summary>
        protected long succeededSize = 0;

        /// <summary>
        /// Local failure count. FailuredCount returns it only when there are no child tasks.
        /// </summary>
        protected int failuredCount = 0;
        /// <summary>
        /// Only logged and exposed here.
        /// </summary>
        protected int duplicatedCount = 0;
        /// <summary>
        /// Appears here only in the prepare-save trace line.
        /// </summary>
        protected int destExitCount = 0;

        /// <summary>
        /// itemWeight is transferWeight divided by transferCount and is set in OnWork just before
        /// Transfer.
        /// </summary>
        protected double itemWeight = 0;
        /// <summary>
        /// Remaining progress weight at the start of the item phase. OnItemCompleted spreads it
        /// over the items through GetItemWeight.
        /// </summary>
        protected double transferWeight = 0;

        /// <summary>
        /// May be null. Replacing it through TransferItems marks transferItemsChanged.
        /// </summary>
        protected ICollection transferItems;

        protected TransferContentType contentType = TransferContentType.Unknow;
        /// <summary>
        /// Way recorded by the last LoadContent call; 0 means that no way bits were requested.
        /// </summary>
        protected MobileResLoadWay loadWay = 0;

        /// <summary>
        /// Starts at -1 so the first percentage, including 0, always differs from it and is raised.
        /// </summary>
        double lastLoadPercent = -1;

        /// <summary>
        /// Capability flag checked against both devices in CanLoad, CanSave and SupportTransfer; it
        /// is 0 for content types that have no mapping.
        /// </summary>
        protected DeviceCapacitabilities itemCapacitab;

        /// <summary>
        /// Transaction opened by BeginTransaction; Commit clears it.
        /// </summary>
        Transaction transaction;

        /// <summary>
        /// Running load or statistics task. Completion handlers set it back to null, and LoadTask
        /// exposes it.
        /// </summary>
        IAsyncTask loadTask;
        /// <summary>
        /// Reset just before DetermineTasks handlers run, so OnDetermineTasks sees only the changes
        /// those handlers made.
        /// </summary>
        bool transferItemsChanged = false;
        /// <summary>
        /// Remaining weight at the moment loading began; OnProgress measures load progress against
        /// it.
        /// </summary>
        double loadRemainWeight;
        /// <summary>
        /// Size of the load slice, 0.1 during loading and 0 afterwards. Any value above 0 turns on
        /// load-percentage reporting in OnProgress.
        /// </summary>
        double loadWeight;

        private const double DefaultFileSampleSpeed = 1048576;

        #endregion

        #region member

        /// <summary>
        /// Count estimates by number of items, and Size estimates by bytes. Size mode also makes
        /// GetItemWeight proportional to item size.
        /// </summary>
        protected ContentEstimatingMode estimatingMode = ContentEstimatingMode.Count;
        /// <summary>
        /// Raised for every item completion, cancelled ones included, after the counters and
        /// progress have been updated.
        /// </summary>
        public event SyncCompletedHandler ItemCompleted;
        /// <summary>
        /// A handler that sets Handled forbids batch saving; see CanBatchSave.
        /// </summary>
        internal event HandledEventHandler BatchSaving;
        /// <summary>
        /// Raised before a new Transaction is created and begun.
        /// </summary>
        internal event EventHandler BeginingTransaction;
        /// <summary>
        /// Raised after Commit, whatever the commit's result.
        /// </summary>
        internal event EventHandler CommitedTransaction;

        /// <summary>
        /// transferItems may be null. When DetermineTasks has handlers, a null list still leads
        /// OnDetermineTasks to call InitTasks as long as no tasks exist.
        /// </summary>
        public ContentTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferContentType contentType, TransferOptions options, SyncCompletedHandler completed, object userState
        )
            : base(sourceDevice, destDevice, options, completed, userState)
        {
            this.CompleteProgress = true;

            this.contentType = contentType;
            this.options = options;
            this.transferItems = transferItems;

            // Estimated file speed is the slower of the source read rate and destination write
            // rate; without both devices it stays at DefaultFileSampleSpeed (1 MiB/s).
            if (sourceDevice != null && destDevice != null)
                this.fileSampleSpeed = Math.Min(sourceDevice.Connection.ReadTransferRate, destDevice.Connection.WriteTransferRate);

            // The capability follows the content type passed in; see GetItemCapacitabilities.
            itemCapacitab = GetItemCapacitabilities(contentType);
        } 

        /// <summary>
        /// Maps a content type to its capability flag, and several types share one flag. For
        /// example, CameraVideos, CameraPhotos and Photos all give PhotoRes, and AppPhotos,
        /// AppVideos and AppDocuments all give AppPIMRes.
        /// </summary>
        private static DeviceCapacitabilities GetItemCapacitabilities(TransferContentType contentType)
        {
            DeviceCapacitabilities cap;
            switch (contentType)
            {
                case TransferContentType.Contacts: cap = DeviceCapacitabilities.ContactRes; break;
                case TransferContentType.Messages: cap = DeviceCapacitabilities.MessageRes; break;
                case TransferContentType.CallLogs: cap = DeviceCapacitabilities.CallLogRes; break;
                case TransferContentType.Calendar: cap = DeviceCapacitabilities.CalendarRes; break;
                case TransferContentType.Reminders: cap = DeviceCapacitabilities.ReminderRes; break;
                case TransferContentType.CameraPhotos:
                case TransferContentType.CameraVideos:
                case TransferContentType.Photos: cap = DeviceCapacitabilities.PhotoRes; break;
                case TransferContentType.Music: cap = DeviceCapacitabilities.MusicRes; break;
                case TransferContentType.Videos: cap = DeviceCapacitabilities.VideoRes; break;
                case TransferContentType.Apps: cap = DeviceCapacitabilities.AppRes; break;
                case TransferContentType.AppData: cap = DeviceCapacitabilities.AppDataRes; break;
                case TransferContentType.Ringtones: cap = DeviceCapacitabilities.RingtoneRes; break;
                case TransferContentType.Recordings: cap = DeviceCapacitabilities.RecordingRes; break;
                case TransferContentType.Voicemail: cap = DeviceCapacitabilities.VoicemailRes; break;
                case TransferContentType.BrowserMark: cap = DeviceCapacitabilities.BrowserMarkRes; break;
                case TransferContentType.BrowserHistory: cap = DeviceCapacitabilities.BrowserHistoryRes; break;
                case TransferContentType.Notes: cap = DeviceCapacitabilities.NoteRes; break;
                case TransferContentType.AppPhotos:
                case TransferContentType.AppVideos:
                case TransferContentType.AppDocuments: cap = DeviceCapacitabilities.AppPIMRes; break;
                case TransferContentType.BlockedList: cap = DeviceCapacitabilities.BlockedRes; break;
                case TransferContentType.AlarmClock: cap = DeviceCapacitabilities.AlarmClockRes; break;
                case TransferContentType.AppList: cap = DeviceCapacitabilities.AppListRes; break;
                case TransferContentType.Wallpaper: cap = DeviceCapacitabilities.WallpaperRes; break;
                case TransferContentType.SoundSetting: cap = DeviceCapacitabilities.SoundSettingRes; break;
                // Unknow and any type not listed get no capability bits.
                default: cap = 0; break;
            }
            return cap;
        }
        #endregion

        #region abstract

        /// <summary>
        /// Moves the items. OnWork calls it only after item weights are set and OnItemCompleted is
        /// attached to every child task, and ANDs its result into the overall outcome.
        /// </summary>
        protected abstract bool Transfer();
        /// <summary>
        /// Default source for reading, statistics and prepare-load checks.
        /// </summary>
        public abstract IMobileResManager SourceContentManager { get; }
        /// <summary>
        /// Default target for writing, prepare-save and cleanup; DestWriteSync is derived from it
        /// unless overridden.
        /// </summary>
        public abstract IMobileResManager DestContentManager { get; }

        #endregion

        #region event

        /// <summary>
        /// Assigns the field directly rather than going through FileSampleSpeed, so a device change
        /// updates the speed without rebuilding the estimate.
        /// </summary>
        protected override void OnDestDeviceChanged(EventArgs e)
        {
            if (this.sourceDevice != null && this.destDevice != null)
                this.fileSampleSpeed = Math.Min(this.sourceDevice.Connection.ReadTransferRate, this.destDevice.Connection.WriteTransferRate);

            base.OnDestDeviceChanged(e);
        }
        #endregion
        #region override

        /// <summary>
        /// By default it creates no child tasks; subclasses build them from transferItems.
        /// OnDetermineTasks calls it.
        /// </summary>
        protected virtual void InitTasks()
        {
        }

        #endregion

        #region Load

        #region LoadCount
        /// <summary>
        /// Runs the count load as a child step with the given weight. It returns true when there is
        /// nothing to run.
        /// </summary>
        public bool LoadCount(SyncLoadKind loadKind, MobileResLoadWay loadWay, double weight)
        {
            bool ok = true;
            IAsyncTask task = LoadCount(loadKind, loadWay, null, null);
            if (task != null)
            {
                ok = this.ExecuteTask(task, weight);
            }
            return ok;
        }
        /// <summary>
        /// Statistics sources are tried in the order sourceStatSync, SourceContentManager,
        /// sourceReadSync.
        /// </summary>
        public virtual IAsyncTask LoadCount(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            IAsyncTask loadTask = null;
            IMobileStatistics statSync = sourceStatSync;

            if (statSync == null)
                statSync = this.SourceContentManager as IMobileStatistics;

            if (statSync == null)
                statSync = sourceReadSync as IMobileStatistics;

            // OnLoadCount is placed ahead of the caller's handler so counts and estimating are
            // updated before the caller is notified.
            loadTask = LoadCount(statSync, loadKind, loadWay, new SyncCompletedHandler(OnLoadCount) + completed, userState);
            // When no statistics source yields a task, a full content load supplies the counts
            // instead, unless content is already loaded and the load is not forced.
            if (loadTask == null)
            {
                // A Once load after a completed content load returns null, which the synchronous
                // overload treats as success.
                if(!hasLoaded || loadKind == SyncLoadKind.Force)
                    loadTask = LoadContent(loadKind, loadWay, completed, userState);
            }

            return loadTask;
        }
        /// <summary>
        /// Returns null when statSync is null, and it replaces this.loadTask with null in that case
        /// too.
        /// </summary>
        protected virtual IAsyncTask LoadCount(IMobileStatistics statSync, SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            IAsyncTask loadTask = null;

            if (statSync != null)
            {
                // Ways listed in DisableLoadWays are stripped from the requested way before it
                // reaches the statistics source.
                loadWay = loadWay & (MobileResLoadWay)~(int)disableLoadWays;

                if(loadKind == SyncLoadKind.Force)
                    hasStatLoaded = false;

                // Only way-aware statistics sources receive loadWay; the plain LoadStat call drops
                // it.
                IMobileWayStatistics statWaySync = statSync as IMobileWayStatistics;
                if (statWaySync != null)
                {
                    loadTask = statWaySync.LoadStat(loadKind, loadWay, completed, userState);
                }
                else
                {
                    loadTask = statSync.LoadStat(loadKind, completed, userState);
                }
            }
            this.loadTask = loadTask;
            return loadTask;
        }

        /// <summary>
        /// Runs only on success. It reads StatItem from the first statistics source found, with the
        /// sender tried third, so a failed completion leaves the previous counts in place.
        /// </summary>
        protected void LoadCountFromStat(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                hasStatLoaded = true;

                IMobileStatistics statSync = this.sourceStatSync;
                if (statSync == null)
                {
                    statSync = this.SourceContentManager as IMobileStatistics;
                }
                if (statSync == null)
                {
                    statSync = sender as IMobileStatistics;
                }
                if (statSync == null)
                {
                    statSync = sourceReadSync as IMobileStatistics;
                }
                if (statSync != null)
                {
                    this.contentCount = statSync.StatItem.Count;
                    this.contentSize = statSync.StatItem.Size;
                }
            }
        }
        /// <summary>
        /// Order matters here: the task is cleared, then counts are read, then the estimate is
        /// rebuilt, then listeners are told.
        /// </summary>
        protected virtual void OnLoadCount(object sender, SyncCompletedEventArgs e)
        {
            this.loadTask = null;

            this.LoadCountFromStat(sender, e);

            if (this.EstimateRemaining)
            {
                EstimatingInit();
            }

            if (LoadStatCompleted != null)
                LoadStatCompleted(this, e);
        }
        #endregion

        #region LoadContent
        /// <summary>
        /// Handles the completion of every content load, whether started by LoadContent or reached
        /// as the fallback from LoadCount.
        /// </summary>
        protected virtual void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            this.loadTask = null;

            // If no count arrived through statistics, try to read it now from whichever statistics
            // source is available, including the sender.
            if (contentCount <= 0)
            {
                this.LoadCountFromStat(sender, e);
            }
            if (e.IsSuccessCompleted)
            {
                hasLoaded = true;

                // Only a successful load fixes the transfer totals; a failed one leaves them as
                // they were.
                this.OnDetermineTasks(EventArgs.Empty);

                if(this.EstimateRemaining)
                {
                    this.EstimatingInit();
                }
            }
            // hasLoaded and the Loaded step are set on any non-cancelled completion, including
            // failure, so a failed load is not retried by OnWork.
            if (!e.Cancelled)
            {
                hasLoaded = true;
                Loger.Trace(string.Format("Transfer load {0} {1}, count:{2}, size:{3}",
                    this.ContentType, e.Status,this.ContentCount, this.ContentSize.ToBinaryBytesString())
                    );
                this.Step = ContentTransferStep.Loaded;
            }

            if (LoadCompleted != null)
                LoadCompleted(this, e);
        }
        /// <summary>
        /// Prefers SourceContentManager as the reader and falls back to sourceReadSync; it returns
        /// null when neither exists.
        /// </summary>
        public IAsyncTask LoadContent(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            IMobileReadSync readSync = this.SourceContentManager as IMobileReadSync;

            if(readSync == null)
                readSync = this.sourceReadSync;

            IAsyncTask loadTask = LoadContent(readSync, loadKind, loadWay, completed, userState);
            return loadTask;
        }
        /// <summary>
        /// Step moves to LoadingSource even when there is no reader and the method returns null.
        /// </summary>
        protected virtual IAsyncTask LoadContent(IMobileReadSync readSync, SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            this.Step = ContentTransferStep.LoadingSource;
            
            IAsyncTask loadTask = null;
            if (readSync != null)
            {
                // For example, asking for ways A|B while B is disabled sends only A.
                loadWay = loadWay & (MobileResLoadWay)~(int)disableLoadWays;

                if (loadKind == SyncLoadKind.Force)
                {
                    hasLoaded = false;
                    hasStatLoaded = false;
                }
                // While a non-forced load is already syncing, the running load keeps its way and
                // the recorded loadWay is left alone.
                if (loadKind == SyncLoadKind.Force || readSync.SyncState != SyncState.Syncing)
                {
                    this.loadWay = loadWay;
                }

                // If the chosen reader cannot take a load way, the other of SourceContentManager
                // and sourceReadSync is tried for a way-aware load.
                IMobileWayReadSync readWaySync = readSync as IMobileWayReadSync;
                if (readWaySync == null)
                {
                    if (readSync == this.SourceContentManager)
                    {
                        readWaySync = this.sourceReadSync as IMobileWayReadSync;
                    }
                    else
                    {
                        readWaySync = this.SourceContentManager as IMobileWayReadSync;
                    }
                }

                if (readWaySync != null)
                    loadTask = readWaySync.Load(loadKind, loadWay, new SyncCompletedHandler(OnLoad) + completed, userState);
                else
                    loadTask = readSync.Load(loadKind, new SyncCompletedHandler(OnLoad) + completed, userState);

                if (loadTask != null)
                {
                    // Raw load progress from the task is passed straight to LoadProgressChanged.
                    loadTask.ProgressChanged += new ProgressChangedEventHandler(OnLoadProgressChanged);
                }
            }
            this.loadTask = loadTask;

            return loadTask;
        }

        /// <summary>
        /// Routes load completions to the virtual OnLoadContent so subclasses can override it.
        /// </summary>
        void OnLoad(object sender, SyncCompletedEventArgs e)
        {
            OnLoadContent(sender, e);
        }
        /// <summary>
        /// Returns false when the source has no reader; in that case ErrorText is picked from the
        /// devices' connection modes.
        /// </summary>
        public bool LoadContent(SyncLoadKind loadKind, MobileResLoadWay loadWay, double weight)
        {
            bool ok = false;
            IAsyncTask task = LoadContent(loadKind, loadWay, null, null);
            if (task != null)
            {
                ok = this.ExecuteTask(task, weight);
            }
            else
            {
                // The source has no reader of this content: the text the statistics row shows
                // for content that can't be copied.
                if (this.destDevice != null && this.destDevice.Connection.Mode == DeviceConnectionMode.Bkup)
                    this.ErrorText = DORLAVIO.Localization.ML.GetText("INF_Backup_NotSupportCopy", "This type of data cannot be backed up to the computer yet.");
                else if (this.sourceDevice != null && this.sourceDevice.Connection.Mode == DeviceConnectionMode.Res)
                    this.ErrorText = DORLAVIO.Localization.ML.GetText("INF_Restore_NotSupportCopy", "This type of data cannot be restored to the target phone yet.");
                else
                    this.ErrorText = DORLAVIO.Localization.ML.GetText("INF_PhoneTransferMain_NotSupportCopy", "Not supported!");
            }
            return ok;
        }
        #endregion

        #endregion

        #region CheckSpace
        /// <summary>
        /// Storage info is reloaded as a tracked task so it can be cancelled with the transfer.
        /// </summary>
        protected long GetDestStorageAvailable(SyncLoadKind loadKind, StoreMedium medium, double weight)
        {
            // -1 is returned when no storage is reported for the medium.
            long available = -1;
            curTask = destDevice.StorageInfos.Load(loadKind);
            this.ExecuteTask(curTask, weight);
            curTask = null;
            IStorageSpaceInfo storage = destDevice.StorageInfos.GetStorage(medium);
            if (storage != null)
                available = storage.Available;
            return available;
        }
        /// <summary>
        /// Example: need 2 GB with 1.5 GB available gives false. When the storage is unknown,
        /// available is -1 and the check fails whenever transferSize is positive.
        /// </summary>
        public virtual bool CheckSpace(double weight)
        {
            // With no known transfer size, space is not checked and the check passes.
            if (this.transferSize > 0)
            {
                long available = GetDestStorageAvailable(SyncLoadKind.Force, StoreMedium.Device, weight);

                Loger.Warn(string.Format("CheckSpace, need:{0}, available:{1}",
                    this.transferSize.ToBinaryBytesString(), available.ToBinaryBytesString()));

                return available >= transferSize;
            }
            return true;
        }

        #endregion

        #region check and prepare Load/Save

        /// <summary>
        /// Wraps the check in a new AsyncTask with weight 1 and starts it in the expected state.
        /// </summary>
        public IAsyncTask CheckLoad(ExpectTaskState expectState, bool beforeAll, PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask<double, bool, PurposeOfPrepareLoad>(string.Empty, CheckLoad, 1, beforeAll, purpose, 
                completed, userState
                ).Start(expectState);
        }
        /// <summary>
        /// Returns true when the source manager has no prepare-load interface or offers no task to
        /// run.
        /// </summary>
        protected virtual bool CheckLoad(AsyncTask parentTask, double weight, bool beforeAll, PurposeOfPrepareLoad purpose)
        {
            this.Step = ContentTransferStep.CheckingSource;

            bool ok = true;

            IMobilePrepareLoadSync loadSync = this.SourceContentManager as IMobilePrepareLoadSync;
            if (loadSync != null)
            {
                IAsyncTask task = loadSync.CheckLoad(purpose, null, null);
                if (task != null)
                {
                    ok = parentTask.ExecuteTask(task, weight);
                }
            }

            return ok;
        }

        /// <summary>
        /// Wraps CheckSave in a new AsyncTask with weight 1 and starts it in the expected state.
        /// </summary>
        public IAsyncTask CheckSave(ExpectTaskState expectState, bool beforeAll, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask<double, bool>(string.Empty, CheckSave, 1, beforeAll,
                completed, userState
                ).Start(expectState);
        }

        #region support Transfer
        /// <summary>
        /// True only when the source device is compatible with the capability and a reader reports
        /// the Read bit. sourceReadSync is preferred over the manager.
        /// </summary>
        public virtual bool CanLoad()
        {
            bool can = false;
            if (sourceDevice != null && DeviceConnectionHelper.IsCompatible(this.sourceDevice, this.itemCapacitab))
            {
                IMobileReadSync sync = this.sourceReadSync;

                if (sync == null)
                    sync = this.SourceContentManager as IMobileReadSync;

                // Only the Read bit matters; any other support bits are ignored.
                can = sync != null && (sync.SyncSupports & MobileSyncSupports.Read) == MobileSyncSupports.Read;
            }
            return can;
        }
        /// <summary>
        /// A destination without a write-capable sync is treated as able to save once the device is
        /// compatible.
        /// </summary>
        public virtual bool CanSave()
        {

            bool can = false;
            if (destDevice != null && DeviceConnectionHelper.IsCompatible(this.destDevice, this.itemCapacitab))
            {
                can = true;
                IMobileReadSync sync = this.DestWriteSync;

                if (sync == null)
                    sync = this.DestContentManager as IMobileReadSync;

                if (sync != null)
                {
                    // Example: a sync that reports Read but not Write makes CanSave false.
                    can = (sync.SyncSupports & MobileSyncSupports.Write) == MobileSyncSupports.Write;
                }
            }
            return can;
        }
        #endregion SupportTransfer

        /// <summary>
        /// The prepare-save interface is looked up on DestWriteSync first. By default that is the
        /// same object as DestContentManager, unless a subclass overrides DestWriteSync.
        /// </summary>
        protected virtual bool CheckSave(AsyncTask parentTask, double weight, bool beforeAll)
        {
            bool ok = true;

            IMobilePrepareSaveSync saveSync = this.DestWriteSync as IMobilePrepareSaveSync;
            if (saveSync == null)
            {
                saveSync = this.DestContentManager as IMobilePrepareSaveSync;
            }
            if (saveSync != null)
            {
                // Clear wins over the other options; Overwrite only when neither Merge nor
                // SkipDuplicate is set.
                PurposeOfPrepareSave purpose;
                if (this.ClearDest)
                    purpose = PurposeOfPrepareSave.Clear;
                else if (!this.Merge && !this.SkipDuplicate)
                    purpose = PurposeOfPrepareSave.Overwrite;
                else
                    purpose = PurposeOfPrepareSave.Merge;

                IAsyncTask task = saveSync.CheckSave(purpose, null, null);
                if (task != null)
                {
                    ok = parentTask.ExecuteTask(task, weight);
                }
            }

            return ok;
        }

        #region PrepareSave
        public IAsyncTask PrepareSave(ExpectTaskState expectState, bool beforeAll, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask<double, bool>(string.Empty, PrepareSave, 1, beforeAll,
                completed, userState
                ).Start(expectState);
        }
        /// <summary>
        /// Uses the same purpose mapping as CheckSave and attaches OnPrepareSave to the completion.
        /// </summary>
        protected virtual bool PrepareSave(AsyncTask parentTask, double weight, bool beforeAll)
        {
            bool ok = true;

            PurposeOfPrepareSave purpose;
            if (this.ClearDest)
                purpose = PurposeOfPrepareSave.Clear;
            else if (!this.Merge && !this.SkipDuplicate)
                purpose = PurposeOfPrepareSave.Overwrite;
            else
                purpose = PurposeOfPrepareSave.Merge;

            IAsyncTask task = PrepareSave(purpose, new SyncCompletedHandler(OnPrepareSave), null);

            if (task != null)
            {
                ok = parentTask.ExecuteTask(task, weight);
            }

            return ok;
        }
        /// <summary>
        /// Marks the destination prepared even after a failed or cancelled preparation, so OnWork
        /// will not repeat it.
        /// </summary>
        protected virtual void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            hasPrepareSave = true;
            Loger.Trace(string.Format("Transfer prepare save {0} {1}, exist count:{2}, with time:{3}",
                this.contentType, e.Status, this.destExitCount, e.ElapsedTime)
                );
        }

        /// <summary>
        /// Returns null when the destination has neither a prepare-save interface nor a reader; the
        /// caller then counts the step as successful.
        /// </summary>
        protected virtual IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            IMobilePrepareSaveSync saveSync = DestWriteSync as IMobilePrepareSaveSync;
            if (saveSync == null)
                saveSync = this.DestContentManager as IMobilePrepareSaveSync;

            if (saveSync != null)
            {
                return saveSync.PrepareSave(purpose, completed, userState);
            }
            else
            {
                // Without a prepare-save interface the destination is loaded once instead, so
                // existing items are known before writing.
                IMobileReadSync readSync = this.DestWriteSync;

                if (readSync == null)
                    readSync = this.DestContentManager as IMobileReadSync;

                if (readSync != null)
                {
                    // In this path the purpose is not passed on; Clear and Merge behave like a
                    // plain one-time load.
                    return readSync.Load(SyncLoadKind.Once, completed, userState);
                }
            }

            return null;
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Wraps Cleanup in a new AsyncTask and starts it in the expected state.
        /// </summary>
        public IAsyncTask Cleanup(ExpectTaskState expectState, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask(string.Empty, Cleanup,
                completed, userState
                ).Start(expectState);
        }

        /// <summary>
        /// Both sides are cleaned even if the first fails; results are combined with &amp;= and
        /// carry no progress weight.
        /// </summary>
        protected virtual bool Cleanup(AsyncTask parentTask)
        {
            this.Step = ContentTransferStep.Cleanup;

            bool ok = true;

            IMobilePrepareLoadSync loadSync = this.SourceContentManager as IMobilePrepareLoadSync;
            if (loadSync != null)
            {
                // The source is cleaned through its prepare-load check using the Cleanup purpose.
                IAsyncTask task = loadSync.CheckLoad(PurposeOfPrepareLoad.Cleanup, null, null);

                if (task != null)
                {
                    ok &= parentTask.ExecuteTask(task, 0);
                }
            }

            // The destination cleanup uses DestContentManager only, not DestWriteSync, and passes
            // purpose None.
            IMobilePrepareSaveSync saveSync = this.DestContentManager as IMobilePrepareSaveSync;
            if (saveSync != null)
            {
                IAsyncTask task = saveSync.CheckSave(PurposeOfPrepareSave.None, null, null);

                if (task != null)
                {
                    ok &= parentTask.ExecuteTask(task, 0);
                }
            }

            return ok;
        }
        #endregion
        #endregion

        /// <summary>
        /// Lets outside code raise a step change through this task.
        /// </summary>
        public void ReportStepChanged(IAsyncTaskStepEventArgs e)
        {
            this.OnStepChanged(e);
        }

        #region Estimating
        /// <summary>
        /// Falls back to the content totals when the transfer totals are not yet known (zero or
        /// -1).
        /// </summary>
        public virtual void EstimatingInit()
        {
            // Example: TransferSize -1 and ContentSize 300 gives size 300.
            long size = this.TransferSize;

            if (size <= 0)
                size = this.ContentSize;
            long count = this.TransferCount;

            if (count <= 0)
                count = this.ContentCount;

            switch (estimatingMode)
            {
                case ContentEstimatingMode.Count:
                    // Count mode estimates by records at RecordSampleSpeed; items with attachments
                    // add a second, size-based estimate at the file speed.
                    this.EstimatingInit((double)count, this.RecordSampleSpeed);
                    if (this.HasAttachment)
                    {
                        // The attachment estimate is replaced only when the size changed;
                        // otherwise just its speed is refreshed.
                        if (this.attachTimeEstimating == null || this.attachTimeEstimating.Total != size)
                        {
                            if (this.attachTimeEstimating != null)
                                this.RemoveEstimatingItem(this.attachTimeEstimating);

                            this.attachTimeEstimating = new TimeEstimatingItem(size, this.FileSampleSpeed, TimeSpan.FromSeconds(5));
                            this.AddEstimatingItem(this.attachTimeEstimating);
                        }
                        else if (this.attachTimeEstimating != null)
                        {
                            this.attachTimeEstimating.SampleSpeed = this.FileSampleSpeed;
                        }
                    }
                    break;
                // Size mode uses a single byte-based estimate at FileSampleSpeed and has no
                // separate attachment estimate.
                case ContentEstimatingMode.Size:
                    this.EstimatingInit((double)size, this.FileSampleSpeed, TimeSpan.FromSeconds(5));
                    break;
            }
        }

        public override TimeSpan EstimatingRemainingTime()
        {
            return base.EstimatingRemainingTime();
        }

        #endregion

        /// <summary>
        /// The base progress is applied first, so RemainWeight already reflects the weight just
        /// consumed.
        /// </summary>
        protected override void OnProgress(ProgressChangedEventArgs e)
        {
            base.OnProgress(e);

            // loadWeight is reset to 0 once loading and prepare-save finish, which stops load
            // progress events for the rest of the transfer.
            if (this.loadWeight > 0)
            {
                double remainWeight = this.RemainWeight;
                // Once no weight remains, no load percentage is raised.
                if (remainWeight > 0)
                {
                    // Example: loadRemainWeight 0.9, RemainWeight now 0.85, loadWeight 0.1 gives
                    // (0.9 - 0.85) / 0.1 * 100 = 50 percent.
                    double loadPercent = (this.loadRemainWeight - remainWeight) / this.loadWeight * 100;
                    this.OnLoadProgressChanged(loadPercent);
                }
            }
        }

        
        /// <summary>
        /// When the transfer had a size but no per-item sizes were reported, the whole size is
        /// counted as processed, and as succeeded on success.
        /// </summary>
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            if (this.transferSize > 0)
            {
                if (this.processedSize <= 0)
                    this.processedSize = this.transferSize;
                if (e.IsSuccessCompleted && this.succeededSize <= 0)
                    this.succeededSize = this.transferSize;
            }

            // The summary line is skipped when IsCancelledAndStateNone is true.
            if (!this.IsCancelledAndStateNone)
            {
                Loger.Trace(string.Format("Transfer {0} {1}, total:{2}, succeeded:{3}, size:{4}, failure:{5}, duplicate:{6}, with time {7}",
                    this.ContentType, e.Status, this.TransferCount, this.SucceededCount, this.SucceededSize.ToBinaryBytesString(), this.FailuredCount, this.duplicatedCount, this.WorkingTime)
                    );
            }
            base.OnCompleted(e);
        }

        /// <summary>
        /// Item completions reported by save syncs go through the same counting as child-task
        /// completions.
        /// </summary>
        protected void OnSaveItemCompleted(object sender, SyncItemCompletedEventArgs e)
        {
            this.OnItemCompleted(sender, e);
        }

        protected void OnItemCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Cancelled items are neither counted nor advance progress, but ItemCompleted is still
            // raised.
            if (!e.Cancelled)
            {
                if (e.IsSuccessCompleted)
                {
                    base.IncSucceededCount();
                }
                else
                {
                    IncFailuredCount();
                    // Per-item errors are logged only when there are no child tasks, to avoid one
                    // line per child failure.
                    if (this.Tasks.Count == 0)
                    {
                        Loger.Error(string.Format("Transfer {0} {1} failuredCount:{2}, errorCode:{3}, errorText:{4}",
                            this.contentType, e.Status, this.failuredCount, e.ErrorCode, e.ErrorText)
                            );
                    }
                }

                long contentSize = 0;
                // A sender that is not an item task counts with size 0.
                IContentItemTransferTask task = sender as IContentItemTransferTask;
                if (task != null)
                {
                    contentSize = task.ContentSize;
                    if (e.IsSuccessCompleted && contentSize > 0)
                        succeededSize += contentSize;
                }

                // task may be null here, so overrides of IncProcessed must accept a null item.
                IncProcessed(task, 1, contentSize);

                // Example in Size mode: transferWeight 0.8 and an item of 25 MB out of 100 MB
                // advances progress by 0.2.
                double weight = GetItemWeight(sender as IAsyncTask, this.transferCount, this.transferWeight);

                base.OnProgressIncrementWeight(weight);
            }

            SyncCompletedHandler handler = ItemCompleted;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Counters are updated first, then the estimate is advanced by count or by bytes depending
        /// on the mode.
        /// </summary>
        protected virtual void IncProcessed(IContentItemTransferTask itemTask, int count, long size)
        {
            IncProcessedCount(count);
            AddProcessedSize(size);

            // In Count mode with attachments the main estimate is by count and the attachment
            // estimate by bytes; in Size mode bytes drive it and the average speed is fed
            // back.
            if (this.estimatingMode == ContentEstimatingMode.Size || HasAttachment)
            {
                if (this.estimatingMode != ContentEstimatingMode.Size)
                {
                    if (size > 0 && this.attachTimeEstimating != null)
                        this.attachTimeEstimating.UpdateAdd(size);

                    // The count-based main estimate still advances once per item alongside the
                    // attachment bytes.
                    this.EstimatingUpdateAdd(count);
                }
                else
                {
                    if (size > 0)
                    {
                        this.EstimatingUpdateAdd(size);

                        double averageSpeed = this.EstimatingAverageSpeed;
                        if (averageSpeed > 0)
                        {
                            // The setter rebuilds the estimate whenever the measured average
                            // differs from the current speed.
                            this.FileSampleSpeed = averageSpeed;
                        }
                    }
                }
            }
            else
            {
                this.EstimatingUpdateAdd(count);
            }
        }

        #region Inc... with interlocked
        /// <summary>
        /// Counters use Interlocked because item completions may arrive on several threads.
        /// </summary>
        void IncFailuredCount()
        {
            Interlocked.Increment(ref failuredCount);
        }
        void IncFailuredCount(int value)
        {
            Interlocked.Add(ref failuredCount, value);
        }
        void IncProcessedCount(int value)
        {
            Interlocked.Add(ref processedCount, value);
        }
        void AddProcessedSize(long value)
        {
            Interlocked.Add(ref processedSize, value);
        }
        #endregion

        /// <summary>
        /// Forwards a load task's own progress events unchanged.
        /// </summary>
        protected void OnLoadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.OnLoadProgressChanged(e);
        }

        protected void OnLoadProgressChanged(double loadPercent)
        {
            // Clamped to 100 because the load steps (0.05 + 0.05) can consume slightly more than
            // the nominal slice; repeated equal percentages are suppressed so listeners see each
            // value once.
            loadPercent = Math.Min(100, loadPercent);
            if (loadPercent != lastLoadPercent)
            {
                // The task's userState travels with each load percentage.
                OnLoadProgressChanged(new CancelableProgressChangedEventArgs(loadPercent, userState));
                lastLoadPercent = loadPercent;
            }
        }

        /// <summary>
        /// Load progress is dropped once the task has completed.
        /// </summary>
        protected void OnLoadProgressChanged(ProgressChangedEventArgs e)
        {
            if (!this.IsCompleted)
            {
                ProgressChangedEventHandler handler = LoadProgressChanged;
                if (handler != null)
                    handler(this, e);
            }
        }

        /// <summary>
        /// Resets the transfer totals, lets DetermineTasks handlers choose items, then fills any
        /// totals still unset from the content totals.
        /// </summary>
        protected void OnDetermineTasks(EventArgs e)
        {
            // Totals go back to -1 so that any value handlers leave at -1 means "use the content
            // totals".
            this.Step = ContentTransferStep.DetermineTasks;
            this.transferCount = -1;
            this.transferSize = -1;
            if (this.DetermineTasks != null)
            {
                this.transferItemsChanged = false;
                this.DetermineTasks(this, e);
                // Tasks are built here only when handlers changed or left no item list and created
                // no tasks themselves.
                if ( (this.transferItemsChanged || this.transferItems == null) && this.Tasks.Count == 0)
                {
                    this.InitTasks();
                }
            }
            else
            {
                // With no DetermineTasks handlers, InitTasks always runs.
                this.InitTasks();
            }
            // Unknown (-1) counts and sizes become 0 so the transfer defaults below are never
            // negative.
            if (this.contentCount < 0)
                this.contentCount = 0;
            if (this.contentSize < 0)
                this.contentSize = 0;
            if (this.transferCount < 0)
                this.transferCount = this.contentCount;
            if (this.transferSize < 0)
                this.transferSize = this.contentSize;

            // The trace is written only when the item selection changed the count.
            if (transferCount != contentCount)
            {
                Loger.Trace(string.Format("Transfer {0} determine tasks, count:{1}, size:{2}",
                    this.ContentType, this.transferCount, this.transferSize.ToBinaryBytesString())
                    );
            }
        }

        /// <summary>
        /// Returns false immediately when a device is offline, before any step changes.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            Loger.Trace(string.Format("Transfer {0} begin",
                this.contentType)
                );

            if (!CheckDeviceOnline())
            {
                return false;
            }

            this.Step = ContentTransferStep.CheckingSource;
            // The checks carry no weight, so they consume none of the progress.
            bool ok = this.CheckLoad(this, 0, false, PurposeOfPrepareLoad.Standard);
            if (ok && CanContinue)
            {
                this.Step = ContentTransferStep.CheckingDest;
                ok &= this.CheckSave(this, 0, false);

                if (ok && CanContinue)
                {
                    this.Step = ContentTransferStep.LoadingSource;

                    // The load phase is tracked as a slice of the remaining weight:
                    // loadRemainWeight marks where it started and loadWeight (0.1) is its size, so
                    // OnProgress can turn the weight consumed since then into a 0-100 load
                    // percentage.
                    this.loadRemainWeight = RemainWeight;
                    this.loadWeight = 0.1;
                    this.OnLoadProgressChanged(0);
                    if (!hasLoaded)
                    {
                        // Way 0 requests no specific load way; this load takes 0.05 of the 0.1
                        // slice.
                        ok &= this.LoadContent(SyncLoadKind.Once, 0, 0.05);
                    }

                    if (ok && CanContinue)
                    {
                        // Weight 0. With no statistics source and content already loaded, this
                        // returns true without running anything.
                        ok &= this.LoadCount(SyncLoadKind.Once, 0, 0);

                        this.Step = ContentTransferStep.Loaded;

                        if (!hasPrepareSave)
                        {
                            this.Step = ContentTransferStep.PrepareSave;
                            // Takes the other 0.05 of the load slice.
                            ok &= this.PrepareSave(this, 0.05, false);
                        }

                        if (ok && CanContinue)
                        {
                            this.OnLoadProgressChanged(100);
                            // From here on OnProgress stops raising load percentages.
                            this.loadWeight = 0;

                            if (ok && CanContinue)
                            {
                                // Reset so the count reflects only this transfer run.
                                this.SucceededCount = 0;

                                // The estimate is rebuilt with the final totals before
                                // ConfirmTasks listeners run.
                                this.OnConfirmTasks(EventArgs.Empty);

                                this.Step = ContentTransferStep.CheckSpacing;
                                // Insufficient space does not stop the transfer here; it only
                                // raises a ConfirmTransfer step so the caller can decide.
                                if (!CheckSpace(0))
                                {
                                    this.OnStepChanging("InsufficientSpace", TaskStep.ConfirmTransfer);
                                }

                                if (ok && CanContinue)
                                {
                                    // Whatever weight remains after loading is split across items;
                                    // example: 0.8 remaining over 40 items gives 0.02 each.
                                    this.transferWeight = this.RemainWeight;

                                    // When transferCount is 0, itemWeight keeps its previous
                                    // value.
                                    if (this.transferCount > 0)
                                        this.itemWeight = this.transferWeight / this.transferCount;

                                    foreach (IAsyncTask task in this.Tasks)
                                    {
                                        // Removing before adding keeps OnItemCompleted attached
                                        // once even if OnWork runs again on the same tasks.
                                        ISyncTaskEvents sync = task as ISyncTaskEvents;
                                        sync.Completed -= new SyncCompletedHandler(OnItemCompleted);
                                        sync.Completed += new SyncCompletedHandler(OnItemCompleted);
                                    }

                                    this.Step = ContentTransferStep.Start;

                                    Loger.Trace(string.Format("Transfer {0} start", this.ContentType));

                                    // The subclass moves the items; its child tasks report back
                                    // through OnItemCompleted.
                                    ok &= this.Transfer();

                                    if (ok && CanContinue)
                                    {
                                        // Finish is reached only when the transfer succeeded and
                                        // may still continue.
                                        this.Step = ContentTransferStep.Finish;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Begins a destination transaction on the given manager or, failing that, on
        /// DestWriteSync; inTransaction is false when neither supports one.
        /// </summary>
        protected Transaction BeginTransaction(object manager)
        {
            // Any current transaction is replaced by the new one without being committed here.
            if (this.BeginingTransaction != null)
                this.BeginingTransaction(this, EventArgs.Empty);

            Transaction transaction = this.transaction = new Transaction(this, manager);
            transaction.Begin();

            this.inTransaction = transaction.inTransaction;

            return transaction;
        }

        /// <summary>
        /// State is cleared and CommitedTransaction raised even when the commit fails.
        /// </summary>
        protected bool Commit(Transaction transaction, double stepWeight)
        {
            // The commit runs as a tracked child task with stepWeight, or rolls back when the task
            // has been cancelled.
            bool ok = transaction.Commit(stepWeight);
            this.transaction = null;
            this.inTransaction = false;

            if (this.CommitedTransaction != null)
                this.CommitedTransaction(this, EventArgs.Empty);
            return ok;
        }

        /// <summary>
        /// Batch saving is allowed unless a BatchSaving handler marks the event handled.
        /// </summary>
        protected bool CanBatchSave(IMobileSync sync)
        {
            // Starts unhandled, so with no handlers the result is true.
            HandledEventArgs e = new HandledEventArgs(false);
            if (this.BatchSaving != null)
                this.BatchSaving(this, e);

            return !e.Handled;
        }

        /// <summary>
        /// In Size mode an item's weight is proportional to its size; example: total 0.8, item 25
        /// MB of 100 MB gives 0.2.
        /// </summary>
        public override double GetItemWeight(IAsyncTask task, int taskCount, double totalWeight)
        {
            // The size-proportional weight needs Size mode, a positive transferSize and an item
            // task. Every other case uses the base rule.
            if (estimatingMode == ContentEstimatingMode.Size && this.transferSize > 0)
            {
                IContentItemTransferTask t = task as IContentItemTransferTask;
                if (t != null)
                {
                    // An item whose ContentSize is 0 adds no progress.
                    return totalWeight * t.ContentSize / this.transferSize;
                }
            }
            return base.GetItemWeight(task, taskCount, totalWeight);
        }

        public virtual IMobileReadSync SourceReadSync { get { return this.sourceReadSync; } }
        /// <summary>
        /// Subclasses can override this to give a separate writer. CanSave, CheckSave, PrepareSave
        /// and Transaction.Begin all use it.
        /// </summary>
        public virtual IMobileSync DestWriteSync { get { return this.DestContentManager as IMobileSync; } }

        /// <summary>
        /// Rebuilds the estimate before ConfirmTasks listeners run.
        /// </summary>
        protected virtual void OnConfirmTasks(EventArgs e)
        {
            this.EstimatingInit();
            if (this.ConfirmTasks != null)
                this.ConfirmTasks(this, e);
        }

        #region properties
        public TransferContentType ContentType { get { return this.contentType; } }
        public int ContentCount { get { return this.contentCount; } protected set { contentCount = value; } }
        /// <summary>
        /// A value of 0 or more set by a DetermineTasks handler survives the defaults in
        /// OnDetermineTasks.
        /// </summary>
        public int TransferCount { get { return this.transferCount; } set { this.transferCount = value; } }
        public long ContentSize { get { return this.contentSize; } }
        public int ProcessedCount { get { return this.processedCount; } }
        public long ProcessedSize { get { return this.processedSize; } }
        public long SucceededSize { get { return succeededSize; } }
        public long TransferSize { get { return this.transferSize; } set { this.transferSize = value; } }
        /// <summary>
        /// Never negative, even if more successes than planned items are reported.
        /// </summary>
        public override int UnSucceededCount
        {
            get
            {
                // Example: 10 planned and 7 succeeded gives 3.
                return Math.Max(0, this.transferCount - this.SucceededCount);
            }
        }
        /// <summary>
        /// With child tasks the base class counts failures; otherwise the locally incremented count
        /// is used.
        /// </summary>
        public override int FailuredCount
        {
            get
            {
                if (this.Tasks.Count > 0)
                {
                    return base.FailuredCount;
                }
                return failuredCount;
            }
        }
        public int DuplicatedCount { get { return this.duplicatedCount; } }
        public double ItemWeight { get { return this.itemWeight; } }
        /// <summary>
        /// The setter compares references, so assigning the same collection again does not mark a
        /// change.
        /// </summary>
        public ICollection TransferItems
        {
            get
            {
                return this.transferItems;
            }
            set
            {
                if (value != this.transferItems)
                {
                    this.transferItems = value;
                    this.transferItemsChanged = true;
                }
            }
        }

        bool isSupportTransfer = false;
        bool loadedSupportTransfer = false;

        /// <summary>
        /// Computed once and cached; later device or manager changes do not refresh it.
        /// </summary>
        public bool SupportTransfer
        {
            get
            {
                if (!this.loadedSupportTransfer)
                {
                    // If any of the four conditions fails, false is cached.
                    if (sourceDevice != null && DeviceConnectionHelper.IsCompatible(this.sourceDevice, this.itemCapacitab)
                        && destDevice != null && DeviceConnectionHelper.IsCompatible(this.destDevice, this.itemCapacitab)
                        && this.SourceContentManager != null && this.DestContentManager != null)
                    {
                        this.isSupportTransfer = this.CanLoad();
                        this.isSupportTransfer &= this.CanSave();
                    }
                    this.loadedSupportTransfer = true;
                }

                return this.isSupportTransfer;
            }
        }

        /// <summary>
        /// Defaults to no bits, so nothing is stripped from requested ways.
        /// </summary>
        MobileResLoadWays disableLoadWays;
        public MobileResLoadWays DisableLoadWays { get { return disableLoadWays; } set { disableLoadWays = value; } }

        public bool HasLoaded { get { return this.hasLoaded; } }
        public bool HasStatLoaded { get { return hasStatLoaded; } }

        public bool HasPrepareSave { get { return hasPrepareSave; } }

        /// <summary>
        /// Assigning the same step again raises nothing; a change raises a step-changed
        /// notification that carries the enum's name.
        /// </summary>
        public ContentTransferStep Step
        {
            get
            {
                return this.step;
            }
            set
            {
                if (step != value)
                {
                    this.step = value;
                    this.OnStepChanged(value.ToString(), value, TaskCompletedStatus.None);
                }
            }
        }

        /// <summary>
        /// Ways in DisableLoadWays are removed before the manager is asked.
        /// </summary>
        public bool SourceHaveLoadWays(MobileResLoadWays loadWays)
        {
            loadWays = loadWays & ~disableLoadWays;
            return this.SourceContentManager.HaveLoadWays(loadWays);
        }
        public bool DestHaveLoadWays(MobileResLoadWays loadWays)
        {
            loadWays = loadWays & ~disableLoadWays;
            return this.DestContentManager.HaveLoadWays(loadWays);
        }

        public MobileResLoadWay LoadWay { get { return loadWay; } }

        /// <summary>
        /// Subclasses return true to get the separate byte-based attachment estimate in Count mode.
        /// </summary>
        public virtual bool HasAttachment { get { return false; } }

        double fileSampleSpeed = DefaultFileSampleSpeed;

        public virtual double FileSampleSpeed
        {
            get
            {
                return fileSampleSpeed;
            }
            // Setting a new speed rebuilds the estimate, so IncProcessed feeding back the measured
            // average speed re-estimates on each change.
            set
            {
                if (value != fileSampleSpeed)
                {
                    fileSampleSpeed = value;
                    EstimatingInit();
                }
            }
        }

        /// <summary>
        /// Fixed at 5 for the count-based estimate; subclasses may override it.
        /// </summary>
        public virtual double RecordSampleSpeed
        {
            get
            {
                return 5;
            }
        }

        public ContentEstimatingMode EstimatingMode { get { return estimatingMode; } }
        #endregion

        /// <summary>
        /// Exists only in Count mode when HasAttachment is true; EstimatingInit replaces it when
        /// the size changes.
        /// </summary>
        protected TimeEstimatingItem attachTimeEstimating;
        public IAsyncTask LoadTask { get { return loadTask; } }

        /// <summary>
        /// Groups one run of destination writes. Begin opens it, and Commit or Rollback ends it, on
        /// an IMobileTransaction taken from the manager or from DestWriteSync.
        /// </summary>
        protected internal class Transaction
        {
            ContentTransferTask task;
            object manager;

            public bool inTransaction = false;
            /// <summary>
            /// Batch size reported by the transaction interface; it is passed to its Commit.
            /// </summary>
            public int batchCount = 0;
            public IMobileTransaction transaction = null;

            /// <summary>
            /// Only stores its arguments; nothing starts until Begin is called.
            /// </summary>
            public Transaction(ContentTransferTask task, object manager)
            {
                this.task = task;
                this.manager = manager;
            }

            /// <summary>
            /// The manager is tried first and DestWriteSync second. The batch size comes from the
            /// transaction interface whenever one is found, even if BeginTransaction then returns
            /// false.
            /// </summary>
            public bool Begin()
            {
                this.inTransaction = false;
                // Default batch size of 50 applies only when no transaction interface is found.
                this.batchCount = 50;

                this.transaction = this.manager as IMobileTransaction;
                if (this.transaction == null)
                {
                    this.transaction = this.task.DestWriteSync as IMobileTransaction;
                }
                if (this.transaction != null)
                {
                    this.batchCount = this.transaction.BatchCount;
                    this.inTransaction = this.transaction.BeginTransaction();
                    if (this.inTransaction)
                    {
                        Loger.Trace(string.Format("Transfer {0} begin transaction, batchCount:{1}",
                            this.task.contentType, this.batchCount)
                        );
                    }
                }
                return this.inTransaction;
            }

            /// <summary>
            /// Does nothing when no transaction is open.
            /// </summary>
            public void Rollback()
            {
                if (this.inTransaction)
                {
                    Loger.Trace(string.Format("Transfer {0} rollback transaction",
                        this.task.contentType)
                        );

                    this.transaction.Rollback();
                }
            }

            /// <summary>
            /// Returns true without doing anything when no transaction is open. Otherwise the
            /// commit task is stored in curTask so that cancelling the parent can reach it.
            /// </summary>
            public bool Commit(double stepWeight)
            {
                bool ok = true;
                if (this.inTransaction)
                {
                    // A cancelled task rolls back instead of committing, and the result still
                    // reports success.
                    if (this.task.IsCancelled)
                    {
                        this.Rollback();
                    }
                    else
                    {
                        Loger.Trace(string.Format("Transfer {0} commit transaction",
                            this.task.contentType)
                            );

                        this.task.curTask = this.transaction.Commit(this.batchCount);
                        if (this.task.curTask != null)
                        {
                            ok &= this.task.ExecuteTask(this.task.curTask, stepWeight);
                            this.task.curTask = null;
                        }
                    }
                    // Cleared so that a second Commit or Rollback does nothing.
                    this.inTransaction = false;
                }
                return ok;
            }
        }

        /// <summary>
        /// Selects whether the estimate and the item weights follow item counts or byte sizes.
        /// </summary>
        public enum ContentEstimatingMode
        {
            Count,
            Size,
        }
    }
}
