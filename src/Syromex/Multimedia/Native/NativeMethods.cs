/*
 * Win32 GDI and kernel32 imports, plus helpers that draw a device-independent bitmap into a device
 * context. StretchDibImage hands a destination rectangle and a source rectangle in image pixels to
 * StretchDIBits. It always passes DIB_RGB_COLORS and SRCCOPY, so source pixels are copied
 * unchanged and scaled to fit.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Native
{
    public class NativeMethods
    {
        /// <summary>
        /// DIB_RGB_COLORS tells GDI that the bitmap's color table holds literal RGB values rather
        /// than palette indices.
        /// </summary>
        public const int DIB_RGB_COLORS = 0;
        public const int SRCCOPY = 0x00CC0020;

        public const int BLACKONWHITE = 1;
        public const int WHITEONBLACK = 2;
        public const int COLORONCOLOR = 3;
        public const int HALFTONE = 4;
        /// <summary>
        /// MAXSTRETCHBLTMODE equals HALFTONE, the highest of the four modes accepted by
        /// SetStretchBltMode.
        /// </summary>
        public const int MAXSTRETCHBLTMODE = 4;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern int GetCurrentThreadId();

        [DllImport("gdi32.dll", ExactSpelling = true)]
        public static extern int SetStretchBltMode(IntPtr DC, int StretchMode);

        [DllImport("gdi32.dll")]
        public static extern int StretchDIBits(
            System.Runtime.InteropServices.HandleRef hdc,
            int XDest,
            int YDest,
            int nDestWidth,
            int nDestHeight,
            int XSrc,
            int YSrc,
            int nSrcWidth,
            int nSrcHeight,
            IntPtr lpBits,
            IntPtr lpBitsInfo,
            int iUsage,
            int dwRop);

        [DllImport("gdi32.dll")]
        public static extern int StretchDIBits(System.Runtime.InteropServices.HandleRef hdc,
            int XDest,
            int YDest,
            int nDestWidth,
            int nDestHeight,
            int XSrc,
            int YSrc,
            int nSrcWidth,
            int nSrcHeight,
            byte[] lpBits,
            ref BITMAPINFOHEADER lpBitsInfo,
            int iUsage,
            int dwRop);

        /// <summary>
        /// Returns StretchDIBits' result: the number of scan lines copied, or 0 on failure.
        /// </summary>
        public static int StretchDibImage(System.Runtime.InteropServices.HandleRef hdc,Rectangle destRect,Rectangle srcRect, IDibImage dibImage)
        {
            return StretchDIBits(hdc, destRect.X, destRect.Y, destRect.Width, destRect.Height, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, dibImage.GetBits(), dibImage.GetBitmapInfo(), DIB_RGB_COLORS, SRCCOPY);
        }

        public static int StretchDibImage(System.Runtime.InteropServices.HandleRef hdc, Rectangle destRect, IDibImage dibImage)
        {
            // The source covers the whole image, so a 640x480 DIB drawn into a 320x240 destRect is
            // scaled to half size.
            Rectangle srcRect = new Rectangle(0, 0, dibImage.GetWidth(), dibImage.GetHeight());
            return StretchDIBits(hdc, destRect.X, destRect.Y, destRect.Width, destRect.Height, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, dibImage.GetBits(), dibImage.GetBitmapInfo(), DIB_RGB_COLORS, SRCCOPY);
        }
        
    }
}
