/*
 * Plain field bag for one reminder: times, repeat settings, priority, list and location.
 * BaseReminder exposes each field as a property, and database readers fill the fields directly.
 */
using System;

namespace ZALRELIN.Device.Base
{
	public class BaseReminderRecord : DataRecord
	{
		public int id;
		public string title;
		public string description;
		public DateTime addedTime;
		public DateTime modifiedtime;
		public DateTime duetime;
		public DateTime completiontime;
		public ReminderRepeatType repeat;
		public int repeatinterval;
		public int repeatcount;
		public int[] repeatdays;
		public ReminderRepeatWeekOfMonth repeatweekofmonth;
		public DayOfWeek repeatweekday;
		public DateTime endrepeattime;
		public ReminderPriorityLevel priority;
		public string list;
		public string locationtitle;
		public string location;
	}
}
