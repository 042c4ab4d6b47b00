/*
 * Members shared by archive files and directories: names and extension, settable creation and
 * write times, entry type, existence, nesting depth and deletion.
 */
using System;

namespace ZALRELIN.Device.Backup.Archive
{
    public interface IArchiveFileSystemInfo
    {
        String Name { get; }

        String FullName { get; }

        String Extension { get; }

        DateTime CreationTime { get; set; }

        DateTime LastWriteTime { get; set; }

        FileSystemType FileType { get; }

        Boolean Exists { get; }

        Int32 Depth { get; }

        void Delete();
    }
}
