/*
 * Contract for an archive file: its size, its directory, a read stream, and creation through a
 * returned stream or from a given one.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.Backup.Archive
{
    public interface IArchiveFileInfo : IArchiveFileSystemInfo
    {
        Int64 Length { get; }

        String DirectoryName { get; }

        IArchiveDirectoryInfo Directory { get; }        

        Stream OpenRead();

        Stream Create();

        void Create(Stream stream);
    }
}
