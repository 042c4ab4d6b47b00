/*
 * Declares a disposable browser-history store. GetItems returns BaseBrowserHistoryRecord lists,
 * UpdateItem takes a history item built over that record type, and BeginUpdate and EndUpdate come
 * as a pair.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    public interface IBrowserHistoryDB : IDisposable
    {
        bool Exists { get; }
        int GetBrowserHistoryCount();
        IList<BaseBrowserHistoryRecord> GetItems();
        int UpdateItem(BaseBrowserHistory<BaseBrowserHistoryRecord> item);
        int ClearAll();
        void BeginUpdate();
        void EndUpdate();
    }
}
