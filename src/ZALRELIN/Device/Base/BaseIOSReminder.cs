/*
 * Reminder item for iOS that adds UID and UUID to the inherited properties. Both read and write
 * straight through to the same record, and Save is left to subclasses.
 */
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
	abstract class BaseIOSReminder : BaseReminder<BaseIOSReminderRecord>, IIOSReminder
	{
		public BaseIOSReminder()
		{

		}
        public BaseIOSReminder(BaseIOSReminderRecord record) : base(record)
        {

		}
		public string UID { get { return Record.uid; } set { Record.uid = value; } }
		public string UUID { get { return Record.uuid; } set { Record.uuid = value; } }

	}
}
