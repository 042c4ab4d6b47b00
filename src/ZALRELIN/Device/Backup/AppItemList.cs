/*
 * Keeps the backup device's app packages in the Apps.list property list and places new package
 * files under Apps on the storage card. OnLoad rebuilds the items from that file and raises maxId
 * to the highest stored Id. Add builds the device path from a cleaned file name and gives the new
 * item the next Id. IsInstalled looks apps up by file name, and Find looks them up by package
 * name.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class AppItemList : ReadWriteSyncItemList<AppItem, IDeviceAppItem>, IAppItemList
    {
        private const string AppsListName = "Apps.list";
        private const string appsFolder = "Apps";
        private AppManager owner;
        private int maxId;

        public AppItemList(AppManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Changes are accepted and the list is marked synchronized only when the write succeeds.
        /// </summary>
        protected override bool OnSave(AsyncTask task,object userState)
        {
            AppContent content = new AppContent();
            content.Applications = GetRecords<AppRecord>();
            if (!owner.Device.FileManager.SavePList(AppsListName, content))
            {
                return false;
            }
            AcceptChanges();
            syncState = SyncState.Synchronized;
            return true;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            ListClear();

            AppContent content = owner.Device.FileManager.LoadPList<AppContent>(AppsListName);
            if (content != null && content.Applications != null)
            {
                foreach (AppRecord record in content.Applications)
                {
                    AppItem app = new AppItem(owner, record);
                    ListAdd(app);
                    app.AcceptChanges();
                    if (app.Id > maxId)
                    {
                        maxId = app.Id;
                    }
                }
            }
            return true;
        }

        #region --IAppItemList--

        public IDeviceAppItem Add(string fileName)
        {
            // Keeps only the last path segment and replaces invalid file-name characters, so
            // "/tmp/game.ipa" becomes "game.ipa".
            fileName = PathUtils.ReplaceFileNameInvalidChars(UnixPath.GetFileName(fileName));

            // The path is the card root, then "Apps", then the file name, so two adds with the
            // same name get the same path.
            AppItem app = new AppItem(owner, UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(appsFolder, fileName)));
            Add(app);

            // maxId is raised by OnLoad to the highest loaded id, so new ids follow loaded ones.
            app.Id = ++maxId;

            return app;
        }

        /// <summary>
        /// Goes by name only: returns true when a file with the source's name exists under Apps in
        /// the device archive. A source that is not an IFileSystemInfo, or that has no name, gives
        /// false.
        /// </summary>
        public bool IsInstalled(IFileProvider source)
        {
            // 这不精确,因为设备上存放的名字目前还是ios试用,无法包含版本等其他信息.
            // 暂时采用这个办法,因为拖动安装的机率比较小.
            // 永久的办法是采用独立的app数据库维护来对应设备上的数据存放位置
            IFileSystemInfo sourceFile = source as IFileSystemInfo;
            if (sourceFile != null)
            {
                string filename = sourceFile.Name;
                if (!string.IsNullOrEmpty(filename))
                {
                    return owner.Device.Archive.GetFileInfo(UnixPath.Combine(appsFolder, filename)).Exists;
                }
            }
            return false;
        }

        /// <summary>
        /// Exact == match on the package name; returns the first match or null.
        /// </summary>
        public IDeviceAppItem Find(string packageName)
        {
            IDeviceAppItem cApp = null;
            foreach (IDeviceAppItem app in this)
            {
                if (app.PackageName == packageName)
                {
                    cApp = app;
                    break;
                }
            }
            return cApp;
        }

        #endregion --IAppItemList--
    }
}
