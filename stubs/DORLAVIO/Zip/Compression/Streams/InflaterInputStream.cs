// Stand-in for DORLAVIO.Zip.Compression.Streams (the program's zip library): a zlib inflating
// stream, handed on to SharpZipLib.
using System;
using System.IO;
using Sharp = ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace DORLAVIO.Zip.Compression.Streams
{
	public class InflaterInputStream : Sharp.InflaterInputStream
	{
		public InflaterInputStream(Stream baseInputStream)
			: base(baseInputStream)
		{
		}
	}
}
