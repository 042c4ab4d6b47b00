/*
 * Disposable source that returns all recording records in one list.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ZALRELIN.Device.Base
{
    public interface IIOSRecordingDB : IDisposable
    {
        IList<BaseIOSRecordingRecord> GetAllRecordings();
    }
}
