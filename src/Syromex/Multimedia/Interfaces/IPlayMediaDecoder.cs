/*
 * Hands out the video and audio IMediaStream of a decoder built by IPlayDecMgr.CreateMediaDecoder.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("C8BD5D61-172A-4ca2-98B7-DE5F1E995D72"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IPlayMediaDecoder
    {
        /// <summary>
        /// Because of PreserveSig, these calls return the raw HRESULT and do not throw, so check it
        /// before using ppStream.
        /// </summary>
        [PreserveSig]
        int GetVideoStream([MarshalAs(UnmanagedType.Interface)] out IMediaStream ppStream);
        [PreserveSig]
        int GetAudioStream([MarshalAs(UnmanagedType.Interface)] out IMediaStream ppStream);
    }
}
