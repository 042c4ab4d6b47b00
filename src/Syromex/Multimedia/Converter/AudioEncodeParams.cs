/*
 * Holds the audio encoder settings that are set through the interface. It copies them into the
 * native AudioParam struct when the encode parameters are built, with UseVBR landing in IsVBR.
 */
using System;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	class AudioEncodeParams : MarshalByRefObject, IAudioEncodeParams
	{
		/// <summary>
		/// Writes every property into the caller's struct in place. The ref parameter lets
		/// MediaEncodeParams fill the Audio field of its EncodeParam directly.
		/// </summary>
		public void AssignTo(ref AudioParam param)
		{
			param.FourCC = FourCC;
			param.SampleRate = this.SampleRate;
			param.Channels = this.Channels;
			param.Bitrate = this.Bitrate;
			param.IsVBR = this.UseVBR;
			param.MaxBitrate = this.MaxBitrate;
			param.BitsPerSample = this.BitsPerSample;
		}

		#region IAudioEncodeParams Members

		public uint FourCC { get; set; }

		public int SampleRate { get; set; }

		public int Channels { get; set; }

		public int Bitrate { get; set; }

		public bool UseVBR { get; set; }

		public int MaxBitrate { get; set; }

		public int BitsPerSample { get; set; }

		#endregion
	}
}
