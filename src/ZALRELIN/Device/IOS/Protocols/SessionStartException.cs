/*
 * Exception type for a failed session start, with message and error code.
 */
namespace ZALRELIN.Device.IOS.Protocols
{
    public sealed class SessionStartException : MobileIOException
    {
        public SessionStartException(string message, int errorCode) :
            base(message, errorCode)
        {
        }
    }
}
