/*
 * Prepares the destination device to receive content. TransferPrepareTask counts the content tasks
 * whose destination supports a backup way, prepares the others directly, each with a slice of the
 * progress weight, and hands the backup-capable ones to TransferPrepareBackupContentTask. That
 * class puts the destination in backup mode, starts each matching preparation and registers a wait
 * on it, runs one device backup, then waits for all of them. Both classes read the same tasks
 * collection and must apply the same filter (CanContinue, CanSave, Force or not HasPrepareSave,
 * Backup way), or a task could be prepared twice or not at all.
 */
using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Prepares the target device for saving. It mirrors LoadContentTask but uses the destination's
    /// save ways and the HasPrepareSave flag.
    /// </summary>
    class TransferPrepareTask : AsyncTask
    {
        private IMobileDevice destDevice;
        private ICollection<IAsyncTask> tasks;
        private SyncLoadKind loadKind;
        private MobileResLoadWay loadWay;

        public TransferPrepareTask(IMobileDevice destDevice, ICollection<IAsyncTask> tasks, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            this.destDevice = destDevice;
            this.tasks = tasks;
            this.loadKind = loadKind;
            this.loadWay = loadWay;
        }

        protected override bool OnWork(object workUserState)
        {
            return DoLoadContent();
        }

        private int GetBackupTaskCount()
        {
            int tasks = 0;
            // Backups are counted only when loadWay is exactly CanDefault or has the TryBackup
            // bit. Any other way gives zero, so every eligible task takes the direct path.
            if (this.loadWay == MobileResLoadWay.CanDefault || (this.loadWay & MobileResLoadWay.TryBackup) == MobileResLoadWay.TryBackup)
            {
                if (destDevice is IMobileBackupMode)
                {
                    // The foreach casts every element to IContentTransferTask, so a task of any
                    // other type throws InvalidCastException.
                    foreach (IContentTransferTask task in this.tasks)
                    {
                        if (CanContinue && task.CanContinue)
                        {
                            if (task.CanSave())
                            {
                                // With Force, tasks that were already prepared are counted again.
                                // Otherwise HasPrepareSave leaves them out.
                                if (this.loadKind == SyncLoadKind.Force || !task.HasPrepareSave)
                                {
                                    if (task.DestHaveLoadWays(MobileResLoadWays.Backup))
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
            // This subtracts only backup tasks, so tasks later skipped for CanSave or
            // HasPrepareSave still count here. loadTasks is therefore an upper bound, and each
            // direct weight can be below an even split.
            int loadTasks = tasks.Count - backupTasks;
            if (CanContinue && loadTasks > 0)
            {
                // Uses the same 0.15 / 1 weight split as the load side. For example, 4 direct
                // preparations alongside backups each get 0.0375.
                double iterableWeight = 0.15;
                if (backupTasks == 0)
                    iterableWeight = 1;

                double weight = iterableWeight / loadTasks;
                foreach (IContentTransferTask task in tasks)
                {
                    if (CanContinue && task.CanContinue)
                    {
                        if (task.CanSave())
                        {
                            if (this.loadKind == SyncLoadKind.Force || !task.HasPrepareSave)
                            {
                                // Tasks prepared here must be excluded from the backup pass,
                                // otherwise they would be prepared twice.
                                if ((backupTasks == 0 && task.DestHaveLoadWays(MobileResLoadWays.Default)) || !task.DestHaveLoadWays(MobileResLoadWays.Backup))
                                {
                                    // A null result means there is nothing to run for this task,
                                    // and bOk is left unchanged.
                                    IAsyncTask loadTask = task.PrepareSave(ExpectTaskState.WaitCompleted, true);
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
            // The backup pass runs whenever backup tasks were counted, even if a direct
            // preparation failed, and its result is combined into bOk.
            if (backupTasks > 0)
            {
                bOk &= ExecuteTask(new TransferPrepareBackupContentTask(this.destDevice, this.tasks, this.loadKind, this.loadWay));
            }
            return bOk;
        }
    }

    /// <summary>
    /// Puts the target into backup mode, starts the preparations that depend on a backup, runs one
    /// backup, and then waits for them all.
    /// </summary>
    class TransferPrepareBackupContentTask : AsyncTask
    {
        private IMobileDevice destDevice;
        private ICollection<IAsyncTask> tasks;
        private SyncLoadKind loadKind;
        private MobileResLoadWay loadWay;

        private ICollection<IAsyncTask> loadBackupTasks;

        public TransferPrepareBackupContentTask(IMobileDevice destDevice, ICollection<IAsyncTask> tasks, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            this.destDevice = destDevice;
            this.tasks = tasks;
            this.loadKind = loadKind;
            this.loadWay = loadWay;
        }

        /// <summary>
        /// Besides the base cancel, this cancels every preparation already tracked. Before
        /// LoadBackupContent creates the list, only the base cancel applies.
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
            // A destination without backup mode does nothing here, and the task reports success.
            IMobileBackupMode backupDest = destDevice as IMobileBackupMode;
            if (backupDest != null)
            {
                if (CanContinue)
                {
                    loadBackupTasks = new List<IAsyncTask>();
                    // Backup mode is active before any preparation is requested, so the
                    // preparations below start with the destination already in that mode.
                    backupDest.EnterBackupMode();
                    foreach (IContentTransferTask task in tasks)
                    {
                        if (CanContinue && task.CanContinue)
                        {
                            if (task.CanSave())
                            {
                                if (loadKind == SyncLoadKind.Force || !task.HasPrepareSave)
                                {
                                    if (task.DestHaveLoadWays(MobileResLoadWays.Backup))
                                    {
                                        IAsyncTask prepareTask = task.PrepareSave(ExpectTaskState.WaitCompleted, true);
                                        if (prepareTask != null)
                                        {
                                            // Only preparations that are still running and are not
                                            // dummies are tracked. Finished or dummy ones are
                                            // neither waited on nor counted in backupTaskCount.
                                            if (!prepareTask.IsCompleted && !prepareTask.IsDummyTask())
                                            {
                                                this.WaitTaskDone(prepareTask, 0, 0);
                                                loadBackupTasks.Add(prepareTask);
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
                        // Waits at most 30000 ms for the tracked preparations. The result is
                        // ignored, and one progress unit is added after the wait.
                        this.WaitAll(loadBackupTasks, 30000);
                        OnProgressIncrement(1);
                    }

                    // Runs even when cancelled, with false passed in that case. Its result
                    // overwrites bOk, and 0.1 of the weight is kept for the final wait.
                    IAsyncTask backupTask = backupDest.GetBackupTask(!IsCancelled);
                    // For example, if RemainWeight is 0.7 here, the backup gets 0.6 and the final
                    // wait gets the 0.1 that is left.
                    double weight = RemainWeight - 0.1;
                    if (backupTask != null)
                    {
                        bOk = ExecuteTask(backupTask, weight);
                    }

                    // The final wait has no timeout (-1) and takes all the remaining weight. It is
                    // skipped after cancellation, so bOk then holds only the backup result.
                    if (CanContinue && backupTaskCount > 0)
                    {
                        bOk &= WaitAll(loadBackupTasks, -1, RemainWeight);
                    }
                }
            }
            return bOk;
        }
    }
}
