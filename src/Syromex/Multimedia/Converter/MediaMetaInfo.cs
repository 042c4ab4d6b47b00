/*
 * Holds the tag text, such as artist, title and album, to write into the output. MediaEncodeParams
 * copies it into the native MetaDataInfo struct when it builds the encode parameters.
 */
using System;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	class MediaMetaInfo : MarshalByRefObject, IMediaMetaInfo
	{
		/// <summary>
		/// Converts each string property into the matching wide-character array field of the
		/// caller's struct, writing it in place through ref.
		/// </summary>
		public void AssignTo(ref MetaDataInfo metaInfo)
		{
			System.StringUtils.ToWCharArray(this.Album, out metaInfo.Album);
			System.StringUtils.ToWCharArray(this.Artist, out metaInfo.Artist);
			System.StringUtils.ToWCharArray(this.Year, out metaInfo.Year);
			System.StringUtils.ToWCharArray(this.Genre, out metaInfo.Genre);
			System.StringUtils.ToWCharArray(this.Publisher, out metaInfo.Publisher);
			System.StringUtils.ToWCharArray(this.Title, out metaInfo.Title);
			System.StringUtils.ToWCharArray(this.TrackNumber, out metaInfo.TrackNumber);
		}
		#region IMediaMetaInfo Members

		public string Artist { get; set; }

		public string Title { get; set; }

		public string TrackNumber { get; set; }

		public string Album { get; set; }

		public string Year { get; set; }

		public string Genre { get; set; }

		public string Publisher { get; set; }

		#endregion
	}
}
