/*
 * Holds the output encode settings, plus the split and subtitle settings, that a
 * RemoteMediaConverter applies when it builds its media converter. MediaEncodeParams gathers the
 * container FourCC, the disabled tracks and the video, audio and metadata settings, and packs them
 * into one EncodeParam struct. Two-pass mode is kept apart from that struct and set on the
 * converter directly. SplitParams and EstimateDiskSpace query the live inner converter, so they
 * give 0 or empty until a conversion has been started. SubPicParams turns its style object into
 * the native SubPicStyle struct.
 */
using System;
using Syromex.COM;
using System.Runtime.Remoting.Contexts;

namespace Syromex.Multimedia.Converter
{
	class MediaEncodeParams : MarshalByRefObject, IMediaEncodeParams
	{
		RemoteMediaConverter converter;
		uint fileFourCC;
		bool useTwoPass;
		bool disableVideo;
		bool disableAudio;

		VideoEncodeParams videoEncodeParams;
		AudioEncodeParams audioEncodeParams;

		MediaMetaInfo metaInfo;

		/// <summary>
		/// The child parameter objects are created once and live as long as this object; callers
		/// edit them in place through the interface.
		/// </summary>
		public MediaEncodeParams(RemoteMediaConverter converter)
		{
			this.converter = converter;
			this.videoEncodeParams = new VideoEncodeParams();
			this.audioEncodeParams = new AudioEncodeParams();
			this.metaInfo = new MediaMetaInfo();
		}

		/// <summary>
		/// Builds a new EncodeParam on each call, copying the video, audio and metadata settings
		/// into its nested structs by ref. UseTwoPass is not part of the struct; InitConverter sets
		/// it separately.
		/// </summary>
		public EncodeParam ToEncodeParam()
		{
			EncodeParam encparam = new EncodeParam();
			encparam.FourCC = fileFourCC;

			encparam.VideoDisable = disableVideo;
			encparam.AudioDisable = disableAudio;

			this.videoEncodeParams.AssignTo(ref encparam.Video);
			this.audioEncodeParams.AssignTo(ref encparam.Audio);

			this.metaInfo.AssignTo(ref encparam.metaDataInfo);
			return encparam;
		}

		public uint FileFourCC
		{
			get
			{
				return fileFourCC;
			}
			set
			{
				fileFourCC = value;
			}
		}

		public bool UseTwoPass
		{
			get
			{
				return useTwoPass;
			}
			set
			{
				useTwoPass = value;
			}
		}

		/// <summary>
		/// Passes through to the inner converter's estimate, and gives 0 until InitConverter has
		/// created that converter.
		/// </summary>
		public long EstimateDiskSpace
		{
			get
			{
				if (converter != null && converter.InnerConverter != null)
				{
					return converter.InnerConverter.EncodeParams.EstimateDiskSpace;
				}
				return 0L;
			}
		}

		public bool DisableVideo
		{
			get
			{
				return disableVideo;
			}
			set
			{
				disableVideo = value;
			}
		}

		public bool DisableAudio
		{
			get
			{
				return disableAudio;
			}
			set
			{
				disableAudio = value;
			}
		}

		public IVideoEncodeParams VideoEncodeParams
		{
			get
			{
				return videoEncodeParams;
			}
		}

		public IAudioEncodeParams AudioEncodeParams
		{
			get
			{
				return audioEncodeParams;
			}
		}

		public IMediaMetaInfo MetaInfo
		{
			get
			{
				return metaInfo;
			}
		}
	}

	/// <summary>
	/// Keeps the split style and limit; InitConverter applies them to the converter when the style
	/// is not None.
	/// </summary>
	class SplitParams : MarshalByRefObject, ISplitParams
	{
		RemoteMediaConverter converter;
		SplitStyle splitStyle;
		uint limit;

		public SplitParams(RemoteMediaConverter converter)
		{
			this.converter = converter;
		}

		#region ISplitParams Members

		public SplitStyle Style
		{
			get
			{
				return splitStyle;
			}
			set
			{
				splitStyle = value;
			}
		}

		public uint Limit
		{
			get
			{
				return limit;
			}
			set
			{
				limit = value;
			}
		}

