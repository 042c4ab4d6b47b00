using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Safari's history, read from and written to History.db in Safari's container through
    /// BrowserHistoryDB; changes reach the device by a restore of the database.
    /// </summary>
    internal class IOSBrowserHistoryManager : IOSWritableContentManager, IBrowserHistoryManager, IMobileResDBSize
    {
        private const string SafariDomain = "AppDomain-com.apple.mobilesafari";
        private const string HistoryPath = "Library/Safari/History.db";
        private readonly HistoryList histories;
        private long dbSize;

        public IOSBrowserHistoryManager(IOSDevice device)
            : base(device)
        {
            this.histories = new HistoryList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.BrowserHistory; }
        }

        public IBrowserHistoryList Histories
        {
            get { return this.histories; }
        }

        public long DBSize
        {
            get { return this.dbSize; }
        }

        protected override bool OnLoad(AsyncTask task)
        {
            List<History> items = new List<History>();
            string dbPath = this.GetDBFile(SafariDomain, HistoryPath);
            this.dbSize = 0;
            if (dbPath != null)
            {
                this.dbSize = new System.IO.FileInfo(dbPath).Length;
                using (BrowserHistoryDB db = new BrowserHistoryDB(dbPath))
                {
                    foreach (BaseBrowserHistoryRecord record in db.GetItems())
                    {
                        items.Add(new History(this, record));
                    }
                }
            }
            this.histories.Reload(items);
            this.statItem.Set(items.Count, this.dbSize);
            return true;
        }

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            History[] changes = DeletedFirst(this.histories.GetChanges());
            if (changes.Length == 0)
            {
                return true;
            }
            string dbPath = this.GetDBFile(SafariDomain, HistoryPath);
            if (dbPath == null)
            {
                task.ErrorText = "The device has no Safari history.";
                return false;
            }
            using (BrowserHistoryDB db = new BrowserHistoryDB(dbPath))
            {
                db.BeginUpdate();
                foreach (History item in changes)
                {
                    db.UpdateItem(item);
                }
                db.EndUpdate();
            }
            files.Add(new KeyValuePair<string, string>(SafariDomain, HistoryPath));
            return true;
        }

        protected override void OnClear()
        {
            this.histories.Clear();
        }

        /// <summary>
        /// Visits of one address are one entry in the written database: it is read again.
        /// </summary>
        protected override void OnAccepted()
        {
            this.OnLoad(null);
        }

        internal class History : BaseBrowserHistory<BaseBrowserHistoryRecord>
        {
            private readonly IOSBrowserHistoryManager owner;

            public History(IOSBrowserHistoryManager owner)
            {
                this.owner = owner;
            }

            public History(IOSBrowserHistoryManager owner, BaseBrowserHistoryRecord record)
                : base(record)
            {
                this.owner = owner;
            }

            /// <summary>
            /// The entry goes to the device with the other changes of the list.
            /// </summary>
            public override IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
            {
                return this.owner.SaveItem(this, completed, userState);
            }

            public override string ToString()
            {
                return this.Url;
            }
        }

        internal class HistoryList : IOSItemList<History, IBrowserHistory>, IBrowserHistoryList
        {
            private readonly IOSBrowserHistoryManager owner;

            public HistoryList(IOSBrowserHistoryManager owner)
                : base(owner)
            {
                this.owner = owner;
            }

            public IBrowserHistory Add(string title, string url, DateTime visitTime)
            {
                History item = new History(this.owner);
                item.Title = title;
                item.Url = url;
                item.VisitTime = visitTime;
                item.VisitCount = 1;
                item.LoadSuccessful = true;
                this.Add(item);
                return item;
            }

            IBrowserHistory IBrowserHistoryList.Find(int id)
            {
                return this.Find(id);
            }
        }
    }
}
