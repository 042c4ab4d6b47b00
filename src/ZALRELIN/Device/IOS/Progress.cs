using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A progress that belongs to no task: it keeps the percent, result and error it is given
    /// and raises Complete when it is completed. Progress.Empty keeps nothing.
    /// </summary>
    internal class Progress : IProgress
    {
        private readonly object syncRoot = new object();
        private readonly bool discard;
        private int percent;
        private string errorText = string.Empty;
        private int errorCode;
        private SyncResult syncResult = SyncResult.None;
        private bool completed;
        private bool userAbort;

        public event EventHandler Complete;

        public Progress()
        {
        }

        private Progress(bool discard)
        {
            this.discard = discard;
        }

        /// <summary>
        /// A progress for calls whose progress nobody reads: what it is told is dropped.
        /// </summary>
        public static Progress Empty
        {
            get { return new Progress(true); }
        }

        public void OnProgress(int percent)
        {
            if (!discard)
            {
                this.percent = percent;
            }
        }

        public int ProgressPercentage
        {
            get { return percent; }
        }

        public void FireComplete()
        {
            if (discard)
            {
                return;
            }
            completed = true;
            EventHandler handler = Complete;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Asks the work that reports here to stop.
        /// </summary>
        public void Abort()
        {
            userAbort = true;
        }

        public bool IsCompleted
        {
            get { return completed; }
        }

        public bool UserAbort
        {
            get { return userAbort; }
        }

        public object SyncRoot
        {
            get { return syncRoot; }
        }

        public string ErrorText
        {
            get { return errorText; }
            set
            {
                if (!discard)
                {
                    errorText = value ?? string.Empty;
                }
            }
        }

        public int ErrorCode
        {
            get { return errorCode; }
            set
            {
                if (!discard)
                {
                    errorCode = value;
                }
            }
        }

        public SyncResult SyncResult
        {
            get { return syncResult; }
            set
            {
                if (!discard)
                {
                    syncResult = value;
                }
            }
        }
    }

    /// <summary>
    /// Splits the progress of an owner into equal steps: each step reports 0 to 100 into its
    /// share of the owner's range. Completing a step (FireComplete) moves to the next one and
    /// leaves the owner running; FinalComplete completes the owner. Result, error and user
    /// abort are the owner's.
    /// </summary>
    internal class StepsProgress : IProgress
    {
        private readonly IProgress owner;
        private readonly int steps;
        private int step;
        private int percent;

        public StepsProgress(IProgress owner, int steps)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            if (steps <= 0)
                throw new ArgumentOutOfRangeException("steps");
            this.owner = owner;
            this.steps = steps;
        }

        /// <summary>
        /// The step now running, from 0.
        /// </summary>
        public int CurrentStep
        {
            get { return step; }
        }

        public int StepCount
        {
            get { return steps; }
        }

        /// <summary>
        /// Reports percent (0 to 100) of the current step. With 2 steps, 50 in the second step
        /// gives the owner 75.
        /// </summary>
        public void OnProgress(int percent)
        {
            percent = Math.Max(0, Math.Min(100, percent));
            int total = (step * 100 + percent) / steps;
            if (total > this.percent)
            {
                this.percent = total;
                owner.OnProgress(total);
            }
        }

        /// <summary>
        /// Moves to the next step; the last step is not passed.
        /// </summary>
        public void PerformStep()
        {
            if (step < steps - 1)
            {
                step++;
            }
            OnProgress(0);
        }

        /// <summary>
        /// Ends the current step.
        /// </summary>
        public void FireComplete()
        {
            OnProgress(100);
            if (step < steps - 1)
            {
                step++;
            }
        }

        /// <summary>
        /// Ends the owner.
        /// </summary>
        public void FinalComplete()
        {
            owner.FireComplete();
        }

        public int ProgressPercentage
        {
            get { return percent; }
        }

        public bool UserAbort
        {
            get { return owner.UserAbort; }
        }

        public object SyncRoot
        {
            get { return owner.SyncRoot; }
        }

        public string ErrorText
        {
            get { return owner.ErrorText; }
            set { owner.ErrorText = value; }
        }

        public int ErrorCode
        {
            get { return owner.ErrorCode; }
            set { owner.ErrorCode = value; }
        }

        public SyncResult SyncResult
        {
            get { return owner.SyncResult; }
            set { owner.SyncResult = value; }
        }
    }
}
