/*
 * Copies reminders from one device to another. Content count is the full source list size, and the
 * size comes from the source database when available. Transfer can build an index of destination
 * reminders keyed by title and due time. Each source reminder is then either reported as a
 * successful duplicate or added and filled in. Writes happen per item when the destination
 * supports that, otherwise as one list save at the end. A failure rejects the destination's
 * pending changes.
 */
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Connection.Device;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    public class RemindersTransferTask : ContentTransferTask, IContentTransferTask
    {
        public RemindersTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, System.Collections.ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Reminders, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_REMINDERS", "Reminders");
            // The source reminder list is handed to the base for reading only when the device is
            // compatible with note content reading.
            if (DeviceConnectionHelper.IsCompatible(sourceDevice, DeviceCapacitabilities.ReadContentNoteSync))
            {
                this.sourceReadSync = sourceDevice.ReminderManager.Reminders;
            }
        }

        public RemindersTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as System.Collections.ICollection, options, completed, userState) { }

        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            // The size is filled in only when at least one reminder exists and the manager reports
            // a database size.
            this.contentCount = this.sourceDevice.ReminderManager.Reminders.Count;
            if (contentCount > 0)
            {
                IMobileResDBSize sqlite = sourceDevice.ReminderManager as IMobileResDBSize;
                if (sqlite != null)
                {
                    this.contentSize = sqlite.DBSize;
                }
            }
            base.OnLoadContent(sender, e);
        }

        protected override void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            // Records how many reminders the destination held before saving.
            this.destExitCount = destDevice.ReminderManager.Reminders.Count;
            base.OnPrepareSave(sender, e);
        }

        protected override void InitTasks()
        {
            base.InitTasks();

            if (transferItems == null)
            {
                this.transferItems = sourceDevice.ReminderManager.Reminders as System.Collections.ICollection;
            }
            // Every reminder counts, with no filtering by kind.
            this.transferCount = this.transferItems.Count;
        }

        public override bool CanSave()
        {
            return base.CanSave() && (this.destDevice.ReminderManager.Reminders != null
                && (this.destDevice.ReminderManager.Reminders.SyncSupports & MobileSyncSupports.Write) == MobileSyncSupports.Write);
        }

        /// <summary>
        /// Two reminders share a key only when both the title and the text of DueTime.ToString()
        /// are equal.
        /// </summary>
        private string MakeSkipDuplicateDictKey(IReminder item)
        {
            return item.Title + "_" + item.DueTime.ToString();
        }

        protected override bool Transfer()
        {
            bool result = true;
            this.Step = ContentTransferStep.Start;

            IReminderManager destManager = destDevice.ReminderManager;
            MobileSyncMethods methods = destManager.Reminders.SupportSyncMethods;
            bool supportSmartSync = (methods & MobileSyncMethods.SaveItem) == MobileSyncMethods.SaveItem;

            ContentTransferTask.Transaction trans = this.BeginTransaction(destManager);
            try
            {
                // Repeats the default from InitTasks, so a null selection still means the full
                // source list.
                if (this.transferItems == null)
                {
                    this.transferItems = sourceDevice.ReminderManager.Reminders as System.Collections.ICollection;
                }
                Dictionary<string, IReminder> skipDuplicateDict = new Dictionary<string, IReminder>();
                // The index is built only when SkipDuplicate is set. Otherwise it stays empty and
                // every item is added. If several destination reminders share a key, the last one
                // wins.
                if (SkipDuplicate)
                {
                    foreach (IReminder item in destManager.Reminders)
                    {
                        skipDuplicateDict[MakeSkipDuplicateDictKey(item)] = item;
                    }
                }
                foreach (IReminder item in this.transferItems)
                {
                    if (base.IsCancelled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                    {
                        return false;
                    }
                    IReminder destItem;
                    // Reminders added during this run are not indexed, so two identical source
                    // reminders are both added.
                    skipDuplicateDict.TryGetValue(MakeSkipDuplicateDictKey(item), out destItem);
                    if (destItem != null)
                    {
                        duplicatedCount++;
                        Loger.Warn(string.Format("Transfer skip duplicate Reminder Title:{0},{1}", destItem.Title, destItem.DueTime.ToString()));
                        // Duplicates are reported as successful adds so that progress still
                        // advances.
                        OnSaveItemCompleted(destItem, new SyncItemCompletedEventArgs(null, destItem, SyncResult.Success,
                            0, string.Empty, SyncItemAction.Add));
                    }
                    else
                    {
                        // Created with its title and due time, then filled by assignment or field
                        // by field.
                        destItem = destManager.Reminders.Add(item.Title, item.DueTime);
                        IMobileAssignable assign = destItem as IMobileAssignable;
                        if (assign != null)
                        {
                            assign.Assign(item);
                        }
                        else
                        {
                            destItem.Description = item.Description;
                            destItem.DueTime = item.DueTime;
                            destItem.CompletionTime = item.CompletionTime;
                            destItem.Priority = item.Priority;
                            destItem.List = item.List;
                            destItem.Location = item.Location;
                            destItem.LocationTitle = item.LocationTitle;
                            destItem.Repeat = item.Repeat;
                            destItem.RepeatCount = item.RepeatCount;
                            destItem.RepeatInterval = item.RepeatInterval;
                            destItem.RepeatDays = item.RepeatDays;
                            destItem.RepeatWeekOfMonth = item.RepeatWeekOfMonth;
                            destItem.RepeatWeekDay = item.RepeatWeekDay;
                            destItem.EndRepeatTime = item.EndRepeatTime;
                        }
                        if (supportSmartSync)
                        {
                            curTask = destItem.Save(
                                new SyncItemCompletedHandler(this.OnSaveItemCompleted), null);
                            // Inside a transaction the save task is left to the transaction rather
                            // than run here.
                            if (!inTransaction)
                                result &= ExecuteTask(curTask, 0);
                        }
                        else
                        {
                            // Without per-item saving, the item is reported done immediately. The
                            // write itself happens in the list save below.
                            OnSaveItemCompleted(destItem, new SyncItemCompletedEventArgs(null, destItem, SyncResult.Success,
                                                0, string.Empty, SyncItemAction.Add));
                        }
                    }
                }
                // Runs only outside a transaction, only when not cancelled, and only when the
                // destination supports Save without SaveItem. Child completion is signalled only
                // in this branch.
                if (!base.IsCancelled && !inTransaction && (methods & (MobileSyncMethods.Save | MobileSyncMethods.SaveItem)) == MobileSyncMethods.Save)
                {
                    this.curTask = destManager.Reminders.Save();
                    if (curTask != null)
                    {
                        result &= ExecuteTask(curTask, 0);
                        curTask = null;
                    }
                    FireChildTasksCompleted(result);
                }
            }
            finally
            {
                // Commits even when the loop returned early. Changes are rejected if the commit or
                // any earlier save failed.
                result &= Commit(trans, 0);
                if (!result)
                {
                    destManager.Reminders.RejectChanges();
                }
            }
            return result;
        }

        #region ITransferTask Members

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.ReminderManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.ReminderManager; }
        }

        public override double RecordSampleSpeed { get { return 5.31; } }

        #endregion
    }
}
