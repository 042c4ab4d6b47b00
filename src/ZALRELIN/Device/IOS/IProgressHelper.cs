using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Checkpoints of long media-library work: each reports how far the work is and tells it
    /// whether to stop because the user cancelled.
    /// </summary>
    internal static class IProgressHelper
    {
        /// <summary>
        /// Reports percent to the progress and returns true when the user aborted, after
        /// marking the progress cancelled; the caller then stops.
        /// </summary>
        public static bool Async(IProgress progress, int percent)
        {
            if (progress == null)
            {
                return false;
            }
            progress.OnProgress(percent);
            lock (progress.SyncRoot)
            {
                if (progress.UserAbort)
                {
                    progress.SyncResult = SyncResult.Cancelled;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// As Async(progress, percent) for work that keeps its own copy of the result and of the
        /// percent reached: both are updated here, and result becomes Cancelled when the user
        /// aborted.
        /// </summary>
        public static bool Async(IProgress progress, ref SyncResult result, ref int percentReached, int percent)
        {
            if (progress == null)
            {
                return false;
            }
            percentReached = percent;
            progress.OnProgress(percent);
            lock (progress.SyncRoot)
            {
                if (progress.UserAbort)
                {
                    result = SyncResult.Cancelled;
                    return true;
                }
            }
            return false;
        }
    }
}
