using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Copies records (messages, call logs, events, notes, blocked numbers, app names) from the
    /// source's manager into the destination's, as RemindersTransferTask does reminders: each
    /// record is added to the destination and filled from the source, saved on its own when the
    /// destination saves items one by one, else with one save of the list; all inside a
    /// destination transaction when there is one, and the destination's changes are rejected
    /// when anything failed. With SkipDuplicate a record the destination already has (same key)
    /// is left out.
    /// </summary>
    public abstract class RecordsTransferTask : ContentTransferTask
    {
        protected RecordsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferContentType contentType, TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, contentType, options, completed, userState)
        {
        }

        #region what each kind of record gives
        /// <summary>
        /// The source's records of this kind.
        /// </summary>
        protected abstract ICollection SourceRecords { get; }

        /// <summary>
        /// The destination's records of this kind.
        /// </summary>
        protected abstract IEnumerable DestRecords { get; }

        /// <summary>
        /// The destination list (or manager) saved as a whole and rolled back on failure.
        /// </summary>
        protected abstract object DestList { get; }

        /// <summary>
        /// Adds a copy of the source record to the destination and returns it (null when it
        /// could not be added).
        /// </summary>
        protected abstract IDataItem AddRecord(object sourceRecord);

        /// <summary>
        /// What makes two records the same for SkipDuplicate; null never matches.
        /// </summary>
        protected virtual string GetRecordKey(object record)
        {
            return null;
        }

        /// <summary>
        /// Whether records the destination already has are left out (the SkipDuplicate option).
        /// </summary>
        protected virtual bool SkipDuplicates
        {
            get { return this.SkipDuplicate; }
        }

        /// <summary>
        /// Whether a source record is transferred at all.
        /// </summary>
        protected virtual bool IsTransferRecord(object record)
        {
            IDataItem item = record as IDataItem;
            return item == null || item.ItemState != DataItemState.Deleted;
        }
        #endregion

        /// <summary>
        /// Copies the source's values into a destination item through its Assign, when it has
        /// one; returns false when it has none (the caller then copies the fields itself).
        /// </summary>
        protected static bool AssignFrom(object destItem, object sourceItem)
        {
            IMobileAssignable assign = destItem as IMobileAssignable;
            if (assign == null)
            {
                return false;
            }
            assign.Assign(sourceItem);
            return true;
        }

        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            int count = 0;
            foreach (object record in this.SourceRecords)
            {
                if (IsTransferRecord(record))
                {
                    count++;
                }
            }
            this.contentCount = count;
            if (count > 0)
            {
                IMobileResDBSize dbSize = this.SourceContentManager as IMobileResDBSize;
                if (dbSize != null)
                {
                    this.contentSize = dbSize.DBSize;
                }
            }
            base.OnLoadContent(sender, e);
        }

        protected override void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            int count = 0;
            foreach (object record in this.DestRecords)
            {
                count++;
            }
            this.destExitCount = count;
            base.OnPrepareSave(sender, e);
        }

        protected override void InitTasks()
        {
            base.InitTasks();
            if (this.transferItems == null)
            {
                ArrayList items = new ArrayList();
                foreach (object record in this.SourceRecords)
                {
                    if (IsTransferRecord(record))
                    {
                        items.Add(record);
                    }
                }
                this.transferItems = items;
            }
            this.transferCount = this.transferItems.Count;
        }

        public override bool CanSave()
        {
            return base.CanSave() && this.DestList != null;
        }

        protected override bool Transfer()
        {
            bool result = true;
            this.Step = ContentTransferStep.Start;

            object destList = this.DestList;
            IMobileSync destSync = destList as IMobileSync ?? this.DestWriteSync;
            MobileSyncMethods methods = destSync == null ? MobileSyncMethods.Save : destSync.SupportSyncMethods;
            bool saveItems = (methods & MobileSyncMethods.SaveItem) == MobileSyncMethods.SaveItem;

            Transaction trans = BeginTransaction(this.DestContentManager);
            try
            {
                Dictionary<string, object> existing = new Dictionary<string, object>();
                if (this.SkipDuplicates)
                {
                    foreach (object record in this.DestRecords)
                    {
                        string key = GetRecordKey(record);
                        if (key != null)
                        {
                            existing[key] = record;
                        }
                    }
                }

                foreach (object record in this.transferItems)
                {
                    if (this.IsCancelled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                    {
                        return false;
                    }
                    string key = this.SkipDuplicates ? GetRecordKey(record) : null;
                    object same;
                    if (key != null && existing.TryGetValue(key, out same))
                    {
                        this.duplicatedCount++;
                        OnSaveItemCompleted(same, new SyncItemCompletedEventArgs(null, same, SyncResult.Success,
                            0, string.Empty, SyncItemAction.NoAction));
                        continue;
                    }

                    IDataItem destItem = AddRecord(record);
                    if (destItem == null)
                    {
                        result = false;
                        OnSaveItemCompleted(record, new SyncItemCompletedEventArgs(null, record, SyncResult.Failed,
                            0, string.Empty, SyncItemAction.Add));
                        continue;
                    }

                    IMobileItemSync itemSync = destItem as IMobileItemSync;
                    if (saveItems && itemSync != null)
                    {
                        this.curTask = itemSync.Save(new SyncItemCompletedHandler(OnSaveItemCompleted), null);
                        if (this.curTask != null && !this.inTransaction)
                        {
                            result &= ExecuteTask(this.curTask, 0);
                        }
                        this.curTask = null;
                    }
                    else
                    {
                        // Without a save of its own the record is done once added; the list save
                        // below writes it.
                        OnSaveItemCompleted(destItem, new SyncItemCompletedEventArgs(null, destItem, SyncResult.Success,
                            0, string.Empty, SyncItemAction.Add));
                    }
                }

                if (!this.IsCancelled && !this.inTransaction && !saveItems)
                {
                    IMobileWriteSync writeSync = destList as IMobileWriteSync ?? this.DestContentManager as IMobileWriteSync;
                    if (writeSync != null)
                    {
                        this.curTask = writeSync.Save(null, null);
                        if (this.curTask != null)
                        {
                            result &= ExecuteTask(this.curTask, 0);
                            this.curTask = null;
                        }
                    }
                    FireChildTasksCompleted(result);
                }
            }
            finally
            {
                result &= Commit(trans, AutoRemainWeight);
                if (!result)
                {
                    RejectDestChanges(destList);
                }
            }
            return result;
        }

        /// <summary>
        /// Drops the changes made to the destination list.
        /// </summary>
        protected virtual void RejectDestChanges(object destList)
        {
            IDataItemList list = destList as IDataItemList;
            if (list != null)
            {
                list.RejectChanges();
            }
        }
    }
}
