using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using ZALRELIN.Utilities;
using System.IO;
using ZALRELIN.Device.Helper;
using CoreFoundation;
using ZALRELIN.Device.MTP.CFRuntimeService;

namespace ZALRELIN.Device.MTP
{
    /// <summary>
    /// Layout mirrors a native error record field by field, so fields must stay in this order and
    /// keep their widths.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct LIBMTP_error
    {
        int device_control;
        int PTP_layer;
        int USB_layer;
        int generic;
        int device_linked_in;
        int internal_test;
    }

    /// <summary>
    /// Single byte flag; the native side reads exactly one byte, so widening the type would shift
    /// anything placed after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct LIBMTP_devicesetting
    {
        byte enable_events;
    }

    /// <summary>
    /// Raw device entry as laid out natively; the IntPtr fields point to native strings that must
    /// be marshalled, not freed here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct LIBMTP_mtpdevicelist
    {
        IntPtr bus_location;
        byte devnum;
        IntPtr vendor;
        int vendor_id;
        IntPtr product;
        int product_id;
        IntPtr serial;
        IntPtr friendlyname;
        int busyflag;
        IntPtr handle_ptr;
    }

    /// <summary>
    /// Arrays in a sequential struct are marshalled as pointers by default, so this layout only
    /// matches if the native side also holds pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DeviceHandle
    {
        IntPtr libusbDevice;
        IntPtr deviceList;
        byte[] endpoints;
        byte[] claimedInterfaces;
        LIBMTP_mtpdevicelist_struct rawDevice;
    }

    /// <summary>
    /// Pack = 4 means the byte devnum is followed by padding up to the next 4-byte boundary before
    /// vendor; changing Pack changes every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct LIBMTP_mtpdevicelist_struct
    {
        public IntPtr bus_location;
        public byte devnum;
        public IntPtr vendor; //char *
        public int vendor_id;
        public IntPtr product; //char *
        public int product_id;
        public IntPtr serialnumber; //char *
        public IntPtr friendlyname; //char *
    }

    /// <summary>
    /// Sample data is referenced by pointer and byte count; size gives the number of bytes at data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct LIBMTP_filesampledata
    {
        int width;
        int height;
        int duration;
        IntPtr data; //void*
        uint size;
    }

    /// <summary>
    /// Represents one single file or folder object
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct LIBMTP_file_t
    {
        public UInt32 item_id;
        public UInt32 parent_id;
        public UInt32 storage_id;
        public IntPtr filename; // char*
        public UInt64 filesize;
        /// <summary>
        /// time_t is held as a pointer-sized value, so its width follows the process bitness.
        /// </summary>
        IntPtr modificationdate; //time_t
        public LIBMTP_filetype_t filetype;
        public IntPtr next; //struct LIBMTP_file_struct *
    }
    public struct LIBMTP_filetype_t
    {
        EMTP_filetype type;
    }

    /// <summary>
    /// Folders form a tree: child points to the first subfolder and sibling to the next folder on
    /// the same level.
    /// </summary>
    public struct LIBMTP_folder_t
    {
        uint folder_id;
        uint parent_id;
        uint storage_id;
        IntPtr name; //char*
        IntPtr child; //struct LIBMTP_folder_struct *
        IntPtr sibling; //struct LIBMTP_folder_struct *
    }

    /// <summary>
    /// Represents a datatrack
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct LIBMTP_track_t
    {
        public uint item_id;
        public uint parent_id;
        public uint storage_id;

        public IntPtr title;//char*
        public IntPtr artist;//char*
        public IntPtr composer;//char*
        public IntPtr genre;//char*
        public IntPtr album;//char*
        public IntPtr date; //char*
        public IntPtr filename; //char*
        /**
         * This field is zero if the track has an unsupported cover art
         * format. If there is no cover art, this has the value
         * LIBMTP_FILES_AND_FOLDERS_ROOT.
         */
        public uint cover_art_id;
        /**
         * This field requires some explanation. This field will appear for all
         * tracks. It is permitted to set the filesize or trackID to
         * LIBMTP_FILES_AND_FOLDERS_ROOT when calling other routines, but this
         * only works if the track is the *last* moved, copied or sent--this
         * means that the track is contained in the pointer returned from the
         * calling routine, and there is no following track. Then and ONLY then,
         * will the track field be deemed writable and get updated.
         */
        public uint tracknumber;
        /// <summary>
        /// Declared as a pointer, so the duration is read by dereferencing it, not from this field
        /// directly.
        /// </summary>
        public IntPtr duration;// uint* track duration in milliseconds
        public UInt64 samplerate;
        public uint nochannels;
        public uint wavecodec;
        public uint bitrate;
        public ushort bitratetype;
        public UInt64 rating;
        public UInt64 usecount;
        public UInt64 filesize;
        public UInt64 last_played;
        public UInt64 date_added;
        /// <summary>
        /// Pointer-sized here, so on a 32-bit process it occupies four bytes, not eight.
        /// </summary>
        public IntPtr modificationdate;//8long
        public UInt64 width;
        public UInt64 height;
        public EMTP_filetype filetype;
        public IntPtr next;//struct LIBMTP_track_struct *

        /**
         * Helper function to release the track metadata.
         * Exposed through LIBMTP_new_track_t() so that
         * users can work on track metadata.
         */
        IntPtr release;// void (*release)(LIBMTP_track_t *track);
    };

