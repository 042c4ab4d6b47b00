/*
 * Collects the document files of one AppDocumentItem and builds device paths for newly added
 * files. AddFile places each new file under the card root in AppDocuments/<sandbox name>/ and
 * replaces characters that are invalid in a path with underscores.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class AppDocumentFileList : DataItemList<AppDocumentFile, IAppDocumentFile>, IAppDocumentFileList
    {
        AppDocumentItem owner;
        public AppDocumentFileList(AppDocumentItem owner)
        {
            this.owner = owner;
        }

        public IAppDocumentFile AddFile(string fileName)
        {
            // Each character that is invalid in a path becomes '_', so the combined path below can
            // be used on the device.
            fileName = UnixPath.ReplacePathInvalidChars(fileName, '_');
            string path = UnixPath.Combine(owner.Owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine("AppDocuments", owner.SandBoxName, fileName));
            AppDocumentFile file = new AppDocumentFile(owner, path);
            Add(file);
            return file;
        }

        /// <summary>
        /// Compares full paths with string.Equals, an exact ordinal, case-sensitive match; returns
        /// the first match or null.
        /// </summary>
        public IAppDocumentFile Find(string path)
        {
            foreach (IAppDocumentFile file in this)
            {
                if (string.Equals(file.Path, path))
                {
                    return file;
                }
            }
            return null;
        }
    }
}
