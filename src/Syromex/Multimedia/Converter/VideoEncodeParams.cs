/*
 * Holds the video encoder settings set through the interface and copies them into the native
 * VideoParam struct when the encode parameters are built. ConvertSource also reads Width, Height,
 * FrameRate, ZoomMode and InterpolationMode to set up its resize chain.
 */
using System;
using Syromex.Multimedia.Interfaces;


namespace Syromex.Multimedia.Converter
{
	class VideoEncodeParams : MarshalByRefObject, IVideoEncodeParams
	{
		/// <summary>
		/// Writes each property into the caller's struct in place. ZoomMode maps to ResizeStyle,
		/// InterpolationMode to Interpolation, MpegFormat to Format and UseVBR to IsVBR.
		/// </summary>
		public void AssignTo(ref VideoParam param)
		{
			param.FourCC = this.FourCC;
			param.Width = this.Width;
			param.Height = this.Height;
			param.FrameRate = this.FrameRate;
			param.Bitrate = this.Bitrate;
			param.IsVBR = this.UseVBR;
			param.MaxBitrate = this.MaxBitrate;
			param.ResizeStyle = this.ZoomMode;
			param.Interpolation = this.InterpolationMode;
			param.Compression = this.Compression;
			param.BitsDepth = this.BitsDepth;
			param.Format = this.MpegFormat;
			param.Norm = this.Norm;
			param.Aspect = this.Aspect;
			param.FieldEnc = this.FieldEnc;
		}

		#region IVideoEncodeParams Members

		public uint FourCC { get; set; }

		public int Width { get; set; }
		
		public int Height { get; set; }

        public double FrameRate { get; set; }

        public int Bitrate { get; set; }

        public int MaxBitrate { get; set; }
		
		public bool UseVBR { get; set; }

        public VideoZoomMode ZoomMode { get; set; }

		public VideoInterpolationMode InterpolationMode { get; set; }

		public uint Compression { get; set; }

        public int BitsDepth { get; set; }

		public MPEGFormat MpegFormat { get; set; }
		
		public TVNorm Norm { get; set; }

		public AspectRatio Aspect { get; set; }
		public bool FieldEnc { get; set; }
		#endregion
	}
}
