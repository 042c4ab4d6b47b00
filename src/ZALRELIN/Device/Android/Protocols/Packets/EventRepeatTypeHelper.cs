using System;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
	/// <summary>
	/// Maps the phone's repeat kinds of an event to the program's and back. A repeat on the same
	/// weekday of the month has no kind of its own in the program and becomes a monthly repeat.
	/// </summary>
	internal static class EventRepeatTypeHelper
	{
		public static CalendarEventRepeatType ToRepeatType(EventRepeatType repeat)
		{
			switch (repeat)
			{
				case EventRepeatType.everyDay:
					return CalendarEventRepeatType.Daily;
				case EventRepeatType.everyWorkingDay:
					return CalendarEventRepeatType.Weekdays;
				case EventRepeatType.everyWeek:
					return CalendarEventRepeatType.Weekly;
				case EventRepeatType.every2Week:
					return CalendarEventRepeatType.Biweekly;
				case EventRepeatType.everyMonthWeek:
				case EventRepeatType.everyMonth:
					return CalendarEventRepeatType.Monthly;
				case EventRepeatType.everyYear:
					return CalendarEventRepeatType.Yearly;
				default:
					return CalendarEventRepeatType.None;
			}
		}

		/// <summary>
		/// A kind the phone has no repeat for (every second day or month) is sent as no repeat.
		/// </summary>
		public static EventRepeatType ToEventRepeatType(CalendarEventRepeatType repeat)
		{
			switch (repeat)
			{
				case CalendarEventRepeatType.Daily:
					return EventRepeatType.everyDay;
				case CalendarEventRepeatType.Weekdays:
					return EventRepeatType.everyWorkingDay;
				case CalendarEventRepeatType.Weekly:
					return EventRepeatType.everyWeek;
				case CalendarEventRepeatType.Biweekly:
					return EventRepeatType.every2Week;
				case CalendarEventRepeatType.Monthly:
					return EventRepeatType.everyMonth;
				case CalendarEventRepeatType.Yearly:
					return EventRepeatType.everyYear;
				default:
					return EventRepeatType.once;
			}
		}
	}
}
