using System.Collections.Generic;
using System.Collections;
using AssemblyLoader;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Variant of the alarm transfer that only counts and sends alarms which are switched on;
    /// disabled alarms end up in FilterContentCount instead.
    /// </summary>
    public class AlarmClockHWTransferTask : AlarmClockTransferTask
    {
        public AlarmClockHWTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems, TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, options, completed, userState)
        {
           
        }

        public AlarmClockHWTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options, SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null, options, completed, userState)
        {
        }

        /// <summary>
        /// Overrides the base filter, so both the content count and the default item list skip
        /// disabled alarms.
        /// </summary>
        protected override bool OnItemFilter(IAlarmClock sourceMedia)
        {
            return sourceMedia.Enabled;
        }
    }
}
