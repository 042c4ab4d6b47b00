/*
 * Copies one wallpaper image into the destination device's wallpaper list. Transfer builds a file
 * name from the source title and its extension, taking the extension from the path when the item
 * has none, and replaces invalid characters. It fails immediately on a zero-size source. It bumps
 * the name while it collides with destination entries, then adds the entry and hands the copy to
 * the base's TransferMedia.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection.Device;

namespace ZALRELIN.Device.Transfer
{
    public class WallpaperItemTransferTask : FileMediaItemTransferTask
    {
        public WallpaperItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IWallpaper sourceItem,
            TransferOptions options)
            : base(sourceDevice, destDevice, sourceItem, TransferContentType.Wallpaper, options)
        {

        }

        /// <summary>
        /// The check is a single pass in list order. After a bump, the new name is compared only
        /// with the entries that follow, and a null list leaves the name unchanged.
        /// </summary>
        private string CheckDestMusicExistModifyFilename(IWallpaperList destlist, IWallpaper sourceMedia, string fileName)
        {
            string destname = fileName;
            if(destlist!=null)
            {
            foreach(IWallpaper destmedia in destlist)
            {
                if( destmedia.FileName == destname)
                {
                  destname = TransferUtils.AutoIncreaceFileName(destname);
                }
            }
            }
            return destname ;
        }

        public bool Transfer(bool inTransaction, Dictionary<string, bool> skipDuplicateDict,ref int duplicatedCount)
        {
            // Marks the task as working before any checks, so the zero-size failure below is
            // reported as a completed task.
            base.StartWorking();
            bool result = false;
            IWallpaperSetting sourceContentManager = sourceDevice.Settings.WallpapaperSetting;
            IWallpaperSetting destContentManager = this.destDevice.Settings.WallpapaperSetting;
            IWallpaper sourceMedia = this.SourceMedia;
            // The source's own file name is kept and passed to TransferMedia alongside the new
            // destination name.
            string sourcename = sourceMedia.FileName;
            string fileName = sourcename;
            string ext = sourceMedia.Extension;
            if (string.IsNullOrEmpty(ext))
            {
                ext = System.IO.UnixPath.GetExtensionWithoutDot(sourceMedia.Path);
            }
            fileName = System.IO.UnixPath.CombineExtension(sourceMedia.Title, ext);
            fileName = System.IO.PathUtils.ReplaceFileNameInvalidChars(fileName, '_');
            // A zero-size source sets a localized error, marks the step as Failure, fires
            // completion and returns false before any destination entry is created.
            if (sourceMedia != null && sourceMedia.Size == 0)
            {
                this.ErrorText =  DORLAVIO.Localization.ML.GetText("INF_Transfer_Error_File", "Error file!");
                this.Step = ContentItemTransferStep.Failure;
                FireCompleted(false);
                return false;
            }
            bool skipDup =  false;
            fileName = CheckDestMusicExistModifyFilename(destContentManager.Items, sourceMedia, fileName );
            // The new entry is also stored as DestMedia. A null entry returns false without firing
            // completion.
            IFileMedia destMedia = this.DestMedia = destContentManager.Items.Add(fileName,sourceMedia.Type);
            if (destMedia != null)
            {              
                result = TransferMedia(sourceMedia, destMedia,sourcename ,fileName, null, skipDup, inTransaction);            
            }
            return result;
        }

        #region ITransferTask Members

        public IWallpaper SourceMedia
        {
            get { return sourceItem as IWallpaper; }
        }

        public override IMobileResManager SourceContentManager
        {
            get { return sourceDevice.Settings.WallpapaperSetting; }
        }

        public override IMobileResManager DestContentManager
        {
           get { return destDevice.Settings.WallpapaperSetting; }
        }

        #endregion
    }
}
