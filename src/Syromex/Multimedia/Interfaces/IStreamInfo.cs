/*
 * Describes one elementary stream: its type, IDs, FourCC, name, length, bitrate, timing values,
 * scan type, selection and lossless flags, extra data, language and coding profile values. Most
 * getters keep PreserveSig and return their values directly. The string getters without it throw
 * on a failing HRESULT and depend on the VirtualFS custom marshalers. The two GetExtraData
 * overloads each take their own vtable slot in declaration order.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("58FE100C-DCD4-49db-9930-326174CC0ECC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IStreamInfo
    {
        /// <summary>
        /// On an IStreamInfo-typed reference, GetType() resolves to this COM method, not
        /// object.GetType, so you must cast to object to get the runtime type.
        /// </summary>
        [PreserveSig]
        AV_STREAM_TYPE GetType();
        [PreserveSig]
        int GetID();
        [PreserveSig]
        uint GetFourCC();
        [PreserveSig]
        int GetState();
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")]
        string GetName();
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")]
        string GetDescription();
        [PreserveSig]
        double GetLength();
        [PreserveSig]
        int GetBitRate();
        /// <summary>
        /// GetAudioInfo and GetVideoInfo return bare pointers; to read them you need the native
        /// layout, and the marshaler neither copies nor frees what they point to.
        /// </summary>
        [PreserveSig]
        IntPtr GetAudioInfo();
        [PreserveSig]
        IntPtr GetVideoInfo();
        [PreserveSig]
        long GetStartPTS();
        [PreserveSig]
        long GetPTSOffset();
        [PreserveSig]
        AV_SCAN_TYPE GetSourceScanType();
        [PreserveSig]
        int GetStreamPID();
        /// <summary>
        /// These bool returns have no MarshalAs, so they are read as 4-byte Win32 BOOLs.
        /// </summary>
        [PreserveSig]
        bool IsStreamSelected();
        [PreserveSig]
        bool IsLosslessProcess();
        [PreserveSig]
        int GetChannelIndex();
        [PreserveSig]
        long GetStreamDelay();
        [PreserveSig]
        int GetExtraDataLength();
        /// <summary>
        /// Unlike the BSTR getters, this overload goes through the wide-string custom marshaler;
        /// the indexed overload below returns a StreamExtraData per index up to GetExtraDataCount.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.WSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")]
        string GetExtraData();
        [PreserveSig]
        long GetFirstPacketPos();
        [PreserveSig]
        int GetStreamIndex();
        [PreserveSig]
        int GetExtraDataCount();
        [PreserveSig]
        StreamExtraData GetExtraData(int nIndex);
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")]
        string GetLanguageDesc();
        [PreserveSig]
        bool GetLosslessCapacity();
        [PreserveSig]
        int GetProfileValue();
        [PreserveSig]
        int GetLevelValue();
        [PreserveSig]
        int GetMaxBFrames();
    }
}
