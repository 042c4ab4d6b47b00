/*
 * Marks where a driver package lives; only Local makes USBDriverInfo derive a directory from its
 * URL.
 */
namespace ZALRELIN.Device.Connection
{
    public enum DriverLocation
    {
        Local = 0,
        Remote
    }
}
