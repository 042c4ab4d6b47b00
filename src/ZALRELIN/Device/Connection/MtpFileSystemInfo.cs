/*
 * Base for the MTP directory and file wrappers. It holds a path and resolves it to an
 * MtpFileObject lazily, either by path through the device or by name under a known parent. Most
 * members call Init first and return a neutral value (File, Normal, default DateTime, false) when
 * nothing resolves, so an object for a missing path stays usable. Init retries only while the
 * object is unresolved; once found, the object is kept and Refresh does not reload it. The parent
 * comes from the resolved object, then a cached parent, then the directory part of the path.
 */
using System;
using System.IO;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.Connection
{
    class MtpFileSystemInfo : IMutableFileSystemInfo, IFileSystemInfo, IFileSystemInfoExists, IFileSystemInfoName, IFileSystemInfoTime, IFileSystemInfoDeletion
    {
        protected MtpDevice device;
        protected MtpFileObject mtpObject;
        protected MtpFileObject parentObject;
        private string path;

        /// <summary>
        /// The path is copied from the resolved object and device stays null, so this form finds
        /// its parent only through the object.
        /// </summary>
        public MtpFileSystemInfo(MtpFileObject mtpObject)
        {
            this.mtpObject = mtpObject;            
            path = mtpObject.FullPath;
        }

        public MtpFileSystemInfo(MtpDevice device, string path)
        {
            this.device = device;
            this.path = path;
        }

        /// <summary>
        /// The device comes from the parent, and the path is the parent's path joined with the
        /// name; Init later looks the name up under the parent.
        /// </summary>
        public MtpFileSystemInfo(MtpFileObject parentObject, string name)
        {
            this.device = parentObject.MTPDevice;
            this.parentObject = parentObject;
            path = PathUtils.Combine(parentObject.FullPath, name);
            
        }

        protected void Init()
        {
            // The lookup runs only while unresolved, so a missing item is looked up again on every
            // call until it appears.
            if (mtpObject == null)
            {
                if (parentObject != null)
                {
                    // The name lookup under a parent takes precedence over the path lookup. This
                    // also applies once ParentHandle has cached a parent on a path-only instance.
                    mtpObject = PlatformAdapter.GetMtpObjectByName(parentObject, Name);
                }
                else if (device != null && !string.IsNullOrEmpty(path))
                {
                    // The path lookup needs both a device and a non-empty path; otherwise
                    // mtpObject stays null.
                    mtpObject = device.GetMtpObjectByPath(path);
                }
            }
        }

        public MtpFileObject Handle
        {
            get
            {
                Init();
                return mtpObject;
            }
        }

        public MtpFileObject ParentHandle
        {
            get
            {
                Init();
                if (mtpObject != null)
                {
                    // When resolved, the object's own parent replaces any cached parent.
                    parentObject = (MtpFileObject)mtpObject.Parent;
                }

                if (parentObject != null)
                {
                    return parentObject;
                }
                if (device != null && !string.IsNullOrEmpty(path))
                {
                    // Last resort: resolve the directory part of the path as a folder. The result
                    // may be null when that folder does not exist.
                    parentObject = new MtpDirectoryInfo(device, System.IO.UnixPath.GetDirectoryName(path)).Handle;
                }
                return parentObject;
            }
        }

        public IMutableDirectoryInfo Parent
        {
            get
            {
                Init();
                return new MtpDirectoryInfo(ParentHandle);
            }
        }

        IDirectoryInfo IFileSystemInfo.Parent
        {
            get
            {
                return this.Parent;
            }
        }

        public string FullName
        {
            get
            {
                // Returned as stored; it is not reread from the device, even after the object
                // resolves.
                return path;
            }
        }

        public string Extension
        {
            get
            {
                return System.IO.UnixPath.GetExtensionWithoutDot(path);
            }
        }

        public FileAttributes Attributes
        {
            get
            {
                Init();
                // An unresolved item reports Normal, the same as a file.
                if (mtpObject != null && mtpObject.FileType == MTP_File_Type.MTP_folder)
                {
                    return System.IO.FileAttributes.Directory;
                }
                return System.IO.FileAttributes.Normal;
            }
            set
            {

            }
        }

        public bool IsHosted
        {
            get
            {
                return false;
            }
        }

        public FileSystemType FileType
        {
            get
            {
                Init();
                if (mtpObject != null && mtpObject.FileType == MTP_File_Type.MTP_folder)
                {
                    return FileSystemType.Directory;
                }
                return FileSystemType.File;
            }
        }


        public IPathService PathUtils
        {
            get
            {
                return UnixPathUtilsBase.Instance;
            }
        }

        /// <summary>
        /// Deletes without recursion; a missing item is ignored.
        /// </summary>
        public void Delete()
        {
            Init();
            if (mtpObject != null)
            {
                mtpObject.deleteMtpFile(false);
            }
        }

        public string LinkTarget
        {
            get
            {
                return string.Empty;
            }
        }

        public void Refresh()
        {
            // Only fills in an unresolved object; an already resolved one is kept as it is.
            Init();
        }

        public bool Exists
        {
            get
            {
                Init();
                return (mtpObject != null);
            }
        }

        public string Name
        {
            get
            {
                // Does not call Init, so before resolution it uses the last segment of the stored
                // path.
                if (mtpObject != null)
                {
                    return mtpObject.Name;
                }
                return System.IO.UnixPath.GetFileName(path); ;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                Init();
                if (mtpObject != null)
                {
                    return mtpObject.CreationTime;
                }
                // An unresolved item returns default(DateTime), which is DateTime.MinValue.
                return new DateTime();
            }
            set
            {
            }
        }

        public DateTime LastWriteTime
        {
            get
            {
                Init();
                if (mtpObject != null)
                {
                    return mtpObject.LastWriteTime;
                }
                return new DateTime();
            }
            set
            {
            }
        }

        public DateTime LastAccessTime
        {
            get
            {
                // Access time is not read from the object; the default value is always returned.
                return new DateTime();
            }
            set
            {
            }
        }

    }
}
