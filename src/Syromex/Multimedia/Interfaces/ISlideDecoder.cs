/*
 * Configures native video and audio output, each with a parameter struct, a user pointer and a
 * callback, and appends IMediaStream clips with their info, clip time and a per-clip user pointer.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("3DDBBF17-D26F-4fd5-90B4-347C519C3A0D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ISlideDecoder
    {
        /// <summary>
        /// The callback delegate is marshaled as a raw function pointer, and the marshaler does not
        /// keep it alive. The managed side must hold a reference to it for as long as native code
        /// may call it, or the delegate can be garbage-collected.
        /// </summary>
        [PreserveSig]
        int SetVideoParam(VideoSlideParam param, IntPtr userObj, [MarshalAs(UnmanagedType.FunctionPtr)] SDEXVideoCallBack fnCBVideo);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Struct)]
        VideoSlideParam GetVideoParam();
        /// <summary>
        /// Returns a raw status code, so a failed add does not throw.
        /// </summary>
        [PreserveSig]
        int AddVideoClip([MarshalAs(UnmanagedType.Interface)] IMediaStream mediaStream, CWSVideoInfo videoInfo, CLIP_TIME clipTime, IntPtr userClipObj);
        [PreserveSig]
        int SetAudioParam(AudioSlideParam param, IntPtr userObj, [MarshalAs(UnmanagedType.FunctionPtr)] SDEXAudioCallBack fnCBAudio);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Struct)]
        AudioSlideParam GetAudioParam();
        [PreserveSig]
        int AddAudioClip([MarshalAs(UnmanagedType.Interface)] IMediaStream mediaStream, CWSAudioInfo audioInfo, CLIP_TIME clipTime, IntPtr userClipObj);
    }
}
