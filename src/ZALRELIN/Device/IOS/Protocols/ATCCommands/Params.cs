namespace ZALRELIN.Device.IOS.Protocols.ATCCommands;

using System.Reflection;

/// <summary>
/// Marker base class, so only parameter types can be used in AirCommand.
/// </summary>
internal abstract class Params
{
}

/// <summary>
/// Base class for metrics.
/// </summary>
internal class Metrics : Params
{
    /// <summary>
    /// Count.
    /// </summary>
    [Obfuscation()]
    public int _Count;

    /// <summary>
    /// Physical size.
    /// </summary>
    [Obfuscation()]
    public long _PhysicalSize;

    /// <summary>
    /// Purgeable size.
    /// </summary>
    [Obfuscation()]
    public long _PurgeableSize;
}

/// <summary>
/// Asset storage capacity on the device.
/// </summary>
internal class AssetMetrics : Metrics
{
    /// <summary>
    /// Used for applications, browser etc.
    /// </summary>
    [Obfuscation()]
    public Metrics Application;

    /// <summary>
    /// Media books.
    /// </summary>
    [Obfuscation()]
    public Metrics Book;

    /// <summary>
    /// Contacts, calendar etc
    /// </summary>
    [Obfuscation()]
    public Metrics Data;

    /// <summary>
    /// Video AV 
    /// </summary>
    [Obfuscation()]
    public MediaMetrics Media;

    /// <summary>
    /// Photo storage, split by the PhotoMetrics fields.
    /// </summary>
    [Obfuscation()]
    public PhotoMetrics Photo;

    /// <summary>
    /// Ringtones.
    /// </summary>
    [Obfuscation()]
    public Metrics Ringtone;

    /// <summary>
    /// Recording audio.
    /// </summary>
    [Obfuscation()]
    public Metrics VoiceMemo;

    /// <summary>
    /// iTunes stores diagnostics logs.
    /// </summary>
    [Obfuscation()]
    public Metrics Logs;

    /// <summary>
    /// Used for auto-correction dictionary.
    /// </summary>
    [Obfuscation()]
    public Metrics Proofing;

    /// <summary>
    /// Storage not counted in the other categories.
    /// </summary>
    [Obfuscation()]
    public Metrics UserData;

}

/// <summary>
/// Unlike AssetMetrics, this does not derive from Metrics, so it has no totals of its own.
/// </summary>
internal class MediaMetrics
{
    /// <summary>
    /// Book from audible.
    /// </summary>
    [Obfuscation()]
    public Metrics Audiobook;

    /// <summary>
    /// Movies.
    /// </summary>
    [Obfuscation()]
    public Metrics Movie;

    /// <summary>
    /// Playable audio.
    /// </summary>
    [Obfuscation()]
    public Metrics Music;

    /// <summary>
    /// Video clips
    /// </summary>
    [Obfuscation()]
    public Metrics MusicVideo;

    /// <summary>
    /// Audio clips.
    /// </summary>
    [Obfuscation()]
    public Metrics Podcast;

    /// <summary>
    /// VideoPodcast
    /// </summary>
    [Obfuscation()]
    public Metrics VideoPodcast;

    /// <summary>
    /// Videos downloaded from iTunes Store
    /// </summary>
    [Obfuscation()]
    public Metrics TVEpisode;

    /// <summary>
    /// iTunes U
    /// </summary>
    [Obfuscation()]
    public Metrics iTunesU;

    /// <summary>
    /// iTunes U
    /// </summary>
    [Obfuscation()]
    public Metrics iTunesUVideo;

    /// <summary>
    /// Video not bought from a store.
    /// </summary>
    [Obfuscation()]
    public Metrics HomeVideo;
}

/// <summary>
/// Does not derive from Metrics, so only its two fields carry sizes.
/// </summary>
internal class PhotoMetrics
{
    /// <summary>
    /// Photo.
    /// </summary>
    [Obfuscation()]
    public Metrics CameraRoll;

    /// <summary>
    /// Photos stored outside the camera roll.
    /// </summary>
    [Obfuscation()]
    public Metrics Photo;
}

/// <summary>
/// 同步准备参数。
/// </summary>
internal class ReadyForSync : Params
{
    /// <summary>
    /// Anchors
    /// </summary>
    [Obfuscation()]
    public DataclassAnchors DataclassAnchors;

    /// <summary>
    /// Device information sent along with the sync request.
    /// </summary>
    [Obfuscation()]
    public DeviceInfo DeviceInfo;
}

/// <summary>
/// One sync anchor string for each data class, sent in ReadyForSync.
/// </summary>
internal class DataclassAnchors
{
    [Obfuscation()]
    public string Book;

    [Obfuscation()]
    public string Data;

    [Obfuscation()]
    public string Media;

    [Obfuscation()]
    public string Photo;

    [Obfuscation()]
    public string Ringtone;

    [Obfuscation()]
    public string VoiceMemo;
}

internal class DeviceInfo
{
    /// <summary>
    /// Opaque blob passed through unchanged to the device.
    /// </summary>
    [Obfuscation()]
    public byte[] Grappa;
}
