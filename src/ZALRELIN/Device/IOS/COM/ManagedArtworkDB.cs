// Managed stand-in for the artwork-database component behind the IArtWork interface (the native
// engine that can't be had here). It reads and writes an iPod's ArtworkDB: the mhfd file of
// chunks, little-endian, with the pictures (mhli/mhii, one mhni per stored format naming its
// ".ithmb" file and place in it), an empty album list (mhla) and the formats the player wants
// (mhlf/mhif: correlation id and bytes of one picture). The pixels themselves live in the ithmb
// files, which ArtworkHelper writes and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace ZALRELIN.Device.IOS.COM
{
    internal class ManagedArtworkDB : IArtWork
    {
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        private const int MHFD_HEADER = 0x84;
        private const int MHSD_HEADER = 0x60;
        private const int LIST_HEADER = 0x5C;
        private const int MHII_HEADER = 0x98;
        private const int MHNI_HEADER = 0x4C;
        private const int MHOD_HEADER = 0x18;
        private const int MHIF_HEADER = 0x7C;
        private const int MHOD_THUMBNAIL = 2;
        private const int MHOD_FILE_NAME = 3;

        private class Thumbnail
        {
            public int CorrelationId;
            public int Offset;
            public int ImageSize;
            public int VerticalPadding;
            public int HorizontalPadding;
            public int Height;
            public int Width;
            public int MaxImageSize;
            public string Name = string.Empty;
        }

        private class Image
        {
            public int Id;
            public long Pid;
            public int SourceSize;
            public bool Done;
            public readonly List<Thumbnail> Thumbnails = new List<Thumbnail>();
        }

        private readonly List<Image> images = new List<Image>();
        private readonly SortedDictionary<int, int> formats = new SortedDictionary<int, int>();
        private byte[] printBuffer;

        #region Database

        public int Parse(byte[] buffer, int size)
        {
            if (buffer == null || size < MHFD_HEADER || size > buffer.Length || Tag(buffer, 0) != "mhfd")
            {
                return E_INVALIDARG;
            }
            try
            {
                images.Clear();
                formats.Clear();
                int children = ReadInt(buffer, 0x14);
                int offset = ReadInt(buffer, 4);
                for (int i = 0; i < children && offset + MHSD_HEADER <= size; i++)
                {
                    if (Tag(buffer, offset) != "mhsd")
                    {
                        return E_FAIL;
                    }
                    int index = ReadShort(buffer, offset + 12);
                    int list = offset + ReadInt(buffer, offset + 4);
                    if (index == 1)
                    {
                        ParseImages(buffer, list);
                    }
                    else if (index == 3)
                    {
                        ParseFormats(buffer, list);
                    }
                    offset += ReadInt(buffer, offset + 8);
                }
                return S_OK;
            }
            catch (Exception)
            {
                return E_FAIL;
            }
        }

        public int GetSize(out int size)
        {
            size = Build().Length;
            return S_OK;
        }

        public int Write(byte[] buffer, int size)
        {
            byte[] data = Build();
            if (buffer == null || size < data.Length || buffer.Length < data.Length)
            {
                return E_INVALIDARG;
            }
            Buffer.BlockCopy(data, 0, buffer, 0, data.Length);
            return S_OK;
        }

        public int GetPrintfSize(out int size)
        {
            printBuffer = Print();
            size = printBuffer.Length;
            return S_OK;
        }

        public int Printf(byte[] buffer, int size)
        {
            if (printBuffer == null)
            {
                printBuffer = Print();
            }
            if (buffer == null || size < printBuffer.Length || buffer.Length < printBuffer.Length)
            {
                return E_INVALIDARG;
            }
            Buffer.BlockCopy(printBuffer, 0, buffer, 0, printBuffer.Length);
            return S_OK;
        }

        #endregion

        #region Pictures

        public int GetCount(out int count)
        {
            count = images.Count;
            return S_OK;
        }

        public int GetMaxID(out int id)
        {
            id = 0;
            foreach (Image image in images)
            {
                id = Math.Max(id, image.Id);
            }
            return S_OK;
        }

        public int GetPidID(int index, out long pid, out int id)
        {
            if (index < 0 || index >= images.Count)
            {
                pid = 0;
                id = 0;
                return E_INVALIDARG;
            }
            pid = images[index].Pid;
            id = images[index].Id;
            return S_OK;
        }

        public int GetIDByPid(long pid, out int ID)
        {
            Image image = FindByPid(pid);
            ID = image == null ? 0 : image.Id;
            return image == null ? E_INVALIDARG : S_OK;
        }

        /// <summary>
        /// Starts the picture of track pid; its formats follow with AddIthmb and AddDone ends it.
        /// </summary>
        public int Add(long pid, int id, int size)
        {
            if (Find(id) != null)
            {
                return E_INVALIDARG;
            }
            Image image = new Image();
            image.Id = id;
            image.Pid = pid;
            image.SourceSize = size;
            images.Add(image);
            return S_OK;
        }

        public int AddIthmb(int id, int correlationId, int IthmbOffset, int ImageSize, int VerticalPadding, int HorizontalPadding,
            int ImageHeight, int ImageWidth, int MaxImageSize, string name)
        {
            Image image = Find(id);
            if (image == null || image.Done)
            {
                return E_INVALIDARG;
            }
            Thumbnail thumbnail = new Thumbnail();
            thumbnail.CorrelationId = correlationId;
            thumbnail.Offset = IthmbOffset;
            thumbnail.ImageSize = ImageSize;
            thumbnail.VerticalPadding = VerticalPadding;
            thumbnail.HorizontalPadding = HorizontalPadding;
            thumbnail.Height = ImageHeight;
            thumbnail.Width = ImageWidth;
            thumbnail.MaxImageSize = MaxImageSize;
            thumbnail.Name = name ?? string.Empty;
            image.Thumbnails.RemoveAll(t => t.CorrelationId == correlationId);
            image.Thumbnails.Add(thumbnail);
            return S_OK;
        }

        /// <summary>
        /// Ends a picture; only ended pictures are written.
        /// </summary>
        public int AddDone(int id)
        {
            Image image = Find(id);
            if (image == null)
            {
                return E_INVALIDARG;
            }
            image.Done = true;
            return S_OK;
        }

        public int Del(int id)
        {
            Image image = Find(id);
            if (image == null)
            {
                return E_INVALIDARG;
            }
            images.Remove(image);
            return S_OK;
        }

        public int GetIthmb(int id, int correlationId, out int IthmbOffset, out int ImageSize, out int VerticalPadding,
            out int HorizontalPadding, out int ImageHeight, out int ImageWidth, out int MaxImageSize, out string name)
        {
            return GetThumbnail(Find(id), correlationId, out IthmbOffset, out ImageSize, out VerticalPadding, out HorizontalPadding,
                out ImageHeight, out ImageWidth, out MaxImageSize, out name);
        }

        public int GetIthmbByTrackPid(long pid, int correlationId, out int IthmbOffset, out int ImageSize, out int VerticalPadding,
            out int HorizontalPadding, out int ImageHeight, out int ImageWidth, out int MaxImageSize, out string name)
        {
            return GetThumbnail(FindByPid(pid), correlationId, out IthmbOffset, out ImageSize, out VerticalPadding, out HorizontalPadding,
                out ImageHeight, out ImageWidth, out MaxImageSize, out name);
        }

        public int GetOffset(int ID, int CorrelationID, out int IthmbOffset)
        {
            Thumbnail thumbnail = FindThumbnail(Find(ID), CorrelationID);
            IthmbOffset = thumbnail == null ? 0 : thumbnail.Offset;
            return thumbnail == null ? E_INVALIDARG : S_OK;
        }

        /// <summary>
        /// After the ithmb file of a format was cut down to its first offset bytes, the pictures
        /// of that format stored past its end are dropped.
        /// </summary>
        public int ModifyOffset(int CorrelationID, int offset)
        {
            foreach (Image image in images)
            {
                image.Thumbnails.RemoveAll(t => t.CorrelationId == CorrelationID && t.Offset + t.ImageSize > offset);
            }
            return S_OK;
        }

        public int GetArtworkIDCorrIDImageSize(int ArtworkID, int CorrelationID, out int ImageSize)
        {
            Thumbnail thumbnail = FindThumbnail(Find(ArtworkID), CorrelationID);
            ImageSize = thumbnail == null ? 0 : thumbnail.ImageSize;
            return thumbnail == null ? E_INVALIDARG : S_OK;
        }

        #endregion

        #region Formats

        public int GetMhifSize(out int size)
        {
            size = formats.Count;
            return S_OK;
        }

        public int GetMhifValue(int index, out int correlationId, out int imageSize)
        {
            correlationId = 0;
            imageSize = 0;
            if (index < 0 || index >= formats.Count)
            {
                return E_INVALIDARG;
            }
            int i = 0;
            foreach (KeyValuePair<int, int> format in formats)
            {
                if (i++ == index)
                {
                    correlationId = format.Key;
                    imageSize = format.Value;
                    break;
                }
            }
            return S_OK;
        }

        public int AddMhif(int CorrelationID, int ImageSize)
        {
            formats[CorrelationID] = ImageSize;
            return S_OK;
        }

        #endregion

        #region Lookups

        private Image Find(int id)
        {
            foreach (Image image in images)
            {
                if (image.Id == id)
                {
                    return image;
                }
            }
            return null;
        }

        private Image FindByPid(long pid)
        {
            foreach (Image image in images)
            {
                if (image.Pid == pid)
                {
                    return image;
                }
            }
            return null;
        }

        private static Thumbnail FindThumbnail(Image image, int correlationId)
        {
            if (image != null)
            {
                foreach (Thumbnail thumbnail in image.Thumbnails)
                {
                    if (thumbnail.CorrelationId == correlationId)
                    {
                        return thumbnail;
                    }
                }
            }
            return null;
        }

        private static int GetThumbnail(Image image, int correlationId, out int offset, out int imageSize, out int verticalPadding,
            out int horizontalPadding, out int height, out int width, out int maxImageSize, out string name)
        {
            Thumbnail thumbnail = FindThumbnail(image, correlationId);
            if (thumbnail == null)
            {
                offset = imageSize = verticalPadding = horizontalPadding = height = width = maxImageSize = 0;
                name = string.Empty;
                return E_INVALIDARG;
            }
            offset = thumbnail.Offset;
            imageSize = thumbnail.ImageSize;
            verticalPadding = thumbnail.VerticalPadding;
            horizontalPadding = thumbnail.HorizontalPadding;
            height = thumbnail.Height;
            width = thumbnail.Width;
            maxImageSize = thumbnail.MaxImageSize;
            name = thumbnail.Name;
            return S_OK;
        }

        #endregion

        #region Reading chunks

        private void ParseImages(byte[] data, int offset)
        {
            if (Tag(data, offset) != "mhli")
            {
                throw new InvalidDataException("mhli expected");
            }
            int count = ReadInt(data, offset + 8);
            offset += ReadInt(data, offset + 4);
            for (int i = 0; i < count; i++)
            {
                if (Tag(data, offset) != "mhii")
                {
                    throw new InvalidDataException("mhii expected");
                }
                int header = ReadInt(data, offset + 4);
                int total = ReadInt(data, offset + 8);
                int children = ReadInt(data, offset + 12);
                Image image = new Image();
                image.Id = ReadInt(data, offset + 0x10);
                image.Pid = ReadLong(data, offset + 0x14);
                image.SourceSize = ReadInt(data, offset + 0x30);
                image.Done = true;
                int child = offset + header;
                for (int j = 0; j < children; j++)
                {
                    if (Tag(data, child) != "mhod")
                    {
                        throw new InvalidDataException("mhod expected");
                    }
                    int childTotal = ReadInt(data, child + 8);
                    if (ReadShort(data, child + 12) == MHOD_THUMBNAIL)
                    {
                        image.Thumbnails.Add(ParseThumbnail(data, child + ReadInt(data, child + 4)));
                    }
                    child += childTotal;
                }
                images.Add(image);
                offset += total;
            }
        }

        private static Thumbnail ParseThumbnail(byte[] data, int offset)
        {
            if (Tag(data, offset) != "mhni")
            {
                throw new InvalidDataException("mhni expected");
            }
            Thumbnail thumbnail = new Thumbnail();
            int header = ReadInt(data, offset + 4);
            int children = ReadInt(data, offset + 12);
            thumbnail.CorrelationId = ReadInt(data, offset + 0x10);
            thumbnail.Offset = ReadInt(data, offset + 0x14);
            thumbnail.ImageSize = ReadInt(data, offset + 0x18);
            thumbnail.VerticalPadding = (short)ReadShort(data, offset + 0x1C);
            thumbnail.HorizontalPadding = (short)ReadShort(data, offset + 0x1E);
            thumbnail.Height = ReadShort(data, offset + 0x20);
            thumbnail.Width = ReadShort(data, offset + 0x22);
            thumbnail.MaxImageSize = ReadInt(data, offset + 0x28);
            int child = offset + header;
            for (int i = 0; i < children; i++)
            {
                if (Tag(data, child) == "mhod" && ReadShort(data, child + 12) == MHOD_FILE_NAME)
                {
                    int start = child + ReadInt(data, child + 4);
                    int length = ReadInt(data, start);
                    int encoding = data[start + 4];
                    thumbnail.Name = encoding == 2
                        ? Encoding.Unicode.GetString(data, start + 12, length)
                        : Encoding.UTF8.GetString(data, start + 12, length);
                }
                child += ReadInt(data, child + 8);
            }
            return thumbnail;
        }

        private void ParseFormats(byte[] data, int offset)
        {
            if (Tag(data, offset) != "mhlf")
            {
                throw new InvalidDataException("mhlf expected");
            }
            int count = ReadInt(data, offset + 8);
            offset += ReadInt(data, offset + 4);
            for (int i = 0; i < count; i++)
            {
                if (Tag(data, offset) != "mhif")
                {
                    throw new InvalidDataException("mhif expected");
                }
                formats[ReadInt(data, offset + 0x10)] = ReadInt(data, offset + 0x14);
                offset += ReadInt(data, offset + 8);
            }
        }

        #endregion

        #region Writing chunks

        private byte[] Build()
        {
            MemoryStream body = new MemoryStream();
            WriteSection(body, 1, BuildImages());
            WriteSection(body, 2, ListHeader("mhla", 0));
            WriteSection(body, 3, BuildFormats());

            int nextId = 0;
            GetMaxID(out nextId);
            byte[] header = new byte[MHFD_HEADER];
            WriteTag(header, 0, "mhfd");
            WriteInt(header, 4, MHFD_HEADER);
            WriteInt(header, 8, MHFD_HEADER + (int)body.Length);
            WriteInt(header, 0x10, 2);
            WriteInt(header, 0x14, 3);
            WriteInt(header, 0x1C, nextId + 1);
            WriteInt(header, 0x30, 2);
            MemoryStream result = new MemoryStream();
            Append(result, header);
            body.WriteTo(result);
            return result.ToArray();
        }

        private static void WriteSection(Stream stream, int index, byte[] list)
        {
            byte[] header = new byte[MHSD_HEADER];
            WriteTag(header, 0, "mhsd");
            WriteInt(header, 4, MHSD_HEADER);
            WriteInt(header, 8, MHSD_HEADER + list.Length);
            WriteShort(header, 12, index);
            Append(stream, header);
            Append(stream, list);
        }

        private static byte[] ListHeader(string tag, int count)
        {
            byte[] header = new byte[LIST_HEADER];
            WriteTag(header, 0, tag);
            WriteInt(header, 4, LIST_HEADER);
            WriteInt(header, 8, count);
            return header;
        }

        private byte[] BuildImages()
        {
            List<Image> done = images.FindAll(image => image.Done);
            MemoryStream stream = new MemoryStream();
            Append(stream, ListHeader("mhli", done.Count));
            foreach (Image image in done)
            {
                MemoryStream children = new MemoryStream();
                foreach (Thumbnail thumbnail in image.Thumbnails)
                {
                    byte[] mhni = BuildThumbnail(thumbnail);
                    byte[] container = new byte[MHOD_HEADER];
                    WriteTag(container, 0, "mhod");
                    WriteInt(container, 4, MHOD_HEADER);
                    WriteInt(container, 8, MHOD_HEADER + mhni.Length);
                    WriteShort(container, 12, MHOD_THUMBNAIL);
                    Append(children, container);
                    Append(children, mhni);
                }
                byte[] header = new byte[MHII_HEADER];
                WriteTag(header, 0, "mhii");
                WriteInt(header, 4, MHII_HEADER);
                WriteInt(header, 8, MHII_HEADER + (int)children.Length);
                WriteInt(header, 12, image.Thumbnails.Count);
                WriteInt(header, 0x10, image.Id);
                WriteLong(header, 0x14, image.Pid);
                WriteInt(header, 0x30, image.SourceSize);
                Append(stream, header);
                children.WriteTo(stream);
            }
            return stream.ToArray();
        }

        private static byte[] BuildThumbnail(Thumbnail thumbnail)
        {
            byte[] text = Encoding.Unicode.GetBytes(thumbnail.Name);
            byte[] nameMhod = new byte[MHOD_HEADER + 12 + text.Length];
            WriteTag(nameMhod, 0, "mhod");
            WriteInt(nameMhod, 4, MHOD_HEADER);
            WriteInt(nameMhod, 8, nameMhod.Length);
            WriteShort(nameMhod, 12, MHOD_FILE_NAME);
            WriteInt(nameMhod, MHOD_HEADER, text.Length);
            nameMhod[MHOD_HEADER + 4] = 2;
            Buffer.BlockCopy(text, 0, nameMhod, MHOD_HEADER + 12, text.Length);

            byte[] mhni = new byte[MHNI_HEADER + nameMhod.Length];
            WriteTag(mhni, 0, "mhni");
            WriteInt(mhni, 4, MHNI_HEADER);
            WriteInt(mhni, 8, mhni.Length);
            WriteInt(mhni, 12, 1);
            WriteInt(mhni, 0x10, thumbnail.CorrelationId);
            WriteInt(mhni, 0x14, thumbnail.Offset);
            WriteInt(mhni, 0x18, thumbnail.ImageSize);
            WriteShort(mhni, 0x1C, thumbnail.VerticalPadding);
            WriteShort(mhni, 0x1E, thumbnail.HorizontalPadding);
            WriteShort(mhni, 0x20, thumbnail.Height);
            WriteShort(mhni, 0x22, thumbnail.Width);
            WriteInt(mhni, 0x28, thumbnail.MaxImageSize);
            Buffer.BlockCopy(nameMhod, 0, mhni, MHNI_HEADER, nameMhod.Length);
            return mhni;
        }

        private byte[] BuildFormats()
        {
            MemoryStream stream = new MemoryStream();
            Append(stream, ListHeader("mhlf", formats.Count));
            foreach (KeyValuePair<int, int> format in formats)
            {
                byte[] mhif = new byte[MHIF_HEADER];
                WriteTag(mhif, 0, "mhif");
                WriteInt(mhif, 4, MHIF_HEADER);
                WriteInt(mhif, 8, MHIF_HEADER);
                WriteInt(mhif, 0x10, format.Key);
                WriteInt(mhif, 0x14, format.Value);
                Append(stream, mhif);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// The database as XML text (UTF-8): the formats and every picture with its stored forms.
        /// </summary>
        private byte[] Print()
        {
            MemoryStream stream = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartElement("ArtworkDB");
                foreach (KeyValuePair<int, int> format in formats)
                {
                    writer.WriteStartElement("format");
                    writer.WriteAttributeString("correlationId", format.Key.ToString());
                    writer.WriteAttributeString("imageSize", format.Value.ToString());
                    writer.WriteEndElement();
                }
                foreach (Image image in images)
                {
                    writer.WriteStartElement("image");
                    writer.WriteAttributeString("id", image.Id.ToString());
                    writer.WriteAttributeString("pid", image.Pid.ToString());
                    foreach (Thumbnail thumbnail in image.Thumbnails)
                    {
                        writer.WriteStartElement("thumbnail");
                        writer.WriteAttributeString("correlationId", thumbnail.CorrelationId.ToString());
                        writer.WriteAttributeString("file", thumbnail.Name);
                        writer.WriteAttributeString("offset", thumbnail.Offset.ToString());
                        writer.WriteAttributeString("width", thumbnail.Width.ToString());
                        writer.WriteAttributeString("height", thumbnail.Height.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return stream.ToArray();
        }

        #endregion

        #region Bytes

        private static void Append(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        private static string Tag(byte[] data, int offset)
        {
            if (offset < 0 || offset + 4 > data.Length)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(data, offset, 4);
        }

        private static void WriteTag(byte[] data, int offset, string tag)
        {
            Encoding.ASCII.GetBytes(tag, 0, 4, data, offset);
        }

        private static int ReadInt(byte[] data, int offset)
        {
            return BitConverter.ToInt32(data, offset);
        }

        private static int ReadShort(byte[] data, int offset)
        {
            return BitConverter.ToUInt16(data, offset);
        }

        private static long ReadLong(byte[] data, int offset)
        {
            return BitConverter.ToInt64(data, offset);
        }

        private static void WriteInt(byte[] data, int offset, int value)
        {
            data[offset] = (byte)value;
            data[offset + 1] = (byte)(value >> 8);
            data[offset + 2] = (byte)(value >> 16);
            data[offset + 3] = (byte)(value >> 24);
        }

        private static void WriteShort(byte[] data, int offset, int value)
        {
            data[offset] = (byte)value;
            data[offset + 1] = (byte)(value >> 8);
        }

        private static void WriteLong(byte[] data, int offset, long value)
        {
            WriteInt(data, offset, (int)value);
            WriteInt(data, offset + 4, (int)(value >> 32));
        }

        #endregion
    }
}
