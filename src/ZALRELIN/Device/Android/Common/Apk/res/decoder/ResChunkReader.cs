using System;
using System.IO;
using System.Text;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
    /// <summary>
    /// Reads the little-endian values of Android's binary resource files (compiled XML and
    /// resources.arsc) from a buffer held in memory, at a position the caller moves.
    /// </summary>
    internal class ResChunkReader
    {
        public const int RES_STRING_POOL_TYPE = 0x0001;
        public const int RES_TABLE_TYPE = 0x0002;
        public const int RES_XML_TYPE = 0x0003;
        public const int RES_XML_START_NAMESPACE_TYPE = 0x0100;
        public const int RES_XML_END_NAMESPACE_TYPE = 0x0101;
        public const int RES_XML_START_ELEMENT_TYPE = 0x0102;
        public const int RES_XML_END_ELEMENT_TYPE = 0x0103;
        public const int RES_XML_CDATA_TYPE = 0x0104;
        public const int RES_XML_RESOURCE_MAP_TYPE = 0x0180;
        public const int RES_TABLE_PACKAGE_TYPE = 0x0200;
        public const int RES_TABLE_TYPE_TYPE = 0x0201;
        public const int RES_TABLE_TYPE_SPEC_TYPE = 0x0202;

        private readonly byte[] data;

        public ResChunkReader(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Reads all of a stream into memory.
        /// </summary>
        public static ResChunkReader FromStream(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return new ResChunkReader(copy.ToArray());
            }
        }

        public int Position { get; set; }

        public int Length
        {
            get { return data.Length; }
        }

        private void Need(int count)
        {
            if (Position < 0 || Position + count > data.Length)
            {
                throw new EndOfStreamException("Resource data ends early.");
            }
        }

        public byte ReadByte()
        {
            Need(1);
            return data[Position++];
        }

        public ushort ReadUInt16()
        {
            Need(2);
            ushort value = (ushort)(data[Position] | (data[Position + 1] << 8));
            Position += 2;
            return value;
        }

        public int ReadInt32()
        {
            Need(4);
            int value = data[Position] | (data[Position + 1] << 8) | (data[Position + 2] << 16) | (data[Position + 3] << 24);
            Position += 4;
            return value;
        }

        /// <summary>
        /// A chunk header: type, header size and the whole chunk's size.
        /// </summary>
        public ChunkHeader ReadHeader()
        {
            int start = Position;
            int type = ReadUInt16();
            int headerSize = ReadUInt16();
            int size = ReadInt32();
            if (size < headerSize || start + size > data.Length)
            {
                throw new InvalidDataException(string.Format("Bad resource chunk 0x{0:x4} at {1}.", type, start));
            }
            return new ChunkHeader(start, type, headerSize, size);
        }

        /// <summary>
        /// A string of UTF-16 code units, ended by a 0 unit or the count, in a fixed field.
        /// </summary>
        public string ReadFixedUtf16(int units)
        {
            StringBuilder sb = new StringBuilder(units);
            int end = Position + units * 2;
            for (int i = 0; i < units; i++)
            {
                ushort c = ReadUInt16();
                if (c == 0)
                    break;
                sb.Append((char)c);
            }
            Position = end;
            return sb.ToString();
        }

        /// <summary>
        /// A string pool chunk starting at the position.
        /// </summary>
        public string[] ReadStringPool()
        {
            ChunkHeader header = ReadHeader();
            if (header.Type != RES_STRING_POOL_TYPE)
            {
                throw new InvalidDataException("String pool expected.");
            }
            int stringCount = ReadInt32();
            int styleCount = ReadInt32();
            int flags = ReadInt32();
            int stringsStart = ReadInt32();
            ReadInt32(); // stylesStart
            bool utf8 = (flags & 0x100) != 0;
            int[] offsets = new int[stringCount];
            for (int i = 0; i < stringCount; i++)
            {
                offsets[i] = ReadInt32();
            }
            string[] strings = new string[stringCount];
            int baseOffset = header.Start + stringsStart;
            for (int i = 0; i < stringCount; i++)
            {
                Position = baseOffset + offsets[i];
                strings[i] = utf8 ? ReadUtf8PoolString() : ReadUtf16PoolString();
            }
            Position = header.End;
            return strings;
        }

        private string ReadUtf16PoolString()
        {
            int length = ReadUInt16();
            if ((length & 0x8000) != 0)
            {
                length = ((length & 0x7fff) << 16) | ReadUInt16();
            }
            Need(length * 2);
            string value = Encoding.Unicode.GetString(data, Position, length * 2);
            Position += length * 2;
            return value;
        }

        private string ReadUtf8PoolString()
        {
            ReadUtf8Length(); // length in characters
            int byteLength = ReadUtf8Length();
            Need(byteLength);
            string value = Encoding.UTF8.GetString(data, Position, byteLength);
            Position += byteLength;
            return value;
        }

        private int ReadUtf8Length()
        {
            int length = ReadByte();
            if ((length & 0x80) != 0)
            {
                length = ((length & 0x7f) << 8) | ReadByte();
            }
            return length;
        }
    }

    internal struct ChunkHeader
    {
        public readonly int Start;
        public readonly int Type;
        public readonly int HeaderSize;
        public readonly int Size;

        public ChunkHeader(int start, int type, int headerSize, int size)
        {
            Start = start;
            Type = type;
            HeaderSize = headerSize;
            Size = size;
        }

        public int End
        {
            get { return Start + Size; }
        }
    }
}
