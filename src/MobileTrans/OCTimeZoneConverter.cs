using System;
using MonoMac.Foundation;

namespace MobileTrans
{
	public class OCTimeZoneConverter:ZALRELIN.Common.ITimeZoneConvert
	{
		public OCTimeZoneConverter ()
		{

		}

		#region ITimeZoneConvert implementation

		/// <summary>
		/// Returns false if the zone lookup or offset throws; utcTime then holds the current UTC
		/// time, not a converted value.
		/// </summary>
		public bool ConvertTimeToUTC (DateTime time, string timezone,out DateTime utcTime)
		{
			bool result = false;
			utcTime = DateTime.UtcNow;
			try
			{
				NSTimeZone tz = NSTimeZone.FromName (timezone);
				// The zone's GMT offset is subtracted. With an offset of 3600 seconds,
				// 10:00 comes back as 09:00.
				utcTime = time.AddSeconds (-tz.GetSecondsFromGMT);
				result = true;
			}
			catch
			{
				result = false;
			}

			return result;
		}

		#endregion
	}
}
