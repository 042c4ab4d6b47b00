/*
 * Holds one call log entry as public fields on top of DataRecord: an id and uid, the number, start
 * time and duration, call type and extended call type, contact id and name, location, service
 * provider and a read flag.
 */
using System;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Summary description for CallLogRecord
    /// </summary>
    public class BaseCalllogRecord : DataRecord
    {
        public int id;
        public string uid;
        public string number;
        public DateTime time;
        public TimeSpan duration;
        public CallType calltype;
        public ExtCallType extcalltype;
        public int contactid;
        public string contactName;
        public string location;
        public string serviceprovider;
        public bool read;
    }
}
