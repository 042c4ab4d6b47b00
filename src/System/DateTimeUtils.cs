namespace System
{
	/// <summary>
	/// Conversions between times and the epoch counts phones store: seconds since 1970-01-01 (Unix),
	/// since 2001-01-01 (Apple's Core Data) and since 1904-01-01 (classic Mac / iTunes DB), all UTC.
	/// Times read come back in local time; times written are taken as local unless marked UTC.
	/// </summary>
	public static class DateTimeUtils
	{
		public static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public static readonly DateTime Epoch1904 = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		static DateTime FromEpoch(DateTime epoch, double seconds)
		{
			return epoch.AddSeconds(seconds).ToLocalTime();
		}

		static double ToEpoch(DateTime epoch, DateTime time)
		{
			return (time.ToUniversalTime() - epoch).TotalSeconds;
		}

		/// <summary>Seconds since 1970-01-01 UTC, as local time.</summary>
		public static DateTime DateTimeFrom1970(double seconds)
		{
			return FromEpoch(Epoch1970, seconds);
		}

		/// <summary>Milliseconds since 1970-01-01 UTC (Android's time columns), as local time.</summary>
		public static DateTime DateTimeFrom1970M(double milliseconds)
		{
			return Epoch1970.AddMilliseconds(milliseconds).ToLocalTime();
		}

		/// <summary>The Unix epoch count; the same as <see cref="DateTimeFrom1970"/>.</summary>
		public static DateTime DateTimeFromEpoch(double seconds)
		{
			return DateTimeFrom1970(seconds);
		}

		/// <summary>Seconds since 2001-01-01 UTC, as local time.</summary>
		public static DateTime DateTimeFrom2001(double seconds)
		{
			return FromEpoch(Epoch2001, seconds);
		}

		/// <summary>Seconds since 1904-01-01 UTC, as local time.</summary>
		public static DateTime DateTimeFrom1904(double seconds)
		{
			return FromEpoch(Epoch1904, seconds);
		}

		/// <summary>Seconds since 1970-01-01 UTC.</summary>
		public static double ToEpoch1970(this DateTime time)
		{
			return ToEpoch(Epoch1970, time);
		}

		/// <summary>The Unix epoch count; the same as <see cref="ToEpoch1970"/>.</summary>
		public static double ToEpoch(DateTime time)
		{
			return ToEpoch1970(time);
		}

		/// <summary>Seconds since 1904-01-01 UTC (classic Mac / iTunes DB time).</summary>
		public static double ToEpoch1904(this DateTime time)
		{
			return ToEpoch(Epoch1904, time);
		}

		/// <summary>Seconds since 2001-01-01 UTC.</summary>
		public static double ToEpoch2001(this DateTime time)
		{
			return ToEpoch(Epoch2001, time);
		}
	}
}
