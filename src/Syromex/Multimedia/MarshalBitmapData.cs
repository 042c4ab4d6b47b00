/*
 * Carries a bitmap as plain values: width, height, signed stride, pixel format as an int, and
 * pixels in a managed byte array. As a MarshalByRefObject it can be reached through a proxy. It
 * converts to and from System.Drawing bitmaps and DibImage, and draws through GDI. The stride sign
 * encodes row order: a negative stride means the bottom row is stored first. FromDibImage produces
 * a negative stride for a bottom-up DIB, Draw flips the header height for a positive stride, and
 * ToBitmap reverses rows when the stride is negative.
 */
namespace Syromex.Multimedia
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using ZALRELIN.Common;
    using Syromex.Multimedia.Interfaces;
    using Syromex.Multimedia.Native;

    public class MarshalBitmapData : MarshalByRefObject, IMarshalBitmapData
    {
        private const int HALFTONE = 4;  //拉伸模式：半色调

        public int Width
        {
            get;
            set;
        }

        public int Height
        {
            get;
            set;
        }

        public int Stride
        {
            get;
            set;
        }

        public int PixelFormat
        {
            get;
            set;
        }

        public int Reserved
        {
            get;
            set;
        }

        public byte[] Bits
        {
            get;
            set;
        }

        /// <summary>
        /// 将位图转换成位图数据实例
        /// </summary>
        /// <param name="bitmap">Bitmap</param>
        public static MarshalBitmapData FromBitmap(Bitmap bitmap)
        {
            MarshalBitmapData data = null;
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            PixelFormat format = bitmap.PixelFormat;
            // Any format other than 32bpp ARGB is converted by LockBits to 24bpp RGB, so only
            // these two formats ever reach Bits.
            if (format != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                format = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            }
            BitmapData bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, format);
            if (bitmapData != null)
            {
                data = new MarshalBitmapData();
                data.Width = bitmapData.Width;
                data.Height = bitmapData.Height;
                data.PixelFormat = (int)bitmapData.PixelFormat;
                data.Stride = bitmapData.Stride;
                data.Reserved = bitmapData.Reserved;
                // For example, a 100-pixel-wide 24bpp image has stride 300, so 50 rows need 15000
                // bytes.
                int bitsLength = Math.Abs(bitmapData.Stride) * bitmapData.Height;//注意,一个存在Bitmap中的画面实际的大小是 height*Math.Abs(stride)
                data.Bits = new byte[bitsLength];
                // The pixels are copied before UnlockBits, so Bits stays valid after the bitmap is
                // released.
                System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, data.Bits, 0, data.Bits.Length);
                bitmap.UnlockBits(bitmapData);
            }
            return data;
        }

        public static MarshalBitmapData FromDibImage(IDibImage dibImage)
        {
            MarshalBitmapData data = null;
            int width = dibImage.GetWidth();
            int height = dibImage.GetHeight();

            if (width > 0 && height > 0)
            {
                data = new MarshalBitmapData();
                data.Width = width;
                data.Height = height;
                data.PixelFormat = (int)MediaUtils.BitCountToPixelFormat(dibImage.GetBitCount());
                IntPtr pBitmapInfo = dibImage.GetBitmapInfo();
                BITMAPINFOHEADER bitInfo = new BITMAPINFOHEADER();
                bitInfo.biSize = Marshal.SizeOf(bitInfo);
                // Reads back the header that GetBitmapInfo has just marshalled, to learn the row
                // order.
                bitInfo = (BITMAPINFOHEADER)Marshal.PtrToStructure(pBitmapInfo, typeof(BITMAPINFOHEADER));
                data.Stride = dibImage.GetPitch();
                // A positive DIB height means bottom-up rows, so the stride is stored negative.
                // For example, a pitch of 300 with biHeight 50 gives Stride -300.
                if (bitInfo.biHeight > 0)
                {
                    data.Stride = -data.Stride;
                }
                data.Bits = new byte[dibImage.GetImageSize()];
                // GetBits may pin the source image's managed array, and that pin lasts until the
                // source is disposed.
                System.Runtime.InteropServices.Marshal.Copy(dibImage.GetBits(), data.Bits, 0, data.Bits.Length);

            }
            return data;
        }

        public DibImage ToDibImage()
        {
            // Bits is passed by reference, so the new DibImage shares this array rather than
            // copying it.
            return new DibImage(Width, Height, (PixelFormat)PixelFormat, Stride, Bits);
        }

        public static void Draw(IntPtr dc, IMarshalBitmapData bitmapData, RECT destRect)
        {
            if (OSUtils.IsWindows)
            {
                try
                {
                    HandleRef hdc = new HandleRef(null, dc);

                    int bitCount = MediaUtils.PixelFormatToBitCount((PixelFormat)bitmapData.PixelFormat);

                    BITMAPINFOHEADER bitmapInfo = new BITMAPINFOHEADER(bitmapData.Width, bitmapData.Height, bitCount);

                    // A positive stride means the top row comes first, so biHeight is negated,
                    // since a negative DIB height marks top-down rows for StretchDIBits.
                    if (bitmapData.Stride > 0)
                    {
                        bitmapInfo.biHeight = -bitmapInfo.biHeight;
                    }

                    NativeMethods.SetStretchBltMode(dc, HALFTONE);//设置图像的显示质量

                    NativeMethods.StretchDIBits(hdc, destRect.left, destRect.top, destRect.Width, destRect.Height,
                        0, 0, bitmapData.Width, bitmapData.Height, bitmapData.Bits,
                        ref bitmapInfo, Native.NativeMethods.DIB_RGB_COLORS, Native.NativeMethods.SRCCOPY);
                }
                catch (Exception ex)
                {
                    // Drawing errors are traced rather than rethrown, so a failed paint does not
                    // propagate to the caller.
                    System.Diagnostics.Trace.TraceError(ex.Message);
                }
            }
        }

        /// <summary>
        /// 将当前位图数据实例转换成可视的位图
        /// </summary>
        /// <returns>Bitmap</returns>
        public System.Drawing.Bitmap ToBitmap()
        {
            return ToBitmap(this);
        }

        public static DibImage ToDibImage(IMarshalBitmapData data)
        {
            // A null input yields null, and a non-null input shares its Bits array with the
            // result.
            if (data != null)
            {
                return new DibImage(data.Width, data.Height, (PixelFormat)data.PixelFormat, data.Stride, data.Bits);
            }
            return null;
        }

        /// <summary>
        /// 将位图数据实例转换成可视的位图
        /// <para>Warning: (data.Stride MUST &lt;= 0) Your data stride bitmap must not upend,you must to call ToBitmap first.</para>
        /// </summary>
        /// <param name="data">IMarshalBitmapData</param>
        /// <returns>Bitmap</returns>
        public static unsafe System.Drawing.Bitmap ToBitmap(IMarshalBitmapData data)
        {
            if (data != null)
            {
                Bitmap bmp;
                // Top-down data on Windows is copied row by row into a new bitmap. Everything
                // else is copied into a new bitmap below.
                if (ZALRELIN.Common.OSUtils.IsWindows && data.Stride > 0)
                {
                    fixed (byte* pBits = data.Bits)
                    {
                        bmp = new Bitmap(data.Width, Math.Abs(data.Height), (PixelFormat)data.PixelFormat);
                        BitmapData locked = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
                        for (int i = 0; i < bmp.Height; i++)
                        {
                            // Each row copies the smaller of the two strides, so neither buffer is
                            // overrun when the padded widths differ.
                            Marshal.Copy(data.Bits, i * data.Stride, locked.Scan0 + i * locked.Stride, Math.Min(data.Stride, locked.Stride));
                        }
                        bmp.UnlockBits(locked);
                    }
                }
                else
                {
                    bmp = new Bitmap(data.Width, Math.Abs(data.Height), (PixelFormat)data.PixelFormat);
                    BitmapData bitmapData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
                    if (bitmapData != null)
                    {
                        int h = bmp.Height;
                        int s = data.Stride;
                        int strideAbs = Math.Abs(s);

                        // With a negative stride the bottom row is stored first. Source rows are
                        // read forward and written from the last destination row upward. For
                        // example, with h 3 and strideAbs 300, source bytes 0-299 go to row 2,
                        // bytes 300-599 to row 1, and bytes 600-899 to row 0.
                        if (s < 0)
                        {
                            int index = 0;
                            byte* pStart = (byte*)bitmapData.Scan0 + (h - 1) * strideAbs;
                            for (int i = 0; i < h; i++)
                            {
                                System.Runtime.InteropServices.Marshal.Copy(data.Bits, index, (IntPtr)pStart, strideAbs);
                                index += strideAbs;
                                pStart -= strideAbs;
                            }
                        }
                        else
                        {
                            // Row order already matches, so the whole image goes over in one copy
                            // of strideAbs times h bytes.
                            System.Runtime.InteropServices.Marshal.Copy(data.Bits, 0, bitmapData.Scan0, strideAbs * h);
                        }

                        bmp.UnlockBits(bitmapData);
                    }

                }
                return bmp;
            }
            return null;
        }
    }
}
