using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Security.Permissions;
using Syromex.COM;
using Syromex.Multimedia.Interfaces;
using ZALRELIN.Common;
namespace Syromex.Multimedia
{
    // <summary>
    // A media decoder object
    // This is a wrapper around <see cref="IPlayMediaDecoder"/>.
    // <remarks>
    // This class is NOT thread safe. It must always be called on the same thread.
    // </remarks>
    // </summary>
    // <seealso cref="MediaDecodeManager"/>
    public class MediaDecoder : DisposableObject, IMediaSource, IVideoSource, IAudioSource
    {
        /// <summary>
        /// Native decoder, released in Dispose. After that, both stream getters return null.
        /// </summary>
        private IPlayMediaDecoder mediaDecoder;

        // <summary>
        // Initializes a new instance of the MediaDecoder class with specified filename.
        // </summary>
        // <param name="mediaPath">Media file name or URL</param>
        // <param name="fileType">The media file type</param>
        // <param name="videoDecParam">Video decode parameters. If this value is null, the file will cannot be decoded.</param>
        // <param name="audioDecParam">Audio decode parameters. If this value is null, the file will cannot be decoded.</param>
        // <param name="mode">
        //  the media file open mode(local, network, 3gp stream, private stream)
        // </param>
        public MediaDecoder(string mediaPath,
            FILE_TYPE fileType, DecParam videoDecParam, DecParam audioDecParam, DEC_MODEL mode)
        {
            mediaDecoder = MediaDecodeManager.CreateMediaDecoder( mediaPath,  fileType, videoDecParam,  audioDecParam,  mode);
        }

        // <summary>
        // Initializes a new instance of the MediaDecoder class with specified stream.
        // </summary>
        // <param name="stream">the stream to decode</param>
        // <param name="mediaPath">Media file name or URL</param>
        // <param name="fileType">The media file type</param>
        // <param name="videoDecParam">Video decode parameters. If this value is null, the file will cannot be decoded.</param>
        // <param name="audioDecParam">Audio decode parameters. If this value is null, the file will cannot be decoded.</param>
        // <param name="mode">
        //  the media file open mode(local, network, 3gp stream, private stream)
        // </param>
        public MediaDecoder(IStream stream, string mediaPath,
            FILE_TYPE fileType, DecParam videoDecParam, DecParam audioDecParam, DEC_MODEL mode)
        {
            // The stream is wrapped in a provider so the decoder can read from it instead of from
            // a path.
            mediaDecoder = MediaDecodeManager.CreateMediaDecoder(mediaPath, new ComIStreamProvider(stream, mediaPath, true),  fileType, videoDecParam,  audioDecParam,  mode);
        }

        // <summary>
        // Initializes a new instance of the MediaDecoder class with specified COM Provider.
        // </summary>
        // <param name="source">the Com file provider. can be null. if null, use the path</param>
        // <param name="mediaPath">Media file name or URL</param>
        // <param name="fileType">The media file type</param>
        // <param name="videoDecParam">Video decode parameters. If this value is null, the file will cannot be decoded.</param>
        // <param name="audioDecParam">Audio decode parameters. If this value is null, the file will cannot be decoded.</param>
        // <param name="mode">
        //  the media file open mode(local, network, 3gp stream, private stream)
        // </param>
        public MediaDecoder(string mediaPath, IComFileProvider source,
            FILE_TYPE fileType, DecParam videoDecParam, DecParam audioDecParam, DEC_MODEL mode)
        {
            mediaDecoder = MediaDecodeManager.CreateMediaDecoder(mediaPath, source, fileType, videoDecParam, audioDecParam, mode);
        }
        // <summary>
        // Initializes a new instance of the MediaDecoder class with specified COM Provider.
        // </summary>
        // <param name="source">the Com file provider. can be null. if null, use the path</param>
        // <param name="mediaPath">Media file name or URL</param>
        // <param name="mode">
        //  the media file open mode(local, network, 3gp stream, private stream)
        // </param>
        public MediaDecoder(string mediaPath, IComFileProvider source,
            DEC_MODEL mode)
            : this(mediaPath, source, FILE_TYPE.MEDIA_FILE,
            null, null, mode)
        {
        }

        // <summary>
        // Initializes a new instance of the MediaDecoder class with specified file name.
        // </summary>
        // <param name="mediaPath">Media file name or URL</param>
        // <param name="mode">
        //  the media file open mode(local, network, 3gp stream, private stream)
        // </param>
        public MediaDecoder(string mediaPath, DEC_MODEL mode)
            : this(mediaPath, FILE_TYPE.MEDIA_FILE, null, null, mode)
        {
        }

