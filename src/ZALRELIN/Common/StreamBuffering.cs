using System;
using System.ComponentModel;
using System.IO;

namespace ZALRELIN.Common
{
	/// <summary>
	/// How much of a stream's content is already held on this side.
	/// </summary>
	public enum StreamBufferedLevel
	{
		None = 0,
		Partial = 1,
		Full = 2,
	}

	/// <summary>
	/// A stream that fills a buffer from its source while it is read, and tells how far it got.
	/// </summary>
	public interface IBufferedStream
	{
		StreamBufferedLevel BufferedLevel { get; }

		event ProgressChangedEventHandler BufferedProgressChanged;
	}

	public static class StreamBufferingHelper
	{
		/// <summary>
		/// A buffering stream tells its level; a stream in memory (a MemoryStream or a
		/// FullBufferedStream) is fully buffered, any other stream not at all.
		/// </summary>
		public static StreamBufferedLevel GetBufferedLevel(this Stream stream)
		{
			IBufferedStream buffered = stream as IBufferedStream;
			if (buffered != null)
			{
				return buffered.BufferedLevel;
			}
			if (stream is MemoryStream || stream is FullBufferedStream)
			{
				return StreamBufferedLevel.Full;
			}
			return StreamBufferedLevel.None;
		}

		/// <summary>
		/// Follows the buffering progress of a buffering stream; other streams report none.
		/// </summary>
		public static void AddBufferedProgressHandler(this Stream stream, ProgressChangedEventHandler handler)
		{
			IBufferedStream buffered = stream as IBufferedStream;
			if (buffered != null)
			{
				buffered.BufferedProgressChanged += handler;
			}
		}

		public static void RemoveBufferedProgressHandler(this Stream stream, ProgressChangedEventHandler handler)
		{
			IBufferedStream buffered = stream as IBufferedStream;
			if (buffered != null)
			{
				buffered.BufferedProgressChanged -= handler;
			}
		}
	}
}
