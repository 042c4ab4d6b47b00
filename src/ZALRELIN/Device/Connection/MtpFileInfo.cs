/*
 * Presents an MTP file as a mutable file, built on the lazy resolution in MtpFileSystemInfo.
 * Reading goes through MtpFileStream.OpenRead on the resolved object. Writing creates a new
 * MtpFileStream under the parent folder by name, so the target need not exist yet. The MIME type
 * is derived from the file name and cached.
 */
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.Connection
{
    class MtpFileInfo : MtpFileSystemInfo, IMutableFileInfo, IFileInfo, IFileSystemInfo, IFileSystemInfoExists, IFileSystemInfoName, IFileSystemInfoTime, IFileSystemInfoLength, IFileProvider, IFileConsumer, IFileSystemInfoDeletion, IMutableFileSystemInfo
    {
        /// <summary>
        /// Cached after the first non-empty lookup; an empty result is looked up again on the next
        /// read.
        /// </summary>
        private string mimeType;
        public MtpFileInfo(MtpFileObject mtpObject)
            : base(mtpObject)
        {
        }

        public MtpFileInfo(MtpDevice device, string path)
            : base(device, path)
        {
        }

        /// <summary>
        /// For a file that may not exist yet under a known parent; Init resolves it by name.
        /// </summary>
        public MtpFileInfo(MtpFileObject parentObject, string name)
            : base(parentObject, name)
        {
        }

        public string MimeType
        {
            get
            {
                if (string.IsNullOrEmpty(mimeType))
                {
                    mimeType = MimeTypes.MimeTypeByFileName(Name);
                }
                return mimeType;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public IDirectoryInfo Directory
        {
            get
            {
                return Parent;
            }
        }

        /// <summary>
        /// The stream is made under ParentHandle with this name, so a file can be written before it
        /// exists; options are not passed on.
        /// </summary>
        public Stream Create(System.IO.FileOptions options)
        {
            return MtpFileStream.Create(ParentHandle, Name);
        }

        public Stream Open(FileStreamAccess access, System.IO.FileOptions options)
        {
            Init();
            // Only Read opens the existing object; every other access value starts a new write
            // stream.
            if (access == FileStreamAccess.Read)
            {
                return OpenRead(options);
            }
            return Create(options);
        }

        public Stream OpenRead(System.IO.FileOptions options)
        {
            Init();
            return MtpFileStream.OpenRead(mtpObject);
        }

        public long Length
        {
            get
            {
                Init();
                if (mtpObject != null)
                {
                    return PlatformAdapter.GetMtpFileSize(mtpObject);
                }
                // -1 marks a file that does not resolve, as distinct from an empty file of length
                // 0.
                return -1;
            }
        }
    }
}
