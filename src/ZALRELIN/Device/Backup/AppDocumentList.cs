/*
 * Stores every app-document entry, with its file list, in one property list file on the device. On
 * load, each stored app record becomes an AppDocumentItem, and its nested file records become
 * AppDocumentFile entries in that item's Documents list. On save, the current file records are
 * attached to each app record before the whole set is written.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class AppDocumentList : ReadWriteSyncItemList<AppDocumentItem, IAppDocumentItem>, IAppDocumentList
    {
        private const string AppDocsListName = "AppDocuments.list";

        AppDocumentManager owner;
        public AppDocumentList(AppDocumentManager owner)
        {
            this.owner = owner;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            AppDocumentContent content = new AppDocumentContent();

            // Changes are accepted only after the file is written; a failed write reports failure
            // and leaves the list unsynchronized.
            content.Apps = GetRecords<AppDocumentRecord>();
            // Each app record's Documents array is refreshed from its file list, so the nested
            // file entries written match the files now in memory.
            foreach (AppDocumentItem doc in this)
            {
                AppDocumentRecord record = doc.Record;
                record.Documents = doc.Documents.GetRecords<AppDocumentFileRecord>();
            }

            if (!owner.Device.FileManager.SavePList(AppDocsListName, content))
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
            AppDocumentContent content = owner.Device.FileManager.LoadPList<AppDocumentContent>(AppDocsListName);
            if (content != null && content.Apps != null)
            {
                foreach (AppDocumentRecord record in content.Apps)
                {
                    AppDocumentItem doc = new AppDocumentItem(owner, record);
                    ListAdd(doc);
                    // Accepting changes right after creation marks loaded entries as unchanged;
                    // each nested file gets the same treatment below.
                    doc.AcceptChanges();
                    // A record saved without files has a null Documents array and yields an item
                    // with an empty file list.
                    if (record.Documents != null)
                    {
                        foreach (AppDocumentFileRecord rd in record.Documents)
                        {
                            AppDocumentFile file = new AppDocumentFile(doc, rd);
                            doc.Documents.ListAdd(file);
                            file.AcceptChanges();
                        }
                    }
                }
            }
            return true;
        }

        #region --IAppdocumentList--

        public IAppDocumentItem Add(string appId, string appName,string sandboxName)
        {
            AppDocumentItem item = new AppDocumentItem(owner, appId, appName,sandboxName);
            Add(item);
            return item;
        }

        /// <summary>
        /// Compares app ids with ==, an exact ordinal match; returns the first match or null.
        /// </summary>
        public IAppDocumentItem Find(string appId)
        {
            foreach (IAppDocumentItem item in this)
            {
                if (item.AppId == appId)
                {
                    return item;
                }
            }
            return null;
        }

        #endregion --IAppdocumentList--
    }
}
