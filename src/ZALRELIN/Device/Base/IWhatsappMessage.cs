/*
 * Declares a disposable WhatsApp message store. Attachments have their own list, count, total size
 * and UpdateAttachment. Chats are read as thread records and written back as whole thread items.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    public interface IWhatsappMessage :IDisposable
    {
        bool Exists { get; }
        IList<BaseWhatsappMsgAttachmentRecord> GetWhatsappAttachmentsItem();
        int GetWhatsappAttachmentsCount();
        long GetTotalAttachmentSize();
        int GetWhatsappMsgTotalCount();
        int GetWhatsappChatCount();
        /// <summary>
        /// Unlike the WeChat store, chats here are keyed by an int id rather than a string.
        /// </summary>
        int GetWhatsappChatMsgCount(int chatid);
        IList<BaseWhatsappMsgThreadRecord> GetItems();
        int UpdateItem(BaseWhatsappMessageThreadItem<BaseWhatsappMsgThreadRecord> item);
        int UpdateAttachment(IWhatsappAttachment attachment);
        int ClearAll();
        void BeginUpdate();
        void EndUpdate();
    }
}
