/*
 * Interop structures for encoder settings. EncodeParam pairs one VideoParam and one AudioParam
 * with flags that switch each side off. EncodeParamEx carries extended video and audio parameters,
 * and its EncodeParamExFlags mark which of them are valid. Bool fields are marshaled as 4-byte
 * Win32 BOOLs and fixed-size arrays are laid out inline, so field order and array lengths define
 * the native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
    public struct EncodeParamEx
    {
        /// <summary>
        /// 指示tMediaInfoEx.FourCC为视频还是音频编码格式.
        /// </summary>
        public UInt32 FourCC;

        /// <summary>
        /// 是否有效.
        /// </summary>
        public EncodeParamExFlags useflag;

        /// <summary>
        /// Flag for two pass encoding
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean TwoPass;

        public int reserved1;
        public int reserved2;

        /// <summary>
        /// 视频编码格式参数.
        /// </summary>
        public VideoParamEx VideoEx;

        /// <summary>
        /// 音频编码格式参数.
        /// </summary>
        public AudioParamEx AudioEx;
    };


    /// <summary>
    /// These are bit flags: VideoAudio is 1 | 2 = 3, so test for one side with a bitwise AND rather
    /// than with equality.
    /// </summary>
    public enum EncodeParamExFlags
    {

        //
        // Summary:
        //     None.
        None = 0,

        //
        // Summary:
        //     Video.
        Video = 1,

        //
        // Summary:
        //     Audio.
        Audio = 2,

        //
        // Summary:
        //     VideoAudio.
        VideoAudio = Video | Audio,
    }


    public struct EncodeParam
    {
        public VideoParam Video;
        public AudioParam Audio;

        [MarshalAs(UnmanagedType.Bool)]
        public Boolean VideoDisable;

        [MarshalAs(UnmanagedType.Bool)]
        public Boolean AudioDisable;

        public UInt32 FourCC;
        public MetaDataInfo metaDataInfo;
    };

    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4, Size = 0)]
    public partial struct VideoParam
    {
        public UInt32 FourCC;
        public int Width;
        public int Height;
        public int AspectRatio;
        public int BitrateType; //<! 视频码率类型
        public int Bitrate;
        public float FPS;
        public float AspectRatioValue;
        /// <summary>
        /// Marshaled inline as exactly 28 bytes, so the array must be allocated with that length
        /// before the struct is passed, or marshaling fails.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
        public byte[] AspectRatioValue2;

        public int Level; // Only for MPEG2 Encode Setting
        public int PAR;         // Only for MPEG2 Encode Setting
        public int Profile;     // Only for mp4 Encode Setting
    };

    /**
     * @brief Ainfo.
     */
    public struct AudioParam
    {
        public uint FourCC;
        public int SampleRate;
        public int Channels;
        public int Bitrate;

        [MarshalAs(UnmanagedType.Bool)]
        public Boolean IsVBR;

        public int MaxBitrate;
        public int BitsPerSample;

        public int reserved;
        /// <summary>
        /// Nested by value, so the whole extended block, including its inline array, becomes part
        /// of this struct's native layout.
        /// </summary>
        public EncodeParamEx AudioParamEx;
    };

    public struct AudioParamEx
    {
        public UInt32 FourCC;

        /// <summary>
        /// Inline block of 512 ints (2048 bytes); allocate new int[512] before marshaling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public int[] reserved;
    };

}
