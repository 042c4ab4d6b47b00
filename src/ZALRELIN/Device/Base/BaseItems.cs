using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Thin views over records: every property reads and writes the record field directly, so a
	/// change shows in Record at once and is tracked by the data item.
	/// </summary>
	public abstract class BaseCalllog<T> : DataItem<T>, ICallItem where T : BaseCalllogRecord, new()
	{
		public BaseCalllog() { }
		public BaseCalllog(T record) : base(record) { }

		public abstract IAsyncTask Save(SyncItemCompletedHandler completed, object userState);

		public int Id { get { return Record.id; } set { Record.id = value; } }
		public string UID { get { return Record.uid; } set { Record.uid = value; } }
		public string Number { get { return Record.number; } set { Record.number = value; } }
		public DateTime Time { get { return Record.time; } set { Record.time = value; } }
		public TimeSpan Duration { get { return Record.duration; } set { Record.duration = value; } }
		public CallType CallType { get { return Record.calltype; } set { Record.calltype = value; } }
		public ExtCallType ExtCallType { get { return Record.extcalltype; } set { Record.extcalltype = value; } }
		public int ContactId { get { return Record.contactid; } set { Record.contactid = value; } }
		public virtual string ContactName { get { return Record.contactName; } set { Record.contactName = value; } }
		public string Location { get { return Record.location; } set { Record.location = value; } }
		public string ServiceProvider { get { return Record.serviceprovider; } set { Record.serviceprovider = value; } }
		public bool Read { get { return Record.read; } set { Record.read = value; } }
	}

	public abstract class BaseAlarmClockItem<T> : DataItem<T>, IAlarmClock where T : BaseAlarmClockRecord, new()
	{
		public BaseAlarmClockItem() { }
		public BaseAlarmClockItem(T record) : base(record) { }

		/// <summary>
		/// A new alarm starts enabled.
		/// </summary>
		public BaseAlarmClockItem(string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate)
		{
			Record.label = label;
			Record.hour = hour;
			Record.minutes = minutes;
			Record.repeat = repeats;
			Record.snooze = snooze;
			Record.vibrate = vibrate;
			Record.enabled = true;
		}

		public int Id { get { return Record.id; } set { Record.id = value; } }
		public string UID { get { return Record.uid; } set { Record.uid = value; } }
		public string Label { get { return Record.label; } set { Record.label = value; } }
		public string RingTone { get { return Record.ringTone; } set { Record.ringTone = value; } }
		public bool Enabled { get { return Record.enabled; } set { Record.enabled = value; } }
		public int Hour { get { return Record.hour; } set { Record.hour = value; } }
		public int Minutes { get { return Record.minutes; } set { Record.minutes = value; } }
		public AlarmRepeats Repeat { get { return Record.repeat; } set { Record.repeat = value; } }
		public bool Vibrate { get { return Record.vibrate; } set { Record.vibrate = value; } }
		public bool Snooze { get { return Record.snooze; } set { Record.snooze = value; } }
	}

	public class BaseBookmarkRecord : DataRecord
	{
		public int id;
		public int parentid;
		public string title;
		public string url;
		public BookmarkType type;
		public BookmarkSpecialType specialType;
		public BookmarkKind kind;
		public int childrenCount;
		public int position;
		public bool read;
	}

	public abstract class BaseBookmark<T> : DataItem<T> where T : BaseBookmarkRecord, new()
	{
		public BaseBookmark() { }
		public BaseBookmark(T record) : base(record) { }

		public int Id { get { return Record.id; } set { Record.id = value; } }
		public int ParentId { get { return Record.parentid; } set { Record.parentid = value; } }
		public string Title { get { return Record.title; } set { Record.title = value; } }
		public string Url { get { return Record.url; } set { Record.url = value; } }
		public BookmarkType Type { get { return Record.type; } set { Record.type = value; } }
		public BookmarkSpecialType SpecialType { get { return Record.specialType; } set { Record.specialType = value; } }
		public BookmarkKind Kind { get { return Record.kind; } set { Record.kind = value; } }
		public int ChildrenCount { get { return Record.childrenCount; } set { Record.childrenCount = value; } }
		public int Position { get { return Record.position; } set { Record.position = value; } }
		public bool Read { get { return Record.read; } set { Record.read = value; } }
	}

	public abstract class BaseCalendar<T> : DataItem<T> where T : BaseCalendarRecord, new()
	{
		public BaseCalendar() { }
		public BaseCalendar(T record) : base(record) { }

		public int Id { get { return Record.id; } set { Record.id = value; } }
		public string Title { get { return Record.title; } set { Record.title = value; } }
		public string AccountName { get { return Record.accountName; } set { Record.accountName = value; } }
		public string AccountType { get { return Record.accountType; } set { Record.accountType = value; } }
	}

	/// <summary>
	/// The event's fields; reminders and attendees are kept by the derived event.
	/// </summary>
	public abstract class BaseCalendarEvent<T> : DataItem<T> where T : BaseCalendarEventRecord, new()
	{
		public BaseCalendarEvent() { }
		public BaseCalendarEvent(T record) : base(record) { }

		public int Id { get { return Record.Id; } set { Record.Id = value; } }
		public string Title { get { return Record.Title; } set { Record.Title = value; } }
		public string Place { get { return Record.Place; } set { Record.Place = value; } }
		public string Description { get { return Record.Description; } set { Record.Description = value; } }
		public string Notes { get { return Record.Notes; } set { Record.Notes = value; } }
		public int CalendarId { get { return Record.CalendarId; } set { Record.CalendarId = value; } }
		public string CalendarName { get { return Record.CalendarName; } set { Record.CalendarName = value; } }
		public string AccountName { get { return Record.AccountName; } set { Record.AccountName = value; } }
		public string AccountType { get { return Record.AccountType; } set { Record.AccountType = value; } }
		public bool AllDay { get { return Record.AllDay; } set { Record.AllDay = value; } }
		public bool HasAlarm { get { return Record.HasAlarm; } set { Record.HasAlarm = value; } }
		public DateTime StartTime { get { return Record.StartTime; } set { Record.StartTime = value; } }
		public DateTime EndTime { get { return Record.EndTime; } set { Record.EndTime = value; } }
		public TimeSpan Duration { get { return Record.Duration; } set { Record.Duration = value; } }
		public string TimeZone { get { return Record.TimeZone; } set { Record.TimeZone = value; } }
		public CalendarEventRepeatType Repeat { get { return Record.Repeat; } set { Record.Repeat = value; } }
		public int Interval { get { return Record.Interval; } set { Record.Interval = value; } }
		public int RepeatCount { get { return Record.RepeatCount; } set { Record.RepeatCount = value; } }
		public DateTime RepeatUntilTime { get { return Record.RepeatUtilTime; } set { Record.RepeatUtilTime = value; } }
		public CalendarEventStatus Status { get { return Record.Status; } set { Record.Status = value; } }
		public CalendarEventVisibility Visibility { get { return Record.Visibility; } set { Record.Visibility = value; } }
		public CalendarEventTransparency IsTransparency { get { return Record.Transparency; } set { Record.Transparency = value; } }
		public int OriginID { get { return Record.OriginID; } set { Record.OriginID = value; } }
		public DateTime OriginDate { get { return Record.OriginDate; } set { Record.OriginDate = value; } }
	}
}