        protected override void Dispose(bool disposing)
        {
            IPlayMediaDecoder tmp = this.mediaDecoder;
            if (tmp != null)
            {
                this.mediaDecoder = null;
                Marshal.ReleaseComObject(tmp);
            }

            base.Dispose(disposing);
        }

        // <summary>
        // Gets current object's video IMediaStream
        // </summary>
        public IMediaStream VideoStream
        {
            get
            {
                IMediaStream stream;
                // Returns null when the decoder is gone or the native call returns anything other
                // than NOERROR.
                if (this.mediaDecoder != null &&
                    this.mediaDecoder.GetVideoStream(out stream) == (int)ResCode.NOERROR)
                {
                    return stream;
                }
                return null;
            }
        }

        // <summary>
        // Gets current object's audio IMediaStream
        // </summary>
        public IMediaStream AudioStream
        {
            get
            {
                IMediaStream stream;
                if (this.mediaDecoder != null &&
                    this.mediaDecoder.GetAudioStream(out stream) == (int)ResCode.NOERROR)
                {
                    return stream;
                }
                return null;
            }
        }

        // <summary>
        // Gets native handle
        // </summary>
        public IPlayMediaDecoder Handle
        {
            get { return this.mediaDecoder; }
        }
    }

    /// <summary>
    /// Owns one native decode manager pointer shared by every caller. Each call gets its own
    /// wrapper and releases it, while the pointer stays until DisposeCurrentThreadedDecMgr.
    /// </summary>
    public static class MediaDecodeManager
    {
        static IntPtr decmgr;

        static MediaDecodeManager()
        {
        }

        public static void DisposeCurrentThreadedDecMgr()
        {
            // Clearing the pointer makes the next CreateDecMgr build a new manager.
            if (decmgr != IntPtr.Zero)
            {
                Marshal.Release(decmgr);
                decmgr = IntPtr.Zero;
            }
        }

        static IPlayDecMgr CreateDecMgr()
        {
            if (decmgr == IntPtr.Zero)
            {
                int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CPlayDecMgr, null, (uint)CLSCTX.CLSCTX_INPROC_SERVER, mmids.IID_IPlayDecMgr, out decmgr);

                if (hr != (int)ResCode.NOERROR)
                {
                    // A failed creation throws here, so callers never get a wrapper without a
                    // manager.
                    Marshal.ThrowExceptionForHR(hr);
                }
            }
            // A new wrapper is made on each call. Callers must release it, as every method below
            // does in turn.
            return (IPlayDecMgr)COMHelper.SafeGetObjectForIUnknown(decmgr);
        }

        // <summary>
        // Create instance of the IPlayMediaDecoder
        // </summary>
        public static IPlayMediaDecoder CreateMediaDecoder(string mediaPath,
                                                            FILE_TYPE fileType,
                                                            DecParam videoDecParam,
                                                            DecParam audioDecParam,
                                                            DEC_MODEL mode)
        {
            return CreateMediaDecoder(mediaPath, null, fileType, videoDecParam, audioDecParam, mode);
        }

        // <summary>
        // Create instance of the IPlayMediaDecoder
        // </summary>
        public static IPlayMediaDecoder CreateMediaDecoder(string mediaPath,
                                                            IComFileProvider pSource,
                                                            FILE_TYPE fileType,
                                                            DecParam videoDecParam,
                                                            DecParam audioDecParam,
                                                            DEC_MODEL mode)
        {
            IPlayDecMgr decMgr = CreateDecMgr();

            IntPtr iunk = IntPtr.Zero;
            // Worked out before the provider is used. The provider is disposed at the end only if
            // it is a COM object and the last reference was released.
            bool isCallWay = pSource != null && Marshal.IsComObject(pSource);
            try
            {
                if (pSource != null)
                {
                    // Holds the provider alive for the native calls, and is released in finally.
                    iunk = Marshal.GetIUnknownForObject(pSource);
                }

                // If either decode parameter is missing, both are filled from a fast probe of the
                // media. If the probe returns nothing, the given values are passed unchanged.
                if (videoDecParam == null || audioDecParam == null)
                {
                    IMediaInfo mediaInfo = decMgr.FastGetMediaInfo(mediaPath, pSource, mode);
                    if (mediaInfo != null)
                    {
                        MediaFileInfo mediaFileInfo = new MediaFileInfo(mediaInfo);
                        mediaFileInfo.GetDecodeParam(ref videoDecParam, ref audioDecParam);
                        Marshal.FinalReleaseComObject(mediaInfo);
                    }
                }

                return decMgr.CreateMediaDecoder(mediaPath, pSource, videoDecParam, audioDecParam, mode);
            }
            finally
            {
                if (pSource != null)
                {
                    if (iunk != IntPtr.Zero)
                    {
                        long remained = Marshal.Release(iunk);
                        if (remained <= 0 && isCallWay)
                        {
                            COMHelper.DisposeComObject(pSource);
                        }
                    }

                }
                // Releases only this call's wrapper. The shared pointer stays alive.
                Marshal.ReleaseComObject(decMgr);
            }
        }

