using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Utility;

namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// The artwork database of an iPod (iPod_Control/Artwork/ArtworkDB) through the IArtWork
    /// component. Each picture is kept in every format the player asks for (its mhif entries,
    /// one per correlation id) as raw little-endian RGB565 pixels appended to the format's
    /// ".ithmb" file, e.g. "F1060_1.ithmb"; a format of n bytes is square, sqrt(n / 2) pixels
    /// a side.
    /// </summary>
    internal static class ArtworkHelper
    {
        /// <summary>
        /// The player's picture formats as "F" and the correlation id, e.g. "F1060".
        /// </summary>
        public static bool GetCorrelationIDCount(IArtWork artWork, out string[] correlationIDs)
        {
            correlationIDs = null;
            if (artWork == null)
            {
                return false;
            }
            Dictionary<int, int> formats = GetFormats(artWork);
            List<string> ids = new List<string>();
            foreach (int correlationId in formats.Keys)
            {
                ids.Add("F" + correlationId);
            }
            correlationIDs = ids.ToArray();
            return correlationIDs.Length > 0;
        }

        /// <summary>
        /// The id the next picture gets: one above the largest in use.
        /// </summary>
        public static int GetNexArtworkID(IArtWork artWork)
        {
            int id;
            if (artWork == null || artWork.GetMaxID(out id) != 0)
            {
                return 1;
            }
            return id + 1;
        }

        /// <summary>
        /// Stores bitmap as the picture of track pid under artworkId, in every format of
        /// ithmbs ("F1060_1.ithmb" and so on) found in artworkRoot.
        /// </summary>
        public static bool AddArtworkItem(string[] ithmbs, IArtWork artWork, Bitmap bitmap, long pid, int artworkId, string artworkRoot)
        {
            if (artWork == null || bitmap == null || ithmbs == null)
            {
                return false;
            }
            try
            {
                Dictionary<int, int> formats = GetFormats(artWork);
                if (artWork.Add(pid, artworkId, bitmap.Width * bitmap.Height * 2) != 0)
                {
                    return false;
                }
                foreach (string ithmb in ithmbs)
                {
                    int correlationId = GetCorrelationId(ithmb);
                    int imageSize;
                    if (correlationId <= 0 || !formats.TryGetValue(correlationId, out imageSize))
                    {
                        continue;
                    }
                    int side = (int)Math.Sqrt(imageSize / 2);
                    byte[] pixels = ToRgb565(bitmap, side, side);
                    string file = Path.Combine(artworkRoot, ithmb);
                    int offset;
                    using (FileStream stream = new FileStream(file, FileMode.Append, FileAccess.Write))
                    {
                        offset = (int)stream.Position;
                        stream.Write(pixels, 0, pixels.Length);
                    }
                    artWork.AddIthmb(artworkId, correlationId, offset, pixels.Length, 0, 0, side, side, imageSize, ":" + ithmb);
                }
                return artWork.AddDone(artworkId) == 0;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("AddArtworkItem failed: " + ex.Message, LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Removes the picture of track pid from the database; kind is 0, the artwork of a
        /// track. The pixels stay in the ithmb files until the player compacts them.
        /// </summary>
        public static bool DelArtworkDBItem(string[] ithmbs, IArtWork artWork, long pid, int kind, string artworkRoot)
        {
            if (artWork == null)
            {
                return false;
            }
            int id;
            if (artWork.GetIDByPid(pid, out id) != 0)
            {
                return false;
            }
            return artWork.Del(id) == 0;
        }

        /// <summary>
        /// The database bytes written to stream; false when there is no database to write.
        /// </summary>
        public static bool WriteArtworkDB(IArtWork artWork, Stream stream)
        {
            if (artWork == null)
            {
                return false;
            }
            int size;
            if (artWork.GetSize(out size) != 0 || size <= 0)
            {
                return false;
            }
            byte[] buffer = new byte[size];
            if (artWork.Write(buffer, size) != 0)
            {
                return false;
            }
            stream.Write(buffer, 0, size);
            return true;
        }

        /// <summary>
        /// Puts a new, empty artwork database on the player when the current one can't be
        /// written; its formats are those of the current database, if any.
        /// </summary>
        public static bool CreateNewArtworkDB(IArtWork artWork, string artworkRoot, IFileSystem fileSystem, int familyId)
        {
            try
            {
                IArtWork fresh = (IArtWork)IOSFactory.CreateObject(typeof(IArtWork));
                if (artWork != null)
                {
                    foreach (KeyValuePair<int, int> format in GetFormats(artWork))
                    {
                        fresh.AddMhif(format.Key, format.Value);
                    }
                }
                if (!fileSystem.DirectoryExists(artworkRoot))
                {
                    fileSystem.CreateDirectory(artworkRoot);
                }
                using (Stream stream = fileSystem.Open(Path.Combine(artworkRoot, "ArtworkDB"), OpenMode.WriteNew))
                {
                    return WriteArtworkDB(fresh, stream);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("CreateNewArtworkDB (family {0}) failed: {1}", familyId, ex.Message), LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Keeps the database as XML text at path, for reading it by hand.
        /// </summary>
        public static bool WriteArtworkDBXmlToLocal(byte[] data, string path)
        {
            try
            {
                IArtWork artWork = (IArtWork)IOSFactory.CreateObject(typeof(IArtWork));
                try
                {
                    int size;
                    if (artWork.Parse(data, data.Length) != 0 || artWork.GetPrintfSize(out size) != 0)
                    {
                        return false;
                    }
                    byte[] buffer = new byte[size];
                    if (artWork.Printf(buffer, size) != 0)
                    {
                        return false;
                    }
                    File.WriteAllBytes(path, buffer);
                    return true;
                }
                finally
                {
                    if (Marshal.IsComObject(artWork))
                    {
                        Marshal.ReleaseComObject(artWork);
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("WriteArtworkDBXmlToLocal failed: " + ex.Message, LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// The stored formats of the picture of track pid no larger than maxSize a side; kind is
        /// 0, the artwork of a track.
        /// </summary>
        public static ArtworkItem[] GetAtrworkItems(int maxSize, IArtWork artWork, long pid, int kind, string artworkRoot, out int itemCount)
        {
            List<ArtworkItem> items = new List<ArtworkItem>();
            itemCount = 0;
            if (artWork == null)
            {
                return items.ToArray();
            }
            int id;
            artWork.GetIDByPid(pid, out id);
            foreach (int correlationId in GetFormats(artWork).Keys)
            {
                int offset, imageSize, verticalPadding, horizontalPadding, height, width, maxImageSize;
                string name;
                if (artWork.GetIthmbByTrackPid(pid, correlationId, out offset, out imageSize, out verticalPadding, out horizontalPadding,
                    out height, out width, out maxImageSize, out name) != 0)
                {
                    continue;
                }
                if (width > maxSize || height > maxSize)
                {
                    continue;
                }
                ArtworkItem item = new ArtworkItem();
                item.Artworkpid = pid;
                item.ArtworkID = id;
                item.CollerationID = correlationId;
                item.Offset = offset;
                item.ImageSize = imageSize;
                item.Width = width;
                item.Height = height;
                item.WidthPading = horizontalPadding;
                item.HeigthPading = verticalPadding;
                item.ArtworkFilePath = Path.Combine(artworkRoot, (name ?? string.Empty).TrimStart(':').Replace(':', Path.DirectorySeparatorChar));
                items.Add(item);
            }
            itemCount = items.Count;
            return items.ToArray();
        }

        /// <summary>
        /// The smallest format at least width by height, or the largest when none is.
        /// </summary>
        public static ArtworkItem GetProperArtWorkItem(int width, int height, ArtworkItem[] items)
        {
            ArtworkItem best = null;
            ArtworkItem largest = null;
            foreach (ArtworkItem item in items)
            {
                if (largest == null || item.Width * item.Height > largest.Width * largest.Height)
                {
                    largest = item;
                }
                if (item.Width >= width && item.Height >= height && (best == null || item.Width * item.Height < best.Width * best.Height))
                {
                    best = item;
                }
            }
            return best ?? largest;
        }

        /// <summary>
        /// Decodes one stored picture from readStream (an ithmb file) and writes it to
        /// writeStream as PNG.
        /// </summary>
        public static bool ReadArtwork(ArtworkItem item, Stream readStream, Stream writeStream, IProgress progress)
        {
            int stride = item.Width + item.WidthPading;
            int rows = item.Height + item.HeigthPading;
            if (item.Width <= 0 || item.Height <= 0 || stride * rows * 2 > item.ImageSize)
            {
                return false;
            }
            byte[] pixels = new byte[item.ImageSize];
            readStream.Seek(item.Offset, SeekOrigin.Begin);
            int read = 0;
            while (read < pixels.Length)
            {
                int count = readStream.Read(pixels, read, pixels.Length - read);
                if (count <= 0)
                {
                    return false;
                }
                read += count;
            }
            if (progress != null)
            {
                progress.OnProgress(50);
            }
            using (Bitmap bitmap = new Bitmap(item.Width, item.Height, PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < item.Height; y++)
                {
                    for (int x = 0; x < item.Width; x++)
                    {
                        int index = (y * stride + x) * 2;
                        int value = pixels[index] | (pixels[index + 1] << 8);
                        int r = (value >> 11) & 0x1F;
                        int g = (value >> 5) & 0x3F;
                        int b = value & 0x1F;
                        bitmap.SetPixel(x, y, Color.FromArgb((r << 3) | (r >> 2), (g << 2) | (g >> 4), (b << 3) | (b >> 2)));
                    }
                }
                bitmap.Save(writeStream, ImageFormat.Png);
            }
            if (progress != null)
            {
                progress.OnProgress(100);
            }
            return true;
        }

        /// <summary>
        /// The formats of the database: correlation id to bytes of one picture.
        /// </summary>
        private static Dictionary<int, int> GetFormats(IArtWork artWork)
        {
            Dictionary<int, int> formats = new Dictionary<int, int>();
            int count;
            if (artWork.GetMhifSize(out count) != 0)
            {
                return formats;
            }
            for (int i = 0; i < count; i++)
            {
                int correlationId, imageSize;
                if (artWork.GetMhifValue(i, out correlationId, out imageSize) == 0)
                {
                    formats[correlationId] = imageSize;
                }
            }
            return formats;
        }

        /// <summary>
        /// "F1060_1.ithmb" gives 1060.
        /// </summary>
        private static int GetCorrelationId(string ithmb)
        {
            string name = Path.GetFileNameWithoutExtension(ithmb ?? string.Empty);
            if (name.StartsWith("F"))
            {
                name = name.Substring(1);
            }
            int underscore = name.IndexOf('_');
            if (underscore >= 0)
            {
                name = name.Substring(0, underscore);
            }
            int id;
            return int.TryParse(name, out id) ? id : 0;
        }

        /// <summary>
        /// The bitmap scaled to width by height as little-endian RGB565.
        /// </summary>
        private static byte[] ToRgb565(Bitmap source, int width, int height)
        {
            byte[] pixels = new byte[width * height * 2];
            using (Bitmap scaled = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(scaled))
                {
                    graphics.DrawImage(source, 0, 0, width, height);
                }
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color color = scaled.GetPixel(x, y);
                        int value = ((color.R >> 3) << 11) | ((color.G >> 2) << 5) | (color.B >> 3);
                        int index = (y * width + x) * 2;
                        pixels[index] = (byte)value;
                        pixels[index + 1] = (byte)(value >> 8);
                    }
                }
            }
            return pixels;
        }
    }
}
