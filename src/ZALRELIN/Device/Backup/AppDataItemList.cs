/*
 * Holds the saved data entries of one app in a property list whose file name is built from the
 * owning app's package name. Loading replaces the list with the file's contents, and saving writes
 * all item records. HasAppdatas only asks whether that file exists and does not load it.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class AppDataItemList : ReadWriteSyncItemList<AppDataItem, IAppDataItem>, IAppDataItemList
    {
        /// <summary>
        /// ListFileName fills this pattern with the package name: package "demo" gives
        /// "AppDatas/demo.list".
        /// </summary>
        private const string AppsdataListName = "AppDatas/{0}.list";
        private AppItem owner;
        public AppDataItemList(AppItem owner)
        {
            this.owner = owner;
        }

        protected override bool OnLoad(AsyncTask task,object userState)
        {
            // Clearing first keeps repeated loads from duplicating entries; a missing file or a
            // null Appdatas array leaves an empty list and still succeeds.
            ListClear();

            AppDataContent content = owner.Owner.Device.FileManager.LoadPList<AppDataContent>(
                ListFileName);
            if (content != null && content.Appdatas != null)
            {
                foreach (AppDataItemRecord record in content.Appdatas)
                {
                    AppDataItem data = new AppDataItem(owner, record);
                    ListAdd(data);
                    data.AcceptChanges();
                }
            }
            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            AppDataContent content = new AppDataContent();
            // Changes are accepted and the list is marked synchronized only when the write succeeds.
            content.Appdatas = GetRecords<AppDataItemRecord>();
            bool result = owner.Owner.Device.FileManager.SavePList(
                ListFileName, content);
            if (result)
            {
                AcceptChanges();
                syncState = SyncState.Synchronized;
            }
            return result;
        }

        #region --IAppDataItemList--
        public IAppDataItem Add(string directory, string fullName, StoreMedium storeMedium)
        {
            AppDataItem item = new AppDataItem(owner, directory, fullName, storeMedium);
            Add(item);
            return item;
        }

        /// <summary>
        /// Empties the in-memory list through the base Clear and reports completion at once;
        /// nothing in this method writes the list file.
        /// </summary>
        public IAsyncTask Clear(SyncCompletedHandler completed, object userState)
        {
            base.Clear();
            return new DummyAsyncTask(true, completed, userState);
        }

        #endregion --IAppDataItemList--

        public string ListFileName
        {
            get
            {
                return string.Format(AppsdataListName, owner.PackageName);
            }
        }

        /// <summary>
        /// Tests only whether the file exists, so it can be true even when the file holds no
        /// entries.
        /// </summary>
        public bool HasAppdatas
        {
            get
            {
                return owner.Owner.Device.FileManager.Exists(ListFileName);
            }
        }
    }
}
