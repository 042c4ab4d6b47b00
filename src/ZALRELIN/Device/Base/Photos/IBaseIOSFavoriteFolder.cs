/*
 * Adds an int id and a settable key-photo id string to a favorite folder.
 */
using ZALRELIN.Connection;

namespace ZALRELIN.Device.Base.Photos
{
    internal interface IBaseIOSFavoriteFolder : IFavoriteFolder
    {
        int IntId { get; }
        string KeyPhotoId { get; set; }
    }
}
