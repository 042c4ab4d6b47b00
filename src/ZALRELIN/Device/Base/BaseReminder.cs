/*
 * Generic reminder item whose properties each forward get and set to the matching field of Record,
 * with no state kept beside the record. T must derive from BaseReminderRecord and have a public
 * parameterless constructor, which the record-taking and parameterless constructors rely on. Save
 * is abstract: each subclass decides how the item reaches its device, returning an IAsyncTask and
 * reporting through the completed handler with the given user state.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
	abstract public class BaseReminder<T> : DataItem<T>, IReminder where T : BaseReminderRecord, new()
	{
		public BaseReminder(){}
		public BaseReminder(T record) : base(record){}

		/// <summary>
		/// Saves the reminder to the device of the manager whose item it is.
		/// </summary>
		public abstract IAsyncTask Save(SyncItemCompletedHandler completed, object userState);

		public int Id {get { return Record.id; } set { Record.id = value; }}
		public string Title {get { return Record.title; } set { Record.title = value; }}
		public string Description {get { return Record.description; } set { Record.description = value; }}
		public DateTime AddedTime {get { return Record.addedTime; } set { Record.addedTime = value; }}
		public DateTime ModifiedTime {get { return Record.modifiedtime; } set { Record.modifiedtime = value; }}
		public DateTime DueTime {get { return Record.duetime; } set { Record.duetime = value; }}
		public DateTime CompletionTime {get { return Record.completiontime; } set { Record.completiontime = value; }}
		/// <summary>
		/// The recurrence settings from here on are independent fields, so setting one does not
		/// adjust any of the others.
		/// </summary>
		public ReminderRepeatType Repeat {get { return Record.repeat; } set { Record.repeat = value; }}
		public DateTime EndRepeatTime {get { return Record.endrepeattime; } set { Record.endrepeattime = value; }}
		public int RepeatCount {get { return Record.repeatcount; } set { Record.repeatcount = value; }}
		public int RepeatInterval {get { return Record.repeatinterval; } set { Record.repeatinterval = value; }}
		/// <summary>
		/// Hands out the record's array itself, so changing its elements changes the record without
		/// going through this setter.
		/// </summary>
		public int[] RepeatDays {get { return Record.repeatdays; } set { Record.repeatdays = value; }}
		public ReminderRepeatWeekOfMonth RepeatWeekOfMonth {get { return Record.repeatweekofmonth; } set { Record.repeatweekofmonth = value; }}
		public DayOfWeek RepeatWeekDay {get { return Record.repeatweekday; } set { Record.repeatweekday = value; }}
		public ReminderPriorityLevel Priority {get { return Record.priority; } set { Record.priority = value; }}
		public string List {get { return Record.list; } set { Record.list = value; }}
		public string LocationTitle {get { return Record.locationtitle; } set { Record.locationtitle = value; }}
		public string Location {get { return Record.location; } set { Record.location = value; }}
    }
}
