/*
 * Declares a disposable reminder store. GetItems returns BaseIOSReminderRecord lists, and
 * UpdateItem takes an IIOSReminder, so written items carry a UID and a UUID.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;


namespace ZALRELIN.Device.Base
{
    public interface IReminderDB : IDisposable
    {
        bool Exists { get; }
        int GetCount();
        IList<BaseIOSReminderRecord> GetItems();

        int UpdateItem(IIOSReminder item);

        int ClearAll();

        void Commit();
    }
}
