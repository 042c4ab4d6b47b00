/*
 * Declares a disposable photo store. GetPhotos is overloaded on folder type: a photo folder yields
 * IOSPhotoRecord lists, while a favorite folder yields IOSFavoriteItemRecord lists.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;

namespace ZALRELIN.Device.Base.Photos
{
    internal interface IPhotoDB : IDisposable
    {
        bool Exists { get; }
        int GetPhotoCount();
        IList<IOSPhotoFolderRecord> GetAlbums();
        IList<IOSFavoriteFolderRecord> GetFavoriteAlbums();
        IList<IOSPhotoRecord> GetPhotos(IBaseIOSPhotoFolder folder);
        IList<IOSFavoriteItemRecord> GetPhotos(IBaseIOSFavoriteFolder folder);
        IOSPhotoRecord GetPhoto(string uid);
    }


    /// <summary>
    /// Values are EXIF tag numbers. The four small ones are GPS-directory tags: 1 and 3 are the
    /// latitude and longitude references, and 2 and 4 are the values.
    /// </summary>
    internal enum ImagePropType
    {
        Orientation = 0x112,//274
        DateTime = 0x132, // 306
        ExifDTOrig = 0x9003, // 36867
        latitude = 0x2,
        longitude = 0x4,
        LatitudeRef = 0x01,
        LongitudeRef = 0x3
    }
}
