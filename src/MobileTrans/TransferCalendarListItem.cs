/*
 * Copies every calendar and calendar event from the source device to the destination device as one
 * entry in a transfer list. PrepareTransfer runs the destination's save check, Transfer loads the
 * source data if needed and prepares the destination, and then TransferCalendars writes the data.
 * TransferCalendars groups source events by calendar title and reuses or creates a destination
 * calendar for each group. It then writes the events one at a time, in batched transactions, or in
 * one bulk save, depending on the sync methods the destination reports. The callbacks turn save
 * and commit results into progress steps and into the final StepState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ZALRELIN.Device;
using DORLAVIO.Localization;

namespace MobileTrans
{
    [DesignerCategoryAttribute("Code")]
    class TransferCalendarListItem : TransferListItem
    {
        public TransferCalendarListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask)
            : base(initialID, sourceDevice, destDevice, rootTask)
        {
            listType = UI.TransferContent.Calendar;
        }

        /// <summary>
        /// TotalCount is the number of source events, or 0 when the source has no calendar manager;
        /// the progress callbacks measure against it.
        /// </summary>
        protected override void Init()
        {
            GroupName = ML.GetText("INF_BACKUP_CALENDAR", "Calendar");
            TotalCount =
                (sourceDevice.CalendarManager == null) ? 0 : sourceDevice.CalendarManager.Events.Count;
        }

        public override void PrepareTransfer()
        {
            StepState = StepStates.Loading;
            // The prepare step runs only when the destination calendar manager implements
            // IMobilePrepareSaveSync; otherwise only the base preparation runs.
            IMobilePrepareSaveSync prepareSaveData = destDevice.CalendarManager as IMobilePrepareSaveSync;

            if (prepareSaveData != null)
            {
                PurposeOfPrepareSave p = PurposeOfPrepareSave.Restore;
                // A transfer that cleans the destination first is checked with the Backup purpose,
                // and any other transfer with Restore; Transfer makes the same choice for
                // PrepareSave.
                if (rootTask.CleanBeforeTransfer)
                {
                    p = PurposeOfPrepareSave.Backup;
                }
                curTask = prepareSaveData.CheckSave(p, null, null);
                if (curTask != null)
                {
                    curTask.StepChanged += new IAsyncTaskStepEventHandler(OnCheckSaveStepChanged);
                    curTask.WaitDone();
                    curTask = null;
                }
            }
            base.PrepareTransfer();
        }

        public override bool Transfer()
        {
            StepState = StepStates.Loading;
            // Source events are loaded, and waited for, only when the source is not already
            // synchronized, so a second transfer does not reload them.
            if (sourceDevice.CalendarManager != null)
            {
                if (sourceDevice.CalendarManager.SyncState != SyncState.Synchronized)
                {
                    PhoneTransferTrace.Log("[PT] LoadData.CalendarManager.Load");
                    curTask = sourceDevice.CalendarManager.Load(null);
                    curTask.WaitDone();
                    curTask = null;
                }
            }
            // Cancellation is checked after the load and again after the destination is prepared,
            // so no calendar is written once the user cancels.
            if (rootTask.IsCanceled)
            {
                return false;
            }

            IMobilePrepareSaveSync prepareSaveData = destDevice.CalendarManager as IMobilePrepareSaveSync;
            if (prepareSaveData != null)
            {
                PurposeOfPrepareSave p = PurposeOfPrepareSave.Restore;
                if (rootTask.CleanBeforeTransfer)
                {
                    p = PurposeOfPrepareSave.Backup;
                }
                curTask = prepareSaveData.PrepareSave(p, null, null);
                if (curTask != null)
                {
                    curTask.WaitDone();
                }
                curTask = null;
            }

            StepState = StepStates.Loaded;
            if (rootTask.IsCanceled)
            {
                return false;
            }

            return TransferCalendars();
        }


        /// <summary>
        /// Returns true only if no step failed; an early false return for cancellation or a lost
        /// connection still passes through the finally block.
        /// </summary>
        private bool TransferCalendars()
        {
            StepState = StepStates.Start;
            bool result = true;
            MobileSyncMethods methods = destDevice.CalendarManager.SupportSyncMethods;
            // Batching needs both the WriteOnlySync flag and an IMobileTransaction destination;
            // itemComplete means each calendar and event is saved on its own.
            bool batchTransaction = ((MobileSyncMethods.WriteOnlySync & methods) == MobileSyncMethods.WriteOnlySync);
            IMobileTransaction transaction = destDevice.CalendarManager as IMobileTransaction;
            batchTransaction = batchTransaction && (transaction != null);
            bool itemComplete = ((MobileSyncMethods.SingleItemsSync & methods) == MobileSyncMethods.SingleItemsSync);

            int uncommittedCount = 0;
            // 100 is the batch size only when batching is off; with batching the transaction's
            // BatchCount replaces it.
            int batchCount = 100;
            bool inTransation = false;
            if (batchTransaction)
            {
                batchCount = transaction.BatchCount;
                // inTransation records whether a transaction is open now, and it controls waiting,
                // counting and the final commit.
                inTransation = transaction.BeginTransaction();
            }
            try
            {
                //add calendar
                Dictionary<ICalendar, List<ICalendarEvent>> eventDict = new Dictionary<ICalendar, List<ICalendarEvent>>();
                Dictionary<string, ICalendar> sourceCalendarDict = new Dictionary<string, ICalendar>();
                foreach (ICalendar item in sourceDevice.CalendarManager.Calendars)
                {
                    // Calendars are keyed by title, and the first calendar with a given title
                    // wins. Events of a later calendar with the same title are grouped under that
                    // first one.
                    if (!sourceCalendarDict.ContainsKey(item.Title))
                    {
                        sourceCalendarDict.Add(item.Title, item);
                        eventDict.Add(item, new List<ICalendarEvent>());
                    }
                }
                foreach (ICalendarEvent item in sourceDevice.CalendarManager.Events)
                {
                    if (rootTask.IsCanceled || !destDevice.Connection.IsOnline || !sourceDevice.Connection.IsOnline)
                    {
                        StepState = StepStates.Failed;
                        return false;
                    }

                    // Events that start more than one second after they end are skipped; for
                    // example, a start of 10:00:02 and an end of 10:00:00 is dropped, while a
                    // start of 10:00:01 is kept.
                    if (item.StartTime > item.EndTime.AddSeconds(1))
                    {
                        continue;
                    }
                    string key = item.CalendarName;
                    if (string.IsNullOrEmpty(key))
                    {
                        // An event with no calendar name takes the title of the source calendar
                        // whose Id matches its CalendarId.
                        key = sourceDevice.CalendarManager.Calendars.Find(item.CalendarId).Title;
                    }
                    eventDict[sourceCalendarDict[key]].Add(item);
                }

                if (result)
                {
                    Dictionary<string, ICalendar> destCalendarDict = new Dictionary<string, ICalendar>();
                    // Destination calendars with a duplicate title are logged and ignored, so
                    // incoming events always go to the first calendar with that title.
                    foreach (ICalendar item in destDevice.CalendarManager.Calendars)
                    {
                        if (destCalendarDict.ContainsKey(item.Title))
                        {
                            Console.WriteLine("TransferCalendars error:" + item.Title + ", is in destCalendarDict");
                            continue;
                        }
                        destCalendarDict.Add(item.Title, item);
                    }

                    foreach (KeyValuePair<ICalendar, List<ICalendarEvent>> item in eventDict)
                    {
                        int calendarId = 0;

                        ICalendar calendar;
                        // A matching title reuses the destination calendar's Id. A source calendar
                        // with no match and no events creates nothing, and its Id of 0 is never
                        // used because its event list is empty.
                        if (destCalendarDict.TryGetValue(item.Key.Title, out calendar))
                        {
                            calendarId = calendar.Id;
                        }
                        else if (item.Value.Count > 0)
                        {
                            ICalendar newCalendar = destDevice.CalendarManager.Calendars.Add();
                            IMobileAssignable assign = newCalendar as IMobileAssignable;
                            if (assign != null)
                            {
                                // Assign copies the whole calendar where the destination supports
                                // it; otherwise only the title and account name and type are set.
                                assign.Assign(item.Key);
                            }
                            else
                            {
                                newCalendar.Title = item.Key.Title;
                                newCalendar.AccountName = item.Key.AccountName;
                                newCalendar.AccountType = item.Key.AccountType;
                            }

                            if (itemComplete)
                            {
                                IAsyncTask task = newCalendar.Save();
                                // Inside a transaction the save is not awaited, because the commit
                                // writes it; this means newCalendar.Id is read before that commit.
                                if (!inTransation && task != null)
                                {
                                    task.WaitDone();
                                    task = null;
                                }
                            }

                            calendarId = newCalendar.Id;
                        }

                        foreach (ICalendarEvent sourceItem in item.Value)
                        {
                            if (rootTask.IsCanceled || !destDevice.Connection.IsOnline || !sourceDevice.Connection.IsOnline)
                            {
                                StepState = StepStates.Failed;
                                result = false;
                                return false;
                            }

                            ICalendarEvent destItem = destDevice.CalendarManager.Events.Add();
                            IMobileAssignable assign = destItem as IMobileAssignable;
                            if (assign != null)
                            {
                                assign.Assign(sourceItem);
                            }

                            // CalendarId is set after Assign, so it overrides any id copied from
                            // the source event.
                            destItem.CalendarId = calendarId;

                            bool resultd = false;
                            if (itemComplete)
                            {
                                curTask = destItem.Save(OnItemComplete);
                                if (!inTransation && curTask != null)
                                {
                                    resultd = curTask.WaitDone();
                                    curTask = null;
                                }
                            }
                            if (inTransation)
                            {
                                uncommittedCount++;
                            }
                            // With batchCount 100, the 100th event commits the open transaction,
                            // resets the counter and opens a new transaction; a batchCount of 0 or
                            // less means only the final commit in the finally block happens.
                            if (inTransation && batchCount > 0 && uncommittedCount >= batchCount)
                            {
                                curTask = transaction.Commit();
                                curTask.WaitDone();
                                curTask = null;
                                uncommittedCount = 0;
                                inTransation = transaction.BeginTransaction();
                            }
                        }
                    }

                    //sync after item added
                    if (!batchTransaction && (methods & MobileSyncMethods.SingleItemsSync) != MobileSyncMethods.SingleItemsSync)
                    {
                        curTask = destDevice.CalendarManager.Calendars.Save();
                        if (curTask != null)
                        {
                            curTask.WaitDone();
                            curTask = null;
                        }
                        curTask = destDevice.CalendarManager.Events.Save(OnBatchSaveComplete, OnItemComplete);
                        if (curTask != null)
                        {
                            // The result of the event save decides success; the calendar save's
                            // result is not checked.
                            if (curTask.WaitDone())
                            {
                                StepState = StepStates.Finish;
                                result = true;
                            }
                            else
                            {
                                StepState = StepStates.Failed;
                                result = false;
                            }
                        }
                    }
                }
            }
            catch (Exception exx)
            {
                // Exceptions are logged and the transfer is reported as failed.
                Console.WriteLine("TransferCalendars error:" + exx.ToString());
                StepState = StepStates.Failed;
                result = false;
            }
            finally
            {
                //Commit
                if (inTransation)
                {
                    // A cancelled transfer rolls back the open transaction, and any other transfer
                    // commits it.
                    if (rootTask.IsCanceled)
                    {
                        transaction.Rollback();
                    }
                    else
                    {
                        curTask = transaction.Commit(OnCommitCallBackup);

                        if (curTask != null)
                        {
                            // Success requires both a completed commit and no earlier failure.
                            // After an early return from the try block the returned false is
                            // already fixed, so these assignments do not change it.
                            if (curTask.WaitDone() && result)
                            {
                                StepState = StepStates.Finish;
                                result = true;
                            }
                            else
                            {
                                StepState = StepStates.Failed;
                                result = false;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A successful bulk save moves progress to the end in one step; for example, TotalCount 50
        /// and CurrentIndex 45 give a step of 5.
        /// </summary>
        private void OnBatchSaveComplete(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
            {
                if (CurrentIndex < TotalCount)
                {
                    ShowProgressStep(TotalCount - CurrentIndex, true);
                }
            }
        }

        /// <summary>
        /// Only successful items advance the progress, but a progress event is raised for every
        /// item, with CurrentIndex as the percentage argument.
        /// </summary>
        private void OnItemComplete(object sender, SyncItemCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
            {
                ShowProgressStep(1, true);
            }
            this.OnSaveProgress(this, new ProgressChangedEventArgs(CurrentIndex, this));
        }

        private void OnCommitCallBackup(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
            {
                StepState = StepStates.Finish;
            }
            else
            {
                StepState = StepStates.Failed;
                // A failed commit drops the pending calendar and event changes on the destination.
                destDevice.CalendarManager.Calendars.RejectChanges();
                destDevice.CalendarManager.Events.RejectChanges();
            }
        }
    }
}
