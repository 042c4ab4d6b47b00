/*
 * Wraps one input, given as a file name or as a file provider, as a conversion source. It reads
 * the media info lazily, picks one video and one audio stream, and builds a decode chain on
 * demand. LoadMediaInfo fills mediaInfo, videoInfo, audioInfo and timeLength. Init then creates
 * the MediaDecoder and, guided by the converter's encode parameters, the resizer-to-slider video
 * chain and the audio process, caching the chain ends in lastVideoSource and lastAudioSource. The
 * slide decoder drives the lifetime through OnClipCallback: Open builds the chain and hands out
 * streams, and closing both streams tears the decoder down through DisposeDecoder.
 */
using System;
using System.Drawing;
using Syromex.Multimedia.Interfaces;
using Syromex.COM;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace Syromex.Multimedia.Converter
{
	class ConvertSource : DisposableMarshalByRefObject , IConvertSource, IMediaSource, IVideoSource, IAudioSource
	{
		private IFileProvider source;
		private IComFileProvider comsource;
		/// <summary>
		/// Decoding model passed to both the media-info probe and the decoder. It is changed
		/// through DecodeModel, so a change also drops the current decoder.
		/// </summary>
		private DEC_MODEL decodeModal;
		/// <summary>
		/// Clip length taken from the media info by LoadMediaInfo and returned by TimeLength.
		/// </summary>
		private double timeLength;
		private MediaDecoder decoder;

		private IMediaFileInfo mediaInfo;
		private IMediaVideoInfo videoInfo;
		private IMediaAudioInfo audioInfo;

		/// <summary>
		/// Streams handed out by OnClipCallback on Open, kept so the close call can release them.
		/// When both are null, the decoder can be torn down.
		/// </summary>
		private IMediaStream videoStream;
		private IMediaStream audioStream;

		RemoteMediaConverter converter;

		VideoDecodeParams videoDecodeParams = new VideoDecodeParams();
		AudioDecodeParams audioDecodeParams = new AudioDecodeParams();

		VideoResizer videoResizer;
		VideoSlider videoSlider;
		AudioProcess audioProcess;

		/// <summary>
		/// Ends of the built decode chains. Each is null when that kind is disabled, absent from
		/// the file or not built yet. DisposeDecoder clears them so Init rebuilds.
		/// </summary>
		IVideoSource lastVideoSource;
		IAudioSource lastAudioSource;
		
		/// <summary>
		/// Held in a field so the delegate passed to the slide decoder stays referenced as long as
		/// this source does.
		/// </summary>
		SlideClipCallback clipCallback;

		public ConvertSource(RemoteMediaConverter converter, string fileName, DEC_MODEL decodeModel, double timeStart)
		{
			this.converter = converter;
			this.FileName = fileName;
			this.decodeModal = decodeModel;
			this.TimeStart = timeStart;
		}

		public ConvertSource(RemoteMediaConverter converter, string fileName, IFileProvider source, DEC_MODEL decodeModel, double timeStart)
		{
			this.converter = converter;
			this.source = source;
			this.FileName = fileName;
			this.decodeModal = decodeModel;
			this.TimeStart = timeStart;
		}

		/// <summary>
		/// Releases the file provider's COM object before tearing down the decoder chain, then lets
		/// the base class finish.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			COMHelper.DisposeComObject(this.source);
			this.source = null;
			DisposeDecoder();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Probes the file with no forced file type, going through the COM adapter when a provider
		/// was given. Any exception is traced and yields null, so callers only ever see a missing
		/// result.
		/// </summary>
		private IMediaInfo CreateMediaInfoIntf(DEC_MODEL decModel)
		{
			IMediaInfo info = null;
			try
			{
				if (this.source != null)
					info = MediaDecodeManager.GetMediaInfo(this.FileName, this.ComSource, FILE_TYPE.FT_NULL, decModel);
				else
					info = MediaDecodeManager.GetMediaInfo(this.FileName, FILE_TYPE.FT_NULL, decModel);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
			}
			return info;
		}

		/// <summary>
		/// Returns true once the file's info has loaded and at least one video or audio stream has
		/// been picked. The info is probed until it succeeds. The stream scan runs only while
		/// neither stream has been picked, so after a successful pick later calls do no work.
		/// </summary>
		private bool LoadMediaInfo()
		{
			if (mediaInfo == null)
			{
				IMediaInfo info = CreateMediaInfoIntf(this.DecodeModel);
				if (info != null)
				{
					mediaInfo = new MediaFileInfo(info , this.FileName);
				}
			}

			if ( mediaInfo != null && videoInfo == null && audioInfo == null)
			{
				this.timeLength = mediaInfo.Length;
                IMediaProgramInfos progInfos = mediaInfo.Programs;
                // A program or stream ID of 0 matches anything. Each matching program is scanned
                // for its first matching stream, and a later matching program that also has one
                // replaces the earlier pick. For example, with all IDs at 0 and two programs that
                // each hold a video stream, the second program's first video stream is chosen.
                for (int i = 0; i < progInfos.Count; ++i)
                {
                    IMediaProgramInfo progInfo = progInfos[i];
                    int progId = progInfo.ID;
                    if (videoDecodeParams.ProgramID == 0 || videoDecodeParams.ProgramID == progId)
                    {
                        // A failure while reading one program's stream list is traced and skipped,
                        // so the other programs and the audio scan still run.
                        try
                        {
                            IMediaVideoInfos vInfos = progInfo.VideoStreams;
                            if (vInfos != null)
                            {
                                for (int j = 0; j < vInfos.Count; ++j)
                                {
                                    IMediaVideoInfo vInfo = vInfos[j];
                                    if (videoDecodeParams.StreamID == 0 || videoDecodeParams.StreamID == vInfo.Id)
                                    {
                                        videoInfo = vInfo;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("GetVideoStreamInfos Failed, " + ex);
                        }
                    }
                    if (audioDecodeParams.ProgramID == 0 || audioDecodeParams.ProgramID == progId)
                    {
                        try
                        {
                            IMediaAudioInfos aInfos = progInfo.AudioStreams;
                            if (aInfos != null)
                            {
                                for (int j = 0; j < aInfos.Count; ++j)
                                {
                                    IMediaAudioInfo aInfo = aInfos[j];
                                    if (audioDecodeParams.StreamID == 0 || audioDecodeParams.StreamID == aInfo.Id)
                                    {
                                        audioInfo = aInfo;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("GetAudioStreamInfos Failed, " + ex);
                        }
                    }
                }
 
			}
            return mediaInfo != null && (videoInfo != null || audioInfo != null);
		}

		/// <summary>
		/// Builds only what is missing, in order: media info, then the decoder, then the decode
		/// chains. Encode settings are read only when a chain end is first built. Later changes to
		/// output size, frame rate, sample rate or channels therefore reach an existing chain only
		/// after DisposeDecoder.
		/// </summary>
		void Init()
		{
			this.LoadMediaInfo();

			// The decoder gets a DecParam only when a program, stream or copy option is set. A
			// creation failure is traced and leaves decoder null.
			if ( decoder == null )
			{
				try
				{
					if (this.source != null)
						this.decoder = new MediaDecoder(this.FileName, this.ComSource, FILE_TYPE.FT_NULL, this.videoDecodeParams.GetDecParam(), this.audioDecodeParams.GetDecParam(), decodeModal);
					else
						this.decoder = new MediaDecoder(this.FileName, FILE_TYPE.FT_NULL, this.videoDecodeParams.GetDecParam(), this.audioDecodeParams.GetDecParam(), decodeModal);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("CreateMediaDecorder failed, error is " + ex.Message);
				}
			}
			IMediaEncodeParams encparams = this.converter.EncodeParams;
			//init mediasource
			if ( !encparams.DisableVideo && videoInfo != null )
			{
				if (lastVideoSource == null)
				{
					IVideoEncodeParams venc = encparams.VideoEncodeParams;
					// The resizer takes decoder output at the encoder's width, height,
					// interpolation and zoom mode. The slider wraps the resizer at the encoder
					// frame rate and becomes the video end.
					if (videoResizer == null)
						videoResizer = new VideoResizer(decoder);
					Size newSize = new Size(venc.Width, venc.Height);
					videoResizer.OutputSize = newSize;
					videoResizer.InterpolationMode = venc.InterpolationMode;
					videoResizer.ZoomMode = venc.ZoomMode;
					if (videoSlider == null)
						videoSlider = new VideoSlider(videoResizer);
					videoSlider.OutputFrameRate = venc.FrameRate;

					lastVideoSource = videoSlider;
				}
			}
			else
				lastVideoSource = null;

			if (!encparams.DisableAudio && audioInfo != null)
			{
				if (lastAudioSource == null)
				{
					IAudioEncodeParams aenc = encparams.AudioEncodeParams;
					// The audio process wraps the decoder and is configured with the encoder's
					// sample rate and channel count.
					if (audioProcess == null)
						audioProcess = new AudioProcess(decoder);
					audioProcess.SampleRate = aenc.SampleRate;
					audioProcess.Channels = aenc.Channels;
					lastAudioSource = audioProcess;
				}
			}
			else 
				lastAudioSource = null;
		}

		#region IConvertSource
		/// <summary>
		/// Runs Init and returns the current chain ends; either one may be null.
		/// </summary>
		public void GetMediaSource(out IVideoSource videoSource, out IAudioSource audioSource)
		{
			Init();
			videoSource = lastVideoSource;
			audioSource = lastAudioSource;
		}

		/// <summary>
		/// Drops the cached chain ends and stream references first; the streams are dropped here,
		/// not released. It then disposes the decoder, resizer, slider and audio process, each only
		/// if present, and nulls them so the next Init starts from scratch.
		/// </summary>
		void DisposeDecoder()
		{
			lastVideoSource = null;
			lastAudioSource = null;
			videoStream= null;
			audioStream = null;

			if (this.decoder != null)
			{
				decoder.Dispose();
				decoder = null;
			}
			if (videoResizer != null)
			{
				videoResizer.Dispose();
				videoResizer = null;
			}
			if (videoSlider != null)
			{
				videoSlider.Dispose();
				videoSlider = null;
			}
			if (audioProcess != null)
			{
				audioProcess.Dispose();
				audioProcess = null;
			}
		}

		/// <summary>
		/// Registers this source as one clip on the slide decoder's timeline, placed at TimeStart
		/// and spanning its whole length. With TimeStart 10 and a length of 30, the clip spans 10
		/// to 40 and trims from 0 to 30. Returns false, adding nothing, when no info or no stream
		/// could be loaded.
		/// </summary>
		public bool AddClipToSlider(MediaSlideDecoder slideDecoder)
		{
			if (LoadMediaInfo())
			{
				CLIP_TIME time = new CLIP_TIME();
				//compute time position
				time.Start = TimeStart;
				time.End = TimeStart + TimeLength;
				time.TrimFrom = 0.0;
				time.TrimTo = TimeLength;

				if (this.videoInfo != null || this.audioInfo != null)
				{
					this.clipCallback = new SlideClipCallback(OnClipCallback);
					slideDecoder.AddClip(TimeLength, time, clipCallback);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Called by the slide decoder for each media type. On Open it builds the chain and returns
		/// that type's stream, or null when the type was not built. On any other flag it releases
		/// the stored stream's COM object, disposes the decoder chain once both streams are gone,
		/// and returns null.
		/// </summary>
		IMediaStream OnClipCallback(MediaType mediaType, SlideClipFlags flags)
		{
			if (flags == SlideClipFlags.Open)
			{
				Init();
				switch (mediaType)
				{
					case MediaType.Audio:
						if (lastAudioSource != null)
							audioStream = lastAudioSource.AudioStream;
						return audioStream;
					case MediaType.Video:
						if (lastVideoSource != null)
							videoStream = lastVideoSource.VideoStream;
						return videoStream;
				}
			}
			else
			{
				switch (mediaType)
				{
					case MediaType.Audio:
						if (audioStream != null)
							System.Runtime.InteropServices.Marshal.FinalReleaseComObject(audioStream);
						audioStream = null;
						break;
					case MediaType.Video:
						if (videoStream != null)
							System.Runtime.InteropServices.Marshal.FinalReleaseComObject(videoStream);
						videoStream = null;
						break;
				}
				// Closing only audio keeps the decoder alive while video is still open, and the
				// same holds the other way round.
				if (this.videoStream == null && this.audioStream == null)
					DisposeDecoder();
			}
			return null;
		}
		#endregion

		public string FileName
		{
			get;
			private set;
		}

		public IFileProvider Source
		{ 
			get { return this.source; } 
		}

		/// <summary>
		/// Creates the COM adapter over the provider on first use and reuses it afterwards.
		/// </summary>
		public IComFileProvider ComSource
		{
			get
			{
				if (comsource == null)
				{
					comsource = new ComFileProviderAdapter(source, false);
				}
				return comsource;
			}
		}

		/// <summary>
		/// Setting a different model disposes the decoder chain so the next Init reopens the input
		/// with it. Setting the same value keeps everything.
		/// </summary>
		public DEC_MODEL DecodeModel
		{
			get
			{
				return decodeModal;
			}
			set
			{
				if (value != decodeModal)
				{
					decodeModal = value;
					DisposeDecoder();
				}
			}
		}

		#region IConvertSource
		public double TimeStart
		{
			get;
			set;
		}

		/// <summary>
		/// Reading loads the media info first. A length set before the stream scan is overwritten
		/// by the file's length when the scan runs; a value set after streams are picked stays.
		/// </summary>
		public double TimeLength
		{
			get 
			{
				LoadMediaInfo();
				return timeLength;
			}
			set 
			{
				timeLength = value;
			}
		}

		public IVideoDecodeParams VideoDecodeParams
		{
			get
			{
				return videoDecodeParams;
			}
		}

		public IAudioDecodeParams AudioDecodeParams
		{
			get
			{
				return audioDecodeParams;
			}
		}
		#endregion

		#region IAudioVideoSource
		/// <summary>
		/// Builds the chain on demand and returns the video end's stream without storing it, so
		/// OnClipCallback's close path never releases this one.
		/// </summary>
		public IMediaStream VideoStream
		{
			get
			{
				Init();
				if (lastVideoSource != null)
					return lastVideoSource.VideoStream;
				return null;
			}
		}

		public IMediaStream AudioStream
		{
			get
			{
				Init();
				if (lastAudioSource != null)
					return lastAudioSource.AudioStream;
				return null;
			}
		}

		#endregion

		public IMediaFileInfo MediaInfo
		{
			get
			{
				LoadMediaInfo();
				return mediaInfo;
			}
		}

		public IMediaVideoInfo VideoInfo
		{
			get
			{
				LoadMediaInfo();
				return videoInfo;
			}
		}

		public IMediaAudioInfo AudioInfo
		{
			get
			{
				LoadMediaInfo();
				return audioInfo;
			}
		}
	}

	/// <summary>
	/// Selects which video program, stream and sub-stream to decode, with 0 meaning any.
	/// GetDecParam returns null when all IDs are 0 and DirectCopy is off, so the decoder is created
	/// without a DecParam. Otherwise it maps StreamID to Track and SubStreamID to SubTrack.
	/// </summary>
	class VideoDecodeParams : MarshalByRefObject, IVideoDecodeParams
	{
		public DecParam GetDecParam()
		{
			if (this.ProgramID != 0 || this.StreamID != 0 ||
				this.DirectCopy || this.SubStreamID != 0)
			{
				return new DecParam()
				{
					ProgramID = this.ProgramID,
					Track = this.StreamID,
					DirectCopy = this.DirectCopy,
					SubTrack = this.SubStreamID
				};
			}
			else
				return null;
		}

		#region IVideoDecodeParams Members

		public int ProgramID
		{
		    get;
		    set;
		}

		public int StreamID
		{
            get;
			set;
		}

		public bool DirectCopy
		{
            get;
			set;
		}

        public int SubStreamID
        {
            get;
            set;
        }

        #endregion
	}

	/// <summary>
	/// Audio counterpart of VideoDecodeParams, without a sub-stream. GetDecParam returns null when
	/// ProgramID and StreamID are 0 and DirectCopy is off.
	/// </summary>
	class AudioDecodeParams : MarshalByRefObject, IAudioDecodeParams
	{
		public DecParam GetDecParam()
		{
			if (this.ProgramID != 0 || this.StreamID != 0 ||
				this.DirectCopy )
			{
				return new DecParam()
				{
					ProgramID = this.ProgramID,
					Track = this.StreamID,
					DirectCopy = this.DirectCopy
				};
			}
			else
				return null;
		}
		#region IAudioDecodeParams Members

		public int ProgramID
		{
            get;
            set;
		}

		public int StreamID
		{
            get;
            set;
		}

		public bool DirectCopy
		{
            get;
            set;
		}
		#endregion
	}
}
