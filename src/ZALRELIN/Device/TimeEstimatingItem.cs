using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Estimates the time left for an amount of work (a count of items or of bytes): the part not
    /// yet done over the speed, plus the not yet used share of a fixed extra time. Until the work
    /// has run for a while the given sample speed is used; afterwards the speed measured since
    /// the start.
    /// </summary>
    public class TimeEstimatingItem
    {
        /// <summary>
        /// The measured speed replaces the sample speed once the work has run this long.
        /// </summary>
        private static readonly TimeSpan MeasureAfter = TimeSpan.FromSeconds(3);

        private readonly object syncRoot = new object();
        private double total;
        private double done;
        private double sampleSpeed;
        private TimeSpan fixedTime;
        private DateTime startTime = DateTime.MinValue;

        public TimeEstimatingItem(double total, double sampleSpeed)
            : this(total, sampleSpeed, TimeSpan.Zero)
        {
        }

        public TimeEstimatingItem(double total, double sampleSpeed, TimeSpan fixedTime)
        {
            this.total = total;
            this.sampleSpeed = sampleSpeed;
            this.fixedTime = fixedTime;
        }

        /// <summary>
        /// The whole amount of work.
        /// </summary>
        public double Total
        {
            get { return this.total; }
        }

        /// <summary>
        /// The amount done so far.
        /// </summary>
        public double Done
        {
            get { return this.done; }
        }

        /// <summary>
        /// Units a second assumed before a speed has been measured.
        /// </summary>
        public double SampleSpeed
        {
            get { return this.sampleSpeed; }
            set { this.sampleSpeed = value; }
        }

        public TimeSpan FixedTime
        {
            get { return this.fixedTime; }
        }

        public bool IsStarted
        {
            get { return this.startTime != DateTime.MinValue; }
        }

        /// <summary>
        /// Starts the clock the measured speed is taken from; later calls keep the first start.
        /// </summary>
        public void Start()
        {
            lock (this.syncRoot)
            {
                if (this.startTime == DateTime.MinValue)
                {
                    this.startTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Adds an amount of finished work (starting the clock when it was not running).
        /// </summary>
        public void UpdateAdd(double value)
        {
            lock (this.syncRoot)
            {
                if (this.startTime == DateTime.MinValue)
                {
                    this.startTime = DateTime.Now;
                }
                this.done += value;
            }
        }

        /// <summary>
        /// Sets the finished part from a percentage of the whole.
        /// </summary>
        public void UpdateProgress(double percent)
        {
            lock (this.syncRoot)
            {
                if (this.startTime == DateTime.MinValue)
                {
                    this.startTime = DateTime.Now;
                }
                this.done = this.total * Math.Max(0D, Math.Min(100D, percent)) / 100D;
            }
        }

        /// <summary>
        /// Units a second measured since the start, 0 while too little has run to tell.
        /// </summary>
        public double AverageSpeed
        {
            get
            {
                lock (this.syncRoot)
                {
                    if (this.startTime == DateTime.MinValue || this.done <= 0)
                    {
                        return 0D;
                    }
                    TimeSpan elapsed = DateTime.Now - this.startTime;
                    if (elapsed < MeasureAfter)
                    {
                        return 0D;
                    }
                    return this.done / elapsed.TotalSeconds;
                }
            }
        }

        /// <summary>
        /// The time left; TimeSpan.MaxValue when work is left and no speed is known.
        /// </summary>
        public TimeSpan RemainingTime
        {
            get
            {
                double left;
                double fraction;
                lock (this.syncRoot)
                {
                    left = Math.Max(0D, this.total - this.done);
                    fraction = this.total > 0 ? left / this.total : 0D;
                }
                TimeSpan fixedLeft = TimeSpan.FromTicks((long)(this.fixedTime.Ticks * fraction));
                if (left <= 0)
                {
                    return fixedLeft;
                }
                double speed = this.AverageSpeed;
                if (speed <= 0)
                {
                    speed = this.sampleSpeed;
                }
                if (speed <= 0)
                {
                    return TimeSpan.MaxValue;
                }
                double seconds = left / speed;
                if (seconds >= TimeSpan.MaxValue.TotalSeconds - fixedLeft.TotalSeconds)
                {
                    return TimeSpan.MaxValue;
                }
                return TimeSpan.FromSeconds(seconds) + fixedLeft;
            }
        }
    }
}
