/*
 * Extends the SMS thread contracts with region name, telephony capability, chat identifier, room
 * name and a settable IsMadrid. The two account-check methods each take a login and an isMadrid
 * flag and return a string.
 */
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    public interface IBaseIOSSmsThread : ISmsThread2, ISmsThread, IDataItem, IIntIdKeyDataItem, IMobileItemSync, IRWIntIdKeyDataItem
    {
        void AddAllSmsNumbers();
        string CheckAddAccount(string accountLogin, bool isMadrid);
        string CheckAddAccountLogin(string accountLogin, bool isMadrid);
        string TwoLetterRegionName { get; set; }
        bool TelephonyCapability { get; }
        string ChatIdentifier { get; }
        SmsType SmsType { get; }
        string RoomName { get; }
        bool IsMadrid { get; set; }
    }
}
