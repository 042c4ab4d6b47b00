using System;
using System.IO;
using System.Text;

namespace ZALRELIN.Data
{
	/// <summary>
	/// A BinaryReader whose integers are big-endian (network order), as in iOS backup manifests.
	/// </summary>
	public class BEBinaryReader : BinaryReader
	{
		private readonly byte[] buffer = new byte[8];

		public BEBinaryReader(Stream input)
			: base(input)
		{
		}

		public BEBinaryReader(Stream input, Encoding encoding)
			: base(input, encoding)
		{
		}

		public override short ReadInt16()
		{
			return (short)this.ReadBigEndian(2);
		}

		public override ushort ReadUInt16()
		{
			return (ushort)this.ReadBigEndian(2);
		}

		public override int ReadInt32()
		{
			return (int)this.ReadBigEndian(4);
		}

		public override uint ReadUInt32()
		{
			return (uint)this.ReadBigEndian(4);
		}

		public override long ReadInt64()
		{
			return (long)this.ReadBigEndian(8);
		}

		public override ulong ReadUInt64()
		{
			return this.ReadBigEndian(8);
		}

		private ulong ReadBigEndian(int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = this.BaseStream.Read(this.buffer, read, count - read);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				read += n;
			}
			ulong value = 0;
			for (int i = 0; i < count; i++)
			{
				value = (value << 8) | this.buffer[i];
			}
			return value;
		}
	}
}
