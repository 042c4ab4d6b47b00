/*
 * Holds the photos of one folder and numbers them as they are added from device listings, so a
 * photo id is unique only within its own list.
 */
using System;

namespace ZALRELIN.Device.Symbian
{
    internal class PhotoList : DataItemList<Photo, IPhoto>, IPhotoList
    {
        PhotoFolder folder;
        public PhotoList(PhotoFolder folder)
        {
            this.folder = folder;
        }

        #region IPhotoList Members

        public IPhoto Find(object id)
        {
            foreach (IPhoto photo in this)
            {
                // object.Equals compares the boxed int ids: Find(3) matches a photo with id 3,
                // while Find(3L) or Find("3") do not.
                if (object.Equals(((IObjectIdKeyDataItem)photo).Id, id))
                    return photo;
            }
            return null;
        }

        /// <summary>
        /// Per-list counter: the first photo added gets 1 and the next gets 2, so two folders can
        /// each hold a photo with id 1.
        /// </summary>
        int maxId;

        public IPhoto AddPhoto(IDeviceFileInfo fileInfo, FileManager fileManager)
        {
            Photo photo = new Photo(folder, fileManager, fileInfo);
            photo.Id = ++maxId;
            Add(photo);
            return photo;
        }

        #endregion

        #region IFilesList Members


        public IPhoto Add(string destFileName)
        {
            throw new NotSupportedException();
        }

        public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
