using System;
using System.Collections.Generic;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Remaining-time estimation, waiting for several tasks, and progress given as an increment.
    /// </summary>
    public partial class AsyncTask
    {
        private readonly object estimatingLock = new object();
        private TimeEstimatingItem mainEstimating;
        private readonly List<TimeEstimatingItem> estimatingItems = new List<TimeEstimatingItem>();

        #region estimating
        /// <summary>
        /// Sets the main estimate: `total` units at `sampleSpeed` units a second.
        /// </summary>
        public void EstimatingInit(double total, double sampleSpeed)
        {
            EstimatingInit(total, sampleSpeed, TimeSpan.Zero);
        }

        /// <summary>
        /// Sets the main estimate with a fixed extra time; the clock of an estimate already
        /// started goes on, and its finished part is kept.
        /// </summary>
        public void EstimatingInit(double total, double sampleSpeed, TimeSpan fixedTime)
        {
            TimeEstimatingItem item = new TimeEstimatingItem(total, sampleSpeed, fixedTime);
            lock (this.estimatingLock)
            {
                TimeEstimatingItem old = this.mainEstimating;
                if (old != null)
                {
                    this.estimatingItems.Remove(old);
                    if (old.IsStarted)
                    {
                        item.Start();
                    }
                    if (old.Done > 0)
                    {
                        item.UpdateAdd(old.Done);
                    }
                }
                this.mainEstimating = item;
                this.estimatingItems.Add(item);
            }
        }

        /// <summary>
        /// Adds an estimate of further work (for example the attachments of records).
        /// </summary>
        public void AddEstimatingItem(TimeEstimatingItem item)
        {
            if (item == null)
            {
                return;
            }
            lock (this.estimatingLock)
            {
                if (!this.estimatingItems.Contains(item))
                {
                    this.estimatingItems.Add(item);
                }
            }
        }

        public void RemoveEstimatingItem(TimeEstimatingItem item)
        {
            lock (this.estimatingLock)
            {
                this.estimatingItems.Remove(item);
                if (this.mainEstimating == item)
                {
                    this.mainEstimating = null;
                }
            }
        }

        /// <summary>
        /// Starts the clock of every estimate not yet started.
        /// </summary>
        public void EstimatingStart()
        {
            lock (this.estimatingLock)
            {
                foreach (TimeEstimatingItem item in this.estimatingItems)
                {
                    item.Start();
                }
            }
        }

        /// <summary>
        /// Adds finished units to the main estimate.
        /// </summary>
        public void EstimatingUpdateAdd(double value)
        {
            TimeEstimatingItem item = this.mainEstimating;
            if (item != null)
            {
                item.UpdateAdd(value);
            }
        }

        /// <summary>
        /// Sets the finished part of the main estimate from a percentage.
        /// </summary>
        public void EstimatingUpdateProgress(double percent)
        {
            TimeEstimatingItem item = this.mainEstimating;
            if (item != null)
            {
                item.UpdateProgress(percent);
            }
        }

        /// <summary>
        /// Units a second measured by the main estimate, 0 while unknown.
        /// </summary>
        public double EstimatingAverageSpeed
        {
            get
            {
                TimeEstimatingItem item = this.mainEstimating;
                return item == null ? 0D : item.AverageSpeed;
            }
        }

        /// <summary>
        /// The sum of the estimates' remaining times: zero once the task has completed,
        /// TimeSpan.MaxValue when it has no estimate or one of them is unknown.
        /// </summary>
        public virtual TimeSpan EstimatingRemainingTime()
        {
            if (IsCompleted)
            {
                return TimeSpan.Zero;
            }
            TimeEstimatingItem[] items;
            lock (this.estimatingLock)
            {
                items = this.estimatingItems.ToArray();
            }
            if (items.Length == 0)
            {
                return TimeSpan.MaxValue;
            }
            TimeSpan result = TimeSpan.Zero;
            foreach (TimeEstimatingItem item in items)
            {
                TimeSpan sub = item.RemainingTime;
                if (sub == TimeSpan.MaxValue || result >= TimeSpan.MaxValue - sub)
                {
                    return TimeSpan.MaxValue;
                }
                result += sub;
            }
            return result;
        }
        #endregion

        #region waiting for several tasks
        /// <summary>
        /// Waits for all the tasks (a cancel of this task cancels them). Returns true when all
        /// completed within the time and succeeded; -1 waits without limit.
        /// </summary>
        public bool WaitAll(ICollection<IAsyncTask> tasks, int millisecondsTimeout)
        {
            return WaitAll(tasks, millisecondsTimeout, 0D);
        }

        /// <summary>
        /// As WaitAll(tasks, millisecondsTimeout), each finished task filling an equal share of
        /// `weight` of the progress.
        /// </summary>
        public bool WaitAll(ICollection<IAsyncTask> tasks, int millisecondsTimeout, double weight)
        {
            if (tasks == null || tasks.Count == 0)
            {
                return true;
            }
            IAsyncTask[] list = new IAsyncTask[tasks.Count];
            tasks.CopyTo(list, 0);
            double itemWeight = weight > 0 ? weight / list.Length : 0D;
            int start = Environment.TickCount;
            bool ok = true;
            foreach (IAsyncTask task in list)
            {
                int wait = Timeout.Infinite;
                if (millisecondsTimeout >= 0)
                {
                    wait = millisecondsTimeout - (Environment.TickCount - start);
                    if (wait <= 0)
                    {
                        return false;
                    }
                }
                if (!task.IsCompleted && !WaitTaskDone(task, wait) && !task.IsCompleted)
                {
                    return false;
                }
                ok &= task.WaitDone(0);
                if (itemWeight > 0)
                {
                    OnStepChanged(itemWeight);
                }
            }
            return ok;
        }
        #endregion

        #region progress by increment
        /// <summary>
        /// Moves the progress on by `percent` points.
        /// </summary>
        public void OnProgressIncrement(double percent)
        {
            OnStepChanged(percent / 100D);
        }

        /// <summary>
        /// Moves the progress on by a weight (1 is the whole task).
        /// </summary>
        public void OnProgressIncrementWeight(double weight)
        {
            OnStepChanged(weight);
        }
        #endregion
    }
}
