/*
 * Raised by Service when a device service fails to start; it keeps the service name next to the
 * message and error code.
 */
namespace ZALRELIN.Device.IOS.Protocols
{
    public sealed class ServiceStartException : MobileIOException
    {
        private string serviceName;

        internal ServiceStartException(string message, string serviceName, int errorCode) :
            base(message, errorCode)
        {
            this.serviceName = serviceName;
        }

        public string ServiceName
        {
            get { return serviceName; }
        }
    }
}
