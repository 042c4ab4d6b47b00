/*
 * Declares device file and directory operations that report success as a bool or hand back a
 * Stream; paths are plain strings, and IDisposable ends the instance's use.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.IOS
{
    internal interface IFileSystem : IDisposable
    {
        /// <summary>
        /// 获取设备上指定文件的信息
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="info">传入的变量,返回时包含知道的文件信息</param>
        /// <returns>返回true代表成功</returns>
        bool GetFileInfo(out DevFileInfo info, string filePath);
        Stream Open(string filePath, OpenMode type);
        /// <summary>
        /// This overload adds a byte offset and a length alongside the open mode.
        /// </summary>
        Stream Open(string path, OpenMode openMode, long offset, long length);
        Stream Create(string filePath);
        string[] GetFiles(string directory);
        string[] GetDirectories(string directory);
        /// <summary>
        /// FileType is a Flags enum, so one call can ask for several kinds, e.g. File | Folder is
        /// 0x3.
        /// </summary>
        string[] GetFiles(string directory, FileType fileType);

        /// <summary>
        /// 获取指定路径下的所有文件(包括子目录)
        /// </summary>
        /// <param name="fPath">指定路径下</param>
        /// <returns>包括子目录的文件集合</returns>
        string[] GetDirectorAllFiles(string fPath);

        bool CreateDirectory(string directory);

        /// <summary>
        /// 删除目录下所有的内容
        /// </summary>
        /// <param name="directory">iPod上的目录</param>
        /// <returns>如果执行成功返回true，否则返回false</returns>
        bool DeleteDirectory(string directory);

        bool DirectoryExists(string directory);

        /// <summary>
        /// 删除文件
        /// </summary>
        bool DeleteFile(string filePath);

        bool FileExists(string filePath);
        bool Rename(string filePath, string name);
    }
}