		/// <summary>
		/// Each read reapplies SplitBy with the current style and limit on the inner converter and
		/// returns the resulting count. It gives 0 when no converter exists yet.
		/// </summary>
		public int TargetCount
		{
			get
			{
				MediaConverter cvt = converter.InnerConverter;
				if (cvt != null)
				{
					cvt.Split.SplitBy(this.splitStyle, this.limit);
					return cvt.Split.Count;
				}
				return 0;
			}
		}

		/// <summary>
		/// Reapplies the split the same way as TargetCount before reading the indexed entry. It
		/// returns an empty string when no converter exists, whatever the index.
		/// </summary>
		public string this[int index]
		{
			get
			{
                MediaConverter cvt = converter.InnerConverter;
				if (cvt != null)
				{
					cvt.Split.SplitBy(this.splitStyle , this.limit);
					return converter.InnerConverter.Split[index];
				}

				return String.Empty;
			}
		}

		#endregion
	}

	class SubPicParams : MarshalByRefObject, ISubPicParams
	{
		RemoteMediaConverter converter;
		CSubPicStyle subStyle = new CSubPicStyle();

		public SubPicParams(RemoteMediaConverter converter)
		{
			this.converter = converter;
		}

		#region ISubPicParams Members

		public string SubPicFileName { get; set; }

		public int Opacity { get; set; }

		public ISubPicStyle SubPic 
		{
			get { return this.subStyle; } 
		}
		
		#endregion

		/// <summary>
		/// Copies the style fields into a new native struct, converting the font name into a
		/// wide-character array.
		/// </summary>
		public SubPicStyle ToSubPicStyle()
		{
			SubPicStyle spStyle = new SubPicStyle();

			spStyle.bIsUseOutline = this.subStyle.bIsUseOutline;
			spStyle.bShadow = this.subStyle.bShadow;
			spStyle.bUseDefaultStype = this.subStyle.bUseDefaultStype;
			spStyle.Color = this.subStyle.Color;
			spStyle.crHalation = this.subStyle.crHalation;
			spStyle.crOutLineColor = this.subStyle.crOutLineColor;
			spStyle.eSubpicDistanceMode = this.subStyle.eSubpicDistanceMode;
			spStyle.nAngle = this.subStyle.nAngle;
			spStyle.nFountSize = this.subStyle.nFountSize;
			spStyle.nHalation = this.subStyle.nHalation;
			spStyle.nLeftTopX = this.subStyle.nLeftTopX;
			spStyle.nLeftTopY = this.subStyle.nLeftTopY;
			spStyle.nOutLineWidth = this.subStyle.nOutLineWidth;
			spStyle.nToVideoPicDis = this.subStyle.nToVideoPicDis;
			spStyle.paramShadow = this.subStyle.paramShadow;
			System.StringUtils.ToWCharArray(this.subStyle.szFontName, out spStyle.szFontName);
			spStyle.uStyle = this.subStyle.uStyle;

			return spStyle;
		}
	}

	/// <summary>
	/// Plain settable style fields exposed through ISubPicStyle; ToSubPicStyle copies them into the
	/// native struct.
	/// </summary>
	class CSubPicStyle : MarshalByRefObject, ISubPicStyle
	{
		#region ISubPicStyle Members

		public int bUseDefaultStype { get; set; }
		
		public string szFontName { get; set; }
		
		public int nFountSize { get; set; }
		
		public uint uStyle { get; set; }
		
		public int Color { get; set; }
		
		public int bShadow { get; set; }
		
		public SHADOWPARAM paramShadow { get; set; }
		
		public int nHalation { get; set; }
		
		public int crHalation { get; set; }
		
		public int bIsUseOutline { get; set; }
		
		public int nOutLineWidth { get; set; }
		
		public int crOutLineColor { get; set; }
		
		public int nAngle { get; set; }
		
		public int nLeftTopX { get; set; }
		
		public int nLeftTopY { get; set; }
		
		public int nToVideoPicDis { get; set; }
		
		public SUBPCI_DISTANCE_MODE eSubpicDistanceMode { get; set; }

		public SubPicStyle SubStyle
		{
			get;
			set;
		}

		#endregion
	}
}
