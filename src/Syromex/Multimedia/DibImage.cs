/*
 * Holds an uncompressed device-independent bitmap as a BITMAPINFOHEADER built from width, height,
 * bit count and stride, plus pixels in one of two places: a managed byte array or an unmanaged
 * CoTaskMem block. GetBits returns a raw pointer in both cases, pinning the managed array on first
 * use. GetBitmapInfo marshals the header into a lazily allocated unmanaged block. Draw hands both
 * pointers to GDI StretchDIBits. Dispose frees both blocks and the pin, so no pointer from this
 * object may be used afterwards.
 */
namespace Syromex.Multimedia
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using ZALRELIN.Common;
    using Syromex.Multimedia.Native;
    using Marshal = System.Runtime.InteropServices.Marshal;

    public class DibImage : DisposableObject, Syromex.Multimedia.Interfaces.IDibImage
    {
        private const int HALFTONE = 4;  //拉伸模式：半色调

        private BITMAPINFOHEADER header;
        private PixelFormat pixelformat;

        private IntPtr lpbi;            //位图信息指针
        private IntPtr lpBits;          //位图像素数据指针

        private byte[] bitData = null;  //位图像素数据
        private GCHandle bitHandle;     //pins bitData while its address is handed out

        /// <summary>
        /// When ownedBits is true the pointer is adopted without a copy and later released by
        /// Dispose through FreeCoTaskMem, so it must come from the CoTaskMem allocator. When false,
        /// biSizeImage bytes are copied into a block this object owns.
        /// </summary>
        public DibImage(int width, int height, PixelFormat pixelFormat, int stride, IntPtr bits, bool ownedBits)
        {
            pixelformat = pixelFormat;
            int bitCount = MediaUtils.PixelFormatToBitCount(pixelFormat);
            header = new BITMAPINFOHEADER(width, height, bitCount, stride);
            if (ownedBits)
            {
                lpBits = bits;
            }
            else
            {
                int size = header.biSizeImage;
                // The block is allocated four bytes larger than the image size.
                lpBits = Marshal.AllocCoTaskMem(size + 4);
                System.ByteArrayHelper.Copy(bits, lpBits, size);
            }
        }

        /// <summary>
        /// Initial DibImage instance
        /// <para>Warning: (data.Stride MUST &lt;= 0) Your data stride bitmap must not upend,you must to call ToBitmap first.</para>
        /// </summary>
        public DibImage(int width, int height, PixelFormat pixelFormat, int stride, byte[] bits)
        {
            pixelformat = pixelFormat;
            int bitCount = MediaUtils.PixelFormatToBitCount(pixelFormat);
            header = new BITMAPINFOHEADER(width, height, bitCount, stride);
            // The caller's array is stored by reference, not copied, so later writes to it show
            // through this image.
            bitData = bits;
        }

        public DibImage(IMarshalBitmapData data)
            : this(data.Width, data.Height, (PixelFormat)data.PixelFormat, data.Stride, data.Bits)
        {
        }

        /// <summary>
        /// Locks the bitmap as 32bpp ARGB and copies the pixels out before unlocking, so the result
        /// does not depend on the bitmap afterwards. Returns null if LockBits returns null.
        /// </summary>
        public DibImage FromBitmap(Bitmap bitmap)
        {
            DibImage dibImage = null;
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            if (data != null)
            {
                dibImage = new DibImage(data.Width, data.Height, data.PixelFormat, data.Stride, data.Scan0, false);
                bitmap.UnlockBits(data);
            }
            return dibImage;
        }

        public Bitmap ToBitmap()
        {
            // The Bitmap constructor that takes a scan pointer wraps that memory without copying,
            // so the returned bitmap is valid only while this DibImage is undisposed. The signed
            // Stride is passed through as it is.
            return new Bitmap(Width, Math.Abs(Height), Stride, PixelFormat, GetBits());
        }

        /// <summary>
        /// May run from the finalizer, so it touches only its own unmanaged blocks and pin handle.
        /// The managed array is unpinned and released to the GC.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (lpbi != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lpbi);
                lpbi = IntPtr.Zero;
            }
            if (lpBits != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lpBits);
                lpBits = IntPtr.Zero;
            }
            if (bitHandle.IsAllocated)
            {
                bitHandle.Free();
            }
            // Dropping the reference after freeing the pin returns the array to the GC.
            bitData = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Does nothing off Windows or when either dimension is zero; otherwise stretches the whole
        /// source image into destRect.
        /// </summary>
        public static void Draw(IntPtr dc, Syromex.Multimedia.Interfaces.IDibImage dibImage, RECT destRect)
        {
            if (OSUtils.IsWindows)
            {
                int width = dibImage.GetWidth();
                int height = dibImage.GetHeight();

                if (width > 0 && height > 0)
                {
                    HandleRef hdc = new HandleRef(null, dc);
                    IntPtr pBitmapInfo = dibImage.GetBitmapInfo();

                    // HALFTONE gives smoother results when the image is scaled down.
                    NativeMethods.SetStretchBltMode(dc, HALFTONE);//设置图像的显示质量
                    NativeMethods.StretchDIBits(hdc, destRect.left, destRect.top, destRect.Width, destRect.Height, 0, 0, width, height, dibImage.GetBits(), pBitmapInfo, NativeMethods.DIB_RGB_COLORS, NativeMethods.SRCCOPY);
                }
            }
        }

        #region IDibImage Members

        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        public int Width
        {
            get { return header.biWidth; }
        }

        public int Height
        {
            // Takes the absolute value because a negative biHeight marks top-down row order, not a
            // negative size.
            get { return Math.Abs(header.biHeight); }
        }

        public PixelFormat PixelFormat
        {
            get { return pixelformat; }
        }

        public int GetWidth()
        {
            return header.biWidth;
        }

        public int GetHeight()
        {
            return Math.Abs(header.biHeight);
        }

        /// <summary>
        /// 获取位深
        /// </summary>
        public int GetBitCount()
        {
            return header.biBitCount;
        }

        /// <summary>
        /// 行宽，注意：行宽可能比画面宽度宽
        /// </summary>
        public int Stride
        {
            // Unlike GetPitch, this keeps the sign of biHeight. For example, biSizeImage 1200 with
            // biHeight -10 gives Stride -120, while GetPitch gives 120.
            get { return header.biSizeImage / header.biHeight; }
        }

        public int GetImageSize()
        {
            return header.biSizeImage;
        }

        public int GetPitch()
        {
            if (header.biHeight != 0)
            {
                // Row pitch is derived from the total image size. For example, 15000 bytes over 50
                // rows gives 300 bytes per row, which can be wider than width times bytes per
                // pixel.
                return header.biSizeImage / Math.Abs(header.biHeight);
            }
            return 0;
        }

        public IntPtr GetBitmapInfo()
        {
            if (lpbi == IntPtr.Zero)
            {
                // The block is allocated once, with eight spare bytes, and reused on every later
                // call until Dispose frees it.
                lpbi = Marshal.AllocCoTaskMem(Marshal.SizeOf(header) + 8);
            }
            // The header is rewritten on each call, so the returned pointer always reflects the
            // current header.
            Marshal.StructureToPtr(header, lpbi, true);
            return lpbi;
        }

        public IntPtr GetBits()
        {
            unsafe
            {
                if (bitData != null)
                {
                    // The array is pinned once and stays pinned until Dispose, so every address
                    // handed out remains valid for the object's lifetime.
                    if (!bitHandle.IsAllocated)
                    {
                        bitHandle = GCHandle.Alloc(bitData, GCHandleType.Pinned); // pin the input
                    }
                    return bitHandle.AddrOfPinnedObject();
                }
                return lpBits;
            }
        }

        public int GetHeaderSize()
        {
            return Marshal.SizeOf(header);
        }

        #endregion
    }
}
