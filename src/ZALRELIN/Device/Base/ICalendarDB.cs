/*
 * Declares a disposable calendar store that exposes its path and an iOS version. It reads
 * calendars, events and reminders as separate lists, and SaveCalendar takes calendars and events
 * together and reports a bool.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ZALRELIN.Device.Base
{
    public interface ICalendarDB : IDisposable
    {
        string DBPath { get; }
        System.Version IOSVersion { get; }
        IList<BaseCalendarRecord> GetCalendarList();
        IList<BaseCalendarEventRecord> GetCalendarEventList();
        IList<BaseReminderItemRecord> GetCalendarReminderList();
        bool ClearAll();
        bool SaveCalendar(ICalendarList calendarList, ICalendarEventList calendarEventList);
    }
}
