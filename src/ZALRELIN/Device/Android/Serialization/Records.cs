using System;
using System.ComponentModel;
using System.Xml.Serialization;

using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Serialization
{
    /// <summary>
    /// The records the Android managers keep in list files on the phone's card (written with
    /// FileManager.SavePList and read back with LoadPList). They are plain field containers: the
    /// field names are the stored keys, so renaming or retyping a field changes the stored format.
    /// </summary>
    public class ThumbnailMediaRecord : DataRecord
    {
        public byte[] Thumbnail;
        public string ThumbnailPath;
    }

    public class BaseMediaRecord : ThumbnailMediaRecord
    {
        public string Title;
        public MediaType MediaType;
        public long Size;
        [DefaultValue(typeof(DateTime), "")]
        public DateTime AddedTime;
        [DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;
        public StoreMedium StoreMedium;
        /// <summary>
        /// Not stored: the attributes are set again by the item that wraps the record.
        /// </summary>
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    public class FileMediaRecord : BaseMediaRecord
    {
        public string FileName;
        public string Extension;
        public string Path;
        public string MimeType;
    }

    public class MediaRecord : FileMediaRecord
    {
        public MediaCategoryType Category;
    }

    public class PlayableMediaRecord : MediaRecord
    {
        public long Id;
        /// <summary>
        /// Seconds.
        /// </summary>
        public double Duration;
        public string Artist;
        public string Album;
        public string Genre;
        public int Year;
    }

    public class BaseFolderRecord : DataRecord
    {
        public string Title;
        public MediaFolderCategory Category;
        public MediaFolderKind Kind;
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    public class MediaFolderRecord : BaseFolderRecord
    {
        public long Id;
        public string Path;
    }

    #region recordings, ringtones, voicemails, wallpapers

    public class RecordingContent
    {
        public RecordingMediaRecord[] Recordings;
    }

    public class RecordingMediaRecord : PlayableMediaRecord
    {
    }

    public class RingtoneContent
    {
        public RingtoneRecord[] Ringtones;
    }

    public class RingtoneRecord : PlayableMediaRecord
    {
        public RingtoneType Type;
    }

    public class VoicemailContent
    {
        public VoicemailRecord[] Voicemails;
    }

    public class VoicemailRecord : PlayableMediaRecord
    {
        public string Name;
        public string Number;
        public VoicemailState State;
    }

    public class WallpaperContent
    {
        public WallpaperRecord[] Wallpapers;
    }

    public class WallpaperRecord : MediaRecord
    {
        public WallpaperType Type;
        public WallpaperKind Kind;
    }

    #endregion

    #region notes

    public class NotesContent
    {
        public NoteFolderRecord[] Folders;
    }

    public class NoteFolderRecord : BaseFolderRecord
    {
        public int Id;
        public int ParentId;
        public NoteItemRecord[] Items;
    }

    public class NoteItemRecord : DataRecord
    {
        public int Id;
        public string Title;
        public string Content;
        public string Summary;
        public string Author;
        [DefaultValue(typeof(DateTime), "")]
        public DateTime AddedTime;
        [DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;
        public bool Encryption;
        public NoteAttachmentRecord[] Attachments;
    }

    public class NoteAttachmentRecord : FileMediaRecord
    {
        public int Id;
        public int ParentId;
    }

    #endregion

    #region apps

    public class AppListContent
    {
        public AppListItemRecord[] Apps;
    }

    /// <summary>
    /// One entry of the installed-app list: Id is the package name.
    /// </summary>
    public class AppListItemRecord : DataRecord
    {
        public string Id;
        public string Name;
        public string Version;
    }

    public class AppDocumentContent
    {
        public AppDocumentRecord[] Apps;
    }

    /// <summary>
    /// The documents of one app kept on the card under RootPath.
    /// </summary>
    public class AppDocumentRecord : FileMediaRecord
    {
        public string AppId;
        public string AppName;
        public string SandBoxName;
        public string RootPath;
        public AppDocumentFileRecord[] Documents;
    }

    public class AppDocumentFileRecord : FileMediaRecord
    {
        /// <summary>
        /// The document's path inside the app's sandbox.
        /// </summary>
        public string remotePath;
    }

    #endregion

    #region blocked numbers

    public class BlockedCallContent
    {
        public BlockedCallNumberRecord[] Items;
    }

    public class BlockedCallNumberRecord : DataRecord
    {
        public int Id;
        public string Number;
        public string UnCanonNumber;
    }

    #endregion
}
