/*
 * Declares a disposable WhatsApp contact store that reads BaseWhatsappContactRecord lists and
 * updates contact items built over that record type, with BeginUpdate and EndUpdate as a pair.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    public interface IWhatsappContacts :IDisposable
    {
        bool Exists { get; }
        int GetWhatsappContactsCount();
        IList<BaseWhatsappContactRecord> GetItems();
        int UpdateItem(BaseWhatsappContactItem<BaseWhatsappContactRecord> item);
        int ClearAll();
        void BeginUpdate();
        void EndUpdate();
    }
}
