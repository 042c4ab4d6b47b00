namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A track or video of an iPod or iOS media library, keyed by the library's id.
    /// </summary>
    internal interface IIOSMedia : IPlayableMedia, IObjectIdKeyDataItem
    {
    }
}
