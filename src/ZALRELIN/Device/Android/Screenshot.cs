/*
 * Captures an Android device screen as a Bitmap by talking to an ADB server on the loopback
 * address. CreateSocket connects and selects the device by serial number. GetRawImage then
 * requests the framebuffer, reads a version word and a header whose size depends on that version,
 * sends one byte, and streams the pixel bytes straight into the locked bitmap memory. 16-bit
 * frames are copied as RGB565. Other frames are rearranged pixel by pixel into 32bpp ARGB using
 * the channel offsets from the header. Every request is framed by FormAdbRequest.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ZALRELIN.Device.Android
{
    internal class Screenshot
    {
        private const int C_InternalPort = 5037;

        /// <summary>
        /// Send and receive timeout in milliseconds applied to each socket; the constructor sets it
        /// to 5000.
        /// </summary>
        private int timeout;

        internal Screenshot(string serialNumber)
        {
            SerialNumber = serialNumber;
            timeout = 5000;
        }

        public string SerialNumber { get; private set; }

        public System.Drawing.Bitmap GetScreenshot()
        {
            var bitmap = GetRawImage(SerialNumber);
            return bitmap;
        }

        /// <summary>
        /// Returns null when any protocol step fails before the bitmap is created. The socket is
        /// shut down and closed in every case that gets a connection.
        /// </summary>
        private Bitmap GetRawImage(string serialNumber)
        {
            Bitmap bitmap = null;
            var connection = CreateSocket(serialNumber);
            // The loop runs at most once; each failure breaks out early, and the last step ends
            // with a break.
            while (connection != null)
            {
                var req = FormAdbRequest("framebuffer:");
                var success = Write(connection, req);
                if (!success || !IsResultOkay(connection))
                {
                    break;
                }
                var response = new byte[4];
                success = Read(connection, response);
                if (!success)
                {
                    break;
                }

                var raw = new RawImage();
                // BitConverter reads in machine byte order. The version picks both the header
                // layout and the pixel format.
                var version = BitConverter.ToInt32(response, 0);
                var headerSize = raw.GetHeaderSize(version);
                // GetHeaderSize counts 4-byte fields. Version 1 reads 12 fields (48 bytes) and
                // version 16 reads 3 fields (12 bytes), while an unknown version reads none and
                // ReadHeader then fails.
                var headerBuf = new byte[headerSize * 4];
                success = Read(connection, headerBuf);
                if (!success)
                {
                    break;
                }

                success = raw.ReadHeader(version, headerBuf);
                if (!success)
                {
                    break;
                }
                // A single zero byte is written after the header, before any pixel data is read.
                var reply = new byte[] { 0 };
                success = Write(connection, reply);
                if (!success)
                {
                    break;
                }
                PixelFormat format = PixelFormat.Format32bppArgb;
                // The && binds tighter than ||, so RGB565 is used for version 16, or for version 1
                // with 16 bits per pixel. Everything else is converted to 32bpp ARGB.
                if (raw.version == 16 || raw.version == 1 && raw.bpp == 16)
                {
                    format = PixelFormat.Format16bppRgb565;
                }
                bitmap = new Bitmap(raw.width, raw.height, format);
                var data = bitmap.LockBits(new Rectangle(0, 0, raw.width, raw.height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                var buffer = new byte[1024 * 8];
                unsafe
                {
                    long capacity = (long)Math.Abs(data.Stride) * raw.height;
                    // Never writes past the locked bitmap memory. The count is the smaller of the
                    // reported data size and stride times height, and is never negative.
                    var length = (int)Math.Max(0L, Math.Min((long)raw.size, capacity));
                    var current = 0;
                    // Channel offsets are bit positions, divided by 8 to get byte indexes within a
                    // pixel of bytesPerPixel bytes.
                    var bytesPerPixel = raw.bpp >> 3;
                    var ro = raw.red_offset / 8;
                    var go = raw.green_offset / 8;
                    var bo = raw.blue_offset / 8;
                    var ao = raw.alpha_offset / 8;
                    // The conversion loop writes 4 bytes per pixel, so it needs at least 4 bytes
                    // of room in the buffer even when the source pixels are smaller.
                    var pixelSpan = Math.Max(bytesPerPixel, 4);
                    // If any colour channel, or a present alpha channel, would fall outside a
                    // source pixel, the length is set to 0. Nothing is read and an empty bitmap is
                    // returned.
                    if (format == PixelFormat.Format32bppArgb
                        && (bytesPerPixel <= 0
                            || ro < 0 || ro >= bytesPerPixel
                            || go < 0 || go >= bytesPerPixel
                            || bo < 0 || bo >= bytesPerPixel
                            || (raw.alpha_length != 0 && (ao < 0 || ao >= bytesPerPixel))))
                    {
                        length = 0;
                    }
                    Stream stream = new UnmanagedMemoryStream((byte*)data.Scan0.ToPointer(), length, length, FileAccess.ReadWrite);
                    var pending = 0;
                    while (current < length)
                    {
                        // New data lands after any leftover bytes of an incomplete pixel. The
                        // request never exceeds the free buffer space or the bytes still expected.
                        int count = connection.Receive(buffer, pending, Math.Min(buffer.Length - pending, length - current), SocketFlags.None);
                        current += count;
                        if (count <= 0)
                        {
                            break;
                        }
                        int total = pending + count;
                        int done = total;
                        if (format == PixelFormat.Format32bppArgb)
                        {
                            int index = 0;
                            byte r, g, b, a;
                            // Only whole pixels are converted, in place. For example, with offsets
                            // 0, 8, 16 and 24 the source bytes R, G, B, A are rewritten as B, G,
                            // R, A, the in-memory order of Format32bppArgb.
                            while (index + bytesPerPixel <= total && index + pixelSpan <= buffer.Length)
                            {
                                r = buffer[index + ro];
                                g = buffer[index + go];
                                b = buffer[index + bo];
                                // An alpha offset that coincides with a colour channel does not
                                // mark a real alpha byte, so the pixel is made opaque.
                                if (ao == ro || ao == go || ao == bo)
                                {
                                    a = 255;
                                }
                                else
                                {
                                    a = raw.alpha_length == 0 ? (byte)255 : buffer[index + ao];
                                    // A zero alpha is also forced to 255, so no pixel of the
                                    // captured image is fully transparent.
                                    if (a == 0)
                                    {
                                        a = 255;
                                    }
                                }
                                buffer[index] = b;
                                buffer[index + 1] = g;
                                buffer[index + 2] = r;
                                buffer[index + 3] = a;
                                index += bytesPerPixel;
                            }
                            done = index;
                        }
                        stream.Write(buffer, 0, done);
                        // Bytes of an unfinished last pixel are moved to the buffer start for the
                        // next receive. For example, with 4-byte pixels and 8190 bytes on hand,
                        // 8188 are written and 2 are carried over.
                        pending = total - done;
                        Buffer.BlockCopy(buffer, done, buffer, 0, pending);
                    }
                }
                bitmap.UnlockBits(data);
                break;
            }
            if (connection != null)
            {
                connection.Shutdown(SocketShutdown.Both);
                connection.Close();
            }
            return bitmap;
        }

        /// <summary>
        /// Sends host:transport with the serial number so that later requests on this socket go to
        /// that device. An empty serial returns false without sending anything.
        /// </summary>
        private bool SetDevice(Socket socket, string serialNumber)
        {
            if (!string.IsNullOrEmpty(serialNumber))
            {
                var request = "host:transport:" + serialNumber;
                var req = FormAdbRequest(request);
                var success = Write(socket, req);
                if (success)
                {
                    return IsResultOkay(socket);
                }
            }
            return false;
        }
        /// <summary>
        /// Connection errors propagate to the caller. The result of SetDevice is not checked here,
        /// and a rejected serial shows up later as a failed framebuffer reply.
        /// </summary>
        private Socket CreateSocket(string serialNumber)
        {
            var connection = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            connection.ReceiveBufferSize = 512 * 1024;
            connection.NoDelay = true;
            connection.SendTimeout = timeout;
            connection.ReceiveTimeout = timeout;
            try
            {
                connection.Connect("127.0.0.1", C_InternalPort);
                SetDevice(connection, serialNumber);
            }
            catch
            {
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Prefixes the request with its UTF-8 byte length as four uppercase hex digits. For
        /// example, framebuffer: is 12 bytes long and goes out as 000Cframebuffer:.
        /// </summary>
        private byte[] FormAdbRequest(string req)
        {
            var length = Encoding.UTF8.GetBytes(req).Length;
            return Encoding.UTF8.GetBytes(string.Format("{0:X4}{1}", length, req));
        }

        /// <summary>
        /// Reads a 4-byte ASCII status word and succeeds only when it equals OKAY exactly.
        /// </summary>
        private bool IsResultOkay(Socket socket)
        {
            var result = new byte[4];
            var success = Read(socket, result);
            if (success)
            {
                var status = Encoding.ASCII.GetString(result);
                success = status == "OKAY";
            }
            return success;
        }

        private bool Read(Socket socket, byte[] data)
        {
            return Read(socket, data, -1);
        }
        /// <summary>
        /// A length of -1 means fill the whole array. The loop stops when Receive returns zero or
        /// less and still reports true; only an exception makes it return false.
        /// </summary>
        private bool Read(Socket socket, byte[] data, int length)
        {
            int read = 0;
            int all = length == -1 ? data.Length : length;
            try
            {
                while (read < all)
                {
                    int r = socket.Receive(data, read, all - read, SocketFlags.None);
                    if (r <= 0)
                    {
                        break;
                    }
                    read += r;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool Write(Socket socket, byte[] data)
        {
            return this.Write(socket, data, -1);
        }
        /// <summary>
        /// Mirrors Read: -1 sends the whole array, a non-positive Send result ends the loop, and
        /// only an exception returns false.
        /// </summary>
        private bool Write(Socket socket, byte[] data, int length)
        {
            int write = 0;
            int all = length == -1 ? data.Length : length;
            try
            {
                while (write < all)
                {
                    int w = socket.Send(data, write, all - write, SocketFlags.None);
                    if (w <= 0)
                    {
                        break;
                    }
                    write += w;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Framebuffer header fields. The offsets and lengths are in bits, and GetRawImage divides
        /// the offsets by 8 to get byte positions within a pixel.
        /// </summary>
        private class RawImage
        {
            internal int version;
            internal int bpp;
            internal int size;
            internal int width;
            internal int height;
            internal int red_offset;
            internal int red_length;
            internal int blue_offset;
            private int blue_length;
            internal int green_offset;
            private int green_length;
            internal int alpha_offset;
            internal int alpha_length;

            internal int GetHeaderSize(int version)
            {
                switch (version)
                {
                    case 1:
                        return 0xc;
                    case 0x10:
                        return 3;
                }
                return 0;
            }

            internal bool ReadHeader(int pVersion, byte[] buf)
            {
                version = pVersion;
                int i = 0;
                // Version 16 carries only size, width and height, so the RGB565 layout is filled
                // in here rather than read.
                if (version == 16)
                {
                    this.bpp = 16;
                    this.size = BitConverter.ToInt32(buf, i);
                    this.width = BitConverter.ToInt32(buf, i += 4);
                    this.height = BitConverter.ToInt32(buf, i += 4);
                    this.red_offset = 11;
                    this.red_length = 5;
                    this.green_offset = 5;
                    this.green_length = 6;
                    this.blue_offset = 0;
                    this.blue_length = 5;
                    this.alpha_offset = 0;
                    this.alpha_length = 0;
                }
                else if (version == 1)
                {
                    // Version 1 lists its fields in the order bpp, size, width, height, then
                    // offset and length for red, blue, green and alpha, each as a 4-byte integer.
                    this.bpp = BitConverter.ToInt32(buf, i);
                    this.size = BitConverter.ToInt32(buf, i += 4);
                    this.width = BitConverter.ToInt32(buf, i += 4);
                    this.height = BitConverter.ToInt32(buf, i += 4);
                    this.red_offset = BitConverter.ToInt32(buf, i += 4);
                    this.red_length = BitConverter.ToInt32(buf, i += 4);
                    this.blue_offset = BitConverter.ToInt32(buf, i += 4);
                    this.blue_length = BitConverter.ToInt32(buf, i += 4);
                    this.green_offset = BitConverter.ToInt32(buf, i += 4);
                    this.green_length = BitConverter.ToInt32(buf, i += 4);
                    this.alpha_offset = BitConverter.ToInt32(buf, i += 4);
                    this.alpha_length = BitConverter.ToInt32(buf, i += 4);
                }
                else
                {
                    return false;
                }
                return true;
            }
        }
    }
}
