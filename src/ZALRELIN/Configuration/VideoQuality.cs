namespace ZALRELIN.Configuration
{
    /// <summary>
    /// The converter's quality setting; it scales the video bitrate.
    /// </summary>
    public enum VideoQuality
    {
        Low,
        Normal,
        High
    }
}
