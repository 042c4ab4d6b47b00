// Stand-in for MonoMac.Foundation.NSTimeZone: a named time zone from the system's zone database.
using System;

namespace MonoMac.Foundation
{
	public class NSTimeZone : NSObject
	{
		private readonly TimeZoneInfo zone;

		private NSTimeZone(TimeZoneInfo zone)
		{
			this.zone = zone;
		}

		/// <summary>
		/// The zone's offset from GMT now, in seconds.
		/// </summary>
		public int GetSecondsFromGMT
		{
			get { return (int)zone.GetUtcOffset(DateTime.UtcNow).TotalSeconds; }
		}

		/// <summary>
		/// The zone with that name (e.g. "Europe/Paris"), or null when there is none.
		/// </summary>
		public static NSTimeZone FromName(string tzName)
		{
			if (tzName == null)
				throw new ArgumentNullException("tzName");
			try
			{
				return new NSTimeZone(TimeZoneInfo.FindSystemTimeZoneById(tzName));
			}
			catch (TimeZoneNotFoundException)
			{
				return null;
			}
			catch (InvalidTimeZoneException)
			{
				return null;
			}
		}
	}
}
