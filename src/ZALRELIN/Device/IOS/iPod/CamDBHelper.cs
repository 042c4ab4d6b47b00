/*
 * Picks a random progress value and reports it through IProgressHelper.Async; when that call
 * returns true, it completes the progress object and returns false, otherwise it returns true.
 */
using System;
using System.Data.SQLite;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.MobileDevice;

namespace ZALRELIN.Device.IOS.iPod
{
    internal class CamDBHelper
    {
        public static bool DoProgress(IProgress progress, int minPercentage, int maxPercentage)
        {
            if (progress != null && maxPercentage >= minPercentage)
            {
                // Random.Next leaves out its upper bound, so the value lies in [min, max), or is
                // exactly min when both are equal; for example, 10 and 20 give 10 to 19.
                if (IProgressHelper.Async(progress, new Random(Guid.NewGuid().GetHashCode()).Next(minPercentage, maxPercentage)))
                {
                    if (progress is StepsProgress)
                    {
                        (progress as StepsProgress).FinalComplete();
                    }
                    else
                    {
                        progress.FireComplete();
                    }
                    return false;
                }
            }
            return true;
        }

    }
}
