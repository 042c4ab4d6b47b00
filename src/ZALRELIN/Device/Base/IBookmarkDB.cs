/*
 * Declares a disposable bookmark store. GetItems returns BaseIOSBookmarkRecord lists, UpdateItem
 * takes a bookmark item built over that record type, and BeginUpdate and EndUpdate come as a pair.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    public interface IBookmarkDB : IDisposable
    {
        bool Exists { get; }
        int GetBookmarksCount();
        IList<BaseIOSBookmarkRecord> GetItems();
        int UpdateItem(BaseIOSBookmark<BaseIOSBookmarkRecord> item);
        int ClearAll();
        void BeginUpdate();
        void EndUpdate();
    }
}
