/*
 * Presents an MTP folder as a mutable directory in the shared file-system interfaces. Each
 * operation first calls the base Init to resolve the folder from its path or parent, then acts on
 * the resolved object. It lists children, creates the folder through PlatformAdapter when it does
 * not resolve, or deletes it. Name lookups scan the children from GetChidrens, wrapping folders as
 * MtpDirectoryInfo and the listed file kinds as MtpFileInfo. When no usable match is found,
 * GetItem returns an unresolved wrapper for the combined path, so it always returns an object and
 * callers check Exists.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// Inherits the path, lazy resolution and common properties from MtpFileSystemInfo; this class
    /// adds the directory operations.
    /// </summary>
    class MtpDirectoryInfo : MtpFileSystemInfo, IMutableDirectoryInfo, IDirectoryInfo, IFileSystemInfo, IFileSystemInfoExists, IFileSystemInfoName, IFileSystemInfoTime, IDirectoryInfoCreation, IDirectoryInfoDeletion, IFileSystemInfoDeletion, IMutableFileSystemInfo, IDirectoryInfoMakeLink
    {
        /// <summary>
        /// Wraps a folder that is already resolved, as done for children found while listing.
        /// </summary>
        public MtpDirectoryInfo(MtpFileObject mtpObject)
            : base(mtpObject)
        {
        }

        /// <summary>
        /// Keeps only the path; the folder is looked up on first use and may not exist.
        /// </summary>
        public MtpDirectoryInfo(MtpDevice device, string path)
            : base(device, path)
        {
        }

        /// <summary>
        /// The folder is created only when this path does not yet resolve to an existing object, so
        /// Create does nothing for a folder that already exists.
        /// </summary>
        public void Create()
        {
            Init();
            if (mtpObject == null)
            {
                // The folder is created by full path while mtpObject stays null, so a later Exists
                // or listing on this same instance resolves the path again through Init.
                PlatformAdapter.CreateFolder(device, FullName);
            }
        }

        public void Delete(bool recursive)
        {
            Init();
            if (mtpObject != null)
            {
                // Nothing happens when the folder does not resolve; recursive is passed straight
                // to the object's delete.
                mtpObject.deleteMtpFile(recursive);
            }
        }

        public System.Collections.Generic.ICollection<IFileSystemInfo> GetContents(SearchContentOptions searchOptions)
        {
            List<IFileSystemInfo> lists = new List<IFileSystemInfo>(); ;
            Init();
            // An unresolved folder yields an empty collection rather than an error.
            if (mtpObject != null)
            {
                foreach (MtpObject mo in mtpObject.GetChidrens())
                {
                    // Storage entries and any type not listed below are left out of the result.
                    switch (mo.FileType)
                    {
                        case MTP_File_Type.MTP_folder:
                            lists.Add(new MtpDirectoryInfo((MtpFileObject)mo));
                            break;
                        case MTP_File_Type.MTP_normal:
                        case MTP_File_Type.MTP_image:
                        case MTP_File_Type.MTP_music:
                        case MTP_File_Type.MTP_video:
                            lists.Add(new MtpFileInfo((MtpFileObject)mo));
                            break;

                    }

                }
            }


            return lists;
        }

        public IMutableDirectoryInfo GetDirectory(string directoryName)
        {
            // The cast holds because GetItem, when asked for Directory, returns an
            // MtpDirectoryInfo on every path.
            return (IMutableDirectoryInfo)GetItem(directoryName, FileSystemType.Directory);
        }

        public IMutableFileInfo GetFile(string fileName)
        {
            // The cast holds because GetItem, when asked for File, returns an MtpFileInfo on every
            // path.
            return (IMutableFileInfo)GetItem(fileName, FileSystemType.File);
        }

        /// <summary>
        /// Names are compared with ordinal, case-sensitive equality. The first child with that name
        /// ends the search, even if its type does not match expertType.
        /// </summary>
        public IFileSystemInfo GetItem(string itemName, FileSystemType expertType)
        {
            Init();
            if (mtpObject != null)
            {
                foreach (MtpObject mo in mtpObject.GetChidrens())
                {
                    if (string.Equals(mo.Name, itemName))
                    {
                        switch (mo.FileType)
                        {
                            case MTP_File_Type.MTP_folder:
                                if (expertType == FileSystemType.Directory)
                                {
                                    return new MtpDirectoryInfo((MtpFileObject)mo);
                                }
                                break;
                            case MTP_File_Type.MTP_normal:
                            case MTP_File_Type.MTP_image:
                            case MTP_File_Type.MTP_music:
                            case MTP_File_Type.MTP_video:
                                if (expertType == FileSystemType.File)
                                {
                                    return new MtpFileInfo((MtpFileObject)mo);
                                }
                                break;
                        }
                        // Reached when the name matched but the type did not; leaving the loop
                        // builds an unresolved wrapper for the combined path instead.
                        break;
                    }
                }
            }
            // Built without checking the device, so the returned object may not exist; it resolves
            // itself by path on first use.
            string fullPath = PathUtils.Combine(this.FullName, itemName);
            if (expertType == FileSystemType.Directory)
            {
                return new MtpDirectoryInfo(device, fullPath);
            }
            else
            {
                return new MtpFileInfo(device, fullPath);
            }
        }

        /// <summary>
        /// Storage entries and every type other than a folder are reported as File. Unknown means
        /// the folder did not resolve or no child has exactly that name.
        /// </summary>
        public FileSystemType GetItemType(string itemName)
        {
            Init();
            if (mtpObject != null)
            {

                foreach (MtpObject mo in mtpObject.GetChidrens())
                {
                    if (string.Equals(mo.Name, itemName))
                    {
                        switch (mo.FileType)
                        {
                            case MTP_File_Type.MTP_folder:
                                return FileSystemType.Directory;
                            case MTP_File_Type.MTP_normal:
                            case MTP_File_Type.MTP_image:
                            case MTP_File_Type.MTP_music:
                            case MTP_File_Type.MTP_video:
                            case MTP_File_Type.MTP_storage:
                            default:
                                return FileSystemType.File;
                        }
                    }
                }
            }

            return FileSystemType.Unknown;

        }


        /// <summary>
        /// The explicit interface versions share GetItem with the public methods, so both return
        /// the same kind of object.
        /// </summary>
        IDirectoryInfo IDirectoryInfo.GetDirectory(string directoryName)
        {
            return (IDirectoryInfo)GetItem(directoryName, FileSystemType.Directory);
        }

        IFileInfo IDirectoryInfo.GetFile(string fileName)
        {
            return (IFileInfo)GetItem(fileName, FileSystemType.File);
        }

        public void MakeLink(string name, string target, FileSystemType fileType, FileLinkType linkType)
        {
            // Links cannot be made on an MTP folder; callers get NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
