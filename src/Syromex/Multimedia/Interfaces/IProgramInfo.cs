/*
 * Reports one program's number, ID, length, bitrate and time-stamp reference stream, and hands out
 * its video, audio and sub-picture stream lists as IStreamInfos.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("F5FA588B-55AF-4fa9-8913-323CFF39C231"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IProgramInfo
    {
        [PreserveSig]
        int GetNumber();
        [PreserveSig]
        int GetID();
        [PreserveSig]
        double GetMediaLength();
        [PreserveSig]
        int GetBitrate();
        [PreserveSig]
        int GetTimeStampReferenceStreamID();
        /// <summary>
        /// Each stream-list getter keeps PreserveSig and returns an HRESULT, so check that code
        /// before using the out list.
        /// </summary>
        [PreserveSig]
        int GetVideoStreamInfos([MarshalAs(UnmanagedType.Interface)] out IStreamInfos streamInfos);
        [PreserveSig]
        int GetAudioStreamInfos([MarshalAs(UnmanagedType.Interface)] out IStreamInfos streamInfos);
        [PreserveSig]
        int GetSubPicStreamInfos([MarshalAs(UnmanagedType.Interface)] out IStreamInfos streamInfos);
    }
}
