namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The music side of the media library.
    /// </summary>
    internal class IOSMusicManager
    {
        /// <summary>
        /// Audio formats the player takes as music and audiobooks.
        /// </summary>
        internal static string[] supportFileExtensions = new string[] { "m4p", "mp3", "m4a", "aac", "wav", "aif", "m4b" };
    }
}
