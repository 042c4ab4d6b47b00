/*
 * Converts a time in a named zone to UTC, reporting success.
 */
using System;

namespace ZALRELIN.Common
{
    public interface ITimeZoneConvert
    {
        bool ConvertTimeToUTC(DateTime time, string timezone, out DateTime utcTime);
    }
}
