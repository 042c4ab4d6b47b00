/*
 * Contract for a directory inside a backup archive: its parent, child listings at a chosen search
 * depth, lookup by name, and creation.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.Backup.Archive
{
    public interface IArchiveDirectoryInfo : IArchiveFileSystemInfo
    {
        IArchiveDirectoryInfo Parent { get;  }

        IArchiveDirectoryInfo[] GetDirectories(SearchOption searchOption);

        IArchiveFileInfo[] GetFiles(SearchOption searchOption);

        IArchiveDirectoryInfo GetDirectoryInfo(String directoryName);

        IArchiveFileInfo GetFileInfo(String fileName);

        void Create();
    }
}
