/*
 * Decodes HEIC/HEIF images through the native heif library into GDI+ bitmaps, or converts them to
 * other image files, from a path or a managed stream. For streams, a nested StreamReader wraps the
 * stream and hands its read and seek methods to the native side as callbacks. A decode fills an
 * ImageData with a native pixel buffer, which CheckImageData validates before it is copied or
 * wrapped into a rotated Bitmap and released with FreeImageData. JPEG output instead uses the
 * native Heic2Jpg entry points and a JpegData buffer released with FreeJpegData.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Conversion {
	public static class HEIF {

		/// <summary>
		/// Decodes the file at heifPath into imageData; the native buffers it fills must later be
		/// released with FreeImageData.
		/// </summary>
		[DllImport ("heif", EntryPoint = "DecodeImageData", ExactSpelling = true)]
		public static extern bool DecodeImageData(String heifPath, HEIFPixelFormat format, ImageData imageData);

		/// <summary>
		/// Stream variant driven by the read and seek callbacks; callers pass IntPtr.Zero as
		/// hstream because the managed callbacks ignore that argument.
		/// </summary>
		[DllImport("heif", EntryPoint = "DecodeImageData2", ExactSpelling = true)]
		static extern bool DecodeImageData2(IntPtr hstream,  HEIFPixelFormat format, ReadStreamProc readproc, SeekStreamProc seekproc, ImageData imageData);

		[DllImport("heif", EntryPoint = "FreeImageData", ExactSpelling = true)]
		public static extern bool FreeImageData(ImageData imageData);

		[DllImport ("heif", EntryPoint = "Heic2Jpg", ExactSpelling = true)]
		public static extern bool Heic2Jpeg(string heifPath, string jpgPath, bool rotate);

		/// <summary>
		/// Encodes to JPEG in memory, filling jpg_data with a native buffer and its length, which
		/// FreeJpegData releases.
		/// </summary>
		[DllImport("heif", EntryPoint = "Heic2Jpg2", ExactSpelling = true)]
		static extern bool Heic2Jpeg2(IntPtr hstream, ReadStreamProc readproc, SeekStreamProc seekproc, JpegData jpg_data, bool rotate);

		[DllImport("heif", EntryPoint = "FreeJpgData", ExactSpelling = true)]
		public static extern bool FreeJpegData(JpegData dest);

		/// <summary>
		/// RtlMoveMemory, the libc memmove and the System memmove below are bindings of one raw
		/// copy; MoveMemory picks one by operating system.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory", ExactSpelling = true)]
		static extern void RtlMoveMemory(IntPtr dest, IntPtr src, int size);

		

		[DllImport("libc", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr memmove(IntPtr dst, IntPtr src, int len);

		[DllImport("System", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr macmemmove(IntPtr dst, IntPtr src, int len);

		/// <summary>
		/// RotateFlip types turn clockwise, so the stored angle is undone by turning the other way:
		/// 90 maps to Rotate270FlipNone. Only 90, 180 and 270 after % 360 rotate; 0, other angles
		/// and negatives such as -90, which % keeps at -90, leave the image unchanged.
		/// </summary>
		static void RotationImage(Image image, int rotation)
		{
			switch (rotation % 360)
			{
				case 90:
					image.RotateFlip (RotateFlipType.Rotate270FlipNone);
					break;
				case 180:
					image.RotateFlip (RotateFlipType.Rotate180FlipNone);
					break;
				case 270:
					image.RotateFlip (RotateFlipType.Rotate90FlipNone);
					break;
			}
		}

		/// <summary>
		/// Read callback: SizeParamIndex = 2 sizes the marshaled array from count, and [Out] copies
		/// the filled bytes back to native memory. It returns the number of bytes read.
		/// </summary>
		private delegate int ReadStreamProc(IntPtr hstream, [Out]
			[MarshalAs (UnmanagedType.LPArray, SizeParamIndex = 2)]
			byte[] buffer, int count);

		/// <summary>
		/// origin is cast straight to SeekOrigin, so 0, 1 and 2 mean begin, current and end; the
		/// new position is returned.
		/// </summary>
		private delegate Int64 SeekStreamProc(IntPtr hstream, Int64 offset, int origin);

		/// <summary>
		/// Min and Max only bound the range CheckImageData accepts; they share values with RGB24
		/// and BGR32.
		/// </summary>
		public enum HEIFPixelFormat {
			Min = 1,
			RGB24 = 1,
			ARGB32 = 2,
			BGR24 = 3,
			BGR32 = 4,
			Max = 4
		};

		/// <summary>
		/// Sequential layout keeps the field order matching the native struct that the library
		/// fills, and as a class it is marshaled by reference. bits and ExifData point into native
		/// memory that stays valid only until FreeImageData.
		/// </summary>
		[StructLayout (LayoutKind.Sequential)]
		public class ImageData {
			public int Width;
			public int Height;
			public int Stride;
			public HEIFPixelFormat format;
			public int rotation;
			public IntPtr bits;

			public int ExifSize;
			public IntPtr ExifData;

			/// <summary>
			/// Both 24-bit layouts map to Format24bppRgb and both 32-bit layouts to
			/// Format32bppArgb, so channel order is not told apart here. Values outside the enum
			/// give Undefined.
			/// </summary>
			public PixelFormat ToPixelFormat ()
			{
				switch (format) {
				case HEIFPixelFormat.RGB24:
				case HEIFPixelFormat.BGR24:
					return PixelFormat.Format24bppRgb;

				case HEIFPixelFormat.ARGB32:
				case HEIFPixelFormat.BGR32:
					return PixelFormat.Format32bppArgb;
				default:
					return PixelFormat.Undefined;
				}
			}

			public BitmapData ToBitmapData ()
			{
				// Uses the native pointer as Scan0 without copying, so the result is usable only
				// until FreeImageData.
				return new BitmapData () { Width = Width, Height = Height, Stride = Stride, Scan0 = bits };
			}
		};

		[StructLayout (LayoutKind.Sequential)]
		public class JpegData {
			public int rotation;
			public int len;
			public IntPtr data;
		};
		
		/// <summary>
		/// Dispatches the raw copy to the binding for the running operating system; size is a byte
		/// count.
		/// </summary>
		static void MoveMemory (IntPtr dest, IntPtr src, int size)
		{
			if (OSUtils.IsWindows)
				RtlMoveMemory (dest, src, size);
			else if (OSUtils.IsMacOSX)
				macmemmove (dest, src, size);
			else
				memmove (dest, src, size);
		}

		/// <summary>
		/// Wraps stream in the nested StreamReader and passes its methods as delegates. A stream
		/// that cannot seek throws if the decoder calls seekproc.
		/// </summary>
		public static bool DecodeImageData (System.IO.Stream stream, HEIFPixelFormat format, ImageData imageData)
		{
			var reader = new StreamReader (stream);
			ReadStreamProc readproc = new ReadStreamProc (reader.ReadStream);
			SeekStreamProc seekproc = new SeekStreamProc (reader.SeekStream);
			return DecodeImageData2 (IntPtr.Zero, format, readproc, seekproc, imageData);
		}

		/// <summary>
		/// Returns a new Bitmap owned by the caller, or null if decoding fails or CheckImageData
		/// rejects the result. Windows requests ARGB32 and other systems BGR32.
		/// </summary>
		public static Bitmap ImageFromFile (String fileName)
		{
			Bitmap image = null;
			var imageData = new ImageData ();
			var s = Stopwatch.StartNew ();
			bool decoded;
			if (OSUtils.IsWindows) {
				decoded = DecodeImageData (fileName, HEIFPixelFormat.ARGB32, imageData);
			} else {
				decoded = DecodeImageData (fileName, HEIFPixelFormat.BGR32, imageData);
			}
			if (decoded && CheckImageData (imageData)) {
				try {
					image = new Bitmap (imageData.Width, imageData.Height, imageData.ToPixelFormat ());
					var bitmapData = image.LockBits (new Rectangle (0, 0, imageData.Width, imageData.Height), ImageLockMode.WriteOnly, image.PixelFormat);
					// Copies Stride * Height bytes into the locked bitmap; a 4000-wide 32-bit
					// image with a 16000-byte stride and 3000 rows moves 48,000,000 bytes. The
					// copy must finish before FreeImageData releases bits.
					MoveMemory (bitmapData.Scan0, imageData.bits, imageData.Stride * imageData.Height);
					image.UnlockBits (bitmapData);
					RotationImage (image, imageData.rotation);
				} finally {
					try {
						if (imageData != null)
							FreeImageData (imageData);
					} catch {
					}
				}
				Loger.Info (string.Format ("Elapsed2: {0}", s.ElapsedMilliseconds));
			}
			return image;
		}

		public static bool IsHEICFile (string fileName)
		{
			return IsHEICFileExtension (UnixPath.GetExtensionWithoutDot (fileName));
		}

		/// <summary>
		/// Matches HEIC or HEIF regardless of case; a null or empty extension gives false.
		/// </summary>
		public static bool IsHEICFileExtension (string extension)
		{
			return !string.IsNullOrEmpty (extension) && (string.Equals (extension, "HEIC", StringComparison.OrdinalIgnoreCase) ||
				string.Equals (extension, "HEIF", StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Decodes only when the name has a HEIC or HEIF extension; otherwise it returns null
		/// without reading the stream.
		/// </summary>
		public static Bitmap ImageFromStream (Stream stream, String fileName)
		{
			string extension = UnixPath.GetExtensionWithoutDot (fileName);
			if (!string.IsNullOrEmpty (fileName) && IsHEICFileExtension (extension)) {
				return ImageFromStream (stream);
			}
			return null;
		}

		/// <summary>
		/// Same steps as ImageFromFile but reading through callbacks. Any exception is logged and
		/// swallowed, and FreeImageData runs in finally whether or not decoding succeeded.
		/// </summary>
		public static Bitmap ImageFromStream (Stream stream)
		{
			Bitmap image = null;
			var imageData = new ImageData ();
			try {
				var s = Stopwatch.StartNew ();
				bool decoded;
				if (OSUtils.IsWindows) {
					decoded = DecodeImageData (stream, HEIFPixelFormat.ARGB32, imageData);
				} else {
					decoded = DecodeImageData (stream, HEIFPixelFormat.BGR32, imageData);
				}
				if (decoded && CheckImageData (imageData)) {
					var elapsed = s.ElapsedMilliseconds;

					image = new Bitmap (imageData.Width, imageData.Height, imageData.ToPixelFormat ());
					var bitmapData = image.LockBits (new Rectangle (0, 0, imageData.Width, imageData.Height), ImageLockMode.WriteOnly, image.PixelFormat);
					MoveMemory (bitmapData.Scan0, imageData.bits, imageData.Stride * imageData.Height);
					image.UnlockBits (bitmapData);
					RotationImage (image, imageData.rotation);
				}
			} catch (Exception e) {
				Loger.Write (e);
			} finally {
				try {
					if (imageData != null)
						FreeImageData (imageData);
				} catch {
				}
			}
			return image;
		}

		public static bool ConvertTo (String fileName, String destFileName, ImageFormat imageFormat)
		{
			bool converted = false;
			ImageData imageData = new ImageData();
			var s = Stopwatch.StartNew ();
			// JPEG output goes through the native converter with rotate set to true, as the stream
			// overload of ConvertTo also passes.
			if (imageFormat == ImageFormat.Jpeg) {
				return ConvertToJpeg (fileName, destFileName, true);
			}
			bool decoded;
			if (OSUtils.IsWindows) {
				decoded = DecodeImageData (fileName, HEIFPixelFormat.ARGB32, imageData);
			} else {
				decoded = DecodeImageData (fileName, HEIFPixelFormat.BGR32, imageData);
			}			
			if (decoded && CheckImageData(imageData))
			{
				try {
					// This Bitmap constructor uses the native buffer in place instead of copying
					// it, so the using block must dispose it before the finally block frees bits.
					using (var image = new Bitmap(imageData.Width, imageData.Height, imageData.Stride, imageData.ToPixelFormat(), imageData.bits)) {
						RotationImage(image, imageData.rotation);
						image.Save(destFileName, imageFormat);
					}
				} finally {
					try {
						if (imageData != null)
							FreeImageData (imageData);
					} catch {
					}
				}
				converted = true;
			}
			return converted;
		}

		/// <summary>
		/// The source is opened for random access and wrapped in FullBufferedStream before decoding
		/// or JPEG conversion. Both streams are disposed when the chosen conversion returns.
		/// </summary>
		public static bool ConvertTo(IFileProvider source, IFileConsumer dest, ImageFormat imageFormat)
		{
			using (var stream = FullBufferedStream.Buffered(source.OpenRead(FileOptions.RandomAccess)))
			using (var destStream = IFileConsumerHelper.Create(dest)) {
				if (imageFormat == ImageFormat.Jpeg) {
					return ConvertToJpeg (stream, destStream, true);
				}
				return ConvertTo (stream, destStream, imageFormat);
			}
		}

		/// <summary>
		/// Stream counterpart of the file ConvertTo. Errors are logged and reported as false, and
		/// the native buffer is freed in every case.
		/// </summary>
		public static bool ConvertTo(Stream stream, Stream destStream, ImageFormat imageFormat)
		{
			bool converted = false;
			ImageData imageData = new ImageData();
			var s = Stopwatch.StartNew ();
			try {
				bool decoded;
				if (OSUtils.IsWindows) {
					decoded = DecodeImageData (stream, HEIFPixelFormat.ARGB32, imageData);
				} else {
					decoded = DecodeImageData (stream, HEIFPixelFormat.BGR32, imageData);
				}
				if (decoded && CheckImageData(imageData))
				{
					using (var image = new Bitmap(imageData.Width, imageData.Height, imageData.Stride, imageData.ToPixelFormat(), imageData.bits)) {
						RotationImage(image, imageData.rotation);
						image.Save(destStream, imageFormat);
					}
					converted = true;
				}
			} catch (Exception e) {
				Loger.Write (e);
			} finally {
				try {
					if (imageData != null)
						FreeImageData (imageData);
				} catch {
				}
			}

			return converted;
		}

		public static bool ConvertToJpeg (String source, String dest, bool rotate)
		{
			var s = Stopwatch.StartNew ();
			bool converted = Heic2Jpeg (source, dest, rotate);
			var elapsed = s.ElapsedMilliseconds;
			return converted;
		}

		/// <summary>
		/// Reads through a BufferedStream over a random-access source and writes the JPEG bytes to
		/// the file the consumer creates.
		/// </summary>
		public static bool ConvertToJpeg (IFileProvider source, IFileConsumer dest, bool rotate)
		{
			using (var sourceStream = new BufferedStream(source.OpenRead(FileOptions.RandomAccess)))
			using (var destStream = dest.Create(FileOptions.SequentialScan)) {
				return ConvertToJpeg (sourceStream, destStream, rotate);
			}
		}

		/// <summary>
		/// Native encoding fills jpgData, whose bytes are then copied to destStream. Any exception
		/// turns the result into false, and FreeJpegData runs in finally either way.
		/// </summary>
		public static bool ConvertToJpeg (Stream stream, Stream destStream, bool rotate)
		{
			bool converted = false;
			var jpgData = new JpegData ();
			var s = Stopwatch.StartNew ();
			try {
				var reader = new StreamReader (stream);
				ReadStreamProc readproc = new ReadStreamProc (reader.ReadStream);
				SeekStreamProc seekproc = new SeekStreamProc (reader.SeekStream);
				converted = Heic2Jpeg2 (IntPtr.Zero, readproc, seekproc, jpgData, rotate);
				if (converted) {
					unsafe {
						var buf = new byte[8192];
						IntPtr data = jpgData.data;
						int len = jpgData.len;
						int index = 0;
						int count;
						// Copies in 8192-byte chunks until len bytes are written: len 20000 goes
						// out as 8192, 8192 and 3616, and len 0 writes nothing.
						while ((count = Math.Min(buf.Length, len - index)) > 0) {
							Marshal.Copy((IntPtr)((byte*)data + index), buf, 0, count);
							destStream.Write (buf, 0, count);
							index += count;
						}
						destStream.Flush ();
					}
				}
			}
			catch ( Exception e )
			{
				converted = false;
				Loger.Write (e);
			}
			finally
			{
				if (jpgData != null)
					FreeJpegData (jpgData);
			}
			Loger.Info (string.Format ("ConvertToJpeg elapsed: {0}", s.ElapsedMilliseconds));
			return converted;
		}

		/// <summary>
		/// Adapts a managed Stream to the native callback signatures; each instance holds its own
		/// stream, so the hstream argument goes unused.
		/// </summary>
		class StreamReader
		{
			Stream stream;

			public StreamReader (Stream stream)
			{
				this.stream = stream;
			}

			public Int64 SeekStream (IntPtr hstream, Int64 offset, int origin)
			{
				return stream.Seek (offset, (SeekOrigin)origin);
			}

			public int ReadStream (IntPtr hstream, [Out]
			[MarshalAs (UnmanagedType.LPArray, SizeParamIndex = 2)]
			byte[] buffer, int count)
			{
				return stream.Read (buffer, 0, count);
			}
		}

		/// <summary>
		/// Checks the native result before any bitmap is built. Dimensions must be 1 to 100000, the
		/// pixel pointer non-null and the format within Min..Max. The stride must be at least Width
		/// * 3, the row size of the 24-bit formats, so a 1000-wide image with stride 2999 is
		/// rejected.
		/// </summary>
		private static bool CheckImageData (ImageData imageData)
		{
			return imageData.Width > 0 && imageData.Height > 0 && imageData.Width <= 100000
				&& imageData.Height <= 100000 && imageData.Stride >= imageData.Width * 3 && imageData.bits != (IntPtr)0
				&& imageData.format >= HEIFPixelFormat.Min && imageData.format <= HEIFPixelFormat.Max;
		}
	}
}
