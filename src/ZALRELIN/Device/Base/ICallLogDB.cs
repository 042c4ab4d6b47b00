/*
 * Declares a disposable call-log store whose reads return BaseCalllogRecord lists and whose
 * UpdateCallItem takes a country code with each call.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    internal interface ICallLogDB : IDisposable
    {
        bool Exists { get; }
        int GetCallCount();
        IList<BaseCalllogRecord> GetItems();
        int UpdateCallItem(ICallItem item, string countryCode);
        int ClearAll();
        void Commit();
    }
}
