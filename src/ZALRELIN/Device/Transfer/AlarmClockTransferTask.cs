using System;
using System.Collections.Generic;
using System.Collections;
using AssemblyLoader;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Transfers alarm clocks from the source device to the destination, optionally skipping alarms
    /// that already exist there with the same time, repeat and label.
    /// </summary>
    public class AlarmClockTransferTask : ContentTransferTask, IFilterContentTransferTask
    {
        public AlarmClockTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems, TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.AlarmClock, options, completed, userState)
        {
            // Without this capability sourceReadSync and sourceStatSync stay unset, so the base
            // task has nothing to read from the source.
            if (DeviceConnectionHelper.IsCompatible(sourceDevice, DeviceCapacitabilities.CanGetAlarm))
            {
                this.sourceReadSync = sourceDevice.AlarmManager.Alarms;
                sourceStatSync = sourceDevice.AlarmManager.Alarms as IMobileStatistics;
            }
        }

        public AlarmClockTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options, SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null, options, completed, userState)
        {
        }

        /// <summary>
        /// Splits the source alarms into counted and filtered ones; with three alarms of which one
        /// is rejected by OnItemFilter, contentCount is 2 and FilterContentCount is 1.
        /// </summary>
        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            // Reset first because this can run again on reload and the counter would otherwise
            // keep growing.
            filterContentCount = 0;
            int count = 0;
            foreach (IAlarmClock alarm in sourceDevice.AlarmManager.Alarms)
            {
                if (OnItemFilter(alarm))
                {
                    count++;
                }
                else
                {
                    filterContentCount++;
                }
            }

            this.contentCount = count;

            // The size comes from the whole alarm store, not from the counted alarms, and is only
            // taken when at least one alarm passes the filter.
            if (contentCount > 0)
            {
                IMobileResDBSize resDBSize = sourceDevice.AlarmManager as IMobileResDBSize;
                if (resDBSize != null)
                {
                    this.contentSize = resDBSize.DBSize;
                }
            }

            base.OnLoadContent(sender, e);
        }

        /// <summary>
        /// Saving also needs a destination alarm list that supports per-item Save; a list with no
        /// Save flag makes the task unsavable.
        /// </summary>
        public override bool CanSave()
        {
            return base.CanSave()
                && destDevice.AlarmManager.Alarms != null
                && (((IMobileReadSync)destDevice.AlarmManager.Alarms).SyncSupports & MobileSyncSupports.Write) == MobileSyncSupports.Write;
        }

        protected override void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            // Records how many alarms the destination held before anything is added.
            this.destExitCount = destDevice.AlarmManager.Alarms.Count;
            base.OnPrepareSave(sender, e);
        }

        /// <summary>
        /// Use it to fileter item
        /// </summary>
        protected virtual bool OnItemFilter(IAlarmClock sourceMedia)
        {
            return true;
        }

        protected override void InitTasks()
        {
            base.InitTasks();
            // Only builds the default list when the caller passed no explicit items, so an
            // explicit selection is not filtered again.
            if (transferItems == null)
            {
                ArrayList items = new ArrayList();
                foreach (IAlarmClock alarm in sourceDevice.AlarmManager.Alarms)
                {
                    if (OnItemFilter(alarm))
                    {
                        items.Add(alarm);
                    }
                }
                this.transferItems = items;
            }

            this.transferCount = transferItems.Count;
        }

        /// <summary>
        /// Adds each alarm to the destination, skipping duplicates when asked, and rolls back
        /// destination changes if anything fails.
        /// </summary>
        protected override bool Transfer()
        {
            bool success = true;

            IAlarmClockManager destMedias = destDevice.AlarmManager;

            bool supportSave = (destMedias.Alarms.SupportSyncMethods & MobileSyncMethods.SaveItem) == MobileSyncMethods.SaveItem;

            this.Step = ContentTransferStep.Start;

            Transaction transaction = this.BeginTransaction(destMedias);

            try
            {
                if (transferItems == null)
                {
                    // Fallback when InitTasks did not fill the list; this path takes every source
                    // alarm without the filter.
                    transferItems = sourceDevice.AlarmManager.Alarms;
                }

                Dictionary<string, IAlarmClock> uidItems = new Dictionary<string, IAlarmClock>();
                Dictionary<string, IAlarmClock> skipDuplicateItems = new Dictionary<string, IAlarmClock>();
                // Both lookups stay empty unless SkipDuplicate is set, so every alarm is then
                // added and no UID clash is checked.
                if (this.SkipDuplicate)
                {
                    foreach (IAlarmClock alarmItem in destMedias.Alarms)
                    {
                        // Keyed by hour, minutes, repeat and label, so a later destination alarm
                        // with the same key replaces an earlier one in the lookup.
                        skipDuplicateItems[MakeSkipDuplicateDictKey(alarmItem)] = alarmItem;

                        if (!string.IsNullOrEmpty(alarmItem.UID))
                            uidItems[alarmItem.UID] = alarmItem;
                    }
                }

                foreach (IAlarmClock alarmItem in transferItems)
                {
                    // Stops at once if the user cancels or either phone goes offline; the finally
                    // block still commits or rejects.
                    if (IsCancelled || destDevice.Connection.IsOnline == false || sourceDevice.Connection.IsOnline == false)
                    {
                        return false;
                    }

                    IAlarmClock destItem;
                    skipDuplicateItems.TryGetValue(MakeSkipDuplicateDictKey(alarmItem), out destItem);
                    if (destItem == null)
                    {
                        destItem = destMedias.Alarms.Add(
                            alarmItem.Label,
                            alarmItem.Hour,
                            alarmItem.Minutes,
                            alarmItem.Repeat,
                            alarmItem.Snooze,
                            alarmItem.Vibrate
                            );

                        //Assign
                        IMobileAssignable assignable = destItem as IMobileAssignable;
                        if (assignable != null)
                        {
                            // Copies the remaining source fields onto the new alarm, which can
                            // bring the source UID along.
                            assignable.Assign(alarmItem);
                        }

                        // A copied UID that already belongs to a destination alarm gets a fresh
                        // GUID so two alarms do not share one identity.
                        if (!string.IsNullOrEmpty(destItem.UID) && uidItems.ContainsKey(destItem.UID))
                        {
                            destItem.UID = ZALRELIN.Common.GuidHelper.ToUUIDString(Guid.NewGuid());
                        }

                        if (supportSave)
                        {
                            curTask = ((IMobileItemSync)destItem).Save(new SyncItemCompletedHandler(this.OnSaveItemCompleted), null);
                            if (curTask != null)
                            {
                                // Inside a transaction the save is left to the commit, so it is
                                // not run here.
                                if (!this.inTransaction)
                                {
                                    success &= base.ExecuteTask(curTask, this.ItemWeight);
                                }
                                this.curTask = null;
                            }
                        }
                    }
                    else
                    {
                        // Duplicates are reported as Existed so progress and result counts still
                        // cover every item.
                        duplicatedCount++;
                        Loger.Warn(string.Format("Transfer skip duplicate AlarmClock title:{0}, time:{1}:{2}, repeats:{3}", alarmItem.Label, alarmItem.Hour, alarmItem.Minutes, alarmItem.Repeat));
                        OnSaveItemCompleted(destItem, new SyncItemCompletedEventArgs(null, destItem, SyncResult.Existed, 0, string.Empty));
                    }
                }

                // Devices that only support batch saving get one list save after the loop; the
                // mask test is true only when BatchSave is set and Save is not.
                if (!IsCancelled && !this.inTransaction
                    && (destMedias.Alarms.SupportSyncMethods & (MobileSyncMethods.BatchSave | MobileSyncMethods.SaveItem)) == MobileSyncMethods.BatchSave)
                {
                    curTask = ((IMobileListSync)destMedias.Alarms).Save(null, new SyncItemCompletedHandler(this.OnSaveItemCompleted), null);
                    if (curTask != null)
                    {
                        success &= base.ExecuteTask(curTask, 1);
                        this.curTask = null;
                    }
                }
            }
            finally
            {
                // Commit runs even after an early return or exception; any failure then discards
                // all pending destination changes.
                success &= this.Commit(transaction, this.AutoRemainWeight);
                if (!success)
                {
                    destMedias.Alarms.RejectChanges();
                }
            }
            return success;
        }

        /// <summary>
        /// For example 7:30 with repeat R and label "Work" gives "7_30_R_Work"; the label goes last
        /// and is compared exactly.
        /// </summary>
        string MakeSkipDuplicateDictKey(IAlarmClock item)
        {
            return string.Format("{0}_{1}_{2}_{3}", item.Hour, item.Minutes, item.Repeat, item.Label);
        }

        public override IMobileResManager SourceContentManager
        {
            get { return sourceDevice.AlarmManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return destDevice.AlarmManager; }
        }

        #region IFilterContentTransferTask Members

        private int filterContentCount;
        public int FilterContentCount
        {
            get
            {
                return this.filterContentCount;
            }
        }

        #endregion
    }
}