    /// <summary>
    /// Used to get/set file metadata
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_filesampledata_struct
    {
        int width;
        int height;
        int duration;            /* Milliseconds */
        IntPtr data;// void* data;
        uint size;
    }
    /// <summary>
    /// Storages form a doubly linked list through next and prev; the capacity fields are in bytes,
    /// except FreeSpaceInObjects, which counts objects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_devicestorage_struct
    {
        uint id;
        public ushort StorageType;
        public ushort FilesystemType;
        public ushort AccessCapability;
        public UInt64 MaxCapacity;
        public UInt64 FreeSpaceInBytes;
        public UInt64 FreeSpaceInObjects;
        public IntPtr StorageDescription; // char *
        public IntPtr VolumeIdentifier; //char *
        public IntPtr next; // struct LIBMTP_devicestorage_struct *
        public IntPtr prev; // struct LIBMTP_devicestorage_struct *
    }

    /// <summary>
    /// Embeds the lists by value rather than by pointer, so the total size depends on every nested
    /// struct declared below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_mtpdevice_struct
    {
        /** USB low-level handle, do not mess with this */
        public IntPtr usbinfo; // void *
        public IntPtr @params; // void *
        public int usbinfo_auto_probe;
        /** Open session flag */
        public int session_open;
        /** Error stack head */
        public LIBMTP_error_struct errorstack;
        /** String maps for file and filetypes */
        public IntPtr cd_locale_to_ucs2_map; // iconv_t
        public IntPtr cd_ucs2_to_locale_map; // iconv_t
        /** Master Track listing - all on device */
        public LIBMTP_track_struct tracklist;
        public LIBMTP_filesampledata_struct sample_data;
        /** Master File listing - all on device */
        public LIBMTP_file_struct filelist;
        /** Master Folder List pointer - top folder on device */
        public LIBMTP_folder_struct folderlist;
        /** Master Playlist list */
        public LIBMTP_playlist_struct playlists;
        /** Master Album list */
        public LIBMTP_album_struct albums;
        /** Master File and folder list - all on device */
        public LIBMTP_file_struct file_folders; // LIBMTP_file_t *
        public LIBMTP_devicestorage_struct storage; //* The first storage area, if more than one exist, these are linked in a chain */
    }


    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_error_struct
    {
        public LIBMTP_error_num_t error_number;
        public IntPtr error_text; //constchar *
        public IntPtr next; //struct LIBMTP_error_struct *
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_track_struct
    {
        public uint item_id;
        public uint parent_id;
        public uint storage_id;

        public IntPtr title;//char*
        public IntPtr artist;//char*
        public IntPtr composer;//char*
        public IntPtr genre;//char*
        public IntPtr album;//char*
        public IntPtr date; //char*
        public IntPtr filename; //char*
        /**
         * This field is zero if the track has an unsupported cover art
         * format. If there is no cover art, this has the value
         * LIBMTP_FILES_AND_FOLDERS_ROOT.
         */
        public uint cover_art_id;
        /**
         * This field requires some explanation. This field will appear for all
         * tracks. It is permitted to set the filesize or trackID to
         * LIBMTP_FILES_AND_FOLDERS_ROOT when calling other routines, but this
         * only works if the track is the *last* moved, copied or sent--this
         * means that the track is contained in the pointer returned from the
         * calling routine, and there is no following track. Then and ONLY then,
         * will the track field be deemed writable and get updated.
         */
        public uint trackNumber;
        public IntPtr duration;// uint* track duration in milliseconds
        public UInt64 samplerate;
        public uint nochannels;
        public uint wavecodec;
        public uint bitrate;
        public ushort bitratetype;
        public UInt64 rating;
        public UInt64 usecount;
        public UInt64 filesize;
        public UInt64 last_played;
        public UInt64 date_added;
        public IntPtr modificationdate;//8long
        public UInt64 width;
        public UInt64 height;
        public EMTP_filetype filetype;
        public IntPtr next;//struct LIBMTP_track_struct *
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_file_struct
    {
        public UInt32 item_id;
        public UInt32 parent_id;
        public UInt32 storage_id;
        public IntPtr filename; // char*
        public UInt64 filesize;
        public IntPtr modificationdate; //time_t
        public LIBMTP_filetype_t filetype;
        public IntPtr next; //struct LIBMTP_file_struct *
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_folder_struct
    {
        public uint folder_id;
        public uint parent_id;
        public uint storage_id;
        public IntPtr name; //char*
        /// <summary>
        /// Child and sibling are pointers here, like the pointer fields of
        /// LIBMTP_folder_t.
        /// </summary>
        public IntPtr child; //struct LIBMTP_folder_struct *
        public IntPtr sibling; //struct LIBMTP_folder_struct *
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_playlist_struct
    {
        public UInt32 playlist_id;
        public UInt32 parent_id;
        public UInt32 storage_id;
        public IntPtr name;//char *
        /// <summary>
        /// Points to no_tracks consecutive 32-bit track ids.
        /// </summary>
        public IntPtr tracks; //uint32_t *
        public uint no_tracks;
        public IntPtr next;//struct LIBMTP_playlist_struct
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_album_struct
    {
        public UInt32 album_id;
        public UInt32 parent_id;
        public UInt32 storage_id;
        public IntPtr name;//char *
        public IntPtr artist;//char *
        public IntPtr composer;//char *
        public IntPtr genre;//char *
        public IntPtr tracks;//uint32_t *
        public uint no_tracks;
        public IntPtr next;//struct LIBMTP_album_struct
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_devicelist_t
    {
        public IntPtr next;//struct LIBMTP_devicelist_struct *
    }
    /// <summary>
    /// Arrays without a MarshalAs size are marshalled as pointers, not as inline buffers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_descriptors_t
    {
        public int[] inep;
        public int[] outep;
    }
    public enum MTPCONTAINER_TYPE_DEFINITION
    {
        MTPCONTAINER_TYPE_UNDEF = 0x0000,
        MTPCONTAINER_TYPE_COMMAND_BLOCK = 0x0001,
        MTPCONTAINER_TYPE_DATA_BLOCK = 0x0002,
        MTPCONTAINER_TYPE_RESPONSE_BLOCK = 0x0003,
        MTPCONTAINER_TYPE_ASYNC_EVENT = 0x0004,
        MTPCONTAINER_TYPE_VENDOR_SPEC_COMMAND_BLOCK = 0x0005,
    }

    /// <summary>
    /// Several values are 0xB000 or higher; the name-to-value pairs must stay exact because they
    /// are protocol codes.
    /// </summary>
    [CLSCompliant(false)]
    public enum MTP_OBJECT_FORMATCODES
    {
        MTP_OBJ_FORMAT_UNDEFINED = 0x3000,
        MTP_OBJ_FORMAT_ASSOCIATION = 0x3001,
        MTP_OBJ_FORMAT_SCRIPT = 0x3002,
        MTP_OBJ_FORMAT_EXECUTABLE = 0x3003,
        MTP_OBJ_FORMAT_TEXT = 0x3004,
        MTP_OBJ_FORMAT_HTML = 0x3005,
        MTP_OBJ_FORMAT_DPOF = 0x3006,
        MTP_OBJ_FORMAT_AIFF = 0x3007,
        MTP_OBJ_FORMAT_WAV = 0x3008,
        MTP_OBJ_FORMAT_MP3 = 0x3009,
        MTP_OBJ_FORMAT_AVI = 0x300A,
        MTP_OBJ_FORMAT_MPEG = 0x300B,
        MTP_OBJ_FORMAT_ASF = 0x300C,
        MTP_OBJ_FORMAT_JPEG = 0x3801,
        MTP_OBJ_FORMAT_TIFF = 0x3804,
        MTP_OBJ_FORMAT_GIF = 0x3807,
        MTP_OBJ_FORMAT_JFIF = 0x3808,
        MTP_OBJ_FORMAT_CD = 0x3809,
        MTP_OBJ_FORMAT_PICT = 0x380A,
        MTP_OBJ_FORMAT_PNG = 0x380B,
        MTP_OBJ_FORMAT_TIFFEP = 0x380D,
        MTP_OBJ_FORMAT_TIFFIT = 0x380E,
        MTP_OBJ_FORMAT_JP2 = 0x380F,
        MTP_OBJ_FORMAT_JPX = 0x3810,
        MTP_OBJ_FORMAT_WINDOWSIMAGEFORMAT = 0xB881,
        /// <summary>
        /// Shares 0xBA05 with MTP_OBJ_FORMAT_ABSTRACTAUDIOPLAYLIST, so converting 0xBA05 to a name
        /// gives only one of the two.
        /// </summary>
        MTP_OBJ_FORMAT_ABSTRACTMULTIMEDIAALBUM = 0xBA05,
        MTP_OBJ_FORMAT_ABSTRACTIMAGEALBUM = 0xBA85,
        MTP_OBJ_FORMAT_ABSTRACTAUDIOALBUM = 0xBA03,
        MTP_OBJ_FORMAT_ABSTRACTVIDEOALBUM = 0xBA83,
        MTP_OBJ_FORMAT_ABSTRACTAUDIOPLAYLIST = 0xBA05,
        MTP_OBJ_FORMAT_ABSTRACTVIDEOPLAYLIST = 0xBA86,
        MTP_OBJ_FORMAT_ABSTRACTCONTACTGROUP = 0xBA06,
        MTP_OBJ_FORMAT_ABSTRACTMESSAGEFOLDER = 0xBA07,
        MTP_OBJ_FORMAT_ABSTRACTCHAPTEREDPRODUCTION = 0xBA08,
        MTP_OBJ_FORMAT_WPLPLAYLIST = 0xBA10,
        MTP_OBJ_FORMAT_M3UPLAYLIST = 0xBA11,
        MTP_OBJ_FORMAT_MPLPLAYLIST = 0xBA12,
        MTP_OBJ_FORMAT_ASXPLAYLIST = 0xBA13,
        MTP_OBJ_FORMAT_PLSPLAYLIST = 0xBA14,
        MTP_OBJ_FORMAT_UNDEFINEDAUDIO = 0xB900,
        MTP_OBJ_FORMAT_WMA = 0xB901,
        MTP_OBJ_FORMAT_OGA = 0xB902,
        MTP_OBJ_FORMAT_AAC = 0xB903,
        MTP_OBJ_FORMAT_AUDIBLE = 0xB904,
        MTP_OBJ_FORMAT_FLAC = 0xB906,
        MTP_OBJ_FORMAT_UNDEFINEDVIDEO = 0xB980,
        MTP_OBJ_FORMAT_WMV = 0xB981,
        MTP_OBJ_FORMAT_MP4 = 0xB982,
        MTP_OBJ_FORMAT_MP2 = 0xB983,
        MTP_OBJ_FORMAT_3GP = 0xB984,
        MTP_OBJ_FORMAT_UNDEFINEDDOCUMENT = 0xBA00,
        MTP_OBJ_FORMAT_ABSTRACTDOCUMENT = 0xBA01,
        MTP_OBJ_FORMAT_UNDEFINEDMESSAGE = 0xBA20,
        MTP_OBJ_FORMAT_MEMO = 0xBA21,
        MTP_OBJ_FORMAT_ENCODEDMESSAGE = 0xBA22,
        MTP_OBJ_FORMAT_UNDEFINEDCONTACT = 0xBA40,
        MTP_OBJ_FORMAT_ABSTRACTCONTACT = 0xBA41,
        MTP_OBJ_FORMAT_VCARD2 = 0xBA42,
        MTP_OBJ_FORMAT_VCARD3 = 0xBA43,
        MTP_OBJ_FORMAT_UNDEFINEDCALENDARITEM = 0xBE00,
        MTP_OBJ_FORMAT_ABSTRACTCALENDARITEM = 0xBE01,
        MTP_OBJ_FORMAT_VCALENDAR1 = 0xBE02,
        MTP_OBJ_FORMAT_VCALENDAR2 = 0xBE03,
    }
    /// <summary>
    /// Values count up from zero in declaration order, so inserting or reordering members changes
    /// the number sent for every later type.
    /// </summary>
    public enum EMTP_filetype
    {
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
        LIBMTP_FILETYPE_M3U,
        LIBMTP_FILETYPE_PLS,
        LIBMTP_FILETYPE_UNKNOWN
    }
    /// <summary>
    /// Numbered from zero in order; LIBMTP_ERROR_NONE is 0.
    /// </summary>
    public enum LIBMTP_error_num_t
    {
        LIBMTP_ERROR_NONE,
        LIBMTP_ERROR_GENERAL,
        LIBMTP_ERROR_PTP_LAYER,
        LIBMTP_ERROR_USB_LAYER,
        LIBMTP_ERROR_MEMORY_ALLOCATION,
        LIBMTP_ERROR_NO_DEVICE_ATTACHED,
        LIBMTP_ERROR_STORAGE_FULL,
        LIBMTP_ERROR_CONNECTING,
        LIBMTP_ERROR_CANCELLED,
    }

    internal class LibMtpdevice
    {
        public LIBMTP_mtpdevice_struct mtpdevice;
        public LibMtpdevice(LIBMTP_mtpdevice_struct device)
        {
            this.mtpdevice = device;
        }
    }
}
