/*
 * Entry point for MTP file access on one device. It hands out directory and file wrappers for
 * Unix-style paths, and these resolve themselves on first use. Move, Rename and Copy are not
 * supported and throw NotSupportedException.
 */
using System;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// MTP 文件服务接口
    /// </summary>
    class MtpFileService : IFileService
    {

        /// <summary>
        /// Stored and returned only; GetDirectoryInfo and GetFileInfo take their paths as given and
        /// do not combine them with it.
        /// </summary>
        private string currentDirectory;
        private MtpDevice device;
        public MtpFileService(MtpDevice device)
        {
            this.device = device;
        }

        public string CurrentDirectory
        {
            get
            {
                return currentDirectory;
            }
            set
            {
                currentDirectory = value;
            }
        }

        public IMutableDirectoryInfo GetDirectoryInfo(string path)
        {
            // No device call happens here; the path is looked up when the returned object is first
            // used.
            return new MtpDirectoryInfo(device, path);
        }

        public IMutableFileInfo GetFileInfo(string path)
        {
            return new MtpFileInfo(device, path);
        }

        public bool Move(string sourceFileName, string destFileName)
        {
            throw new NotSupportedException();
        }

        public bool Rename(string path, string name)
        {
            throw new NotSupportedException();
        }

        public bool Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            throw new NotSupportedException();
        }

        public IPathService PathUtils
        {
            get
            {
                // Uses the shared Unix path helper, the same one MtpFileSystemInfo uses.
                return UnixPathUtilsBase.Instance;
            }
        }
    }
}
