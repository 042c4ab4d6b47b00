/*
 * Declares the alarm-clock store contract: existence, count, byte size and Path describe the
 * database, GetItems reads records, and UpdateItem, ClearAll and Commit handle writes.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    internal interface IAlarmClockDB
    {
        bool Exists { get; }
        int GetCount();
        long GetDBSize();
        string Path { get; }
        ICollection<BaseAlarmClockRecord> GetItems();
        int UpdateItem(IAlarmClock item);
        int ClearAll();
        void Commit();
    }
}
