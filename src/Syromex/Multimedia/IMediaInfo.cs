using System;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
    /// <summary>
    /// File format informations.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("D505280D-6ACF-4653-850B-692248C82F26")]
    public interface IMediaFileInfo 
    {
        /// <summary>
        /// FourCC
        /// </summary>
        [DispId(1)]
        UInt32 FourCC { get; }

        /// <summary>
        /// FileName.
        /// </summary>
        [DispId(2)]
        string FileName { get; }

        /// <summary>
        /// Description.
        /// </summary>
        [DispId(3)]
        string Description { get;}

        /// <summary>
        /// Bitrate.
        /// </summary>
        [DispId(4)]
        int Bitrate { get;}

        /// <summary>
        /// Length.
        /// </summary>
        [DispId(5)]
        double Length { get; }

        /// <summary>
        /// Array of program information.
        /// </summary>
        [DispId(6)]
        IMediaProgramInfos Programs { get; }

        /// <summary>
        /// Default video stream.
        /// </summary>
        [DispId(7)]
        IMediaVideoInfo DefaultVideoStream { get;}

        /// <summary>
        /// Default audio stream.
        /// </summary>
        [DispId(8)]
        IMediaAudioInfo DefaultAudioStream { get;}

        /// <summary>
        /// The Title of disc
        /// </summary>
        [DispId(9)]
        string Title { get;}

        /// <summary>
        /// The artist who perfomance the programme.
        /// </summary>
        [DispId(10)]
        string Artist { get;}

        /// <summary>
        /// Ablum.
        /// </summary>
        [DispId(11)]
        string Album { get;}

        /// <summary>
        /// Track number.
        /// </summary>
        [DispId(12)]
        string TrackNumber { get;}

        /// <summary>
        /// Genre.
        /// </summary>
        [DispId(13)]
        string Genre{ get;}

        /// <summary>
        /// Year.
        /// </summary>
        [DispId(14)]
        string Year{ get;}

        /// <summary>
        /// Publisher.
        /// </summary>
        [DispId(15)]
        string Publisher { get; }
    }

    /// <summary>
    /// Program information.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9286C73A-7DAC-4f79-BE96-62D2E828598B")]
    public interface IMediaProgramInfo
    {
        /// <summary>
        /// ProgramID.
        /// </summary>
        [DispId(1)]
        int ID{ get;}

        /// <summary>
        /// Length.
        /// </summary>
        [DispId(2)]
        double Length { get;} 

        /// <summary>
        /// Bitrate.
        /// </summary>
        [DispId(3)]
        int Bitrate { get;}

        /// <summary>
        /// Video stream informations.
        /// </summary>
        [DispId(4)]
        IMediaVideoInfos VideoStreams { get; }

        /// <summary>
        /// Audio stream informations.
        /// </summary>
        [DispId(5)]
        IMediaAudioInfos AudioStreams { get;}

        /// <summary>
        /// Subpicture stream informations.
        /// </summary>
        [DispId(6)]
        IMediaSubPicInfos SubPicStreams{ get;}
    }

    /// <summary>
    /// Audio stream information.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0DB61432-A947-4555-8267-750713554692")]
    public interface IMediaAudioInfo : IMediaStreamInfo
    {
        /// <summary>
        /// SampleRate.
        /// </summary>
        [DispId(1)]
        int SampleRate { get; }

        /// <summary>
        /// Channels.
        /// </summary>
        [DispId(2)]
        int Channels { get; }

        /// <summary>
        /// BitSperSample.
        /// </summary>
        [DispId(3)]
        int BitSperSample { get;}

        /// <summary>
        /// ByteSperSecond.
        /// </summary>
        [DispId(4)]
        int ByteSperSecond { get;}

        /// <summary>
        /// Whether this audio is support seek.
        /// </summary>
        [DispId(5)]
        MEDIA_CAPABILITIES CapsFlag{get;}
    }

    /// <summary>
    /// Collection of audio stream informations.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("AB1258F7-C4FD-4C1F-AE1B-DC84E4664C05")]
    public interface IMediaAudioInfos : IMediaStreamInfos
    {
        /// <summary>
        /// Indexer over the audio stream entries of a program.
        /// </summary>
        [DispId(1)]
        IMediaAudioInfo this[int index]{ get; }
    }
}
