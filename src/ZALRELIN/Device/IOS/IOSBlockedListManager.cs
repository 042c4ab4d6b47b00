using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The numbers and addresses the device blocks, read from and written to its block list
    /// (com.apple.cmfsyncagent.plist) through BlockedListDB; changes reach the device by a restore
    /// of the file.
    /// </summary>
    internal class IOSBlockedListManager : IOSWritableContentManager, IBlockedListManager, IMobileResDBSize
    {
        private const string BlockListPath = "Library/Preferences/com.apple.cmfsyncagent.plist";
        private readonly BlockedCallList blockedList;
        private long dbSize;

        public IOSBlockedListManager(IOSDevice device)
            : base(device)
        {
            this.blockedList = new BlockedCallList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.BlockedList; }
        }

        public IBlockedCallList BlockedList
        {
            get { return this.blockedList; }
        }

        public long DBSize
        {
            get { return this.dbSize; }
        }

        protected override bool OnLoad(AsyncTask task)
        {
            List<BlockedItem> items = new List<BlockedItem>();
            BlockedListDB db = new BlockedListDB(this.GetDBFile("HomeDomain", BlockListPath));
            if (db.Exists)
            {
                foreach (IOSBlockedCallItemRecord record in db.GetItems())
                {
                    items.Add(new BlockedItem(record));
                }
            }
            this.dbSize = db.GetDBSize();
            this.blockedList.Reload(items);
            this.statItem.Set(items.Count, this.dbSize);
            return true;
        }

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            BlockedItem[] changes = DeletedFirst(this.blockedList.GetChanges());
            if (changes.Length == 0)
            {
                return true;
            }
            // A device that never blocked anything gets the file made.
            BlockedListDB db = new BlockedListDB(this.GetNewFile("HomeDomain", BlockListPath));
            string locale = ((IOSDeviceInfo)this.device.DeviceInfo).Locale;
            string country = locale != null && locale.Length >= 5 ? locale.Substring(3, 2).ToLowerInvariant() : string.Empty;
            foreach (BlockedItem item in changes)
            {
                db.UpdateItem(item, country);
            }
            db.Commit();
            files.Add(new KeyValuePair<string, string>("HomeDomain", BlockListPath));
            return true;
        }

        protected override void OnClear()
        {
            this.blockedList.Clear();
        }

        /// <summary>
        /// The entries' places follow the written file: it is read again.
        /// </summary>
        protected override void OnAccepted()
        {
            this.OnLoad(null);
        }

        internal class BlockedItem : DataItem<IOSBlockedCallItemRecord>, IIOSBlockedCallItem
        {
            public BlockedItem()
            {
            }

            public BlockedItem(IOSBlockedCallItemRecord record)
                : base(record)
            {
            }

            public int Id { get { return this.Record.id; } }
            public string Number { get { return this.Record.number; } set { this.Record.number = value; } }
            public string UnCanonNumber { get { return this.Record.unCanonNumber; } set { this.Record.unCanonNumber = value; } }
            public string CountryCode { get { return this.Record.countryCode; } set { this.Record.countryCode = value; } }
            public BlockedItemType ItemType { get { return this.Record.itemType; } set { this.Record.itemType = value; } }
            public int ItemVersion { get { return this.Record.itemVersion; } set { this.Record.itemVersion = value; } }

            public override string ToString()
            {
                return this.Number;
            }
        }

        internal class BlockedCallList : IOSItemList<BlockedItem, IBlockedCallItem>, IBlockedCallList
        {
            public BlockedCallList(IOSBlockedListManager owner)
                : base(owner)
            {
            }

            /// <summary>
            /// A new entry: an email address when the number holds an @, else a phone number.
            /// </summary>
            public IBlockedCallItem Add(string number, string unCanonNumber)
            {
                BlockedItem item = new BlockedItem();
                item.Number = number;
                item.UnCanonNumber = string.IsNullOrEmpty(unCanonNumber) ? number : unCanonNumber;
                item.ItemType = number != null && number.IndexOf('@') >= 0 ? BlockedItemType.Email : BlockedItemType.Number;
                item.ItemVersion = 1;
                this.Add(item);
                return item;
            }

            IBlockedCallItem IBlockedCallList.Find(int id)
            {
                return this.Find(id);
            }
        }
    }
}
