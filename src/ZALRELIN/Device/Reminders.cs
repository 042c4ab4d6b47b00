using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface IReminder : IDataItem, IIntIdKeyDataItem, IMobileItemSync, IMobileAssignable
	{
		DateTime AddedTime { get; set; }
		DateTime CompletionTime { get; set; }
		string Description { get; set; }
		DateTime DueTime { get; set; }
		DateTime EndRepeatTime { get; set; }
		string List { get; set; }
		string Location { get; set; }
		string LocationTitle { get; set; }
		DateTime ModifiedTime { get; set; }
		ReminderPriorityLevel Priority { get; set; }
		ReminderRepeatType Repeat { get; set; }
		int RepeatCount { get; set; }
		int[] RepeatDays { get; set; }
		int RepeatInterval { get; set; }
		ReminderRepeatWeekOfMonth RepeatWeekOfMonth { get; set; }
		string Title { get; set; }
		DayOfWeek RepeatWeekDay { get; set; }
	}

	public interface IReminderList : IList<IReminder>, IMobileListSync
	{
		void RejectChanges();
		/// <summary>
		/// A new reminder (saved with the list).
		/// </summary>
		IReminder Add(string title, DateTime dueTime);

		/// <summary>
		/// The reminder with the id, or null.
		/// </summary>
		IReminder Find(int id);
	}

	public interface IReminderManager : IMobileReadSync, IMobileResManager, IMobilePrepareSaveSync
	{
		IReminderList Reminders { get; }
		IAsyncTask ClearAll(SyncCompletedHandler callback, object userState);
	}

	public interface IAlarmClock : IDataItem, IIntIdKeyDataItem
	{
		string Label { get; }
		bool Vibrate { get; }
		string RingTone { get; }
		AlarmRepeats Repeat { get; }
		int Hour { get; }
		int Minutes { get; }
		bool Snooze { get; }
		bool Enabled { get; }
		string UID { get; set; }
	}

	public interface IAlarmClockList : IList<IAlarmClock>, ICollection, IMobileListSync
	{
		new int Count { get; }
		void RejectChanges();
		IAlarmClock Add(string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate);
		IAlarmClock Find(int id);
	}

	public interface IAlarmClockManager : IMobileResManager, IMobilePrepareSaveSync
	{
		IAlarmClockList Alarms { get; }
		IAsyncTask ClearAll(SyncCompletedHandler callback, object userState);
	}
}
