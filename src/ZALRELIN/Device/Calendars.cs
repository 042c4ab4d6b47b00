using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface ICalendar : IDataItem, IIntIdKeyDataItem, IMobileItemSync, IMobileAssignable
	{
		string Title { get; set; }
		string AccountName { get; set; }
		string AccountType { get; set; }
	}

	public interface ICalendarList : IList<ICalendar>, IMobileWriteSync
	{
		void RejectChanges();
		ICalendar Add();
		ICalendar Find(int id);
	}

	public interface ICalendarEvent : IDataItem, IIntIdKeyDataItem, IMobileItemSync, IMobileAssignable
	{
		string AccountName { get; set; }
		string AccountType { get; set; }
		bool AllDay { get; set; }
		ICalendarAttendeeList Attendees { get; }
		int CalendarId { get; set; }
		string CalendarName { get; set; }
		string Description { get; set; }
		TimeSpan Duration { get; set; }
		DateTime EndTime { get; set; }
		bool HasAlarm { get; set; }
		int Interval { get; set; }
		CalendarEventTransparency IsTransparency { get; set; }
		string Notes { get; set; }
		DateTime OriginDate { get; }
		int OriginID { get; }
		string Place { get; set; }
		ICalendarReminderList Reminders { get; }
		CalendarEventRepeatType Repeat { get; set; }
		int RepeatCount { get; set; }
		DateTime RepeatUntilTime { get; set; }
		DateTime StartTime { get; set; }
		CalendarEventStatus Status { get; set; }
		string TimeZone { get; set; }
		string Title { get; set; }
		CalendarEventVisibility Visibility { get; set; }
	}

	public interface ICalendarEventList : IList<ICalendarEvent>, IMobileListSync
	{
		void RejectChanges();
		/// <summary>
		/// Saves the list, reporting each item's result (Save(allCompleted, itemCompleted, null)).
		/// </summary>
		IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted);
		ICalendarEvent Add();
		ICalendarEvent Find(int id);
	}

	public interface ICalendarManager : IMobileSync, IMobileResManager, IMobilePrepareSaveSync
	{
		ICalendarList Calendars { get; }
		ICalendarEventList Events { get; }
		IAsyncTask ClearAll(SyncCompletedHandler completed, object userState);
	}

	public interface ICalendarAttendeeItem : IDataItem, IIntIdKeyDataItem
	{
		string Email { get; set; }
		string Name { get; set; }
	}

	public interface ICalendarAttendeeList : IList<ICalendarAttendeeItem>
	{
		ICalendarAttendeeItem Add(string name, string email);
		ICalendarAttendeeItem Find(int id);
	}

	public interface ICalendarReminderItem : IDataItem, IIntIdKeyDataItem
	{
		long Minutes { get; set; }
	}

	public interface ICalendarReminderList : IList<ICalendarReminderItem>
	{
		ICalendarReminderItem Add(long minutes);
		ICalendarReminderItem Find(int id);
	}
}
