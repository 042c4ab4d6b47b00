/*
 * Provides a logging entry point whose Log method discards every message.
 */
namespace MobileTrans
{
    public static class PhoneTransferTrace
    {
        public static void Log(string message)
        {
        }
    }
}
