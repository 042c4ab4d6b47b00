using System;

namespace ZALRELIN.Device.Base.Utility
{
    /// <summary>
    /// Times are kept in UTC in records and shown in local time; these convert between the two.
    /// A time already of the target kind is returned unchanged.
    /// </summary>
    public static class DateTimeUtility
    {
        public static DateTime LocalToUtc(DateTime time)
        {
            if (time.Kind == DateTimeKind.Utc)
            {
                return time;
            }
            return DateTime.SpecifyKind(time, DateTimeKind.Local).ToUniversalTime();
        }

        public static DateTime UtcToLocal(DateTime time)
        {
            if (time.Kind == DateTimeKind.Local)
            {
                return time;
            }
            return DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
        }
    }
}
