using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Dates are embedded by value. The item and exception counts are bytes, so at most 255 of
    /// each. pDataItems may come from GetMeetingDescriptionLocationBuffer, with bItemCount equal to
    /// its count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CA_DATA_CALENDAR
    {
        public int iSize;                       // Set this to sizeof(CA_DATA_CALENDAR).
        public int iInfoField;                  // Which data fields are populated?
        public CA_DATA_DATE noteStartDate;      // Local start time
        public CA_DATA_DATE noteEndDate;        // Local end time
        public int iAlarmState;                 // 0 = Disabled, 1 = Enabled, 2 = Silent.
        public CA_DATA_DATE noteAlarmTime;      // Local alarm time.
        public int iRecurrence;                 // CA_RECUR_ constant = How calendar entry repeats.
        public CA_DATA_DATE recurrenceEndDate;  // When the recurring ends. Empty for repeating forever.
        public byte bItemCount;                 // Number of items in the pDataItems array.
        public IntPtr pDataItems;               // Calendar custom fields.
        public byte bRecurrenceExCount;         // Number of exceptions in the pRecurrenceExceptions array.
        public IntPtr pRecurrenceExceptions;    // Array of CA_DATA_DATE structures. Exceptions to recurrences. Local time.
    };
}
