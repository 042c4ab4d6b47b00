/*
 * Declares a disposable voicemail store that reads IOSVoicemailRecord lists and writes IVoicemail
 * items one at a time, with ClearAll and Commit.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;
using ZALRELIN.ExtensionMethods;

namespace ZALRELIN.Device.Base
{
    public interface IVoicemailDB :IDisposable
    {
        bool Exists { get; }
        int GetCount();
        IList<IOSVoicemailRecord> GetItems();
        int UpdateItem(IVoicemail item);
        int ClearAll();
        void Commit();
    }
}
