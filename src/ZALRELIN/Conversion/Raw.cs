/*
 * Recognizes camera raw files by extension and extracts the image embedded in them, either as a
 * Bitmap or re-encoded to another format. Each reading path seeks to a fixed header position,
 * reads an offset, an orientation and a size, decodes that byte range through a PartialStream, and
 * rotates the result in place for two orientation values. Decode failures are logged and become a
 * null bitmap or a false result instead of an exception.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Conversion
{
    public static class Raw
    {
        private static string[] rawFileExtensions = new string[] { "cr2", "nef", "arw" };

        public static bool IsRawFile(string fileName)
        {
            return IsRawFileExtension(System.IO.UnixPath.GetExtensionWithoutDot(fileName));
        }

        /// <summary>
        /// Null or empty gives false; otherwise true only on a case-insensitive match, so "NEF" and
        /// "nef" both count.
        /// </summary>
        public static bool IsRawFileExtension(string extension)
        {
            if (!string.IsNullOrEmpty(extension))
            {
                foreach (string s in Raw.rawFileExtensions)
                {
                    if (extension.Equals(s, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null for an empty path, a missing file or a failed decode. The decoded bitmap is
        /// copied before the file stream closes, because a GDI+ bitmap built from a stream needs
        /// that stream to stay open; the copy belongs to the caller.
        /// </summary>
        public static Bitmap ImageFromFile(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                using (Bitmap bitmap = ImageFromStream(fs))
                {
                    return bitmap == null ? null : new Bitmap(bitmap);
                }
            }
            return null;
        }

        /// <summary>
        /// Decodes only when the name has a raw extension, so other streams are never parsed as raw
        /// and give null.
        /// </summary>
        public static Bitmap ImageFromStream(Stream stream, string fileName)
        {
            string extension = System.IO.UnixPath.GetExtensionWithoutDot(fileName);
            if (!string.IsNullOrEmpty(fileName) && IsRawFileExtension(extension))
            {
                return ImageFromStream(stream);
            }
            return null;
        }

        public static Bitmap ImageFromStream(Stream stream)
        {
            Bitmap bitmap = null;

            try
            {
                if (stream != null)
                {
                    // From byte 98 the header is read in order: image offset, two skipped words,
                    // orientation (low byte only), two more skipped words, then image size, 28
                    // bytes in all, little-endian as BinaryReader reads them.
                    stream.Seek(98, SeekOrigin.Begin);

                    BinaryReader reader = new BinaryReader(stream);

                    uint offset = reader.ReadUInt32();
                    reader.ReadUInt32();
                    reader.ReadUInt32();
                    uint orientation = (reader.ReadUInt32() & 0xff);
                    reader.ReadUInt32();
                    reader.ReadUInt32();
                    int size = reader.ReadInt32();

                    // The bitmap then decodes from a PartialStream covering size bytes starting at
                    // offset.
                    stream.Seek(offset, SeekOrigin.Begin);

                    bitmap = new Bitmap(new PartialStream(stream, offset, size));

                    Raw.RotationImage(bitmap, orientation);
                }
            }
            catch (Exception e)
            {
                // Short headers, bad offsets or undecodable data end here with a null result;
                // rotation errors are caught inside RotationImage and leave the bitmap unrotated.
                Loger.Write("ConvertTo: ", e);
            }

            return bitmap;
        }

        /// <summary>
        /// Returns true only after Save completes; a missing file or any read, decode or save
        /// failure gives false.
        /// </summary>
        public static bool ConvertTo(string fileName, string destFileName, ImageFormat imageFormat)
        {
            bool result = false;

            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        fs.Seek(98, SeekOrigin.Begin);

                        BinaryReader reader = new BinaryReader(fs);

                        uint offset = reader.ReadUInt32();
                        reader.ReadUInt32();
                        reader.ReadUInt32();
                        uint orientation = (reader.ReadUInt32() & 0xff);
                        reader.ReadUInt32();
                        reader.ReadUInt32();
                        int size = reader.ReadInt32();

                        fs.Seek(offset, SeekOrigin.Begin);

                        using (Image image = new Bitmap(new PartialStream(fs, offset, size)))
                        {
                            Raw.RotationImage(image, orientation);

                            image.Save(destFileName, imageFormat);

                            result = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.Write("ConvertTo: ", e);
            }

            return result;
        }

        /// <summary>
        /// The source is buffered and opened for random access because the stream overload seeks.
        /// Errors opening or creating either stream are not caught here and reach the caller.
        /// </summary>
        public static bool ConvertTo(IFileProvider source, IFileConsumer dest, ImageFormat imageFormat)
        {
            using (Stream stream = source.OpenRead(System.IO.FileOptions.RandomAccess).Buffered())
            using (Stream destStream = dest.Create())
            {
                return ConvertTo(stream, destStream, imageFormat);
            }
        }

        /// <summary>
        /// Parses the header like ImageFromStream, saves the rotated image to destStream and
        /// disposes it; true only when Save completes.
        /// </summary>
        public static bool ConvertTo(Stream stream, Stream destStream, ImageFormat imageFormat)
        {
            bool result = false;

            try
            {
                if (stream != null)
                {
                    stream.Seek(98, SeekOrigin.Begin);

                    BinaryReader reader = new BinaryReader(stream);

                    uint offset = reader.ReadUInt32();
                    reader.ReadUInt32();
                    reader.ReadUInt32();
                    uint orientation = (reader.ReadUInt32() & 0xff);
                    reader.ReadUInt32();
                    reader.ReadUInt32();
                    int size = reader.ReadInt32();

                    stream.Seek(offset, SeekOrigin.Begin);

                    using (Image image = new Bitmap(new PartialStream(stream, offset, size)))
                    {
                        Raw.RotationImage(image, orientation);

                        image.Save(destStream, imageFormat);

                        result = true;
                    }

                }
            }
            catch (Exception e)
            {
                Loger.Write("ConvertTo: ", e);
            }

            return result;
        }


        /// <summary>
        /// Rotates in place clockwise: 270 degrees for orientation 8, 90 for 6, nothing for any
        /// other value. Errors are traced, never rethrown.
        /// </summary>
        private static void RotationImage(Image image, uint orientation)
        {
            try
            {
                if ((orientation == 8) || (orientation == 6))
                {
                    if (orientation == 8)
                    {
                        image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    }
                    else
                    {
                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Raw RotationImage failed: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the first installed encoder whose FormatDescription equals the format's name
        /// ignoring case, or null when none matches.
        /// </summary>
        private static ImageCodecInfo GetImageFormatCodec(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            foreach (ImageCodecInfo ici in codecs)
            {
                if (ici.FormatDescription.Equals(format.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return ici;
                }
            }

            return null;
        }
    }
}
