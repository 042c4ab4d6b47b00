/*
 * Wraps the iTunesSD COM interface in static helpers that create the object through IOSFactory,
 * load it from a file, add or remove entries by device path and write the result to a stream. Each
 * helper turns the native integer status into a bool, with 0 meaning success. ParseSD creates and
 * loads the object that the other helpers take as a parameter, so that object carries all state
 * between calls.
 */
using System;
using System.IO;
using System.Diagnostics;

using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.COM
{
    internal static class iTunesSDHelper
    {
        /// <summary>
        /// 创建一个iTunesSD的com对象
        /// </summary>
        public static iTunesSD CreateiTunesSD()
        {
            // The as cast gives null instead of throwing if the created object does not implement
            // iTunesSD.
            return IOSFactory.CreateObject(typeof(iTunesSD)) as iTunesSD;
        }

        
        /// <summary>
        /// 从iTunesSD中删除媒体
        /// </summary>
        public static bool DelMediaFromiTunesSD(iTunesSD itunesSD, Media media)
        {
            string strMediaPath = string.Empty;
            // Prefixes a slash when it is missing, e.g. "Music/a.mp3" becomes "/Music/a.mp3"; a
            // path already starting with "/" is kept, and a null Path throws here.
            if (media.Path.StartsWith("/"))
            {
                strMediaPath = media.Path;
            }
            else
            {
                strMediaPath = "/";
                strMediaPath += media.Path;
            }

            return itunesSD.DelMediaToSD(strMediaPath) == 0;
        }

        /// <summary>
        /// 解析iTunesSD
        /// </summary>
        /// <param name="iTunesSDPath"></param>
        /// <param name="itunesSD"></param>
        /// <returns>true:成功，false:失败</returns>
        public static bool ParseSD(string iTunesSDPath, out iTunesSD itunesSD)
        {
            bool bRet = true;
            itunesSD = null;
            try
            {
                // The object is created before the file is opened, so if opening or reading fails,
                // the out parameter still holds an unparsed object while the result is false.
                itunesSD = CreateiTunesSD();
                using (Stream stream = new FileStream(iTunesSDPath, FileMode.Open))
                {
                    Loger.WriteLine("Start read m_striTunesSDPath", LogLevel.Debug);
                    long length = stream.Length;
                    byte[] buffer = new byte[length];
                    stream.Read(buffer, 0, buffer.Length);
                    Loger.WriteLine("End read m_striTunesSDPath， SD length is : " + length.ToString(), LogLevel.Debug);
                    int iRet = itunesSD.ParseSD(buffer, length);
                    Loger.WriteLine("End read ParseSD", LogLevel.Info);

                    if (iRet != 0)
                    {
                        bRet = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ParseSD() error is :" + ex.Message, LogLevel.Debug);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// 将歌曲添加进ItunesSD，该方法被AddMedia()调用
        /// </summary>
        /// <param name="mediaPath">歌曲路径</param>
        /// <returns>成功true,失败false</returns>
        public static bool AddMediaToiTunesSD(iTunesSD itunesSD, string mediaPath)
        {
            // Same slash prefixing as DelMediaFromiTunesSD, applied to the raw path string.
            string strMediaPath = string.Empty;
            if (mediaPath.StartsWith("/"))
            {
                strMediaPath = mediaPath;
            }
            else
            {
                strMediaPath = "/";
                strMediaPath += mediaPath;
            }

            return itunesSD.AddMediaToSD(strMediaPath) == 0;

        }

        public static bool AddMediaToiTunesSD(iTunesSD itunesSD, Media media)
        {
            string strMediaPath = string.Empty;
            if (media.Path.StartsWith("/"))
            {
                strMediaPath = media.Path;
            }
            else
            {
                strMediaPath = "/";
                strMediaPath += media.Path;
            }

            return itunesSD.AddMediaToSD(strMediaPath) == 0;
        }

        public static bool WriteiTunesSD(iTunesSD itunesSD, Stream stream)
        {
            long size;
            // Two steps: the native side first reports the serialized size, then fills a managed
            // buffer of exactly that size.
            if (itunesSD.WriteiTunesSDSize(out size) != 0)
            {
                return false;
            }
            byte[] data = new byte[size];
            if (itunesSD.WriteiTunesSD(data, size) != 0)
            {
                return false;
            }

            // A zero size returns false with nothing written, even though both native calls
            // succeeded; the stream's position and disposal stay with the caller.
            if (data.Length != 0)
            {
                stream.Write(data, 0, (int)size);
                return true;
            }
            return false;
        }
    }
}
