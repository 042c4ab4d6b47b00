/*
 * Unsigned base lets codes above 0x7FFFFFFF, such as 0xe00002bc, fit.
 */
namespace ZALRELIN.Device.Interop.Mac
{
    public enum kern_return_t : uint
    {
        SUCCESS = 0x0,
        INVALID_ADDRESS = 0x1,
        Error = 0xe00002bc,
        Timeout = 0xe00002d6,
    }
}
