/*
 * Builds the query that sends a remove action under the "ftp" namespace.
 */
using System;
using ZALRELIN.Device.Android.Protocols;
using System.Xml.Serialization;
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [Serializable]
    public class FTPStopQuery : IQQuery
    {
        public FileAction action;
        public FTPStopQuery()
            : base("ftp")
        {
            action = FileAction.remove;
        }
       
    }
}
