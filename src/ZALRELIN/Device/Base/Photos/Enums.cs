/*
 * Album subclasses, real-or-virtual album types, and EXIF orientation codes.
 */
namespace ZALRELIN.Device.Base.Photos
{
    internal enum AlbumSubClass
    {
        Unknown = 0,
        Default =1,
        Normal = 2,
        Face = 3,
        Event = 4,
        Library = 5
    }

    internal enum AlbumType
    {
        Real=0,
        Virtual=1
    }

    /// <summary>
    /// Values 1 to 8 follow the EXIF Orientation tag, with 0 for Unknown; the Flip members are the
    /// mirrored variants.
    /// </summary>
    internal enum EXIFOrientation : int
    {
        Unknown = 0,
        Top = 1,//up
        TopFlip = 2,
        Bottom = 3,//down
        BottomFlip = 4,
        LeftFlip = 5,
        Left = 6,//left
        RightFlip = 7,
        Right = 8//right
    }
}
