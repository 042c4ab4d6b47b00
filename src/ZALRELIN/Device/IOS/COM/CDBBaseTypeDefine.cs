/*
 * Declares enums, marshalled structs and a callback delegate shared by the COM interfaces in this
 * namespace. The structs use sequential layout with 4-byte packing, so their field order, field
 * types and SizeConst values fix the native byte layout. The enums with explicit values cross the
 * COM boundary as plain integers.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// Members have no explicit values, so they count up from 0 in declaration order; inserting or
    /// moving one shifts every later value.
    /// </summary>
    internal enum emProgress
    {
        emProgressCount,
        emProgressCur,
        emProgressEnd,
        emProgressCompressCount,
        emProgressCompressCur,
        emProgressCompressEnd,
        emProgressUpdataing,
        emProgressUpdataEnd,
    }

    internal enum HashVersion
    {
        Hash58,
        Hash72,
        HashAB,
        NoHash,
    }

    internal enum DevType
    {
        None = 0,
        Nano7,
        Nano6,
        Nano5,
        Classic,
        Shuffle,
        IOS5,
        IOS6,
        IOS7,
        IOS8,
        IOS9,
    }

    internal enum ListType
    {
        Media = 1,
        AudioBook = 6,
    }

    internal enum NanoMediaType
    {
        None = 0,
        Music = 1,
        Movie = 2,
        AudioPodcast = 4,
        VideoPodcast = 6,
        Audiobook = 8,
        MusicVideo = 32,
        TVShow = 64,
        MovieEx = 1024,
        AudioiTunesU = 0x200000,
        VideoiTunesU = 0x200002,
    }

    internal enum iTunesCDBVersion
    {
        iPod = 1,
        iOS = 1000,
    }

    /// <summary>
    /// The strings here are inline character buffers of 16, 16 and 256 characters; a longer string
    /// is truncated when marshalled, with room kept for the terminator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct RecordingInfo
    {
        public uint ulID;
        public Single fLengthTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string szDate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string szTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szLocation;
    }

    internal enum emPhotodbDataType
    {
        emPhotoAll,
        emCamPhoto,
        emPhotoLib
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct PhotoVideo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 304)]
        public string szLocate;
        public int iType;
        public int iLocateID;
        public ulong iFilesize;
    }

    internal enum emDevFileSeekType
    {
        emDevSeekSet = 0,
        emDevSeekCur = 1,
        emDevSeekEnd = 2,
    }

    /// <summary>
    /// Here the strings are BSTR pointer fields rather than inline buffers, so the struct's native
    /// size stays fixed whatever their length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct DevFileOrDirInfo
    {
        public uint iBlocks;
        public uint nlink;
        public long iSize;
        [MarshalAs(UnmanagedType.BStr)]
        public string szMTime;
        [MarshalAs(UnmanagedType.BStr)]
        public string szBirthTime;
        [MarshalAs(UnmanagedType.BStr)]
        public string szIfmt;
    }

    /// <summary>
    /// Values are explicit and listed out of order, and 4 is unused; OpenMode uses the same numbers
    /// 1, 2, 3 and 5.
    /// </summary>
    internal enum emDevFileOperateType
    {
        emDevFileCreate = 3,
        emDevFileReadOnly = 1,
        emDevFileOverride = 2,
        emDevFileAdditional = 5,
    }

    enum emConnType
    {
        emConnection,
        emDisconnect,
    }

    /// <summary>
    /// Receives the native device handle, a BSTR string, a COM interface object and whether the
    /// device connected (0) or disconnected (1).
    /// </summary>
    internal delegate void ConnNotificationCallback(
        [In]IntPtr devAcess,
        [In, MarshalAs(UnmanagedType.BStr)]string psn,
        [In, MarshalAs(UnmanagedType.Interface)]Object pInOutReceiver,
        [In] emConnType connType);

    enum MediaExtension
    {
        MP3 = 0x4d503320, //标准的MP3
        MP4 = 0x4d503420,
    }

}
