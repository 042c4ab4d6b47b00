using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.MTP
{
    // ReSharper disable InconsistentNaming

    #region libmtp v1.1.2 enums & structs & delegates

    /// <summary>
    /// The error code
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LIBMTP_error_struct
    {
        /// <summary>
        /// Layout mirrors the native struct; fields must not be reordered.
        /// </summary>
        public LIBMTP_error_number_t errornumber;
        /// <summary>
        /// Points to native ANSI text; marshal it manually, since the string is owned by the
        /// library.
        /// </summary>
        public IntPtr pError_text;
        /// <summary>
        /// Links to the next error in a native list; zero ends the list.
        /// </summary>
        public IntPtr pNext;
    }

    public enum LIBMTP_error_number_t : int
    {
        /// <summary>
        /// Members after NONE count up by one from 0, so their order fixes their numeric values.
        /// </summary>
        LIBMTP_ERROR_NONE = 0,
        LIBMTP_ERROR_GENERAL,
        LIBMTP_ERROR_PTP_LAYER,
        LIBMTP_ERROR_USB_LAYER,
        LIBMTP_ERROR_MEMORY_ALLOCATION,
        LIBMTP_ERROR_NO_DEVICE_ATTACHED,
        LIBMTP_ERROR_STORAGE_FULL,
        LIBMTP_ERROR_CONNECTING,
        LIBMTP_ERROR_CANCELLED
    }

    /// <summary>
    /// This is the file metadata struct definition.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LIBMTP_file_struct
    {
        public UInt32 item_id;
        public UInt32 parent_id;
        public UInt32 storage_id;
        /// <summary>
        /// Native char pointer; reading it needs Marshal.PtrToStringAnsi.
        /// </summary>
        public IntPtr pfilename;
        public UInt64 filesize;
        public IntPtr pmodificationdate;
        /// <summary>
        /// Marshalled as a 32-bit int, matching the C enum.
        /// </summary>
        public LIBMTP_filetype_t filetype;
        /// <summary>
        /// Next file in the native linked list, or zero at the end.
        /// </summary>
        public IntPtr pNext;
    }


    /// <summary>
    /// Enumeration of all known file types supported by libmtp.
    /// </summary>
    public enum LIBMTP_filetype_t : int
    {
        /// <summary>
        /// Values are positional starting at 0; inserting a member renumbers every later type.
        /// </summary>
        LIBMTP_FILETYPE_FOLDER,
        LIBMTP_FILETYPE_WAV,
        LIBMTP_FILETYPE_MP3,
        LIBMTP_FILETYPE_WMA,
        LIBMTP_FILETYPE_OGG,
        LIBMTP_FILETYPE_AUDIBLE,
        LIBMTP_FILETYPE_MP4,
        LIBMTP_FILETYPE_UNDEF_AUDIO,
        LIBMTP_FILETYPE_WMV,
        LIBMTP_FILETYPE_AVI,
        LIBMTP_FILETYPE_MPEG,
        LIBMTP_FILETYPE_ASF,
        LIBMTP_FILETYPE_QT,
        LIBMTP_FILETYPE_UNDEF_VIDEO,
        LIBMTP_FILETYPE_JPEG,
        LIBMTP_FILETYPE_JFIF,
        LIBMTP_FILETYPE_TIFF,
        LIBMTP_FILETYPE_BMP,
        LIBMTP_FILETYPE_GIF,
        LIBMTP_FILETYPE_PICT,
        LIBMTP_FILETYPE_PNG,
        LIBMTP_FILETYPE_VCALENDAR1,
        LIBMTP_FILETYPE_VCALENDAR2,
        LIBMTP_FILETYPE_VCARD2,
        LIBMTP_FILETYPE_VCARD3,
        LIBMTP_FILETYPE_WINDOWSIMAGEFORMAT,
        LIBMTP_FILETYPE_WINEXEC,
        LIBMTP_FILETYPE_TEXT,
        LIBMTP_FILETYPE_HTML,
        LIBMTP_FILETYPE_FIRMWARE,
        LIBMTP_FILETYPE_AAC,
        LIBMTP_FILETYPE_MEDIACARD,
        LIBMTP_FILETYPE_FLAC,
        LIBMTP_FILETYPE_MP2,
        LIBMTP_FILETYPE_M4A,
        LIBMTP_FILETYPE_DOC,
        LIBMTP_FILETYPE_XML,
        LIBMTP_FILETYPE_XLS,
        LIBMTP_FILETYPE_PPT,
        LIBMTP_FILETYPE_MHT,
        LIBMTP_FILETYPE_JP2,
        LIBMTP_FILETYPE_JPX,
        LIBMTP_FILETYPE_ALBUM,
        LIBMTP_FILETYPE_PLAYLIST,
        /// <summary>
        /// Must stay last so that it can mark the end of the type range.
        /// </summary>
        LIBMTP_FILETYPE_UNKNOWN // Always last
    }


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LIBMTP_folder_struct
    {
        public UInt32 folder_id;
        public UInt32 parent_id;
        public UInt32 storage_id;
        public IntPtr pname;
        /// <summary>
        /// The folders form a tree: siblings at the same level, children one level down; zero means
        /// none.
        /// </summary>
        public IntPtr pSibling;
        public IntPtr pChild;
    }

    /// <summary>
    /// This is the playlist metadata struct definition
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LIBMTP_playlist_struct
    {
        public UInt32 playlist_id;
        public UInt32 parent_id;
        public UInt32 storage_id;
        public IntPtr pname;
        /// <summary>
        /// Native array of no_tracks 32-bit track ids.
        /// </summary>
        public IntPtr pTracks;
        public UInt32 no_tracks;
        public IntPtr pNext;
    }

    /// <summary>
    /// The raw device struct MTP devices.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LIBMTP_raw_device_struct_v1
    {
        /// <summary>
        /// The embedded device entry, bus location and 8-bit device number keep the layout
        /// identical to the native struct.
        /// </summary>
        public LIBMTP_device_entry_struct device_entry;
        public UInt32 bus_location;
        private byte devnum_raw;
        public UInt16 vendor_id { get { return device_entry.vendor_id; } set { device_entry.vendor_id = value; } }
        public UInt16 product_id { get { return device_entry.product_id; } set { device_entry.product_id = value; } }
        public UInt32 devnum { get { return devnum_raw; } set { devnum_raw = (byte)value; } }
    }

    /// <summary>
    /// The device entry struct. Entries in the <code> libmtp_known_devices </code> list
    /// are of this type. Vendor and product names are also reachable with this
    /// struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LIBMTP_device_entry_struct
    {
        /// <summary>
        /// Padding after each UInt16 follows from sequential layout, matching how a C compiler
        /// aligns the next pointer.
        /// </summary>
        public IntPtr pVendor;
        public UInt16 vendor_id;
        public IntPtr pProduct;
        public UInt16 product_id;
        public UInt32 device_flags;
    }

    /// <summary>
    /// The device extension struct.
    /// Every extension has such a struct that simply tells you what
    /// this extension is about and what version it is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LIBMTP_device_extension_struct
    {
        public IntPtr pName;
        public Int32 major;
        public Int32 minor;
        public IntPtr pNext;
    }
    

    /// <summary>
    /// The struct defining an MTP compliant device storage entity
    /// If <code>maximum_capacity == free_space_in_bytes</code> this means that
    /// the device does not have this info
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LIBMTP_devicestorage_struct
    {
        public UInt32 id;
        public UInt16 StorageType;
        public UInt16 FilesystemType;
        public UInt16 AccessCapability;
        /// <summary>
        /// Equal MaxCapacity and FreeSpaceInBytes means the device gave no capacity info.
        /// </summary>
        public UInt64 MaxCapacity;
        public UInt64 FreeSpaceInBytes;
        public UInt64 FreeSpaceInObjects;
        public IntPtr pStorageDescription;
        public IntPtr pVolumeIdentifier;
        /// <summary>
        /// Storages form a doubly linked native list; zero pointers end it in either direction.
        /// </summary>
        public IntPtr pNext;
        public IntPtr pPrev;
    }


    public enum LIBMTP_STORAGE_SORTBY : int
    {
        LIBMTP_STORAGE_SORTBY_NOTSORTED = 0,
        LIBMTP_STORAGE_SORTBY_FREESPACE = 1,
        LIBMTP_STORAGE_SORTBY_MAXSPACE = 2
    }

    /// <summary>
    /// Bitfield for debug levels
    /// </summary>
    public enum LIBMTP_DEBUG_LEVEL : int
    {
        /// <summary>
        /// Values are bit flags and can be ORed, e.g. PTP|USB = 0x05.
        /// </summary>
        LIBMTP_DEBUG_NONE = 0x00,     //   0000 0000
        LIBMTP_DEBUG_PTP = 0x01,      //   0000 0001
        LIBMTP_DEBUG_PLST = 0x02,     //   0000 0010
        LIBMTP_DEBUG_USB = 0x04,      //   0000 0100
        LIBMTP_DEBUG_DATA = 0x08,     //   0000 1000
        LIBMTP_DEBUG_ALL = 0xFF
    }

    /// <summary>
    /// Keep a reference to the delegate for as long as native code may call it, or the GC can
    /// collect it.
    /// </summary>
    public delegate Int32 LIBMTP_progressfunc_t(Int64 sent, Int64 total, IntPtr data);

    // Data provider functions
    // const unsigned char* getfunc_t(void *params, void *priv, unsigned wantlen, unsigned char *data, unsigned *gotlen);
    public delegate Int16 LIBMTP_DataGetFunc(IntPtr param, IntPtr priv, Int32 wantlen, IntPtr data, out Int32 gotlen);

    // Data retrieve functions
    // unsigned char putfunc_t(void *params, void *priv, unsigned sendlen, unsigned char *data, unsigned *putlen);
    public delegate Int16 LIBMTP_DataPutFunc(IntPtr param, IntPtr priv, Int32 sendlen, IntPtr data, out Int32 putlen);

    #endregion

    // ReSharper restore InconsistentNaming
}
