/*
 * Declares a disposable WeChat message store. It counts all messages, chats, and messages per
 * WeChat id string. It lists chat records and attachment records separately and updates a whole
 * chat thread item at once.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    public interface IWeChatMessage : IDisposable
    {
        bool Exists { get; }
        int GetWeChatMsgTotalCount();
        int GetWeChatChatCount();
        int GetWeChatChatMsgCount(string wechatid);
        IList<BaseWeChatChatRecord> GetItems();
        IList<BaseWeChatAttachmentRecord> GetAttachments();
        int UpdateItem(BaseWeChatMessageThreadItem<BaseWeChatChatRecord> item);
        int ClearAll();
        void BeginUpdate();
        void EndUpdate();
        void Commit();

        /// <summary>
        /// Takes a chat id string and returns that chat's maximum local id as an int.
        /// </summary>
        int GetMaxLocalId(string chatid);
    }
}
