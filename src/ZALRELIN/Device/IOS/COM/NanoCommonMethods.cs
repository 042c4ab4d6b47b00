/*
 * Static helpers with no fields, so calls share no state. They cover packing a file extension into
 * a number, stepping a progress reporter, drawing random 64-bit ids, reading media tags, mapping
 * extensions to kind labels, and timing code. Tag reading logs parse failures and returns null
 * instead of throwing, while both kind lookups throw for an extension they do not list. Timing
 * expects a caller-owned stopwatch passed to StartSW, then the same instance passed to
 * PrintRunTime.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.iPod;
using Syromex.Multimedia;
using Syromex.Multimedia.MetaTags;
using System.IO;
using System.Diagnostics;

namespace ZALRELIN.Device.IOS.COM
{
    class NanoCommonMethods
    {
        /// <summary>
        /// Packs the upper-case extension plus a trailing space into a number by joining the hex of
        /// each character, e.g. ".mp3" becomes "MP3 " → 0x4D503320.
        /// </summary>
        public static long GetExtensionValue(string path)
        {
            try
            {
                // Case is folded before packing, so ".mp3" and ".MP3" give the same value.
                string extension = Path.GetExtension(path).ToUpper().Trim();
                if (extension.StartsWith("."))
                {
                    extension = extension.Substring(1);
                }
                extension += " ";
                string temp = string.Empty;
                foreach (Char item in extension)
                {
                    temp += Convert.ToString((int)item, 16);
                }
                // A temp string longer than sixteen hex digits does not fit a long, so
                // Convert.ToInt64 throws. This happens for an extension of eight or more
                // characters plus the added space, and the catch passes the exception on.
                return Convert.ToInt64(temp, 16);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Returns false once the progress helper reports completion, after firing the completion
        /// event; true means go on. A null progress or a reversed range always returns true.
        /// </summary>
        public static bool DoProgress(IProgress progress, int minPercentage, int maxPercentage)
        {
            if (progress != null
                && maxPercentage >= minPercentage)
            {
                // Random.Next excludes its upper bound, so a range of 10 to 20 reports a value
                // from 10 to 19. Equal bounds always report exactly that value.
                if (IProgressHelper.Async(progress, new Random(Guid.NewGuid().GetHashCode()).Next(minPercentage, maxPercentage)))
                {
                    // A StepsProgress gets its own final completion call in place of the plain
                    // completion event.
                    if (progress is StepsProgress)
                    {
                        (progress as StepsProgress).FinalComplete();
                    }
                    else
                    {
                        progress.FireComplete();
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a random 64-bit value for use as a persistent id; zero and negative values are
        /// possible.
        /// </summary>
        public static long GetPid()
        {
            byte[] bytes = new byte[8];
            new Random(Guid.NewGuid().GetHashCode()).NextBytes(bytes);
            long ret = BitConverter.ToInt64(bytes, 0);
            if (ret + 10000 > long.MaxValue)
            {
                return ret - 1000000;
            }
            else if (ret - 10000 < long.MinValue)
            {
                return ret + 1000000;
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the file cannot be parsed, and the caller treats
        /// null as "no tags".
        /// </summary>
        public static AbstractMetaFile CreateTagFile(string name, Stream srcStream)
        {
            // The MediaFile is built outside the try, so a failure while constructing it
            // propagates to the caller rather than producing null.
            MediaFile movieFile = new MediaFile(name, srcStream);
            try
            {
                return AbstractMetaFile.Create(movieFile);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("CreateTagFile Error" + ex.Message, LogLevel.ERROR);
            }
            return null;
        }
        public static string GetMediaKind(string extension, bool isENG)
        {
            // The extension is lower-cased before matching, so ".M4A" selects the AAC label. The
            // argument must include the leading dot, as Path.GetExtension returns it.
            switch (extension.ToLower())
            {
                case ".mp4":
                case ".m4v":
                    if (isENG)
                    {
                        return "MPEG-4 Video File";
                    }
                    else
                    {
                        return "MPEG-4 视频文件";
                    }
                case ".mp3":
                    if (isENG)
                    {
                        return "MPEG Audio File";
                    }
                    else
                    {
                        return "MPEG 音频文件";
                    }
                case ".m4a":
                case ".m4b":
                    if (isENG)
                    {
                        return "AAC Audio File";
                    }
                    else
                    {
                        return "AAC 音频文件";
                    }
                case ".wav":
                    if (isENG)
                    {
                        return "WAV Audio File";
                    }
                    else
                    {
                        return "WAV 音频文件";
                    }
                // Ringtone and Movie have a single label that is returned whatever isENG is.
                case ".m4r":
                    return "Ringtone";
                case ".mov":
                    return "Movie";
                case ".aif":
                    if (isENG)
                    {
                        return "AIFF Audio File";
                    }
                    else
                    {
                        return "AIFF 音频文件";
                    }
                default:
                    // An unlisted extension is an error here and never falls back to a generic
                    // label.
                    throw new ArgumentException("Unknown extension: GetMediaKind: " + extension);
            }
        }
        public static string GetMediaKind(string extension)
        {
            // Short labels for the same extensions as the localized overload, so both overloads
            // reject exactly the same inputs.
            switch (extension.ToLower())
            {
                case ".mp4":
                case ".m4v":
                    return "MPEG-4";
                case ".mp3":
                    return "MPEG";
                case ".m4a":
                case ".m4b":
                    return "AAC";
                case ".wav":
                    return "WAV";
                case ".m4r":
                    return "Ringtone";
                case ".mov":
                    return "Movie";
                case ".aif":
                    return "AIFF";
                default:
                    throw new ArgumentException("Unknown extension: GetMediaKind: " + extension);
            }
        }

        /// <summary>
        /// A stopwatch made here for a null argument is not seen by the caller; only a passed-in
        /// instance is reset and started.
        /// </summary>
        public static void StartSW(Stopwatch sw)
        {
            if (sw == null)
            {
                sw = new Stopwatch();
            }
            else
            {
                sw.Reset();
            }
            sw.Start();
        }
        public static void PrintRunTime(Stopwatch sw, string label)
        {
            // ElapsedMilliseconds covers every run since the last Reset. A stopwatch that was
            // never reset or started logs its accumulated total, or 0.
            sw.Stop();
            Loger.WriteLine(label + ": " + sw.ElapsedMilliseconds, LogLevel.EVENT);
        }
    }
}
