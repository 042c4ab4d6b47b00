using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.MTP
{
    /// <summary>
    /// The opened device as libmtp 1.1 lays it out (LIBMTP_mtpdevice_t). Pointer fields point to
    /// native memory owned by the library; the storage list is read from pStorage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LIBMTP_mtpdevice_struct
    {
        public byte object_bitsize;
        public IntPtr pParams;
        public IntPtr pUsbinfo;
        /// <summary>
        /// The first storage (LIBMTP_devicestorage_struct); the others follow through pNext.
        /// </summary>
        public IntPtr pStorage;
        public IntPtr pErrorstack;
        public byte maximum_battery_level;
        public UInt32 default_music_folder;
        public UInt32 default_playlist_folder;
        public UInt32 default_picture_folder;
        public UInt32 default_video_folder;
        public UInt32 default_organizer_folder;
        public UInt32 default_zencast_folder;
        public UInt32 default_album_folder;
        public UInt32 default_text_folder;
        public IntPtr pCd;
        public IntPtr pExtensions;
        public Int32 cached;
        public IntPtr pNext;
    }

    /// <summary>
    /// Holds an opened device's struct, so calls taking it by ref share one copy.
    /// </summary>
    internal class LibMtpdevice
    {
        public LIBMTP_mtpdevice_struct mtpdevice;

        public LibMtpdevice(LIBMTP_mtpdevice_struct device)
        {
            this.mtpdevice = device;
        }
    }

    public static partial class LibMtpApi
    {
        /// <summary>
        /// Returned by a data handler to go on with the transfer.
        /// </summary>
        public const short LIBMTP_HANDLER_RETURN_OK = 0;
        /// <summary>
        /// Returned by a data handler to stop the transfer.
        /// </summary>
        public const short LIBMTP_HANDLER_RETURN_CANCEL = 2;
    }
}
