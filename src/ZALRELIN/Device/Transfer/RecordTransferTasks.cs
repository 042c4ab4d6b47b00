using System;
using System.Collections;
using System.Collections.Generic;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Copies text messages: each message goes into the destination thread with the same
    /// numbers (made when missing), with its attachments.
    /// </summary>
    public class MessagesTransferTask : RecordsTransferTask, IMesssageTransferTask
    {
        private ICollection transferThreads;

        public MessagesTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Messages, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_MESSAGES", "Messages");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.SmsManager.Threads as IMobileReadSync;
                this.sourceStatSync = sourceDevice.SmsManager as IMobileStatistics;
            }
        }

        public MessagesTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        /// <summary>
        /// The threads chosen; their messages are the selection.
        /// </summary>
        public ICollection TransferThreads
        {
            get { return this.transferThreads; }
            set
            {
                this.transferThreads = value;
                this.TransferItems = value == null ? null : GetMessages(value);
            }
        }

        private static ArrayList GetMessages(IEnumerable threads)
        {
            ArrayList result = new ArrayList();
            foreach (ISmsThread thread in threads)
            {
                foreach (ISmsItem item in thread.Items)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public override bool HasAttachment
        {
            get
            {
                foreach (ISmsThread thread in this.sourceDevice.SmsManager.Threads)
                {
                    foreach (ISmsItem item in thread.Items)
                    {
                        if (item.Attachments != null && item.Attachments.Count > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        protected override ICollection SourceRecords
        {
            get
            {
                // A phone's threads read their messages on demand: those not read yet are read here.
                foreach (ISmsThread thread in this.sourceDevice.SmsManager.Threads)
                {
                    IMobileReadSync items = thread.Items as IMobileReadSync;
                    if (items != null && !IMobileReadSyncHelper.IsLoaded(items.SyncState))
                    {
                        items.Load(null, null).WaitDone();
                    }
                }
                return GetMessages(this.sourceDevice.SmsManager.Threads);
            }
        }

        protected override IEnumerable DestRecords
        {
            get { return GetMessages(this.destDevice.SmsManager.Threads); }
        }

        protected override object DestList
        {
            get { return this.destDevice.SmsManager.Threads; }
        }

        protected override string GetRecordKey(object record)
        {
            ISmsItem item = (ISmsItem)record;
            return string.Format("{0}|{1}|{2:o}|{3}", item.SmsType, item.Number, item.Time, item.Body);
        }

        /// <summary>
        /// The source thread a message belongs to.
        /// </summary>
        private ISmsThread FindSourceThread(ISmsItem item)
        {
            foreach (ISmsThread thread in this.sourceDevice.SmsManager.Threads)
            {
                if (thread.Items.Contains(item))
                {
                    return thread;
                }
            }
            return null;
        }

        protected override IDataItem AddRecord(object sourceRecord)
        {
            ISmsItem source = (ISmsItem)sourceRecord;
            ISmsThread sourceThread = FindSourceThread(source);
            string[] numbers = sourceThread != null && sourceThread.Numbers != null && sourceThread.Numbers.Length > 0
                ? sourceThread.Numbers : new string[] { source.Number };

            ISmsThreadList destThreads = this.destDevice.SmsManager.Threads;
            ISmsThread destThread = destThreads.Find(numbers) ?? destThreads.Add(0, numbers, source.Time);
            if (destThread == null)
            {
                return null;
            }
            ISmsItem dest = destThread.Items.Add(source.SmsType, source.Number, source.Body);
            if (dest == null)
            {
                return null;
            }
            if (!AssignFrom(dest, source))
            {
                dest.Time = source.Time;
                dest.Read = source.Read;
                dest.Locked = source.Locked;
                dest.Subject = source.Subject;
                dest.SendState = source.SendState;
            }
            if (source.Attachments != null)
            {
                foreach (IAttachment attachment in source.Attachments)
                {
                    IFileMedia sourceFile = attachment as IFileMedia;
                    IAttachment destAttachment = dest.Attachments.Add(attachment.Title,
                        sourceFile != null ? sourceFile.FileName : attachment.Title, attachment.MimeType, attachment.MediaType);
                    IFileMedia destFile = destAttachment as IFileMedia;
                    if (sourceFile != null && destFile != null)
                    {
                        this.curTask = destFile.Put(new DeviceFileProvider(sourceFile, false), null, null);
                        if (this.curTask != null && !this.inTransaction && !ExecuteTask(this.curTask, 0))
                        {
                            dest.Attachments.Remove(destAttachment);
                        }
                        this.curTask = null;
                    }
                }
            }
            return dest;
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.SmsManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.SmsManager; }
        }
    }

    /// <summary>
    /// Copies the call log.
    /// </summary>
    public class CalllogsTransferTask : RecordsTransferTask
    {
        public CalllogsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.CallLogs, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_CALLLOGS", "Call Logs");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.CallManager as IMobileReadSync ?? sourceDevice.CallManager.CallLog as IMobileReadSync;
            }
        }

        public CalllogsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override ICollection SourceRecords
        {
            get { return (ICollection)this.sourceDevice.CallManager.CallLog; }
        }

        protected override IEnumerable DestRecords
        {
            get { return this.destDevice.CallManager.CallLog; }
        }

        protected override object DestList
        {
            get { return this.destDevice.CallManager.CallLog; }
        }

        /// <summary>
        /// The destination's call log is emptied first when ClearDest or ClearCallLog asks.
        /// </summary>
        public override bool ClearDest
        {
            get { return base.ClearDest || (this.options & TransferOptions.ClearCallLog) == TransferOptions.ClearCallLog; }
        }

        protected override string GetRecordKey(object record)
        {
            ICallItem item = (ICallItem)record;
            return string.Format("{0}|{1:o}|{2}|{3}", item.Number, item.Time, item.CallType, item.Duration);
        }

        protected override IDataItem AddRecord(object sourceRecord)
        {
            ICallItem source = (ICallItem)sourceRecord;
            ICallItem dest = this.destDevice.CallManager.CallLog.Add(source.Number, source.Time, source.Duration, source.CallType);
            if (dest != null)
            {
                AssignFrom(dest, source);
            }
            return dest;
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.CallManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.CallManager; }
        }
    }

    /// <summary>
    /// Copies calendar events, each into the destination calendar of the same title and account
    /// (made when missing), with its attendees and reminders.
    /// </summary>
    public class CalendarsTransferTask : RecordsTransferTask
    {
        public CalendarsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Calendar, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_CALENDAR", "Calendar");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.CalendarManager;
                this.sourceStatSync = sourceDevice.CalendarManager as IMobileStatistics;
            }
        }

        public CalendarsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override ICollection SourceRecords
        {
            get { return (ICollection)this.sourceDevice.CalendarManager.Events; }
        }

        protected override IEnumerable DestRecords
        {
            get { return this.destDevice.CalendarManager.Events; }
        }

        protected override object DestList
        {
            get { return this.destDevice.CalendarManager.Events; }
        }

        protected override string GetRecordKey(object record)
        {
            ICalendarEvent item = (ICalendarEvent)record;
            return string.Format("{0}|{1:o}|{2:o}", item.Title, item.StartTime, item.EndTime);
        }

        /// <summary>
        /// The destination calendar for the source calendar of the given id.
        /// </summary>
        private ICalendar GetDestCalendar(int sourceCalendarId)
        {
            ICalendar sourceCalendar = this.sourceDevice.CalendarManager.Calendars.Find(sourceCalendarId);
            if (sourceCalendar == null)
            {
                return null;
            }
            ICalendarList destCalendars = this.destDevice.CalendarManager.Calendars;
            foreach (ICalendar calendar in destCalendars)
            {
                if (TransferUtils.SameText(calendar.Title, sourceCalendar.Title) && TransferUtils.SameText(calendar.AccountName, sourceCalendar.AccountName))
                {
                    return calendar;
                }
            }
            ICalendar added = destCalendars.Add();
            if (added != null)
            {
                AssignFrom(added, sourceCalendar);
                // Saved before its Id is given to the events: the device gives the calendar its id.
                ExecuteTask(added.Save(), 0);
            }
            return added;
        }

        protected override IDataItem AddRecord(object sourceRecord)
        {
            ICalendarEvent source = (ICalendarEvent)sourceRecord;
            ICalendarEvent dest = this.destDevice.CalendarManager.Events.Add();
            if (dest == null)
            {
                return null;
            }
            if (!AssignFrom(dest, source))
            {
                dest.Title = source.Title;
                dest.Place = source.Place;
                dest.Description = source.Description;
                dest.Notes = source.Notes;
                dest.AllDay = source.AllDay;
                dest.StartTime = source.StartTime;
                dest.EndTime = source.EndTime;
                dest.Duration = source.Duration;
                dest.TimeZone = source.TimeZone;
                dest.HasAlarm = source.HasAlarm;
                dest.Repeat = source.Repeat;
                dest.RepeatCount = source.RepeatCount;
                dest.RepeatUntilTime = source.RepeatUntilTime;
                dest.Interval = source.Interval;
                dest.Status = source.Status;
                dest.Visibility = source.Visibility;
                dest.IsTransparency = source.IsTransparency;
                foreach (ICalendarAttendeeItem attendee in source.Attendees)
                {
                    dest.Attendees.Add(attendee.Name, attendee.Email);
                }
                foreach (ICalendarReminderItem reminder in source.Reminders)
                {
                    dest.Reminders.Add(reminder.Minutes);
                }
            }
            ICalendar calendar = GetDestCalendar(source.CalendarId);
            if (calendar != null)
            {
                dest.CalendarId = calendar.Id;
                dest.CalendarName = calendar.Title;
                dest.AccountName = calendar.AccountName;
                dest.AccountType = calendar.AccountType;
            }
            return dest;
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.CalendarManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.CalendarManager; }
        }
    }

    /// <summary>
    /// Copies notes, each into the destination folder of the same title (made when missing).
    /// </summary>
    public class NotesTransferTask : RecordsTransferTask
    {
        public NotesTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Notes, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_NOTES", "Notes");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.NotesManager;
            }
        }

        public NotesTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        private static ArrayList GetNotes(INoteFolderList folders)
        {
            ArrayList result = new ArrayList();
            foreach (INoteFolder folder in folders)
            {
                foreach (INoteItem note in folder.Items)
                {
                    result.Add(note);
                }
            }
            return result;
        }

        protected override ICollection SourceRecords
        {
            get { return GetNotes(this.sourceDevice.NotesManager.Folders); }
        }

        protected override IEnumerable DestRecords
        {
            get { return GetNotes(this.destDevice.NotesManager.Folders); }
        }

        protected override object DestList
        {
            get { return this.destDevice.NotesManager.Folders; }
        }

        protected override string GetRecordKey(object record)
        {
            INoteItem item = (INoteItem)record;
            return item.Title + "|" + item.Content;
        }

        private INoteFolder GetDestFolder(int sourceFolderId)
        {
            INoteFolder sourceFolder = this.sourceDevice.NotesManager.Folders.Find(sourceFolderId);
            INoteFolderList destFolders = this.destDevice.NotesManager.Folders;
            string title = sourceFolder != null ? sourceFolder.Title : null;
            foreach (INoteFolder folder in destFolders)
            {
                if (title == null || TransferUtils.SameText(folder.Title, title))
                {
                    return folder;
                }
            }
            return destFolders.Add(title ?? ML.GetText("INF_BACKUP_NOTES", "Notes"));
        }

        protected override IDataItem AddRecord(object sourceRecord)
        {
            INoteItem source = (INoteItem)sourceRecord;
            INoteFolder folder = GetDestFolder(source.FolderId);
            if (folder == null)
            {
                return null;
            }
            INoteItem dest = folder.Items.Add(source.Title, source.Content);
            if (dest != null && !AssignFrom(dest, source))
            {
                dest.Summary = source.Summary;
                dest.Author = source.Author;
                dest.AddedTime = source.AddedTime;
                dest.ModifiedTime = source.ModifiedTime;
                dest.Encryption = source.Encryption;
            }
            return dest;
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.NotesManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.NotesManager; }
        }
    }

    /// <summary>
    /// Copies the blocked numbers; a number the destination blocks already is not added again.
    /// </summary>
    public class BlockedListTransferTask : RecordsTransferTask
    {
        public BlockedListTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.BlockedList, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_BLOCKEDLIST", "Blocked List");
            // As the other record tasks, the read hook is taken from a source that declares blocked lists.
            if (DeviceConnectionHelper.IsCompatible(sourceDevice, DeviceCapacitabilities.BlockedRes))
            {
                this.sourceReadSync = sourceDevice.BlockedListManager as IMobileReadSync ?? sourceDevice.BlockedListManager.BlockedList as IMobileReadSync;
            }
        }

        public BlockedListTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        /// <summary>
        /// The same number is never blocked twice.
        /// </summary>
        protected override bool SkipDuplicates
        {
            get { return true; }
        }

        protected override ICollection SourceRecords
        {
            get { return (ICollection)this.sourceDevice.BlockedListManager.BlockedList; }
        }

        protected override IEnumerable DestRecords
        {
            get { return this.destDevice.BlockedListManager.BlockedList; }
        }

        protected override object DestList
        {
            get { return this.destDevice.BlockedListManager.BlockedList; }
        }

        protected override string GetRecordKey(object record)
        {
            IBlockedCallItem item = (IBlockedCallItem)record;
            return System.StringUtils.SafeReplace(item.Number, new string[] { " ", "-" }, string.Empty);
        }

        protected override IDataItem AddRecord(object sourceRecord)
        {
            IBlockedCallItem source = (IBlockedCallItem)sourceRecord;
            return this.destDevice.BlockedListManager.BlockedList.Add(source.Number, source.UnCanonNumber);
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.BlockedListManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.BlockedListManager; }
        }
    }

    /// <summary>
    /// Records the source's installed (not system) apps in the destination's app list, so they
    /// can be installed there later.
    /// </summary>
    public class AppListTransferTask : RecordsTransferTask
    {
        public AppListTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.AppList, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_APPLIST", "App List");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.AppListManager;
            }
        }

        public AppListTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override bool IsTransferRecord(object record)
        {
            IDeviceAppItem app = (IDeviceAppItem)record;
            return base.IsTransferRecord(record) && !app.IsSystem && !string.IsNullOrEmpty(app.PackageName);
        }

        /// <summary>
        /// An app is listed once.
        /// </summary>
        protected override bool SkipDuplicates
        {
            get { return true; }
        }

        protected override ICollection SourceRecords
        {
            get { return (ICollection)this.sourceDevice.AppListManager.Applications; }
        }

        protected override IEnumerable DestRecords
        {
            get { return this.destDevice.AppListManager.AppList; }
        }

        protected override object DestList
        {
            get { return this.destDevice.AppListManager.AppList; }
        }

        protected override string GetRecordKey(object record)
        {
            IDeviceAppItem app = record as IDeviceAppItem;
            if (app != null)
            {
                return app.DisplayName + "|" + app.Version;
            }
            IAppListItem item = (IAppListItem)record;
            return item.Name + "|" + item.Version;
        }

        protected override IDataItem AddRecord(object sourceRecord)
        {
            IDeviceAppItem app = (IDeviceAppItem)sourceRecord;
            return this.destDevice.AppListManager.AppList.Add(app.PackageName, app.DisplayName, app.Version);
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.AppListManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.AppListManager; }
        }
    }
}
