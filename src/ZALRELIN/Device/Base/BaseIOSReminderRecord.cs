/*
 * Reminder record fields plus the uid and uuid text of an iOS reminder.
 */
namespace ZALRELIN.Device.Base
{
    public class BaseIOSReminderRecord : BaseReminderRecord
    {
        public string uid;
        public string uuid;
    }
}
