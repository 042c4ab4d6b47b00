/*
 * Lets a running task be pointed at a different device serial.
 */
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    public interface IADBTransportTask
    {
        string DeviceSn { get; set; }
    }
}
