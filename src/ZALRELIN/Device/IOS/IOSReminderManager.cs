using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's reminders, kept in its calendar database (Calendar.sqlitedb) and read and
    /// written through ReminderDB. Added and removed reminders are written into the backed-up
    /// database and restored to the device on Save.
    /// </summary>
    internal class IOSReminderManager : IOSWritableContentManager, IReminderManager
    {
        private readonly ReminderList reminders;

        public IOSReminderManager(IOSDevice device)
            : base(device)
        {
            this.reminders = new ReminderList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.Reminders; }
        }

        public IReminderList Reminders
        {
            get { return this.reminders; }
        }

        protected override bool OnLoad(AsyncTask task)
        {
            List<Reminder> items = new List<Reminder>();
            string dbPath = this.GetDBFile("HomeDomain", IOSCalendarManager.CalendarPath);
            if (dbPath != null)
            {
                using (ReminderDB db = new ReminderDB(dbPath, this.IOSVersion))
                {
                    foreach (BaseIOSReminderRecord record in db.GetItems())
                    {
                        items.Add(new Reminder(record));
                    }
                }
            }
            this.reminders.Reload(items);
            this.statItem.Set(items.Count, 0);
            return true;
        }

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            Reminder[] changes = DeletedFirst(this.reminders.GetChanges());
            if (changes.Length == 0)
            {
                return true;
            }
            string dbPath = this.GetDBFile("HomeDomain", IOSCalendarManager.CalendarPath);
            if (dbPath == null)
            {
                task.ErrorText = "The device has no calendar database.";
                return false;
            }
            using (ReminderDB db = new ReminderDB(dbPath, this.IOSVersion))
            {
                foreach (Reminder item in changes)
                {
                    if (item.ItemState == DataItemState.New && string.IsNullOrEmpty(item.UUID))
                    {
                        item.UUID = Guid.NewGuid().ToString().ToUpperInvariant();
                        item.UID = item.UUID;
                    }
                    db.UpdateItem(item);
                }
                db.Commit();
            }
            files.Add(new KeyValuePair<string, string>("HomeDomain", IOSCalendarManager.CalendarPath));
            return true;
        }

        protected override void OnClear()
        {
            this.reminders.Clear();
        }

        /// <summary>
        /// The written database gives the new reminders' ids: it is read again.
        /// </summary>
        protected override void OnAccepted()
        {
            this.OnLoad(null);
        }

        internal class Reminder : BaseIOSReminder
        {
            public Reminder()
            {
            }

            public Reminder(BaseIOSReminderRecord record)
                : base(record)
            {
            }

            /// <summary>
            /// Saves the reminder with its list's other changes.
            /// </summary>
            public override IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
            {
                return IOSContentManager.SaveItemOf(this, completed, userState);
            }

            /// <summary>
            /// Takes the content, times and repeat rule of a reminder of any device; the reminder
            /// keeps its id.
            /// </summary>
            public override void Assign(object source)
            {
                IReminder item = source as IReminder;
                if (item == null || object.ReferenceEquals(item, this))
                {
                    return;
                }
                this.Title = item.Title;
                this.Description = item.Description;
                this.AddedTime = item.AddedTime;
                this.ModifiedTime = item.ModifiedTime;
                this.DueTime = item.DueTime;
                this.CompletionTime = item.CompletionTime;
                this.Priority = item.Priority;
                this.List = item.List;
                this.Location = item.Location;
                this.LocationTitle = item.LocationTitle;
                this.Repeat = item.Repeat;
                this.RepeatCount = item.RepeatCount;
                this.RepeatInterval = item.RepeatInterval;
                this.RepeatDays = item.RepeatDays;
                this.RepeatWeekOfMonth = item.RepeatWeekOfMonth;
                this.RepeatWeekDay = item.RepeatWeekDay;
                this.EndRepeatTime = item.EndRepeatTime;
                this.OnItemChanged(DataItemAction.Modify);
            }
        }

        internal class ReminderList : IOSItemList<Reminder, IReminder>, IReminderList
        {
            public ReminderList(IOSReminderManager owner)
                : base(owner)
            {
            }

            public IReminder Add(string title, DateTime dueTime)
            {
                Reminder item = new Reminder();
                item.Title = title;
                item.DueTime = dueTime;
                item.AddedTime = DateTime.Now;
                item.ModifiedTime = item.AddedTime;
                item.List = "Reminders";
                this.Add(item);
                return item;
            }

            IReminder IReminderList.Find(int id)
            {
                return this.Find(id);
            }
        }
    }
}
