/*
 * Runs a check over each per-content transfer task, splitting the remaining weight evenly and
 * combining the results. Subclasses decide whether a task gets a load check, a save check, or
 * both. While a task is being checked, step events raised here are also reported to that task
 * unless already handled.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.Transfer
{
    abstract class TransferBaseCheckTask : AsyncTask
    {
        protected ICollection<IAsyncTask> tasks;
        private IInnerContentTransferTask currentTask;
        protected bool needAllOk;

        public TransferBaseCheckTask(ICollection<IAsyncTask> tasks, bool needAllOk)
        {
            this.tasks = tasks;
            this.needAllOk = needAllOk;
        }

        /// <summary>
        /// bOk accumulates with &amp;=, so one failure makes the result false. With needAllOk the
        /// loop stops at that failure; otherwise the rest are still checked. RemainWeight 1 over 4
        /// tasks gives 0.25 each.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool bOk = true;
            if (tasks.Count > 0)
            {
                double weight = RemainWeight / tasks.Count;
                foreach (IContentTransferTask task in tasks)
                {
                    if (CanContinue && task.CanContinue)
                    {
                        // Set before each check so OnStepChanged can route events to that task. It
                        // is null for tasks not implementing IInnerContentTransferTask and is
                        // cleared after the loop.
                        currentTask = task as IInnerContentTransferTask;
                        bOk &= CheckTask(task, weight);
                        if (needAllOk && !bOk)
                        {
                            break;
                        }
                    }
                }
                currentTask = null;
            }
            return bOk;
        }

        protected override void OnStepChanged(IAsyncTaskStepEventArgs e)
        {
            base.OnStepChanged(e);
            if (currentTask != null && !e.Handled)
            {
                currentTask.ReportStepChanged(e);
            }
        }

        protected abstract bool CheckTask(IContentTransferTask subTask, double itemWeight);
    }

    class TransferCheckLoadTask : TransferBaseCheckTask
    {
        private PurposeOfPrepareLoad purpose;

        public TransferCheckLoadTask(ICollection<IAsyncTask> tasks, PurposeOfPrepareLoad purpose, bool needAllOk)
            : base(tasks, needAllOk)
        {
            this.purpose = purpose;
        }

        protected override bool CheckTask(IContentTransferTask subTask, double itemWeight)
        {
            bool bOk = true;
            if (subTask.CanLoad())
            {
                // Tasks that cannot load pass without a check.
                bOk = ExecuteTask(subTask.CheckLoad(ExpectTaskState.WaitCompleted, true, this.purpose), itemWeight);
            }
            return bOk;
        }
    }

    class TransferCheckSaveTask : TransferBaseCheckTask
    {
        private PurposeOfPrepareLoad purpose;

        public TransferCheckSaveTask(ICollection<IAsyncTask> tasks, PurposeOfPrepareLoad purpose, bool needAllOk)
            : base(tasks, needAllOk)
        {
            this.purpose = purpose;
        }

        protected override bool CheckTask(IContentTransferTask subTask, double itemWeight)
        {
            bool bOk = true;
            if (subTask.CanSave())
            {
                bOk = this.ExecuteTask(subTask.CheckSave(ExpectTaskState.WaitCompleted, true), itemWeight);
            }
            return bOk;
        }
    }

    class TransferCheckTask : TransferBaseCheckTask
    {
        public TransferCheckTask(ICollection<IAsyncTask> tasks, bool needAllOk)
            : base(tasks, needAllOk)
        {
        }

        protected override bool CheckTask(IContentTransferTask subTask, double itemWeight)
        {
            bool bOk = true;
            // Only tasks that can both load and save are checked. The save check is skipped if the
            // task can no longer continue after the load check, and each check uses the full
            // itemWeight.
            if (subTask.CanLoad() && subTask.CanSave())
            {
                bOk = this.ExecuteTask(subTask.CheckLoad(ExpectTaskState.WaitCompleted, true, PurposeOfPrepareLoad.LoadContent), itemWeight);
                if (subTask.CanContinue)
                {
                    bOk &= this.ExecuteTask(subTask.CheckSave(ExpectTaskState.WaitCompleted, true), itemWeight);
                }
            }
            return bOk;
        }
    }
}
