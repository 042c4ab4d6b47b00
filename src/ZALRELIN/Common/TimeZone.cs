/*
 * Routes UTC conversion to a converter injected through InitializeConverter. Without one,
 * ConvertTimeToUTC returns false and utcTime holds the current UTC time, so callers check the
 * result before using the value.
 */
using System;
using MonoMac.ObjCRuntime;
using MonoMac.Foundation;

namespace ZALRELIN.Common
{
	public interface ITimeZoneConvert
	{
		bool ConvertTimeToUTC(DateTime time, string timezone, out DateTime utcTime);
	}
	
	public static class TimeZoneConvert
	{
		private static ITimeZoneConvert converter;
		
		public static void InitializeConverter(ITimeZoneConvert zonecon)
		{
			converter = zonecon;
		}
		
		public static bool ConvertTimeToUTC(DateTime time, string timezone, out DateTime utcTime)
		{
			utcTime = DateTime.UtcNow;
			if(converter != null)
			{
				return converter.ConvertTimeToUTC(time, timezone, out utcTime);
			}
			
			return false;
		}
	}
}
