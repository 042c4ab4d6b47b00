/*
 * Represents one application's data folder on an Android device as an item inside an
 * AppDataItemList. When no full name is given, the constructor builds the item's path from the
 * medium root, the directory and the package name of the app that owns the list. It then stores
 * the path in the record, and file name, extension and title are read back from there. Open
 * streams over Path through the device session manager, and Put hands Path to the device file
 * manager. Most other media properties return fixed values such as zero, empty or MinValue.
 */
using System;
using System.IO;
using System.Drawing;
using ZALRELIN.Device.Serialization;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.AppData;
using ZALRELIN.Device.Android.Protocols;

namespace ZALRELIN.Device.Android
{
    internal class AppDataItem : DataItem<AppDataItem.AppdataItemRecord>, IAppDataItem
    {
        private AppDataItemList owner;

        /// <summary>
        /// When fullName is null or empty, the path is derived in three steps. First comes the
        /// AppDataHelper root for storeMedium, then directory is combined onto it, then the
        /// PackageName of the AppItem reached through owner.Owner is combined onto that.
        /// </summary>
        internal AppDataItem(AppDataItemList owner, string directory, string fullName, StoreMedium storeMedium)
        {
            this.owner = owner;
            if (string.IsNullOrEmpty(fullName))
            {
                string directoryPath = System.IO.UnixPath.Combine(AppDataHelper.GetRootPath(owner.Owner.Owner.Device, storeMedium), directory);
                fullName = System.IO.UnixPath.Combine(directoryPath, owner.Owner.PackageName);
            }
            // The record is filled only after fullName is settled, so in the derived case the
            // stored file name and extension come from the final path, which ends in the package
            // name.
            Record.From(storeMedium, directory, fullName);
        }

        #region IAppDataItem 成员

        /// <summary>
        /// AppDataItemList.Save also calls GetSaveTask for each changed item and adds the result to
        /// its combined task, so both paths receive the same per-item task.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return GetSaveTask(completed, userState);
        }

        internal IAsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IFileMedia 成员

        /// <summary>
        /// The stream is opened on this item's Path with the session manager's default timeout; the
        /// access mode and options are passed through unchanged.
        /// </summary>
        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            return CompressionFileStream.Create(owner.Owner.Owner.Device.SessionMgr, Path, mode, options, SessionManager.DefaultTimeout);
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The upload is delegated to the device file manager, with this item's Path as the
        /// destination and the caller's handler and state passed on.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            FileManager2 mgr = this.owner.Owner.Owner.Device.FileManager;
            return mgr.PutAppDataFiles(this.Path, source, completed, userState);
        }

        #endregion
       
        #region IThumbnailMedia 成员

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, 
            SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IMedia 成员

        /// <summary>
        /// Holds the stored fields of the item; From sets all five at once from a single path, so
        /// they agree with each other right after construction.
        /// </summary>
        internal class AppdataItemRecord : DataRecord
        {
            public StoreMedium storeMedium;
            public string fileName;
            public string path;
            public string extenstion;
            public string directory;

            public void From(StoreMedium storeMedium, string directory, string path)
            {
                this.directory = directory;
                extenstion = System.IO.UnixPath.GetExtensionWithoutDot(path);
                fileName = System.IO.UnixPath.GetFileName(path);
                this.storeMedium = storeMedium;
                this.path = path;
            }
        }

        #endregion

        #region IBaseMedia 成员

        public StoreMedium StoreMedium
        {
            get { return Record.storeMedium; }
        }

        #endregion

        #region IFileMedia 成员

        public string FileName
        {
            get { return Record.fileName; }
        }

        public string Path
        {
            get { return Record.path; }
        }
        public string Extension
        {
            get { return Record.extenstion; }
        }

        #endregion

        #region IMobileMedia 成员

        public string MimeType
        {
            get { return string.Empty; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        #endregion

        #region IDataItem 成员

        public AppDataItemList Owner
        {
            get { return owner; }
        }

        #endregion

        #region IRenamableTitledObject 成员

        /// <summary>
        /// Setting Title writes only fileName in the record, so Path, Extension and FileName's
        /// source path keep their construction-time values.
        /// </summary>
        public string Title
        {
            get
            {
                return Record.fileName;
            }
            set
            {
                Record.fileName = value;
            }
        }

        #endregion

        #region IMobileMedia 成员


        /// <summary>
        /// The media type, size, timestamps below and Id are constants, so callers get no per-item
        /// information from them.
        /// </summary>
        public MediaType MediaType
        {
            get { return MediaType.Unknown; }
        }

        public long Size
        {
            get { return 0; }
        }

        public DateTime AddedTime
        {
            get { return DateTime.MinValue; }
        }

        public DateTime ModifiedTime
        {
            get { return DateTime.MinValue; }
        }

        #endregion

        #region IIntIdKeyDataItem 成员

        public int Id
        {
            get { return 0; }
        }
        #endregion

        #region IAppDataItem 成员
        public string Directory
        {
            get { return Record.directory; }
        }
        #endregion
    }
}
