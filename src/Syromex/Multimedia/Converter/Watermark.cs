/*
 * Holds watermark settings and turns them into a native WatermarkParam. AssignTo first frees any
 * earlier unmanaged buffers. When the watermark is valid, it writes a BITMAPINFOHEADER and a copy
 * of the image bytes into CoTaskMem blocks this object owns, and points the param at them.
 * Otherwise it zeros the param's image pointers, opacity, rectangle and alignment. The blocks are
 * released on the next AssignTo or on Dispose, so a filled param must not be used after either.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ZALRELIN.Common;

namespace Syromex.Multimedia.Converter
{
    class Watermark : DisposableMarshalByRefObject, IWatermark
    {
        #region Privates

        /// <summary>
        /// Unmanaged header and pixel buffers handed out through AssignTo and owned by this object.
        /// </summary>
        IntPtr lpbi = System.IntPtr.Zero;
        IntPtr lpbits = System.IntPtr.Zero;

        #endregion

        #region Constructor

        public Watermark()
        {
            this.Bounds = new RECTF();
        }

        #endregion

        #region DisposableObject overrides

        protected override void Dispose(bool disposing)
        {
            DisposePointers();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Can run more than once: each pointer is freed only if nonzero and is then zeroed.
        /// </summary>
        private void DisposePointers()
        {
            if (lpbi != System.IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lpbi);
                lpbi = System.IntPtr.Zero;
            }
            if (lpbits != System.IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(lpbits);
                lpbits = System.IntPtr.Zero;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Because DisposePointers runs first, the zero checks below always allocate fresh blocks
        /// sized for the current image.
        /// </summary>
        public void AssignTo(ref WatermarkParam param)
        {
            DisposePointers();

            if (CheckValid())
            {
                param.Module = IntPtr.Zero;
                param.ID = string.Empty;

                param.Align = Align;
                param.Opacity = Opacity;

                int bpp = 0;
                // Maps the GDI+ pixel format to bits per pixel; for example, Format24bppRgb gives
                // 24. Any format not listed leaves bpp at 0.
                switch ((PixelFormat)Image.PixelFormat)
                {
                    case PixelFormat.Format32bppRgb:
                    case PixelFormat.Format32bppPArgb:
                    case PixelFormat.Format32bppArgb:
                        bpp = 32;
                        break;
                    case PixelFormat.Format24bppRgb:
                        bpp = 24;
                        break;
                    case PixelFormat.Format16bppRgb555:
                    case PixelFormat.Format16bppRgb565:
                    case PixelFormat.Format16bppArgb1555:
                    case PixelFormat.Format16bppGrayScale:
                        bpp = 16;
                        break;
                    case PixelFormat.Format8bppIndexed:
                        bpp = 8;
                        break;
                    case PixelFormat.Format4bppIndexed:
                        bpp = 4;
                        break;
                    case PixelFormat.Format1bppIndexed:
                        bpp = 1;
                        break;
                }
                BITMAPINFOHEADER bi = new BITMAPINFOHEADER(Image.Width, Image.Height, bpp);
                if (lpbi == IntPtr.Zero)
                {
                    lpbi = Marshal.AllocCoTaskMem(Marshal.SizeOf(bi));
                }

                Marshal.StructureToPtr(bi, lpbi, true);
                param.lpbi = lpbi;

                // lpBits starts cleared and is set only when there are pixel bytes; lpbi is always
                // set.
                param.lpBits = IntPtr.Zero;
                // Null or empty Bits leaves lpBits at zero.
                if (Image.Bits != null && Image.Bits.Length != 0)
                {
                    if (lpbits == IntPtr.Zero)
                    {
                        lpbits = Marshal.AllocCoTaskMem(Image.Bits.Length);
                    }
                    // Copies all of Bits into a buffer sized to Bits.Length.
                    Marshal.Copy(Image.Bits, 0, lpbits, Image.Bits.Length);
                    param.lpBits = lpbits;
                }
            }
            else
            {
                param.lpbi = IntPtr.Zero;
                param.lpBits = IntPtr.Zero;
                param.Opacity = 0;
                param.Rect = new tagRECT();
                param.Align = (WatermarkAlign)0;
            }
        }

        /// <summary>
        /// Requires an image with positive width and height and an opacity above zero; alignment,
        /// bounds and times are not checked.
        /// </summary>
        public bool CheckValid()
        {
            return Image != null && Image.Width > 0 && Image.Height > 0 && Opacity > 0;
        }
        #endregion

        #region IWatermark Members

        public IMarshalBitmapData Image
        {
            get;
            set;
        }

        public WatermarkAlign Align
        {
            get;
            set;
        }

        public RECTF Bounds
        {
            get;
            set;
        }

        public int Opacity
        {
            get;
            set;
        }

        public long StartTime
        {
            get;
            set;
        }

        public long Duration
        {
            get;
            set;
        }

        #endregion

    }
}
