using System;
using System.IO;
using ZALRELIN.Device;

namespace ZALRELIN.Common
{
	public static class StreamHelper
	{
		private const int BufferSize = 64 * 1024;

		/// <summary>
		/// A task (not started) that copies the rest of source into destination. Its progress
		/// follows the source's length when the source knows it; a cancel stops between two
		/// chunks, and the task then fails.
		/// </summary>
		public static AsyncTask CopyToAsync(Stream source, Stream destination)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (destination == null)
				throw new ArgumentNullException("destination");
			return AsyncTask.NewTask<Stream, Stream>("CopyStream", DoCopy, source, destination);
		}

		/// <summary>
		/// As CopyToAsync(source, destination), reading chunks of bufferSize bytes.
		/// </summary>
		public static AsyncTask CopyToAsync(Stream source, Stream destination, int bufferSize)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (destination == null)
				throw new ArgumentNullException("destination");
			if (bufferSize <= 0)
				throw new ArgumentOutOfRangeException("bufferSize");
			return AsyncTask.NewTask<Stream, Stream, int>("CopyStream", DoCopy, source, destination, bufferSize);
		}

		private static bool DoCopy(AsyncTask task, Stream source, Stream destination)
		{
			return DoCopy(task, source, destination, BufferSize);
		}

		private static bool DoCopy(AsyncTask task, Stream source, Stream destination, int bufferSize)
		{
			long total = -1;
			long done = 0;
			try
			{
				if (source.CanSeek)
					total = source.Length - source.Position;
			}
			catch (NotSupportedException)
			{
				total = -1;
			}
			byte[] buffer = new byte[bufferSize];
			int lastPercent = -1;
			int count;
			while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				if (task.IsCancelled)
					return false;
				destination.Write(buffer, 0, count);
				done += count;
				if (total > 0)
				{
					int percent = (int)(done * 100 / total);
					if (percent != lastPercent)
					{
						lastPercent = percent;
						task.OnProgress(percent);
					}
				}
			}
			destination.Flush();
			return !task.IsCancelled;
		}
	}

	public static class FileTimeHelper
	{
		private static readonly DateTime FirstValidTime = new DateTime(1980, 1, 1);

		/// <summary>
		/// Whether a time read from a device is a real file time: devices give 0 (1970, or the
		/// minimum date) for a time they do not know, and no file system keeps times before 1980.
		/// </summary>
		public static bool CheckIsValidFileTime(this DateTime time)
		{
			return time >= FirstValidTime && time < DateTime.MaxValue;
		}
	}
}
