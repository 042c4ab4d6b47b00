/*
 * Takes an input IMediaStream and produces an output stream, with effect, rotation and flip
 * objects that can each be fetched and reset. No method here keeps PreserveSig, so every native
 * failure is thrown as an exception.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;

    [Guid("D53321CF-55F5-405e-A3A2-6E4BF922E123"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IVideoAdjust
    {
        void SetInputVideoStream(IMediaStream pMediaStream);
        IMediaStream GetOutPutVideoStream();
        IVideoEffect GetVideoEffect();
        void RestVideoEffect();
        IVideoRotation GetVideoRotation();
        void ResetVideoRation();
        IVideoFlip GetVideoFlip();
        void ResetVideoFlip();
    }
}
