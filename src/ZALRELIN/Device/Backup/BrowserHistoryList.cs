/*
 * Keeps the device's browser history as a list of BrowserHistory items backed by the plist file
 * BrowserHistory.list. OnLoad rebuilds the list from that file, and OnSave writes every item's
 * record back, accepting changes only when the write succeeds. Add gives each new item an id from
 * maxId, a counter raised to the highest id seen while loading, and Find looks items up by id.
 */
using System;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class BrowserHistoryList
		: ReadWriteSyncItemList<BrowserHistory, IBrowserHistory>, IBrowserHistoryList
	{
        const string BrowserHistoryListName = "BrowserHistory.list";
        private BrowserHistoryManager owner;
		/// <summary>
		/// Highest id seen in loaded or added items; each new item takes the next value.
		/// </summary>
		private Int32 maxId;

		public BrowserHistoryList(BrowserHistoryManager manager)
        {
			this.owner = manager;
        }
        
        protected override bool OnSave(AsyncTask task, object userState)
        {
            BrowserHistoryContent content = new BrowserHistoryContent();
            content.Histories = this.GetRecords<BrowserHistoryRecord>();

            bool isSuccess = owner.Device.FileManager.SavePList(BrowserHistoryListName, content);
            if (isSuccess)
            {
                this.AcceptChanges();
            }
            return isSuccess;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // The list is emptied first, so a reload replaces the current items instead of
            // appending to them. A null result from LoadPList leaves the list empty, and the load
            // still returns true.
            this.ListClear();
            BrowserHistoryContent content = owner.Device.FileManager.LoadPList<BrowserHistoryContent>(BrowserHistoryListName);
            if (content != null)
            {
                foreach (BrowserHistoryRecord record in content.Histories)
                {
                    BrowserHistory data = new BrowserHistory(owner, record);
                    if (data.Id > maxId) maxId = data.Id;
                    this.ListAdd(data);
                    // Loaded items are marked unchanged, so only later edits count as changes to
                    // save.
                    data.AcceptChanges();
                }
            }
            return true;
        }

        public IBrowserHistory Add(string title, string url, DateTime visitTime)
        {
            BrowserHistory history = new BrowserHistory(owner, title, url, visitTime);
            // For example, with loaded ids 3 and 7, maxId is 7 and the new item gets id 8.
            history.Id = ++maxId;
            this.Add(history);
            return history;
        }

        public IBrowserHistory	Find(int id)
        {
            // Linear scan that returns the first item with a matching id, or null if none matches.
            foreach (IBrowserHistory data in this)
            {
                if (data.Id == id)
                    return data;
            }
            return null;
        }
	}
}
