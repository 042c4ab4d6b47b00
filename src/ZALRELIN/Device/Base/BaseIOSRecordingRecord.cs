/*
 * Holds one voice recording row. IOSRecordingDB's queries alias their columns to exactly these
 * field names, and the rows are read into instances of this class.
 */
using System;
using System.Reflection;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    public class BaseIOSRecordingRecord : DataRecord
    {
        [Obfuscation]
        public long Id;
        [Obfuscation]
        public long SyncId;
        [Obfuscation]
        public DateTime AddedTime;
        [Obfuscation]
        public double Duration;
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public string Path;
    }
}
