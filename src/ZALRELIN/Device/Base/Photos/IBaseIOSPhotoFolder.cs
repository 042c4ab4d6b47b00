/*
 * Adds an int id to a photo folder.
 */
using ZALRELIN.Connection;

namespace ZALRELIN.Device.Base.Photos
{
    internal interface IBaseIOSPhotoFolder : IPhotoFolder
    {
        int IntId { get; }
    }
}
