using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// A calendar: its title and the account it belongs to. The field names match the calendar
	/// query's columns (rows are filled by name, ignoring case).
	/// </summary>
	public class BaseCalendarRecord : DataRecord
	{
		public int id;
		public string title;
		public string accountName;
		public string accountType;
	}

	/// <summary>
	/// An event of a calendar. RepeatUtilTime is the end of the repeat rule (MinValue: none);
	/// OriginID and OriginDate name the event and the occurrence that this one replaces.
	/// </summary>
	public class BaseCalendarEventRecord : DataRecord
	{
		public int Id;
		public string Title;
		public string Place;
		public string Description;
		public string Notes;
		public int CalendarId;
		public string CalendarName;
		public string AccountName;
		public string AccountType;
		public string SyncId;
		public bool AllDay;
		public bool HasAlarm;
		public bool IsBirthDayEvent;
		public DateTime StartTime;
		public DateTime EndTime;
		public TimeSpan Duration;
		public string TimeZone;
		public CalendarEventRepeatType Repeat;
		public int Interval;
		public int RepeatCount;
		public DateTime RepeatUtilTime;
		public int OriginID;
		public DateTime OriginDate;
		public CalendarEventStatus Status;
		public CalendarEventTransparency Transparency;
		public CalendarEventVisibility Visibility;
	}

	/// <summary>
	/// An alarm of an event: minutes relative to the event's start (negative: before it).
	/// </summary>
	public class BaseReminderItemRecord : DataRecord
	{
		public int id;
		public int calendarEventId;
		public long minutes;
	}
}
