/*
 * Reads and writes the home and lock screen wallpapers stored under dbDir, using the SpringBoard
 * cpbitmap files and the Preferences/com.apple.springboard.plist dictionary. Load runs once, on
 * the first call to GetCount, GetItems, DeleteCallItem or UpdateItem. It builds two in-memory
 * records, lock then home, and marks a wallpaper as Video when the plist names a built-in
 * wallpaper or its MD5 is in WallpaperBlacklist. UpdateItem changes only that list; Commit calls
 * Save, which reads the screen size from the plist, writes each record's image back as cpbitmap
 * files plus a JPEG thumbnail, and resets the plist's wallpaper keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    internal class WallpaperDB : IWallpaperDB
    {
        private string dbDir;
        private Version version;
        private bool loaded;
        private List<BaseWallpaperRecord> items = new List<BaseWallpaperRecord>();
        /// <summary>
        /// When true, Exists reports true even if the SpringBoard directory is absent.
        /// </summary>
        private bool needCheckCreate;
        private long dbSize;
        /// <summary>
        /// Size.Empty when the two-argument constructor is used. Save replaces it with the plist's
        /// XBRecentScreenSize before any scaling or thumbnail uses it.
        /// </summary>
        private Size screenSize;

        public WallpaperDB(string dbDir, Version version)
            : this(dbDir, version, Size.Empty, false)
        {

        }

        public WallpaperDB(string dbDir, Version version, Size screenSize, bool needCheckCreate)
        {
            this.dbDir = dbDir;
            this.version = version;
            this.screenSize = screenSize;
            this.needCheckCreate = needCheckCreate;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Sets loaded before doing any work, so a later call never rebuilds the list, even if this
        /// call found no files.
        /// </summary>
        private void Load()
        {
            if (loaded) return;
            loaded = true;
            items.Clear();

            string home0Path;
            bool hasHome0Wallpaper;
            string lock0Path;
            bool hasLock0Wallpaper;

            LoadWallpaper(out home0Path, out hasHome0Wallpaper, out lock0Path, out hasLock0Wallpaper);

            // When only one screen has a file, the other screen reuses its path and flag, so both
            // records point at the same image. When both files are missing, both paths stay empty.
            if (string.IsNullOrEmpty(home0Path) || string.IsNullOrEmpty(lock0Path))
            {
                if (string.IsNullOrEmpty(home0Path))
                {
                    home0Path = lock0Path;
                    hasHome0Wallpaper = hasLock0Wallpaper;
                }

                if (string.IsNullOrEmpty(lock0Path))
                {
                    lock0Path = home0Path;
                    hasLock0Wallpaper = hasHome0Wallpaper;
                }
            }

            // Outside Android each cpbitmap is converted to a PNG beside it, for example
            // SpringBoard/LockBackground.cpbitmap to SpringBoard/LockBackground.png, and the
            // record points at the PNG. If the conversion fails, the cpbitmap path is kept.
            if (!OSUtils.IsAndroid)
            {
                string oldLock0Path = lock0Path;

                string lockcpbitmap0 = Path.ChangeExtension(lock0Path, "png");
                if (CPBitmap.ConvertTo(lock0Path, lockcpbitmap0, ImageFormat.Png))
                {
                    lock0Path = lockcpbitmap0;
                }

                // 如果 Home Screen 和 Lock Screen 使用相同的壁纸
                if (oldLock0Path == home0Path)
                {
                    // The check uses the lock path from before conversion, so a shared image is
                    // converted once and both records get the same PNG.
                    home0Path = lock0Path;
                }
                else
                {
                    string homecpbitmap0 = Path.ChangeExtension(home0Path, "png");
                    if (CPBitmap.ConvertTo(home0Path, homecpbitmap0, ImageFormat.Png))
                    {
                        home0Path = homecpbitmap0;
                    }
                }
            }


            // The lock record is added before the home record. Find(WallpaperType) scans from the
            // end, so records of the same type added later take precedence over these.
            BaseWallpaperRecord lockItem = new BaseWallpaperRecord(lock0Path);
            lockItem.Type = WallpaperType.Locked;
            lockItem.Title = "Lock Screen";
            lockItem.Path = lock0Path;
            // A flag set by LoadWallpaper, meaning a built-in or blacklisted preset wallpaper,
            // maps to Video; anything else is Picture.
            lockItem.Kind = hasLock0Wallpaper ? WallpaperKind.Video : WallpaperKind.Picture;

            items.Add(lockItem);

            BaseWallpaperRecord homeItem = new BaseWallpaperRecord(home0Path);
            homeItem.Type = WallpaperType.Home;
            homeItem.Title = "Home Screen";
            homeItem.Path = home0Path;
            homeItem.Kind = hasHome0Wallpaper ? WallpaperKind.Video : WallpaperKind.Picture;

            items.Add(homeItem);
        }

        /// <summary>
        /// Resolves each screen's cpbitmap path, which is empty when the file is missing or
        /// zero-length, and sets each screen's flag. For major version 9 and up, a flag is set when
        /// the plist names a built-in wallpaper for that screen, and otherwise when the file's MD5
        /// is in the blacklist. If the plist cannot be read, both flags stay false and the
        /// blacklist is not checked. Older versions use the blacklist check only.
        /// </summary>
        private void LoadWallpaper(out string homePath, out bool hasHomeWallpaper, out string lockPath, out bool hasLockWallpaper)
        {
            homePath = string.Empty;
            hasHomeWallpaper = false;
            lockPath = string.Empty;
            hasLockWallpaper = false;

            homePath = WallpaperFilePath(dbDir, "HomeBackground.cpbitmap");
            lockPath = WallpaperFilePath(dbDir, "LockBackground.cpbitmap");

            // 当前壁纸 md5
            string currentHomeMd5 = string.Empty;

            if (!string.IsNullOrEmpty(homePath))
            {
                currentHomeMd5 = HashHelper.ComputeFileMD5(homePath);
            }

            string currentLockMd5 = string.Empty;

            if (!string.IsNullOrEmpty(lockPath))
            {
                currentLockMd5 = HashHelper.ComputeFileMD5(lockPath);
            }

            // iOS 9 及更高版本
            if (version.Major > 8)
            {
                NSDictionary springboardDict = IOS9SpringboardDict(dbDir);

                if (springboardDict != null)
                {
                    // 第一个内置 Home 壁纸名称
                    string builtInHomeWallpaperName = springboardDict.TryGetValue("SBWallpaperNameHomeScreenKey", "");

                    if (!string.IsNullOrEmpty(builtInHomeWallpaperName))
                    {
                        hasHomeWallpaper = true;
                    }
                    else if (!string.IsNullOrEmpty(currentHomeMd5) && WallpaperBlacklist.IsPresetWallpaper(currentHomeMd5))
                    {
                        hasHomeWallpaper = true;
                    }

                    // 第一个内置 Lock 壁纸名称
                    string builtInLockWallpaperName = springboardDict.TryGetValue("SBWallpaperNameLockScreenKey", "");

                    if (!string.IsNullOrEmpty(builtInLockWallpaperName))
                    {
                        hasLockWallpaper = true;
                    }
                    else if (!string.IsNullOrEmpty(currentLockMd5) && WallpaperBlacklist.IsPresetWallpaper(currentLockMd5))
                    {
                        hasLockWallpaper = true;
                    }
                }
            }
            else//iOS 8 及以前版本
            {
                if (!string.IsNullOrEmpty(currentHomeMd5) && WallpaperBlacklist.IsPresetWallpaper(currentHomeMd5))
                {
                    hasHomeWallpaper = true;
                }

                if (!string.IsNullOrEmpty(currentLockMd5) && WallpaperBlacklist.IsPresetWallpaper(currentLockMd5))
                {
                    hasLockWallpaper = true;
                }
            }
        }

        /// <summary>
        /// Returns null when the plist is absent or fails to parse as a binary property list; the
        /// parse error is logged, not thrown.
        /// </summary>
        private NSDictionary IOS9SpringboardDict(string dbDir)
        {
            NSDictionary dict = null;
            string infoPath = PathUtils.Combine(dbDir, "Preferences", "com.apple.springboard.plist");
            if (File.Exists(infoPath))
            {
                try
                {
                    dict = NSDictionary.FromFile(infoPath, NSPropertyListFormat.Binary);
                }
                catch (Exception e)
                {
                    Loger.Error("Parse " + infoPath, e);
                }
            }
            return dict;
        }

        /// <summary>
        /// Write failures are logged and swallowed, so Commit gives its caller no sign of them.
        /// </summary>
        private void SaveIOS9SpringboardDict(string dbDir, NSDictionary dict)
        {
            string infoPath = PathUtils.Combine(dbDir, "Preferences", "com.apple.springboard.plist");
            try
            {
                dict.Save(infoPath, NSPropertyListFormat.Binary);
            }
            catch (Exception e)
            {
                Loger.Error("Save " + infoPath, e);
            }
        }

        // WallpaperFilePath
        private string WallpaperFilePath(string dbDir, string localcpbitmap)
        {
            string wallpaperFilePath = string.Empty;

            string cpbitmapFilePath = PathUtils.Combine(dbDir, "SpringBoard", localcpbitmap);
            FileInfo cpbitmapFile = new FileInfo(cpbitmapFilePath);

            // A zero-length file counts as absent, which lets Load fall back to the other screen's
            // wallpaper.
            if (cpbitmapFile.Exists && cpbitmapFile.Length > 0)
            {
                wallpaperFilePath = cpbitmapFilePath;
            }

            return wallpaperFilePath;
        }

        /// <summary>
        /// The screen size is read first because the scaled sizes and thumbnails in
        /// ConvertToCPBitmap depend on it, and the plist keys are reset only after the images are
        /// written. Example: the default {414, 896} becomes "414, 896" once the braces are trimmed
        /// and parses to Size(414, 896) with the invariant culture. Without a plist, screenSize
        /// keeps its constructor value and no keys are changed.
        /// </summary>
        private void Save()
        {
            NSDictionary springboardDict = IOS9SpringboardDict(dbDir);

            if (springboardDict != null)
            {
                string sizeStr = springboardDict.TryGetValue("XBRecentScreenSize", "{414, 896}").TrimStart('{').TrimEnd('}');
                SizeConverter sizeConv = new SizeConverter();
                screenSize = (Size)sizeConv.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, sizeStr);
            }

            // Find returns the last record of each type, so an Added record overrides the one Load
            // produced.
            BaseWallpaperRecord lockItem = Find(WallpaperType.Locked);
            BaseWallpaperRecord homeItem = Find(WallpaperType.Home);

            // 转换成 cpbitmap 格式, 这里不会拷贝文件
            if (lockItem != null)
            {
                ConvertToCPBitmap(lockItem);
            }

            if (homeItem != null)
            {
                ConvertToCPBitmap(homeItem);
            }

            if (springboardDict != null)
            {
                // Blanks both built-in wallpaper names, removes the procedural wallpaper entries,
                // and sets the crop, zoom, parallax, video and portrait keys to fixed values for
                // both screens. A later Load on this plist therefore finds no built-in name and
                // falls back to the MD5 check.
                springboardDict["SBWallpaperNameHomeScreenKey"] = string.Empty;
                springboardDict["SBWallpaperNameLockScreenKey"] = string.Empty;
                springboardDict.Remove("kSBProceduralWallpaperHomeDefaultKey");
                springboardDict.Remove("kSBProceduralWallpaperHomeOptionsKey");
                springboardDict["kSBProceduralWallpaperHomeUserSetKey"] = false;
                springboardDict.Remove("kSBProceduralWallpaperLockDefaultKey");
                springboardDict.Remove("kSBProceduralWallpaperLockOptionsKey");
                springboardDict["kSBProceduralWallpaperLockUserSetKey"] = false;
                springboardDict["SBWallpaperCropRectHomeScreenKey"] = "{{inf, inf}, {0, 0}}";
                springboardDict["SBWallpaperCropRectLockScreenKey"] = "{{inf, inf}, {0, 0}}";
                springboardDict["SBWallpaperZoomScaleHomeScreen"] = 1.0d;
                springboardDict["SBWallpaperZoomScaleLockScreen"] = 1.0d;
                springboardDict["SBWallpaperParallaxFactorHomeScreen"] = 0.0d;
                springboardDict["SBWallpaperParallaxFactorLockScreen"] = 0.0d;
                springboardDict["SBWallpaperHasVideoKey"] = false;
                springboardDict["SBWallpaperPortraitHomeScreenKey"] = true;
                springboardDict["SBWallpaperPortraitLockScreenKey"] = true;
                SaveIOS9SpringboardDict(dbDir, springboardDict);
            }
        }

        // 这里不做拷贝文件操作， 也不做排序操作 
        private void ConvertToCPBitmap(BaseWallpaperRecord item)
        {
            // Skips records whose source file no longer exists. Home and Locked records map to
            // their fixed file names, and the primary, original and thumbnail outputs are all
            // placed under dbDir/SpringBoard.
            MutableFileInfo srcFileInfo = new MutableFileInfo(item.Path);

            if (srcFileInfo.Exists)
            {
                string cpbitmapFile = string.Empty;
                string cpbitmapOriginalFile = string.Empty;
                string cpbitmapThumbnailFile = string.Empty;

                switch (item.Type)
                {
                    case WallpaperType.Home:
                        cpbitmapFile = "HomeBackground.cpbitmap";  // 分辨率 750x1334
                        cpbitmapOriginalFile = "OriginalHomeBackground.cpbitmap";  // 原始图片
                        cpbitmapThumbnailFile = "HomeBackgroundThumbnail.jpg";  // 缩略图
                        break;
                    case WallpaperType.Locked:
                        cpbitmapFile = "LockBackground.cpbitmap";  // 分辨率750x1334
                        cpbitmapOriginalFile = "OriginalLockBackground.cpbitmap";  // 原始图片
                        cpbitmapThumbnailFile = "LockBackgroundThumbnail.jpg";  // 缩略图
                        break;
                }

                string destFilePath = PathUtils.Combine(dbDir, "SpringBoard", cpbitmapFile);
                string destOriginalFilePath = PathUtils.Combine(dbDir, "SpringBoard", cpbitmapOriginalFile);
                string thumbnailFilePath = PathUtils.Combine(dbDir, "SpringBoard", cpbitmapThumbnailFile);

                ConvertCPBitmap(srcFileInfo.FullName, destFilePath, destOriginalFilePath, thumbnailFilePath, GetScaledSize(2448, 3264));
            }
        }

        /// <summary>
        /// Keeps the given width and derives the height from the screen's aspect ratio, rounded.
        /// With no positive screen size it returns the given pair unchanged. Example: a 414x896
        /// screen and an input of 1152x1792 give 1152 x round(1152 * 896 / 414) = 1152 x 2493.
        /// </summary>
        private Size GetScaledSize(int width, int height)
        {
            if (screenSize.Width > 0 && screenSize.Height > 0)
            {
                return new Size(width, (int)Math.Round(width * (double)screenSize.Height / screenSize.Width));
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Does nothing when destFilePath is empty or equals the source under ordinal comparison,
        /// so a record already pointing at its target is not rewritten. Otherwise it writes the
        /// primary cpbitmap stretched to the scaled size, the unscaled image as the Original
        /// cpbitmap and, when a thumbnail path is given, a JPEG stretched to screenSize. An
        /// exception is logged and stops the remaining writes, and files written before it are left
        /// in place.
        /// </summary>
        private void ConvertCPBitmap(string srcFilePath, string destFilePath, string destOriginalFilePath, string thumbnailFilePath, Size originalSize)
        {
            if (!string.IsNullOrEmpty(destFilePath) && !string.Equals(srcFilePath, destFilePath))
            {
                try
                {
                    if (string.Equals(PathUtils.GetExtensionWithoutDot(srcFilePath), "cpbitmap", StringComparison.OrdinalIgnoreCase))
                    {
                        using (Bitmap srcImage = CPBitmap.FromFile(srcFilePath))
                        {
                            // A cpbitmap source also gets a PNG copy next to the destination, for
                            // example SpringBoard/HomeBackground.png.
                            srcImage.Save(Path.ChangeExtension(destFilePath, "png"), ImageFormat.Png);

                            //no sacle
                            using (Bitmap newDestImage = ImageUtils.StretchImage(srcImage, GetScaledSize(1152, 1792), StretchSizeMode.Stretch))
                            {
                                CPBitmap.SaveToFile(newDestImage, destFilePath, version);
                            }

                            CPBitmap.SaveToFile(srcImage, destOriginalFilePath, version);

                            if (!string.IsNullOrEmpty(thumbnailFilePath))
                            {
                                using (Bitmap thumbnailImage = ImageUtils.StretchImage(srcImage, screenSize, StretchSizeMode.Stretch))
                                {
                                    thumbnailImage.Save(thumbnailFilePath, ImageFormat.Jpeg);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other formats are read with Image.FromFile and get no PNG copy.
                        using (Image srcImage = Image.FromFile(srcFilePath))
                        {
                            //no sacle
                            using (Bitmap newDestImage = ImageUtils.StretchImage(srcImage, GetScaledSize(1152, 1792), StretchSizeMode.Stretch))
                            {
                                CPBitmap.SaveToFile(newDestImage, destFilePath, version);
                            }

                            CPBitmap.SaveToFile(srcImage, destOriginalFilePath, version);

                            if (!string.IsNullOrEmpty(thumbnailFilePath))
                            {
                                using (Bitmap thumbnailImage = ImageUtils.StretchImage(srcImage, screenSize, StretchSizeMode.Stretch))
                                {
                                    thumbnailImage.Save(thumbnailFilePath, ImageFormat.Jpeg);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.Error("Convert {0} to CPBitmap error:", ex.Message);
                }
            }
        }

        /// <summary>
        /// When needCheckCreate is set, this is true whatever is on disk; otherwise it requires
        /// dbDir/SpringBoard to exist.
        /// </summary>
        public bool Exists
        {
            get
            {
                if (needCheckCreate)
                {
                    return true;
                }
                return Directory.Exists(PathUtils.Combine(dbDir, "SpringBoard"));
            }
        }

        /// <summary>
        /// Reports the springboard plist's length. When dbDir is empty or the file is missing, it
        /// returns the last stored value, which is 0 if no size was ever read.
        /// </summary>
        public long GetDBSize()
        {
            if (!string.IsNullOrEmpty(dbDir))
            {
                FileInfo fi = new FileInfo(PathUtils.Combine(dbDir, "Preferences", "com.apple.springboard.plist"));

                if (fi.Exists)
                {
                    dbSize = fi.Length;
                }
            }

            return dbSize;
        }

        /// <summary>
        /// Empties the list without calling Load or clearing loaded. Called before any load it
        /// returns 0, and a later getter still loads the two records. Called after a load it leaves
        /// the list empty, so a Commit then writes no images.
        /// </summary>
        public int ClearAll()
        {
            int clearCount = items.Count;
            items.Clear();

            return clearCount;
        }

        public void Commit()
        {
            Save();
        }

        public int GetCount()
        {
            Load();

            return items.Count;
        }

        public ICollection<BaseWallpaperRecord> GetItems()
        {
            Load();
            return items;
        }

        /// <summary>
        /// Removes every record whose path or type matches, walking backwards so RemoveAt does not
        /// shift indexes not yet visited. With the two loaded records, deleting a home item removes
        /// the home record, and also the lock record when both share one path.
        /// </summary>
        public int DeleteCallItem(IWallpaper item)
        {
            Load();

            int deleteCount = 0;

            // 重复添加同类型的壁纸会导致删除失败问题
            for (int i = items.Count - 1; i >= 0; i--)
            {
                BaseWallpaperRecord me = items[i];


                if (me.Path == item.Path || me.Type == item.Type)
                {
                    items.RemoveAt(i);
                    deleteCount++;
                }
            }

            return deleteCount;
        }

        private BaseWallpaperRecord Find(WallpaperType type)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                BaseWallpaperRecord me = items[i];

                if (me.Type == type)
                {
                    return me;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first record, in list order, that matches by path or by type; unlike
        /// Find(WallpaperType), it scans from the front.
        /// </summary>
        private BaseWallpaperRecord Find(IWallpaper item)
        {
            foreach (BaseWallpaperRecord me in items)
            {
                if (me.Path == item.Path || me.Type == item.Type)
                {
                    return me;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads first, then acts on the item's state. Removed returns the number of records
        /// removed. Modified copies onto the first match and counts 1 even when no match is found.
        /// Added appends a new record and counts 1, and any other state returns 0.
        /// </summary>
        public int UpdateItem(IWallpaper item)
        {
            Load();

            int updatedCount = 0;

            switch (item.ItemState)
            {
                case DataItemState.Removed:
                    updatedCount = DeleteCallItem(item);
                    break;
                case DataItemState.Modified:
                    BaseWallpaperRecord foundItem = Find(item);
                    if (foundItem != null)
                    {
                        Assign(item, foundItem);
                    }
                    updatedCount++;
                    break;
                case DataItemState.Added:
                    BaseWallpaperRecord newItem = new BaseWallpaperRecord();
                    Assign(item, newItem);
                    items.Add(newItem);
                    updatedCount++;
                    break;
            }

            return updatedCount;
        }

        /// <summary>
        /// Copies the values field by field instead of keeping the item, so later changes to the
        /// item need another UpdateItem.
        /// </summary>
        private void Assign(IWallpaper item, BaseWallpaperRecord newItem)
        {
            newItem.Type = item.Type;
            newItem.Kind = item.Kind;
            newItem.Title = item.Title;
            newItem.Path = item.Path;
            newItem.FileName = item.FileName;
            newItem.Extension = item.Extension;
            newItem.MimeType = item.MimeType;
            newItem.MediaType = item.MediaType;
            newItem.StoreMedium = item.StoreMedium;
            newItem.AddedTime = item.AddedTime;
            newItem.ModifiedTime = item.ModifiedTime;
            newItem.Size = item.Size;
        }
    }
}
