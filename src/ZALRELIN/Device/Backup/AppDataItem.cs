/*
 * Wraps one application data entry as a file media item owned by an AppItem and backed by an
 * AppDataItemRecord. New items take their directory and storage medium directly. Records loaded
 * from storage have missing Path, FileName, Extension and Title filled in from their Directory.
 * The file manager comes from the owning app's device, and the recorded size is refreshed from the
 * local copy each time a put completes.
 */
using System;

using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Utility;

namespace ZALRELIN.Device.Backup
{
    internal class AppDataItem : FileMedia<AppDataItemRecord>, IAppDataItem
    {
        private AppItem owner;

        internal AppDataItem(AppItem owner, string directory, string fullName, StoreMedium storeMedium)
            : base(fullName)
        {
            this.owner = owner;
            this.Record.Directory = directory;
            this.Record.StoreMedium = storeMedium;
        }

        public AppDataItem(AppItem owner, AppDataItemRecord record)
        {
            this.owner = owner;

            // Gaps are filled only when Directory is non-empty, and each field is filled only when
            // it is empty, so stored values win. Title comes after FileName so it can fall back to
            // the name that was just derived.
            if (!String.IsNullOrEmpty(record.Directory))
            {
                if (String.IsNullOrEmpty(record.Path)) { record.Path = record.Directory; }
                if (String.IsNullOrEmpty(record.FileName)) { record.FileName = System.IO.UnixPath.GetFileName(record.Directory); }
                if (String.IsNullOrEmpty(record.Extension)) { record.Extension = System.IO.UnixPath.GetExtensionWithoutDot(record.Directory); }
                if (String.IsNullOrEmpty(record.Title)) { record.Title = record.FileName; }
            }

            this.Record = record;
        }

        public override void Assign(object source)
        {
            base.Assign(source);

            IAppDataItem appDataItem = source as IAppDataItem;

            if (appDataItem != null)
            {
                // After the base copy, only Directory is taken from another IAppDataItem.
                this.Record.Directory = appDataItem.Directory;        
            }
        }

        protected override void OnPut(object sender, SyncCompletedEventArgs e)
        {
            // Refreshes the size from the local file once the put has finished.
            this.Record.Size = this.FileManager.FileSize(this.LocalPath);
        }

        public override FileManager FileManager      
        {
            get { return this.owner.Owner.Device.FileManager; }
        }

        public string Directory
        {
            get { return this.Record.Directory; }
        }

        /// <summary>
        /// This is a constant -1 and is never read from the record.
        /// </summary>
        public int Id
        {
            get { return -1; }
        }
    }
}
