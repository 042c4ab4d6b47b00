/*
 * Helpers the Android device layer uses to convert between desktop values and the text or numeric
 * forms the phone protocol carries: Unix-epoch timestamps in seconds or milliseconds,
 * "P<n>D"/"P<n>S" durations, "W*H" resolutions, protocol response and action enums, and storage
 * root paths. Every method is static. The only state is the shared 1970-01-01 UTC epoch.
 * DateTime.MinValue and 0 stand for "no time" in both directions of the timestamp conversions.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;

using Protocols = ZALRELIN.Device.Android.Protocols;
using Packets = ZALRELIN.Device.Android.Protocols.Packets;
using MediaDevice = ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    static class AndroidUtils
    {
        //封装一下，这样统一修改
        public static string UpperFirstLetter(string value)
        {
            // Only a non-empty string whose first character is lowercase is rebuilt, so "sms"
            // becomes "Sms"; null, empty or already capitalised input is returned unchanged.
            if (!string.IsNullOrEmpty(value) && Char.IsLower(value[0]))
            {
                StringBuilder sb = new StringBuilder(value);
                sb[0] = Char.ToUpper(value[0]);
                return sb.ToString();
            }
            else
                return value;
        }

        /// <summary>
        /// Unix epoch in UTC, built with the invariant Gregorian calendar so it does not depend on
        /// the current culture; every timestamp conversion below counts from it.
        /// </summary>
        private static readonly DateTime originalDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, CultureInfo.InvariantCulture.Calendar, DateTimeKind.Utc);

        public static long DateTimeToUTC(DateTime vDate)
        {
            // MinValue maps to 0 so that "no date" round-trips with UTCToDateTime, which maps 0
            // back to MinValue.
            if (vDate == DateTime.MinValue)
                return 0;
            else
            {
                // Local and unspecified kinds are converted to UTC first; for example 1970-01-01
                // 00:00:01 UTC gives 1000, and the cast drops any fraction of a millisecond.
                vDate = vDate.ToUniversalTime();
                DateTime time = originalDateTime;
                return (long)(vDate.Subtract(time).TotalMilliseconds);
            }
        }

        public static DateTime UTCToDateTime(double seconds)
        {
            if (seconds == 0)
                return DateTime.MinValue;
            else
            {
                // Positive values of up to ten digits are taken as seconds and scaled up, so
                // 1600000000 becomes 1600000000000 ms, while 1600000000000 is already taken as
                // milliseconds and used unchanged.
                if (seconds <= 9999999999.0 && seconds > 0)
                    seconds = seconds * 1000.0;
                DateTime time = originalDateTime;
                DateTime maxDateTime = new DateTime(9999, 12, 31, 23, 59, 59, DateTimeKind.Utc);
                // Millisecond values beyond 9999-12-31 23:59:59 UTC return MinValue instead of
                // reaching AddMilliseconds; a value inside that range comes back as local time.
                if ((maxDateTime - originalDateTime).TotalMilliseconds >= seconds)
                {
                    return time.AddMilliseconds(seconds).ToLocalTime();
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
        }

        public static DateTime UTCToDateTimeAddSeconds(double seconds)
        {
            if (seconds == 0)
                return DateTime.MinValue;
            else
            {
                DateTime time = originalDateTime;
                DateTime maxDateTime = new DateTime(9999, 12, 31, 23, 59, 59, DateTimeKind.Utc);
                // Same upper limit, measured in seconds; here the input is always treated as
                // seconds, with no scaling by size.
                if ((maxDateTime - originalDateTime).TotalSeconds >= seconds)
                {
                    return time.AddSeconds(seconds).ToLocalTime();
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
        }

        public static long DateTimeToUTCSeconds(DateTime vDate)
        {
            if (vDate == DateTime.MinValue)
                return 0;
            else
            {
                vDate = vDate.ToUniversalTime();
                DateTime time = originalDateTime;
                // Whole seconds since the epoch; the cast truncates, so 1.9 seconds gives 1.
                return (long)(vDate.Subtract(time).TotalSeconds);
            }
        }

        public static DateTime AutoUTCToDateTime(long seconds)
        {
            DateTime time;
            if (seconds != 0)
            {
                try
                {
                    // Values longer than ten digits are treated as milliseconds and divided down,
                    // so 1600000000000 becomes 1600000000 seconds.
                    if (seconds > 9999999999)//3.x之前的是毫秒  
                        seconds = seconds / 1000;
                    time = originalDateTime;

                    time = time.AddSeconds(seconds);
                    time = time.ToLocalTime();
                }
                catch (ArgumentOutOfRangeException)
                {
                    // If adding the value as seconds falls outside DateTime's range, the same
                    // value is tried again as milliseconds.
                    time = originalDateTime;
                    time = time.AddMilliseconds(seconds);
                    time = time.ToLocalTime();
                }
            }
            else
                return DateTime.MinValue;
            return time;
        }

        public static TimeSpan DurationFromString(string str)
        {
            try
            {
                // Only text such as "P3D" or "P45S" is parsed. Any other ending letter, a string
                // shorter than three characters, or a number int.Parse rejects (such as "P1.5S")
                // falls through to TimeSpan.Zero.
                if (!string.IsNullOrEmpty(str) && str.Length > 2 && str[0] == 'P')
                {
                    switch (str[str.Length - 1])
                    {
                        case 'D':
                            // The digits between 'P' and the unit letter form the amount, so "P3D"
                            // gives three days.
                            return TimeSpan.FromDays(int.Parse(str.Substring(1, str.Length - 2)));

                        case 'S':
                            return TimeSpan.FromSeconds(int.Parse(str.Substring(1, str.Length - 2)));
                    }
                }
            }
            catch (Exception)
            { }
            return TimeSpan.Zero;
        }

        public static string DurationToString(TimeSpan duration)
        {
            // Zero, MinValue and MaxValue mean "no duration" and give null rather than a string.
            if (duration == TimeSpan.Zero || duration == TimeSpan.MinValue
                || duration == TimeSpan.MaxValue)
            {
                return null;
            }

            if (duration.TotalDays >= 1)
            {
                // Days are rounded up, so 1.2 days gives "P2D"; any duration of a day or more is
                // written in days.
                return string.Format(NumberFormatInfo.InvariantInfo, "P{0}D", Math.Ceiling(duration.TotalDays));
            }

            // Under a day, total seconds are written with invariant formatting, so 90.5 seconds
            // gives "P90.5S".
            return string.Format(NumberFormatInfo.InvariantInfo, "P{0}S", duration.TotalSeconds);
        }

        public static string ResolutionToString(System.Drawing.Size value)
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "{0}*{1}", value.Width, value.Height);
        }

        public static Size ResolutionFromString(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // '*', 'x' and 'X' all separate the parts, so "1920x1080" and "1920*1080" both
                // give 1920 by 1080; parts after the second are ignored.
                string[] wxh = value.Split('*', 'x', 'X');
                if (wxh.Length >= 2)
                {
                    try
                    {
                        return new Size(int.Parse(wxh[0].Trim()), int.Parse(wxh[1].Trim()));
                    }
                    catch (Exception)
                    { }
                }
            }
            // Null, empty, single-part or unparsable text gives Size.Empty.
            return Size.Empty;
        }

        public static MediaDevice.SyncResult ConvertIQResponseStateToSyncResult(Packets.IQResponseType state)
        {
            // Any response state other than response, error or timeout leaves the result at None.
            MediaDevice.SyncResult result = MediaDevice.SyncResult.None;
            switch (state)
            {
                case Packets.IQResponseType.response:
                    result = MediaDevice.SyncResult.Succeeded;
                    break;
                case Packets.IQResponseType.error:
                    result = MediaDevice.SyncResult.Failed;
                    break;
                case Packets.IQResponseType.timeout:
                    result = MediaDevice.SyncResult.Timeout;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Extension method; every state other than Added, Deleted and Modified maps to
        /// MediaAction.none.
        /// </summary>
        public static Packets.MediaAction DataItemStateToMediaAction(this MediaDevice.DataItemState state)
        {
            switch (state)
            {
                case MediaDevice.DataItemState.Added:
                    return Packets.MediaAction.add;
                case MediaDevice.DataItemState.Deleted:
                    return Packets.MediaAction.remove;
                case MediaDevice.DataItemState.Modified:
                    return Packets.MediaAction.update;
                default:
                    return Packets.MediaAction.none;
            }
        }

        public static MediaDevice.StoreMedium GetStoreMedium(MediaDevice.IStorageSpaceInfos storageInfos, string path)
        {
            // Roots are tested in a fixed order and the first prefix match wins: the Card root,
            // then the ExternalCard root, then the Memory root, then the literal "/sdcard/"
            // prefix. An empty root is skipped so it cannot match every path. A null or empty path
            // gives Unknown. storageInfos and its three entries must not be null.
            if (!string.IsNullOrEmpty(path))
            {
                //sd
                if (!string.IsNullOrEmpty(storageInfos.Card.RootPath) && path.StartsWith(storageInfos.Card.RootPath))
                {
                    return MediaDevice.StoreMedium.ExternalCard;
                }
                else if (!string.IsNullOrEmpty(storageInfos.ExternalCard.RootPath) && path.StartsWith(storageInfos.ExternalCard.RootPath))
                {
                    return MediaDevice.StoreMedium.Card;
                }
                else if (!string.IsNullOrEmpty(storageInfos.Memory.RootPath) && path.StartsWith(storageInfos.Memory.RootPath))
                {
                    return MediaDevice.StoreMedium.Memory;
                }
                else if (path.StartsWith("/sdcard/"))
                {
                    return MediaDevice.StoreMedium.ExternalCard;
                }
                else
                {
                    return MediaDevice.StoreMedium.Unknown;
                }
            }
            return MediaDevice.StoreMedium.Unknown;
        }
    }
}
