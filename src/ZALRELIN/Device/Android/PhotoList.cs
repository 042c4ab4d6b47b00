/*
 * Holds the photos of one PhotoFolder and creates new entries from a Video or from a destination
 * file name. Any committed photo also registers a change on the owner's folder list. File names
 * longer than 255 UTF-8 bytes are cut down while keeping their extension, and a numbered suffix is
 * appended while the shortened name collides with an existing file name, compared
 * case-insensitively.
 */
using System;
using System.IO;
using System.Text;

namespace ZALRELIN.Device.Android
{
    internal class PhotoList : DataItemList<Photo, IPhoto>, IPhotoList
    {
        private PhotoFolder folder;

        public PhotoList(PhotoFolder folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Calls IncVersion on the owner's folder list so that a commit of any photo also counts as
        /// a change there. Folders must implement DataItemListInternal, or the cast throws.
        /// </summary>
        protected override void OnItemCommited(DataItemCommitEventArgs e)
        {
            base.OnItemCommited(e);
            ((DataItemListInternal)folder.Owner.Folders).IncVersion();
        }

        public IPhoto Add(Video video)
        {
            var photo = new Photo(folder, video);
            base.Add(photo);
            return photo;
        }

        public IPhoto Add(string destFileName)
        {
            var now = DateTime.Now;
            return this.Add(destFileName, MediaType.Image, now, now);
        }

        public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            // A root containing a colon indicates a Windows-style source path such as a drive
            // letter. Only its file name is kept before joining it to the folder path.
            if (UnixPath.GetPathRoot(destFileName).Contains(":"))
            {
                destFileName = UnixPath.GetFileName(destFileName);
            }

            destFileName = this.CheckTrimAutoIncreaceFileName(destFileName);

            var path = UnixPath.Combine(folder.Path, destFileName);
            var fileName = UnixPath.GetFileNameWithoutExtension(destFileName);
            //因为名称比较短，id没必要唯一,以上传时为准
            var photo = new Photo(this.folder, 0, fileName, path, mediaType, createTime, modifiedTime);
            base.Add(photo);
            return photo;
        }
        /// <summary>
        /// Names of 255 UTF-8 bytes or fewer are returned unchanged with no conflict check. For
        /// example, a 300-byte name ending in .jpg keeps its first 251 bytes plus .jpg, 255 bytes
        /// in total. On a clash it becomes its first 248 bytes plus (1).jpg, then (2) and so on.
        /// </summary>
        public string CheckTrimAutoIncreaceFileName(string fileName)
        {
            var destFileName = fileName;
            var destFileNameInByte = Encoding.UTF8.GetBytes(fileName);
            if (destFileNameInByte.Length > 255)
            {   //保留后缀名
                var extension = UnixPath.GetExtension(fileName);
                var bareFileName = UnixPath.GetFileNameWithoutExtension(fileName);
                var extLen = Encoding.UTF8.GetByteCount(extension);
                destFileName = Encoding.UTF8.GetString(destFileNameInByte, 0, 255 - extLen)
                    + extension; //目标文件名由中文的情况下，会自动截断,进行自动截断操作
                var i = 1;
                while (this.Contains(destFileName))
                {   //重命名冲突,有冲突，重命名末尾添加序号
                    var trimDesFileNameAuto = string.Format("({0})", i);
                    // The suffix is ASCII, so its character count equals its byte count. Because
                    // the original byte length already exceeds 255 inside this block, this branch
                    // is the one taken.
                    if (destFileNameInByte.Length + trimDesFileNameAuto.Length > 255)
                    {
                        destFileName = Encoding.UTF8.GetString(destFileNameInByte, 0, 255 - trimDesFileNameAuto.Length - extLen)
                            + trimDesFileNameAuto + extension;
                    }
                    else
                    {
                        destFileName = bareFileName + trimDesFileNameAuto + extension;
                    }
                    i++;
                }
            }
            return destFileName;
        }

        /// <summary>
        /// Matches on the file name only, with ordinal case-insensitive comparison, so two names
        /// differing only by case count as the same file.
        /// </summary>
        public bool Contains(string fileName)
        {
            foreach(IPhoto photo in this)
            {
                if (string.Equals(((IFileMedia)photo).FileName, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false; 
        }

        /// <summary>
        /// Id is an int, so only a boxed int of the same value matches. A long or a string holding
        /// the same number never matches.
        /// </summary>
        public Photo Find(object id)
        {
            foreach (Photo item in this)
            {
                if (item.Id.Equals(id))
                {
                    return item;
                }
            }
            return null;
        }

        IPhoto IPhotoList.Find(object id)
        {
            return Find(id);
        }
    }
}
