/*
 * Declares the blocked-list store contract: entries are typed as Number or Email, read back as a
 * collection of IOSBlockedCallItemRecord, and written one item at a time together with a country
 * code, alongside ClearAll and Commit.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;


namespace ZALRELIN.Device.Base
{
    public enum BlockedItemType
    {
        Number,
        Email
    }


    internal interface IBlockedListDB
    {

        bool Exists { get; }
        int GetCount();
        long GetDBSize();
        ICollection<IOSBlockedCallItemRecord> GetItems();
        int UpdateItem(IIOSBlockedCallItem item,string countryCode);
        int ClearAll();
        void Commit();
    }
}
