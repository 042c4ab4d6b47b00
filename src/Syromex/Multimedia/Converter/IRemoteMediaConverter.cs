/*
 * Declares the COM-visible contracts, each with a fixed Guid, through which a client drives a
 * remote media conversion. IRemoteMediaConverter gathers the output file, encode parameters, clip
 * time, split rules, source list, watermark, preview, subtitle and fade settings. It inherits
 * Start, Pause, Resume and Stop from IMediaConvertControl. Progress reaches the client through
 * IMediaConvertProgress.OnProgress or MediaConvertProgressCallback; both carry the current step, a
 * progress value and its maximum. Sources are added by file name, optionally through a file
 * provider, with a decode model and a start time. Each source exposes per-stream decode parameters
 * and read-back media info.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
    /// <summary>
    /// Reports progress within one encoding step as progress out of progressMax.
    /// </summary>
    public delegate void MediaConvertProgressCallback(MediaEncodingStep step, int progress, int progressMax);

    /// <summary>
    /// The Guid attribute fixes the interface ID seen through COM interop; callers built against it
    /// depend on it staying the same.
    /// </summary>
    [Guid("A7F44E11-BC90-41cc-BA5C-FD8BBBBB0A7A")]
    public interface IAudioDecodeParams
    {
        int ProgramID { get; set; }
        int StreamID { get; set; }
        bool DirectCopy { get; set; }
    }

    [Guid("87EE9D6B-AAE5-43bd-A285-AA42DB66BA6F")]
    public interface IAudioEncodeParams
    {
        uint FourCC { get; set; }

        int SampleRate { get; set; }

        int Channels { get; set; }

        int Bitrate { get; set; }

        bool UseVBR { get; set; }

        int MaxBitrate { get; set; }

        int BitsPerSample { get; set; }
    }

    [Guid("42BEA95B-8A88-4b34-A88D-9975A0F372B4")]
    public interface IMediaEncodeParams
    {
        uint FileFourCC { get; set; }
        bool UseTwoPass { get; set; }
        long EstimateDiskSpace { get; }
        bool DisableVideo { get; set; }
        bool DisableAudio { get; set; }

        /// <summary>
        /// The sub-parameter objects are get-only, so callers change their properties rather than
        /// replace them.
        /// </summary>
        IVideoEncodeParams VideoEncodeParams { get; }
        IAudioEncodeParams AudioEncodeParams { get; }
        IMediaMetaInfo MetaInfo { get; }
    }

    [Guid("07615CCD-F2D6-40af-8501-52B6C345EDE0")]
    public interface IMediaMetaInfo
    {
        string Artist { get; set; }
        string Title { get; set; }
        string TrackNumber { get; set; }
        string Album { get; set; }
        string Year { get; set; }
        string Genre { get; set; }
        string Publisher { get; set; }
    }

    [Guid("2FD501FB-E2BB-487E-8260-C6450BEA51F2")]
    public interface IRemoteMediaConverter : IMediaConvertControl
    {
        string OutputFile { get; set; }
        IMediaEncodeParams EncodeParams { get; }
        EncodeClipTime ClipTime { get; set; }
        ISplitParams SplitParams { get; }

        IConvertSourceList Sources { get; }
        /// <summary>
        /// Settable so the client can supply its own progress sink.
        /// </summary>
        IMediaConvertProgress Progress { get; set; }

        IWatermark Watermark { get; }
        IConverterPreview Preview { get; }
        ZALRELIN.Device.IDirectoryConsumer OutputStorage { get; set; }

        ISubPicParams SubPicParams { get; }
        IFadeParams FadeParams { get; }
    }

    [Guid("BF3137F9-F0FA-48ee-9D81-E7C281F593FC")]
    public interface IConverterPreview
    {
        /// <summary>
        /// In ConverterPreview, a width or height of zero or less gives the frame at its own size,
        /// and null means no frame was ready in time.
        /// </summary>
        IMarshalBitmapData GetImage(int width, int height);
    }

    [Guid("45FEA0D7-D96A-4F05-BF6E-C7298DCA262D")]
    public interface IConvertSourceList
    {
        IConvertSource Add(string fileName, DEC_MODEL decodeModel, double timeStart);
        /// <summary>
        /// Same as the overload above, but the file is reached through the given provider.
        /// </summary>
        IConvertSource Add(string fileName, ZALRELIN.Device.IFileProvider source, DEC_MODEL decodeModel, double timeStart);
        void RemoveAt(int index);
        void Clear();

        int Count { get; }
        IConvertSource this[int index] { get; }
    }

    [Guid("7989E375-2877-4f59-A52E-4287C122B8CD")]
    public interface IConvertSource : IMediaSource, IVideoSource, IAudioSource
    {
        string FileName { get; }
        DEC_MODEL DecodeModel { get; set; }
        IVideoDecodeParams VideoDecodeParams { get; }
        IAudioDecodeParams AudioDecodeParams { get; }
        double TimeStart { get; set; } 
        double TimeLength { get; set; } 

        IMediaVideoInfo VideoInfo { get; }
        IMediaAudioInfo AudioInfo { get; }
        IMediaFileInfo MediaInfo { get; }
    }

    [Guid("A965E859-77E7-4878-AB1F-CBC8A51A1D02")]
    public interface IMediaConvertProgress
    {
        /// <summary>
        /// PreserveSig passes the int return straight to the caller instead of turning a failure
        /// HRESULT into an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int OnProgress(MediaEncodingStep step, int progress, int progressMax);
    }

    [Guid("F6A1ED72-4062-4308-8657-3D23CAEFF60F")]
    public interface IMediaConvertControl
    {
        /// <summary>
        /// As with OnProgress, each control call returns its status code directly rather than
        /// throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Start();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Pause();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Resume();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Stop();
    }

    [Guid("A83A0987-295E-476d-ABCE-CEA4294A1A78")]
    public interface IVideoDecodeParams
    {
        int ProgramID { get; set; }
        int StreamID { get; set; }
        bool DirectCopy { get; set; }
        int SubStreamID { get; set; }
    }

    [Guid("17600BAD-2996-41c1-B9AC-A9CF406460CE")]
    public interface IVideoEncodeParams
    {
        uint FourCC { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        double FrameRate { get; set; }
        int Bitrate { get; set; }
        int MaxBitrate { get; set; }
        bool UseVBR { get; set; }

        VideoZoomMode ZoomMode { get; set; }
        VideoInterpolationMode InterpolationMode { get; set; }

        uint Compression { get; set; }
        int BitsDepth { get; set; }

        MPEGFormat MpegFormat { get; set; }
        TVNorm Norm { get; set; }
        AspectRatio Aspect { get; set; }

        bool FieldEnc { get; set; }
    }

    [Guid("E5968106-FC26-4709-A73A-7A56218A3555")]
    public interface ISplitParams
    {
        SplitStyle Style { get; set; } 
        UInt32 Limit { get; set; }
        /// <summary>
        /// Read-only count paired with the read-only string indexer below.
        /// </summary>
        int TargetCount { get; }
        string this[int index] { get; }
    }

    [Guid("8BD0DA4D-1435-4e5b-BAE8-89E864BEE92B")]
    public interface IWatermark
    {
        WatermarkAlign Align { get; set; } //包含比较方式
        IMarshalBitmapData Image { get; set; } //水印图像
        RECTF Bounds { get; set; } //水印矩形
        int Opacity { get; set; } //不透明度
        long StartTime { get; set; }
        long Duration { get; set; }
    }

    [Guid("996473DA-D5BB-4996-98E4-DE99B84A5199")]
    public interface ISubPicParams
    {
        string SubPicFileName { get; set; }

        ISubPicStyle SubPic { get; } //字幕样式参数
        int Opacity { get; set; } //不透明度
    }

    [Guid("C1F9B26F-24E2-4C43-8D45-E5285456B0B1")]
    public interface ISubPicStyle
    {
        /// <summary>
        /// Names keep their native-style prefixes; the b-prefixed flags are int, not bool, and
        /// colors are plain int.
        /// </summary>
        int bUseDefaultStype { get; set; }
        string szFontName { get; set; }
        int nFountSize { get; set; }
        uint uStyle { get; set; }
        int Color { get; set; }
        int bShadow { get; set; }
        SHADOWPARAM paramShadow { get; set; }
        int nHalation { get; set; }
        int crHalation { get; set; }
        int bIsUseOutline { get; set; }
        int nOutLineWidth { get; set; }
        int crOutLineColor { get; set; }
        int nAngle { get; set; }
        int nLeftTopX { get; set; }
        int nLeftTopY { get; set; }
        int nToVideoPicDis { get; set; }
        SUBPCI_DISTANCE_MODE eSubpicDistanceMode { get; set; }
    }

    /// <summary>
    /// Only the two lengths are exposed here; FadeParams.IsEmpty is reachable only through the
    /// class.
    /// </summary>
    [Guid("78D2044E-7AB4-472C-89D3-D055C9EA6179")]
    public interface IFadeParams
    {
        double FadeInLength { get; set; }
        double FadeOutLength { get; set; }
    }
}
