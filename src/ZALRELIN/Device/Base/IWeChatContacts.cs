/*
 * Declares a disposable WeChat contact store. GetItems lists contact records, and GetContactInfo
 * fetches one item by chat id string. UpdateItem writes an item built over the record type, and
 * the store offers both BeginUpdate/EndUpdate and Commit.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    public interface IWeChatContacts : IDisposable
    {
        bool Exists { get; }
        int GetWheChatContactsCount();
        IList<BaseWeChatContactRecord> GetItems();
        BaseWeChatContactItem<BaseWeChatContactRecord> GetContactInfo(string chatid);
        int UpdateItem(BaseWeChatContactItem<BaseWeChatContactRecord> item);
        int ClearAll();
        void BeginUpdate();
        void EndUpdate();
        void Commit();
    }
}