        // <summary>
        // Get media information
        // </summary>
        public static IMediaInfo GetMediaInfo(string mediaPath,
                                                FILE_TYPE fileType,
                                                DEC_MODEL decModel)
        {
            return GetMediaInfo(mediaPath, null, fileType, decModel);
        }

        // <summary>
        // Get media information
        // </summary>
        public static IMediaInfo GetMediaInfo(IStream stream,
            string mediaPath,
            FILE_TYPE fileType,
            DEC_MODEL decModel)
        {
            return GetMediaInfo(mediaPath, new ComIStreamProvider(stream, mediaPath, true), fileType, decModel);
        }

        // <summary>
        // Get media information
        // </summary>
        public static IMediaInfo GetMediaInfo(string mediaPath,
                                                IComFileProvider pSource,
                                                FILE_TYPE fileType,
                                                DEC_MODEL decModel)
        {
            IPlayDecMgr decMgr = CreateDecMgr();

            if (OSUtils.IsMonoCS)
            {
                if (pSource != null && !Marshal.IsComObject(pSource))
                {
                    IntPtr iunk = Marshal.GetIUnknownForObject(pSource);
                }
            }

            IMediaInfo mediaInfo = decMgr.GetMediaInfo(mediaPath, pSource, decModel);
            Marshal.ReleaseComObject(decMgr);
            return mediaInfo;
        }


        public static IMarshalBitmapData GetThumbnail(string mediaPath,
                                                        DecParam videoDecParam,
                                                        DEC_MODEL mode, double pickTime,
                                                        bool removeBlackPicture)
        {
            return GetThumbnail(mediaPath, null, videoDecParam, mode, pickTime, removeBlackPicture);
        }

        public static IMarshalBitmapData GetThumbnail(string mediaPath,
                                                            IComFileProvider pSource,
                                                            DecParam videoDecParam,
                                                            DEC_MODEL mode, double pickTime,
                                                            bool removeBlackPicture)
        {
            IPlayDecMgr decMgr = CreateDecMgr();
            IntPtr iunk = IntPtr.Zero;
            try
            {
                if (pSource != null)
                {
                    iunk = Marshal.GetIUnknownForObject(pSource);
                }

                // Without video parameters, the media is probed first. Media with no default video
                // stream returns null instead of a thumbnail.
                if (videoDecParam == null)
                {
                    IMediaInfo mediaInfo = decMgr.FastGetMediaInfo(mediaPath, pSource, mode);
                    if (mediaInfo != null)
                    {
                        MediaFileInfo mediaFileInfo = new MediaFileInfo(mediaInfo);
                        DecParam audioParam = new DecParam();

                        mediaFileInfo.GetDecodeParam(ref videoDecParam, ref audioParam);
                        Marshal.FinalReleaseComObject(mediaInfo);

                        if (mediaFileInfo.DefaultVideoStream == null)
                        {
                            return null;
                        }
                    }


                }

                return MarshalBitmapData.FromDibImage(decMgr.GetThumbnail(mediaPath,
                                                        pSource,
                                                        videoDecParam,
                                                        mode,
                                                        pickTime, removeBlackPicture));
            }
            finally
            {
                if (pSource != null)
                {
                    if (iunk != IntPtr.Zero)
                    {
                        long remains = Marshal.Release(iunk);
                        // Unlike CreateMediaDecoder, the provider here is disposed when the count
                        // reaches zero, whether or not it is a COM object.
                        if (remains <= 0)
                        {
                            COMHelper.DisposeComObject(pSource);
                        }
                    }

                }
                Marshal.ReleaseComObject(decMgr);
            }
        }
    }
}
