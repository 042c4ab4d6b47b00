/*
 * Wraps a native sink stream that accepts frames, lends sample buffers as raw pointers, and
 * reports fill percentages for its data and empty buffers.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("635AF5AA-3D40-4ca6-83B2-392E316345EE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ISinkMediaStream
    {
        /// <summary>
        /// The bool return has no MarshalAs, so it is read as a 4-byte Win32 BOOL.
        /// </summary>
        [PreserveSig]
        bool GetActiveState();
        [PreserveSig]
        int GetStreamType();
        [PreserveSig]
        int GetChannelID();
        [PreserveSig]
        int GetIdentifier();
        /// <summary>
        /// Samples cross as bare IntPtr, so the marshaler does not track their lifetime; PostAFrame
        /// and ReturnSample2Buffer are the calls here that pass them back.
        /// </summary>
        void PostAFrame(IntPtr pMediaSampleExIn);
        [PreserveSig]
        IntPtr GetSlientSample();
        [PreserveSig]
        IntPtr GetUnavailableSample();
        [PreserveSig]
        IntPtr GetEmptySampleEx(int size);
        void ReturnSample2Buffer(IntPtr sample);
        [PreserveSig]
        double GetDataBufferPercent();
        [PreserveSig]
        double GetEmptyBufferPercent();
    }
}
