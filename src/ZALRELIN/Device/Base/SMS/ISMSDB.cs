/*
 * Declares a disposable SMS store. Threads, all messages, one thread's messages, and per-message
 * attachments are read as record lists. Threads, messages and attachments are each written through
 * their own Update method, and attachment file names and total size are also exposed.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base.SMS
{
    internal interface ISMSDB : IDisposable
    {
        bool Exists { get; }
        int GetMsgCount();
        IList<IOSThreadRecord> GetThreads();
        IList<IOSSmsRecord> GetItems();
        IList<IOSSmsRecord> GetItems(IBaseIOSSmsThread thread);
        /// <summary>
        /// Needs the SMS root path and a hash-file-name flag as well as the message.
        /// </summary>
        IList<IOSAttachmentRecord> GetAttachments(IBaseIOSSmsItem item, string smsRootPath, bool useHashFileName);
        int UpdateThread(IBaseIOSSmsThread thread);
        int UpdateMsg(IBaseIOSSmsItem item);
        int UpdateAttachment(IBaseIOSAttachment attachment);
        int ClearAll();
        IList<string> GetAllAttachmentFileFullNameList();
        long GetTotalAttachmentSize();
        void BeginUpdate();
        void EndUpdate();
    }
}
