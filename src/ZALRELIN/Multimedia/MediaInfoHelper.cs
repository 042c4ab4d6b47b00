/*
 * Inspects media files. CheckIsProtectedMedia reads the file's meta tags and treats a purchase
 * date as the sign of protected content. The main GetMediaInfo buffers the file, reads tags and
 * embedded artwork, then asks a media info object from RemoteMediaInfoHelper for stream details
 * and, for video, a JPEG thumbnail. GetThumbnail and the shorter GetMediaInfo call it and keep
 * only the part they need. Errors during the analysis are logged and show up as null results.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Syromex.COM;
using Syromex.Multimedia;
using Syromex.Multimedia.MediaInfo;
using Syromex.Multimedia.MetaTags;
using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Multimedia;
using Syromex.Remoting;
using MetaTags = Syromex.Multimedia.MetaTags;


namespace ZALRELIN.Multimedia
{
    /// <summary>
    /// 用于从媒体信息中
    /// </summary>
    public static class MediaInfoHelper
    {
        #region IsProtectedMedia
        /// <summary>
        /// 判断是否是已授权的
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool CheckIsProtectedMedia(string filePath)
        {
            // Wraps the path in a file provider and checks it like any other source.
            return CheckIsProtectedMedia(FileProvider.FromFile(filePath));
        }
        /// <summary>
        /// 判断是否是已授权的
        /// </summary>
        /// <param name="fileSource"></param>
        /// <returns></returns>
        public static bool CheckIsProtectedMedia(IFileProvider fileSource)
        {
            // Empty files are reported unprotected without being opened; a parse error is logged
            // and also gives false.
            if (fileSource.Length > 0)
            {
                try
                {
                    MetaTags.AbstractMetaFile metaFile = MetaTags.AbstractMetaFile.Create(new FileAbstractionProvider(fileSource));
                    MetaTag tag = metaFile.GetTag(metaFile.TagTypes);
                    if (tag != null)
                    {
                        // Only a tag whose purchase date differs from the default DateTime counts
                        // as protected.
                        if (tag.PurchaseDate != default(DateTime))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Check Protected Error:", ex);
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Returns true when either embedded artwork or a video frame was obtained; the media info
        /// found along the way is discarded.
        /// </summary>
        public static bool GetThumbnail(IAsyncTaskExecution parentTask,
            IFileProvider fileProvider, 
            Size thumbnailResolution, 
            out byte[] thumbnail)
        {
            IMediaFileInfo fileInfo;
            MediaType type;
            GetMediaInfo(parentTask, fileProvider, thumbnailResolution, out fileInfo, out thumbnail, out type);
            return thumbnail != null;
        }



        /// <summary>
        /// 获得媒体信息
        /// </summary>
        /// <param name="fileProvider"></param>
        /// <returns></returns>
        public static bool GetMediaInfo(
            IAsyncTaskExecution parentTask,
            IFileProvider fileProvider,
            out IMediaFileInfo mediaFileInfo,
            out MediaType mediaType)
        {
            byte[] thumbnail;
            // Size.Empty skips the video frame; any artwork read is dropped.
            GetMediaInfo(parentTask, fileProvider, Size.Empty, out mediaFileInfo, out thumbnail, out mediaType);
            return mediaFileInfo != null;
        }
        /// <summary>
        /// 获取媒体信息
        /// </summary>
        /// <param name="parentTask"></param>
        /// <param name="fileProvider"></param>
        /// <param name="thumbnailResolution"></param>
        /// <param name="mediaFileInfo"></param>
        /// <param name="thumbnail"></param>
        /// <param name="mediaType"></param>
        /// <returns></returns>
        public static bool GetMediaInfo(IAsyncTaskExecution parentTask, 
            IFileProvider fileProvider,
            Size thumbnailResolution,
            out IMediaFileInfo mediaFileInfo,
            out byte[] thumbnail,
            out MediaType mediaType)
        {
            // Outputs start empty so every early return leaves them defined.
            mediaType = MediaType.None;
            mediaFileInfo = null;
            thumbnail = null;
            // The buffered stream is shared by the tag parser and the media info object, so its
            // start position is saved and restored before each use and in finally.
            using (Stream reader = FullBufferedStream.Buffered(fileProvider.OpenRead(FileOptions.RandomAccess)))
            {
                string fileName = IFileProviderHelper.GetFileName(fileProvider);
                long saveOffset = reader.Position;
                MetaTags.AbstractMetaFile tagFile = null;
                // A file without readable tags is not fatal: the exception is logged and analysis
                // continues without tag types or artwork.
                try
                {
                    //音频TAG
                    tagFile = MetaTags.StreamMetaFile.Create(fileName, reader);
                    thumbnail = GetArtwork(tagFile, fileName);
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }
                // Cancellation returns false; mediaFileInfo is still null at this point.
                if (parentTask != null && parentTask.IsCancelled)
                {
                    return false;
                }
                if (tagFile != null)
                {
                    // Tag media flags are mapped one by one; the Picture flag is recorded as
                    // HD_Video.
                    if ((tagFile.Properties.MediaTypes & MediaTypes.Video) == MediaTypes.Video)
                    {
                        mediaType |= MediaType.Video;
                    }
                    if ((tagFile.Properties.MediaTypes & MediaTypes.Audio) == MediaTypes.Audio)
                    {
                        mediaType |= MediaType.Audio;
                    }
                    if ((tagFile.Properties.MediaTypes & MediaTypes.Photo) == MediaTypes.Photo)
                    {
                        mediaType |= MediaType.Image;
                    }
                    if ((tagFile.Properties.MediaTypes & MediaTypes.Picture) == MediaTypes.Picture)
                    {
                        mediaType |= MediaType.HD_Video;
                    }
                }

                reader.Position = saveOffset;
                // Defaults to Local, so an object that exposes no registration info is also
                // released in finally.
                ComRegistrationConnectionType connectionType = ComRegistrationConnectionType.Local;
                IRemoteMediaInfo info = null;
                try
                {
                    info = RemoteMediaInfoHelper.CreateInstance();

                    IComObjectRegistration registration = info as IComObjectRegistration;
                    if (registration != null)
                    {
                        connectionType = registration.ConnectionType;
                    }



                    IFileProvider media = new StreamProvider(reader, fileName, false);

                    IComObjectAlive alive = info as IComObjectAlive;
                    alive.IsAlive();
                    IMediaFileInfo mediaInfo = info.GetMediaInfo(fileName, media, FILE_TYPE.FILE_UNKNOWN, DEC_MODEL.AUTO_DEC_MODEL);
                    if (mediaInfo != null)
                    {
                        // A COM or remoting result is wrapped in a MediaFileInfo and the original
                        // is released.
                        if (Marshal.IsComObject(mediaInfo) || RemotingHelper.IsRemotingObject(mediaInfo))
                        {
                            //在远程环境下，开启DisconnectedObject
                            mediaFileInfo = new MediaFileInfo(mediaInfo);
                            COMHelper.DisposeComObject(mediaInfo);
                        }
                        else
                        {
                            mediaFileInfo = mediaInfo;
                        }
                        // A default video stream replaces the tag-derived type with plain Video,
                        // dropping any other flags.
                        if (mediaFileInfo.DefaultVideoStream != null)
                        {
                            mediaType = MediaType.Video;
                        }
                    }
                    // A cancel here returns false even though mediaFileInfo may already be set.
                    if (parentTask != null && parentTask.IsCancelled)
                    {
                        return false;
                    }
                    if (mediaFileInfo != null)
                    {
                        // A frame is grabbed only when the type is exactly Video or Video plus
                        // Audio and a size was given; it is encoded as JPEG and replaces any
                        // artwork thumbnail.
                        if (mediaType == MediaType.Video || mediaType == (MediaType.Video | MediaType.Audio))
                        {
                            if (!thumbnailResolution.IsEmpty)
                            {
                                reader.Position = saveOffset;
                                media = new StreamProvider(reader, false, fileName);
                                double thumbTimeStamp = 0;
                                IMarshalBitmapData bitmapData = info.GetThumbnail(fileName, media, thumbnailResolution.Width, thumbnailResolution.Height, DEC_MODEL.AUTO_DEC_MODEL, ref thumbTimeStamp);
                                if (bitmapData != null)
                                {
                                    using (Image image = MarshalBitmapData.ToBitmap(bitmapData))
                                    {
                                        thumbnail = ImageUtils.GetImageData(image, ImageFormat.Jpeg);
                                    }
                                    RemotingHelper.DisposeRemotingObject(bitmapData);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.Write("Get MediaInfo Error", ex);
                }
                finally
                {
                    // Rewinds the stream and releases the info object only in local mode, then
                    // disposes the tag file.
                    reader.Position = saveOffset;
                    if (info != null && connectionType == ComRegistrationConnectionType.Local)
                    {
                        //对于本地模式，释放创建的进程
                        RemotingHelper.DisposeRemotingObject(info);
                    }
                    if (tagFile != null)
                    {
                        tagFile.Dispose();
                    }
                }
            }
            // Success means media info was obtained; a thumbnail alone does not count.
            return mediaFileInfo != null;
        }
        /// <summary>
        /// Returns the bytes of the first embedded picture, or null when there is no tag file, no
        /// picture or empty data.
        /// </summary>
        private static byte[] GetArtwork(MetaTags.AbstractMetaFile tagFile, string name)
        {
            byte[] thumbnail = null;
            if (tagFile != null && tagFile.Tag.Pictures.Length > 0)
            {
                byte[] data = tagFile.Tag.Pictures[0].Data.Data;
                if (data != null && data.Length > 0)
                {
                    thumbnail = data;
                }
            }
            return thumbnail;
        }
    }
}
