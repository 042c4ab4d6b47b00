/*
 * Holds the reminders and persists them as one plist, "Reminders.list", through the owning
 * manager's device. Loading clears the list, wraps each stored record, accepts its changes and
 * raises the id counter. A save accepts changes only when the file write succeeds. New reminders
 * get the next counter value as their id.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// Reminder List
	/// </summary>
	class RemindersList : ReadWriteSyncItemList<Reminder, IReminder>, IReminderList
    {
        private const string RemindersListName = "Reminders.list";
        private ReminderManager owner;
        /// <summary>
        /// Counter for new reminder ids; loaded reminders raise it to their highest id.
        /// </summary>
        private int maxId = 0;
        public RemindersList(ReminderManager owner)
        {
            this.owner = owner;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            RemindersContent content = new RemindersContent();
            content.Reminders = GetRecords<ReminderRecord>();
            bool result = owner.device.FileManager.SavePList(RemindersListName, content);
            if (result)
                AcceptChanges();

            return result;
        }

        /// <summary>
        /// Null content, such as when the file is absent, leaves an empty list, and the method
        /// still reports success.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            ListClear();

            RemindersContent content = owner.device.FileManager.LoadPList<RemindersContent>(RemindersListName);
            if (content != null)
            {
                foreach(ReminderRecord record in content.Reminders)
                {
                    Reminder reminder = new Reminder(owner, record);
                    ListAdd(reminder);
                    if (reminder.Id > maxId)
                        maxId = reminder.Id;
                    reminder.AcceptChanges();
                }
            }
            return true;
        }

        #region IReminderList Members

        /// <summary>
        /// Ids count up from the highest loaded id. After loading ids 1, 5 and 3, the next reminder
        /// gets 6.
        /// </summary>
        public IReminder Add(string title, DateTime dueTime)
        {
            Reminder reminder = new Reminder(owner, title, dueTime);
            reminder.Id = ++maxId;
            base.Add(reminder);
            return reminder;
        }

        /// <summary>
        /// A linear scan that returns the first reminder with the id, or null when none matches.
        /// </summary>
        public IReminder Find(int id)
        {
            IReminder result = null;
            foreach (IReminder rmd in this)
            {
                if (rmd.Id == id)
                {
                    result = rmd;
                    break;
                }
            }
            return result;
        }
        #endregion
    }
}
