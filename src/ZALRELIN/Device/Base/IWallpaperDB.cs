/*
 * Declares the wallpaper store contract: existence, count and byte size, record reads as a
 * collection, and single-item updates with ClearAll and Commit.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    internal interface IWallpaperDB
    {
        bool Exists { get; }
        int GetCount();
        long GetDBSize();
        ICollection<BaseWallpaperRecord> GetItems();
        int UpdateItem(IWallpaper item);
        int ClearAll();
        void Commit();
    }
}
