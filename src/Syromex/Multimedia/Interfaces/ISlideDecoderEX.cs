/*
 * Sets the video and audio parameters in one call, registers the two callbacks separately, and
 * exposes the clip-time setting as IClipTime.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("AFD00486-9C35-4e93-8087-A73E783453E7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ISlideDecoderEX
    {
        void SetParam(VideoSlideParam pVideoParam, AudioSlideParam pAudioParam);
        IClipTime GetClipTimeSetting();
        /// <summary>
        /// As in ISlideDecoder, the delegate becomes a native function pointer and must stay
        /// referenced on the managed side while it is registered.
        /// </summary>
        void SetVideoCallBack([MarshalAs(UnmanagedType.FunctionPtr)] SDEXVideoCallBack fnCBVideo, IntPtr pUserObj);
        [PreserveSig]
        VideoSlideParam GetVideoParam();
        void SetAudioCallBack([MarshalAs(UnmanagedType.FunctionPtr)] SDEXAudioCallBack fnCBAudio, IntPtr pUserObj);
        [PreserveSig]
        AudioSlideParam GetAudioParam();
    }
}
