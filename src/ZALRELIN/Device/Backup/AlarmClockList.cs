/*
 * Keeps the alarm set of a backup device in a property list file handled by the device's
 * FileManager. OnLoad rebuilds the list from that file and tracks the highest stored Id. Add gives
 * each new alarm the next Id after that maximum. OnSave writes all records back and accepts
 * changes only when the write succeeded.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class AlarmClockList : ReadWriteSyncItemList<AlarmClock, IAlarmClock>,IAlarmClockList
    {
        private const string ListFileName = "AlarmClock.list";

        private AlarmClockManager owner;
        /// <summary>
        /// Highest alarm Id seen so far. It is only ever raised, so ids from Add stay above every
        /// loaded or added one: loaded ids 3 and 7 make the next id 8.
        /// </summary>
        private int maxId;

        public AlarmClockList(AlarmClockManager manager)
        {
            this.owner = manager;
        }

        protected override bool OnSave(AsyncTask task,object userState)
        {
            AlarmClockContent content = new AlarmClockContent();
            content.Alarms = GetRecords<AlarmClockRecord>();

            bool result = owner.Device.FileManager.SavePList(ListFileName, content);
            if (result)
            {
                AcceptChanges();
            }

            return result;
        }

        protected override bool OnLoad(AsyncTask task,object userState)
        {
            // Clearing first makes a reload replace the items rather than duplicate them; a
            // missing file leaves the list empty and still reports success.
            ListClear();
            AlarmClockContent content = owner.Device.FileManager.LoadPList<AlarmClockContent>(ListFileName);
            if (content != null)
            {
                foreach (AlarmClockRecord record in content.Alarms)
                {
                    AlarmClock alarm = new AlarmClock(owner, record);
                    if (alarm.Id > maxId)
                    {
                        maxId = alarm.Id;
                    }
                    ListAdd(alarm);
                    // Marks each freshly loaded alarm as unchanged, so only later edits count as
                    // changes.
                    alarm.AcceptChanges();
                }
            }

            return true;
        }

            #region --IAlarmClockList--

        public IAlarmClock Add(string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate)
        {
            AlarmClock alarm = new AlarmClock(owner, label, hour, minutes, repeats, snooze, vibrate);
            alarm.Id = ++maxId;

            Add(alarm);
            return alarm;
        }

        /// <summary>
        /// Linear search by Id that returns the first match, or null when none matches.
        /// </summary>
        public IAlarmClock Find(int id)
        {
            foreach (IAlarmClock alarm in this)
            {
                if (alarm.Id == id)
                {
                    return alarm;
                }
            }
            return null;
        }

        #endregion --IAlarmClockList--
    }
}
