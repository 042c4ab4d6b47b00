/*
 * Declares file kinds as Flags bits, thumbnail sizing modes and file open modes.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    [Flags]
    enum FileType
    {
        File = 0x00000001,
        Folder = 0x00000002,
        BlockDevice = 0x00000004,
        CharDevice = 0x00000008,
        FIFO = 0x00000010,
        Link = 0x00000020,
        FileMask = 0x00000040,
        Socket = 0x00000080,
        Unknown = 0x00000100,
    }

    enum ThumbSizeMode
    {
        Zoom,//缩小方式
        Adjust//缩放方式，会导致实际大小变小
    }

    enum OpenMode
    {
        /// <summary>
        /// These values are not bits: WriteNew is 3, equal to ReadOnly | ReadWrite, so compare
        /// modes by equality rather than by masking.
        /// </summary>
        None = 0x00000000,
        ReadOnly = 0x00000001,
        ReadWrite = 0x00000002,
        WriteNew = 0x00000003,
        Additional = 0x00000005
    }
}
