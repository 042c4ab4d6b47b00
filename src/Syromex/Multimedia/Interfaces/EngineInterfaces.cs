namespace Syromex.Multimedia.Interfaces
{
	using System;
	using System.Runtime.InteropServices;
	using Syromex.COM;
	using Syromex.Multimedia.Utilities;

	// The native media engine's interfaces, with the members the program calls. They are created by
	// WSInterfaceFactory (the engine's COMSupport library); where mmids holds an interface's IID, that
	// IID is its Guid here.

	/// <summary>
	/// A stream of decoded (or filtered) video or audio samples.
	/// </summary>
	[Guid("0F6A3B52-8C1D-4E7A-9B2C-5D8E1F4A7B61"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IMediaStream
	{
		/// <summary>
		/// The current sample (an IWSSample), or IntPtr.Zero.
		/// </summary>
		[PreserveSig]
		IntPtr GetSampleEx();

		[return: MarshalAs(UnmanagedType.Interface)]
		IStreamInfo GetStreamInfo();
	}

	/// <summary>
	/// One sample of a media stream.
	/// </summary>
	[Guid("4A2E6C81-3B5D-4F9E-8A1C-7E3B5D9F1A72"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IWSSample
	{
		[PreserveSig]
		IntPtr GetMediaFrame();
	}

	/// <summary>
	/// A media file's format, length and programs as the decode manager probes them.
	/// </summary>
	[Guid("10CA4A98-A525-42a5-9282-DD64406261B2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IMediaInfo
	{
		[PreserveSig]
		uint GetFourCC();

		[return: MarshalAs(UnmanagedType.BStr)]
		string GetFileName();

		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDescription();

		[PreserveSig]
		int GetBitrate();

		[PreserveSig]
		double GetMediaLength();

		[return: MarshalAs(UnmanagedType.Interface)]
		IProgramInfos GetPrograms();
	}

	/// <summary>
	/// Tags of a media file; a media info that knows them exposes this too.
	/// </summary>
	[Guid("80DEF872-887D-4426-B31B-771011CF3427"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IMetaDataInfo
	{
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetArtist();

		[return: MarshalAs(UnmanagedType.BStr)]
		string GetTitle();

		[return: MarshalAs(UnmanagedType.BStr)]
		string GetTrackNumber();

		[return: MarshalAs(UnmanagedType.BStr)]
		string GetAlbum();

		[return: MarshalAs(UnmanagedType.BStr)]
		string GetYear();

		[return: MarshalAs(UnmanagedType.BStr)]
		string GetGenre();

		[return: MarshalAs(UnmanagedType.BStr)]
		string GetPublisher();

		[return: MarshalAs(UnmanagedType.LPStruct)]
		ImageData GetAttachPic();
	}

	/// <summary>
	/// Trim segments of one source of a work task.
	/// </summary>
	[Guid("2C7E9A14-5D3B-4F8C-A6E1-9B4D2F7C5A83"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IMediaSetting
	{
		void RemoveAllTrimSegments();

		void AddTrimSegment(out STrimSegment added, STrimSegment segment, [MarshalAs(UnmanagedType.Bool)] bool video, [MarshalAs(UnmanagedType.Bool)] bool audio);
	}

	/// <summary>
	/// The decode side of a work task: its sources and the streams taken from them.
	/// </summary>
	[Guid("6E1B3D95-7A4C-4B2E-9F5D-1C8A3E6B9D94"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IDecMgrExBase
	{
		void SetMultiSourceModel(MULTI_SOURCE_MODEL model);

		/// <summary>
		/// Adds a source and returns its handle.
		/// </summary>
		[PreserveSig]
		IntPtr AddSource([MarshalAs(UnmanagedType.BStr)] string fileName, [MarshalAs(UnmanagedType.Interface)] IComFileProvider source, DEC_MODEL mode, SOURCE_TYPE sourceType);

		[return: MarshalAs(UnmanagedType.Interface)]
		IMediaInfo GetMediaInfo(IntPtr hsource);

		/// <summary>
		/// Routes a source's track to a work-task channel.
		/// </summary>
		void SelectStream(IntPtr hsource, int track, [MarshalAs(UnmanagedType.Bool)] bool subPicture, int channel);

		[return: MarshalAs(UnmanagedType.Interface)]
		IMediaSetting GetMediaSettingInterace(IntPtr hsource);
	}

	/// <summary>
	/// The encode side of a work task: output format, files and channels.
	/// </summary>
	[Guid("8A3C5E17-9B6D-4C1F-A7E2-3D9B5F1A7C05"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IEncodeCtrlBase
	{
		void SetOutputFormat(uint fourCC);

		void SetOutputStorage([MarshalAs(UnmanagedType.Interface)] IComDirectoryConsumer storage);

		void SetOutputDirectory([MarshalAs(UnmanagedType.BStr)] string directory);

		void SetOutputFile([MarshalAs(UnmanagedType.BStr)] string fileName);

		void AddChannel(int channel, ref EncodeParam param, IntPtr reserved);

		void SetDisplayResulotion(int channel, int xratio, int yratio);

		/// <summary>
		/// Starts a new output file every limit milliseconds.
		/// </summary>
		void SetFileDurationLimitation(uint limit);

		void SetFileSizeLimitation(uint limit);

		[PreserveSig]
		int GetResultFileCount();

		[return: MarshalAs(UnmanagedType.BStr)]
		string GetResultFile(int index);
	}

	/// <summary>
	/// The native converter: one work task from its sources through filters to its output.
	/// </summary>
	[Guid("9684899A-3297-4da3-9264-6AAA5ED56611"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IMediaConverterEx
	{
		[return: MarshalAs(UnmanagedType.Interface)]
		IDecMgrExBase GetDecMgrExBaseInterface();

		[return: MarshalAs(UnmanagedType.Interface)]
		IEncodeCtrlBase GetEncodeCtrlBaseInterface();

		void BeginConfigConverterWorkTask();

		void SetWorktaskType(AV_WORKTASK_TYPE type);

		void SetCallBack([MarshalAs(UnmanagedType.FunctionPtr)] ConverterCallback callback, IntPtr pPrivate);

		void ConfirmDecMgrSetting();

		void ConfirmEncMgrSetting();

		[return: MarshalAs(UnmanagedType.Interface)]
		IMediaStream GetDecoderStream(int channel);

		void SetInputStream(int channel, [MarshalAs(UnmanagedType.Interface)] IMediaStream stream);

		[return: MarshalAs(UnmanagedType.Interface)]
		ISinkMediaStream GetSinkStream(int channel);

		void SetOutputStream(int channel, [MarshalAs(UnmanagedType.Interface)] ISinkMediaStream stream);

		void EndConfigConverterWorkTask();

		[PreserveSig]
		int StartWorkTask();

		[PreserveSig]
		int PauseWorkTask();

		[PreserveSig]
		int ResumeWorkTask();

		[PreserveSig]
		int StopWorkTask();
	}

	/// <summary>
	/// A filter's video input.
	/// </summary>
	[Guid("8F310739-7304-4fb9-B4C4-FF7B3B48D98E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoInput
	{
		void SetVideoInput([MarshalAs(UnmanagedType.Interface)] IMediaStream stream);
	}

	/// <summary>
	/// A filter's video output.
	/// </summary>
	[Guid("30D4D994-A15B-4c2e-8277-66D0A8AA1B4F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoOutput
	{
		[return: MarshalAs(UnmanagedType.Interface)]
		IMediaStream GetVideoOutput();
	}

	/// <summary>
	/// A filter's audio input.
	/// </summary>
	[Guid("89314327-F161-4483-A0EE-AFA455E825EA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IAudioInput
	{
		void SetAudioInput([MarshalAs(UnmanagedType.Interface)] IMediaStream stream);
	}

	/// <summary>
	/// A filter's audio output.
	/// </summary>
	[Guid("29B857F5-9C9F-4586-85EA-BDE2F1F178F1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IAudioOutput
	{
		[return: MarshalAs(UnmanagedType.Interface)]
		IMediaStream GetAudioOutput();
	}

	[Guid("D7F70D4F-AAD6-4d92-9CE4-B95641E2D865"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoResizer
	{
		void GetOutputSize(out int width, out int height);

		void SetOutputSize(int width, int height);

		[PreserveSig]
		VideoInterpolationMode GetInterpolationMode();

		void SetInterpolationMode(VideoInterpolationMode mode);

		[PreserveSig]
		VideoZoomMode GetResizeMode();

		void SetResizeMode(VideoZoomMode mode);
	}

	[Guid("52752A39-9BD7-4333-BA14-6982882255FB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoSlider
	{
		[PreserveSig]
		double GetOutputFrameRate();

		void SetOutputFrameRate(double frameRate);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool GetAlignHead();

		void SetAlignHead([MarshalAs(UnmanagedType.Bool)] bool align);
	}

	[Guid("C2B0EEA2-6E70-45df-A06B-B096146EFB56"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoCopy
	{
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool GetNeedCopyFrame();

		void SetNeedCopyFrame([MarshalAs(UnmanagedType.Bool)] bool need);
	}

	[Guid("2081D016-BF75-4029-8E17-49A53C2F3541"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoCrop
	{
		[PreserveSig]
		RECT GetCropRect();

		void SetCropRect(RECT rect);
	}

	/// <summary>
	/// Colour effects of a video adjust filter.
	/// </summary>
	[Guid("AC3DDFA6-1974-42d5-880E-C0CEAA194D93"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoEffect
	{
	}

	[Guid("37300932-932C-42a6-852F-B3C9CFD84C83"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoRotation
	{
	}

	[Guid("5B9D1F38-4A6C-4E2B-8D7F-6C1E3A5B7D16"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoFlip
	{
	}

	/// <summary>
	/// Resampling of an audio stream.
	/// </summary>
	[Guid("CDC6C251-70B0-42d0-B800-978AC93428A7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IAudioProcess
	{
		void SetSampleRate(int sampleRate);

		void SetChannels(int channels);
	}

	/// <summary>
	/// Fade-in and fade-out of an audio stream, in seconds.
	/// </summary>
	[Guid("E2EA8730-B88E-48a9-AE1E-09E9A5ECC99C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IAudioFade
	{
		void SetFadeInOutTime(double fadeInStart, double fadeInLength, double fadeOutStart, double fadeOutLength);
	}

	/// <summary>
	/// Volume of an audio stream, in percent.
	/// </summary>
	[Guid("742F6246-6D45-4d96-9032-463749B59F67"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVolumeSetting
	{
		void SetVolume(int volume);
	}

	/// <summary>
	/// Speed change of an audio stream.
	/// </summary>
	[Guid("7D1F3B5A-6C8E-4A2D-9B1F-8E3A5C7D9F27"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IAudioSeek
	{
	}

	/// <summary>
	/// A chain of audio filters over one input stream.
	/// </summary>
	[Guid("B9969A80-00E7-4cda-9630-85E8B2B7F795"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IAudioFilterBuilder
	{
		void SetInputAudioStream([MarshalAs(UnmanagedType.Interface)] IMediaStream pMediaStream);

		[return: MarshalAs(UnmanagedType.Interface)]
		IMediaStream GetOutPutAudioStream();

		[return: MarshalAs(UnmanagedType.Interface)]
		IAudioProcess GetAudioProcess();

		[return: MarshalAs(UnmanagedType.Interface)]
		IVolumeSetting GetVolumeSetting();

		[return: MarshalAs(UnmanagedType.Interface)]
		IAudioFade GetAudioFade();

		[return: MarshalAs(UnmanagedType.Interface)]
		IAudioSeek GetAudioSeek();
	}

	/// <summary>
	/// An image laid over the video by a compositor.
	/// </summary>
	[Guid("7060C309-9996-49ff-B5E3-74093A6ABB98"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IImagePost
	{
		void SetOpacity(int opacity);
	}

	/// <summary>
	/// Lays images (subtitles, pictures) over the video.
	/// </summary>
	[Guid("A32480A3-582E-4785-AA98-B46B2C317252"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoCompositor
	{
		[return: MarshalAs(UnmanagedType.Interface)]
		IImagePost AddByFileName([MarshalAs(UnmanagedType.BStr)] string fileName, [MarshalAs(UnmanagedType.Interface)] IComFileProvider source);
	}

	/// <summary>
	/// A chain of video filters over one input stream.
	/// </summary>
	[Guid("72596035-4DDF-443f-843D-7877CCC10668"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoFilterBuilder
	{
		void SetInputVideoStream([MarshalAs(UnmanagedType.Interface)] IMediaStream pMediaStream);

		[return: MarshalAs(UnmanagedType.Interface)]
		IMediaStream GetOutPutVideoStream();

		[return: MarshalAs(UnmanagedType.Interface)]
		IVideoResizer GetVideoResizer();

		[return: MarshalAs(UnmanagedType.Interface)]
		IVideoCompositor GetVideoCompositor();
	}

	/// <summary>
	/// A device-independent bitmap: header and pixels.
	/// </summary>
	[Guid("3C5A7E92-1D4B-4F6C-8A9E-2B4D6F8A1C38"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IDibImage
	{
		[PreserveSig]
		int GetWidth();

		[PreserveSig]
		int GetHeight();

		[PreserveSig]
		int GetBitCount();

		[PreserveSig]
		int GetImageSize();

		/// <summary>
		/// Bytes per row, padding included.
		/// </summary>
		[PreserveSig]
		int GetPitch();

		/// <summary>
		/// The BITMAPINFOHEADER.
		/// </summary>
		[PreserveSig]
		IntPtr GetBitmapInfo();

		[PreserveSig]
		IntPtr GetBits();
	}

	/// <summary>
	/// Takes frames from a video stream for a preview.
	/// </summary>
	[Guid("A91C9247-7AEF-4774-A96E-BEA4F550C61E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVideoPreview
	{
		/// <summary>
		/// The current frame, or null when there is none yet.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Interface)]
		IDibImage GetFrame();
	}

	/// <summary>
	/// The clip times of an extended slide decoder.
	/// </summary>
	[Guid("9E2A4C6B-8D1F-4B3A-A5C7-4D6F8A2C4E49"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IClipTime
	{
	}

	/// <summary>
	/// The native media player.
	/// </summary>
	[Guid("05A20FDC-2032-4c70-9134-AE340D8FC36F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IMediaPlayer
	{
		void SetCallBack([MarshalAs(UnmanagedType.FunctionPtr)] PlayerCallback callback, IntPtr pUserObj);

		void SetInputVideoStream([MarshalAs(UnmanagedType.Interface)] IMediaStream stream);

		void SetInputAudioStream([MarshalAs(UnmanagedType.Interface)] IMediaStream stream);

		void Play();

		void Pause([MarshalAs(UnmanagedType.Bool)] bool wait);

		void Resume([MarshalAs(UnmanagedType.Bool)] bool wait);

		void Stop();

		[PreserveSig]
		double GetMovieLength();

		void SetPlayTime(double begin, double length);

		void Seek(double time, [MarshalAs(UnmanagedType.Bool)] bool accurate);

		void Forward();

		void CaptureCurrentImage([MarshalAs(UnmanagedType.LPStruct)] CaptureImageInfo imageInfo, [MarshalAs(UnmanagedType.BStr)] string filePath);

		void Update([MarshalAs(UnmanagedType.Bool)] bool force);

		[return: MarshalAs(UnmanagedType.Interface)]
		IPlayerViewMgr GetPlayerViewMgr();
	}
}
