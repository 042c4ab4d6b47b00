using System;
using System.Collections.Generic;
using System.Text;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The calendar database's repeat rules and text fields. A rule is stored as a frequency
	/// (1 daily, 2 weekly, 3 monthly, 4 yearly), an interval (every n days, weeks, ...) and a
	/// specifier whose "D=" part lists the weekdays of a weekly rule ("D=0MO,0TU,0WE,0TH,0FR").
	/// </summary>
	public static class CalendarCommon
	{
		private const int FrequencyDaily = 1;
		private const int FrequencyWeekly = 2;
		private const int FrequencyMonthly = 3;
		private const int FrequencyYearly = 4;

		private static readonly string[] WorkDays = { "MO", "TU", "WE", "TH", "FR" };

		/// <summary>
		/// The repeat type of a stored rule: every 2 days, weeks or months are the "once in 2"
		/// types, a weekly rule on exactly Monday to Friday is Weekdays, and frequency 0 (or an
		/// unknown one) is None.
		/// </summary>
		public static CalendarEventRepeatType GetCalendarEventRepeatType(int frequency, int interval, string specifier)
		{
			switch (frequency)
			{
				case FrequencyDaily:
					return interval == 2 ? CalendarEventRepeatType.onceIn2Day : CalendarEventRepeatType.Daily;
				case FrequencyWeekly:
					if (IsWorkDays(specifier))
					{
						return CalendarEventRepeatType.Weekdays;
					}
					return interval == 2 ? CalendarEventRepeatType.Biweekly : CalendarEventRepeatType.Weekly;
				case FrequencyMonthly:
					return interval == 2 ? CalendarEventRepeatType.onceIn2Month : CalendarEventRepeatType.Monthly;
				case FrequencyYearly:
					return CalendarEventRepeatType.Yearly;
				default:
					return CalendarEventRepeatType.None;
			}
		}

		/// <summary>
		/// The frequency stored for a repeat type; 0 for None. Weekdays is stored as a daily rule,
		/// the nearest one without a weekday list.
		/// </summary>
		public static int GetCalendarEventRepeatTypeValue(CalendarEventRepeatType repeat)
		{
			switch (repeat)
			{
				case CalendarEventRepeatType.Daily:
				case CalendarEventRepeatType.onceIn2Day:
				case CalendarEventRepeatType.Weekdays:
					return FrequencyDaily;
				case CalendarEventRepeatType.Weekly:
				case CalendarEventRepeatType.Biweekly:
					return FrequencyWeekly;
				case CalendarEventRepeatType.Monthly:
				case CalendarEventRepeatType.onceIn2Month:
					return FrequencyMonthly;
				case CalendarEventRepeatType.Yearly:
					return FrequencyYearly;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Decodes URL escapes: "%XX" bytes are read in the given encoding and '+' is a space, so
		/// "Lunch%20%E2%9C%93+now" gives "Lunch ✓ now" in UTF-8. Null stays null; a '%' not
		/// followed by two hex digits is kept as it is.
		/// </summary>
		public static string UrlDecode(string value, Encoding encoding)
		{
			if (value == null)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder(value.Length);
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				int hi, lo;
				if (c == '%' && i + 2 < value.Length
					&& (hi = HexValue(value[i + 1])) >= 0 && (lo = HexValue(value[i + 2])) >= 0)
				{
					bytes.Add((byte)(hi * 16 + lo));
					i += 2;
					continue;
				}
				if (bytes.Count > 0)
				{
					sb.Append(encoding.GetString(bytes.ToArray()));
					bytes.Clear();
				}
				sb.Append(c == '+' ? ' ' : c);
			}
			if (bytes.Count > 0)
			{
				sb.Append(encoding.GetString(bytes.ToArray()));
			}
			return sb.ToString();
		}

		private static int HexValue(char c)
		{
			if (c >= '0' && c <= '9')
			{
				return c - '0';
			}
			if (c >= 'a' && c <= 'f')
			{
				return c - 'a' + 10;
			}
			if (c >= 'A' && c <= 'F')
			{
				return c - 'A' + 10;
			}
			return -1;
		}

		/// <summary>
		/// True when the "D=" part of the specifier names exactly Monday to Friday.
		/// </summary>
		private static bool IsWorkDays(string specifier)
		{
			if (string.IsNullOrEmpty(specifier))
			{
				return false;
			}
			foreach (string part in specifier.Split(';'))
			{
				if (!part.StartsWith("D=", StringComparison.Ordinal))
				{
					continue;
				}
				HashSet<string> days = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (string day in part.Substring(2).Split(','))
				{
					string d = day.Trim();
					if (d.Length >= 2)
					{
						days.Add(d.Substring(d.Length - 2));
					}
				}
				return days.Count == WorkDays.Length && days.IsSupersetOf(WorkDays);
			}
			return false;
		}
	}
}
