using System.IO;

namespace ZALRELIN.Common
{
	public static class StreamExtensions
	{
		/// <summary>
		/// The stream wrapped in a <see cref="FullBufferedStream"/>, so it can be read with seeks.
		/// </summary>
		public static Stream Buffered(this Stream source)
		{
			return FullBufferedStream.Buffered(source);
		}
	}
}
