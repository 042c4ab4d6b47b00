/*
 * Adds read-only UID and UUID strings to a reminder.
 */
namespace ZALRELIN.Device.Base
{
    public interface IIOSReminder : IReminder
    {
        string UID { get; }
        string UUID { get; }
    }
}
