/*
 * Produces preview frames from a video source on demand, gated by a flag that callers raise with
 * EnterSafe and lower with LeaveSafe. Init wraps a source in a VideoPreview and disposes any
 * earlier one. GetImage waits up to about 100 ms for the flag, then marks a grab in progress under
 * safeLock. It pulls one frame and returns it scaled to the requested size, or at its own size.
 * LeaveSafe takes the same lock and spins until any grab in progress has finished, so once it
 * returns no frame is being fetched.
 */
using System;
using System.Drawing;

using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
    class ConverterPreview : ZALRELIN.Common.DisposableMarshalByRefObject, IConverterPreview
    {
        private VideoPreview videoPreview;
        /// <summary>
        /// Volatile because GetImage polls it outside the lock while another thread may change it.
        /// </summary>
        private volatile bool safe;
        /// <summary>
        /// True only from the locked check in GetImage until its finally block; LeaveSafe waits on
        /// it.
        /// </summary>
        private bool getingImage;
        private readonly object safeLock = new object();

        public ConverterPreview()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (videoPreview != null)
            {
                videoPreview.Dispose();
                videoPreview = null;
            }
            base.Dispose(disposing);
        }

        public void EnterSafe()
        {
            safe = true;
        }

        /// <summary>
        /// Holds safeLock while waiting, so no new grab can begin, since GetImage re-checks the
        /// flag under the same lock. After this, GetImage calls time out and return null until
        /// EnterSafe runs again.
        /// </summary>
        public void LeaveSafe()
        {
            lock (safeLock)
            {
                while (getingImage)
                {
                    System.Threading.Thread.Sleep(1);
                }
                safe = false;
            }
        }

        public IVideoSource Source
        {
            get { return videoPreview; }
        }

        /// <summary>
        /// Any earlier preview is disposed before being replaced.
        /// </summary>
        public void Init(IVideoSource videoSource)
        {
            if (videoPreview != null)
            {
                videoPreview.Dispose();
            }
            videoPreview = new VideoPreview(videoSource);
        }

        /// <summary>
        /// Fetches one frame and discards it; does nothing before Init.
        /// </summary>
        public void PrepareFirstImage()
        {
            if (videoPreview != null)
            {
                videoPreview.GetFrame();
            }
        }

        /// <summary>
        /// Returns null if there is no preview, if the flag stays down past the wait, or if the
        /// frame is missing or has zero size. A width or height of zero or less returns the frame
        /// at its own size.
        /// </summary>
        public IMarshalBitmapData GetImage(int width, int height)
        {
            IMarshalBitmapData marshalBitmapData = null;

            if (videoPreview == null)
            {
                return marshalBitmapData;
            }

            // waiting 100ms for safe
            int ticks = Environment.TickCount;
            while (!safe)
            {
                System.Threading.Thread.Sleep(1);
                // Elapsed milliseconds since entry; once past 100 the call gives up with null.
                if (Environment.TickCount - ticks > 100)
                {
                    return marshalBitmapData;
                }
            }

            bool grab;
            lock (safeLock)
            {
                // Re-reads the flag under the lock because LeaveSafe may have lowered it after the
                // polling loop saw it raised.
                grab = safe;
                if (grab)
                {
                    getingImage = true;
                }
            }
            if (grab)
            {
                try
                {
                    Interfaces.IDibImage dibImage = videoPreview.GetFrame();
                    if (dibImage != null && dibImage.GetWidth() > 0 && dibImage.GetHeight() > 0)
                    {
                        if (width > 0 && height > 0)
                        {
                            marshalBitmapData = ResizeTo(dibImage, width, height);
                        }
                        else
                        {
                            marshalBitmapData = MarshalBitmapData.FromDibImage(dibImage);
                        }
                    }
                }
                finally
                {
                    // Cleared even if GetFrame or resizing throws; otherwise LeaveSafe would spin
                    // forever.
                    getingImage = false;
                }
            }
            return marshalBitmapData;
        }

        /// <summary>
        /// Outside Mono, draws the frame stretched into a new 24-bit bitmap of the target size
        /// through a GDI device context, then marshals that bitmap. Under Mono the frame is
        /// returned at its own size. Drawing errors are swallowed, so the bitmap may come back
        /// blank.
        /// </summary>
        private IMarshalBitmapData ResizeTo(Interfaces.IDibImage dibImage, int width, int height)
        {
            MarshalBitmapData marshalBitmapData = null;
            if (!ZALRELIN.Common.OSUtils.IsMonoCS)
            {
                using (Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                {
                    System.Drawing.Graphics dc = null;
                    try
                    {
                        dc = Graphics.FromImage(bitmap);
                        IntPtr hdc = dc.GetHdc();
                        RECT rect = new RECT(0, 0, width, height);
                        DibImage.Draw(hdc, dibImage, rect);
                    }
                    catch
                    { 
                    }

                    // Releases the device context from GetHdc before the bitmap's pixels are
                    // copied out below.
                    dc.ReleaseHdc();
                    dc.Dispose();
                    marshalBitmapData = MarshalBitmapData.FromBitmap(bitmap);
                }
            }
            else
            {
                marshalBitmapData = MarshalBitmapData.FromDibImage(dibImage);
            }
            return marshalBitmapData;
        }


    }
}
