using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Apple.CoreFoundation;

namespace MobileTrans
{
    /// <summary>
    /// The macOS program's transfer helpers: names in destination folders, cache files, sizes and
    /// the sleep assertion held while copying. The text comparisons are the transfer tasks' own
    /// (ZALRELIN.Device.Transfer.TransferUtils).
    /// </summary>
    public static class TransferUtils
    {
        private const string IOKitLibrary = "/System/Library/Frameworks/IOKit.framework/IOKit";
        private const string NoIdleSleepAssertion = "NoIdleSleepAssertion";
        private const uint AssertionLevelOn = 255;

        private static readonly string[] DecimalUnits = { "B", "KB", "MB", "GB", "TB" };
        private static readonly object powerLock = new object();
        private static uint powerAssertionId = (uint)kIOPMAssertionID.kIOPMNullAssertionID;

        [DllImport(IOKitLibrary)]
        private static extern int IOPMAssertionCreateWithName(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CFStringRefMarshaler))] string assertionType,
            uint assertionLevel,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CFStringRefMarshaler))] string assertionName,
            out uint assertionId);

        [DllImport(IOKitLibrary)]
        private static extern int IOPMAssertionRelease(uint assertionId);

        public static bool SameText(string text1, string text2)
        {
            return ZALRELIN.Device.Transfer.TransferUtils.SameText(text1, text2);
        }

        public static bool SameTextStart(string text1, string text2)
        {
            return ZALRELIN.Device.Transfer.TransferUtils.SameTextStart(text1, text2);
        }

        public static string AutoIncreaceFileName(string fileName)
        {
            return ZALRELIN.Device.Transfer.TransferUtils.AutoIncreaceFileName(fileName);
        }

        public static bool IsSupportFile(string[] supportExtensions, string fileName)
        {
            return ZALRELIN.Device.Transfer.TransferUtils.IsSupportFile(supportExtensions, fileName);
        }

        /// <summary>
        /// false keeps the Mac awake (an idle-sleep assertion is taken) until a later call with
        /// true releases it; repeated calls with the same value do nothing. Where the power
        /// manager is not present the Mac's sleep is left as it is.
        /// </summary>
        public static void EnabledPowersave(bool enabled)
        {
            lock (powerLock)
            {
                bool held = powerAssertionId != (uint)kIOPMAssertionID.kIOPMNullAssertionID;
                try
                {
                    if (enabled && held)
                    {
                        IOPMAssertionRelease(powerAssertionId);
                        powerAssertionId = (uint)kIOPMAssertionID.kIOPMNullAssertionID;
                    }
                    else if (!enabled && !held)
                    {
                        uint id;
                        if (IOPMAssertionCreateWithName(NoIdleSleepAssertion, AssertionLevelOn, "Transferring phone data", out id) == 0)
                        {
                            powerAssertionId = id;
                        }
                    }
                }
                catch (DllNotFoundException ex)
                {
                    Loger.WriteLine("Power management is not available: " + ex.Message, LogLevel.Warning);
                }
                catch (EntryPointNotFoundException ex)
                {
                    Loger.WriteLine("Power management is not available: " + ex.Message, LogLevel.Warning);
                }
            }
        }

        /// <summary>
        /// A path in cachePath for a working copy of fileName; the folder is created, and a name
        /// already taken there gets a number: "a.jpg", then "a(1).jpg".
        /// </summary>
        public static string GetCacheFile(string cachePath, string fileName)
        {
            Directory.CreateDirectory(cachePath);
            string name = Path.GetFileName(fileName);
            if (string.IsNullOrEmpty(name))
            {
                name = Guid.NewGuid().ToString("N");
            }
            name = PathUtils.ReplaceFileNameInvalidChars(name, '_');
            string path = Path.Combine(cachePath, name);
            while (File.Exists(path) || Directory.Exists(path))
            {
                name = AutoIncreaceFileName(name);
                path = Path.Combine(cachePath, name);
            }
            return path;
        }

        /// <summary>
        /// A size for the screen in steps of unit bytes (1000 or 1024): 999 gives "999 B", 1500
        /// with unit 1000 gives "1.5 KB".
        /// </summary>
        public static string GetFileSizeStr(long size, long unit)
        {
            if (unit < 2)
            {
                throw new ArgumentOutOfRangeException("unit");
            }
            if (size < unit)
            {
                return size.ToString(CultureInfo.CurrentCulture) + " " + DecimalUnits[0];
            }
            double value = size;
            int index = 0;
            while (value >= unit && index < DecimalUnits.Length - 1)
            {
                value /= unit;
                index++;
            }
            return value.ToString("0.#", CultureInfo.CurrentCulture) + " " + DecimalUnits[index];
        }

        /// <summary>
        /// Whether a file can be created in the folder (a temporary file is made and removed).
        /// </summary>
        public static bool CheckDiretoryCanWrite(string path)
        {
            try
            {
                string probe = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// fileName, or a numbered name when the folder already holds a photo of that name.
        /// </summary>
        public static string CheckDestPhotoExistModifyFilename(IPhotoFolder destFolder, string fileName)
        {
            string name = fileName;
            while (ContainsFile(destFolder.Items, name))
            {
                name = AutoIncreaceFileName(name);
            }
            return name;
        }

        /// <summary>
        /// fileName, or a numbered name when the folder already holds a video of that name.
        /// </summary>
        public static string CheckDestMovieExistModifyFilename(IVideoFolder destFolder, string fileName)
        {
            string name = fileName;
            while (ContainsFile(destFolder.Items, name))
            {
                name = AutoIncreaceFileName(name);
            }
            return name;
        }

        /// <summary>
        /// The destination's photo album at path, or else the one titled title; null when it has
        /// neither.
        /// </summary>
        public static IPhotoFolder IsPhotoFolderExist(IMobileDevice device, string title, string path)
        {
            IPhotoFolderList folders = device.PhotoManager.Folders;
            IPhotoFolder folder = string.IsNullOrEmpty(path) ? null : folders.Find(path);
            if (folder == null)
            {
                foreach (IPhotoFolder item in folders)
                {
                    if (SameText(item.Title, title))
                    {
                        return item;
                    }
                }
            }
            return folder;
        }

        /// <summary>
        /// The destination's video folder at path, or else the one titled title; null when it has
        /// neither.
        /// </summary>
        public static IVideoFolder IsMovieFolderExist(IMobileDevice device, string title, string path)
        {
            IVideoFolderList folders = device.VideoManager.Folders;
            IVideoFolder folder = string.IsNullOrEmpty(path) ? null : folders.Find(path);
            if (folder == null)
            {
                foreach (IVideoFolder item in folders)
                {
                    if (SameText(item.Title, title))
                    {
                        return item;
                    }
                }
            }
            return folder;
        }

        private static bool ContainsFile(System.Collections.IEnumerable items, string fileName)
        {
            if (items == null)
            {
                return false;
            }
            foreach (IFileMedia media in items)
            {
                if (media != null && string.Equals(media.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
