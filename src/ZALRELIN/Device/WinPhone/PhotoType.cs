namespace ZALRELIN.Device.WinPhone
{
    /// <summary>
    /// Where a photo on the phone belongs: the picture folders, the camera roll (also recorded
    /// clips), or the instant captures filed as their own media type.
    /// </summary>
    public enum PhotoType
    {
        AllPhotos,
        Camera,
        Instant
    }
}
