/*
 * Holds buffer size constants: 512 KiB for reads and 1 MiB for writes, with writes capped at 2
 * MiB.
 */
namespace ZALRELIN.Device.IOS.Protocols;

internal static class IOSBufferConfig
{
    public const int DefaultReadBufferSize = 0x80000;
    public const int DefaultWriteBufferSize = 0x100000;
    public const int BufferInterval = 20;
    public const int MaxWriteBufferSize = 0x200000;
}
